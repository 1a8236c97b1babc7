/*
 * Shows a contest preview dialog. When the dialog finishes opening, it reads the player's existing
 * entry count, asks the server for the contest's contestants, then fetches player records for
 * them, and only after both callbacks succeed fills the header labels, the rule list and the
 * contestant grid. Rows and rule labels come from spawn pools and are tracked in two lists, so
 * clearDisplayedData can hand them back before each refill. An entry-count slider, set up at the
 * end of populateContents, drives the entry label, the cost notice and whether the join button
 * takes clicks. Entering stores the contest, and the team for team contests, on
 * popup_portfolioBook and switches to that dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TelleDex.Common;
using TelleDex.ApiModels;
using TelleDex.DataModel.ContestData;
using Mivevik.SpawnSystem;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel;

public class popup_contestPreview : UIDialog
{
	public UIGrid contestantsGrid;
	public UIScrollView contestantsScrollView;
	public UILabel contestNameLabel;
	public UITable ruleTable;
	public UIScrollView ruleScrollView;
	public UILabel entryFeeLabel;
	public UILabel entriesCountLabel;
	public UILabel tradingTypeLabel;
	public UILabel agreementLabel;
	public GameObject enterButton;
	public GameObject teamEnterButtons;
	public UIButton joinContestButton;

	/// <summary>
	/// Entries the player already holds in this contest, read from the cached contest data when the
	/// dialog opens; it seeds the slider and blocks dragging it down to zero.
	/// </summary>
	private int myCurrentEntryCount;
	
	private IDataRepositoryManager _repository;
	/// <summary>
	/// Pooled rows now shown, kept so clearDisplayedData can return each one; the rule list holds
	/// labels from both the plain and the bold pool.
	/// </summary>
	private List<GameObject> activeContestantEntries = new List<GameObject>();
	private List<GameObject> activeRulesEntries = new List<GameObject>();
	public IContest currentContest;
	
	private List<OpponentContestant> contestantList;
	private List<IPlayer> playerList;
	
	private SpawnPool _mySpawnPool;
	/// <summary>
	/// Looks the pool up lazily on first use and caches it; while the lookup keeps failing, every
	/// access retries and logs an error, then returns null.
	/// </summary>
	private SpawnPool mySpawnPool{
		get{
			if(_mySpawnPool == null){
				_mySpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("ContestContestantsEntry");
			}
			
			if(_mySpawnPool == null){
				Debug.LogError("--- ERROR: Unable to get spawn pool for popup_contestPreview.");
			}
			
			return _mySpawnPool;
		}
	}
	
	private SpawnPool _contestRuleLabelSpawnPool;
	private SpawnPool contestRuleLabelSpawnPool
	{
	    get
	    {
	        if (_contestRuleLabelSpawnPool == null)
	        {
	            _contestRuleLabelSpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("ContestRuleLabel");
	        }
			
	        if (_contestRuleLabelSpawnPool == null)
	        {
	            Debug.LogError("--- ERROR: Unable to get contestRuleLabelSpawnPool for popup_contestPreview.");
	        }
			
	        return _contestRuleLabelSpawnPool;
	    }
	}
	
	private SpawnPool _contestRuleLabelBoldSpawnPool;
	private SpawnPool contestRuleLabelBoldSpawnPool
	{
	    get
	    {
	        if (_contestRuleLabelBoldSpawnPool == null)
	        {
	            _contestRuleLabelBoldSpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("ContestRuleBoldLabel");
	        }
			
	        if (_contestRuleLabelBoldSpawnPool == null)
	        {
	            Debug.LogError("--- ERROR: Unable to get contestRuleLabelBoldSpawnPool for popup_contestPreview.");
	        }
			
	        return _contestRuleLabelBoldSpawnPool;
	    }
	}
	
	public static popup_contestPreview singleton;
	
	/// <summary>
	/// Sets the static singleton before the base init runs.
	/// </summary>
	public override void initDialog()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDContestPreview;
		singleton = this;
		base.initDialog();
	}
	
	void FixedUpdate()
	{
		if(!BFWUIManager.singleton.isDialogOpen(myDialogType))
		{
			return;
		}

    }
    
	public void button_enterContest()
	{
		joinContest();
	}
	
	public void button_enterTeamRed()
	{
		// Team contests pass the chosen side through popup_portfolioBook: 0 for this button, 1 for
		// the blue one, set before joinContest switches dialogs.
		popup_portfolioBook.singleton.selectedTeamId = 0;
		joinContest();
	}
	
	public void button_enterTeamBlue()
	{
		popup_portfolioBook.singleton.selectedTeamId = 1;
		joinContest();
	}
	
	public void button_Back()
	{
		// Resets the slider's chosen count so a later opening does not start from this visit's
		// value.
		currentEntryCount = 0;
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMyContests, false);
	}
	
	/// <summary>
	/// Reloads contestants and rules without re-reading myCurrentEntryCount, which is set only in
	/// transitionInCompleted.
	/// </summary>
	public void button_Refresh()
	{
		clearDisplayedData();
		LoadContestants();
	}
	
	public override void transitionInPrepare()
	{
		Debug.LogWarning("----- CONTEST ID: " + currentContest.ContestTypeID);
		
		// Team contests show the two side buttons in place of the single enter button.
		if(currentContest.ContestTypeID != (int)ContestType.Team)
		{
			enterButton.SetActive(true);
			teamEnterButtons.SetActive(false);
		}
		else
		{
			enterButton.SetActive(false);
			teamEnterButtons.SetActive(true);
		}
		
		clearDisplayedData();
	}
	
	public override void transitionInCompleted()
	{
		//---------------
		// Request Contestants from the server and start initializing the scene
		//---------------
		_repository = DataRepositoryManager.instance;
		
		// Falls back to zero entries when the cached contest list has no contest with this id.
		var myContest = GameDataSource._contestDataManager.Contests.GetContestById(currentContest.ContestId);
		if(myContest != null)
		{
			myCurrentEntryCount = myContest.MyTotalEntries;
		}
		else
		{
			myCurrentEntryCount = 0;
		}
		
		LoadContestants();
	}
	
	public override void transitionOutCompleted()
	{
	}
	
	/// <summary>
	/// Removes from index 0 until each list is empty, returning every object to its pool, then
	/// blanks the text labels so stale values do not show while data loads.
	/// </summary>
	private void clearDisplayedData()
	{
		while(activeContestantEntries.Count > 0)
		{
			GameObject entry = activeContestantEntries[0];
			activeContestantEntries.RemoveAt(0);
			mySpawnPool.returnObjToPool(entry);
		}
		
		while(activeRulesEntries.Count > 0)
		{
			GameObject entry = activeRulesEntries[0];
			activeRulesEntries.RemoveAt(0);
			// Rule labels come from two different pools, so they go back through the overlord
			// rather than one named pool.
			SpawnPoolOverlord.singleton.returnObjectToPool(entry);
		}
		
		contestNameLabel.text = string.Empty;
		entryFeeLabel.text = string.Empty;
		tradingTypeLabel.text = string.Empty;
		entriesCountLabel.text = string.Empty;
		enteredContestTimesLabel.text = string.Empty;
		contestCostNotifyLabel.text = string.Empty;
	}
	
	private void LoadContestants()
	{
		// The wait dialog stays up across both requests; getPlayerData swaps its text and closes
		// it only on success.
		BFWUIManager.singleton.showWaitDialog("Loading Contest Data...", false);

		GameDataSource._serverProxy.GetContestants(currentContest.ContestId, response =>
		{
			if (response.isSuccess)
			{
				// On failure, contestantList keeps its previous value and nothing is populated;
				// only the error popup is shown.
				contestantList = response.contestants;
				getPlayerData();
			}
			else
			{
				BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Contest load failure. Error: " + response.errors, false);
			}
		});
	}
	
	private void getPlayerData()
	{
        BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Loading Players...", false);

        // Requests one player id per contestant, in contestant order.
        GameDataSource._playersDataManager.getPlayers(
            contestantList.Select(x => x.PlayerId).ToList(), (status, players) =>
            {
                if (status.IsSuccess)
                {
                    BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                    playerList = players;

                    // Contents go first because populateContents ends by setting up the slider;
                    // contestant rows are added after.
                    populateContents();
                    populateContestants();
                }
                else
                {
                    BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Contest load failure. Error: " + status.GeneralDetails, false);
                }
            });
	}
	
	private void populateContents()
	{
		contestNameLabel.text = currentContest.Name.ToString();
		entryFeeLabel.text = EquationHelper.formatNumberValue(currentContest.EntryFee);
		entriesCountLabel.text = currentContest.MyTotalEntries.ToString() + "/" + currentContest.MaxNumberEntries.ToString();
		agreementLabel.text = string.Format("By tapping \"Enter Contest\" I agree to have ${0} deducted from my account.", currentContest.EntryFee);
		var serverContest = GameDataSource._contestDataManager.Contests.GetContestById(currentContest.ContestId);
		string tradingRule=string.Empty, tradingLabel = string.Empty;
		// No default case: for any other portfolio type, the trading label keeps its cleared text
		// and two empty rule labels are still added.
		switch(currentContest.ContestPortfolioType)
		{
		case DraftPortfolioType.All:
			tradingTypeLabel.text = @"Long & Short";
			tradingRule = @"Long & Short";
			tradingLabel = @"In this competition, you are able to trade in two ways: buying a stock, in anticipation that its value will go up, or selling short a stock, in anticipation that its value will go down." + "\n\n";
			break;
		case DraftPortfolioType.Long:
			tradingTypeLabel.text = @"Long";
			tradingRule = @"Long" + "\n";
			tradingLabel = @"In this competition, you are anticipating that the value of a stock will go up. The goal is to stay long on your positions." + "\n\n";
			break;
		case DraftPortfolioType.Short:
			tradingTypeLabel.text = @"Short";
			tradingRule = @"Short" + "\n";
			tradingLabel = @"In this competition, you are anticipating that the value of a stock will go down. The goal is to short your positions." + "\n\n";
			break;
		}
		
		// Add Rule entries
		addRuleEntry(tradingRule, true);
		addRuleEntry(tradingLabel, false);
		
		// The heading and description from the server's contest type are added only when a type
		// with this id is found.
		var serverContestType = GameDataSource._contestDataManager.ContestTypes.Find(x => x.ContestTypeID == currentContest.ContestTypeID);
		if(serverContestType != null)
		{
			addRuleEntry(serverContestType.Name + "\n", true);
			addRuleEntry(serverContestType.Descritpion, false);
		}
		
        addRuleEntry("This game is guaranteed to play regardless of whether the contest fills or not UNLESS the minimum of " + currentContest.MinPlayersPerTeam.ToString() + " player(s) is not met." + "\n", false);
		setSliderEntryCount();
	}

	private void populateContestants(){
		
		bool isGreyEntry = false;
		foreach (var contestant in contestantList)
		{
			// Flips before each add, so the first row is grey and rows alternate from there.
			isGreyEntry = !isGreyEntry;
			addContestantEntry(contestant, isGreyEntry);
		}
		
		contestantsGrid.Reposition();
		contestantsScrollView.ResetPosition();
	}
	
	private GameObject newPoolEntry;
	/// <summary>
	/// List.Find gives null when no player record matches, and that null goes on to initEntry.
	/// </summary>
	private void addContestantEntry(OpponentContestant inContestant, bool isGreyEntry){
		IPlayer player = playerList.Find(x => x.PlayerId == inContestant.PlayerId);
		
		newPoolEntry = mySpawnPool.getObjFromPool();
		// The scale is reset to one after parenting, since a pooled object can carry another
		// scale.
		contestantsGrid.AddChild(newPoolEntry.transform);
		newPoolEntry.transform.localScale = Vector3.one;
		activeContestantEntries.Add(newPoolEntry);
		newPoolEntry.GetComponent<ContestContestantsEntry>().initEntry(inContestant, player);
	}
	
	private GameObject newRuleEntry;
	private void addRuleEntry(string contents, bool isBold){
		if(isBold)
		{
			newRuleEntry = contestRuleLabelBoldSpawnPool.getObjFromPool();
		}
		else
		{
			newRuleEntry = contestRuleLabelSpawnPool.getObjFromPool();
		}
		
		UILabel labelBase = newRuleEntry.GetComponent<UILabel>();
		labelBase.text = contents;
		activeRulesEntries.Add(newRuleEntry);
		// Names each label by its position in the list (1, 2, 3, …), following insertion order;
		// the table is repositioned after every add.
		newRuleEntry.name = activeRulesEntries.Count.ToString();
		newRuleEntry.transform.parent = ruleTable.transform;
		newRuleEntry.transform.localScale = Vector3.one;
		ruleTable.Reposition();
	}
	
	public void joinContest()
	{
		// popup_portfolioBook reads the selected contest (and team) once this dialog has closed
		// and it opens.
		popup_portfolioBook.singleton.selectedContest = currentContest;
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDPortfolioBookPopup, false);
	}
	
	
	
	// Contest entry slider functions
	public UILabel enteredContestTimesLabel;
	public UILabel contestCostNotifyLabel;
	public UISlider entryCountSlider;
	public int currentEntryCount;
	
	// Events
	public void slider_entryCount_Updated()
	{
		//---------------
        // Updat the price label if it changes
		//---------------
		int newCurrentEntries = Mathf.CeilToInt(entryCountSlider.value * currentContest.MaxNumberEntries);
		// With 4 max entries, a drag to zero while the player already has entries snaps the slider
		// to 0.25 (one entry) without firing the callback, and returns before any label changes.
		if(newCurrentEntries == 0 && myCurrentEntryCount > 0)
		{
			// Dont allow 0 - keep it at 1
			entryCountSlider.changeValueNoCallback((1.0f / (float)currentContest.MaxNumberEntries));
			return;
		}
		
		updateContestEntryCount(newCurrentEntries);
	}
	
	// Logic
	private void updateContestEntryCount(int inCount)
	{
		currentEntryCount = inCount;
		updateCostNotifyLabel(currentEntryCount);
		
		// Single-entry and Best contests always show 1/1, whatever count is passed in.
		if(currentContest.MaxNumberEntries == 1 || currentContest.ContestTypeID == (int)ContestType.Best)
		{
			enteredContestTimesLabel.text = "1/1";
		}
		else
		{
			enteredContestTimesLabel.text = currentEntryCount.ToString() + "/" + currentContest.MaxNumberEntries;
		}
		
		// A count of zero greys the button and, when a BoxCollider is present, turns it off so
		// taps are ignored; any other count restores both.
		if(currentEntryCount == 0)
		{
			joinContestButton.state = UIButtonColor.State.Disabled;
			
			if(joinContestButton.gameObject.GetComponent<BoxCollider>() != null)
			{
				joinContestButton.gameObject.GetComponent<BoxCollider>().enabled = false;
			}
		}
		else
		{
			if(joinContestButton.gameObject.GetComponent<BoxCollider>() != null)
			{
				joinContestButton.gameObject.GetComponent<BoxCollider>().enabled = true;
			}
			
			joinContestButton.state = UIButtonColor.State.Normal;
		}
	}
	
	private void setSliderEntryCount()
	{
		// Single-entry and Best contests lock the slider: it is faded, has no thumb, is disabled,
		// and the count is fixed at one.
		if(currentContest.MaxNumberEntries == 1 || currentContest.ContestTypeID == (int)ContestType.Best)
		{
			entryCountSlider.alpha = 0.5f;
			entryCountSlider.thumb.gameObject.SetActive(false);
			entryCountSlider.enabled = false;
			
			enteredContestTimesLabel.text = "1/1";
			entryCountSlider.numberOfSteps = 0;
			entryCountSlider.alpha = 0.35f;
			updateContestEntryCount(1);
		}
		else
		{
			entryCountSlider.enabled = true;
			
			entryCountSlider.thumb.gameObject.SetActive(true);
			// Max + 1 steps gives one stop per count from 0 to max; with 4 entries the stops are
			// 0, 0.25, 0.5, 0.75, 1.
			entryCountSlider.numberOfSteps = currentContest.MaxNumberEntries + 1;
			// Sets the start position without the callback, then applies the count directly; a
			// player with no entries starts at zero with the join button disabled.
			entryCountSlider.changeValueNoCallback((float)myCurrentEntryCount / (float)currentContest.MaxNumberEntries);
			entryCountSlider.alpha = 1.0f;
			updateContestEntryCount(myCurrentEntryCount);
		}
	}
	
	private void updateCostNotifyLabel(int entryCount)
	{
		// The fee keeps its fraction, so a fee of 2.5 with 3 entries shows $7.5.
		decimal newCost = currentContest.EntryFee * entryCount;
		contestCostNotifyLabel.text = "By tapping \"Enter Contest\" I agree to have $" + newCost.ToString("0.##") + " deducted from my account.";
	}
	// End entry slider functions
}
