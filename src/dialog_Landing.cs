using UnityEngine;

public class dialog_Landing : UIDialog 
{
    #region Functions
    public override void initDialog()
    {
        myDialogType = BFWUIManager.uiDialogs.landingDialog;   
        //Called when initialized, if we have any constant/unique behavior.
        base.initDialog();     
    }

    public override void transitionInCompleted()
    {
        //Nice-to-have functionality. Triggered when dialog opens, use to call fading in/setting up objects with more complex timing.
        base.transitionInCompleted();

        performLandingActions();
    }

    /// <summary>
    /// Invoke finds the method by name, so renaming openTitleDialog breaks this call.
    /// </summary>
    void performLandingActions()
    {
        //Pause for a moment before opening the next dialog.
        Invoke("openTitleDialog", 1.0f);
    }

    /// <summary>
    /// Runs one second after the opening transition completes.
    /// </summary>
    void openTitleDialog()
    {
        BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
    }
    #endregion
}
