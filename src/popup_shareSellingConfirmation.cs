/*
 * Asks for confirmation before selling shares. Cancel and Yes both just close the dialog.
 */
using UnityEngine;

public class popup_shareSellingConfirmation : UIDialog 
{
	public UILabel quantityLabel;
	public UILabel estimatedOrderTotalLabel;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDShareSellingConfirmation;
		
		base.initDialog ();
	}
	
	public void button_Cancel()
	{
		BFWUIManager.singleton.closeOpenDialog(myDialogType);
	}
	
	public void button_Yes()
	{
		BFWUIManager.singleton.closeOpenDialog(myDialogType);
	}
}
