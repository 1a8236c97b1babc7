/*
 * Yes/no dialog that reports the choice by message. setActionCommands stores a method name for
 * each answer and the object that receives it. A button press closes the dialog and picks the
 * matching name, and transitionOutCompleted sends that name once the close transition finishes.
 */
using UnityEngine;

public class popup_yesNoDialog : UIDialog {
    public UILabel yesNoTitleLabel;
    public UILabel yesNoBodyLabel;
    public static popup_yesNoDialog singleton;

    private string yesCommand;
    private string noCommand;
    private GameObject commandTarget;
    private string completionCommand;

    public override void initDialog()
    {
        singleton = this;
        myDialogType = BFWUIManager.uiDialogs.commonYesNoPopup;
        constantStackEntry = 0;
        base.initDialog();
    }
    
    /// <summary>
    /// Sends the chosen command only after the dialog has fully closed. All commands are then
    /// cleared, so a later close without a button press sends nothing.
    /// </summary>
    public override void transitionOutCompleted()
    {
        if (commandTarget != null && !string.IsNullOrEmpty(completionCommand)) {
            commandTarget.SendMessage(completionCommand);
        }
        
        commandTarget = null;
        completionCommand = string.Empty;
        yesCommand = string.Empty;
        noCommand = string.Empty;
        base.transitionOutCompleted();
    }

    void OnDestroy ()
    {
        singleton = null;
    }

    public void populateDialog(string title, string body)
    {
        yesNoTitleLabel.text = title;
        yesNoBodyLabel.text = body;
    }

    public void setActionCommands ( string yesCmd, string noCmd, GameObject cmdTarget)
    {
        yesCommand = yesCmd;
        noCommand = noCmd;
        commandTarget = cmdTarget;
    }

    public void button_no()
    {
        // Presses during a dialog transition are dropped, so a second tap cannot change the answer
        // while the dialog is closing.
        if (BFWUIManager.singleton.dialogTransitionActive)
            return;

        BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
        completionCommand = noCommand;
    }

    public void button_yes()
    {
        if (BFWUIManager.singleton.dialogTransitionActive)
            return;

        BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
        completionCommand = yesCommand;
    }
}
