/*
 * Shows the terms of service dialog, scrolling it back to the top on every opening and closing it
 * with the Back button.
 */
using UnityEngine;

public class popup_TermsAndConditions : UIDialog {

	public UIScrollView scroller;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.termsOfServicePopup;
		base.initDialog ();
	}
	
	public override void transitionInPrepare ()
	{
		scroller.ResetPosition();
		
		base.transitionInPrepare ();
	}
	
	
	public void button_Back ()
	{
		BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
	}
	
	public void button_Info ()
	{
	}
}
