/*
 * Drives the portfolio book and the draft editor through the command host against the in-process
 * server, then checks what the screen prints and, in places, the draft model itself. Helpers build
 * each scene in steps. OpenBook signs up and opens the hub's book, and NewDraft creates a typed
 * draft from it. OpenContestDraft reaches a draft through a contest's lobby and preview instead,
 * and JoinDialog fills that draft with four stocks and presses Join. Pick and Slide fill rows,
 * while Lines and Row read values and row names back from the printed screen.
 */
using System;
using System.Linq;
using TelleDex.DataModel.PortfolioData;
using Xunit;

public class PortfolioTests : ServerTest
{
    /// <summary>
    /// Contest name that the lists print for a contest added with AddContest(1, 1, ...);
    /// OpenContestDraft finds its lobby row by this text, and the join test looks for it in the
    /// room and in the upcoming list.
    /// </summary>
    const string Special = "Classic Long Special";

    [Fact]
    public void Book_lists_creates_each_type_and_deletes_after_yes()
    {
        OpenBook("alice");
        // Each type is drafted, saved and closed back to the book, leaving three saved drafts
        // whose three type icons all show.
        foreach (string type in new[] { "Long", "Short", "ShortLong" })
            Play("click popup_portfolioBook button_draftPortfolio", "click popup_portfolioBook button_createType_" + type,
                "click popup_draftPortfolio button_Save", "click popup_draftPortfolio button_Back");
        string book = Play("show");
        Assert.Contains("savedPortfolioCountLabel: 3", book);
        Assert.Contains("longIcon [sprite]", book);
        Assert.Contains("shortIcon [sprite]", book);
        Assert.Contains("shortLongIcon [sprite]", book);

        // A new draft is named New Portfolio, as the question shows. Row 2 is the Short draft:
        // after the yes its icon is gone and the count drops from 3 to 2.
        Assert.Contains("Really delete the portfolio New Portfolio?", Play("click PortfolioBookEntry#2 button_deleteEntry", "show"));
        book = Play("click popup_yesNoDialog button_yes", "show");
        Assert.Contains("savedPortfolioCountLabel: 2", book);
        Assert.DoesNotContain("shortIcon [sprite]", book);
    }

    [Fact]
    public void Draft_is_renamed_filled_from_the_mini_marketboard_and_saved()
    {
        NewDraft("bob", "Long");
        Play("click popup_draftPortfolio button_Edit", "type popup_draftPortfolio draftPortfolioInput Funds",
            "click popup_draftPortfolio input_portfolioNameSubmit", "click DraftPortfolioBlockEntry button_addEntry",
            "click popup_draftPortfolio button_Search", "type popup_draftPortfolio searchInput aa", "click popup_draftPortfolio input_searchSubmit");
        // The search aa lists AAPL alone, so the first row selected next is AAPL.
        Assert.Equal(new[] { "AAPL" }, Lines("stockSymbolLabel: "));
        Play("click MarketboardStockEntry#1 button_selectStockEntry");
        Pick(1, "MSFT");
        // AAPL is in the draft now: dimmed, and a tap on it keeps the mini marketboard open.
        Play("click DraftPortfolioBlockEntry button_addEntry");
        Assert.Contains("stockSymbolLabel: AAPL (dimmed)", Play("show"));
        Play("click MarketboardStockEntry#1 button_selectStockEntry");
        Assert.True(popup_draftPortfolio.singleton.miniMarketboardContainer.activeSelf);
        // Switching the asset class to ETF and opening its sector classes lists three targets. The
        // second, Index Funds, narrows the rows to three funds, and the first of them, SPY, joins
        // the draft as row 3.
        Play("set popup_draftPortfolio assetClassPopup ETF", "click popup_draftPortfolio popup_AssetClassUpdated",
            "click popup_draftPortfolio button_showSectorClasses");
        Assert.Equal(new[] { "All", "Index Funds", "Sector Funds" }, Lines("targetLabel: "));
        Play("click TradingTypeEntry#2 button_Press");
        Assert.Equal(new[] { "SPY", "QQQ", "DIA" }, Lines("stockSymbolLabel: "));
        Play("click MarketboardStockEntry#1 button_selectStockEntry");
        // Reopened, the mini marketboard is back at All.
        Play("click DraftPortfolioBlockEntry button_addEntry", "click popup_draftPortfolio button_Search",
            "type popup_draftPortfolio searchInput g", "click popup_draftPortfolio input_searchSubmit");
        Assert.Equal(new[] { "GOOG", "GS", "GBPUSD", "GOLD" }, Lines("stockSymbolLabel: "));
        // Cancel closes the mini marketboard without adding a row.
        Play("click popup_draftPortfolio button_miniMarketboard_Cancel");
        // Slider values map to percents the same way throughout these tests: 0.4 gives 10%, 0.8
        // gives 20% and 1 gives 25%. Row 1 is AAPL at 20% and row 3 is SPY at 10%. Once MSFT (row
        // 2) is removed, 30% of the 1,000,000 budget is spent, which leaves the 700,000.00 checked
        // below.
        Slide(1, "0.8");
        Slide(3, "0.4");
        Assert.Contains("Really remove Microsoft", Play("click DraftPortfolioStockEntry#2 button_deleteStock", "show"));
        Play("click popup_yesNoDialog button_yes", "click popup_draftPortfolio button_Save", "click popup_draftPortfolio button_Back");
        string book = Play("show");
        Assert.Contains("portfolioNameLabel: Funds", book);
        Assert.Contains("stocksLabel: 2", book);

        // Selecting the saved entry reopens it, and the rows, percents and spend label come back
        // as they were saved.
        Play("click PortfolioBookEntry#1 button_SelectEntry");
        Assert.Equal(new[] { "AAPL", "SPY" }, Lines("stockSymbolLabel: "));
        Assert.Equal(new[] { "20%", "10%" }, Lines("moneyPercentLabel: "));
        Assert.EndsWith("700,000.00", Lines("spendAvailableLabel: ").Single());
    }

    [Fact]
    public void Trash_can_deletes_the_open_draft()
    {
        NewDraft("carol", "Short");
        // The saved Short draft stays in the book while a new Long draft is opened, so the trash
        // can must delete only the open one.
        Play("click popup_draftPortfolio button_Save", "click popup_draftPortfolio button_Back",
            "click popup_portfolioBook button_draftPortfolio", "click popup_portfolioBook button_createType_Long");
        Assert.Contains("yesNoBodyLabel: Really delete the portfolio New Portfolio?", Play("click popup_draftPortfolio button_Trashcan", "show"));
        // The question shows over the draft; nothing is deleted or closed before the yes.
        Assert.True(UI.isDialogOpen(BFWUIManager.uiDialogs.HUDDraftPortfolio));
        string book = Play("click popup_yesNoDialog button_yes", "show");
        Assert.True(UI.isDialogOpen(BFWUIManager.uiDialogs.HUDPortfolioBookPopup));
        // The count is 1 and the short icon remains: the open Long draft was removed and the saved
        // Short one kept.
        Assert.Contains("savedPortfolioCountLabel: 1", book);
        Assert.Contains("shortIcon [sprite]", book);
    }

    [Fact]
    public void Joining_pays_the_fee_lists_the_contest_and_opens_the_room()
    {
        // The confirmation names the fee before anything is paid.
        Assert.Contains("The entry fee of 10", JoinDialog("dave", 10m));
        Play("click popup_yesNoDialog button_yes");
        Assert.True(UI.isDialogOpen(BFWUIManager.uiDialogs.HUDContestChat));
        Assert.Contains("contestNameLabel: " + Special, Play("show"));
        // Setting the toggle and then sending its checkbox command switches the list to upcoming
        // contests, where the joined one now appears.
        Play("click popup_contestChat button_Back", "set popup_contests upcomingToggle true", "click popup_contests checkbox_toggleUpcoming");
        Assert.Contains("contestNameLabel: " + Special, Play("show"));
        // The hub shows a balance of 90 once the fee of 10 is paid.
        Assert.Contains("userCashAmountLabel: 90", Play("click popup_contests button_Back", "show"));
        // The hub's book holds every portfolio again: its Back leads home.
        Play("click popup_mapHud button_draftPortfolios", "click popup_portfolioBook button_Back");
        Assert.True(UI.isDialogOpen(BFWUIManager.uiDialogs.HUDMapHUD));
    }

    [Fact]
    public void Entered_portfolio_can_be_changed_before_the_start()
    {
        JoinDialog("erin", 10m);
        // Opened from the room, the entered portfolio shows a save button, where the contest-draft
        // path shows Join.
        Play("click popup_yesNoDialog button_yes", "click popup_contestChat button_Portfolio");
        Assert.Contains("saveButton [sprite]", Play("show"));
        // Row 4 is INTC from JoinDialog. KO replaces it at 0.8, which is 20%, while the other
        // three keep 10%.
        Play("click DraftPortfolioStockEntry#4 button_deleteStock", "click popup_yesNoDialog button_yes");
        Pick(1, "KO");
        Slide(4, "0.8");
        Play("click popup_draftPortfolio button_Save", "click popup_draftPortfolio button_Back");
        // A yes/no may follow the Back; no dismisses it. The wait then needs the room open with no
        // wait dialog left over it.
        if (UI.isDialogOpen(BFWUIManager.uiDialogs.commonYesNoPopup))
            Play("click popup_yesNoDialog button_no");
        Assert.True(RunUntil(() => UI.isDialogOpen(BFWUIManager.uiDialogs.HUDContestChat) && !UI.isDialogOpen(BFWUIManager.uiDialogs.commonWaitPopup)));

        Play("click popup_contestChat button_Portfolio");
        Assert.Equal(new[] { "AAPL", "MSFT", "GOOG", "KO" }, Lines("stockSymbolLabel: "));
        Assert.Equal(new[] { "10%", "10%", "10%", "20%" }, Lines("moneyPercentLabel: "));
    }

    // Saving on the way back after the contest has started shows the server's refusal alone, with no
    // wait dialog left under it.
    [Fact]
    public void Entered_portfolio_saved_after_the_start_shows_the_refusal()
    {
        SignUp("ivan");
        // Five seconds leave time to open the entered portfolio and change it before the start.
        DateTime start = DateTime.Now.AddSeconds(5);
        // Enters ivan on the server directly, with four stocks at 20 each, so the contest appears
        // under My Contests.
        Server.State.Enter("ivan", Server.State.AddContest(1, 1, start, TimeSpan.FromMinutes(5)), ("AAPL", 20m), ("MSFT", 20m), ("GOOG", 20m), ("INTC", 20m));
        Play("click popup_mapHud button_myContests", "set popup_contests upcomingToggle true", "click popup_contests checkbox_toggleUpcoming",
            "click ContestListEntry#1 button_enterContest", "click popup_contestChat button_Portfolio",
            "click DraftPortfolioStockEntry#4 button_deleteStock", "click popup_yesNoDialog button_yes");
        // Waits out the start, so the save below reaches the server after it.
        Assert.True(RunUntil(() => DateTime.Now >= start));
        // Back asks whether to save; the yes sends the save, which the server refuses.
        Assert.Contains("Error saving portfolio: The contest has already started.", Play("click popup_draftPortfolio button_Back", "click popup_yesNoDialog button_yes", "show"));
        Play("click popup_okDialog button_ok");
        Assert.False(UI.isDialogOpen(BFWUIManager.uiDialogs.commonWaitPopup));
    }

    // A draft deleted meanwhile on another device can't be saved: the server's refusal shows alone.
    [Fact]
    public void Refused_save_shows_the_error_alone()
    {
        NewDraft("judy", "Long");
        // Deletes the open draft on the server by its id through the game's own proxy. The
        // callback ignores the reply, and RunUntilIdle lets the request finish before Save is
        // pressed.
        GameDataSource._serverProxy.GetData(TelleDex.Common.OperationName.DeleteDraftPortfolio,
            new TelleDex.ApiModels.IDRequest { ID = popup_draftPortfolio.singleton.openedPortfolio.DraftPortfolioId }, (op, r) => { });
        Host.RunUntilIdle();
        Assert.Contains("okBodyLabel: Something went wrong... error is: You have no portfolio", Play("click popup_draftPortfolio button_Save", "show"));
        Play("click popup_okDialog button_ok");
        Assert.False(UI.isDialogOpen(BFWUIManager.uiDialogs.commonWaitPopup));
    }

    // Each stock gets its percent of the budget as cash and the whole shares that cash buys now;
    // a slider that would take the total past the budget snaps back.
    [Fact]
    public void Percent_of_the_budget_gives_cash_and_shares_and_the_budget_caps_the_sliders()
    {
        NewDraft("frank", "Long");
        // Five stocks go into block 1, but only AAPL's slider moves, to 0.4, which is 10%.
        Pick(1, "AAPL", "MSFT", "GOOG", "INTC", "KO");
        Slide(1, "0.4");
        IDraftPortfolio draft = popup_draftPortfolio.singleton.openedPortfolio;
        IDraftPortfolioInstrument aapl = draft.DraftPortfolioInstruments.First(i => i.Symbol == "AAPL");
        decimal price = GameDataSource._instruments.GetInstrumentPrice("AAPL");
        // 10% of the starting cash is 100,000, so the starting cash is 1,000,000. The share count
        // is that cash divided by the current price, rounded down to whole shares.
        Assert.Equal(100000m, aapl.GetCashAllottedForTransaction(draft.StartingCash));
        Assert.Equal((int)Math.Floor(100000m / price), aapl.GetCalculatedShares(draft.StartingCash));
        // The copy built for the server carries both the percent and the computed whole shares.
        var sent = DraftPortfolio.CreateServerPortfolioFromClientDraftPorfolio(draft).PortfolioInstruments.First(i => i.Symbol == "AAPL");
        Assert.Equal(10m, sent.SharesPercent);
        Assert.Equal(aapl.GetCalculatedShares(draft.StartingCash), sent.SharesAbsolute);
        Assert.EndsWith("900,000.00", Lines("spendAvailableLabel: ").Single());

        // Four rows at 1 are 25% each, which is the whole budget. KO at 0.2 (5%) would make 105%,
        // so it snaps back to 0% and the allocation stays at 1,000,000.
        for (int row = 1; row <= 4; row++)
            Slide(row, "1");
        Slide(5, "0.2");
        Assert.Equal(new[] { "25%", "25%", "25%", "25%", "0%" }, Lines("moneyPercentLabel: "));
        Assert.Equal(0m, draft.DraftPortfolioInstruments.First(i => i.Symbol == "KO").PercentDistribution);
        Assert.Equal(1000000m, draft.CashAllocatedForTransactions());
    }

    // Join refuses fewer than four stocks (also after one of four is deleted) and an over-budget
    // draft; the server refuses a fee above the balance.
    [Fact]
    public void Join_needs_four_stocks_the_budget_and_the_fee()
    {
        // A fee of 500 is above the balance, so the final join is refused by the server.
        OpenContestDraft("gina", 500m);
        Pick(1, "AAPL", "MSFT", "GOOG", "INTC");
        // Four picked, then row 4 deleted: three rows are left, and Join refuses them on the
        // client.
        Play("click DraftPortfolioStockEntry#4 button_deleteStock", "click popup_yesNoDialog button_yes");
        Assert.Contains("A portfolio must have at least four instruments.", Play("click popup_draftPortfolio button_Join", "show"));
        Play("click popup_okDialog button_ok");
        Pick(1, "KO");
        // The sliders keep a draft within budget, so only a draft made elsewhere can be over it.
        popup_draftPortfolio.singleton.openedPortfolio.AddOrUpdateDraftPortfolioInstrument("KO", 120m, TelleDex.Common.DraftPortfolioType.Long);
        Assert.Contains("Your portfolio is over budget.", Play("click popup_draftPortfolio button_Join", "show"));
        Play("click popup_okDialog button_ok");
        // At 10 the draft is within budget, so Join gets past the client checks to the
        // confirmation. The yes then meets the server's refusal, and the room never opens.
        popup_draftPortfolio.singleton.openedPortfolio.AddOrUpdateDraftPortfolioInstrument("KO", 10m, TelleDex.Common.DraftPortfolioType.Long);
        Play("click popup_draftPortfolio button_Join", "click popup_yesNoDialog button_yes");
        Assert.Contains("Unable to join contest. Error: Not enough funds", Play("show"));
        Assert.False(UI.isDialogOpen(BFWUIManager.uiDialogs.HUDContestChat));
    }

    void OpenBook(string name)
    {
        SignUp(name);
        Play("click popup_mapHud button_draftPortfolios");
    }

    /// <summary>
    /// type is one of Long, Short or ShortLong, matching the book's create buttons.
    /// </summary>
    void NewDraft(string name, string type)
    {
        OpenBook(name);
        Play("click popup_portfolioBook button_draftPortfolio", "click popup_portfolioBook button_createType_" + type);
    }

    // A long contest that starts in ten minutes, entered once from the lobby and the preview, with a
    // new draft of the contest's type.
    void OpenContestDraft(string name, decimal fee)
    {
        Server.State.AddContest(1, 1, DateTime.Now.AddMinutes(10), TimeSpan.FromMinutes(5), fee);
        SignUp(name);
        Play("click popup_mapHud button_Contests");
        // The lobby row is found by the contest's name, not by position. As in Slide, the
        // preview's slider value is followed by its update command. Entering leads to the book,
        // from which a fresh draft is made.
        Play("click " + Row("ContestListEntry", "contestNameLabel: " + Special) + " button_enterContest",
            "set popup_contestPreview entryCountSlider 0.34", "click popup_contestPreview slider_entryCount_Updated",
            "click popup_contestPreview button_enterContest", "click popup_portfolioBook button_draftPortfolio");
        // A Join button marks a draft that was opened for a contest.
        Assert.Contains("joinButton [sprite]", Play("show"));
    }

    /// <summary>
    /// Leaves the join confirmation on screen and returns its print, after filling four stocks at
    /// 10% each, 40% of the budget.
    /// </summary>
    string JoinDialog(string name, decimal fee)
    {
        OpenContestDraft(name, fee);
        Pick(1, "AAPL", "MSFT", "GOOG", "INTC");
        for (int row = 1; row <= 4; row++)
            Slide(row, "0.4");
        return Play("click popup_draftPortfolio button_Join", "show");
    }

    /// <summary>
    /// Each symbol is searched and the first result is taken, so each symbol must be the top hit of
    /// its own search. A symbol already in the draft would show dimmed and keep the mini
    /// marketboard open.
    /// </summary>
    void Pick(int block, params string[] symbols)
    {
        foreach (string s in symbols)
            Play("click DraftPortfolioBlockEntry#" + block + " button_addEntry", "click popup_draftPortfolio button_Search",
                "type popup_draftPortfolio searchInput " + s, "click popup_draftPortfolio input_searchSubmit",
                "click MarketboardStockEntry#1 button_selectStockEntry");
    }

    /// <summary>
    /// row counts from 1 in printed order, and value runs from 0 to 1. The set is paired with the
    /// slider's change command, the pair used for every slider move in these tests.
    /// </summary>
    void Slide(int row, string value)
    {
        Play("set DraftPortfolioStockEntry#" + row + " cashPercentSlider " + value,
            "click DraftPortfolioStockEntry#" + row + " slider_DistributionValueChange");
    }

    // The values of the shown lines that start with the prefix, top to bottom.
    string[] Lines(string prefix)
    {
        // Every printed line is trimmed so that nested rows match as well; for example,
        // stockSymbolLabel: AAPL (dimmed) yields AAPL (dimmed).
        return Host.Show().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToArray();
    }

    // The row (CLASS#N) under which a shown line contains the text.
    string Row(string cls, string text)
    {
        // Lines before the first matching header are skipped while row is null. For example, -
        // ContestListEntry#2 followed by contestNameLabel: Classic Long Special returns
        // ContestListEntry#2. A header of another class does not reset row.
        string row = null;
        foreach (string line in Host.Show().Split('\n').Select(l => l.Trim()))
        {
            if (line.StartsWith("- " + cls + "#"))
                row = line.Substring(2);
            else if (row != null && line.Contains(text))
                return row;
        }
        // Fails the test by exception when no row shows the text, naming both the class and the
        // text.
        throw new InvalidOperationException("no " + cls + " row shows " + text);
    }
}
