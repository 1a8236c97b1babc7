/*
 * Runs a dialog for drafting a portfolio. It shows the draft's long and short blocks, lets the
 * user pick instruments from an embedded mini marketboard that can be filtered, and saves, deletes
 * or enters the portfolio into a contest. transitionInPrepare returns the blocks from the previous
 * opening to their pool and resets the filter popups. transitionInCompleted then chooses the join
 * or save button, fills the blocks from openedPortfolio and refreshes the cash left to spend.
 * Draft saves, deletes and joins subscribe HandleDataReady to a data manager's DataReady event,
 * and that handler unsubscribes, closes the wait popup and moves on; contest-portfolio updates use
 * a reply callback instead. openedPortfolio must be set before the dialog opens, currentContest
 * may be null, and transitionOutCompleted clears both.
 */
using TelleDex.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Registered as HUDDraftPortfolio. The public static singleton gives other code this instance, so
/// openedPortfolio, currentContest and currentScreenType can be set on it before it opens.
/// </summary>
public class popup_draftPortfolio : UIDialog
{
    /// <summary>
    /// Drafting is the only mode that can show Join (when a contest is set), allow name editing and
    /// let a delete go through. Displaying and PreContestEditing show Save instead and send Back to
    /// the contest chat.
    /// </summary>
    public enum screenType
    {
        Drafting,
        Displaying,
        PreContestEditing
    }

    /// <summary>
    /// Set before each SaveDraftPortfolio request so that HandleDataReady knows, after a successful
    /// save, whether to leave for the portfolio book (BackAScreen) or stay on this dialog
    /// (Nothing).
    /// </summary>
    private enum updatePortfolioNextActions
    {
        EnterContest,
        BackAScreen,
        Nothing
    }

    public GameObject contestTypeLongSprite;
    public GameObject contestTypeLongShortSprite;
    public GameObject contestTypeShortSprite;
    public GameObject joinButton;
    public GameObject saveButton;
    public GameObject timerContainer;
    public UILabel returnLabel;
    public UILabel currentPrizeLabel;
    public UILabel spendAvailableLabel;
    public UILabel joinButtonLabel;
    public UIScrollView blockEntryScrollView;
    public UITable blockEntryTable;
    public UIInput draftPortfolioInput;
    public UIButton editPortfolioName;
    /// <summary>
    /// Pooled block objects currently parented to blockEntryTable. Each transitionInPrepare drains
    /// this list back into draftBlockEntryPool before populateBlockEntries creates new blocks.
    /// </summary>
    List<GameObject> activeBlockEntries = new List<GameObject>();
    private Mivevik.SpawnSystem.SpawnPool draftBlockEntryPool;
    /// <summary>
    /// Assigned by populateBlockEntries only for the sides the draft type allows. button_Join adds
    /// up the rows of both blocks to enforce the four-instrument minimum.
    /// </summary>
    private DraftPortfolioBlockEntry longBlock;
    private DraftPortfolioBlockEntry shortBlock;
    public TelleDex.DataModel.PortfolioData.IDraftPortfolio openedPortfolio;
    public static popup_draftPortfolio singleton;
    public TelleDex.DataModel.ContestData.IContest currentContest;
    public GameObject draftPortfolioContainer;
    public screenType currentScreenType;
    public InfiniteScroller myInfScroller;
    /// <summary>
    /// indexedInstruments is the full instrument list. instrumentIndexLookup maps each symbol to
    /// its position in that list, and the scroller is given those positions, never positions in a
    /// filtered list.
    /// </summary>
    public List<TelleDex.DataModel.InstrumentData.IInstrument> indexedInstruments = new List<TelleDex.DataModel.InstrumentData.IInstrument>();
    public List<TelleDex.DataModel.InstrumentData.IInstrument> currentDisplayedInstruments = new List<TelleDex.DataModel.InstrumentData.IInstrument>();
    public Dictionary<string, int> instrumentIndexLookup = new Dictionary<string, int>();
    private Color baseSpendAvailColor;
    /// <summary>
    /// Set by button_Edit. Cleared when the dialog opens and after a successful draft save. While
    /// it is set, button_Back asks whether to save first.
    /// </summary>
    public bool isDirty;
    bool isStartingContest = false;
    private updatePortfolioNextActions nextAction;
    public UILabel timerStartsInTimeLabel;
    public UILabel timerStartsAtDateLabel;
    public UILabel timerPlaceLabel;
    public UILabel timerPayoutAmountLabel;
    private GameObject newPoolEntry;
    List<GameObject> activeStockEntries = new List<GameObject>();
    /// <summary>
    /// The budget for the draft: the contest's StartingCash when a contest is set, otherwise a
    /// fixed 1,000,000. transitionInCompleted copies this value onto openedPortfolio.StartingCash.
    /// </summary>
    public decimal contestStartingCash
    {
        get
        {
            if (currentContest == null) { return 1000000M; }
            else { return currentContest.StartingCash; }
        }
    }

    public GameObject miniMarketboardContainer;
    public FreeScrollGrid miniMarketboardGrid;
    private Mivevik.SpawnSystem.SpawnPool stockEntryPool;
    /// <summary>
    /// The block that the mini marketboard is choosing for. showMiniMarketboard sets it and
    /// hideMiniMarketboard clears it; hideMiniMarketboard needs it to be non-null whenever it is
    /// passed an instrument.
    /// </summary>
    private DraftPortfolioBlockEntry makingForBlockEntry;
    public UIPopupList assetClassPopup;
    public UILabel sectorClassLabel;
    public UITable sectorClassTable;
    public GameObject sectorClassContainer;
    public UIScrollView sectorClassScroller;
    /// <summary>
    /// Filter state read by getPopupFilteredList. AssetClass.None stands for the All item of the
    /// popup, and currentSectorClass holds the sector label text, with "All" meaning no sector
    /// filter.
    /// </summary>
    private AssetClass currentAssetClass;
    private string currentSectorClass;
    private Mivevik.SpawnSystem.SpawnPool _sectorClassSpawnPool;
    private List<GameObject> sectorClassEntries = new List<GameObject>();
    public UIInput searchInput;
    public GameObject searchButton;

    public override void initDialog()
    {
        // Grab the base spend available label color.
        baseSpendAvailColor = spendAvailableLabel.color;
        // Set up.
        myDialogType = BFWUIManager.uiDialogs.HUDDraftPortfolio;
        // Published before base.initDialog runs, so code reached from the base setup already sees
        // this instance as the singleton.
        singleton = this;
        base.initDialog();

    }

    public override void transitionInPrepare()
    {
        // Reads openedPortfolio without a null check, so it must be set before opening. The input
        // starts with the stored name, and input_portfolioNameChanged writes each edit back.
        draftPortfolioInput.value = openedPortfolio.DraftPortfolioName;
        isStartingContest = false;
        // Re-enables the name edit button and its collider, which button_Edit disables until
        // input_portfolioNameSubmit runs.
        editPortfolioName.SetState(UIButtonColor.State.Normal, true);
        if (editPortfolioName.GetComponent<BoxCollider>() != null)
        {
            editPortfolioName.GetComponent<BoxCollider>().enabled = true;
        }
        // The search field starts hidden behind its button and the sector list starts closed.
        searchInput.gameObject.SetActive(false);
        searchButton.SetActive(true);
        sectorClassContainer.SetActive(false);
        // Rebuilds the asset-class popup. Through popup_AssetClassUpdated and setAssetClass this
        // also rebuilds the sector list and refilters the marketboard, leaving both filters on
        // All.
        setupPopups();

        // The contest's portfolio type takes priority over the draft's own type. Exactly one of
        // the three type sprites is active when the type is Long, Short or All.
        if (currentContest != null)
        {
            contestTypeLongSprite.SetActive(currentContest.ContestPortfolioType == DraftPortfolioType.Long);
            contestTypeLongShortSprite.SetActive(currentContest.ContestPortfolioType == DraftPortfolioType.All);
            contestTypeShortSprite.SetActive(currentContest.ContestPortfolioType == DraftPortfolioType.Short);
        }
        else
        {
            contestTypeLongSprite.SetActive(openedPortfolio.DraftType == DraftPortfolioType.Long);
            contestTypeLongShortSprite.SetActive(openedPortfolio.DraftType == DraftPortfolioType.All);
            contestTypeShortSprite.SetActive(openedPortfolio.DraftType == DraftPortfolioType.Short);
        }

        // The pool is fetched the first time the dialog opens and kept afterwards.
        if (draftBlockEntryPool == null)
        {
            draftBlockEntryPool = Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.getSpawnPool("DraftPortfolioBlockEntry");
        }
        // Removes from the front until the list is empty. deInitEntry may throw if the object was
        // already destroyed; the entry is returned to the pool in either case.
        while (activeBlockEntries.Count > 0)
        {
            GameObject removingEntry = activeBlockEntries[0];
            activeBlockEntries.RemoveAt(0);
            try
            {
                removingEntry.GetComponent<DraftPortfolioBlockEntry>().deInitEntry();
            }
            catch { /* Object already destroyed */ }
            draftBlockEntryPool.returnObjToPool(removingEntry);
        }

        // Reset our dirty flag.
        isDirty = false;
        base.transitionInPrepare();
    }

    public override void transitionInCompleted()
    {
        // Join shows only when drafting for a contest. With no contest, or when viewing or editing
        // a portfolio already entered, Save shows instead.
        if (currentContest == null ||
            currentScreenType == screenType.Displaying ||
            currentScreenType == screenType.PreContestEditing)
        {
            joinButton.SetActive(false);
            saveButton.SetActive(true);
        }
        else
        {
            joinButton.SetActive(true);
            saveButton.SetActive(false);
        }

        // Runs before the blocks and the cash label are built. This makes button_Join's budget
        // check (openedPortfolio.StartingCash) agree with updateAvailableToSpend
        // (contestStartingCash).
        openedPortfolio.StartingCash = contestStartingCash;
        draftPortfolioContainer.SetActive(true);

        // Starts on the portfolio view with the mini marketboard closed and no target block.
        hideMiniMarketboard(null);

        populateBlockEntries();
        updateAvailableToSpend();
        base.transitionInCompleted();
    }

    public override void transitionOutCompleted()
    {
        // Returns the sector-class rows to their pool so that the next setupPopups starts from an
        // empty list.
        foreach (var s in sectorClassEntries)
        {
            Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.returnObjectToPool(s);
        }

        sectorClassEntries.Clear();

        // Removes the HandleDataReady subscription from the portfolio data manager so that a late
        // reply does not reach this closed dialog.
        GameDataSource._PortfolioDataManager.DataReady -= HandleDataReady;
        myInfScroller.clearDisplay();
        currentContest = null;
        //clearsOpendPortfolio for now;
        openedPortfolio = null;
        base.transitionOutCompleted();
    }

    private void populateContents()
    {
        updateAvailableToSpend();
    }

    public void updateAvailableToSpend()
    {
        // Starting cash minus cash allocated. The result can be negative when the draft is over
        // budget: for example, 1,000,000 with 1,050,000 allocated passes -50,000 to
        // formatCashValue.
        spendAvailableLabel.text = EquationHelper.formatCashValue((contestStartingCash - openedPortfolio.CashAllocatedForTransactions()));
    }

    public void button_Back()
    {
        if (isDirty)
        {
            // Names performSaveThenBack and continueBack as strings together with this GameObject.
            // Renaming either method would mean changing these strings too.
            BFWUIManager.singleton.showYesNoDialog("Save Portfolio?", "Do you want to save the changes to the portfolio " + openedPortfolio.DraftPortfolioName + "?", "performSaveThenBack", "continueBack", this.gameObject, false);
        }
        else
        {
            continueBack();
        }
    }

    public void performSaveThenBack()
    {
        BFWUIManager.singleton.showWaitDialog("Saving Changes to " + openedPortfolio.DraftPortfolioName + "...");
        // A portfolio already in a contest is sent straight to the server with the contestant ID,
        // and the callback handles the reply. A plain draft goes through the portfolio data
        // manager and HandleDataReady, with nextAction set to BackAScreen.
        if (currentScreenType == screenType.PreContestEditing)
        {
            var serverPortfolio = TelleDex.DataModel.PortfolioData.DraftPortfolio.CreateServerPortfolioFromClientDraftPorfolio(openedPortfolio);
            GameDataSource._serverProxy.UpdateContestPortfolio(serverPortfolio, currentContest.ContestantID, response =>
            {
                BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                // On error it returns without changing dialogs, so the user stays here with
                // unsaved changes.
                if (!string.IsNullOrEmpty(response.errors))
                {
                    BFWUIManager.singleton.showOkDialog("Portfolio Save Error", "Error saving portfolio: " + response.errors, string.Empty, null);
                    return;
                }

                BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDContestChat);
            });

        }
        else
        {
            // Subscribes before sending the request so the reply cannot arrive before the handler
            // is attached. HandleDataReady unsubscribes itself.
            GameDataSource._PortfolioDataManager.DataReady += HandleDataReady;
            nextAction = updatePortfolioNextActions.BackAScreen;
            var parameters = new Dictionary<string, object>();
            parameters.Add("portfolioId", openedPortfolio.DraftPortfolioId);
            GameDataSource._PortfolioDataManager.RequestOperationAction(OperationName.SaveDraftPortfolio, parameters);
        }
    }

    private void continueBack()
    {
        currentContest = null;
        // The mode decides the destination: the contest chat for Displaying and PreContestEditing,
        // the portfolio book for Drafting. currentContest has already been cleared.
        if (currentScreenType == screenType.Displaying ||
            currentScreenType == screenType.PreContestEditing)
        {
            BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDContestChat);
        }
        else
        {
            BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDPortfolioBookPopup);

        }
    }

    public void button_Marketboard()
    {
        // Records this dialog as the marketboard's dialogToReturnTo before switching to it.
        popup_Marketboard.singleton.dialogToReturnTo = this.myDialogType;
        BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDMarketboard);
    }

    public void button_Edit()
    {
        // Name editing is refused outside Drafting.
        if (currentScreenType == screenType.Displaying ||
            currentScreenType == screenType.PreContestEditing) { return; }
        editPortfolioName.SetState(UIButtonColor.State.Disabled, true);
        if (editPortfolioName.GetComponent<BoxCollider>() != null)
        {
            editPortfolioName.GetComponent<BoxCollider>().enabled = false;
        }
        // Focuses the name input. The name button stays disabled until input_portfolioNameSubmit.
        // Entering edit mode marks the portfolio dirty even if the name ends up unchanged.
        draftPortfolioInput.isSelected = true;
        isDirty = true;
    }

    public void input_portfolioNameSubmit()
    {
        editPortfolioName.SetState(UIButtonColor.State.Normal, true);
        if (editPortfolioName.GetComponent<BoxCollider>() != null)
        {
            editPortfolioName.GetComponent<BoxCollider>().enabled = true;
        }
        openedPortfolio.DraftPortfolioName = draftPortfolioInput.value;
    }

    public void input_portfolioNameChanged()
    {
        // Every change is written straight into the portfolio, so the new name holds even if the
        // user leaves without submitting.
        openedPortfolio.DraftPortfolioName = draftPortfolioInput.value;
    }

    public void button_Join()
    {
        // Rows are counted across both blocks, so for example three long rows and one short row
        // meet the four-instrument minimum. The budget check runs first.
        int entriesCount = 0;
        if (longBlock != null) { entriesCount += longBlock.activeStockEntries.Count; }
        if (shortBlock != null) { entriesCount += shortBlock.activeStockEntries.Count; }

        if (openedPortfolio.StartingCash - openedPortfolio.CashAllocatedForTransactions() < 0)
        {
            BFWUIManager.singleton.showOkDialog("Over Budget!", "Your portfolio is over budget.");
            return;
        }
        else if (entriesCount < 4)
        {
            BFWUIManager.singleton.showOkDialog("Need Instruments!", "A portfolio must have at least four instruments.");
            return;
        }

        int oldEntryCount = 0;
        // Looks the contest up in the contest manager's list to tell a first entry from an update.
        // A contest that is missing, or has MyTotalEntries of 0, counts as a first entry.
        // currentContest must be non-null here.
        TelleDex.DataModel.ContestData.IContest presumedMyEntry = GameDataSource._contestDataManager.Contests.GetContestById(currentContest.ContestId);
        if (presumedMyEntry != null)
        {
            oldEntryCount = presumedMyEntry.MyTotalEntries;
        }

        if (oldEntryCount == 0)
        {
            // The entry count comes from the contest preview dialog, and the fee shown is that
            // count times EntryFee: for example, 3 entries at 50 shows 150. A yes answer to either
            // prompt calls confirmJoinContest by name.
            BFWUIManager.singleton.showYesNoDialog("Join Contest?", "Join the contest " +
                currentContest.Name + " with " + popup_contestPreview.singleton.currentEntryCount.ToString() + " entries, and the portfolio " +
                openedPortfolio.DraftPortfolioName + "? The entry fee of " + (popup_contestPreview.singleton.currentEntryCount * currentContest.EntryFee).ToString() +
                "%RC will be paid right now.", "confirmJoinContest", string.Empty, this.gameObject);
        }
        else
        {
            BFWUIManager.singleton.showYesNoDialog("Update Contest?", "Do you want to update your entry for the contest " +
                currentContest.Name + " to have " + popup_contestPreview.singleton.currentEntryCount.ToString() + " entries and usethe portfolio " +
                openedPortfolio.DraftPortfolioName + "? The new entry fee will be " + (popup_contestPreview.singleton.currentEntryCount * currentContest.EntryFee).ToString() +
                "%RC. The payment will be immediately adjusted, and any extra " +
                "Royal Coins will be returned to you.", "confirmJoinContest", string.Empty, this.gameObject);
        }
    }

    public void confirmJoinContest()
    {
        // Subscribes to the contest data manager, whose JoinContest reply is handled in
        // HandleDataReady. The request carries the entry count, the team chosen in the portfolio
        // book and a server copy of the portfolio.
        GameDataSource._contestDataManager.DataReady += HandleDataReady;
        GameDataSource._contestDataManager.GenerateJoinContestRequest(currentContest.ContestId, openedPortfolio.DraftPortfolioId,
            popup_contestPreview.singleton.currentEntryCount, true, popup_portfolioBook.singleton.selectedTeamId,
            TelleDex.DataModel.PortfolioData.DraftPortfolio.CreateServerPortfolioFromClientDraftPorfolio(openedPortfolio));
    }

    public void button_Save()
    {
        BFWUIManager.singleton.showWaitDialog("Saving changes to portfolio ...");

        // Unlike performSaveThenBack, a successful save here leaves the dialog open. The contest
        // callback only closes the wait popup and reports errors, and a draft save sets nextAction
        // to Nothing.
        if (currentScreenType == screenType.PreContestEditing)
        {
            GameDataSource._serverProxy.UpdateContestPortfolio(TelleDex.DataModel.PortfolioData.DraftPortfolio.CreateServerPortfolioFromClientDraftPorfolio(openedPortfolio), currentContest.ContestantID, response =>
            {
                BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                if (!string.IsNullOrEmpty(response.errors))
                {
                    BFWUIManager.singleton.showOkDialog("Portfolio Save Error", "Error saving portfolio: " + response.errors, string.Empty, null);
                }
            });
        }
        else
        {
            GameDataSource._PortfolioDataManager.DataReady += HandleDataReady;
            nextAction = updatePortfolioNextActions.Nothing;
            var parameters = new Dictionary<string, object>();
            parameters.Add("portfolioId", openedPortfolio.DraftPortfolioId);
            GameDataSource._PortfolioDataManager.RequestOperationAction(OperationName.SaveDraftPortfolio, parameters);
        }
    }

    public void button_Trashcan()
    {
        // The mode check happens after confirmation, in deletePortfolioConfirmed. In Displaying or
        // PreContestEditing a yes answer does nothing.
        BFWUIManager.singleton.showYesNoDialog("Delete Portfolio", "Really delete the portfolio " + openedPortfolio.DraftPortfolioName + "?", "deletePortfolioConfirmed", string.Empty, this.gameObject, false);
    }

    public void deletePortfolioConfirmed()
    {
        if (currentScreenType == screenType.Displaying ||
            currentScreenType == screenType.PreContestEditing) { return; }
        else
        {
            BFWUIManager.singleton.showWaitDialog("Deleting Portfolio...");
            var parameters = new Dictionary<string, object>();
            parameters.Add("portfolioId", openedPortfolio.DraftPortfolioId);
            GameDataSource._PortfolioDataManager.DataReady += HandleDataReady;
            GameDataSource._PortfolioDataManager.RequestOperationAction(OperationName.DeleteDraftPortfolio, parameters);
        }
    }

    /// <summary>
    /// Shared completion handler for save, delete and join replies, chosen by CurrentOperationName.
    /// Each case below unsubscribes from the manager it was attached to before acting.
    /// </summary>
    void HandleDataReady(TelleDex.Common.OperationResponsePackage responsePackage)
    {
        // Some special error handling
        if (!string.IsNullOrEmpty(responsePackage.Errors) &&
            BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.commonWaitPopup))
        {
            // An error reply that arrives while the wait popup is open ends here. It removes the
            // handler from the portfolio data manager, closes the popup and shows the error text.
            GameDataSource._PortfolioDataManager.DataReady -= HandleDataReady;
            BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
            BFWUIManager.singleton.showOkDialog("Oops", "Something went wrong... error is: " + responsePackage.Errors, string.Empty, null);
            return;
        }

        // From this point the wait popup is closed for every operation, including error replies
        // that arrive after the popup is already gone.
        BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);

        switch (responsePackage.CurrentOperationName)
        {
            case OperationName.SaveDraftPortfolio:
                Debug.LogWarning("--- Portfolio Updated");
                GameDataSource._PortfolioDataManager.DataReady -= HandleDataReady;
                if (!string.IsNullOrEmpty(responsePackage.Errors))
                {
                    BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                    BFWUIManager.singleton.showOkDialog("Update Portfolio Failed", "Unable to update portfolio. Error: " + responsePackage.Errors);
                }
                else
                {
                    isDirty = false;
                    // BackAScreen leaves for the portfolio book. Nothing keeps the dialog open
                    // with isDirty now cleared.
                    switch (nextAction)
                    {
                        case updatePortfolioNextActions.BackAScreen:
                            BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                            BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDDraftPortfolio, BFWUIManager.uiDialogs.HUDPortfolioBookPopup);
                            break;
                        case updatePortfolioNextActions.Nothing:
                            GameDataSource._PortfolioDataManager.DataReady -= HandleDataReady;
                            break;
                    }
                }
                break;
            // A successful delete returns to the portfolio book, since the portfolio shown no
            // longer exists.
            case OperationName.DeleteDraftPortfolio:
                GameDataSource._PortfolioDataManager.DataReady -= HandleDataReady;
                BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDPortfolioBookPopup);
                break;
            case OperationName.JoinContest:
                Debug.LogWarning("--- Contest Joined");
                GameDataSource._contestDataManager.DataReady -= HandleDataReady;
                if (!string.IsNullOrEmpty(responsePackage.Errors))
                {
                    BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                    BFWUIManager.singleton.showOkDialog("Join Contest Failed", "Unable to join contest. Error: " + responsePackage.Errors);
                }
                else
                {
                    // Both the breadcrumb and the chat lookup read currentContest, so they run
                    // before it is cleared.
                    CrittercismIOS.LeaveBreadcrumb("UserID " + GameDataSource._userDataManager.LocalUser.UserId + " joined contest ID " + currentContest.ContestId);
                    // Hands the contest object, fetched again from the contest manager, to the
                    // chat dialog that opens next.
                    popup_contestChat.singleton.currentContest = GameDataSource._contestDataManager.Contests.GetContestById(currentContest.ContestId);
                    currentContest = null;

                    // A persisted counter of contests entered. When it reaches exactly 5, 10 or
                    // 25, a per-milestone flag makes sure the moment is saved once: the fifth join
                    // sets kiip_enteredFiveContests to 1, and reaching 5 again skips it.
                    int currentEnteredContestCount = SaveGameController.getSaveGameDataIntValue("enteredContestCount");
                    currentEnteredContestCount++;
                    SaveGameController.updateSaveGameEntry("enteredContestCount", currentEnteredContestCount);
                    // Kiips
                    if (currentEnteredContestCount == 5 && SaveGameController.getSaveGameDataIntValue("kiip_enteredFiveContests") == 0)
                    {
                        SaveGameController.updateSaveGameEntry("kiip_enteredFiveContests", 1);
                        Kiip.saveMoment("enteredFiveContests");
                    }
                    if (currentEnteredContestCount == 10 && SaveGameController.getSaveGameDataIntValue("kiip_enteredTenContests") == 0)
                    {
                        SaveGameController.updateSaveGameEntry("kiip_enteredTenContests", 1);
                        Kiip.saveMoment("enteredTenContests");
                    }
                    if (currentEnteredContestCount == 25 && SaveGameController.getSaveGameDataIntValue("kiip_enteredTwentyFiveContests") == 0)
                    {
                        SaveGameController.updateSaveGameEntry("kiip_enteredTwentyFiveContests", 1);
                        Kiip.saveMoment("enteredTwentyFiveContests");
                    }
                    BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
                    BFWUIManager.singleton.closeDialogThenOpenDialog(this.myDialogType, BFWUIManager.uiDialogs.HUDContestChat);
                }
                break;
        }
    }

    private void populateBlockEntries()
    {
        if (openedPortfolio == null)
        {
            Debug.LogWarning("--- No opened portfolio!");
            return;
        }

        // A Short or All portfolio gets a short block, filled with the symbols already selected
        // for that side. The long block below follows the same rule, so an All portfolio gets both
        // blocks.
        if (openedPortfolio.DraftType == DraftPortfolioType.Short ||
            openedPortfolio.DraftType == DraftPortfolioType.All)
        {
            shortBlock = addBlockEntryPoolEntry(1, DraftPortfolioType.Short);
            var instruments = openedPortfolio.GetSelectedDraftPortfolioInstruments(DraftPortfolioType.Short);
            Debug.Log("Getting short draft portfolio instruments.  Count = " + instruments.Count);
            if (instruments.Count > 0)
            {
                foreach (var inst in instruments)
                {
                    shortBlock.addBlockEntry(inst.Symbol);
                }
            }
        }

        if (openedPortfolio.DraftType == DraftPortfolioType.Long ||
            openedPortfolio.DraftType == DraftPortfolioType.All)
        {
            longBlock = addBlockEntryPoolEntry(0, DraftPortfolioType.Long);
            var instruments = openedPortfolio.GetSelectedDraftPortfolioInstruments(DraftPortfolioType.Long);
            Debug.Log("Getting long draft portfolio instruments.  Count = " + instruments.Count);
            if (instruments.Count > 0)
            {
                foreach (var inst in instruments)
                {
                    longBlock.addBlockEntry(inst.Symbol);
                }
            }
        }

        // After the blocks are added, the table switches to custom sorting, lays itself out again,
        // and the scroll view position is reset.
        blockEntryTable.sorting = UITable.Sorting.Custom;
        blockEntryTable.Reposition();
        blockEntryScrollView.ResetPosition();
    }

    private DraftPortfolioBlockEntry addBlockEntryPoolEntry(int entryNum, DraftPortfolioType inType)
    {
        // Scale and position are reset after parenting so the pooled object lays out inside
        // blockEntryTable. It is tracked in activeBlockEntries so that the next
        // transitionInPrepare can return it.
        newPoolEntry = draftBlockEntryPool.getObjFromPool();
        newPoolEntry.transform.parent = blockEntryTable.transform;
        newPoolEntry.transform.localScale = Vector3.one;
        newPoolEntry.transform.localPosition = Vector3.zero;
        activeBlockEntries.Add(newPoolEntry);
        var poolEntry = newPoolEntry.GetComponent<DraftPortfolioBlockEntry>();
        poolEntry.initEntry(blockEntryTable, inType);
        return poolEntry;
    }

    /// <summary>
    /// Swaps the portfolio view for the mini marketboard and records which block the chosen
    /// instrument goes to. getInstruments then reloads and shows the full instrument list.
    /// </summary>
    public void showMiniMarketboard(DraftPortfolioBlockEntry makeForThisBlock = null)
    {
        assetClassPopup.value = "All";
        sectorClassLabel.text = "All";
        makingForBlockEntry = makeForThisBlock;
        miniMarketboardContainer.SetActive(true);
        draftPortfolioContainer.SetActive(false);
        getInstruments();
    }

    /// <summary>
    /// Given an instrument, it adds the instrument to the portfolio on the target block's side,
    /// passing 0 as the second argument, and adds a row to that block. This needs
    /// makingForBlockEntry from showMiniMarketboard. Given null, it only closes the marketboard.
    /// </summary>
    public void hideMiniMarketboard(TelleDex.DataModel.InstrumentData.IInstrument selectedInstrument = null)
    {
        miniMarketboardContainer.SetActive(false);
        draftPortfolioContainer.SetActive(true);
        if (selectedInstrument != null)
        {
            openedPortfolio.AddOrUpdateDraftPortfolioInstrument(selectedInstrument.InstrumentSymbol, 0, makingForBlockEntry.portfolioType);
            makingForBlockEntry.addBlockEntry(selectedInstrument.InstrumentSymbol);
            miniMarketboardContainer.SetActive(false);
        }
        makingForBlockEntry = null;
    }

    public void button_miniMarketboard_Cancel()
    {
        hideMiniMarketboard(null);
    }

    public void getInstruments()
    {
        // Rebuilds the full list and the symbol-to-index lookup on every call. Dictionary.Add
        // throws if two instruments share a symbol.
        indexedInstruments = GameDataSource._instruments.GetAllInstrumentsAsList();
        instrumentIndexLookup.Clear();
        for (int i = 0; i < indexedInstruments.Count; i++)
        {
            instrumentIndexLookup.Add(indexedInstruments[i].InstrumentSymbol, i);
        }

        // Shows every instrument without applying the popup filters.
        populateStockEntries(indexedInstruments);
    }

    private void populateStockEntries(List<TelleDex.DataModel.InstrumentData.IInstrument> showInstList)
    {
        // The scroller receives each instrument's index in indexedInstruments through the lookup,
        // so a symbol missing from the lookup throws KeyNotFoundException.
        // currentDisplayedInstruments mirrors the shown list in the same order.
        myInfScroller.clearDisplay();
        currentDisplayedInstruments.Clear();

        for (int i = 0; i < showInstList.Count; i++)
        {
            currentDisplayedInstruments.Add(showInstList[i]);
            myInfScroller.addCellToDisplay(instrumentIndexLookup[showInstList[i].InstrumentSymbol]);
        }
        myInfScroller.ResetPosition();
    }

    #region Popups

    /// <summary>
    /// Fetches the TradingTypeEntries pool on first use. If the pool is still not found, it logs an
    /// error and returns null, and addSectorClassEntry will then fail.
    /// </summary>
    private Mivevik.SpawnSystem.SpawnPool sectorClassSpawnPool
    {
        get
        {
            if (_sectorClassSpawnPool == null)
            {
                _sectorClassSpawnPool = Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.getSpawnPool("TradingTypeEntries");
            }
            if (_sectorClassSpawnPool == null)
            {
                Debug.LogError("--- ERROR: Unable to get spawn pool for popup_contests.");
            }
            return _sectorClassSpawnPool;
        }
    }

    /// <summary>
    /// These item strings must match the cases in popup_AssetClassUpdated; a value not listed there
    /// leaves the asset class unchanged. Selecting the first item also rebuilds the sector list.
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
        popup_AssetClassUpdated();
    }

    /// <summary>
    /// Each row is recorded in sectorClassEntries so that setAssetClass and transitionOutCompleted
    /// can return it to the pool, then placed in sectorClassTable at unit scale.
    /// </summary>
    private void addSectorClassEntry(string entryString)
    {
        GameObject addingEntry = sectorClassSpawnPool.getObjFromPool();
        TradingTypeEntry newEntry = addingEntry.GetComponent<TradingTypeEntry>();
        newEntry.init(entryString, this.gameObject);
        sectorClassEntries.Add(addingEntry);
        addingEntry.transform.parent = sectorClassTable.transform;
        addingEntry.transform.localScale = Vector3.one;
        addingEntry.transform.localPosition = Vector3.zero;
    }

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
    /// Returns the old rows to the pool and rebuilds the list: All first, then every KVPortfolios
    /// item whose AssetClass matches, or every item when the class is None. It then resets the
    /// sector to All, which refilters the marketboard.
    /// </summary>
    private void setAssetClass(AssetClass inType)
    {
        currentAssetClass = inType;
        foreach (var i in sectorClassEntries)
        {
            Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.returnObjectToPool(i);
        }
        sectorClassEntries.Clear();
        addSectorClassEntry("All");
        foreach (var item in TelleDex.DataModel.DataRepositoryManager.instance.KVPortfolios)
        {
            if (currentAssetClass == AssetClass.None ||
                item.AssetClass == currentAssetClass)
            {
                addSectorClassEntry(item.Name);
            }
        }
        setSectorClass("All");
    }

    public void button_showSectorClasses()
    {
        sectorClassContainer.SetActive(true);
        sectorClassTable.Reposition();
        sectorClassScroller.ResetPosition();
        // Sends the current sector label to each row through SendMessage as selectedEntryUpdated.
        sectorClassEntries.ForEach(s => s.SendMessage("selectedEntryUpdated", sectorClassLabel.text));
    }

    public void button_hideSectorClasses()
    {
        sectorClassContainer.SetActive(false);
    }

    /// <summary>
    /// Closes the sector list, stores the choice, shows it on the label and refilters. Refiltering
    /// also clears any search text.
    /// </summary>
    public void setSectorClass(string inType)
    {
        sectorClassContainer.SetActive(false);
        sectorClassLabel.text = inType;
        currentSectorClass = inType;
        filterMarketboardByPopups();
    }


    private void filterMarketboardByPopups()
    {
        var showInstList = getPopupFilteredList();
        searchInput.value = string.Empty;
        populateStockEntries(showInstList);
    }

    /// <summary>
    /// When both filters are All, it returns indexedInstruments itself rather than a copy.
    /// Otherwise the asset class narrows the list first and the sector second: for example, Equity
    /// with a sector Tech keeps only Equity instruments whose SectorClassTypes contain Tech. An
    /// instrument that lists the same sector twice is added twice.
    /// </summary>
    private List<TelleDex.DataModel.InstrumentData.IInstrument> getPopupFilteredList()
    {
        var showInstList = new List<TelleDex.DataModel.InstrumentData.IInstrument>(indexedInstruments);

        if (currentAssetClass == AssetClass.None &&
            currentSectorClass == "All")
        {
            return indexedInstruments;
        }
        else if (currentAssetClass != AssetClass.None && currentAssetClass != AssetClass.None)
        {
            showInstList = indexedInstruments.FindAll(s => s.AssetClassType == currentAssetClass);
        }

        if (currentSectorClass != "All")
        {
            // The current list is copied first, because showInstList is cleared and then refilled
            // from the copy.
            var tempGetList = new List<TelleDex.DataModel.InstrumentData.IInstrument>(showInstList);
            showInstList.Clear();

            // Check the "SectorClassType" list
            foreach (var item in tempGetList)
            {
                foreach (var sector in item.SectorClassTypes)
                {
                    if (sector == currentSectorClass)
                    {
                        showInstList.Add(item);
                    }
                }
            }
        }

        return showInstList;
    }

    /// <summary>
    /// Hides the search button, fills the input with its default text and focuses it.
    /// </summary>
    public void button_Search()
    {
        searchButton.SetActive(false);
        searchInput.value = searchInput.defaultText;
        searchInput.gameObject.SetActive(true);
        searchInput.isSelected = true;
    }

    /// <summary>
    /// The search runs on submit against the popup-filtered list, so it narrows the current asset
    /// and sector filter rather than the whole list.
    /// </summary>
    public void input_searchSubmit()
    {
        searchInput.isSelected = false;
        searchInput.gameObject.SetActive(false);
        searchButton.SetActive(true);
        updateEntriesWithSearchedList(searchInput.value);
    }

    private void updateEntriesWithSearchedList(string searchString)
    {
        var listToSearch = getPopupFilteredList();
        var showInstList = new List<TelleDex.DataModel.InstrumentData.IInstrument>();

        bool isInStockSymbol = false;
        // Only leading and trailing spaces are trimmed; spaces inside the search text must match
        // the symbol.
        char[] searchArray = searchString.Trim().ToCharArray();

        foreach (var item in listToSearch)
        {
            isInStockSymbol = true;
            char[] symbolChars = item.InstrumentSymbol.ToCharArray();
            // Prefix match on the symbol, case-insensitive, one character at a time. For example
            // "aa" matches "AAPL" and "aapl", while "ap" and "apl" do not. An empty or all-space
            // search matches every instrument in the filtered list.
            for (int i = 0; i < searchArray.Length; i++)
            {
                // Runs only for a non-empty search. It rejects symbols shorter than the search
                // text before symbolChars[i] could be read past the end.
                if (symbolChars.Length < searchArray.Length)
                {
                    isInStockSymbol = false;
                    break;
                }
                if (symbolChars[i].ToString().ToLowerInvariant() != searchArray[i].ToString().ToLowerInvariant())
                {
                    isInStockSymbol = false;
                    break;
                }
            }
            if (isInStockSymbol)
            {
                showInstList.Add(item);
            }
        }
        populateStockEntries(showInstList);

    }

    #endregion

    #region Animation Responses

    /// <summary>
    /// The coroutine is started and stopped by name, so a repeated call restarts the fade instead
    /// of running two at once.
    /// </summary>
    public void showAlmostOutOfCash()
    {
        StopCoroutine("doAlmostOutOfCashPulse");
        StartCoroutine("doAlmostOutOfCashPulse");
    }

    /// <summary>
    /// Fades the label from red back to its base color. Each step adds five times Time.deltaTime to
    /// progress, so with 0.02-second steps progress rises by 0.1 each time and the fade takes ten
    /// steps.
    /// </summary>
    IEnumerator doAlmostOutOfCashPulse()
    {
        spendAvailableLabel.color = Color.red;
        float progress = 0;
        while (progress < 1F)
        {
            progress += Time.deltaTime * 5;
            spendAvailableLabel.color = Color.Lerp(Color.red, baseSpendAvailColor, progress);
            yield return new WaitForFixedUpdate();

        }
    }

    #endregion

}
