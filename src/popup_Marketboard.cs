/*
 * Drives a market board dialog for one contest: it lists tradable instruments, narrows them by
 * asset class, sector and a symbol search, shows the chosen instrument's price and an order
 * quantity, and sends buy, sell and short orders. On opening, the popups are rebuilt and then the
 * instrument list is reloaded from GameDataSource, which also rebuilds a symbol-to-index lookup.
 * Every list change ends in populateStockEntries, which feeds the infinite scroller with those
 * indices. Picking an entry stores it as currentStockEntry and currentInstrument, which the
 * quantity buttons and doTransaction need; both do nothing until an entry is picked. A transaction
 * subscribes to the contest data manager and unsubscribes when the matching response arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Mivevik.SpawnSystem;
using System;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.TransactionClasses;
using TelleDex.Common;
using TelleDex.DataModel;
using BFWUIManager_Namespace;

public class popup_Marketboard : UIDialog {
	
	public static popup_Marketboard singleton;
	public IContest		currentContest;
	
	public BFWUIManager.uiDialogs	dialogToReturnTo = BFWUIManager.uiDialogs.none;
	
	/// <summary>
	/// Full instrument list from the last getInstruments call; every filter starts from it, and its
	/// positions are the cell indices given to the scroller.
	/// </summary>
	public List<IInstrument>	indexedInstruments = new List<IInstrument>();
	public List<IInstrument>	currentDisplayedInstruments = new List<IInstrument>();
	/// <summary>
	/// Maps an instrument symbol to its position in indexedInstruments; a symbol appearing twice
	/// would make Dictionary.Add throw while it is being rebuilt.
	/// </summary>
	public Dictionary<string, int>	instrumentIndexLookup = new Dictionary<string, int>();
	
	public GameObject	allStocksButton;
	public GameObject	myStocksButton;
	
	public InfiniteScroller	myInfScroller;
	
	private bool	showAllStocks = false;
	
	public UIPopupList	assetClassPopup;
	public UIPopupList	sectorClassPopup;
	
	private AssetClass	currentAssetClass;
	private string		currentSectorClass;
	
	
	public UILabel	companyNameLabel;
	public UILabel	quantityLabel;
	public UILabel	estimatedOrderTotalLabel;
	public UILabel	currentPositionLabel;
	public UILabel	avgPriceLabel;
	public UILabel	lastSaleLabel;
	public UILabel	PLPositiveLabel;
	public UILabel	PLNegativeLabel;
	
	public UIPopupList	portolioPopup;
	
	public UIToggle		applyTransactionsToAllEntriesToggle;
	
	public GameObject	longDisplayContainer;
	public GameObject	shortDisplayContainer;
	public GameObject	noDisplayContainer;
	
	private MarketboardStockEntry	currentStockEntry;
	
	private IInstrument				currentInstrument = null;
	
	/// <summary>
	/// Order size shown in quantityLabel; starts at 10 on each pick and moves in steps of 5, never
	/// below 5.
	/// </summary>
	private int						currentQuantityToBuy;
	
	public UILabel	contestTypeLabel;
	public GameObject shortIcon;
	public GameObject longIcon;
	public GameObject shortLongIcon;
	
	public UITable stockEntryTable;
	public UIScrollView stockEntryScrollView;
	
	private SpawnPool	stockEntryPool;
	private List<GameObject>	activeStockEntries = new List<GameObject>();
	
	/// <summary>
	///  Search Variables
	/// </summary>
	public UIInput	searchInput;
	public GameObject	searchButton;
	
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDMarketboard;
		singleton = this;
		base.initDialog ();
	}
	
	public override void transitionInPrepare ()
	{
		// The pool is fetched once and kept, because entries returned below must go back to the
		// same pool.
		if (stockEntryPool == null) {
			stockEntryPool = SpawnPoolOverlord.singleton.getSpawnPool("MarketboardStockEntry");

		}
		
		//clear out any stock entries
		while(activeStockEntries.Count > 0) {
			GameObject thisEntry = activeStockEntries[0];
			activeStockEntries.RemoveAt(0);
			stockEntryPool.returnObjToPool( thisEntry );
		}
		
		companyNameLabel.text = "---";
		
		//build the popup lists
		setupPopups();
		
		//turn off search
		searchInput.gameObject.SetActive(false);
		searchButton.SetActive(true);
		
		//available for short?
		longDisplayContainer.SetActive(false);
		shortDisplayContainer.SetActive(false);
		
		// A contest whose portfolio type is All shows the long controls; any other type shows the
		// short controls.
		if(currentContest.ContestPortfolioType == DraftPortfolioType.All) {
			longDisplayContainer.SetActive(true);
		} else {
			shortDisplayContainer.SetActive(true);
		}
	}
	
	public override void transitionInCompleted ()
	{
		// Runs before getInstruments, so on the first opening indexedInstruments is still empty
		// and setScreenDisplay only records the flag; getInstruments then reuses that flag once
		// the data is loaded.
		button_showAllStocks();
		
		getInstruments();
		
		base.transitionInCompleted ();
	}
	
	public override void transitionOutCompleted ()
	{
		myInfScroller.clearDisplay();
		base.transitionOutCompleted ();
	}
	
	public void button_Back ()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, dialogToReturnTo, false);
		dialogToReturnTo = BFWUIManager.uiDialogs.none;
	}
	
	public void button_showAllStocks ()
	{
		setScreenDisplay(true);
	}
	
	public void button_showMyStocks ()
	{
		setScreenDisplay(false);
	}
	
	/// <summary>
	/// The flag is stored even when there is no data, so a later getInstruments call applies it.
	/// With showAll false the list stays empty, so the scroller is cleared and shows no cells.
	/// </summary>
	public void setScreenDisplay ( bool showAll)
	{
		showAllStocks = showAll;
		
		if (indexedInstruments.Count == 0) {
			return;
		}
		
		List<IInstrument>	showInsts = new List<IInstrument>();
		
		//show all
		if (showAll == true) {
			showInsts = new List<IInstrument>(indexedInstruments);
		}
		
		currentDisplayedInstruments = new List<IInstrument>(showInsts);
		
		populateStockEntries(showInsts);
	}
	
	//popup controls
	
	private void setupPopups()
	{
		//add asset classes
		
		assetClassPopup.Clear ();
		
		// These labels must match the case strings in popup_AssetClassUpdated exactly; an
		// unmatched value leaves the asset class unchanged.
		assetClassPopup.AddItem("All");
		assetClassPopup.AddItem("Commodity");
		assetClassPopup.AddItem("Currency");
		assetClassPopup.AddItem("Equity");
		assetClassPopup.AddItem("ETF");
		
		// Selecting the first item ("All") and calling the handler directly sets up the sector
		// popup and the table in turn.
		assetClassPopup.value = assetClassPopup.items[0];
		
		popup_AssetClassUpdated();
	}
	
	public void popup_AssetClassUpdated()
	{
		//determine which asset class is selected
		
		switch (assetClassPopup.value) {
		case "All":
			//get them all
			setAssetClass(AssetClass.None);
			
			break;
		case "Commodity":
			setAssetClass(AssetClass.Commodity);
			
			break;
		case "Currency":
			setAssetClass(AssetClass.Currency);
			
			break;
		case "Equity":
			setAssetClass(AssetClass.Equity);
			
			break;
		case "ETF":
			setAssetClass(AssetClass.ETF);
			
			break;
		}
	}
	
	public void popup_SectorClassUpdated()
	{
		setSectorClass(sectorClassPopup.value);
	}
	

	/// <summary>
	/// Rebuilds the sector popup from the repository's KVPortfolios: all of them for
	/// AssetClass.None, otherwise only those of the chosen class, and then resets the sector to
	/// "All", which filters the table again.
	/// </summary>
	private void setAssetClass(AssetClass inType) {
		currentAssetClass = inType;
		
		//load sector class based upon asset class
		sectorClassPopup.Clear ();
		
		sectorClassPopup.AddItem("All");
		
		foreach (KVPortfolio sectorClass in DataRepositoryManager.instance.KVPortfolios) {

			if (currentAssetClass == AssetClass.None || sectorClass.AssetClass == currentAssetClass) {
				sectorClassPopup.AddItem (sectorClass.Name);
			}
		}
		
		sectorClassPopup.value = sectorClassPopup.items[0];
		
		popup_SectorClassUpdated();
	}
	
	private void setSectorClass(string inType){
		currentSectorClass = inType;
		
		//filter indexedInstrument list by selected popups
		filterMarketboardByPopups();
	}
	
	private void filterMarketboardByPopups() {
		List<IInstrument>	showInstList = getPopupFilteredList();
		
		// Clearing the search box keeps the box in step with the table, which now shows only the
		// popup filter.
		searchInput.value = string.Empty;
		
		//populate the new table
		populateStockEntries(showInstList);
	}
	
	
	/// <summary>
	/// Applies the asset class first and then the sector; for example Equity with a sector keeps
	/// instruments whose AssetClassType is Equity and whose SectorClassTypes contain that sector
	/// name.
	/// </summary>
	private List<IInstrument> getPopupFilteredList() {
		
		//filter by popups
		List<IInstrument>	showInstList = new List<IInstrument>(indexedInstruments);
		
		if (currentAssetClass == AssetClass.None && currentSectorClass == "All") {
			// With no filter the stored list itself is returned rather than the copy made above,
			// so callers must not change it.
			return indexedInstruments;
		}
		
		//asset class
		if (currentAssetClass != AssetClass.None && currentAssetClass != AssetClass.None) {
			showInstList = indexedInstruments.FindAll(s => s.AssetClassType == currentAssetClass);
		}
		

		
		//sector class
		if (currentSectorClass != "All") {
			List<IInstrument>	newInstList = new List<IInstrument>(showInstList);
			
			// showInstList is emptied and refilled from the copy, which keeps only instruments
			// that list the chosen sector.
			showInstList.Clear();
			
			foreach (IInstrument thisInst in newInstList) {
				
				foreach (string thisSector in thisInst.SectorClassTypes) {
					if (thisSector == currentSectorClass) {
						showInstList.Add (thisInst);
					}
				}
				
			}
			
		}
		
		return showInstList;
		
	}
	
	
	/// <summary>
	/// Called with a picked entry; it clears the highlight of the previous entry before switching,
	/// so only one entry is shown as active.
	/// </summary>
	public void updateStockEntryDisplay ( MarketboardStockEntry inEntry ) {
		if (inEntry == null) {
			return;
		}
		
		if (currentStockEntry != null) {
			currentStockEntry.setNotActive();
		}
		
		currentStockEntry = inEntry;
		
		currentInstrument = inEntry.myInstrument;
		
		//check if there's an open position for this instrument
		
		currentPositionLabel.text = "---";
		avgPriceLabel.text = EquationHelper.formatCashValue (inEntry.myInstrument.Price);
		lastSaleLabel.text = "---";
		
		currentQuantityToBuy = 10;
		
		//update the display
		companyNameLabel.text = currentInstrument.InstrumentName;
		quantityLabel.text = currentQuantityToBuy.ToString();
		// Estimated total is price times quantity; for example a price of 20.00 with the starting
		// quantity of 10 shows 200.00.
		estimatedOrderTotalLabel.text = EquationHelper.formatCashValue(currentInstrument.Price * (decimal)currentQuantityToBuy);
		avgPriceLabel.text = EquationHelper.formatCashValue(currentInstrument.Price);
	}
	
	private void doTransaction ( int transType) {
		
		if (currentStockEntry == null)
			return;
		
		BFWUIManager.singleton.showWaitDialog ("Performing Transaction...", false);
		
		string instSymbol = currentInstrument.InstrumentSymbol.ToString();
		// The quantity sent is parsed back from the label, so the label must hold a plain integer.
		int quantity = Convert.ToInt32 (quantityLabel.text);
		
		// transType 1 is sent by the buy and cover buttons, 2 by the sell buttons and 3 by the short
		// buttons; the asset class is the selected instrument's own.
		ITransaction transaction = new Transaction(GameDataSource._repository.UserId, currentContest.ContestId, currentInstrument.AssetClassType, transType, instSymbol, quantity);
		
		Dictionary<string, object> operationArgs = new Dictionary<string, object>();
		operationArgs.Add("transaction", transaction);
		
		// A handler is added on every transaction and removed again when its result arrives.
		GameDataSource._contestDataManager.DataReady += HandleContestOperationResponse;
		GameDataSource._contestDataManager.RequestOperationAction(OperationName.ExecuteTransaction, operationArgs);
	}
	
	/// <summary>
	/// Only ExecuteTransaction responses are handled; on any other operation the handler stays
	/// subscribed. An error text from the response is shown in an OK dialog after the wait dialog
	/// closes.
	/// </summary>
	void HandleContestOperationResponse (OperationResponsePackage response)
	{
		OperationName operation = response.CurrentOperationName;
		
		switch (operation)
		{   
		case OperationName.ExecuteTransaction:
			GameDataSource._contestDataManager.DataReady -= HandleContestOperationResponse;
			BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
			
			if (!String.IsNullOrEmpty(response.Errors))
			{
				BFWUIManager.singleton.showOkDialog ("Transaction Error", "Error completing transaction. Error was: " + response.Errors, string.Empty, null, true);
			}
			
			break;
		}
	}
	
	public void button_buy ()
	{
		doTransaction((int)TransactionTypes.Buy);
	}
	
	public void button_sellShort ()
	{
		//for shorting situations
		doTransaction((int)TransactionTypes.SellShort);
	}
	
	public void button_SellAll ()
	{
		doTransaction((int)TransactionTypes.Sell);
	}
	
	/// <summary>
	/// Covering a short is sent as a plain Buy of the current quantity, the same as button_buy.
	/// </summary>
	public void button_coverAll ()
	{
		doTransaction((int)TransactionTypes.Buy);
	}
	
	public void button_coverSome ()
	{
		doTransaction((int)TransactionTypes.Buy);
	}
	
	public void button_shortMore ()
	{
		doTransaction((int)TransactionTypes.SellShort);
	}
	
	public void button_SellSome ()
	{
		doTransaction((int)TransactionTypes.Sell);
	}
	
	public void button_BuyMore ()
	{
		doTransaction((int)TransactionTypes.Buy);
	}
	
	public void button_Info ()
	{
	}
	
	public void button_moreQuantity ()
	{
		if (currentStockEntry == null) {
			return;
		}
		
		currentQuantityToBuy += 5;
		
		quantityLabel.text = currentQuantityToBuy.ToString();
		estimatedOrderTotalLabel.text = EquationHelper.formatCashValue(currentInstrument.Price * (decimal)currentQuantityToBuy);
	}
	
	public void button_lessQuantity ()
	{
		if (currentStockEntry == null) {
			return;
		}
		
		// Stops at 5, so from 10 one press gives 5 and a second press leaves it at 5.
		if (currentQuantityToBuy == 5)
			return;
		
		currentQuantityToBuy -= 5;
		
		quantityLabel.text = currentQuantityToBuy.ToString();
		estimatedOrderTotalLabel.text = EquationHelper.formatCashValue(currentInstrument.Price * (decimal)currentQuantityToBuy);
	}
	
	public void toggle_applyTransitionToAllEntries ()
	{
		
	}
	
	
	/// <summary>
	/// Reloads every instrument, rebuilds the symbol lookup in list order and then redraws with the
	/// mode last chosen by the all/mine buttons.
	/// </summary>
	public void getInstruments () {
		
		indexedInstruments = GameDataSource._instruments.GetAllInstrumentsAsList();
		
		instrumentIndexLookup.Clear();
		
		for (int x = 0; x < indexedInstruments.Count; x++) {
			instrumentIndexLookup.Add(indexedInstruments[x].InstrumentSymbol, x);
		}
		
		setScreenDisplay(showAllStocks);
	}
	
	/// <summary>
	/// Fills currentDisplayedInstruments and the scroller from the given list; every symbol must be
	/// in instrumentIndexLookup, or the lookup throws.
	/// </summary>
	private void populateStockEntries ( List<IInstrument> showInstList ) {
			
		myInfScroller.clearDisplay();
		
		currentDisplayedInstruments.Clear();
		
		for (int x = 0; x < showInstList.Count; x++) {
			currentDisplayedInstruments.Add (showInstList[x]);
			myInfScroller.addCellToDisplay(instrumentIndexLookup[showInstList[x].InstrumentSymbol]);
		}
		
		myInfScroller.ResetPosition();
	}
	
	
	//SEARCH
	
	public void button_Search ()
	{
		searchButton.SetActive(false);
		
		// The box is prefilled with its default text; the search is applied only when
		// input_searchSubmit runs.
		searchInput.value = searchInput.defaultText;
		
		searchInput.gameObject.SetActive(true);
		searchInput.isSelected = true;
	}
	
	public void input_searchSubmit ()
	{
		searchInput.isSelected = false;
		searchInput.gameObject.SetActive(false);
		searchButton.SetActive(true);
		
		updateEntriesWithSearchedList (searchInput.value);
	}
	
	/// <summary>
	/// Keeps instruments from the popup-filtered list whose symbol starts with the trimmed search
	/// text, compared case-insensitively character by character. For example "aa" keeps "AAPL",
	/// "aap" drops a symbol "AA" because it is shorter, and an empty search keeps every instrument.
	/// </summary>
	private void updateEntriesWithSearchedList( string searchString ) {
		//update the list with the passed string
		
		//get the currently popup filtered list
		
		List<IInstrument>	showInstList = getPopupFilteredList();
		
		List<IInstrument>	newShowInstList = new List<IInstrument>();
		bool	setIt = false;
		
		
		char[]	lookArray = searchString.Trim().ToCharArray();
		
		foreach (IInstrument	thisInstrument in showInstList) {
			setIt = true;
			
			char[]	newCharArray = thisInstrument.InstrumentSymbol.ToCharArray();
			
			for (int x = 0; x < lookArray.Length; x++) {
				
				if (newCharArray.Length < lookArray.Length) {
					setIt = false;
					break;
				}
				
				if (newCharArray[x].ToString().ToLowerInvariant() != lookArray[x].ToString().ToLowerInvariant()) {
					setIt = false;
					break;
				}
				
			}
			
			if (setIt == true) {
				newShowInstList.Add (thisInstrument);
			}
			
		}
		
		populateStockEntries (newShowInstList);
	}
}
