/*
 * Handles the settings dialog: it sets the Facebook button label from the current session state,
 * opens the terms, privacy and about dialogs, and switches the Facebook connection. Logging out
 * shows a wait dialog and polls the session every quarter second until it is no longer valid, then
 * closes the wait and refreshes the label.
 */
using System.Collections;
using BFWUIManager_Namespace;
using TelleDex.DataModel;
using UnityEngine;
using System.Collections.Generic;

public class popup_Settings : UIDialog {

	public UIToggle	emailNotificationToggle;
	public UIToggle	messageNotificationToggle;
	public UIToggle	pushNotificationToggle;
	
	public UISlider	musicVolumeSlider;
	public UISlider	sfxVolumeSlider;
	
	public UIButton facebookToggleButton;
	public UILabel facebookToggleButtonLabel;
	
	public static popup_Settings singleton;
	
	public override void initDialog ()
	{
		singleton = this;
		
		myDialogType = BFWUIManager.uiDialogs.HUDSettingsPopup;
		base.initDialog ();
	}
	
	
	
	public override void transitionInCompleted ()
	{
		updateFacebookToggleButton();
		
		base.transitionInCompleted ();
	}
	
	/// <summary>
	/// The label is set inside the callback, so it changes only when the session check reports
	/// back.
	/// </summary>
	public void updateFacebookToggleButton()
	{
		SocialFacebookManager.singleton.facebookIsSessionValid(isValid => {
			if (isValid)
			{
				facebookToggleButtonLabel.text = "Disconnect";
			}
			else
			{
				facebookToggleButtonLabel.text = "Connect";
			}
		});
	}
	
	public void toggle_emailNotification ()
	{
	}
	
	public void toggle_messageNotification ()
	{
	}
	
	public void toggle_pushNotification ()
	{
	}
	
	public void slider_Music ()
	{
	}
	
	public void slider_SFX ()
	{
	}
	
	public void button_TOS()
	{
		BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.termsOfServicePopup, true);
	}
	
	public void button_privacyPolicy()
	{
		BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.privacyPolicyPopup, true);
	}
	
	public void button_About()
	{
		BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.aboutDialog, true);
	}
	
	public void button_Back ()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMyAccount, false);
	}
	
	public void button_Info ()
	{
	}
	
	/// <summary>
	/// A valid session leads to the logout coroutine; otherwise a login is started.
	/// </summary>
	public void button_FacebookToggle()
	{
		SocialFacebookManager.singleton.facebookIsSessionValid(isValid => {
			
			if (isValid)
			{
				Debug.Log ("--- Session is valid. Doing a logout.");
				StartCoroutine (performLogoutWait());
			}
			else
			{
				Debug.Log ("--- Session not valid. Logging in.");
				SocialFacebookManager.singleton.facebookLogin();
			}
		});
	}
	
	private IEnumerator performLogoutWait ()
	{
		BFWUIManager.singleton.showWaitDialog ("Logging Out of Facebook...", true);
		
		SocialFacebookManager.singleton.facebookLogout();
		
		bool isStillLoggedIn = true;
		
		// Each pass asks for the session state and waits 0.25 seconds; the loop ends once a
		// callback has reported the session as invalid.
		while(isStillLoggedIn)
		{
			SocialFacebookManager.singleton.facebookIsSessionValid(isValid => {
				
				isStillLoggedIn = isValid;	
			});
			
			yield return new WaitForSeconds(0.25f);
		}
		
		BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
		
		updateFacebookToggleButton();
	}
}
