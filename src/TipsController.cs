using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Tip entry.
/// Individual tip data is stored here as well as associated information.
/// </summary>
[System.Serializable]
public class TipsEntry {
	/// <summary>
	/// Lookups match on this id. With duplicate ids, only the first entry is ever used.
	/// </summary>
	public string tipId = "NO_ID";
	
	public bool tipDisplayed = false;
	
	public string tipDisplayTitle = "Tip Title";
	public string tipDisplayString = "Tip data goes here.";
	
	// used in editor to display if this entry is open
	public bool isOpenInEditor = false;
}

/// <summary>
/// Tip library.
/// Contains a list of all TipEntrys.
/// </summary>
[System.Serializable]
[ExecuteInEditMode]
public class TipsLibrary : MonoBehaviour {
	/// <summary>
	/// Entries live on a prefab loaded from Resources, so tipDisplayed changes at runtime act on
	/// that loaded prefab's data.
	/// </summary>
	[SerializeField] public List<TipsEntry> tipsList = new List<TipsEntry>();
	
	public TipsEntry addNewTipToGame() {
		return TipsController.addNewTip();
	}
}

/// <summary>
/// Tips highlight display - used to show particle FX when a display tip is available
/// </summary>
public class TipsHighlightDisplay : MonoBehaviour {
	public string associatedTipId;
	public GameObject particleFx;
	
	void Start() {
		// Effects stay hidden until showTips is called.
		particleFx.SetActive(false);
	}
	
	void OnEnable() {
		TipsController.tipWasSeen += tipWasSeen;
		TipsController.showAllTips += showAllTips;
		TipsController.hideAllTips += hideAllTips;
	}
	
	void OnDisable() {
		TipsController.tipWasSeen -= tipWasSeen;
		TipsController.showAllTips -= showAllTips;
		TipsController.hideAllTips -= hideAllTips;
	}
	
	private void tipWasSeen(string tipId) {
		if (tipId == associatedTipId) {
			particleFx.SetActive(false);
		}
	}
	
	private void showAllTips() {
		// This throws if no tip with associatedTipId exists, because hasTipBeenSeen dereferences
		// the lookup result.
		particleFx.SetActive(!TipsController.hasTipBeenSeen(associatedTipId));
	}
	
	private void hideAllTips() {
		particleFx.SetActive(false);
	}
}

/// <summary>
/// Tips controller.
/// Is the overall controller for tips.
/// </summary>
[System.Serializable]
public class TipsController {
	/// <summary>
	/// tipsSystemInitalized flag is used to prevent tips from being displayed until the system has been initalized.
	/// </summary>
	public static bool tipsSystemInitalized = false;
	/// <summary>
	/// Stays null until init succeeds. Every public entry point starts init lazily.
	/// </summary>
	public static TipsLibrary tLib = null;
	
	// set to get processes to record tips taht have been viewed
	public delegate void tipEvent(string inTipId);
	public static event tipEvent tipWasSeen;
	public delegate void emptyTipEvent();
	public static event emptyTipEvent hideAllTips;
	public static event emptyTipEvent showAllTips;
	
	public static string nextTipId;
	public static GameObject responseTarget = null;
	public static string responseMethod;
	
	public static void initTipsController() {
		// The prefab must exist at Resources/_Libraries/TipsLibrary. Without it the system stays
		// uninitialized and later calls keep retrying.
		GameObject tLibPrefab = Resources.Load("_Libraries/TipsLibrary") as GameObject;
		if (tLibPrefab == null) {
			Debug.LogError("Error: TipsLibrary was unable to find the required object, TipsLibrary.");
			return;
		}
		
		tLib = tLibPrefab.GetComponent<TipsLibrary>();
		
		// reset settings to show tips again
		foreach(TipsEntry thisTip in tLib.tipsList) {
			// Clears the seen flags on every init. loadTips must run afterwards to restore the
			// saved state.
			thisTip.tipDisplayed = false;
		}
		
		tipsSystemInitalized = true;
		Debug.Log("Tips system has been initalized.");
	}
	
	private static bool isTipsControllerInitalized() {
		if (!tipsSystemInitalized) {
			initTipsController();
			if (!tipsSystemInitalized) {
				Debug.LogError("FATAL ERROR: Unable to initalize the TipsController.");
				return false;
			}
			else {
				return true;
			}
		}
		else {
			return true;
		}
	}
	
	// this will hide tips until showTips is called
	public static void hideTips() {
		if (hideAllTips != null) {
			hideAllTips();
		}
	}
	
	// this will show all tips that had been hidden
	public static void showTips() {
		if (showAllTips != null) {
			showAllTips();
		}
	}
	
	
	/// <summary>
	/// addNewTip used to increase tipsList size to fit new tips
	/// </summary>
	/// <returns>the created TipsEntry</returns>
	public static TipsEntry addNewTip() {
		if (!isTipsControllerInitalized()) {
			return null;
		}
		
		// add a new entry
		TipsEntry newTip = new TipsEntry();
		tLib.tipsList.Add(newTip);
		return newTip;
	}
	
	
	/// <summary>
	/// toggle tip the helper used to mark a tip has been displayed/seen
	/// </summary>
	/// <param name="inTipId">In tip identifier.</param>
	public static void setTipDisplayed(string inTipId) {
		if (!isTipsControllerInitalized()) {
			return;
		}
		
		TipsEntry thisTip = getTipById(inTipId);
		thisTip.tipDisplayed = true;
	}
	
	private static bool checkIfTipDisplayed(string inTipId) {
		if (!isTipsControllerInitalized()) {
			// Reports a tip as already displayed when uninitialized, so nothing is shown.
			return true;
		}
		
		TipsEntry thisTip = getTipById(inTipId);
		return thisTip.tipDisplayed;
	}
	
	public static void quietlySetTipAsSeen(string inTipId) {
		if (!isTipsControllerInitalized()) {
			return;
		}
		
		TipsEntry thisTip = getTipById(inTipId);
		thisTip.tipDisplayed = true;
		if (tipWasSeen != null) {
			tipWasSeen(inTipId);
		}
	}
	
	/// <summary>
	/// Returns false when the tip was just shown and true when it was already seen or the system is
	/// down. The next-tip and response values are stored even if no dialog opens.
	/// </summary>
	public static bool showTipIfUnseen(string inTipId, string inNextTipId = "", GameObject inObj = null, string inMethod = "") {
		if (!isTipsControllerInitalized()) {
			return true;
		}
		
		nextTipId = inNextTipId;
		responseTarget = inObj;
		responseMethod = inMethod;
		
		// An unknown id gives null here and throws on the next access.
		TipsEntry thisTip = getTipById(inTipId);
		Debug.Log("--- TIP DISPLAYED: " + thisTip.tipDisplayed);
		if (!thisTip.tipDisplayed) {
			popup_Tips.singleton.populateDialog(thisTip.tipDisplayTitle, thisTip.tipDisplayString);
			BFWUIManager.singleton.transitionToDialog(BFWUIManager.uiDialogs.HUDGameTip, false);
			thisTip.tipDisplayed = true;
			// Saves right away so the seen state persists. quietlySetTipAsSeen and setTipDisplayed
			// do not save.
			saveTips();
			if (tipWasSeen != null) {
				tipWasSeen(inTipId);
			}
			return false;
		}
		else {
			return true;
		}
	}
	
	public static bool hasTipBeenSeen(string inTipId) {
		return getTipById(inTipId).tipDisplayed;
	}
	
	private static TipsEntry getTipById(string inTipId) {
		if (!isTipsControllerInitalized()) {
			return null;
		}
		else {
			return tLib.tipsList.Find(
				delegate (TipsEntry s) {
				return s.tipId == inTipId;
			}
			);
		}
	}
	
	// Loads the tip data from the saved location into the viewing data
	public static void loadTips() {
		string tipsList = SaveGameController.getSaveGameDataStringValue("TipsViewedTable");
		// The saved format is "|id-flag|id-flag". The leading separator gives an empty first
		// piece, which the length check skips. Ids that contain '-' split into more than two parts
		// and are ignored.
		string[] tipsSubList = tipsList.Split('|');
		for(int i = 0; i < tipsSubList.Length; i++) {
			string[] tipBits = tipsSubList[i].Split('-');
			if (tipBits.Length == 2) {
				// 0 : id
					// 1 : flag
				TipsEntry thisTip = getTipById(tipBits[0]);
				// An id no longer in the library is skipped.
				if (thisTip != null)
					thisTip.tipDisplayed = (tipBits[1] == "1");
			}
		}
	}
	
	// Save the tip data to disk
	private static void saveTips() {
		string finalTipData = string.Empty;
		
		foreach(TipsEntry thisTip in tLib.tipsList) {
			// Example: two tips, with only "A" seen, give "|A-1|B-0".
			finalTipData = finalTipData + "|" + thisTip.tipId + "-" + (thisTip.tipDisplayed ? "1" : "0");
		}
		
		SaveGameController.updateSaveGameEntry("TipsViewedTable", finalTipData);
	}
}
