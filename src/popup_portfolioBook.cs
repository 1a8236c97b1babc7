/*
 * Lists the user's draft portfolios and creates or deletes them through the portfolio data
 * manager. Each showing returns old entries to a spawn pool, requests GetDraftPortfolios, and
 * builds one pooled PortfolioBookEntry per listed portfolio in HandleDataReady. When
 * selectedContest is set, only portfolios of that contest's type are listed, and new ones take
 * that type without asking. Creation keeps the chosen type in creatingForType because the request
 * carries no parameters; the type is applied to the new portfolio when the reply arrives, before
 * the portfolio is handed to the draft dialog. Deletion keeps the chosen entry in
 * willDeletePortfolio between the confirmation prompt and the request.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using TelleDex.Common;
using TelleDex.DataModel.DataCommon;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.PortfolioData;
using TelleDex.DataModel.ContestData;

public class popup_portfolioBook : UIDialog
{
	public UIScrollView portfolioBookScrollView;
	public UITable portfolioBookTable;
	/// <summary>
	/// Null means there is no contest filter; button_Back clears it when returning to the contest
	/// preview.
	/// </summary>
	public IContest selectedContest = null;
	public int selectedTeamId = 0;

	public UILabel savedPortfolioCountLabel;

	public static popup_portfolioBook singleton;
	
	Mivevik.SpawnSystem.SpawnPool portfolioBookEntryPool;
	GameObject newPoolEntry;
	/// <summary>
	/// Every entry taken from the pool is tracked here so that clearContents can return it.
	/// </summary>
	List<GameObject> activePortfolioBookEntries = new List<GameObject>();
	DraftPortfolioType creatingForType;
	
	public GameObject portBookContainer;
	public GameObject createNewPortSelectContainer;
	
	PortfolioBookEntry willDeletePortfolio;
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDPortfolioBookPopup;
		singleton = this;
		
		base.initDialog ();
	}
	
	public override void transitionInPrepare()
	{
		// Stays subscribed while the dialog is shown; transitionOutCompleted removes the
		// subscription.
		GameDataSource._PortfolioDataManager.DataReady += HandleDataReady;
		
		// The pool is looked up once and then reused across showings.
		if( portfolioBookEntryPool == null)
			portfolioBookEntryPool = Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.getSpawnPool("PortfolioBookEntry");
		clearContents();
		
		portBookContainer.SetActive(true);
		createNewPortSelectContainer.SetActive(false);
		
		base.transitionInPrepare();
	}
	
	private void clearContents()
	{
		savedPortfolioCountLabel.text = "0";
		// Removes entries from the front until the list is empty, returning each object to the
		// pool.
		while (activePortfolioBookEntries.Count > 0)
		{
			GameObject entryToDestroy = activePortfolioBookEntries[0];
			activePortfolioBookEntries.RemoveAt(0);
			portfolioBookEntryPool.returnObjToPool( entryToDestroy );
		}
	}
	
	public override void transitionInCompleted()
	{
		populateBookEntries();
		
		base.transitionInCompleted();
	}
	
	public override void transitionOutCompleted ()
	{
		GameDataSource._PortfolioDataManager.DataReady -= HandleDataReady;
		
		base.transitionOutCompleted ();
	}
	
	void populateBookEntries()
	{
		BFWUIManager.singleton.showWaitDialog("Loading Portfolios");
		GameDataSource._PortfolioDataManager.RequestOperationAction( OperationName.GetDraftPortfolios );
	}
	
	void HandleDataReady (OperationResponsePackage responsePackage)
	{
		switch (responsePackage.CurrentOperationName)
		{
		case OperationName.GetDraftPortfolios:
			BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);
			List<IDraftPortfolio> rosters = (List<IDraftPortfolio>)responsePackage.ResponseObject;
			bool greyTwo = false;
			int index = 0;
			foreach (IDraftPortfolio iRoster in rosters)
			{
				// With no contest every portfolio is listed; otherwise only those whose DraftType
				// equals the contest's portfolio type.
				if (selectedContest == null || 
				    (selectedContest != null && selectedContest.ContestPortfolioType == iRoster.DraftType))
				{
					// greyTwo flips before each entry, so listed entries 1, 3 and 5 get a grey
					// background and entries 2 and 4 don't. index is pre-incremented so numbering
					// starts at 1.
					greyTwo = !greyTwo;
					addBlockEntryPoolEntry(++index, greyTwo, iRoster);
				
					// After each added entry the table is repositioned and toggled off and on,
					// then the scroll view's position is reset with vertical movement.
					portfolioBookTable.Reposition();
					portfolioBookTable.gameObject.SetActive(false);
					portfolioBookTable.gameObject.SetActive(true);
					
					portfolioBookScrollView.ResetPosition();
					portfolioBookScrollView.movement = UIScrollView.Movement.Vertical;
				}
			}
			// Shows the count of every returned portfolio, whichever filter was applied.
			savedPortfolioCountLabel.text = rosters.Count.ToString();
			
			TipsController.showTipIfUnseen("DraftPortfoliosTip");
			break;
		case OperationName.DeleteDraftPortfolio:
			BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);
			// After a delete the list is rebuilt from a fresh GetDraftPortfolios request.
			willDeletePortfolio = null;
			clearContents();
			populateBookEntries();
			break;
		case OperationName.CreateDraftPortfolio:
			// On error, the book container hidden by createPortfolioOfType is shown again and no
			// other dialog is opened.
			if (string.IsNullOrEmpty(responsePackage.Errors) == false)
			{
				BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);
				BFWUIManager.singleton.showOkDialog("Create Portfolio Failed", "Unable to create portfolio. Error: " + responsePackage.Errors, string.Empty, null, true);
				portBookContainer.SetActive(true);
				return;
			}
			// ResponseObject carries the new portfolio's id as an int. The portfolio is looked up
			// by that id and given the remembered type and a default name.
			IDraftPortfolio newPortfolio = GameDataSource._PortfolioDataManager.GetDraftPortfolio((int)responsePackage.ResponseObject);
			newPortfolio.DraftType = creatingForType;
			newPortfolio.DraftPortfolioName = "New Portfolio";
			
			// The draft dialog's fields are set before it opens so that it starts drafting this
			// portfolio for the selected contest.
			popup_draftPortfolio.singleton.currentContest = selectedContest;
			popup_draftPortfolio.singleton.openedPortfolio = newPortfolio;
			popup_draftPortfolio.singleton.currentScreenType = popup_draftPortfolio.screenType.Drafting;
			
			BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDDraftPortfolio);

			// Records that a portfolio of this type was made; the All type sets the Both flag.
			if (creatingForType == DraftPortfolioType.Short)				
				SaveGameController.updateSaveGameEntry("portfolioTypeMade_Short", 1);
			else if (creatingForType == DraftPortfolioType.Long)				
				SaveGameController.updateSaveGameEntry("portfolioTypeMade_Long", 1);
			else if (creatingForType == DraftPortfolioType.All)				
				SaveGameController.updateSaveGameEntry("portfolioTypeMade_Both", 1);
			
			// The kiip flag is set before saveMoment is called, so the moment is saved once, the
			// first time all three type flags are 1. For example, making Short and then Long
			// leaves it untouched, and a later All triggers it.
			if (SaveGameController.getSaveGameDataIntValue("kiip_draftedEachPorftolioType") == 0)
			{
				if (SaveGameController.getSaveGameDataIntValue("portfolioTypeMade_Short") == 1 &&
				    SaveGameController.getSaveGameDataIntValue("portfolioTypeMade_Long") == 1 &&
				    SaveGameController.getSaveGameDataIntValue("portfolioTypeMade_Both") == 1)
				{
					SaveGameController.updateSaveGameEntry("kiip_draftedEachPorftolioType", 1);
					Kiip.saveMoment("draftedEachPorftolioType");
				}
			}

			break;
		}
		
	}
	
	private void addBlockEntryPoolEntry(int entryNum, bool greyBack, IDraftPortfolio portfolio)
	{
		newPoolEntry = portfolioBookEntryPool.getObjFromPool();
		// After reparenting, local scale and position are reset so the entry sits at the table's
		// origin until Reposition lays it out.
		newPoolEntry.transform.parent = portfolioBookTable.transform;
		newPoolEntry.transform.localScale = Vector3.one;
		newPoolEntry.transform.localPosition = Vector3.zero;
	
		activePortfolioBookEntries.Add( newPoolEntry );
		
		newPoolEntry.GetComponent<PortfolioBookEntry>().initEntry(entryNum, greyBack, portfolio);
	}
	
	public void button_Marketplace()
	{
		
	}
	
	public void button_Back()
	{
		// With a contest selected, the filter is cleared and the contest preview opens instead of
		// the map HUD.
		if (selectedContest == null)
		{
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD);
		}
		else
		{
			selectedContest = null;
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDContestPreview);
		}
	}
	
	public void doNewPortfolioTypeSelection()
	{
		// Without a contest, the type chooser replaces the book. With one, creation starts at once
		// using the contest's type.
		if (selectedContest == null)
		{
			createNewPortSelectContainer.SetActive(true);
			portBookContainer.SetActive(false);
		}
		else
		{
			createPortfolioOfType(selectedContest.ContestPortfolioType);
		}
	}
	
	public void button_createType_Short()
	{
		createPortfolioOfType(DraftPortfolioType.Short);
	}
	
	public void button_createType_Long()
	{
		createPortfolioOfType(DraftPortfolioType.Long);
	}
	
	public void button_createType_ShortLong()
	{
		createPortfolioOfType(DraftPortfolioType.All);
	}
	
	public void button_createType_Back()
	{
		createNewPortSelectContainer.SetActive(false);
		portBookContainer.SetActive(true);
	}
	
	void createPortfolioOfType(DraftPortfolioType inType)
	{
		// Both containers are hidden while waiting; an error reply shows the book again.
		createNewPortSelectContainer.SetActive(false);
		portBookContainer.SetActive(false);
		
		creatingForType = inType;
		
		BFWUIManager.singleton.showWaitDialog("Creating Portfolio...");
		// The request is sent with an empty parameter dictionary, so the type is applied from
		// creatingForType when the reply arrives.
		GameDataSource._PortfolioDataManager.RequestOperationAction(OperationName.CreateDraftPortfolio, new Dictionary<string, object>());
	}
	
	public void button_draftPortfolio()
	{
		doNewPortfolioTypeSelection();
	}
	
	public void tryDeletePortfolio(PortfolioBookEntry inPortfolio)
	{
		willDeletePortfolio = inPortfolio;

		// The confirmation names deletePortfolioConfirmed as its command, with this object as the
		// target.
		BFWUIManager.singleton.showYesNoDialog("Delete Portfolio", "Really delete the portfolio " + inPortfolio.myPortfolio.DraftPortfolioName + "?", "deletePortfolioConfirmed", string.Empty, gameObject, false);
	}
	
	public void deletePortfolioConfirmed()
	{
		BFWUIManager.singleton.showWaitDialog("Deleting Portfolio...");
		
		Dictionary<string,object> paramPack = new Dictionary<string, object>();
		// Relies on willDeletePortfolio, which tryDeletePortfolio sets before the prompt.
		paramPack.Add("portfolioId", willDeletePortfolio.myPortfolio.DraftPortfolioId);
		
		GameDataSource._PortfolioDataManager.RequestOperationAction(OperationName.DeleteDraftPortfolio, paramPack);
	}
}
