/*
 * Shows a game tip through a singleton that is cleared when the object is destroyed. On OK, a
 * callback stored in TipsController takes priority and closes the dialog; otherwise a queued next
 * tip is shown if unseen, and the dialog closes when there is none.
 */
using UnityEngine;

public class popup_Tips : UIDialog {
	
	public UILabel	tipsTitleLabel;
	public UILabel	tipsBodyLabel;
	public static popup_Tips singleton;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDGameTip;
		singleton = this;
		constantStackEntry = 0;
		base.initDialog ();
	}
	
	private void OnDestroy () {
		singleton = null;
	}
	
	public void populateDialog (string title, string body) {
		tipsTitleLabel.text = title;
		tipsBodyLabel.text = body;
	}

	public void button_ok () {
		// The stored target and method are cleared after the message is sent, so the callback runs
		// only once.
		if (TipsController.responseTarget != null && !string.IsNullOrEmpty (TipsController.responseMethod)) {
			TipsController.responseTarget.SendMessage (TipsController.responseMethod);
			TipsController.responseTarget = null;
			TipsController.responseMethod = string.Empty;
			
			BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
			return;
		}
		
		if (!string.IsNullOrEmpty (TipsController.nextTipId))
		{
			// A queued tip that was already seen is dropped and the dialog closes.
			if (TipsController.hasTipBeenSeen (TipsController.nextTipId)) {
				TipsController.nextTipId = string.Empty;
				
				BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
				return;
			}
			
			string nextTipId = TipsController.nextTipId;
			
			// The queued id is cleared before showing the tip, so any new id set during that call
			// is kept.
			TipsController.nextTipId = string.Empty;
			
			TipsController.showTipIfUnseen (nextTipId, string.Empty, null, string.Empty);
		} else {
			BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
		}
	}
}
