/*
 * Applies one device template to every active object tagged NGUIAutoPosition by calling the
 * matching PosAndSizePerDevice method on each. ExecuteInEditMode lets these methods run in the
 * editor as well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PosAndSizePerDeviceTester : MonoBehaviour {

	public void testiPhone4()
	{
		// Unity throws if the NGUIAutoPosition tag is not defined in the project, and inactive
		// tagged objects are not returned, so they keep their current transforms.
		GameObject[] allPositionedsprites = GameObject.FindGameObjectsWithTag("NGUIAutoPosition");
		
		for (int c1 = 0; c1 < allPositionedsprites.Length; c1++)
		{
			//if this is not false we have a problem.
			if (allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>() == null)
			{
				// Only this variant reports a tagged object that lacks the component. The continue
				// keeps the loop going, so the remaining objects are still positioned.
				Debug.LogError("ERROR: Object " + allPositionedsprites[c1].name + " does not have a PosAndSizePerDevice component, but has the NGUIAutoPosition tag!");
				continue;
			}

			// GetComponent returns the first PosAndSizePerDevice on the object, so if there are
			// several, only that one is applied.
			allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>().testiPhone();

		}
	}

	public void testiPhone5 ()
	{
		GameObject[] allPositionedsprites = GameObject.FindGameObjectsWithTag("NGUIAutoPosition");
		
		for (int c1 = 0; c1 < allPositionedsprites.Length; c1++)
		{
			// This loop and the two below skip a tagged object without PosAndSizePerDevice.
			if (allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>() != null)
				allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>().testiPhone5();
		}
	}

	public void testiPad()
	{
		GameObject[] allPositionedsprites = GameObject.FindGameObjectsWithTag("NGUIAutoPosition");
		
		for (int c1 = 0; c1 < allPositionedsprites.Length; c1++)
		{
			if (allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>() != null)
				allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>().testiPad();
		}
	}

	public void testStandalone()
	{
		GameObject[] allPositionedsprites = GameObject.FindGameObjectsWithTag("NGUIAutoPosition");
		
		for (int c1 = 0; c1 < allPositionedsprites.Length; c1++)
		{
			if (allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>() != null)
				allPositionedsprites[c1].GetComponent<PosAndSizePerDevice>().testStandalone();
		}
	}
}
