/*
 * Shows a contest's results: transitionInPrepare returns old pooled rows and fills the contest
 * header, then transitionInCompleted runs a two-step load. Contestants are fetched from the
 * server, then their players, and each contestant becomes either the separate local-player row or
 * a pooled row in the table. When the dialog is opened for a completed contest, the local player's
 * rank also updates saved win and losing-streak counters once. The Back button returns to a screen
 * chosen by openedFromSource.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Mivevik.SpawnSystem;
using TelleDex.Common;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel;
using TelleDex.DataModel.PlayerData;
using BFWUIManager_Namespace;

public class popup_Results : UIDialog {
	
	public UILabel	contestNameLabel;
	public UILabel	entriesLabel;
	public UILabel	entryLabel;
	public UILabel	prizeLabel;
	
	public GameObject	longIcon;
	public GameObject	shortIcon;
	public GameObject	shortLongIcon;
	public GameObject	greyBack;
	
	/// <summary>
	/// When true, the next populateContestants updates the saved win and loss counters; it is reset
	/// to false afterwards so reopening does not count the same contest again.
	/// </summary>
	public bool	isOpenedForContestCompleted = false;
	
	public IContest			currentContest;
	
	private List<OpponentContestant>	contestantList;
	private	List<IPlayer> playerList;
	
	public ResultsEntry	localPlayerResultsObject;
	
	public UITable resultsTable;
	public UIScrollView resutsScrollView;
	
	public static popup_Results singleton;
	
	//what was the dialog opened from?
	//  0)  From the select contest dialog (which now is open dialog)
	//  1)  From the contest completed event watcher
	//  2)  From the contest dialog opened from My Current Contests
	
	
	public openedFromSources	openedFromSource = openedFromSources.ContestDialog;
	
	public enum openedFromSources
	{
		ContestDialog = 0,
		EventWatcher = 1,
		InCurrentContest = 2
	}
	
	private SpawnPool _entrySpawnPool;
	
	private SpawnPool entrySpawnPool {
		get {
			if (_entrySpawnPool == null) {
				_entrySpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("ResultsEntry");
			}
			
			return _entrySpawnPool;
		}
	}
	
	/// <summary>
	/// Rows taken from the pool, kept so transitionInPrepare can return each one.
	/// </summary>
	private	List<GameObject>	activeContestantObjects = new List<GameObject>();
	
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDContestResults;
		singleton = this;
		base.initDialog ();
	}
	
	public override void transitionInPrepare ()
	{
		//clear previous objects
		while(activeContestantObjects.Count > 0) {
			GameObject thisEntry = activeContestantObjects[0];
			activeContestantObjects.RemoveAt(0);
			entrySpawnPool.returnObjToPool( thisEntry );
		}
		
		contestNameLabel.text = currentContest.Name;
		// Shows the player's entries against the maximum, for example "2 / 10".
		entriesLabel.text = currentContest.MyTotalEntries.ToString() + " / " + currentContest.MaxNumberEntries;
		entryLabel.text = EquationHelper.formatCashValue (currentContest.EntryFee);
		prizeLabel.text = EquationHelper.formatNumberValue( currentContest.TopPrize) + "%RC";
		
		//portfolio long short buttons
		longIcon.SetActive(currentContest.ContestPortfolioType == DraftPortfolioType.Long);
		shortIcon.SetActive(currentContest.ContestPortfolioType == DraftPortfolioType.Short);
		shortLongIcon.SetActive(currentContest.ContestPortfolioType == DraftPortfolioType.All);
		
		// The grey backing is shown only when the dialog was opened from the event watcher.
		greyBack.SetActive((openedFromSource == openedFromSources.EventWatcher));
		
		// Hidden until the local player is found among the contestants.
		localPlayerResultsObject.gameObject.SetActive(false);
		
		base.transitionInPrepare ();
	}
	
	public override void transitionInCompleted ()
	{
		populateDialog ();
		
		base.transitionInCompleted ();
	}
	
	public void button_Back ()
	{
		if (openedFromSource == openedFromSources.ContestDialog) {
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMyContests, false);
		} else if (openedFromSource == openedFromSources.EventWatcher) {
			BFWUIManager.singleton.closeOpenDialog(myDialogType, false);
		} else if (openedFromSource == openedFromSources.InCurrentContest ) {
			BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false);
		}
	}
	
	/// <summary>
	/// First step of the load: on failure the wait dialog is swapped for one showing the error and
	/// loading stops; on success the contestants are stored and the player load starts.
	/// </summary>
	private void populateDialog () {
		BFWUIManager.singleton.showWaitDialog ("Loading Contest Data...", false);
		
		GameDataSource._serverProxy.GetContestants (currentContest.ContestId, (response) => {
			//response has contestant values -- store them. . .
			
			if (response.isSuccess == false) {
				BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Contest load failure. Error: " + response.errors, false);
				return;
			}
			
			//store contestants
			contestantList = response.contestants;
			
			getPlayerData();
		});
	}
	
	private void getPlayerData () {
		BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Loading Players...", false);
		
		// Collects every contestant's player id so all players are fetched in one request.
		List<int> playerIdList = contestantList.Select(x => x.PlayerId).ToList();
		
		GameDataSource._playersDataManager.getPlayers(playerIdList, (status, players) =>
		{
			if (status.IsSuccess)
			{
				BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);

				playerList = players;
					
				//build the player entries
				populateContestants();
					
			}
			else
			{
				BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Contest load failure. Error: " + status.GeneralDetails, false);
			}
		});
	}
	
	//contestants
	
	private void populateContestants () {
		
		//build the playerList scrollview entries and populate with the player data
		
		foreach (OpponentContestant thisCon in contestantList) {
			//find the associated player
			
			IPlayer currentPlayer = playerList.Find (s => s.PlayerId == thisCon.PlayerId);
			
			// LastRank is one-based; entries receive it zero-based, e.g. rank 1 becomes 0, so ranks 1
			// to 4 show diamond, gold, silver and bronze.
			int	modifiedRank = thisCon.LastRank - 1;
			
			// The local player gets the fixed row above the table; everyone else gets a pooled
			// row.
			if (currentPlayer.PlayerId == GameDataSource._repository.UserId) {
				
				//lost a contest?
				if (isOpenedForContestCompleted)
				{
					// Ranks 1 to 3 end a losing streak. Rank 1 also records the win moment, only
					// the first time, guarded by a saved flag. Ranks above 3 extend the streak: a
					// stored 4 and a rank of 6 gives 5, which records the streak moment if it was
					// not recorded before.
					if (thisCon.LastRank < 4) {
						SaveGameController.updateSaveGameEntry("contestsLostInARow", 0);
					}
					
					if (thisCon.LastRank == 1) {
						if (SaveGameController.getSaveGameDataIntValue("kiip_winContest") == 0) {
							SaveGameController.updateSaveGameEntry("kiip_winContest", 1);
							
							Kiip.saveMoment("winContest");
						}
					} else if (thisCon.LastRank > 3) {
						//found a loser - is it a repeat loser?
						int     thisCount = SaveGameController.getSaveGameDataIntValue("contestsLostInARow") + 1;
						
						SaveGameController.updateSaveGameEntry("contestsLostInARow", thisCount);
						
						if (thisCount >= 5) {
							if (SaveGameController.getSaveGameDataIntValue("kiip_lostFiveContestsInARow") == 0) {
								SaveGameController.updateSaveGameEntry("kiip_lostFiveContestsInARow", 1);
								
								Kiip.saveMoment("contestsLostInARow");
							}
						}
					}
				}
				
				localPlayerResultsObject.gameObject.SetActive(true);
				localPlayerResultsObject.initEntry (thisCon, currentPlayer, modifiedRank);
			} else {
				//grab a new poolObject
				GameObject newObject = entrySpawnPool.getObjFromPool();
				activeContestantObjects.Add(newObject);
				
				newObject.transform.parent = resultsTable.transform;
				newObject.transform.localScale = Vector3.one;
				newObject.transform.localPosition = Vector3.zero;
				
				ResultsEntry	newEntry = newObject.GetComponent<ResultsEntry>();
				
				newEntry.initEntry ( thisCon, currentPlayer, modifiedRank);
			}
		}
		
		isOpenedForContestCompleted = false;
		
		// Sorting by name orders the rows by their GameObject names before they are repositioned.
		resultsTable.sorting = UITable.Sorting.Alphabetic;
		
		resultsTable.Reposition();
		resutsScrollView.ResetPosition();
		
		// Turning the table off and on again makes it refresh after the rows are laid out.
		resultsTable.gameObject.SetActive(false);
		resultsTable.gameObject.SetActive(true);
		
		TipsController.showTipIfUnseen ("WinPrizesTip", string.Empty, null, string.Empty);
	}
	
}
