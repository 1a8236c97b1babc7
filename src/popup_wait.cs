/*
 * Wait dialog: initDialog registers it under the commonWaitPopup type and as the static singleton.
 * populateDialog sets the message shown in its label, and OnDestroy clears the singleton.
 */
using UnityEngine;

public class popup_wait : UIDialog {
    public UILabel waitLabel;
    public static popup_wait singleton;

    public override void initDialog()
    {
        myDialogType = BFWUIManager.uiDialogs.commonWaitPopup;
        singleton = this;
        constantStackEntry = 0;

        base.initDialog();
    }

    void OnDestroy ()
    {
        singleton = null;
    }

    public void populateDialog(string body)
    {
        waitLabel.text = body;
    }
}
