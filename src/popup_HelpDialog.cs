/*
 * Shows a title and a scrollable body text, registering itself as a static singleton when
 * initialised and clearing it when destroyed.
 */
using UnityEngine;


public class popup_HelpDialog : UIDialog 
{
    #region Variables
    public UILabel bodyLabel;
    public UILabel titleLabel;
    public UIScrollView scrollView;

    public static popup_HelpDialog singleton;
    #endregion

    #region Functions
    public override void initDialog()
    {
        singleton = this;
        
        myDialogType = BFWUIManager.uiDialogs.HUDHelpPopup;
        base.initDialog();
    }
    
    void OnDestroy () 
    {
        singleton = null;    
    }

    public void populateDialog(string inContent, string inTitle)
    {
        titleLabel.text = inTitle;
        // Resetting before the body changes starts from the top position left by the earlier text.
        scrollView.ResetPosition();
        //Prevent the UIScrollView from retaining the scroll offset 
        // from the previous string.
        bodyLabel.text = string.Empty;
        scrollView.ResetPosition();
        bodyLabel.text = inContent;
        // The last reset runs after the new text is set, so the view is sized and placed for the
        // new content.
        scrollView.ResetPosition();
    }
    
    public void button_Close()
    {
        BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
    }
    #endregion
}
