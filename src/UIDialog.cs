using UnityEngine;

/// <summary>
/// Base of every screen. A subclass sets myDialogType (and constantStackEntry when it has a fixed place
/// in the stack) before calling base.initDialog, which registers it with BFWUIManager and hides it.
/// BFWUIManager calls the hooks in this order: transitionInPrepare when it starts to open,
/// transitionInCompleted once it is on screen, transitionOutCompleted once it has left the screen.
/// </summary>
public class UIDialog : MonoBehaviour
{
	#region Variables
	public BFWUIManager.uiDialogs myDialogType = BFWUIManager.uiDialogs.none;
	// Fixed place counted from the top of the stack (0 = always on top); -1 stacks by opening order.
	public int constantStackEntry = -1;
	#endregion

	#region Functions
	public virtual void initDialog()
	{
		BFWUIManager.singleton.registerDialog(this);
		gameObject.SetActive(false);
	}

	public virtual void transitionInPrepare()
	{
	}

	public virtual void transitionInCompleted()
	{
	}

	public virtual void transitionOutCompleted()
	{
	}
	#endregion
}
