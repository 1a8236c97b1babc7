using UnityEngine;

/// <summary>
/// Only passes through to the base transition; the dialog keeps the default behaviour.
/// </summary>
public class popup_HelpDialog_Transition : UIDialogTransition {

	/**
	 * Transitions the dialog onto the screen.
	 * Do not change the dialog's visible state here.
	 * The dialog's visibility will be changed by this function's caller.
	 */
	public override void transitionDialogIn() {
		// Call the super's function to make the dialog visible if it has not been made visible.
		base.transitionDialogIn();
	}
	
	/**
	 * Called after the transitionDialogIn() function has finished.
	 */
	public override void transitionInCompleted() {
		// Call the super's function to make sure the dialog is in a visible state.
		base.transitionInCompleted();
	}
	
	/**
	 * Transitions the dialog off the screen.
	 * Do not change the dialog's visible state here.
	 * The dialog's visibility will be changed by this function's caller.
	 */
	public override void transitionDialogOut() {
		// Call the super's function to make the dialog invisible if it has not been made visible.
		base.transitionDialogOut();
	}
	
	/**
	 * Called after the transitionDialogOut() function has finished.
	 */
	public override void transitionOutCompleted() {
		// Call the super's function to make sure the dialog is not visible.
		base.transitionOutCompleted();
	}

}
