/*
 * Shows and edits the local user's account: the email, two password fields with a matching check,
 * the photo, and logout. transitionInPrepare caches LocalUser and fills the fields from it, so a
 * local user must exist before the dialog opens. Saving passes any pending photo and a changed
 * password to UpdateUser. Logout clears the stored credentials and returns to the welcome dialog
 * once the Logout reply arrives.
 */
using UnityEngine;

using TelleDex.Common;
using TelleDex.DataModel.DataCommon;
using TelleDex.DataModel.UserData;

public class popup_myAccount : UIDialog 
{
	public UITexture userPhotoTexture;
	
	public UIInput emailInput;
	public UIInput passwordInput;
	public UIInput passwordConfirmInput;
	public UIButton saveChangesButton;
	
	public static popup_myAccount singleton;
	/// <summary>
	/// A snapshot of LocalUser taken at each transitionInPrepare; button_saveChanges compares the
	/// password field against this object's Password.
	/// </summary>
	IUser localUser;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDMyAccount;
		singleton = this;
		
		
		base.initDialog ();
	}
	
	public override void transitionInPrepare()
	{	
		localUser = GameDataSource._userDataManager.LocalUser;
		
		// Resets the save button in case a password mismatch left it disabled during an earlier
		// visit.
		saveChangesButton.state = UIButtonColor.State.Normal;
		
		populateUserDisplay();
		base.transitionInPrepare();
	}
	
	void HandleUserOperationResponse (OperationResponsePackage response)
	{
		// Unsubscribes on any reply, so each subscription handles exactly one response.
		GameDataSource._userDataManager.DataReady -= HandleUserOperationResponse;
		
		switch (response.CurrentOperationName)
		{
		case OperationName.GetUser:
			break;
		case OperationName.Logout:		
			// Clears the saved login credentials before leaving the account screen.
			SaveGameController.updateSaveGameEntry("LoggedInUserName", string.Empty);
			SaveGameController.updateSaveGameEntry("LoggedInUserPassword", string.Empty);
			
			// Closes every other dialog first, then swaps this dialog for the welcome dialog.
			BFWUIManager.singleton.closeAllDialogsExcept(myDialogType);
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.welcomeDialog);
			break;
		}
	}
	
	public void button_Back()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD);
	}
	
	public void button_Settings()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDSettingsPopup);
	}
	
	public void button_Info()
	{
	}
	
	public void button_Photo()
	{
	}
	
	void populateUserDisplay()
	{
		emailInput.value = localUser.Email;
		passwordInput.inputType = UIInput.InputType.Password;
		passwordConfirmInput.inputType = UIInput.InputType.Password;
		passwordInput.value = localUser.Password;
		passwordConfirmInput.value = localUser.Password;

		updateUserPhoto();
	}
	
	public void updateUserPhoto()
	{
		userPhotoTexture.mainTexture = localUser.UserImage ?? GameDataSource.singleton.defaultUserPhoto;
		// Turns the widget off and back on so it is refreshed with the newly assigned texture.
		userPhotoTexture.enabled = false;
		userPhotoTexture.enabled = true;
	}
	
	public void button_ShowPassword()
	{
		if (passwordInput.inputType == UIInput.InputType.Standard)
		{
			passwordInput.inputType = UIInput.InputType.Password;
			passwordConfirmInput.inputType = UIInput.InputType.Password;
		}
		else
		{
			passwordInput.inputType = UIInput.InputType.Standard;
			passwordConfirmInput.inputType = UIInput.InputType.Standard;
		}
	}
	
	public void button_saveChanges()
	{
		bool hasPhoto = false;
		if (SocialFacebookManager.singleton.tempUserPhoto != null)
		{
			GameDataSource._userDataManager.LocalUser.UserImage = SocialFacebookManager.singleton.tempUserPhoto;
			hasPhoto = true;
		}
		
		// The password argument is null when the password is unchanged. For example, a stored
		// "abc" with "abc" in the field gives null, while "xyz" in the field gives "xyz". hasPhoto
		// is true only when a temporary photo was copied to LocalUser above.
		GameDataSource._userDataManager.UpdateUser(hasPhoto, localUser.Password != passwordInput.value ? passwordInput.value : null);
	}
	
	public void input_Email()
	{
		
	}
	
	public void input_Password()
	{
		
		try 
		{
			// Mismatched fields disable both the button state and its BoxCollider, so the button
			// takes no clicks. Any exception, such as one from a missing collider, is swallowed.
			saveChangesButton.state = passwordInput.value != passwordConfirmInput.value ? UIButtonColor.State.Disabled :UIButtonColor.State.Normal;
			if (saveChangesButton.state == UIButtonColor.State.Disabled)
			{
				saveChangesButton.GetComponent<BoxCollider>().enabled = false;
			}
			else
			{
				saveChangesButton.GetComponent<BoxCollider>().enabled = true;
			}
		}
		catch
		{
		}
	}
	
	public void input_confirmPassword()
	{
		try 
		{
			// Runs the same check as input_Password, here when the confirm field changes.
			saveChangesButton.state = passwordInput.value != passwordConfirmInput.value ? UIButtonColor.State.Disabled :UIButtonColor.State.Normal;
			if (saveChangesButton.state == UIButtonColor.State.Disabled)
			{
				saveChangesButton.GetComponent<BoxCollider>().enabled = false;
			}
			else
			{
				saveChangesButton.GetComponent<BoxCollider>().enabled = true;
			}
		}
		catch{}
	}
	
	public void button_Logout()
	{
		logoutApproved();
	}
	
	public void logoutApproved()
	{
		BFWUIManager.singleton.showWaitDialog("Logging Out...", true);
		// Subscribes before requesting so the Logout reply reaches HandleUserOperationResponse.
		GameDataSource._userDataManager.DataReady += HandleUserOperationResponse;
		GameDataSource._userDataManager.RequestOperationAction(OperationName.Logout);
	}
}
