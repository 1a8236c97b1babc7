/*
 * Base component whose lifecycle and button hooks are empty virtual methods.
 */
using UnityEngine;

public class PELNELORSequence : MonoBehaviour
{
	public virtual void Awake()
	{
	}

	public virtual void Start()
	{
	}

	public virtual void nextButtonPressed()
	{
	}

	public virtual void yesAction()
	{
	}

	public virtual void noAction()
	{
	}
}
