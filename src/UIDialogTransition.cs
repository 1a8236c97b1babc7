using UnityEngine;

/// <summary>
/// Moves a dialog on and off the screen. BFWUIManager shows the dialog before transitionDialogIn and
/// hides it after transitionOutCompleted; the base only makes sure of that state. Dialogs without a
/// transition of their own use this one as it is.
/// </summary>
public class UIDialogTransition : MonoBehaviour
{
	#region Functions
	public virtual void transitionDialogIn()
	{
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
	}

	public virtual void transitionInCompleted()
	{
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
	}

	public virtual void transitionDialogOut()
	{
	}

	public virtual void transitionOutCompleted()
	{
		if (gameObject.activeSelf)
			gameObject.SetActive(false);
	}
	#endregion
}
