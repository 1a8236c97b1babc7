/*
 * Shows the privacy policy in a scroll view, resetting the scroll position each time it opens;
 * Back closes the dialog.
 */
using UnityEngine;

public class popup_privacyPolicy : UIDialog 
{
	public UIScrollView scroller;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.privacyPolicyPopup;
		
		base.initDialog ();
	}
	
	public override void transitionInPrepare()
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
