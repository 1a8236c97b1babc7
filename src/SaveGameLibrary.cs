using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
[System.Serializable]
public class SaveGameLibrary : MonoBehaviour {

	[SerializeField]
	public List<SaveGameDataEntry> saveGameDataList = new List<SaveGameDataEntry>();

	#region editor functions

	//*------------------------------
	//* editor functions
	//*------------------------------
	//add a new save game metric
	public SaveGameDataEntry addNewSaveGameEntry()
	{			

		//add it and return it
		SaveGameDataEntry temp = SaveGameController.addNewDataEntry();
		// If init fails, temp is null and a null entry is appended to the list.
		saveGameDataList.Add(temp);				

		return temp;
	}
	#endregion




}
