/*
 * Marks this dialog as the title screen type, then runs base setup.
 */
using UnityEngine;

public class popup_Title : UIDialog
{
	public override void initDialog()
	{
		myDialogType = BFWUIManager.uiDialogs.titleScreenDialog;
		
		base.initDialog();
	}
}
