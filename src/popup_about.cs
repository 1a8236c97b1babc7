/*
 * About dialog that resets its scroll view before each transition in, and closes itself through
 * the UI manager when Back is pressed.
 */
using UnityEngine;

public class popup_about : UIDialog 
{
	public UIScrollView scroller;

	public override void initDialog()
	{
		myDialogType = BFWUIManager.uiDialogs.aboutDialog;
		base.initDialog();
	}

	public override void transitionInPrepare ()
	{
		scroller.ResetPosition();

		base.transitionInPrepare();
	}
	
	public void button_Back()
	{
		BFWUIManager.singleton.closeOpenDialog(myDialogType);
	}
	
	public void button_Info()
	{
	}
}
