using UnityEngine;
using System.Collections.Generic;

public static class IAPController
{

	/// <summary>
	/// Set true only after the library is found and the save data has loaded; a failed init leaves
	/// it false, so the next check tries again.
	/// </summary>
	public static bool			IAPSystemInitialized				= false;
	//information from the in app purchase library
	private static IAPLibrary	iLib;

	//main save game data vars for IAPs
	private static string 		IAPSaveDataValue					= "IAPSaveData";
	private static string 		iapMainDataSeparator				= "|";
	private static string 		iapInnerSeparator					= "=";


	public static void initIAPLibraryController()
	{
		if (IAPSystemInitialized)
		{
			//skip and go on - already inited
			return;
		}
	
		//get the library file
		GameObject tempLib = Resources.Load("_Libraries/IAPLibrary") as GameObject;
		// The library must be a prefab at Resources/_Libraries/IAPLibrary that carries an
		// IAPLibrary component.
		if (tempLib == null)
		{
			//debug an error
			Debug.LogError("Error: IAPController was unable to find the required object, IAPLibrary.");
			return;
		}
	
		// Must be set before loadIAPData, which walks iLib.IAPList.
		iLib = tempLib.GetComponent<IAPLibrary>();

		//load all existing data
		loadIAPData();
	
		
		//setup is done
		IAPSystemInitialized = true;

		Debug.Log("--- IAP System Initalization Complete");
	}
	
	//check if the iap system is initialized - if it is not, try it again
	static bool isIAPControllerInitalized()
	{
		//check if it's inited or not
		if (!IAPSystemInitialized)
		{
			// Retries the whole init, including the Resources load and the save-data parse, on
			// every call while init keeps failing.
			initIAPLibraryController();

			//if it's still not initialized - there was a fatal error
			if (!IAPSystemInitialized)
			{
				Debug.LogError("FATAL: IAPController was unable to initalize.");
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

	//add an Upgrade to an IAPEntry
	public static void addUpgradeDataForIAPEntry(IAPEntry thisEntry)
	{			
		//add it and return it
		IAPUpgradeData temp = new IAPUpgradeData();
		thisEntry.IAPUpgradeList.Add(temp);	
	}

	//IAP
	public static IAPEntry addNewIAPEntry()
	{			
		//add it and return it
		IAPEntry temp = new IAPEntry();

		// The entry is not added to any list here; IAPLibrary.addNewIAPToGame does that.
		return temp;
	}

	#endregion


	#region Get Entries/Data

	//*------------------------------
	//* Get Entries/Data
	//*------------------------------
	//get an IAPEntry class by the server ID value
	public static IAPEntry getIapEntryByServerId(string serverId)
	{
		//iterate through the list of IAPs
		foreach(IAPEntry thisIap in iLib.IAPList)
		{
			//check for the id
			if (thisIap.IAPServerID == serverId)
			{
				//this is the one
				return thisIap;
			}
		}
		
		//if it gets to this point, the id was not found
		Debug.LogError("ERROR: IAPController was unable to find an IAPEntry with a server ID of " + serverId);

		// Callers such as loadIAPData and getIAPUpgradeDataByServerIDs use the result without a
		// null check.
		return null;
	}

	//get an individual upgrade by it's ID
	public static IAPUpgradeData getIAPUpgradeDataByServerIDs(string iapServerId, string upgradeServerId)
	{
		//get the in app purchase by it's id
		IAPEntry editMe = getIapEntryByServerId(iapServerId);

		//find the upgrade
		foreach(IAPUpgradeData thisUpgrade in editMe.IAPUpgradeList)
		{
			//if the id is correct, return it
			if (thisUpgrade.serverId == upgradeServerId)
			{
				return thisUpgrade;
			}
		}

		//if it gets to this point, the id was not found
		Debug.LogError("ERROR: getIAPUpgradeDataByServerIDs was unable to find an upgrade with ID " + upgradeServerId + " in IAP with ID " + iapServerId);

		// A null return is logged, but loadIAPData then dereferences it, so a save naming a
		// removed upgrade throws during load.
		return null;
	}

	#endregion




	#region Save Game Actions

	//*------------------------------
	//* Save Game Actions
	//*------------------------------
	//save all IAP data
	public static void saveIAPData()
	{
		//temp vars
		string saveData = string.Empty;

		//iterate through all the IAPs
		foreach(IAPEntry thisEntry in iLib.IAPList)
		{
			//get the upgrade data for this item
			//the string for it
			string upgradeData = string.Empty;
			
			//iterate through the string
			foreach(IAPUpgradeData thisUpgradeData in thisEntry.IAPUpgradeList)
			{
				// Only purchased upgrades are written; an unpurchased one is inferred on load
				// because its ID is absent.
				if (thisUpgradeData.upgradePurchased)
				{
					//the structure is: server_id

					//if it's empty, just add it
					if (upgradeData == string.Empty)
					{
						upgradeData = thisUpgradeData.serverId;
					}
					//otherwise add data to it
					else
					{
						upgradeData = upgradeData + iapInnerSeparator + thisUpgradeData.serverId;
					}
				}
			}
			
			//if there is no stock and no upgrades - no save needed
			if (thisEntry.currentStock > 0 || upgradeData != string.Empty)
			{
				//the structure for this is:  SERVERIDDATA = server_id | ISSTOCKPURCHASED | UPGRADE_ID | UPGRADE_ID | ...
				
				//start the save
				string thisData = thisEntry.IAPServerID + iapInnerSeparator + thisEntry.currentStock;
				
				//add the upgrade data if it exists
				if (upgradeData != string.Empty)
				{
					// All fields share the "=" separator, so position alone gives the meaning.
					// Example: "GEMS=3=U1=U2|COINS=0=U5" is entry GEMS with stock 3 and upgrades
					// U1 and U2, then entry COINS with stock 0 and upgrade U5.
					thisData = thisData + iapInnerSeparator + upgradeData;
				}
				
				//add the data to main save string
				//if it's empty, just add it
				if (saveData == string.Empty)
				{
					saveData = thisData;
				}
				//otherwise add data to it
				else
				{
					// Entries with zero stock and no upgrades are omitted; loadIAPData treats
					// omitted entries as reset.
					saveData = saveData + iapMainDataSeparator + thisData;
				}
			}
		}
		
		//update the save game data
		SaveGameController.updateSaveGameEntry(IAPSaveDataValue, saveData);
	}


	//load all IAp data
	public static void loadIAPData()
	{
		//grab the saved data
		string iapData = SaveGameController.getSaveGameDataStringValue(IAPSaveDataValue);
		
		//temp vars
		List<string> ids = new List<string>();
		
		//if there is no data - set it all to default
		//import data string into individual data
		if (iapData == string.Empty)
		{
			//iterate through all the IAPs
			foreach(IAPEntry thisEntry in iLib.IAPList)
			{
				//reset the stock amount
				thisEntry.currentStock = 0;
				//iterate through all the upgrades and reset the purchase values
				foreach(IAPUpgradeData thisUpgrade in thisEntry.IAPUpgradeList)
				{
					//reset purchase value
					thisUpgrade.upgradePurchased = false;
				}
			}
		}
		//otherwise parse out all the data into the correct areas
		else
		{
			//the structure for this data is:   SERVERIDDATA = server_id | ISSTOCKPURCHASED | UPGRADE_ID | UPGRADE_ID | ...
			//split by the main separator
			string[] strSeparator = iapData.Split(iapMainDataSeparator.ToCharArray() );
			//for each separator
			foreach(string thisMainSeparator in strSeparator)
			{
				//split it by the inner value			
				string[] mainData = thisMainSeparator.Split(iapInnerSeparator.ToCharArray() );
				
				//first value is the IAP ID
				//grab the IAP that matches
				IAPEntry thisIAP = getIapEntryByServerId(mainData[0]);
				//get the stock amount
				thisIAP.currentStock = System.Convert.ToInt32(mainData[1]);
				
				//the remaining parts of the data are for upgrades
				List<IAPUpgradeData> upgradeStrings = new List<IAPUpgradeData>();
				//parse all the upgrade ids
				for(int c1 = 2;c1 < mainData.Length;c1++)
				{
					//grab the upgrade data
					IAPUpgradeData thisUpgrade = getIAPUpgradeDataByServerIDs(thisIAP.IAPServerID, mainData[c1]);
					//mark it as purchased
					thisUpgrade.upgradePurchased = true;
					//add it to the list of purchased upgrades.
					upgradeStrings.Add(thisUpgrade);								
				}
				
				//now check all existing upgrades to see if they match the correct IDs
				foreach(IAPUpgradeData thisupgrade in thisIAP.IAPUpgradeList)
				{
					//If the id in the save data does not match the id in the update data
					//reset it to default
					if (!upgradeStrings.Contains(thisupgrade))
					{
						// Upgrades not listed in the save are cleared, so in-memory flags always
						// match the saved string after load.
						thisupgrade.upgradePurchased = false;
					}
				}
				
				//add this to the list for checking default values
				//have to do this because I don't store 0 values in the save string.
				ids.Add(mainData[0]);
			}
			
			//now check all the IAPs for values that are not in the list
			//have to do this because I don't store 0 values in the save string.
			foreach(IAPEntry thisEntry in iLib.IAPList)
			{
				//if the id in the save does not match this one, reset it to 0
				if (!ids.Contains(thisEntry.IAPServerID))
				{
					// Entries absent from the save, including ones added after it was written, are
					// reset to zero stock and no upgrades.
					thisEntry.currentStock = 0;
					//iterate through all the upgrades and reset the purchase values
					foreach(IAPUpgradeData thisUpgrade in thisEntry.IAPUpgradeList)
					{
						//reset purchase value
						thisUpgrade.upgradePurchased = false;
					}
				}
			}
		}
	}
	#endregion

}
