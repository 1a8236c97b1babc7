using UnityEngine;

[System.Serializable]
public class IAPUpgradeData 
{
	[SerializeField]
	public string 			upgradeName			= "Upgrade Name";

	[SerializeField]
	public string 			upgradeDescription  = "Description Goes Here";

	//this value is used to verify the purchase data is actually for THIS upgrade
	//you can create as many server ids as you want for multiple purchases, but don't forget to add them to the lists
	[SerializeField]
	public string 			serverId 			= "ServerIDForUpgrade";

	[SerializeField]
	public int 				upgradesIntValueTo;

	[SerializeField]
	public float 			upgradesFloatValueTo;

	[SerializeField]
	public int 				upgradeCost;

	
	//*------------------------------
	// Stored Vars
	//*------------------------------
	public bool 			upgradePurchased;

	
	//*------------------------------
	// In Editor Only Variables
	//*------------------------------
	public bool				isOpenInEditor;
}
