/*
 * Shows a contest list dialog in one of two modes, the public lobby or the player's own contests,
 * set through setPageType. When the dialog opens, transitionInCompleted picks a state toggle and
 * fills the contest-type and trading-type dropdowns. It then sets a flag that lets the dropdowns
 * act and runs the first load. Lobby loads ask the server proxy for a list and build rows in its
 * callback; My Contests loads request a server operation, wait for the DataReady event, then
 * filter contests held locally. Rows are pooled GameObjects tracked in activeContestEntries, and
 * FixedUpdate ticks their countdowns and reloads when one expires.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using TelleDex.Common;
using TelleDex.DataModel;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.UserData;
using TelleDex.ApiModels;

public class popup_contests : UIDialog {
	public UIToggle liveToggle;
	public UIToggle upcomingToggle;
	public UIToggle historyToggle;
	
	public UILabel contestPageTitleLabel;
	
	public UILabel winningLabel;
	public UILabel contestsLabel;
	public UILabel entriesLabel;
	public UILabel portfoliosLabel;
	
	public UILabel winningValueLabel;
	public UILabel contestsValueLabel;
	public UILabel entriesValueLabel;
	public UILabel portfoliosValueLabel;
	
	public UILabel startsInTimer;
	public UILabel startsInDate;
	
	public UIGrid contestsGrid;
	public UIScrollView scrollView;
	
	public UIPopupList tradingTypesPopup;
   	public UIPopupList contestTypePopup;
	
	public UILabel contestHeaderButton;
	public UILabel entriesHeaderButton;
	public UILabel durationHeaderButton;
	public UILabel entryFeeHeaderButton;
	public UILabel topPrizesHeaderButton;
	public UILabel timeToLiveHeaderButton;

	public GameObject contestSortHighestIcon;
	public GameObject contestSortLowestIcon;
	
	public GameObject entriesSortHighestIcon;
	public GameObject entriesSortLowestIcon;
	
	public GameObject durationSortHighestIcon;
	public GameObject durationSortLowestIcon;
	
	public GameObject entryFeeSortHighestIcon;
	public GameObject entryFeeSortLowestIcon;
	
	public GameObject topPrizesSortHighestIcon;
	public GameObject topPrizesSortLowestIcon;
	
	public GameObject timeToLiveSortHighestIcon;
	public GameObject timeToLiveSortLowestIcon;

    public GameObject contestScrollerPanel;
    public GameObject noContestsPanel;
    public GameObject footerLobby;

    /// <summary>
    /// Cached pool for contest rows. It is looked up by name on first access; if the lookup fails,
    /// it stays null and the lookup is tried again on the next access.
    /// </summary>
    Mivevik.SpawnSystem.SpawnPool _mySpawnPool;
    Mivevik.SpawnSystem.SpawnPool mySpawnPool
    {
        get
        {
            if (_mySpawnPool == null)
            {
                _mySpawnPool = Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.getSpawnPool("ContestListEntries");
            }
            
            if (_mySpawnPool == null)
            {
                Debug.LogError("--- ERROR: Unable to get spawn pool for popup_contests.");
            }

            return _mySpawnPool;
        }
    }
   
	/// <summary>
	/// Rows currently parented to contestsGrid. They are added by addPoolEntry, returned to the
	/// pool by clearContests, and ticked by UpdateTimers.
	/// </summary>
	List<GameObject> activeContestEntries = new List<GameObject>();
	
	private enum sortTypes  
	{
		Contest, 
		Entries, 
		Duration, 
		EntryFee,
		TopPrizes,
        timeToLive}
	;
	
	Dictionary<sortTypes, bool> sortIsActive = new Dictionary<sortTypes, bool>();


    public enum contestPageTypes
    {
        Lobby,
        MyContests
    }

    public contestPageTypes currentPageType = contestPageTypes.Lobby;

    public static popup_contests singleton;

    /// <summary>
    /// False from initDialog and after transition out until transitionInCompleted has given both
    /// dropdowns a value. While false, the dropdown handlers and populateContests return at once.
    /// </summary>
    private bool dialogIsAcceptingDropDownActions;

    private IContestDataManager _contestsDataManager;
    private IDataRepositoryManager _repository;
    private IUserDataManager _userDataManager;

    /// <summary>
    /// Runs only while this dialog is open. A reload needs an expired row timer and LastUpdate more
    /// than 2 s old: with LastUpdate at t=0, an expiry at t=1 is ignored and one at t=3 reloads.
    /// </summary>
    void FixedUpdate()
    {
        if (!BFWUIManager.singleton.isDialogOpen(myDialogType)) return;
        bool AreTimersExpired = UpdateTimers();
        if (AreTimersExpired)
        {
            if (LastUpdate < DateTime.Now.AddSeconds(-2)) //LastUpdate is 2s+ in past
            {
                LoadContests();
            }
        }
    }

    /// <summary>
    /// transitionInCompleted branches on currentPageType, and populateContests branches on
    /// currentUserType, so this sets the mode for the next opening. The footer and the state
    /// toggles are shown only in My Contests.
    /// </summary>
    public void setPageType(contestPageTypes inType)
    {
        currentPageType = inType;
        switch (inType)
        {
            case contestPageTypes.Lobby:
                contestPageTitleLabel.text = "Contest Lobby";
                currentUserType = ContestUserType.All;                
                footerLobby.SetActive(false);
                liveToggle.gameObject.SetActive(false);
                upcomingToggle.gameObject.SetActive(false);
                historyToggle.gameObject.SetActive(false);                
                break;
            case contestPageTypes.MyContests:
                contestPageTitleLabel.text = "My Contests";
                currentUserType = ContestUserType.Mine;
                footerLobby.SetActive(true);
                liveToggle.gameObject.SetActive(true);
                upcomingToggle.gameObject.SetActive(true);
                historyToggle.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Assigns the static singleton, so it stays null until this dialog has been initialised.
    /// </summary>
    public override void initDialog()
    {
        dialogIsAcceptingDropDownActions = false;
        singleton = this;
        myDialogType = BFWUIManager.uiDialogs.HUDMyContests;
        _repository = DataRepositoryManager.instance;
        base.initDialog();
    }

    /// <summary>
    /// Empties the grid before the dialog is shown, so rows from the previous opening are not
    /// visible during the transition.
    /// </summary>
    public override void transitionInPrepare()
    {
        clearContests();
        hideAllSortArrows();        
    }

    public override void transitionOutCompleted()
    {
        dialogIsAcceptingDropDownActions = false;
    }

    /// <summary>
    /// The order matters. The data managers are fetched before the popups are filled, because those
    /// steps read ContestTypes. The toggle handlers called below set currentContestState and
    /// labels, but their populateContests calls return early because the flag is still false. Only
    /// the final LoadContests fetches.
    /// </summary>
    public override void transitionInCompleted()
    {
        LastUpdate = System.DateTime.Now;

        _contestsDataManager = _repository.GetDataManager(DataManagerName.Contest) as IContestDataManager;
        _userDataManager = _repository.GetDataManager(DataManagerName.User) as IUserDataManager;        

        if (currentPageType == contestPageTypes.Lobby)
        {
            upcomingToggle.value = true;
            checkbox_toggleUpcoming();            
        }
        else
        {            
            liveToggle.value = true;
            checkbox_toggleLive();
        }
        
        contestTypePopup.Clear();
    
        foreach (ContestTypeBase contestType in _contestsDataManager.ContestTypes)
        {            
            contestTypePopup.AddItem(contestType.Name);
        }

        // Needs at least one contest type; the first one becomes the default selection.
        contestTypePopup.value = _contestsDataManager.ContestTypes[0].Name;
        setCurrentContestType();

        tradingTypesPopup.Clear();
        tradingTypesPopup.AddItem("Long");
        tradingTypesPopup.AddItem("Short");
        tradingTypesPopup.AddItem("Mixed");
        tradingTypesPopup.AddItem("All Types");
        tradingTypesPopup.value = "All Types";
        SetCurrentPortfolioType();
        // Enabled only now that both currentContestType and currentPortfolioType have been set
        // from the popups.
        dialogIsAcceptingDropDownActions = true;

        LoadContests();
    }

    DateTime LastUpdate;

    /// <summary>
    /// Lobby mode goes straight to populateContests, which does its own server fetch. My Contests
    /// subscribes to DataReady before sending the request, so the response cannot arrive without a
    /// listener; each call adds one subscription.
    /// </summary>
    public void LoadContests()
    {
        if (currentPageType == contestPageTypes.Lobby)
        {
            populateContests();
        }
        else
        {
            LastUpdate = System.DateTime.Now;

            BFWUIManager.singleton.showWaitDialog("Fetching Contests...", false);

            GameDataSource._contestDataManager.DataReady += HandleContestDataReady;
            _repository.RequestServerOperation(OperationName.GetMyContests, new TelleDexRequestBase());
        }
    }

	public void button_Search() {
		
	}
	
	/// <summary>
	/// Clears the rows first, so old contests disappear while the new fetch is pending.
	/// </summary>
	public void button_Refresh() {
        clearContests();
        LoadContests();
    }
	
	public void button_Back() {
		BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false); 
    }

	public void popup_TradingTypeChanged() { 
        if (!dialogIsAcceptingDropDownActions) return;
        SetCurrentPortfolioType();
        populateContests();    
    }
	
    /// <summary>
    /// Maps the popup text to a filter. "Mixed" maps to DraftPortfolioType.All, while "All Types"
    /// or any unlisted text gives null. Null reaches the lobby server call as a null int?, and the
    /// local My Contests filter turns it into All.
    /// </summary>
    private void SetCurrentPortfolioType()
    {
        switch (tradingTypesPopup.value)
        {
            case "Long":
                currentPortfolioType = DraftPortfolioType.Long;
                break;
            case "Short":
                currentPortfolioType = DraftPortfolioType.Short;
                break;
            case "Mixed":
                currentPortfolioType = DraftPortfolioType.All;
                break;
            default:
                currentPortfolioType = null;
                break;
        }
    }

    public void popup_ContestTypeChanged() {
        if (!dialogIsAcceptingDropDownActions) return;
        setCurrentContestType();
        populateContests();    
    }

    ContestTypeBase currentContestType;
	public ContestState currentContestState;
    private TelleDex.Common.DraftPortfolioType? currentPortfolioType = null;
    public ContestUserType currentUserType;

	/// <summary>
	/// Does nothing until transitionInCompleted has fetched the data manager. Find matches by
	/// display name, so if two types share a name, the first in list order wins.
	/// </summary>
	private void setCurrentContestType() {
		if(this._contestsDataManager != null)
		{
			Debug.LogWarning("--- SETTING CONTEST TYPE TO: " + this.contestTypePopup.value);
			currentContestType = _contestsDataManager.ContestTypes.Find(s => s.Name == contestTypePopup.value);
			Debug.LogWarning("--- CONTEST TYPE IS NOW: " + currentContestType.Name);
		}
	}

    bool contestTypesPopulated;
	
	public void button_SortContest() {
	}
	
	public void button_SortEntries() {
	}
	
	public void button_SortDuration() {
	}

	public void button_SortEntryFee() {
	}
	
	public void button_SortTopPrizes() {
	}
	
	public void button_SortTimeToLive() {
	}
	
	private void hideAllSortArrows() {
		contestSortHighestIcon.SetActive(false);
		contestSortLowestIcon.SetActive(false);
		
		entriesSortHighestIcon.SetActive(false);
		entriesSortLowestIcon.SetActive(false);
		
		durationSortHighestIcon.SetActive(false);
		durationSortLowestIcon.SetActive(false);
		
		entryFeeSortHighestIcon.SetActive(false);
		entryFeeSortLowestIcon.SetActive(false);
		
		topPrizesSortHighestIcon.SetActive(false);
		topPrizesSortLowestIcon.SetActive(false);
		
		timeToLiveSortHighestIcon.SetActive(false);
		timeToLiveSortLowestIcon.SetActive(false);
	}

	/// <summary>
	/// A call made while its toggle is off returns without changing state. The summary labels
	/// change only in My Contests; the column headers change in both modes.
	/// </summary>
	public void checkbox_toggleLive() {
		if(!liveToggle.value) {
			return;
		}

		currentContestState = ContestState.InProgress;
        populateContests();

        if (currentPageType == contestPageTypes.Lobby)
        {
        }
        else
        {
            winningLabel.text = "CURRENTLY WINNING";
            contestsLabel.text = "LIVE CONTESTS";
            entriesLabel.text = "LIVE ENTRIES";
            portfoliosLabel.text = "LIVE PORTFOLIOS";

            winningValueLabel.text = "$2,500";
            contestsValueLabel.text = "8";
            entriesValueLabel.text = "10";
            portfoliosValueLabel.text = "4";
        }
		
		entriesHeaderButton.text = "ENTRIES";
		durationHeaderButton.text = "DURATION";
		topPrizesHeaderButton.text = "TOTAL PRIZES";
		timeToLiveHeaderButton.text = "ENDS IN";
	}
	
	public void checkbox_toggleUpcoming() {
		if(!upcomingToggle.value) {
			return;
		}

		currentContestState = ContestState.NotStarted;
		populateContests();

        if (currentPageType == contestPageTypes.Lobby)
        {
        }
        else
        {
            winningLabel.text = "POSSIBLE WINNINGS";
            contestsLabel.text = "UPCOMING CONTESTS";
            entriesLabel.text = "UPCOMING ENTRIES";
            portfoliosLabel.text = "UPCOMING PORTFOLIOS";

            winningValueLabel.text = "$2,500";
            contestsValueLabel.text = "8";
            entriesValueLabel.text = "10";
            portfoliosValueLabel.text = "4";
        }
		
		entriesHeaderButton.text = "ENTRIES";
		durationHeaderButton.text = "DURATION";
		topPrizesHeaderButton.text = "TOTAL PRIZES";
		timeToLiveHeaderButton.text = "LIVE IN";
	}
	
	/// <summary>
	/// Completed contests reuse the columns with rank, profit and loss, winnings and start time.
	/// UpdateTimers skips this state, so rows here never trigger FixedUpdate reloads.
	/// </summary>
	public void checkbox_toggleHistory() {
		if(!historyToggle.value) {
			return;
		}
		
		currentContestState = ContestState.Complete;
		
		populateContests();

        if (currentPageType == contestPageTypes.Lobby)
        {
        }
        else
        {
            winningLabel.text = "PAST WINNINGS";
            contestsLabel.text = "PAST CONTESTS";
            entriesLabel.text = "PAST ENTRIES";
            portfoliosLabel.text = "PAST PORTFOLIOS";

            winningValueLabel.text = "$2,500";
            contestsValueLabel.text = "8";
            entriesValueLabel.text = "10";
            portfoliosValueLabel.text = "4";
        }
		
		entriesHeaderButton.text = "RANK";
		durationHeaderButton.text = "P&L";
		topPrizesHeaderButton.text = "WINNINGS";
		timeToLiveHeaderButton.text = "STARTED";
	}

    /// <summary>
    /// Removes itself only for a GetMyContests response, so responses to other operations leave the
    /// subscription in place. After that one response, it rebuilds the list from local data.
    /// </summary>
    private void HandleContestDataReady(TelleDex.Common.OperationResponsePackage response)
    {
        switch (response.CurrentOperationName)
        {
            case TelleDex.Common.OperationName.GetMyContests:
                GameDataSource._contestDataManager.DataReady -= HandleContestDataReady;
                populateContests();
                break;

            default:
                break;
        }
    }
	
	/// <summary>
	/// The contest list the rows are built from. The lobby callback replaces it on success, and the
	/// My Contests path replaces it with a local query.
	/// </summary>
	private List<IContest> filteredContests;

    private void populateContests() {
        // Guards against loads triggered while transitionInCompleted is still setting the toggles
        // and dropdowns; the flag is set only after both popups hold values, so currentContestType
        // is assigned before any fetch uses it.
        if (!dialogIsAcceptingDropDownActions) return;
        setCurrentContestType();

        if (!BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.commonWaitPopup))
        {
           BFWUIManager.singleton.showWaitDialog("Fetching Contests...", false);
	    }

        // currentUserType comes from setPageType: All is the lobby, fetched from the server; Mine
        // is filtered locally.
        if (currentUserType == ContestUserType.All)
        {
            LastUpdate = System.DateTime.Now;
            // Lobby contests come from the server each time; the callback rebuilds the list only
            // on success; a failed call closes the wait dialog and shows the error.
            GameDataSource._serverProxy.GetContestList(currentContestType.ContestTypeID, 0, (int?)currentPortfolioType,
                              delegate(resp_GetContestList response)
                              {
                                  if (response.isSuccess)
                                  {
                                      filteredContests = new List<IContest>();
                                      foreach (var c in response.contests)
                                      {
                                          var contest = new Contest(c);
                                          filteredContests.Add(contest);
                                      }
                                      doPopulateContests();

                                  }
                                  else
                                  {
                                      BFWUIManager.singleton.closeDialogThenShowOk(BFWUIManager.uiDialogs.commonWaitPopup, "Contests Unavailable", "Unable to load contests. Error: " + response.errors);
                                  }
                              }
                     );
        }
        else
        {
            // Filters by the selected state, trading type, user type and contest type, and by the
            // local user's id.
            filteredContests = _contestsDataManager.Contests.GetContests(currentContestState, currentPortfolioType ?? TelleDex.Common.DraftPortfolioType.All, currentUserType, currentContestType.ContestTypeID, _userDataManager.LocalUser.UserId);
            doPopulateContests();
        }
	}

	/// <summary>
	/// Clears existing rows first, so each load replaces the list rather than adding to it. Row
	/// shading alternates and starts grey: the flag flips before each add, so rows 1, 3 and 5 are
	/// grey.
	/// </summary>
	private void doPopulateContests() {
        clearContests();

        if (filteredContests == null) return; //no contests, don't bother with the rest

        bool isGreyEntry = false;
        foreach (var c in filteredContests)
        {
            IContest contest = GameDataSource._contestDataManager.Contests.GetContestById(c.ContestId);

            isGreyEntry = !isGreyEntry;

            addPoolEntry(c, isGreyEntry);
        }
		
        // Reposition lays the new rows out, and ResetPosition then scrolls back to the top of the
        // new list.
        contestsGrid.Reposition();
        this.scrollView.ResetPosition();
        this.contestsGrid.gameObject.SetActive(false);
        this.contestsGrid.gameObject.SetActive(true);

	    BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);

        TipsController.showTipIfUnseen("PickContestTip", string.Empty, null, string.Empty);
	}
	
    GameObject newPoolEntry;
	/// <summary>
	/// newPoolEntry holds only the most recently spawned row. The local scale is reset after
	/// reparenting into the grid, so each row draws at the grid's scale whatever scale it had in
	/// the pool.
	/// </summary>
	private void addPoolEntry(IContest inContest, bool isGreyEntry) {
        newPoolEntry = mySpawnPool.getObjFromPool();
        this.contestsGrid.AddChild(newPoolEntry.transform);
        newPoolEntry.transform.localScale = Vector3.one;			
        activeContestEntries.Add(newPoolEntry);

        newPoolEntry.GetComponent<ContestListEntry>().initEntry(inContest, isGreyEntry, _userDataManager.LocalUser.UserId);
	}

    /// <summary>
    /// Uses |= rather than ||, so every row's UpdateTime runs even after an earlier one reports
    /// expiry. Completed contests are not ticked.
    /// </summary>
    private bool UpdateTimers()
    {
        bool anyExpired = false;

        if (currentContestState == ContestState.NotStarted || currentContestState == ContestState.InProgress)
        {
            foreach (var c in activeContestEntries)
            {
                anyExpired |= c.GetComponent<ContestListEntry>().UpdateTime();
            }            
        }

        return anyExpired;
    }

    /// <summary>
    /// Returns rows to the pool one at a time from the front until the list is empty; an empty list
    /// does nothing.
    /// </summary>
    private void clearContests()
    {
        while (activeContestEntries.Count > 0)
        {
            var contestEntry = activeContestEntries[0];
            activeContestEntries.RemoveAt(0);
            mySpawnPool.returnObjToPool(contestEntry);
        }
    }

    /// <summary>
    /// Hands the chosen contest to the next dialog's singleton before opening it: lobby contests go
    /// to the preview dialog, and the player's own contests go to the chat dialog.
    /// </summary>
    public void enterContest(IContest inContest) {
        if (currentPageType == contestPageTypes.Lobby)
        {
            popup_contestPreview.singleton.currentContest = inContest;
            BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDContestPreview, false);
        }
        else if (currentPageType == contestPageTypes.MyContests)
        {
            popup_contestChat.singleton.currentContest = inContest;
            BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDContestChat, false);
        }
    }
}
