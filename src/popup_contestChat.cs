/*
 * Runs one contest's room dialog: a header of contest facts, a contestant list, a chat panel that
 * polls for new messages, a records panel with transaction rows and a holdings summary, and a
 * friend-invite panel. Rows come from named spawn pools and are kept in one list per panel so they
 * can be handed back. Opening calls transitionInPrepare, then transitionInCompleted; closing calls
 * transitionOutCompleted, which detaches the data handlers and returns all rows. While the dialog
 * is open, FixedUpdate drives the countdown, timed reloads of contests and contestants, and the
 * chat poll through messageFetcher and the lastChatReceivedId cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Mivevik.SpawnSystem;
using TelleDex.DataModel;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.UserData;
using TelleDex.DataModel.TransactionClasses;
using TelleDex.DataModel.PortfolioData;
using TelleDex.DataModel.PlayerData;
using TelleDex.Common;
using TelleDex.ApiModels;


public class popup_contestChat : UIDialog {

    /// <summary>
    /// Has to be set before the dialog opens, because transitionInPrepare reads its State at once.
    /// A GetMyContests reply swaps it for the refreshed object with the same ContestId.
    /// </summary>
    public IContest currentContest;
    /// <summary>
    /// Filled by the LoadContestants reply. getPlayerData then fetches players for it and stores
    /// them in playerList, which addContestUserPoolEntry searches by PlayerId.
    /// </summary>
    private List<OpponentContestant> contestantList;
    private List<IPlayer> playerList;

    // Contests Entries
    public UITable userEntryTable;
    public UIScrollView contestEntryScrollView;
    private SpawnPool _contestUserEntryPool;
    /// <summary>
    /// Looks up the pool by name on first use and caches it. The three pool properties below work
    /// the same way.
    /// </summary>
    private SpawnPool contestUserEntryPool {
        get{
            if( _contestUserEntryPool == null )
                _contestUserEntryPool = SpawnPoolOverlord.singleton.getSpawnPool( "ContestUserListEntries" );
            return _contestUserEntryPool;
        }
    }
    /// <summary>
    /// Holds every row taken from contestUserEntryPool. Emptying this list back into the pool is
    /// how the contestant table gets cleared.
    /// </summary>
    private List<GameObject> activeContestEntries = new List<GameObject>();

    // chat entries
    public UITable chatEntryTable;
    public UIScrollView chatEntryScrollView;
    private SpawnPool _chatEntryPool;
    private SpawnPool chatEntryPool {
        get {
            if( _chatEntryPool == null )
                _chatEntryPool = SpawnPoolOverlord.singleton.getSpawnPool( "ChatListEntry" );
            return _chatEntryPool;
        }
    }
    // records entries
    public UITable recordsEntryTable;
    public UIScrollView recordsEntryScrollView;
    private SpawnPool _recordsEntryPool;
    private SpawnPool recordsEntryPool {
        get {
            if( _recordsEntryPool == null )
                _recordsEntryPool = SpawnPoolOverlord.singleton.getSpawnPool( "ContestRoomRecordsEntry" );
            return _recordsEntryPool;
        }
    }

    public UITable summaryEntryTable;
    public UIScrollView summaryEntryScrollView;
    private SpawnPool _summaryEntryPool;
    private SpawnPool summaryEntryPool {
        get {
            if( _summaryEntryPool == null )
                _summaryEntryPool = SpawnPoolOverlord.singleton.getSpawnPool( "ContestRoomSummaryEntry" );
            return _summaryEntryPool;
        }
    }
    /// <summary>
    /// Lists for the chat, record and summary rows. Each list goes back only to its own pool in
    /// clearDisplayedData, button_Chat and populateRecordEntries.
    /// </summary>
    private List<GameObject> activeChatEntries = new List<GameObject>();
    private List<GameObject> activeRecordEntries = new List<GameObject>();
    private List<GameObject> activeSummaryEntries = new List<GameObject>();

    public GameObject chatContainer;
    public GameObject recordsContainer;
    public GameObject chatButton;
    public GameObject recordsButton;
    public GameObject contestNotStartedContainer;
    public UIButton recordsPortfolioButton;


    private IUser localUser;

    private List<IPlayer> invitedFriends = new List<IPlayer>();
    public List<IPlayer> currentFriendList = new List<IPlayer>();

    /// <summary>
    /// False from transitionInPrepare until populateContestEntries finishes. FixedUpdate holds its
    /// timed reloads until it turns true.
    /// </summary>
    private bool contestantsAreLoaded;

    public static popup_contestChat singleton;



    /// <summary>
    /// Set by both LoadContests and LoadContestants, so either call restarts both the 2-second and
    /// the 60-second windows in FixedUpdate.
    /// </summary>
    private DateTime LastUpdate;

    // Contest info
    public UILabel contestNameLabel;
    public UILabel entryCountLabel;
    public UILabel entryFeeLabel;
    public UILabel prizeLabel;
    public UILabel contestEndsIn;
    public UILabel contestEndsTime;
    public UILabel contestEndsDate;
    public UILabel rankLabel;
    public UILabel pnlLabel;
    public UILabel firstPlacePayoutLabel;
    public UILabel secondPlacePayoutLabel;
    public UILabel thirdPlacePayoutLabel;
    public GameObject containerPrizePayouts;

    /// <summary>
    /// Scratch slot for the row just taken from a pool. Each add method overwrites it.
    /// </summary>
    private GameObject newPoolEntry;

    // chat input
    public UIInput chatInput;
    public GameObject sendChatMessageButton;



    /// <summary>
    /// Reloads only after a first contestant load. Example: if LastUpdate is 10:00:00, the contest
    /// reload can fire from 10:00:02 on, and the contestant reload from 10:01:00 on. Each reload
    /// resets LastUpdate, which keeps it from firing again on every tick.
    /// </summary>
    private void FixedUpdate()
    {
        // The dialog does no timer, reload or chat work while it is not open.
        if (!BFWUIManager.singleton.isDialogOpen(myDialogType))
            return;

        if (contestantsAreLoaded)
        {
            // Also rewrites the countdown label on every tick.
            bool shouldRefresh = UpdateTimers();
            if (shouldRefresh && (LastUpdate < DateTime.Now.AddSeconds(-2)))
            {
                LoadContests();
            }
            // Reloads contestants once a minute, but only while the contest is running or has not
            // yet started.
            if ((currentContest.State == ContestState.InProgress || currentContest.State == ContestState.NotStarted) && (LastUpdate <= DateTime.Now.AddSeconds(-60)))
            {
                LoadContestants();
            }
        }

        // The chat poll runs even before the contestants have loaded.
        this.messageUpdateCheck();
    }

    /// <summary>
    /// Polling is switched off before base.initDialog, so nothing fetches until button_Chat turns
    /// it on.
    /// </summary>
    public override void initDialog() {
        this.myDialogType = BFWUIManager.uiDialogs.HUDContestChat;

        singleton = this;

        this.stopWatchingForUpdatedChat();
        
        base.initDialog();
    }

    /// <summary>
    /// Custom comparer for userEntryTable: ascending rankNum, so rank 1 comes before rank 2.
    /// </summary>
    public static int userEntryRankSort( Transform a, Transform b ) {
        ContestUserListEntry aContestUserListEntry = a.GetComponent<ContestUserListEntry>();
        ContestUserListEntry bContestUserListEntry = b.GetComponent<ContestUserListEntry>();
        return aContestUserListEntry.rankNum.CompareTo( bContestUserListEntry.rankNum );
    }
    /// <summary>
    /// The steps run in order: reset the load flag and stop the poll, hide the invite panel, show
    /// the invite button only before the contest starts, ask for the friend list, fill the header,
    /// then show the chat panel.
    /// </summary>
    public override void transitionInPrepare() {
        
        contestantsAreLoaded = false;
        this.stopWatchingForUpdatedChat();

        inviteFriendsContainer.SetActive( false );

        inviteFriendsButton.SetActive(currentContest.State == ContestState.NotStarted);

        localUser = GameDataSource._userDataManager.LocalUser;
        // Subscribes before sending the request, so the friend-list reply reaches HandleDataReady.
        GameDataSource._userDataManager.DataReady += HandleDataReady;
        GameDataSource._userDataManager.RequestOperationAction(OperationName.GetFriendList, null);

        this.populateContestInfo();
        // Default to chat dialog
        button_Chat();

        base.transitionInPrepare();
    }

    /// <summary>
    /// Runs after the opening transition. It starts the contestant load, builds the records, shows
    /// the records tab and its not-started banner, and only then attaches the contest and chat
    /// handlers.
    /// </summary>
    public override void transitionInCompleted() {
        LoadContestants();

        this.populateRecordEntries();

        // Default to records dialog
        button_Records();
        this.updateRecordsForContestState();
        GameDataSource._contestDataManager.DataReady += HandleContestDataReady;

        GameDataSource._chatDataManager.DataReady += HandleChatDataReady;

    }

    /// <summary>
    /// Detaches the three handlers that opening added. Resetting the cursor to 0 makes the next
    /// open fetch the full chat history, and all pooled rows are returned.
    /// </summary>
    public override void transitionOutCompleted() {
        GameDataSource._userDataManager.DataReady -= HandleDataReady;
        GameDataSource._contestDataManager.DataReady -= HandleContestDataReady;

        GameDataSource._chatDataManager.DataReady -= HandleChatDataReady;
        this.lastChatReceivedId = 0;

        this.clearDisplayedData();
    }

    /// <summary>
    /// On the friend-list reply, asks the players data manager for the user's friends. The callback
    /// here does nothing with the list. The invite panel later reads
    /// GameDataSource._playersDataManager._players.
    /// </summary>
    private void HandleDataReady(OperationResponsePackage responsePackage)
    {
        switch (responsePackage.CurrentOperationName)
        {
            case OperationName.GetFriendList:
                GameDataSource._playersDataManager.getPlayers(localUser.UserFriends, delegate(OperationResponseStatus status, List<IPlayer> players)
                {
                });
            break;
        }
    }

    /// <summary>
    /// Removes index 0 until each list is empty, and returns every chat, contestant, record and
    /// summary row to its own pool.
    /// </summary>
    private void clearDisplayedData() {
        while (activeChatEntries.Count>0) {
            GameObject temp = activeChatEntries[0];
            activeChatEntries.RemoveAt(0);
            this.chatEntryPool.returnObjToPool( temp );
        }
        while (activeContestEntries.Count > 0)
        {
            GameObject temp = activeContestEntries[0];
            activeContestEntries.RemoveAt(0);
            this.contestUserEntryPool.returnObjToPool(temp);
        }
        while (activeRecordEntries.Count>0) {
            GameObject temp = activeRecordEntries[0];
            activeRecordEntries.RemoveAt(0);
            this.recordsEntryPool.returnObjToPool( temp );
        }
        while( activeSummaryEntries.Count > 0 ) {
            GameObject temp = activeSummaryEntries[0];
            activeSummaryEntries.RemoveAt(0);
            this.summaryEntryPool.returnObjToPool( temp );
        }
    }
    /// <summary>
    /// Sends GetMyContests. HandleContestDataReady takes the reply, swaps in the refreshed contest
    /// and runs button_Refresh.
    /// </summary>
    public void LoadContests()
    {
        LastUpdate = DateTime.Now;
        BFWUIManager.singleton.showWaitDialog("Fetching Contests...", false);
        // Retrieve all the contests that the current users has enetered.
        GameDataSource._repository.RequestServerOperation(OperationName.GetMyContests, new TelleDexRequestBase());
    }
    private void HandleContestDataReady( OperationResponsePackage response ) {
        switch( response.CurrentOperationName ) {
            case OperationName.GetMyContests:
                // Replaces the held contest with the manager's fresh copy before the refresh
                // redraws from it.
                this.currentContest = GameDataSource._contestDataManager.Contests.GetContestById( this.currentContest.ContestId );
                button_Refresh();
            break;
            // A transactions reply rebuilds the records and summary rows from the contest's
            // current data.
            case OperationName.srv_GetUserContestTransactions:
                this.populateRecordEntries();
            break;
        }
    }

    /// <summary>
    /// Fills the header from currentContest. Example: EntryCount 7 with 2 teams of 5 players reads
    /// "7/10". A PNL of 1234.5 shows as "1,234.50", and -0.5 as "-0.50". The label reads "ENDS IN"
    /// only while InProgress, and "LIVE IN" in any other state.
    /// </summary>
    private void populateContestInfo() {
        this.contestEndsIn.text = this.currentContest.State == ContestState.InProgress ? "ENDS IN" : "LIVE IN";
        this.UpdateTimers( );
        this.contestNameLabel.text = this.currentContest.Name;
        this.entryCountLabel.text = this.currentContest.EntryCount.ToString() + "/" + ( this.currentContest.NumberTeams * this.currentContest.PlayersPerTeam ).ToString();
        this.entryFeeLabel.text = EquationHelper.formatCashValue( this.currentContest.EntryFee );
        this.prizeLabel.text = EquationHelper.formatNumberValue(this.currentContest.TopPrize);
        this.rankLabel.text = currentContest.MyLastTopRank.ToString();
        this.pnlLabel.color = GameDataSource.singleton.getPNLColor( currentContest.MyLastTopPNL );
        this.pnlLabel.text = currentContest.MyLastTopPNL.ToString( "#,##0.00" );
        
        // The payout container is hidden here, and the three payout labels are not written in this
        // method.
        this.containerPrizePayouts.SetActive( false );
    }

    /// <summary>
    /// Clears the contest's NeedRefresh flag, writes the end or start countdown text, and returns
    /// the flag as it stands after that. FixedUpdate treats true as a request to reload contests.
    /// </summary>
    public bool UpdateTimers(){
        currentContest.NeedRefresh = false;
        this.contestEndsTime.text = this.currentContest.State == ContestState.InProgress ? currentContest.GetTimeTillEnd() : currentContest.GetTimeTillStart();
        return currentContest.NeedRefresh;
    }

    /// <summary>
    /// Shows the records panel with the chat tab button, rebuilds its rows and stops the chat poll.
    /// Any chat reply still in flight is then ignored by HandleChatDataReady.
    /// </summary>
    public void button_Records() {
        this.recordsButton.SetActive( false );
        this.chatButton.SetActive( true );
        if( this.chatButton.GetComponent<Collider>() != null )
            this.chatButton.GetComponent<Collider>().enabled = true;

        this.recordsContainer.SetActive( true );
        this.chatContainer.SetActive( false );

        this.populateRecordEntries();

        this.stopWatchingForUpdatedChat();
    }

    /// <summary>
    /// The not-started banner is visible only while the contest is NotStarted.
    /// </summary>
    private void updateRecordsForContestState()
    {
        if (currentContest.State == ContestState.NotStarted)
        {
            this.contestNotStartedContainer.SetActive(true);
        }
        else
        {
            this.contestNotStartedContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Clears all rows and resets both the chat cursor and the poll timer. This makes the next
    /// FixedUpdate refetch the full chat history at once, or as soon as a pending fetch answers.
    /// </summary>
    public void button_Refresh( ) {
        this.clearDisplayedData();
        this.lastChatReceivedId = 0;
        this.messageFetcher.nextFetchTime = 0;
        this.populateContestInfo();
        LoadContestants();
        this.populateRecordEntries();
        this.updateRecordsForContestState();
    }

    /// <summary>
    /// Returns only the record rows. Summary and chat rows stay. The cursor is kept, so polling
    /// appends only messages newer than those already shown. startWatchingForUpdatedChat sets
    /// nextFetchTime to 0, so the next FixedUpdate fetches.
    /// </summary>
    public void button_Chat() {
        while( activeRecordEntries.Count > 0 ) {
            GameObject temp = activeRecordEntries[0];
            activeRecordEntries.RemoveAt(0);
            this.recordsEntryPool.returnObjToPool( temp );
        }

        this.recordsButton.SetActive( true );
        if( this.recordsButton.GetComponent<Collider>() != null )
            this.recordsButton.GetComponent<Collider>().enabled = true;
        if( this.chatInput.GetComponent<Collider>() != null )
            this.chatInput.GetComponent<Collider>().enabled = true;
        if( this.sendChatMessageButton.GetComponent<Collider>() != null )
            this.sendChatMessageButton.GetComponent<Collider>().enabled = true;

        this.chatButton.SetActive( false );
        this.recordsContainer.SetActive( false );
        this.chatContainer.SetActive( true );

        this.startWatchingForUpdatedChat();
    }
    /// <summary>
    /// Before the start, the draft portfolio is fetched from the server, and the draft dialog opens
    /// in PreContestEditing mode inside the callback. Once the contest has started, the contest
    /// portfolio opens at once with the current holdings calculator.
    /// </summary>
    public void button_Portfolio() {
        if (currentContest.State == ContestState.NotStarted)
        {
            GameDataSource._serverProxy.GetContestPortfolio(currentContest.ContestantID, delegate(PortfolioResponse response)
            {
                popup_draftPortfolio.singleton.openedPortfolio = new DraftPortfolio(response.portfolio, GameDataSource._userDataManager.LocalUser.UserId);
                popup_draftPortfolio.singleton.currentContest = currentContest;
                popup_draftPortfolio.singleton.currentScreenType = popup_draftPortfolio.screenType.PreContestEditing;
                BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDDraftPortfolio, false);
            });
        }
        else
        {
            popup_contestPortfolio.singleton.openedHoldingsCalculator = this.currentContest.UserContestantInfo.CurrentHoldingsCalculator;
            popup_contestPortfolio.singleton.currentContest = this.currentContest;
            BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDContestPortfolio, false);
        }
    }

    /// <summary>
    /// Stops polling before leaving, and sets the contests dialog to MyContests before it opens.
    /// </summary>
    public void button_Back() {
        this.stopWatchingForUpdatedChat();
        popup_contests.singleton.setPageType( popup_contests.contestPageTypes.MyContests );
        BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDMyContests, false);
      
    }

    /// <summary>
    /// Contest type 3 lists contestants by team, with the local user's team placed first. The table
    /// then applies userEntryRankSort. Setting contestantsAreLoaded at the end lets FixedUpdate
    /// start its timed reloads.
    /// </summary>
    private void populateContestEntries()
    {
        // Returns the previous rows first, so a timed reload does not add the same contestants
        // twice.
        while (activeContestEntries.Count > 0)
        {
            GameObject temp = activeContestEntries[0];
            activeContestEntries.RemoveAt(0);
            this.contestUserEntryPool.returnObjToPool(temp);
        }

        // Sort by Team ID
        if (currentContest.ContestTypeID == (int)ContestType.Team)
        {
            List<OpponentContestant> sortedList = new List<OpponentContestant>();
            // Only team ids 0 and 1 are gathered, so in a team contest only contestants on those
            // two teams get rows.
            List<OpponentContestant> teamZeroList = contestantList.FindAll(s => s.TeamID == 0);
            List<OpponentContestant> teamOneList = contestantList.FindAll(s => s.TeamID == 1);

            // Get user's team ID
            int userTeamID = contestantList.Find(s => s.PlayerId == GameDataSource._userDataManager.LocalUser.UserId).TeamID;

            // Any team id other than 0 puts team one first.
            if (userTeamID == 0)
            {
                // Player is on Team Zero, so team zero appears first in list
                // Add team zero to sorted list
                foreach (OpponentContestant contestant in teamZeroList)
                {
                    sortedList.Add(contestant);
                }

                // Add team one to sorted list
                foreach (OpponentContestant contestant in teamOneList)
                {
                    sortedList.Add(contestant);
                }
            }
            else
            {
                // Player is on Team One, so team one appears first in list
                // Add team one to sorted list
                foreach (OpponentContestant contestant in teamOneList)
                {
                    sortedList.Add(contestant);
                }

                // Add team zero to sorted list
                foreach (OpponentContestant contestant in teamZeroList)
                {
                    sortedList.Add(contestant);
                }
            }

            // Populate list
            foreach (OpponentContestant contestant in sortedList)
            {
                addContestUserPoolEntry(contestant);
            }
        }
        else
        {
            foreach (OpponentContestant contestant in contestantList)
            {
                addContestUserPoolEntry(contestant);
            }
        }

        userEntryTable.sorting = UITable.Sorting.Custom;
        userEntryTable.onCustomSort = userEntryRankSort;

        // Lays the rows out under the custom rank sort just set, then toggles the table off and on
        // and scrolls back to the top.
        userEntryTable.Reposition();
        userEntryTable.gameObject.SetActive( false );
        userEntryTable.gameObject.SetActive(true);
        this.contestEntryScrollView.ResetPosition();
        contestantsAreLoaded = true;
    }
    /// <summary>
    /// Pairs the contestant with its IPlayer by PlayerId. List.Find gives null when nothing
    /// matches, and initEntry then receives that null.
    /// </summary>
    private void addContestUserPoolEntry(OpponentContestant contestant)
    {
        IPlayer thisPlayer = playerList.Find(x => x.PlayerId == contestant.PlayerId);

        this.newPoolEntry = this.contestUserEntryPool.getObjFromPool();

        // Pooled objects are parented under the table, with scale and position reset, so nothing
        // left over from earlier use skews the layout.
        this.newPoolEntry.transform.parent = this.userEntryTable.transform;
        this.newPoolEntry.transform.localScale = Vector3.one;
        this.newPoolEntry.transform.localPosition = Vector3.zero;

        ContestUserListEntry entryScript = newPoolEntry.GetComponent<ContestUserListEntry>();
        this.activeContestEntries.Add(newPoolEntry);
        entryScript.initEntry(contestant, thisPlayer);
    }

    /// <summary>
    /// First of a two-step load: contestants, then their players (getPlayerData), then
    /// populateContestEntries. On failure the wait popup shows the error text instead.
    /// </summary>
    private void LoadContestants()
    {
        LastUpdate = DateTime.Now;

        BFWUIManager.singleton.showWaitDialog("Loading Contest Data...", false);
        GameDataSource._serverProxy.GetContestants(currentContest.ContestId, delegate(OpponentContestantsResponse response)
        {
            if (response.isSuccess)
            {
                contestantList = response.contestants;
                getPlayerData();
            }
            else
            {
                BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Contest load failure. Error: " + response.errors, false);
            }
        });
    }

    /// <summary>
    /// Requests one player per contestant PlayerId. On success it closes the wait popup, stores the
    /// players and builds the rows. On failure it replaces the popup with the error details.
    /// </summary>
    private void getPlayerData()
    {
        BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Loading Players...", false);
        GameDataSource._playersDataManager.getPlayers( contestantList.Select( x => x.PlayerId ).ToList(), delegate(OperationResponseStatus status, List<IPlayer> players) {
            if( status.IsSuccess ) {
                BFWUIManager.singleton.closeOpenDialog( BFWUIManager.uiDialogs.commonWaitPopup, false );
                playerList = players;
                populateContestEntries();
            } else {
                BFWUIManager.singleton.closeDialogThenShowWait(BFWUIManager.uiDialogs.commonWaitPopup, "Contest load failure. Error: " + status.GeneralDetails, false);
            }
        } );

    }


    public void button_submitNewChatLine() {
        this.submitChatLine();
    }
    /// <summary>
    /// Needs the contest to have a ChatID. The input resets to its default text right away.
    /// nextFetchTime of 99999 holds the poll until the SendChatMessage reply, success or error,
    /// sets it to 0. For example, at Time.time 120 no fetch fires in between.
    /// </summary>
    private void submitChatLine() {
        String myLine = this.chatInput.value;
        this.chatInput.value = this.chatInput.defaultText;

        Dictionary<string, object> parameters = new Dictionary<string, object> {
            { "chatId", (int)(this.currentContest.ChatID.Value) },
            { "speakerId",  GameDataSource._userDataManager.LocalUser.UserId },
            { "message", myLine }
        };
        GameDataSource._chatDataManager.RequestOperationAction( OperationName.SendChatMessage, parameters );
        this.messageFetcher.nextFetchTime = 99999f;
    }

    /// <summary>
    /// Chat poll state: isFetching turns polling on, isWaitingForResponse allows only one request
    /// in flight, and nextFetchTime is a Time.time value in seconds.
    /// </summary>
    public chatMessageFetcher messageFetcher = new chatMessageFetcher();
    public struct chatMessageFetcher {
        public bool isFetching, isWaitingForResponse;
        public float nextFetchTime;
    }
    /// <summary>
    /// While no reply is pending, checks whether the due time has passed. Example: at Time.time
    /// 12.3 with nextFetchTime 10, the next due time becomes 17.3, and a request goes out only if
    /// isFetching is true. The due time moves forward even when polling is off.
    /// </summary>
    private void messageUpdateCheck() {
        if( this.messageFetcher.isWaitingForResponse )
            return;
        if( this.messageFetcher.nextFetchTime < Time.time ) {
            this.messageFetcher.nextFetchTime = Time.time + 5f;
            if( this.messageFetcher.isFetching ) {
                this.requestChatMessages();
            }
        }
    }
    /// <summary>
    /// Saves the cursor sent with this request, so the reply can be matched against it. A contest
    /// without a ChatID asks for chat 0. maxMessageCount 9999 asks for everything after
    /// lastReceivedId in one reply.
    /// </summary>
    private void requestChatMessages() {
        this.messageFetcher.isWaitingForResponse = true;
        this.requestedAfterId = this.lastChatReceivedId;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        {
            parameters.Add( "chatSessionId", (int)(this.currentContest.ChatID.HasValue ? this.currentContest.ChatID.Value : 0) );
            parameters.Add( "maxMessageCount", 9999 );
            parameters.Add( "lastReceivedId", (int)( this.lastChatReceivedId ) );
        }

        GameDataSource._chatDataManager.RequestOperationAction( OperationName.GetLatestMessagesAndEvents, parameters );
    }

    private void HandleChatDataReady( OperationResponsePackage response ) {
        // Replies that arrive after polling stops are ignored. A failed fetch clears the wait and
        // polls again after the usual 5 seconds; a refused send resumes the polling it put off.
        if( !this.messageFetcher.isFetching )
            return;
        if( !string.IsNullOrEmpty( response.Errors ) ) {
            if( response.CurrentOperationName == OperationName.SendChatMessage )
                this.messageFetcher.nextFetchTime = 0f;
            else if( response.CurrentOperationName == OperationName.GetLatestMessagesAndEvents && this.messageFetcher.isWaitingForResponse ) {
                this.messageFetcher.isWaitingForResponse = false;
                this.messageFetcher.nextFetchTime = Time.time + 5f;
            }
            return;
        }

        switch( response.CurrentOperationName ) {
            case OperationName.GetLatestMessagesAndEvents:
                resp_MessagesAndEvents responseObject = response.ResponseObject as resp_MessagesAndEvents;
                // A reply this dialog did not request is dropped, as is one for another chat (the
                // repository's general poll asks for chat 0).
                if( !this.messageFetcher.isWaitingForResponse || responseObject.ChatID != (int)(this.currentContest.ChatID ?? 0) )
                    return;
                this.messageFetcher.isWaitingForResponse = false;
                this.messageFetcher.nextFetchTime = Time.time + 5f;

                // A refresh reset the cursor after this request went out; fetch again from it.
                if( this.requestedAfterId != this.lastChatReceivedId ) {
                    this.messageFetcher.nextFetchTime = 0f;
                    return;
                }
                // An empty list leaves the cursor and the rows as they are.
                if( responseObject.MessageList.Count == 0 )
                    return;
                this.populateChatEntries( responseObject.MessageList );
            break;
            case OperationName.SendChatMessage:
                // A successful send makes the next FixedUpdate poll at once, so the new message
                // shows up.
                this.messageFetcher.nextFetchTime = 0f;
            break;
        }
    }

    /// <summary>
    /// Highest message ID seen so far. Zero means fetch from the start of the chat.
    /// </summary>
    private long lastChatReceivedId;
    // The cursor the pending fetch was sent with.
    private long requestedAfterId;
    private bool chatEntryIsGrey;

    /// <summary>
    /// The records panel holds two sub-panels, a transaction list and a holdings summary.
    /// toggleToRecords and toggleToSummary switch between them.
    /// </summary>
    public GameObject recordsContainer_Records;
    public GameObject recordsContainer_Summary;
    public UILabel recordsContainer_menuTitle;
    public UIButton recordsContainer_recordsButton;
    public UIButton recordsContainer_summaryButton;
    public IHoldingsCalculator openedHoldingsCalculator;
    private GameObject newRecordsPoolEntry;
    

    public void button_Search() {
    }
    public void button_Market() {
        popup_Marketboard.singleton.currentContest = this.currentContest;
        popup_Marketboard.singleton.dialogToReturnTo = this.myDialogType;
        BFWUIManager.singleton.closeDialogThenOpenDialog( this.myDialogType, BFWUIManager.uiDialogs.HUDMarketboard, false );
    }

    private void startWatchingForUpdatedChat() {
        this.messageFetcher.isFetching = true;
        this.messageFetcher.isWaitingForResponse = false;
        this.messageFetcher.nextFetchTime = 0f;
    }

    private void stopWatchingForUpdatedChat() {
        this.messageFetcher.isFetching = false;
        this.messageFetcher.isWaitingForResponse = false;
        this.messageFetcher.nextFetchTime = 0f;
    }

    /// <summary>
    /// The cursor moves past every message, even ones for another chat. Those are skipped and not
    /// requested again. Example: with the cursor at 40, replies with IDs 41, 42 and 43 move it to
    /// 43. A message is drawn grey when someone other than the local user sent it.
    /// </summary>
    private void populateChatEntries( List<ChatMessageBase> inChatList ) {
        int localUserId = GameDataSource._userDataManager.LocalUser.UserId;
        foreach( ChatMessageBase thisChat in inChatList ) {
            if( thisChat.ID > this.lastChatReceivedId )
                this.lastChatReceivedId = thisChat.ID;
            
            if (thisChat.ChatID != currentContest.ChatID)
                continue;

            this.addChatEntry( thisChat, thisChat.FromUserID != localUserId );
            this.chatEntryIsGrey = !this.chatEntryIsGrey;
        }

        // addChatEntry names each row by its message ID, so numeric sorting keeps the rows in ID
        // order.
        chatEntryTable.sorting = UITable.Sorting.Numeric;

        this.chatEntryTable.Reposition();
        this.chatEntryScrollView.ResetPosition();
        this.chatEntryScrollView.gameObject.SetActive( false );
        this.chatEntryScrollView.gameObject.SetActive( true );
    }
    /// <summary>
    /// Row names set here act as the sort key for the chat table.
    /// </summary>
    private void addChatEntry( ChatMessageBase inChat, bool isGrey ) {
        this.newPoolEntry = this.chatEntryPool.getObjFromPool();
        this.newPoolEntry.transform.parent = this.chatEntryTable.transform;
        this.newPoolEntry.transform.localScale = Vector3.one;
        this.newPoolEntry.transform.localPosition = Vector3.zero;
        this.newPoolEntry.name = inChat.ID.ToString();
        this.activeChatEntries.Add( newPoolEntry );

        ChatListEntry entryScript = this.newPoolEntry.GetComponent<ChatListEntry>();
        entryScript.initEntry( inChat, isGrey );
    }

    /// <summary>
    /// Returns all record and summary rows, then rebuilds transactions from TransactionHistory, and
    /// summary holdings with shorts first and longs after. Each sub-panel is switched on before its
    /// table is laid out, and toggleToRecords at the end hides the summary again.
    /// </summary>
    private void populateRecordEntries() {
        while( this.activeRecordEntries.Count > 0 ) {
            GameObject obj = activeRecordEntries[0];
            activeRecordEntries.RemoveAt(0);
            this.recordsEntryPool.returnObjToPool( obj );
        }

        while( this.activeSummaryEntries.Count > 0 ) {
            GameObject obj = activeSummaryEntries [0];
            activeSummaryEntries.RemoveAt(0);
            this.summaryEntryPool.returnObjToPool( obj );
        }

        this.recordsContainer_Records.SetActive( true );

        // Draws one row per transaction, in the order of the history.
        foreach( ITransaction thisTrans in currentContest.UserContestantInfo.TransactionHistory ) {
            this.addRecordPoolEntry(  thisTrans );
        }
        this.recordsEntryTable.Reposition();
        this.recordsEntryTable.gameObject.SetActive( false );
        this.recordsEntryTable.gameObject.SetActive( true );
        this.recordsEntryScrollView.ResetPosition();

        this.recordsContainer_Summary.SetActive( true );

        // Keeps the calculator in a public field. The summary rows are built from its short and
        // long holdings.
        this.openedHoldingsCalculator = this.currentContest.UserContestantInfo.CurrentHoldingsCalculator;
        List<IHolding> theShorts = openedHoldingsCalculator.GetSelectedHoldings(DraftPortfolioType.Short);
        theShorts.ForEach( delegate( IHolding s ) {
            this.addSummaryPoolEntry( s, true );
        } );
        List<IHolding> theLongs = openedHoldingsCalculator.GetSelectedHoldings( DraftPortfolioType.Long );
        theLongs.ForEach( delegate( IHolding s ) {
            this.addSummaryPoolEntry( s, false );
        } );
        this.summaryEntryTable.Reposition();
        this.summaryEntryTable.gameObject.SetActive( false );
        this.summaryEntryTable.gameObject.SetActive( true );
        this.summaryEntryScrollView.ResetPosition();

        toggleToRecords();
    }
    /// <summary>
    /// Same parenting and transform reset as the other pooled rows. The row is tracked in
    /// activeRecordEntries so populateRecordEntries can return it.
    /// </summary>
    private void addRecordPoolEntry( ITransaction thisTrans ) {
        this.newPoolEntry = this.recordsEntryPool.getObjFromPool();

        this.newPoolEntry.transform.parent = this.recordsEntryTable.transform;
        this.newPoolEntry.transform.localScale = Vector3.one;
        this.newPoolEntry.transform.localPosition = Vector3.zero;
        this.activeRecordEntries.Add( newPoolEntry );
        ContestRoomRecordsEntry entryScript = this.newPoolEntry.GetComponent<ContestRoomRecordsEntry>();
        entryScript.initEntry( thisTrans );
    }
    /// <summary>
    /// isShort tells the row which side the holding came from: true for the short list, false for
    /// the long list.
    /// </summary>
    private void addSummaryPoolEntry( IHolding thisHolding, bool isShort ) {
        this.newPoolEntry = this.summaryEntryPool.getObjFromPool();

        this.newPoolEntry.transform.parent = this.summaryEntryTable.transform;
        this.newPoolEntry.transform.localScale = Vector3.one;
        this.newPoolEntry.transform.localPosition = Vector3.zero;
        this.activeSummaryEntries.Add( newPoolEntry );
        ContestRoomSummaryEntry entryScript = this.newPoolEntry.GetComponent<ContestRoomSummaryEntry>();
        entryScript.initEntry( thisHolding, isShort );
    }

    #region records vs sumary
    public void button_toggleToRecords() { // only call this from the summary
        toggleToRecords();
    }
    public void button_toggleToSummary() { // only call this from records
        toggleToSummary();
    }

    /// <summary>
    /// Shows the transaction list and the button that leads to the summary, and enables that
    /// button's BoxCollider.
    /// </summary>
    private void toggleToRecords() {
        this.recordsContainer_Records.SetActive( true );
        this.recordsContainer_Summary.SetActive( false );
        this.recordsContainer_recordsButton.gameObject.SetActive( false );
        this.recordsContainer_summaryButton.gameObject.SetActive( true );
        this.recordsContainer_summaryButton.gameObject.GetComponent<BoxCollider>().enabled = true;
        this.recordsContainer_menuTitle.text = "Contest Records";

    }
    /// <summary>
    /// Mirror of toggleToRecords: shows the summary and the button that leads back to records.
    /// </summary>
    private void toggleToSummary() {
        this.recordsContainer_Records.SetActive( false );
        this.recordsContainer_Summary.SetActive( true );
        this.recordsContainer_recordsButton.gameObject.SetActive( true );
        this.recordsContainer_recordsButton.gameObject.GetComponent<BoxCollider>().enabled = true;
        this.recordsContainer_summaryButton.gameObject.SetActive( false );
        this.recordsContainer_menuTitle.text = "Contest Summary";
    }
    #endregion

    public GameObject inviteFriendsContainer;
    public GameObject inviteFriendsButton;
    public InfiniteScroller myInfScroller;

    /// <summary>
    /// Each opening of the invite panel starts with no friends selected.
    /// </summary>
    public void button_InviteFriends() {
        invitedFriends.Clear();

        this.inviteFriendsContainer.SetActive( true );
        inviteFriends_populateFriendList();
    }
    /// <summary>
    /// Rebuilds currentFriendList from the loaded players whose PlayerId is in the local user's
    /// UserFriends. The scroller gets one cell per index into that public list.
    /// </summary>
    private void inviteFriends_populateFriendList() {
        this.currentFriendList.Clear();
        this.myInfScroller.clearDisplay();

        IUser thisUser = GameDataSource._userDataManager.LocalUser;
        foreach( IPlayer thisPlayer in GameDataSource._playersDataManager._players ) {
            if( thisUser.UserFriends.Contains( thisPlayer.PlayerId ) ) {
                this.currentFriendList.Add( thisPlayer );
            }
        }

	    for( int i=0; i<currentFriendList.Count; i++ ) {
            this.myInfScroller.addCellToDisplay( i );
        }
        myInfScroller.ResetPosition();
    }

    /// <summary>
    /// Collects ids and a joined name text. Example: selections "A", "B", "C" give "A and B and C".
    /// The invite call is made even when nothing is selected, but the confirmation shows only when
    /// at least one friend was picked.
    /// </summary>
    public void button_InviteFriends_Invite() {
        List<int> inviteList = new List<int>();
        string thisSubText = string.Empty;
        foreach( IPlayer thisPlayer in invitedFriends ) {
            inviteList.Add( thisPlayer.PlayerId );
            if( string.IsNullOrEmpty( thisSubText ) ) {
                thisSubText = thisPlayer.PlayerUserName;
            } else {
                thisSubText += " and " + thisPlayer.PlayerUserName;
            }
        }
        GameDataSource._notificationsProcessor.InviteFriendsToContest( currentContest, inviteList );

        this.inviteFriendsContainer.SetActive( false );

        if( inviteList.Count > 0 ) {
            BFWUIManager.singleton.showOkDialog( "Friends Invited!", "You have successfuly invited " + thisSubText + ".", string.Empty, null, false );
        }
    }
    /// <summary>
    /// Skips a player already in the list, so the same friend is never invited twice.
    /// </summary>
    public void inviteFriend_addFriend( IPlayer inPlayer ) {
        if( !this.invitedFriends.Contains( inPlayer ) )
            this.invitedFriends.Add( inPlayer );
    }
    /// <summary>
    /// Removing a player who was never added does nothing.
    /// </summary>
    public void inviteFriend_removeFriend( IPlayer inPlayer ) {
        if( this.invitedFriends.Contains( inPlayer ) )
            this.invitedFriends.Remove( inPlayer );
    }

    public void button_InviteFriends_Cancel() {
        this.inviteFriendsContainer.SetActive( false );
    }
}
