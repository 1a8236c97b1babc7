/*
 * Welcome dialog whose Login and Sign Up buttons each close it and open the matching login or
 * signup dialog through the shared UI manager singleton.
 */
using UnityEngine;

public class popup_Welcome : UIDialog 
{
	public override void initDialog()
	{
		myDialogType = BFWUIManager.uiDialogs.welcomeDialog;
		constantStackEntry = 1;

		base.initDialog();
	}
		
	public void button_Login()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog( myDialogType, BFWUIManager.uiDialogs.loginDialog);
	}
	
	public void button_SignUp()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog( myDialogType, BFWUIManager.uiDialogs.signupDialog);
	}
}
