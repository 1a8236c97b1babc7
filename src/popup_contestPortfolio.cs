/*
 * Drives a contest portfolio dialog that shows the user's short and long holdings in pooled block
 * entries, lets them trade an existing holding from a stock-info panel, and lets them buy a new
 * instrument picked from a filterable mini marketboard. Opening runs transitionInPrepare, which
 * fills the header labels and clears old blocks, and then transitionInCompleted, which builds the
 * blocks from openedHoldingsCalculator. Only one of three containers (portfolio, stock info, mini
 * marketboard) is normally active at a time, and the button handlers switch between them. Every
 * trade goes through the contest data manager as an ExecuteTransaction request. One shared handler
 * receives both those replies and market data updates, and it uses currentTransactionAction to
 * choose between rebuilding the blocks and appending the newly bought holding.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mivevik.SpawnSystem;
using TelleDex.DataModel;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.TransactionClasses;
using TelleDex.DataModel.InstrumentData;
using TelleDex.Common;

public class popup_contestPortfolio : UIDialog
{
	public UILabel titleLabel;
	public UILabel rankingLabel;
	public UILabel returnLabel;

	public UILabel spendAvailableLabel;

	public UILabel currentPrizeLabel;
	

	public UIScrollView blockEntryScrollView;
	public UITable blockEntryTable;

	public GameObject longIcon;
	public GameObject shortIcon;
	public GameObject shortLongIcon;

	/// <summary>
	/// Must be set before the dialog opens, because transitionInPrepare reads it with no null
	/// check; transitionOutCompleted sets it back to null.
	/// </summary>
	public IContest currentContest;

	/// <summary>
	/// Supplies the short and long holding lists; populateBlockEntries and updateAvailableToSpend
	/// do nothing while it is null.
	/// </summary>
	public IHoldingsCalculator openedHoldingsCalculator;
	/// <summary>
	/// Block entry objects taken from contestBlockEntryPool, kept so clearEntries can hand each one
	/// back.
	/// </summary>
	private List<GameObject> contestBlockActiveList = new List<GameObject>();
	private List<GameObject> activeStockEntries = new List<GameObject>();
	enum transactionActions
	{
		BuyingAndSelling,
		BuyingNewInstrument
	}
	/// <summary>
	/// Set just before each transaction request, so the reply handler knows whether to rebuild the
	/// portfolio or append one new holding to a block.
	/// </summary>
	private transactionActions currentTransactionAction;

	/// <summary>
	/// Assigned in initDialog so other code can reach the live dialog instance.
	/// </summary>
	public static popup_contestPortfolio singleton;

	public popup_contestPortfolio()
	{
	}

	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDContestPortfolio;
		
		// The static reference is set before base.initDialog runs, so it is already valid during
		// the base initialisation.
		singleton = this;
		base.initDialog ();
	}

	ContestPortfolioBlockEntry longBlock;
	ContestPortfolioBlockEntry shortBlock;

	SpawnPool contestBlockEntryPool;
	GameObject newPoolEntry;

	/// <summary>
	/// Fills the header from currentContest, shows the one portfolio-type icon that matches, resets
	/// the search and container visibility, and gets the block pool on first use.
	/// </summary>
	public override void transitionInPrepare ()
	{
		titleLabel.text = "'" + currentContest.Name + "' Contest Portfolio";
		rankingLabel.text = currentContest.MyLastTopRank.ToString();
		
		currentPrizeLabel.text = EquationHelper.formatCashValue(currentContest.TopPrize);

		// The same potential PnL value sets both the colour and the text, so the two always agree.
		decimal colorCheck = currentContest.UserContestantInfo.CalculatePotentialPnL();

		returnLabel.color = GameDataSource.singleton.getPNLColor(colorCheck);
		returnLabel.text = EquationHelper.formatCashValue(colorCheck);

		// The first time the dialog opens, the active list is empty and the loop never touches
		// contestBlockEntryPool, which is still null until the lookup below.
		clearEntries ();
		longIcon.SetActive (currentContest.ContestPortfolioType == DraftPortfolioType.Long);
		shortIcon.SetActive (currentContest.ContestPortfolioType == DraftPortfolioType.Short);
		shortLongIcon.SetActive (currentContest.ContestPortfolioType == DraftPortfolioType.All);

		searchInput.gameObject.SetActive(false);
		searchButton.SetActive(true);

		sectorClassContainer.SetActive (false);
		stockInfo_container.SetActive (false);
		contestPortfolio_container.SetActive (true);
		miniMarketboardContainer.SetActive (false);

		if (contestBlockEntryPool == null)
		{
			contestBlockEntryPool = SpawnPoolOverlord.singleton.getSpawnPool("ContestPortfolioBlockEntry");
		}

		base.transitionInPrepare ();

	}

	/// <summary>
	/// Blocks are built only after the transition finishes, and the available cash is refreshed
	/// first.
	/// </summary>
	public override void transitionInCompleted ()
	{
		updateAvailableToSpend ();

		populateBlockEntries ();

		base.transitionInCompleted ();

		
		// Market data replies from the instruments manager reach the same handler used for
		// transactions and are sent on through its GetMarketData case; transitionOutCompleted
		// removes this subscription again.
		GameDataSource._instrumentsDataManager.DataReady += HandleDataOperationResponse;
	}

	/// <summary>
	/// Sector entries go back to the pool here, but block entries stay until the next
	/// transitionInPrepare calls clearEntries.
	/// </summary>
	public override void transitionOutCompleted ()
	{
		foreach (GameObject obj in sectorClassEntries)
		{
			SpawnPoolOverlord.singleton.returnObjectToPool(obj);
		}
		
		sectorClassEntries.Clear();
		
		currentContest = null;
		openedHoldingsCalculator = null;
		
		
		GameDataSource._instrumentsDataManager.DataReady -= HandleDataOperationResponse;
	}

	/// <summary>
	/// Removes entries from the front until the list is empty, and returns each one to the pool
	/// even if its deInitEntry call throws.
	/// </summary>
	private void clearEntries()
	{
		while (contestBlockActiveList.Count > 0)
		{
			GameObject s = contestBlockActiveList[0];
			contestBlockActiveList.RemoveAt (0);

			try 
			{
				
				// Any exception from deInitEntry is caught and ignored, so one bad entry cannot
				// stop the others from being returned.
				s.GetComponent<ContestPortfolioBlockEntry>().deInitEntry();
			}
			catch
			{}

			contestBlockEntryPool.returnObjToPool(s);

		}
	}

	/// <summary>
	/// Both references must be present, even though only the contest is read; during the gap after
	/// transitionOutCompleted the label keeps its old value.
	/// </summary>
	public void updateAvailableToSpend()
	{
		if (currentContest == null || openedHoldingsCalculator == null)
		{
			return;
		}
		spendAvailableLabel.text = EquationHelper.formatCashValue (currentContest.UserContestantInfo.AvailableCash);
	}

	public void button_Back()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog (myDialogType, BFWUIManager.uiDialogs.HUDContestChat, false);
	}

	/// <summary>
	/// For an All contest the short block is added first and the long block second; Short or Long
	/// contests get a single block. Each block receives every holding returned for its type.
	/// </summary>
	private void populateBlockEntries()
	{
		if (openedHoldingsCalculator == null)
		{
			Debug.LogWarning("--- No opened holdings!");
			return;
		}

		if (currentContest.ContestPortfolioType == DraftPortfolioType.Short || currentContest.ContestPortfolioType == DraftPortfolioType.All)
		{
			shortBlock = addBlockEntryPoolEntry(1, DraftPortfolioType.Short);

			List<IHolding> shortHoldings = openedHoldingsCalculator.GetSelectedHoldings(DraftPortfolioType.Short);
			Debug.Log ("---- SHORT HOLDINGS FOUND: " + shortHoldings.Count);

			if (shortHoldings.Count > 0)
			{
				foreach (IHolding ih in shortHoldings)
				{
					shortBlock.addBlockEntry(ih);
				}
			}
		}


		if (currentContest.ContestPortfolioType == DraftPortfolioType.Long || currentContest.ContestPortfolioType == DraftPortfolioType.All)
		{

			longBlock = addBlockEntryPoolEntry(0, DraftPortfolioType.Long);

			List<IHolding> longHoldings = openedHoldingsCalculator.GetSelectedHoldings(DraftPortfolioType.Long);
			Debug.Log ("---- LONG HOLDINGS FOUND: " + longHoldings.Count);

			if (longHoldings.Count > 0)
			{
				foreach (IHolding ih in longHoldings)
				{
					longBlock.addBlockEntry(ih);
				}
			}

		}




		// With Custom sorting the table lays out the blocks with its own comparison rather than by
		// name, and the scroll view is reset after that layout.
		blockEntryTable.sorting = UITable.Sorting.Custom;
		blockEntryTable.Reposition();
		
		blockEntryScrollView.ResetPosition();

	}

	/// <summary>
	/// Runs on GetMarketData replies: it refreshes every stock entry in whichever blocks exist,
	/// then recomputes the return label in the same way transitionInPrepare does.
	/// </summary>
	private void updateMarketData()
	{
		if (shortBlock != null)
		{
			shortBlock.activeStockEntries.ForEach (s => {
				s.GetComponent<ContestPortfolioStockEntry>().UpdateMarketData();
			});
		}

		if (longBlock != null)
		{
			longBlock.activeStockEntries.ForEach (s => {
				s.GetComponent<ContestPortfolioStockEntry>().UpdateMarketData();
			});
		}
		decimal colorCheck = currentContest.UserContestantInfo.CalculatePotentialPnL();
		
		returnLabel.color = GameDataSource.singleton.getPNLColor(colorCheck);
		returnLabel.text = EquationHelper.formatCashValue(colorCheck);
	}
	/// <summary>
	/// Takes a pooled block, parents it under the table with unit scale and zero local position so
	/// the table can place it, records it for clearEntries, and initialises it for the given
	/// portfolio type.
	/// </summary>
	private ContestPortfolioBlockEntry addBlockEntryPoolEntry(int entryNum, DraftPortfolioType inType)
	{
		newPoolEntry = contestBlockEntryPool.getObjFromPool ();

		newPoolEntry.transform.parent = blockEntryTable.transform;

		newPoolEntry.transform.localScale = Vector3.one;
		newPoolEntry.transform.localPosition = Vector3.zero;


		contestBlockActiveList.Add(newPoolEntry);

		ContestPortfolioBlockEntry entryConnector = newPoolEntry.GetComponent<ContestPortfolioBlockEntry>();

		
		entryConnector.initEntry(blockEntryTable, inType);
		

			
		return entryConnector;
		

	}

	#region ----------------------------STOCK INFO----------------------

	public UILabel stockInfo_stockNameLabel;
	public UILabel stockInfo_stockSymbolLabel;
	public UIInput stockInfo_quantityInput;
	public UILabel stockInfo_currentPositionLabel;
	public UILabel stockInfo_avgPriceLabel;
	public UILabel stockInfo_lastSaleLabel;
	public UILabel stockInfo_PnLLabel;

	public UILabel stockInfo_estimatedOrderTotal;

	public UITexture stockInfo_icon;

	public GameObject stockInfo_buttons_longPosition;
	public GameObject stockInfo_buttons_shortPosition;
	public GameObject stockInfo_buttons_noPosition;
	public GameObject stockInfo_buttons_buyStock;

	public GameObject stockInfo_longIcon;
	public GameObject stockInfo_shortIcon;

	public GameObject stockInfo_container;
	public GameObject contestPortfolio_container;

	/// <summary>
	/// The holding and the instrument shown in the stock-info panel for an existing position;
	/// doTransaction and the sell/cover buttons read these.
	/// </summary>
	private IHolding stockInfo_portHoldingOpen;
	private IInstrument stockInfo_instrumentOpen;

	/// <summary>
	/// The quantity used by every buy, sell, short and cover button. It is reset to 1 each time the
	/// panel opens and kept at 1 or more by the quantity controls.
	/// </summary>
	private int stockInfo_sharesToPurchase;

	/// <summary>
	/// True while the panel shows instrumentBeingPurchased rather than an existing holding;
	/// updateOrderTotal reads it to choose which price to use.
	/// </summary>
	private bool stockIsBeingPurchased;

	/// <summary>
	/// The last valid typed quantity, written back into the input when non-numeric text is entered.
	/// </summary>
	private int lastEnteredInputValue;

	/// <summary>
	/// Switches from the portfolio to the stock-info panel for an existing holding. The button set
	/// depends on which lists hold it: only long shows long buttons, only short shows short
	/// buttons, and both shows the no-position set. A holding in neither list shows no button set
	/// at all.
	/// </summary>
	public void showStockInfoForInstrument(IHolding inHolding, DraftPortfolioType inPortType)
	{

		List<IHolding> shortHoldings = openedHoldingsCalculator.GetSelectedHoldings(DraftPortfolioType.Short);
		List<IHolding> longHoldings = openedHoldingsCalculator.GetSelectedHoldings(DraftPortfolioType.Long);

		stockInfo_container.SetActive (true);
		
		
		NGUITools.MarkParentAsChanged(stockInfo_container);
		
		
		stockInfo_longIcon.gameObject.SetActive (inPortType == DraftPortfolioType.Long);
		stockInfo_shortIcon.gameObject.SetActive (inPortType == DraftPortfolioType.Short);
		

		lastEnteredInputValue = 0;

		// Turns every box collider under the panel back on so its buttons respond again.
		BoxCollider[] bc = stockInfo_container.gameObject.GetComponentsInChildren<BoxCollider> ();

		foreach (BoxCollider b in bc)
		{
			if (b != null)
			{
				b.enabled = true;

			}
		}


		contestPortfolio_container.SetActive (false);

		stockInfo_sharesToPurchase = 1;
		stockInfo_quantityInput.value = stockInfo_sharesToPurchase.ToString ();




		stockInfo_portHoldingOpen = inHolding;

		// The instrument is looked up by the holding's symbol, so price, name and icon come from
		// the instrument data while share count and value come from the holding.
		stockInfo_instrumentOpen = GameDataSource._instruments.GetInstrument (inHolding.Symbol);

		stockInfo_buttons_longPosition.SetActive (longHoldings.Contains (inHolding) && !shortHoldings.Contains (inHolding));
		stockInfo_buttons_shortPosition.SetActive (shortHoldings.Contains (inHolding) && !longHoldings.Contains (inHolding));
		stockInfo_buttons_noPosition.SetActive (longHoldings.Contains (inHolding) && shortHoldings.Contains (inHolding));
		stockInfo_buttons_buyStock.SetActive (false);



		//----Get Icon
		if (stockInfo_instrumentOpen.InstrumentImage == null)
		{

			stockInfo_icon.gameObject.SetActive (false);

		}
		else
		{
			stockInfo_icon.gameObject.SetActive (true);
			stockInfo_icon.mainTexture = stockInfo_instrumentOpen.InstrumentImage;
		}


		stockInfo_stockNameLabel.text = stockInfo_instrumentOpen.InstrumentName;

		stockInfo_stockSymbolLabel.text = stockInfo_instrumentOpen.InstrumentSymbol;

		stockInfo_currentPositionLabel.text = stockInfo_portHoldingOpen.Shares.ToString ();

		stockInfo_avgPriceLabel.text = EquationHelper.formatCashValue(stockInfo_instrumentOpen.Price);

		stockInfo_lastSaleLabel.text = EquationHelper.formatCashValue (stockInfo_portHoldingOpen.GetCurrentValue ());

		stockInfo_icon.mainTexture = stockInfo_instrumentOpen.InstrumentImage;

		stockInfo_PnLLabel.color = GameDataSource.singleton.getPNLColor(stockInfo_instrumentOpen.PriceChangeSinceClosing);
		stockInfo_PnLLabel.text = EquationHelper.formatCashValue (stockInfo_instrumentOpen.PriceChangeSinceClosing);

		updateOrderTotal ();
	}

	/// <summary>
	/// Fills the same panel for a purchase of instrumentBeingPurchased; there is no position, so
	/// the position, last sale and PnL labels show dashes and only the buy-stock buttons are shown.
	/// </summary>
	private void showStockInfoForPurchaseStock()
	{
		stockInfo_container.SetActive (true);

		BoxCollider[] bc = stockInfo_container.gameObject.GetComponentsInChildren<BoxCollider> ();
		
		foreach (BoxCollider b in bc)
		{
			if (b != null)
			{
				b.enabled = true;
				
			}
		}

		stockInfo_sharesToPurchase = 1;
		stockInfo_quantityInput.value = stockInfo_sharesToPurchase.ToString ();

		stockInfo_buttons_longPosition.SetActive (false);
		stockInfo_buttons_shortPosition.SetActive (false);
		stockInfo_buttons_noPosition.SetActive (false);
		stockInfo_buttons_buyStock.SetActive (true);




		stockInfo_stockNameLabel.text = instrumentBeingPurchased.InstrumentName;
		
		stockInfo_stockSymbolLabel.text = instrumentBeingPurchased.InstrumentSymbol;
		
		stockInfo_currentPositionLabel.text = "---";
		
		stockInfo_avgPriceLabel.text = EquationHelper.formatCashValue(instrumentBeingPurchased.Price);
		
		stockInfo_lastSaleLabel.text = "--";
		
		stockInfo_PnLLabel.text = "--";
		
		stockInfo_icon.mainTexture = instrumentBeingPurchased.InstrumentImage;
		
		updateOrderTotal ();
	}

	/// <summary>
	/// Estimated total is quantity times the current price, for example 3 shares at 12.50 gives
	/// 37.50. Any exception is swallowed, which leaves the label as it was.
	/// </summary>
	private void updateOrderTotal()
	{
		try 
		{
			if (stockIsBeingPurchased)
			{
				stockInfo_estimatedOrderTotal.text = EquationHelper.formatCashValue(((decimal)stockInfo_sharesToPurchase) * instrumentBeingPurchased.Price);
			}
			else
			{
				stockInfo_estimatedOrderTotal.text = EquationHelper.formatCashValue(((decimal)stockInfo_sharesToPurchase) * stockInfo_instrumentOpen.Price);
			}
		} 
		catch
		{
			
		}
	}

	/// <summary>
	/// Sends the purchase request and then returns to the portfolio view; the new holding is
	/// appended when the reply arrives.
	/// </summary>
	public void button_buyStock()
	{
		miniMarketboard_stockCountSelected ();

		stockInfo_container.SetActive (false);
		contestPortfolio_container.SetActive (true);
	}

	public void button_cancelBuyStock()
	{
		stockIsBeingPurchased = false;

		stockInfo_container.SetActive (false);
		contestPortfolio_container.SetActive (true);
	}

	public void button_buy()
	{
		doTransaction ((int)TransactionTypes.Buy, stockInfo_sharesToPurchase);
	}

	/// <summary>
	/// The quantity is checked against the shares held before the request is sent, and the request
	/// is refused when it is larger.
	/// </summary>
	public void button_sellShort()
	{
		if (stockInfo_sharesToPurchase > stockInfo_portHoldingOpen.Shares)
		{
			BFWUIManager.singleton.showOkDialog ("More Than You Have!", "You can't sell more shares of a stock than you have!");
			return;
		}

		doTransaction ((int)TransactionTypes.SellShort, stockInfo_sharesToPurchase);
	}

	private int confirmTransType;
	private int confirmTransAmount;

	/// <summary>
	/// Saves the type and amount for confirmDoTransaction, which the yes/no dialog calls by name on
	/// this game object when the user confirms, so that method name must stay the same.
	/// </summary>
	public void button_SellAll()
	{
		confirmTransType = (int)TransactionTypes.Sell;
		confirmTransAmount = stockInfo_portHoldingOpen.Shares;

		BFWUIManager.singleton.showYesNoDialog ("Really Sell All?", "Sell all " + stockInfo_portHoldingOpen.Shares.ToString () + " of " + stockInfo_instrumentOpen.InstrumentSymbol + " for " + EquationHelper.formatCashValue (stockInfo_instrumentOpen.Price * stockInfo_portHoldingOpen.Shares) + "?", "confirmDoTransaction", string.Empty, this.gameObject, false);

	}

	
	public void button_coverAll()
	{
		// Uses the absolute share count, so a holding of -20 shares becomes a buy of 20.
		doTransaction ((int)TransactionTypes.Buy, Math.Abs (stockInfo_portHoldingOpen.Shares));
	}
	
	public void button_coverSome()
	{
		doTransaction ((int)TransactionTypes.Buy, stockInfo_sharesToPurchase); 
	}

	public void button_shortMore()
	{
		doTransaction ((int)TransactionTypes.SellShort, stockInfo_sharesToPurchase);
	}

	public void button_SellSome()
	{
		if (stockInfo_sharesToPurchase > stockInfo_portHoldingOpen.Shares)
		{
			BFWUIManager.singleton.showOkDialog ("More Than You Have!", "You can't sell more shares of a stock than you have!");
			return;
		}

		doTransaction ((int)TransactionTypes.Sell, stockInfo_sharesToPurchase); 
	}

	public void button_BuyMore()
	{
		doTransaction ((int)TransactionTypes.Buy, stockInfo_sharesToPurchase);
	}

	public void confirmDoTransaction()
	{
		doTransaction (confirmTransType, confirmTransAmount);
	}



	public void button_StockStats()
	{
		popup_stockProfile.openDialog(stockInfo_instrumentOpen.InstrumentSymbol, stockInfo_instrumentOpen.AssetClassType, stockInfo_instrumentOpen.InstrumentName);
	}

	public void button_closeStockInfo()
	{
		stockInfo_container.SetActive (false);
		contestPortfolio_container.SetActive (true);
	}

	/// <summary>
	/// The count has no upper limit here; the order total is recalculated after every change.
	/// </summary>
	public void button_addQuantity()
	{
		stockInfo_sharesToPurchase ++;

		stockInfo_quantityInput.value = stockInfo_sharesToPurchase.ToString ();

		updateOrderTotal ();
	}
	
	public void button_subtractQuantity()
	{
		stockInfo_sharesToPurchase --;
		
		// The quantity never goes below 1 with the buttons, nor with typed input.
		if (stockInfo_sharesToPurchase == 0)
		{
			stockInfo_sharesToPurchase = 1;
		}
		
		stockInfo_quantityInput.value = stockInfo_sharesToPurchase.ToString ();

		updateOrderTotal ();
	}

	/// <summary>
	/// An empty input returns without changing the quantity. Non-numeric text is replaced with the
	/// last valid value, so typing "abc" after "5" shows "5" again.
	/// </summary>
	public void input_quantityeChanged()
	{
		string newValue = stockInfo_quantityInput.value;

		int errorCheck = 0;

		if (string.IsNullOrEmpty(stockInfo_quantityInput.value) || !Int32.TryParse(newValue, out errorCheck))
		{
			if (!string.IsNullOrEmpty (stockInfo_quantityInput.value))
			{
				stockInfo_quantityInput.value = lastEnteredInputValue.ToString ();
			}
			return;

		}

		lastEnteredInputValue = System.Convert.ToInt32 (newValue);

		// A typed 0 or negative number is raised to 1, as the subtract button does.
		if (lastEnteredInputValue < 1)
		{
			lastEnteredInputValue = 1;
			stockInfo_quantityInput.value = lastEnteredInputValue.ToString ();
		}
		
		stockInfo_sharesToPurchase = lastEnteredInputValue;
		
		updateOrderTotal ();



	}

	/// <summary>
	/// Builds a transaction for the open holding's symbol and the current contest, records it as a
	/// buy-or-sell action, subscribes for the reply and then sends the request; the subscription
	/// has to be in place before the request goes out.
	/// </summary>
	private void doTransaction(int transType, int quantity)
	{
		BFWUIManager.singleton.showWaitDialog("Performing Transaction...");

		string symbol = stockInfo_portHoldingOpen.Symbol;

		ITransaction runTransaction = new Transaction (GameDataSource._repository.UserId, currentContest.ContestId, stockInfo_instrumentOpen.AssetClassType, transType, symbol, quantity);

		Dictionary<string, object> ops = new Dictionary<string, object> ();
		ops.Add ("transaction", runTransaction);

		currentTransactionAction = transactionActions.BuyingAndSelling;

		GameDataSource._contestDataManager.DataReady += HandleDataOperationResponse;

		GameDataSource._contestDataManager.RequestOperationAction (OperationName.ExecuteTransaction, ops);
	}

	/// <summary>
	/// The handler for both transaction replies and market data. For ExecuteTransaction it
	/// unsubscribes from the contest manager first, so each request triggers exactly one handling.
	/// On error it shows the message; on success it either rebuilds the blocks or appends the new
	/// holding, then refreshes available cash.
	/// </summary>
	private void HandleDataOperationResponse (OperationResponsePackage response)
	{
		switch (response.CurrentOperationName)
		{
		case OperationName.ExecuteTransaction:

			GameDataSource._contestDataManager.DataReady -= HandleDataOperationResponse;

			if (!string.IsNullOrEmpty (response.Errors))
			{
				BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);

				BFWUIManager.singleton.showOkDialog("Transaction Error", "Error completing transaction. Error was: " + response.Errors);

			}
			else
			{
				if (currentTransactionAction == transactionActions.BuyingAndSelling)
				{
					BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);

					button_closeStockInfo ();

					clearEntries();
					
					populateBlockEntries ();
				}
				else if (currentTransactionAction == transactionActions.BuyingNewInstrument)
				{
					if (makingForBlockEntry != null)
					{
						// The new holding is found by the saved symbol among all holdings; Find
						// gives null when there is no match, and that null is what gets passed to
						// the block.
						makingForBlockEntry.addBlockEntry(openedHoldingsCalculator.AllHoldings.Find(s => s.Symbol == lastSymbolPurchased));

					}

					BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);

					lastSymbolPurchased = null;
					makingForBlockEntry = null;

					contestPortfolio_container.SetActive (true);

				}
				updateAvailableToSpend();
			}
			break;
		case OperationName.GetMarketData:
			updateMarketData();
			break;
		}
	}

		
		
		#endregion

	#region ----------------------MINI MARKETBOARD STUFF------------------------------

	public GameObject miniMarketboardContainer;


	private string lastSymbolPurchased;
	private ContestPortfolioBlockEntry makingForBlockEntry;

	/// <summary>
	/// Remembers the block that a purchase will be added to, resets the filters to All, hides the
	/// portfolio and loads the full instrument list.
	/// </summary>
	public void showMiniMarketboard(ContestPortfolioBlockEntry makeForThisBlock = null)
	{
		makingForBlockEntry = makeForThisBlock;

		setupPopups ();

		assetClassPopup.value = "All";

		contestPortfolio_container.SetActive (false);
		miniMarketboardContainer.SetActive (true);

		getInstruments ();

	}

	/// <summary>
	/// With a selection it switches to purchase mode and saves the symbol so the reply handler can
	/// find the new holding; without one it returns to the portfolio and forgets the target block.
	/// </summary>
	public void hideMiniMarketboard(IInstrument selectedInstrument = null)
	{
		miniMarketboardContainer.SetActive (false);

		if (selectedInstrument != null)
		{
			stockIsBeingPurchased = true;
			lastSymbolPurchased = selectedInstrument.InstrumentSymbol;

			instrumentBeingPurchased = selectedInstrument;

			showStockInfoForPurchaseStock();
		}
		else
		{
			contestPortfolio_container.SetActive (true);
			makingForBlockEntry = null;
		}
	}

	/// <summary>
	/// Unlike doTransaction, the player id comes from the contestant info and the symbol from the
	/// chosen instrument; purchase mode is switched off before the request is sent.
	/// </summary>
	private void miniMarketboard_stockCountSelected()
	{
		BFWUIManager.singleton.showWaitDialog("Purchasing Stock...");

		stockIsBeingPurchased = false;

		Dictionary<string, object> ops = new Dictionary<string, object> ();

		ITransaction runTransaction = new Transaction (currentContest.UserContestantInfo.PlayerId, currentContest.ContestId, instrumentBeingPurchased.AssetClassType, (int)TransactionTypes.Buy, instrumentBeingPurchased.InstrumentSymbol, stockInfo_sharesToPurchase);

		ops.Add ("transaction", runTransaction);

		currentTransactionAction = transactionActions.BuyingNewInstrument;

		GameDataSource._contestDataManager.DataReady += HandleDataOperationResponse;

		GameDataSource._contestDataManager.RequestOperationAction (OperationName.ExecuteTransaction, ops);
	}

	public void button_miniMarketboard_Cancel()
	{
		hideMiniMarketboard ();
	}

	#endregion

	public List<IInstrument> indexedInstruments = new List<IInstrument>();
	public List<IInstrument> currentDisplayedInstruments = new List<IInstrument>();
	/// <summary>
	/// Maps each symbol to its position in indexedInstruments; the infinite scroller is given these
	/// positions rather than the instruments themselves.
	/// </summary>
	public Dictionary<string, int> instrumentIndexLookup = new Dictionary<string, int>();


	/// <summary>
	/// Reloads every instrument and rebuilds the symbol index, then shows them all. Dictionary.Add
	/// throws if two instruments share a symbol.
	/// </summary>
	public void getInstruments()
	{
		{
			indexedInstruments = GameDataSource._instruments.GetAllInstrumentsAsList();

			instrumentIndexLookup.Clear();
			for (int i = 0; i < indexedInstruments.Count; i++)
			{
				instrumentIndexLookup.Add(indexedInstruments[i].InstrumentSymbol, i);
			}


		}

		populateStockEntries(indexedInstruments);
	}

	public InfiniteScroller myInfScroller;

	private IInstrument instrumentBeingPurchased;



	/// <summary>
	/// Each shown instrument is passed to the scroller as its index in the full list, so a filtered
	/// list still points at the right cells. A symbol missing from the lookup throws
	/// KeyNotFoundException.
	/// </summary>
	private void populateStockEntries(List<IInstrument> showInstList)
	{

		myInfScroller.clearDisplay();

		currentDisplayedInstruments.Clear();

		for(int i = 0; i< showInstList.Count; i++)
		{
			currentDisplayedInstruments.Add(showInstList[i]);
			myInfScroller.addCellToDisplay(instrumentIndexLookup[showInstList[i].InstrumentSymbol]);

		}

		myInfScroller.ResetPosition();

	}

	#region -----SECTOR STUFF--------------

	public UIPopupList assetClassPopup;
	public UILabel sectorClassLabel;
	
	public UITable sectorClassTable;
	public GameObject sectorClassContainer;
	public UIScrollView sectorClassScroller;
	
	private AssetClass currentAssetClass;
	private string currentSectorClass;
	
	private List<GameObject> sectorClassEntries = new List<GameObject>();
	
	private SpawnPool _sectorClassSpawnPool;
	
	/// <summary>
	/// Fetches the sector entry pool on first use and caches it; it logs an error if the pool still
	/// cannot be found.
	/// </summary>
	private SpawnPool sectorClassSpawnPool
	{
		get
		{
			if (_sectorClassSpawnPool == null)
			{
				
				_sectorClassSpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("TradingTypeEntries");
				
			}
			
			if (_sectorClassSpawnPool == null)
			{
				Debug.LogError("--- ERROR: Unable to get spawn pool for popup_contests.");
				
			}
			
			return _sectorClassSpawnPool;
		}
	}
	
	/// <summary>
	/// Rebuilds the asset class choices with All selected and applies them at once, which in turn
	/// resets the sector list and the shown instruments.
	/// </summary>
	private void setupPopups()
	{
		assetClassPopup.Clear();

		assetClassPopup.AddItem("All");
		assetClassPopup.AddItem("Commodity");
		assetClassPopup.AddItem("Currency");
		assetClassPopup.AddItem("Equity");
		assetClassPopup.AddItem("ETF");
		
		assetClassPopup.value = assetClassPopup.items[0];
		
		popup_AssetClassUpdated ();
	}
	
	private void addSectorClassEntry(string entryString)
	{
		GameObject newSectorClassEntry = sectorClassSpawnPool.getObjFromPool ();
		
		TradingTypeEntry entryConnector = newSectorClassEntry.GetComponent<TradingTypeEntry> ();
		
		entryConnector.init (entryString, this.gameObject);
		
		
		
		
		sectorClassEntries.Add(newSectorClassEntry);
		
		newSectorClassEntry.transform.parent = sectorClassTable.transform;
		
		newSectorClassEntry.transform.localScale = Vector3.one;
		newSectorClassEntry.transform.localPosition = Vector3.zero;
		
		
	}
	
	/// <summary>
	/// Maps the popup text to an asset class, with All meaning AssetClass.None; any other text does
	/// nothing.
	/// </summary>
	public void popup_AssetClassUpdated()
	{
		switch (assetClassPopup.value)
		{
		case "All":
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
	
	/// <summary>
	/// Returns the old sector entries to the pool, adds an All entry plus each portfolio category
	/// of the chosen asset class (or every category for None), then resets the sector to All, which
	/// refilters the list.
	/// </summary>
	private void setAssetClass(AssetClass inType)
	{
		currentAssetClass = inType;
		
		
		
		
		foreach (GameObject o in sectorClassEntries)
		{
			SpawnPoolOverlord.singleton.returnObjectToPool(o);
		}
		
		sectorClassEntries.Clear();
		
		addSectorClassEntry("All");
		
		
		
		foreach (KVPortfolio cats in DataRepositoryManager.instance.KVPortfolios)
		{
			if (currentAssetClass == AssetClass.None || cats.AssetClass == currentAssetClass)
			{
				addSectorClassEntry(cats.Name);
			}
		}

		
		setSectorClass ("All");
	}
	
	/// <summary>
	/// The table is repositioned after the container becomes active, and each entry receives the
	/// current sector name through SendMessage, which calls a method of that name on the entry's
	/// components.
	/// </summary>
	public void button_showSectorClasses()
	{
		sectorClassContainer.SetActive (true);
		
		sectorClassTable.Reposition ();
		sectorClassScroller.ResetPosition ();
		
		sectorClassEntries.ForEach (s => {
			s.SendMessage("selectedEntryUpdated", sectorClassLabel.text);
		});
		
	}
	
	public void button_hideSectorClasses()
	{
		sectorClassContainer.SetActive (false);
	}
	
	
	/// <summary>
	/// Hides the sector picker, shows the chosen name and refilters the instrument list.
	/// </summary>
	public void setSectorClass(string inType)
	{
		sectorClassContainer.SetActive (false);
		
		sectorClassLabel.text = inType;
		
		
		currentSectorClass = inType;
		
		filterMarketboardByPopups();
	}

	private void filterMarketboardByPopups()
	{
		List<IInstrument> instrumentResults = getPopupFilteredList();
		
		// The search text is cleared because the new list is filtered only by the popups.
		searchInput.value = string.Empty;

		populateStockEntries(instrumentResults);
	}


	/// <summary>
	/// With All/All it returns the shared indexedInstruments list itself, not a copy. Otherwise it
	/// keeps instruments of the chosen asset class and then those whose sector list contains the
	/// chosen sector; for example, Equity plus sector X keeps only equities that list X.
	/// </summary>
	private List<IInstrument> getPopupFilteredList()
	{
		List<IInstrument> instrumentResults = new List<IInstrument> (indexedInstruments);
		
		

		if (currentAssetClass == AssetClass.None && currentSectorClass == "All")
		{
			return indexedInstruments;
		}
		else if (currentAssetClass != AssetClass.None && currentAssetClass != AssetClass.None)
		{
			instrumentResults = indexedInstruments.FindAll(s => s.AssetClassType == currentAssetClass);
			
		}
		
		if (currentSectorClass != "All")
		{
			
			List<IInstrument> prevResults = new List<IInstrument>(instrumentResults);
			
			instrumentResults.Clear();
			
			
			foreach (IInstrument i in prevResults)
			{
				foreach (string sector in i.SectorClassTypes)
				{
					if (sector == currentSectorClass)
					{
						instrumentResults.Add(i);
					}
					else
					{
					}
				}
				
				
			}
			
		}
		
		return instrumentResults;


	}

	#endregion

	#region ----------SEARCH STUFF---------------------

	public UIInput searchInput;
	
	public GameObject searchButton;
	
	/// <summary>
	/// Replaces the search button with the input, pre-filled with its default text and focused.
	/// </summary>
	public void button_Search()
	{
		searchButton.SetActive (false);
		
		searchInput.value = searchInput.defaultText;
		
		searchInput.gameObject.SetActive (true);
		
		searchInput.isSelected = true;
	}
	
	public void input_searchSubmit()
	{
		
		searchInput.isSelected = false;
		
		searchInput.gameObject.SetActive (false);
		
		searchButton.SetActive (true);
		
		updateEntriesWithSearchedList (searchInput.value);
	}
	
	/// <summary>
	/// Applies the search on top of the popup filters. It keeps instruments whose symbol starts
	/// with the trimmed text, ignoring case, so "ab" matches "ABC" but not "CAB", and an empty
	/// string matches every instrument.
	/// </summary>
	private void updateEntriesWithSearchedList(string searchString)
	{
		
		List<IInstrument> instrumentResults = getPopupFilteredList();
		
		
		
		//eliminate all insturments that don't fit the param
		List<IInstrument> searchResults = new List<IInstrument>();
		
		bool isContainsTarget = false;
		
		char[] targetChars = searchString.Trim().ToCharArray();
		
		foreach (IInstrument i in instrumentResults)
		{
			isContainsTarget = true;
			
			char[] instrumentChars = i.InstrumentSymbol.ToCharArray();
			
			for (int j = 0; j < targetChars.Length; j++)
			{
				// A symbol shorter than the search text cannot match, and this check comes before
				// the character loop could read past the end of the symbol.
				if (instrumentChars.Length < targetChars.Length)
				{
					isContainsTarget = false;
					break;
				}
				
				if (instrumentChars[j].ToString().ToLowerInvariant() != targetChars[j].ToString().ToLowerInvariant())
				{
					isContainsTarget = false;
					break;
				}
			}
			
			if (isContainsTarget)
			{
				searchResults.Add(i);
			}
		}
		
		populateStockEntries(searchResults);
		
	}


	#endregion
	


}
