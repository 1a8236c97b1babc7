/*
 * These tests sign a player up, add and enter a contest through the test server's state, and wait
 * for the contest to start. They then drive the UI with scripted clicks, typing and selections
 * through Play, and read back the dumped screen text. LiveContestTest holds the contest id and the
 * helpers that parse a dump: Lines splits it, Row finds the clickable row above a symbol, and
 * Label reads a named value after it. TradingTests ticks prices every second so market data moves.
 * TradingRulesTests ticks hourly so prices stay fixed and every booked amount follows from prices
 * read at the start. Results are checked against the client's holdings, the server's contestant
 * record and a replay of the server's transactions.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel;
using TelleDex.DataModel.TransactionClasses;
using UnityEngine;
using Xunit;
using server::GameServer;

// A player in a contest that has started: alice joins through the server's own state.
public abstract class LiveContestTest : ServerTest
{
    /// <summary>
    /// Set by EnterLiveContest; Me depends on it, so Me is only meaningful after a contest has been
    /// entered.
    /// </summary>
    protected int ContestId;

    /// <summary>
    /// The tick goes into the server options, so each subclass chooses whether prices move during
    /// its tests.
    /// </summary>
    protected LiveContestTest(TimeSpan priceTick) : base(new ServerOptions { PriceTick = priceTick })
    {
    }

    /// <summary>
    /// Looks the contest up again on every read, so it shows whatever the client currently holds
    /// for that contest.
    /// </summary>
    protected UserContestant Me
    {
        get { return GameDataSource._contestDataManager.Contests.GetContestById(ContestId).UserContestantInfo; }
    }

    // Signs alice up, enters her in a contest that starts at once (negative percent: short) and opens its room.
    protected void EnterLiveContest(params (string, decimal)[] picks)
    {
        SignUp("alice");
        // The start lies two seconds ahead so the entry is recorded before the contest begins;
        // RunUntil then waits on the wall clock until it has begun.
        DateTime start = DateTime.Now.AddSeconds(2);
        ContestId = Server.State.AddContest(1, 3, start, TimeSpan.FromMinutes(10));
        Server.State.Enter("alice", ContestId, picks);
        Assert.True(RunUntil(() => DateTime.Now >= start));
        // Tips can cover the hub both before and after opening My Contests, so they are closed
        // each time before the next click.
        CloseTips();
        Play("click popup_mapHud button_myContests");
        CloseTips();
        Play("click ContestListEntry#1 button_enterContest");
    }

    // The hub shows its first tips only when prices arrive after it opened.
    void CloseTips()
    {
        // A loop, because more than one tips popup can be stacked on top.
        while (Headings()[0] == "popup_Tips")
            Play("click popup_Tips button_ok");
    }

    protected static List<string> Lines(string screen)
    {
        // Trimming removes the dump's indentation so lines can be compared exactly.
        return screen.Split('\n').Select(l => l.Trim()).ToList();
    }

    // The row (as a click names it) that shows the symbol, and one of its labels.
    protected static string Row(string screen, string symbol)
    {
        // The portfolio labels a symbol symbolLabel and the marketboard stockSymbolLabel. The row
        // is the nearest earlier line starting with "- ", without that marker. For example, "-
        // ContestPortfolioStockEntry#1" above "symbolLabel: AAPL" gives
        // ContestPortfolioStockEntry#1. It returns null when the symbol is not shown, which the
        // tests use to confirm a closed position.
        int i = Lines(screen).FindIndex(l => l == "symbolLabel: " + symbol || l == "stockSymbolLabel: " + symbol);
        return i < 0 ? null : Lines(screen).Take(i).Last(l => l.StartsWith("- ")).Substring(2);
    }

    protected static string Label(string screen, string symbol, string label)
    {
        int i = Lines(screen).FindIndex(l => l == "symbolLabel: " + symbol);
        // Searches from the symbol line onward and takes the first matching label. The label must
        // therefore follow the symbol inside its block. For "sharesLabel: 20" it returns "20",
        // because label.Length + 2 skips the colon and the space.
        return i < 0 ? null : Lines(screen).Skip(i).First(l => l.StartsWith(label + ": ")).Substring(label.Length + 2);
    }

    protected static string Cash(decimal value)
    {
        // Expected amounts go through the game's own cash formatter so they match the screen text
        // character for character.
        return EquationHelper.formatCashValue(value);
    }
}

public class TradingTests : LiveContestTest
{
    /// <summary>
    /// A one-second tick lets a price change happen within a test.
    /// </summary>
    public TradingTests() : base(TimeSpan.FromSeconds(1))
    {
    }

    static string[] Symbols(string screen)
    {
        // 18 is the length of "stockSymbolLabel: ". Suffixes such as " (dimmed)" are kept as they
        // are displayed.
        return Lines(screen).Where(l => l.StartsWith("stockSymbolLabel: ")).Select(l => l.Substring(18)).ToArray();
    }

    [Fact]
    public void Live_portfolio_shows_cash_pnl_and_holdings_moving_with_market_data()
    {
        // AAPL is entered long at 20 percent and MSFT short at -10 percent.
        EnterLiveContest(("AAPL", 20m), ("MSFT", -10m));
        string screen = Play("click popup_contestChat button_Portfolio", "show");
        IHolding aapl = Me.CurrentHoldingsCalculator.GetHolding("AAPL");
        Assert.Contains("spendAvailableLabel: " + Cash(Me.AvailableCash), screen);
        Assert.Equal(aapl.Shares.ToString(), Label(screen, "AAPL", "sharesLabel"));
        Assert.Equal(Cash(aapl.GetAveragePrice()), Label(screen, "AAPL", "priceLabel"));
        Assert.Equal(Me.CurrentHoldingsCalculator.GetHolding("MSFT").Shares.ToString(), Label(screen, "MSFT", "sharesLabel"));

        decimal before = aapl.Instrument.Price;
        // Waits for the server to move the price, then dumps the screen again without any input,
        // so the labels must refresh on their own.
        Assert.True(RunUntil(() => aapl.Instrument.Price != before));
        screen = Host.Show();
        Assert.Equal(Cash(aapl.Instrument.Price), Label(screen, "AAPL", "lastSaleLabel"));
        Assert.Equal(aapl.Instrument.PercentChangeSinceClosing.ToString("0.00") + "%", Label(screen, "AAPL", "percentChangeLabel"));
        Assert.Contains("returnLabel: " + Cash(Me.CalculatePotentialPnL()), screen);
        Assert.Equal(Me.CurrentHoldingsCalculator.GetHolding("MSFT").GetPercentPnL().ToString("0.00") + "%", Label(screen, "MSFT", "pAndLPercentLabel"));
    }

    [Fact]
    public void Trading_a_holding_buys_sells_shorts_and_covers()
    {
        EnterLiveContest(("AAPL", 20m), ("MSFT", -10m));
        string screen = Play("click popup_contestChat button_Portfolio", "show");
        // Share counts are read once here; every later expectation is an offset from them.
        int aapl = int.Parse(Label(screen, "AAPL", "sharesLabel")), msft = int.Parse(Label(screen, "MSFT", "sharesLabel"));

        // A single addQuantity press makes the trade two shares, so the count becomes aapl + 2.
        screen = Play("click " + Row(screen, "AAPL") + " button_AddStock", "click popup_contestPortfolio button_addQuantity",
            "click popup_contestPortfolio button_BuyMore", "show");
        Assert.Equal((aapl + 2).ToString(), Label(screen, "AAPL", "sharesLabel"));
        Assert.Contains("spendAvailableLabel: " + Cash(Me.AvailableCash), screen);

        // input_quantityeChanged applies the typed 100000. Selling that many is refused on the
        // client with an OK dialog. Buying that many reaches the server and fails for lack of
        // cash.
        screen = Play("click " + Row(screen, "AAPL") + " button_AddStock", "type popup_contestPortfolio stockInfo_quantityInput 100000",
            "click popup_contestPortfolio input_quantityeChanged", "click popup_contestPortfolio button_SellSome", "show");
        Assert.Contains("okBodyLabel: You can't sell more shares of a stock than you have!", screen);
        screen = Play("click popup_okDialog button_ok", "click popup_contestPortfolio button_BuyMore", "show");
        Assert.Contains("okTitleLabel: Transaction Error", screen);
        Assert.Contains("Error was: Not enough cash: the trade needs", screen);

        // Selling 3 from aapl + 2 leaves aapl - 1.
        screen = Play("click popup_okDialog button_ok", "type popup_contestPortfolio stockInfo_quantityInput 3",
            "click popup_contestPortfolio input_quantityeChanged", "click popup_contestPortfolio button_SellSome", "show");
        Assert.Equal((aapl - 1).ToString(), Label(screen, "AAPL", "sharesLabel"));
        // Sell All asks for confirmation naming the share count. After yes, the row is gone and
        // Row returns null.
        screen = Play("click " + Row(screen, "AAPL") + " button_AddStock", "click popup_contestPortfolio button_SellAll", "show");
        Assert.Contains("yesNoBodyLabel: Sell all " + (aapl - 1) + " of AAPL for", screen);
        screen = Play("click popup_yesNoDialog button_yes", "show");
        Assert.Null(Row(screen, "AAPL"));

        // MSFT is already negative, so shorting two more gives msft - 2. The cover below uses the
        // default single share and brings it back to msft - 1.
        screen = Play("click " + Row(screen, "MSFT") + " button_AddStock", "click popup_contestPortfolio button_addQuantity",
            "click popup_contestPortfolio button_shortMore", "show");
        Assert.Equal((msft - 2).ToString(), Label(screen, "MSFT", "sharesLabel"));
        screen = Play("click " + Row(screen, "MSFT") + " button_AddStock", "click popup_contestPortfolio button_coverSome", "show");
        Assert.Equal((msft - 1).ToString(), Label(screen, "MSFT", "sharesLabel"));
        // The rebuilt blocks hold only the open positions.
        Assert.Equal(1, Lines(screen).Count(l => l.StartsWith("- ContestPortfolioStockEntry")));
        screen = Play("click " + Row(screen, "MSFT") + " button_AddStock", "click popup_contestPortfolio button_coverAll", "show");
        Assert.Null(Row(screen, "MSFT"));
    }

    [Fact]
    public void Mini_marketboard_buys_a_new_stock()
    {
        EnterLiveContest(("AAPL", 20m));
        // Opens the add entry of the second portfolio block and picks the second trading type. The
        // list dims AAPL, which is already held.
        string screen = Play("click popup_contestChat button_Portfolio", "click ContestPortfolioBlockEntry#2 button_addEntry",
            "click popup_contestPortfolio button_showSectorClasses", "click TradingTypeEntry#2 button_Press", "show");
        Assert.Equal(new[] { "AAPL (dimmed)", "MSFT", "GOOG", "INTC", "CSCO" }, Symbols(screen));

        // As in the portfolio, one addQuantity press makes the order two shares.
        screen = Play("click " + Row(screen, "GOOG") + " button_selectStockEntry", "click popup_contestPortfolio button_addQuantity", "show");
        Assert.Contains("stockInfo_stockNameLabel: Alphabet Inc.", screen);
        decimal cash = Me.AvailableCash;
        screen = Play("click popup_contestPortfolio button_buyStock", "show");
        IHolding goog = Me.CurrentHoldingsCalculator.GetHolding("GOOG");
        Assert.Equal("2", Label(screen, "GOOG", "sharesLabel"));
        // After the purchase the mini board is gone, and cash drops by the new holding's traded
        // value.
        Assert.DoesNotContain("MarketboardStockEntry", screen);
        Assert.Contains("spendAvailableLabel: " + Cash(cash - goog.TradedValue), screen);
    }

    [Fact]
    public void Marketboard_filters_searches_and_trades_the_picked_row()
    {
        EnterLiveContest(("AAPL", 20m));
        // Setting a popup value takes effect only after its matching Updated click.
        string screen = Play("click popup_contestChat button_Market", "set popup_Marketboard assetClassPopup ETF",
            "click popup_Marketboard popup_AssetClassUpdated", "show");
        Assert.Equal(new[] { "SPY", "QQQ", "DIA", "XLE", "XLF" }, Symbols(screen));
        screen = Play("set popup_Marketboard sectorClassPopup Sector Funds", "click popup_Marketboard popup_SectorClassUpdated", "show");
        Assert.Equal(new[] { "XLE", "XLF" }, Symbols(screen));
        screen = Play("set popup_Marketboard assetClassPopup All", "click popup_Marketboard popup_AssetClassUpdated",
            "click popup_Marketboard button_Search", "type popup_Marketboard searchInput g", "click popup_Marketboard input_searchSubmit", "show");
        Assert.Equal(new[] { "GOOG", "GS", "GBPUSD", "GOLD" }, Symbols(screen));

        screen = Play("click popup_Marketboard button_Search", "type popup_Marketboard searchInput aapl", "click popup_Marketboard input_searchSubmit", "show");
        // Two lessQuantity presses leave the quantity at 5.
        screen = Play("click " + Row(screen, "AAPL") + " button_selectStockEntry", "click popup_Marketboard button_lessQuantity",
            "click popup_Marketboard button_lessQuantity", "show");
        Assert.Contains("companyNameLabel: Apple Inc.", screen);
        Assert.Contains("quantityLabel: 5", screen);

        // Selling a long holding pays its value into cash and holds no escrow.
        int shares = Me.CurrentHoldingsCalculator.GetHolding("AAPL").Shares;
        decimal cash = Me.AvailableCash;
        Play("click popup_Marketboard button_SellSome");
        IHolding aapl = Me.CurrentHoldingsCalculator.GetHolding("AAPL");
        Assert.Equal((shares - 5, 0m), (aapl.Shares, aapl.Escrow));
        // Cash grows by five times the executed price taken from the last transaction, not the
        // displayed price.
        Assert.Equal(cash + 5 * Me.TransactionHistory.Last().Price, Me.AvailableCash);
        // From shares - 5, ending at shares + 5 means one moreQuantity press raised the quantity
        // from 5 to 10. The holding object read before is updated in place.
        Play("click popup_Marketboard button_moreQuantity", "click popup_Marketboard button_buy");
        Assert.Equal(shares + 5, aapl.Shares);
        // Only the marketboard remains open, so no error dialog came up.
        Assert.Equal(new[] { "popup_Marketboard" }, Headings());
    }

    [Fact]
    public void Stock_profile_shows_the_company_text_and_chart_bars_for_5_minutes_and_days()
    {
        EnterLiveContest(("AAPL", 20m));
        string screen = Play("click popup_contestChat button_Market", "show");
        screen = Play("click " + Row(screen, "AAPL") + " button_stockInfo", "show");
        Assert.Equal(new[] { "popup_stockProfile", "popup_Marketboard" }, Headings());
        Assert.Contains("bodyLabel: Apple Inc. (AAPL) designs and sells computers", screen);
        Assert.Contains("UILabel: 5 Minute Intra Day Chart", screen);
        Assert.Contains("yearOrDayButtonLabel: Long Term", screen);
        // 80 bars of three lines, the axis and five notches, each line a pooled object of its own.
        GameObject chart = popup_stockProfile.singleton.chartObject;
        Assert.Equal(3 * 80 + 6, chart.GetComponentsInChildren<UISprite>().Length);

        screen = Play("click popup_stockProfile button_Year", "show");
        Assert.Equal(new[] { "popup_stockProfile", "popup_Marketboard" }, Headings());
        Assert.Contains("UILabel: Daily Change Chart", screen);
        Assert.Contains("yearOrDayButtonLabel: Day", screen);
        // The same count after switching ranges shows the chart reuses its bars rather than adding
        // more.
        Assert.Equal(3 * 80 + 6, chart.GetComponentsInChildren<UISprite>().Length);
        // A chart that can't be fetched closes the wait it opened.
        GameDataSource._serverProxy.Settings["stock_chart_url"] = "http://127.0.0.1:9/chart";
        // Port 9 on loopback normally has no listener, so the fetch fails. No wait popup is left
        // behind.
        Play("click popup_stockProfile button_Year");
        Assert.Equal(new[] { "popup_stockProfile", "popup_Marketboard" }, Headings());
        Play("click popup_stockProfile button_ok");
        Assert.Equal(new[] { "popup_Marketboard" }, Headings());
    }

    [Fact]
    public void Profile_step_lists_cut_the_summary_out_of_the_page()
    {
        StartAtWelcome();
        // Opens the profile directly and runs until idle so the fetched text has arrived. It
        // closes the profile afterwards so the next call starts clean.
        string Body(string symbol, AssetClass type, string company)
        {
            popup_stockProfile.openDialog(symbol, type, company);
            Host.RunUntilIdle();
            string text = popup_stockProfile.singleton.bodyLabel.text;
            Play("click popup_stockProfile button_ok");
            return text;
        }
        Assert.StartsWith("Apple Inc. (AAPL) designs", Body("AAPL", AssetClass.Equity, "Apple Inc."));
        Assert.StartsWith("SPDR S&P 500 ETF Trust (SPY) is an exchange-traded fund", Body("SPY", AssetClass.ETF, "SPDR S&P 500 ETF Trust"));
        // Currencies and commodities have no profile page: the company name stands in.
        Assert.Equal("Euro / US Dollar", Body("EURUSD", AssetClass.Currency, "Euro / US Dollar"));
    }
}

// Prices that hold still for the whole test, so every amount is known.
public class TradingRulesTests : LiveContestTest
{
    /// <summary>
    /// An hour-long tick keeps prices still for the whole test.
    /// </summary>
    public TradingRulesTests() : base(TimeSpan.FromHours(1))
    {
    }

    void Trade(int type, string symbol, int shares)
    {
        // As the assertions below show, type 1 buys or covers, 2 sells and 3 shorts.
        Transaction t = new Transaction(0, ContestId, AssetClass.Equity, type, symbol, shares);
        GameDataSource._contestDataManager.RequestOperationAction(OperationName.ExecuteTransaction, new Dictionary<string, object> { { "transaction", t } });
        // Running until idle applies the server's reply before the books are read.
        Host.RunUntilIdle();
    }

    (int, decimal, decimal) Book(string symbol)
    {
        IHolding h = Me.CurrentHoldingsCalculator.GetHolding(symbol);
        // A missing holding reads as zeros, so a closed position compares equal to (0, 0, 0).
        return h == null ? (0, 0m, 0m) : (h.Shares, h.TradedValue, h.Escrow);
    }

    // Under a comma-decimal culture the chart reads the rows alike: its axis spans the price.
    [Fact]
    public void Stock_chart_reads_prices_under_a_comma_decimal_culture()
    {
        SignUp("alice");
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE the dialog's number formatting and the parsing below both use the comma
        // culture. Restoring it in finally keeps other tests unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            popup_stockProfile.openDialog("AAPL", AssetClass.Equity, "Apple Inc.");
            Host.RunUntilIdle();
            double[] notches = popup_stockProfile.singleton.chartObject.GetComponentsInChildren<UILabel>()
                .Where(l => double.TryParse(l.text, out _)).Select(l => double.Parse(l.text)).ToArray();
            Assert.Equal(5, notches.Length);
            Assert.InRange((double)GameDataSource._instruments.GetInstrumentPrice("AAPL"), notches.Min(), notches.Max());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Trades_book_cash_holdings_and_escrow_like_the_server_and_a_replay()
    {
        EnterLiveContest(("SPY", 10m));
        // p and q stay fixed for the whole test.
        decimal start = Me.AvailableCash, p = GameDataSource._instruments.GetInstrumentPrice("AAPL"), q = GameDataSource._instruments.GetInstrumentPrice("MSFT");
        Trade(1, "AAPL", 10);
        Trade(2, "AAPL", 4);
        Trade(3, "MSFT", 5);
        Trade(1, "MSFT", 3);
        // A buy pays its amount, a sell takes it in, a short pays it and holds twice it in escrow,
        // a cover pays its amount and gets back the escrow of the shares it covers.
        Assert.Equal((6, 6 * p, 0m), Book("AAPL"));
        // AAPL: buy 10 and sell 4 leaves 6 shares worth 6p. MSFT: short 5 holds 10q in escrow, and
        // covering 3 releases 6q, leaving -2 shares and 4q escrow. Cash: -10p + 4p - 5q - 3q + 6q
        // = -6p - 2q.
        Assert.Equal((-2, -2 * q, 4 * q), Book("MSFT"));
        Assert.Equal(start - 6 * p - 2 * q, Me.AvailableCash);

        // At unchanged prices nothing is won or lost, and the server books the same cash and P&L.
        ContestantBase mine = null;
        // The callback only stores the reply; RunUntilIdle must run before mine is read.
        GameDataSource._serverProxy.GetContestants(ContestId, r => mine = r.contestants.Single());
        Host.RunUntilIdle();
        Assert.Equal((Me.AvailableCash, 0m), (mine.AvailableCash, mine.LastPNL));
        Assert.Equal(0m, Me.CalculatePotentialPnL());
        // P&L is value minus cost: a long gains as the price rises, a short as it falls.
        GameDataSource._instruments.UpdateInstrumentPrice("AAPL", p + 1, p);
        GameDataSource._instruments.UpdateInstrumentPrice("MSFT", q - 1, q);
        // AAPL moves up 1 across 6 shares for +6. MSFT moves down 1 across -2 shares for +2. The
        // total is 8.
        Assert.Equal((6m, 2m), (Me.CurrentHoldingsCalculator.GetHolding("AAPL").GetPnL(), Me.CurrentHoldingsCalculator.GetHolding("MSFT").GetPnL()));
        // The percent is P&L over cost, times 100: 2 / (2q) * 100 = 200 / (2q).
        Assert.Equal(200m / (2 * q), Me.CurrentHoldingsCalculator.GetHolding("MSFT").GetPercentPnL());
        Assert.Equal(8m, Me.CalculatePotentialPnL());

        // Covering the rest drops the holding with its escrow; the server refuses a sale of more than is held.
        Trade(1, "MSFT", 2);
        Trade(2, "AAPL", 7);
        // Covering 2 pays 2q and releases the remaining 4q of escrow, for a net +2q that cancels
        // the earlier -2q. Selling 7 of 6 AAPL is refused, so cash ends at start - 6p.
        Assert.Equal((0, 0m, 0m), Book("MSFT"));
        Assert.Equal(6, Book("AAPL").Item1);
        Assert.Equal(start - 6 * p, Me.AvailableCash);

        // Replaying the server's history from the starting cash gives the same books.
        var books = (Me.AvailableCash, Book("AAPL"), Book("SPY"), Me.TransactionHistory.Count);
        // Fetching the contest's transactions rebuilds the client books from the server history,
        // which is compared with the tuple taken just before.
        DataRepositoryManager.instance.RequestServerOperation(OperationName.srv_GetUserContestTransactions, new ContestantsRequest { ContestID = ContestId });
        Host.RunUntilIdle();
        Assert.Equal(books, (Me.AvailableCash, Book("AAPL"), Book("SPY"), Me.TransactionHistory.Count));
    }
}
