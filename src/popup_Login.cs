/*
 * Login popup that resets both inputs to their placeholder text on open. Once open, it logs in
 * automatically if a saved username and password exist. A login stores the credentials in fields,
 * subscribes to DataReady, shows a wait dialog and sends a Login operation. The handler
 * unsubscribes when the Login reply arrives. On success it saves the credentials and moves to the
 * map HUD; on failure it shows an error and leaves this dialog open. The stored fields are cleared
 * when the closing transition completes.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.UserData;
using System.Collections.Generic;
using UnityEngine;



public class popup_Login : UIDialog 
{
    #region Variables
    public static popup_Login singleton;
    public UIInput usernameLabel;
    public UIInput passwordLabel;
    
    public string autoLoginUsername;
    public string autoLoginPassword;
    #endregion

    #region Functions
    public override void initDialog()
    {
        //structure
        myDialogType = BFWUIManager.uiDialogs.loginDialog;
        singleton = this;
        constantStackEntry = 1;

        //startup system
        base.initDialog();
    }

    public override void transitionInPrepare()
    {
        // Setting the inputs to their default text means the later checks treat text equal to
        // defaultText as empty.
        usernameLabel.value = usernameLabel.defaultText;
        passwordLabel.value = passwordLabel.defaultText;
        base.transitionInPrepare();       
    }
    
    public override void transitionInCompleted()
    {
        autoLoginUsername = SaveGameController.getSaveGameDataStringValue("LoggedInUserName");
        autoLoginPassword = SaveGameController.getSaveGameDataStringValue("LoggedInUserPassword");

        // Auto-login needs both saved values to be non-empty, and it runs each time the dialog
        // finishes opening.
        if (!string.IsNullOrEmpty(autoLoginUsername) && !string.IsNullOrEmpty(autoLoginPassword)) {
            performUserLogin(autoLoginUsername, autoLoginPassword);
        } //End if null
    }

    public override void transitionOutCompleted()
    {
        // Clears the in-memory copies after closing. The next open reads them from save data
        // again.
        autoLoginUsername = null;
        autoLoginPassword = null;
    }

    public void button_Login()
    {
        tryLoginInfo();
    } //End button_Login

    public void button_Back()
    {
        BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.welcomeDialog, false);
    } //End button_Back
    
    public void button_Info()
    {
    }
    
    public void button_GetHelp()
    {
        string inputText = usernameLabel.value;
        // The username must be non-empty and different from the placeholder. ForgotPassword gets a
        // null callback, so the confirmation shows without waiting for the server.
        if (inputText != usernameLabel.defaultText && !string.IsNullOrEmpty(inputText))
        {
            GameDataSource._serverProxy.ForgotPassword(inputText, null);
            BFWUIManager.singleton.showOkDialog( 
                                               "Request Received",
                                                "Password reset instructions will be sent to your registered email.",
                                               string.Empty, null, false);
        }
        else
        {       
            BFWUIManager.singleton.showOkDialog( 
                                                "Username is empty",
                                                "Please provide your username or email.",
                                                string.Empty, null, false);
        }
    }
    
    public void button_ShowPassword()
    {
        // Switches between masked and plain text. UpdateLabel redraws the label in the new mode.
        if (passwordLabel.inputType == UIInput.InputType.Password) {
            passwordLabel.inputType = UIInput.InputType.Standard;
        }
        else {
            passwordLabel.inputType = UIInput.InputType.Password;
        }
        passwordLabel.UpdateLabel();
    } //End button_ShowPassword

    public void input_usernameSubmit()
    {
        usernameLabel.RemoveFocus();
        // Selecting the password input straight away would be lost to that one-frame delay.
        Invoke("waitThenSelectPassword", 0.1f); //This must be done with a delay, as Unity's UI Input has a 1-frame delay from selecting one input before another.
    } //End input_usernameSubmit

    void waitThenSelectPassword()
    {
        passwordLabel.isSelected = true;
    }

    public void input_passwordSubmit()
    {
        tryLoginInfo();
    } //End input_passwordSubmit
    
    void tryLoginInfo()
    {
        passwordLabel.RemoveFocus();
        string inputUsername = usernameLabel.value;
        string inputPassword = passwordLabel.value;

        // All four checks must pass. For example, a typed username with the password still at its
        // placeholder does nothing and shows no message.
        if (!inputPassword.Equals(passwordLabel.defaultText) && !string.IsNullOrEmpty(inputPassword) &&
            !inputUsername.Equals(usernameLabel.defaultText) && !string.IsNullOrEmpty(inputUsername)) {
            performUserLogin(inputUsername, inputPassword);
        } //End if not null
    } //End tryLoginInfo

    void performUserLogin(string username, string password)
    {
        // The credentials are kept so userLoginCompleted can save them once the login succeeds.
        autoLoginUsername = username;
        autoLoginPassword = password;
        // The handler is subscribed before the request so the reply is not missed. Each login
        // attempt adds a subscription, which the handler removes when it sees the Login reply.
        GameDataSource._userDataManager.DataReady += HandleUserOperationResponse;

        IUser user = new User();
        user.Username = username;
        user.Password = password;

        Dictionary<string, object> operationParams = new Dictionary<string, object>();
        operationParams.Add("user", user);
        BFWUIManager.singleton.showWaitDialog("Logging In...", false);
        GameDataSource._userDataManager.RequestOperationAction(OperationName.Login, operationParams);
    }
    
    void userLoginCompleted(bool isSuccess)
    {
        if (!isSuccess) {
            BFWUIManager.singleton.closeDialogThenShowOk(BFWUIManager.uiDialogs.commonWaitPopup, "Login Failed", "Login was unsuccessful.", string.Empty, null, false);
        }
        else {
            // These saved values are the ones transitionInCompleted reads for auto-login on the
            // next open.
            SaveGameController.updateSaveGameEntry("LoggedInUserName", autoLoginUsername);
            SaveGameController.updateSaveGameEntry("LoggedInUserPassword", autoLoginPassword);
      
            // The wait popup closes first; then the login dialog is replaced by the map HUD. On
            // failure, closeDialogThenShowOk closes only the wait popup.
            BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
            BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false);
        }
    }   
    
    void HandleUserOperationResponse(OperationResponsePackage response)
    {
        OperationName operation = response.CurrentOperationName;
        // Replies to other operations are ignored, and the subscription stays until the Login
        // reply arrives.
        if (operation != OperationName.Login)
            return;

        GameDataSource._userDataManager.DataReady -= HandleUserOperationResponse;

        var returnStatus = response.ResponseStatus;
        userLoginCompleted(returnStatus.IsSuccess);
    }
    #endregion
}
