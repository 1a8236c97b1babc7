using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class IAPEntry 
{

	[SerializeField]
	public string			IAPName				= "In App Purchase Entry";

	[SerializeField]
	public string			IAPDescription		= "Description Goes Here";

	[SerializeField]
	public Texture2D		IAPIcon;

	//this value is used to verify the purchase data is actually for THIS in app purchase
	//you can create as many server ids as you want for multiple purchases, but don't forget to add them to the lists
	[SerializeField]
	public string			IAPServerID         = "ABC1234";

	//the cost displayed for the purchase
	[SerializeField]
	public int 				IAPPurchasePrice    = 100;

	//the max amount of this item player is allowed to have
	//NOTE: this is done in local saved data only – player data checking must be done on server side
	[SerializeField]
	public int 				maxStockPlayerCanHave;

	[SerializeField]
	public List<IAPUpgradeData> IAPUpgradeList	= new List<IAPUpgradeData>();


	//*------------------------------
	// In Editor Only Variables
	//*------------------------------
	
	//editor variables
	public bool				isOpenInEditor;
	public bool				upgradesOpenInEditor;



	//*------------------------------
	// Update Vars
	//*------------------------------
	[SerializeField]
	public int 				IAPIntValue;

	[SerializeField]
	public float 			IAPFloatValue;

	[SerializeField]
	public bool 			isAvailableAtStart;





	//*------------------------------
	// Stored Vars
	//*------------------------------
	public int 				currentStock;



}
