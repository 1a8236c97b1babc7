using UnityEngine;

[ExecuteInEditMode]
public static class SaveGameController 
{
	public static bool			saveGameSystemInitialized = false;
	
	//information from the save game library
	private static SaveGameLibrary sLib;

	public static void initSaveGameController()
	{
		//get the library file
		GameObject tempLib = Resources.Load("_Libraries/SaveGameLibrary") as GameObject;
		// Requires Resources/_Libraries/SaveGameLibrary with a SaveGameLibrary component; on
		// failure the flag stays false and the next call retries.
		if (tempLib == null)
		{
			//debug an error
			Debug.LogError("Error: SaveGameController was unable to find the required object, SaveGameLibrary.");
			return;
		}
		
		sLib = tempLib.GetComponent<SaveGameLibrary>();
		
		
		//Load all settings
		//Load all saved data/setup
		loadAllDataEntries();		
			
		//done
		saveGameSystemInitialized = true;		
	}
	
	
	//check if the save game system is initialized - if it is not, try it again
	static bool isSaveGameControllerInitalized()
	{
		//check if it's inited or not
		if (!saveGameSystemInitialized)
		{
			// The get and add methods call this, so the first access loads every entry from
			// PlayerPrefs.
			initSaveGameController();
			
			//if it's still not initialized - there was a fatal error
			if (!saveGameSystemInitialized)
			{
				Debug.LogError("FATAL ERROR: SaveGameController could not be initalized.");
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			return true;
		}								
	}
	
	#region Adding New Things
	
	//*------------------------------
	//* Adding New Things
	//*------------------------------				
	
	//add a new metric to the game
	public static SaveGameDataEntry addNewDataEntry()
	{			
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			return null;
		}
		
		//add it and return it
		return new SaveGameDataEntry();
	}	
	#endregion
	
	
	#region Get/Set Entry Values
	
	//get a game metric entry by string
	static SaveGameDataEntry getDataEntry(SaveGameDataEntry.saveDataTypes targetType, string dataId)
	{
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			// On null the getters return their error value and the updates log an error.
			return null;
		}
		
		//search for the metric
		foreach(SaveGameDataEntry thisEntry in sLib.saveGameDataList)
		{
			if (thisEntry.myDataType == targetType)
			{
				// The match requires both the type and the ID; an ID stored under a different type
				// is reported as not found.
				if (thisEntry.saveDataID == dataId)
				{
					//found it, return it;
					return thisEntry;
				}
			}
		}
		
		//if it gets to this point, the metric couldn't be found
		Debug.LogError("ERROR: Unable to find save data of type " + targetType.ToString() + " and ID " + dataId);
		
		return null;
	}
	
	//update a saved data entry int
	public static void updateSaveGameEntry(string dataId, int newValue)
	{
		//temp entry
		SaveGameDataEntry updateMe = SaveGameController.getDataEntry(SaveGameDataEntry.saveDataTypes.Int, dataId);
		
		//make sure the type matches
		if (updateMe == null || updateMe.myDataType != SaveGameDataEntry.saveDataTypes.Int)
		{
			// getDataEntry returns null for an unknown ID and for an ID stored under another type.
			Debug.LogError("ERROR: updateSaveGameEntry cannot save the value of " + newValue  + " for the save game entry " + dataId + " because the inputted value is an int, however the save data is not!");
			return;
		}
		
		//update the int value
		updateMe.intValue = newValue;
		
		//update the cached value
		PlayerPrefs.SetInt(updateMe.saveDataID, newValue);
		
		//save it to the phone
		PlayerPrefs.Save();
	}
	
	//update a saved data entry float
	public static void updateSaveGameEntry(string dataId, float newValue)
	{
		//temp entry
		SaveGameDataEntry updateMe = SaveGameController.getDataEntry(SaveGameDataEntry.saveDataTypes.Float, dataId);
		
		//make sure the type matches
		if (updateMe == null || updateMe.myDataType != SaveGameDataEntry.saveDataTypes.Float)
		{
			Debug.LogError("ERROR: updateSaveGameEntry cannot save the value of " + newValue  + " for the save game entry " + dataId + " because the inputted value is a float, however the save data is not!");
			return;
		}
		
		//update the float value
		updateMe.floatValue = newValue;
		
		//update the cached value
		PlayerPrefs.SetFloat(updateMe.saveDataID, newValue);
		
		//save it to the phone
		PlayerPrefs.Save();
	}
	
	//update a saved data entry string
	public static void updateSaveGameEntry(string dataId, string newValue)
	{
		//temp entry
		SaveGameDataEntry updateMe = getDataEntry(SaveGameDataEntry.saveDataTypes.String, dataId);
		
		//make sure the type matches
		if (updateMe == null || updateMe.myDataType != SaveGameDataEntry.saveDataTypes.String)
		{
			Debug.LogError("ERROR: updateSaveGameEntry cannot save the value of " + newValue  + " for the save game entry " + dataId + " because the inputted value is a string, however the save data is not!");
			return;
		}
		
		//update the string value
		updateMe.stringValue = newValue;
		
		//update the cached value
		PlayerPrefs.SetString(updateMe.saveDataID, newValue);
		
		//save it to the phone
		PlayerPrefs.Save();
	}
	
	
	//removed saved data entry from the playerprefs
	//Will NOT reset the in game value
	public static void removeSavedDataEntryFromPlayerPrefs(SaveGameDataEntry targetEntry)
	{
		//reset values or the game fails
		//float type
		if (targetEntry.myDataType == SaveGameDataEntry.saveDataTypes.Float)
		{
			// The default is written before the key is deleted, so the in-memory value becomes the
			// default too, despite the note above.
			updateSaveGameEntry(targetEntry.saveDataID, targetEntry.defaultFloatValue);
		}
		//int type
		else if(targetEntry.myDataType == SaveGameDataEntry.saveDataTypes.Int)
		{
			updateSaveGameEntry(targetEntry.saveDataID, targetEntry.defaultIntValue);
		}
		//string
		else if (targetEntry.myDataType == SaveGameDataEntry.saveDataTypes.String)
		{
			updateSaveGameEntry(targetEntry.saveDataID, targetEntry.defaultStringValue);
		}
		
		//remove the entry of the key
		PlayerPrefs.DeleteKey(targetEntry.saveDataID);
		
		//save this value to the phone
		PlayerPrefs.Save();
	}
	#endregion
	
	
	#region Get Data Values
	//get the saved data entry metric directly
	public static int getSaveGameDataIntValue(string dataId)
	{
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			//return -1 is an error
			return -1;
		}
		
		SaveGameDataEntry dataToGet = getDataEntry(SaveGameDataEntry.saveDataTypes.Int, dataId);
		return dataToGet != null ? dataToGet.intValue : -1;
		
	}	
	
	//get the saved data entry metric directly
	public static float getSaveGameDataFloatValue(string dataId)
	{
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			//returning -1 means an error
			return -1f;
		}
		
		SaveGameDataEntry dataToGet = getDataEntry(SaveGameDataEntry.saveDataTypes.Float, dataId);
		return dataToGet != null ? dataToGet.floatValue : -1f;
		
	}	
	
	//get the saved data entry metric directly
	public static string getSaveGameDataStringValue(string dataId)
	{
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			//returning NULL means an error
			return "NULL";
		}
		
		SaveGameDataEntry dataToGet = getDataEntry(SaveGameDataEntry.saveDataTypes.String, dataId);
		return dataToGet != null ? dataToGet.stringValue : "NULL";		
	}					
	
	//get the data and format it for editor display
	public static string getDataForEditorDisplay(SaveGameDataEntry targetData)
	{
		if (targetData.myDataType == SaveGameDataEntry.saveDataTypes.Int)
		{
			return targetData.intValue.ToString();
		}
		else if (targetData.myDataType == SaveGameDataEntry.saveDataTypes.Float)
		{
			return targetData.floatValue.ToString();
		}
		else if (targetData.myDataType == SaveGameDataEntry.saveDataTypes.String)
		{
			return targetData.stringValue.ToString();
		}
		
		// Reached only if a new saveDataTypes member is added without a branch here.
		return "ERROR: NO VALID DATA FOUND";
	}
	#endregion
	
	#region Save Game Actions
	
	//*------------------------------
	//* Save Game Actions
	//*------------------------------
	
	//save the entire game to memory
	public static void saveAllDataEntries()
	{
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			return;
		}
		
		//save all the data ont your phone
		//go through all of the settings ojbects
		foreach(SaveGameDataEntry thisEntry in sLib.saveGameDataList)
		{							
			//check for the correct value changes
			//float value
			if (thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.Float)
			{
				// Writes every entry even if it is unchanged, then flushes once with a single
				// Save.
				PlayerPrefs.SetFloat(thisEntry.saveDataID, thisEntry.floatValue);
			}
			else if(thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.Int)
			{
				PlayerPrefs.SetInt(thisEntry.saveDataID, thisEntry.intValue);
			}	
			else if (thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.String)
			{
				PlayerPrefs.SetString(thisEntry.saveDataID, thisEntry.stringValue);
			}
		}
		
		//save this value to the phone
		PlayerPrefs.Save();	
	}
	
	//load the entire game's saved data from memory
	static void loadAllDataEntries()
	{
		//update all the settings
		foreach(SaveGameDataEntry thisEntry in sLib.saveGameDataList)
		{						
			// A missing key yields the entry's default, so a fresh install starts from the
			// defaults.
			if (thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.Float)
			{
				thisEntry.floatValue = PlayerPrefs.GetFloat(thisEntry.saveDataID, thisEntry.defaultFloatValue);
			}
			else if(thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.Int)
			{
				thisEntry.intValue = PlayerPrefs.GetInt(thisEntry.saveDataID, thisEntry.defaultIntValue);
			}
			else if (thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.String)
			{
				thisEntry.stringValue = PlayerPrefs.GetString(thisEntry.saveDataID, thisEntry.defaultStringValue);
			}
		}
	}


	//wipe all game player prefs, then set the in game value to the default value
	public static void wipeAllSavedData()
	{
		//if the game isn't inited, init it.
		if (!isSaveGameControllerInitalized())
		{
			return;
		}
		
		//update all the settings
		foreach(SaveGameDataEntry thisEntry in sLib.saveGameDataList)
		{			
			if (thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.Float)
			{
				thisEntry.floatValue = thisEntry.defaultFloatValue;
			}
			else if(thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.Int)
			{
				thisEntry.intValue = thisEntry.defaultIntValue;
			}
			else if (thisEntry.myDataType == SaveGameDataEntry.saveDataTypes.String)
			{
				thisEntry.stringValue = thisEntry.defaultStringValue;
			}			
		}
		
		//now wipe everything else as well.
		PlayerPrefs.DeleteAll();
	}
	#endregion
}
