/*
 * Runs account sign-up in two steps inside one dialog. An account information panel takes the user
 * name and email, then a security panel takes the password, its confirmation and the terms toggle.
 * Done is enabled only when the terms are accepted and both password fields match; pressing it
 * reads all three inputs afresh and sends RegisterUser with a new User. userRegistrationCompleted
 * handles the reply: on success it stores the credentials and opens the map HUD, and on failure it
 * replaces the wait dialog with an error message.
 */
using UnityEngine;
using System.Collections.Generic;

using TelleDex.Common;
using TelleDex.DataModel.DataCommon;
using TelleDex.DataModel.UserData;

public class popup_signUp : UIDialog
{
	public GameObject accountInformationContainer;
	public GameObject accountSecurityContainer;
	
	string userName;
	string userEmail;
	string userPassword;
	
	public UIInput userNameInput;
	public UIInput userEmailInput;
	public UIInput accountSecurityPasswordInput;
	public UIInput accountSecurityPasswordConfirmInput;
	public UIToggle readTOSToggle;
	public UIButton accountSecurityDoneButton;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.signupDialog;
		
		base.initDialog ();
	}
	
	public override void transitionInPrepare()
	{
		// Resets both inputs to their default text on each opening, then starts on the information
		// panel.
		userNameInput.value = userNameInput.defaultText;
		userEmailInput.value = userEmailInput.defaultText;
		
		hideAllContainers();
		accountInformationContainer.SetActive(true);
	}

	/// <summary>
	/// Both panels are hidden before one is shown, so only one is ever active.
	/// </summary>
	void hideAllContainers()
	{
		accountInformationContainer.SetActive(false);
		accountSecurityContainer.SetActive(false);
	}
	
	public void input_accountInfo_userNameSubmit()
	{
		userName = userNameInput.value;
		// Submitting the name moves focus to the email field.
		userEmailInput.isSelected = true;
	}

	public void input_accountInfo_emailSubmit()
	{
		userEmail = userEmailInput.value;
	}
	
	public void button_accountInfo_back()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.welcomeDialog);
	}
	
	public void button_accountInfo_Next()
	{
		hideAllContainers();
		accountSecurityContainer.SetActive(true);
		prepAccountSecurity();
	}
	
	public void button_accountInfo_Info()
	{
	}
	
	void prepAccountSecurity()
	{
		// Each visit to the security panel starts with cleared passwords, the terms unticked and
		// Done disabled.
		readTOSToggle.value = false;
		accountSecurityDoneButton.state = UIButtonColor.State.Disabled;
		accountSecurityPasswordInput.value = string.Empty;
		accountSecurityPasswordConfirmInput.value = string.Empty;
		accountSecurityPasswordInput.inputType = UIInput.InputType.Password;
		accountSecurityPasswordConfirmInput.inputType = UIInput.InputType.Password;
	}
	
	public void button_accountSecurity_Back()
	{
		hideAllContainers();
		accountInformationContainer.SetActive(true);
	}

	public void button_accountSecurity_Info()
	{
	}
	
	public void button_accountSecurity_Done()
	{
		// All three values are read from the inputs here, which replaces any values kept by the
		// submit handlers.
		userPassword = accountSecurityPasswordInput.value;
		userName = userNameInput.value;
		userEmail = userEmailInput.value;
		
		beginUserRegistration();
	}

	public void button_accountSecurity_TOS()
	{
		BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.termsOfServicePopup, true);
	}
	
	public void button_accountSecurity_PrivacyPolicy()
	{
		BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.privacyPolicyPopup, true);
	}
	
	public void input_accountSecurity_passwordInput()
	{
		updateDoneButtonState();
	}
	
	public void input_accountSecurity_passwordConfirmInput()
	{
		updateDoneButtonState();
	}
	
	public void button_accountSecurity_ToggleShowPassword()
	{
		if (accountSecurityPasswordInput.inputType == UIInput.InputType.Password)
		{
			accountSecurityPasswordInput.inputType = UIInput.InputType.Standard;
			accountSecurityPasswordConfirmInput.inputType = UIInput.InputType.Standard;
		}
		else
		{
			accountSecurityPasswordInput.inputType = UIInput.InputType.Password;
			accountSecurityPasswordConfirmInput.inputType = UIInput.InputType.Password;
		}
		// UpdateLabel redraws each field so the new input type shows at once.
		accountSecurityPasswordInput.UpdateLabel();
		accountSecurityPasswordConfirmInput.UpdateLabel();
	}
	
	public void toggle_accountSecurity_readAndUnderstood()
	{
		updateDoneButtonState();
	}
	
	void updateDoneButtonState()
	{
		try 
		{
			// For example, terms ticked with both fields holding "secret" gives Normal, while
			// terms unticked, or "secret" against "secret1", gives Disabled. The BoxCollider
			// follows the state so a disabled button takes no clicks, and any exception is
			// swallowed.
			accountSecurityDoneButton.state = ( readTOSToggle.value == true  && accountSecurityPasswordInput.value == accountSecurityPasswordConfirmInput.value) ?UIButtonColor.State.Normal:UIButtonColor.State.Disabled;
			if (accountSecurityDoneButton.state == UIButtonColor.State.Disabled)
			{
				accountSecurityDoneButton.GetComponent<BoxCollider>().enabled = false;
			}
			else
			{
				accountSecurityDoneButton.GetComponent<BoxCollider>().enabled = true;
			}
		}
		catch
		{
		}
	}
	
	
	void beginUserRegistration()
	{
		BFWUIManager.singleton.showWaitDialog("Registering User...");
		
		IUser newUser = new User();
		newUser.Username = userName;
		newUser.Email = userEmail;
		newUser.Password = userPassword;
		// Country and region are fixed values, not taken from any input.
		newUser.Country = "USA";
		newUser.State_Province = "PA";
		
		Dictionary<string, object> parameterPackage = new Dictionary<string, object>();
		parameterPackage.Add("user", newUser);
		
		// Subscribes before the request so the reply is caught; userRegistrationCompleted removes
		// the subscription.
		GameDataSource._userDataManager.DataReady += HandleUserOperationResponse;
		GameDataSource._userDataManager.RequestOperationAction(OperationName.RegisterUser, parameterPackage);
	}
	
	void userRegistrationCompleted(bool isSuccess, string errors)
	{
		GameDataSource._userDataManager.DataReady -= HandleUserOperationResponse;
		
		
		if (isSuccess == false)
		{
			Debug.Log("--- User registration failed.");
			// The failure path closes the wait dialog and shows the errors in an OK dialog, while
			// the security panel stays shown.
			BFWUIManager.singleton.closeDialogThenShowOk(BFWUIManager.uiDialogs.commonWaitPopup, "Registration Failed", "Error details: \n" + errors);
		}
		else
		{
			// The saved credentials are the values read in button_accountSecurity_Done.
			SaveGameController.updateSaveGameEntry("LoggedInUserName", userName);
			SaveGameController.updateSaveGameEntry("LoggedInUserPassword", userPassword);
			
			// Reads LocalUser's UserId, so the local user must already be set when a successful
			// reply arrives.
			CrittercismAndroid.SetUsername(GameDataSource._userDataManager.LocalUser.UserId.ToString());
			
			hideAllContainers();
			
			Debug.Log("--- User registration success.");
			BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD);
		}
	}
	
	
	void HandleUserOperationResponse (OperationResponsePackage response)
	{
		// Only RegisterUser is handled; replies for other operations leave the subscription in
		// place.
		switch (response.CurrentOperationName)
		{
		case OperationName.RegisterUser:
			OperationResponseStatus response_status = response.ResponseStatus;			
			userRegistrationCompleted(response_status.IsSuccess, response.Errors);
			break;
		}
	}
}
