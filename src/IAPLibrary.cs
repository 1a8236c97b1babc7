using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
[System.Serializable]
public class IAPLibrary : MonoBehaviour 
{
	[SerializeField]
	public List<IAPEntry> IAPList = new List<IAPEntry>();


	#region editor functions

	//*------------------------------
	//* editor functions
	//*------------------------------
	//add a new in app purchase
	public IAPEntry addNewIAPToGame()
	{			
		//add it and return it
		IAPEntry temp = IAPController.addNewIAPEntry();
		// The change is made only in memory; the library prefab must be saved for it to persist.
		IAPList.Add(temp);
		
		return temp;
	}
	#endregion

}
