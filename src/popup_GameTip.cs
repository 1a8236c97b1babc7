/*
 * Shows a tip text and can remember a target object and a method name. After the dialog closes, it
 * waits 0.25 s, sends that method to the target, then clears both. The wait runs as a coroutine on
 * the UI manager, so it does not depend on this dialog's object staying active.
 */
using UnityEngine;
using System.Collections;


public class popup_GameTip : UIDialog 
{
    #region Variables 
    public UILabel tipLabel;

    string completeMethod;
    GameObject completeTarget;

    public static popup_GameTip singleton;
    #endregion

    #region Functions
    public override void initDialog()
    {
        singleton = this;

        myDialogType = BFWUIManager.uiDialogs.HUDGameTip;  
        base.initDialog();     
    }

    public void populateTip(string inTip, GameObject inTarget, string inMethod)
    {
        tipLabel.text = inTip;
        // With no target or an empty method name, any earlier target and method are kept as they
        // were.
        if (inTarget != null && inMethod != string.Empty)
        {
            completeTarget = inTarget;
            completeMethod = inMethod;
        }
    }

    public void button_closeTip()
    {
        BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
    }

    public override void transitionOutCompleted()
    {
        // Started on the UI manager, so the delayed message still goes out after this dialog has
        // closed.
        BFWUIManager.singleton.StartCoroutine(waitThenContinue());
    }

    IEnumerator waitThenContinue()
    {
        yield return new WaitForSeconds(0.25f);
        if (completeTarget != null && completeMethod != string.Empty)
        {
            completeTarget.SendMessage(completeMethod);
        }

        // Clearing after each close stops a later tip that has no action from reusing this one.
        completeTarget = null;
        completeMethod = string.Empty;
    }
    #endregion
}
