/*
 * Shows a title and body with a single OK button. An optional command name and target, set through
 * setActionCommands, are sent with SendMessage only after the dialog finishes closing.
 */
using UnityEngine;

public class popup_okDialog : UIDialog 
{
	public UILabel okTitleLabel;
	public UILabel okBodyLabel;
	
	public static popup_okDialog singleton;
	
	GameObject commandTarget;
	string okCommand = string.Empty;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.commonOkayPopup;
		singleton = this;
		constantStackEntry = 0;
		
		base.initDialog ();
	}
	
	public override void transitionOutCompleted()
	{
		// Fires only when both a command and a target were set. Both are then cleared so that a
		// later showing doesn't repeat them.
		if (okCommand != string.Empty && commandTarget != null)
		{
			commandTarget.SendMessage(okCommand);
		}
		okCommand = string.Empty;
		commandTarget = null;
		base.transitionOutCompleted();
	}
	
	void OnDestroy()
	{
		singleton = null;
	}
	
	public void populateDialog(string title, string body)
	{
		okTitleLabel.text = title;
		okBodyLabel.text = body;
	}
	
	public void setActionCommands(string okCmd, GameObject cmdTarget)
	{
		okCommand = okCmd;
		commandTarget = cmdTarget;
	}
	
	public void button_ok()
	{
		if (BFWUIManager.singleton != null)
		{
			BFWUIManager.singleton.closeOpenDialog(myDialogType);
		}
	}
}
