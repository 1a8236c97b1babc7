using UnityEngine;

public class IAPSystemTester : MonoBehaviour {

	public int setIDStockToThis = 0;
	public string IAPServerIDToAdjust = string.Empty;
	public string serverUpgradeIDToUnlock = string.Empty;

	public bool initSystem			= false;
	public bool doTest				= false;
	public bool saveIAPDataNow		= false;

	// Update is called once per frame
	void LateUpdate () 
	{
		if (initSystem)
		{
			initSystem = false;
			IAPController.initIAPLibraryController();
		}


		if (doTest)
		{
			doTest = false;
			//grab an IAP by ID
			IAPEntry testIAp = IAPController.getIapEntryByServerId(IAPServerIDToAdjust);
			// If no entry has this ID, the lookup returns null and this line throws.
			testIAp.currentStock = setIDStockToThis;


			//if there's an upgrade to unlock, unlock it
			if (serverUpgradeIDToUnlock != string.Empty)
			{
				IAPUpgradeData testUpgrade = IAPController.getIAPUpgradeDataByServerIDs(IAPServerIDToAdjust, serverUpgradeIDToUnlock);
				testUpgrade.upgradePurchased = true;
			}
		}

		if (saveIAPDataNow)
		{
			saveIAPDataNow = false;
			// This is the only place here that persists the test changes; doTest alone changes
			// memory only.
			IAPController.saveIAPData();
		}
	}
}
