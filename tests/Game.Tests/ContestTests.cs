/*
 * Drives the contest screens of the game client against a server run in the same process through
 * the `server` alias. It scripts taps with Play and reads the printed screen that `show` returns.
 * Each UI test signs up alice, seeds contests through Server.State, opens the lobby or My Contests
 * from the map hub, and checks labels pulled out of the printed tree by Labels and Row. The
 * helpers are used in a fixed order: Open taps a hub button and clears tips before printing,
 * Toggle switches the contests popup's state list, and Joined seeds a contest and enters alice.
 * Three tests instead work on Contests and Contest objects directly, checking refresh flags,
 * countdown strings and team P&L.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using server::GameServer;
using TelleDex.ApiModels;
using TelleDex.DataModel;
using TelleDex.DataModel.ContestData;
using Xunit;

// Prices stand still (one step an hour), so every P&L stays 0 and ties rank the earlier entry first.
public class ContestTests : ServerTest
{
    public ContestTests() : base(new ServerOptions { PriceTick = TimeSpan.FromHours(1) })
    {
    }

    /// <summary>
    /// Dismisses tips one at a time for as long as a tip is the top dialog. Headings lists the open
    /// dialogs top first, so index 0 is the top one.
    /// </summary>
    void Tips()
    {
        while (Headings()[0] == "popup_Tips")
            Play("click popup_Tips button_ok");
    }

    /// <summary>
    /// Taps a button of popup_mapHud, clears any tips the new screen raised, and returns the
    /// printed screen. The caller gets the screen as it stands after the tips are gone.
    /// </summary>
    string Open(string hubButton)
    {
        Play("click popup_mapHud " + hubButton);
        Tips();
        return Play("show");
    }

    // The texts of every visible LABEL, top to bottom.
    static string[] Labels(string show, string label)
    {
        // Lines are trimmed and matched on the exact prefix "LABEL: ". For example,
        // "contestNameLabel: Classic Long Special" yields "Classic Long Special". Because the
        // colon is part of the match, a label whose name merely starts with LABEL is not picked
        // up.
        return show.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(label + ": ")).Select(l => l.Substring(label.Length + 2)).ToArray();
    }

    // The row (as a click names it) that shows TEXT in one of its labels.
    static string Row(string show, string rowClass, string text)
    {
        // Holds the last row heading seen. A label line only counts once a heading has come before
        // it, so labels printed above the first row are never matched.
        string row = null;
        foreach (string l in show.Split('\n').Select(x => x.Trim()))
        {
            // Headings print as "- Class#n". The "- " is cut off so the result is the name a click
            // expects, such as "ContestListEntry#1".
            if (l.StartsWith("- " + rowClass + "#"))
                row = l.Substring(2);
            else if (row != null && l.EndsWith(": " + text))
                return row;
        }
        // Reached when no label under any row ends with the text. The test then fails with the
        // missing text named, instead of going on to click a null row.
        throw new Exception("no " + rowClass + " shows " + text);
    }

    string Toggle(string name)
    {
        // Sets the toggle on, then taps its checkbox, whose name has the first letter capitalized.
        // For example, "upcoming" sets upcomingToggle and taps checkbox_toggleUpcoming. The screen
        // printed after both steps is returned.
        return Play("set popup_contests " + name + "Toggle true", "click popup_contests checkbox_toggle" + char.ToUpper(name[0]) + name.Substring(1), "show");
    }

    /// <summary>
    /// Seeds a contest of this type and side. If a bot is given it joins before alice, so with all
    /// P&amp;L at 0 it ranks ahead of her. Type 1 with side 1 prints as "Classic Long Special" in
    /// the tests below. Returns the server's contest id.
    /// </summary>
    int Joined(int type, int side, DateTime start, TimeSpan duration, string bot = null)
    {
        int id = Server.State.AddContest(type, side, start, duration);
        if (bot != null)
            Server.State.AddComputerPlayer(bot, id);
        Server.State.JoinContest("alice", id);
        return id;
    }

    [Fact]
    public void Lobby_lists_the_servers_contests_by_contest_type_and_trading_type()
    {
        // The lobby is opened after My Contests has been opened and closed, and it must still show
        // its own title and no winningLabel.
        SignUp("alice");
        Open("button_myContests");
        Play("click popup_contests button_Back");
        string lobby = Open("button_Contests");
        Assert.Contains("contestPageTitleLabel: Contest Lobby", lobby);
        Assert.DoesNotContain("winningLabel", lobby);
        Assert.NotEmpty(Labels(lobby, "contestNameLabel"));
        Assert.All(Labels(lobby, "contestNameLabel"), n => Assert.StartsWith("Classic ", n));
        // Every countdown has zero in its first two fields, so every listed contest starts within
        // the hour.
        Assert.All(Labels(lobby, "contestLiveInLabel"), t => Assert.Matches(@"^0:00:\d\d:\d\d$", t));

        // Each popup value is set and then its Changed click is sent, and the list must narrow to
        // Team Short contests.
        lobby = Play("set popup_contests contestTypePopup Team", "click popup_contests popup_ContestTypeChanged",
            "set popup_contests tradingTypesPopup Short", "click popup_contests popup_TradingTypeChanged", "show");
        Assert.NotEmpty(Labels(lobby, "contestNameLabel"));
        Assert.All(Labels(lobby, "contestNameLabel"), n => Assert.StartsWith("Team Short ", n));

        // With the server gone the list fails: the wait closes and the error shows.
        Server.Stop();
        // Refreshing with the server stopped leaves an ok dialog directly on top of the contests
        // popup, with no wait dialog between them.
        Assert.Contains("okTitleLabel: Contests Unavailable", Play("click popup_contests button_Refresh", "show"));
        Assert.Equal(new[] { "popup_okDialog", "popup_contests" }, Headings());
    }

    [Fact]
    public void Preview_shows_rules_fee_and_contestants_and_the_entry_count_gates_Enter()
    {
        // Seeds a contest with a fee of 10 and one bot, and a second with a fee of 2.5 that lists
        // under Best below.
        Server.State.AddComputerPlayer("Bottie", Server.State.AddContest(1, 1, DateTime.Now.AddMinutes(5), TimeSpan.FromMinutes(5), 10m));
        Server.State.AddContest(2, 1, DateTime.Now.AddMinutes(5), TimeSpan.FromMinutes(5), 2.5m);
        SignUp("alice");
        string lobby = Open("button_Contests");
        // Row finds the lobby entry showing that name, and the tap goes to that entry's
        // enterContest button.
        string preview = Play("click " + Row(lobby, "ContestListEntry", "Classic Long Special") + " button_enterContest", "show");
        Assert.Contains("entryFeeLabel: 10", preview);
        Assert.Equal(new[] { "Bottie" }, Labels(preview, "userNameLabel"));
        Assert.Contains("you are anticipating that the value of a stock will go up", preview);
        Assert.Contains("Everyone trades for themselves", preview);
        // 0 of at most 3 entries is chosen, so Enter is disabled and a tap on it answers "tap
        // ignored".
        Assert.Contains("enteredContestTimesLabel: 0/3", preview);
        Assert.Contains("joinContestButton [button disabled]", preview);
        Assert.StartsWith("tap ignored", Play("click popup_contestPreview button_enterContest"));

        // A slider at 0.67 gives 2 of 3 entries, and the cost notice becomes 2 × 10 = $20. Setting
        // the slider back to 0 disables Enter again.
        preview = Play("set popup_contestPreview entryCountSlider 0.67", "click popup_contestPreview slider_entryCount_Updated", "show");
        Assert.Contains("enteredContestTimesLabel: 2/3", preview);
        Assert.Contains("have $20 deducted", preview);
        Assert.DoesNotContain("[button disabled]", preview);
        preview = Play("set popup_contestPreview entryCountSlider 0", "click popup_contestPreview slider_entryCount_Updated", "show");
        Assert.Contains("joinContestButton [button disabled]", preview);

        // Best contests take one entry: the slider is fixed.
        lobby = Play("click popup_contestPreview button_Back", "set popup_contests contestTypePopup Best", "click popup_contests popup_ContestTypeChanged", "show");
        preview = Play("click " + Row(lobby, "ContestListEntry", "Best Long Special") + " button_enterContest", "show");
        // A set on the fixed slider is refused with an answer starting "ignored", so the entry
        // count stays 1/1.
        Assert.StartsWith("ignored", Play("set popup_contestPreview entryCountSlider 0"));
        preview = Play("show");
        Assert.Contains("entryCountSlider [slider disabled]", preview);
        Assert.Contains("enteredContestTimesLabel: 1/1", preview);
        // The fee of 2.5 for the single entry prints as $2.5, without padding to cents, and Enter
        // stays enabled.
        Assert.Contains("contestCostNotifyLabel: By tapping \"Enter Contest\" I agree to have $2.5 deducted", preview);
        Assert.DoesNotContain("[button disabled]", preview);
    }

    [Fact]
    public void My_contests_moves_a_contest_from_upcoming_to_live_when_its_countdown_ends()
    {
        SignUp("alice");
        // Starts in six seconds and lasts two minutes, so it begins as upcoming and turns live
        // during the test.
        Joined(1, 1, DateTime.Now.AddSeconds(6), TimeSpan.FromMinutes(2));
        string mine = Open("button_myContests");
        Assert.Contains("contestPageTitleLabel: My Contests", mine);
        // My Contests opens on the live list, which is still empty.
        Assert.Contains("liveToggle [toggle]: on", mine);
        Assert.Empty(Labels(mine, "contestNameLabel"));

        mine = Toggle("upcoming");
        Assert.Contains("liveToggle [toggle]: off", mine);
        Assert.Equal(new[] { "Classic Long Special" }, Labels(mine, "contestNameLabel"));
        Assert.Matches(@"^0:00:00:0\d$", Labels(mine, "contestLiveInLabel")[0]);
        // RunUntil steps the engine until the upcoming list stops showing the contest, and returns
        // false if that doesn't happen within its limit.
        Assert.True(RunUntil(() => !Host.Show().Contains("Classic Long Special")));

        mine = Toggle("live");
        Assert.Equal(new[] { "Classic Long Special" }, Labels(mine, "contestNameLabel"));
        Assert.Contains("timeToLiveHeaderButton: ENDS IN", mine);
        // Once live, the countdown measures time to the end: one or two minutes of the two-minute
        // run remain.
        Assert.Matches(@"^0:00:0[12]:\d\d$", Labels(mine, "contestLiveInLabel")[0]);
    }

    [Fact]
    public void Contest_room_shows_standings_and_the_not_started_panel_then_records_and_summary_once_live()
    {
        SignUp("alice");
        // Bottie joins before alice, so with equal P&L the standings read Bottie 1, alice 2.
        Joined(1, 3, DateTime.Now.AddSeconds(6), TimeSpan.FromMinutes(2), "Bottie");
        Open("button_myContests");
        Toggle("upcoming");
        // Entered before the start, the room shows standings but keeps the not-started panel and
        // an empty records table.
        string room = Play("click ContestListEntry#1 button_enterContest", "show");
        Assert.Equal(new[] { "Bottie", "alice" }, Labels(room, "userNameLabel"));
        Assert.Equal(new[] { "1", "2" }, Labels(room, "rankNumberLabel"));
        Assert.Contains("contestEndsIn: LIVE IN", room);
        Assert.Contains("contestNotStartedContainer [sprite]", room);
        Assert.Contains("recordsEntryTable [0 rows]", room);

        // On a 12-hour clock each record keeps its AM or PM.
        CultureInfo culture = CultureInfo.CurrentCulture, twelveHour = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        twelveHour.DateTimeFormat.LongTimePattern = "h:mm:ss tt";
        CultureInfo.CurrentCulture = twelveHour;
        try
        {
            Assert.True(RunUntil(() => Host.Show().Contains("ContestRoomRecordsEntry#1")));
            // The screen is printed before the culture is restored, while the 12-hour pattern is
            // still in force.
            room = Play("wait 0", "show");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.All(Labels(room, "timeStampLabel"), t => Assert.Matches(" [AP]M$", t));
        Assert.StartsWith("popup_contestChat", room);
        Assert.Contains("contestEndsIn: ENDS IN", room);
        Assert.DoesNotContain("contestNotStartedContainer", room);
        string[] traded = Labels(room, "symbolLabel");
        Assert.NotEmpty(traded);
        // Every record is a Buy or a Sell Short.
        Assert.All(Labels(room, "transactionLabel"), t => Assert.Contains(t, new[] { "Buy", "Sell Short" }));

        room = Play("click popup_contestChat button_toggleToSummary", "show");
        Assert.Contains("recordsContainer_menuTitle: Contest Summary", room);
        // The summary lists the same symbols as the records; both lists are sorted so their order
        // doesn't matter.
        Assert.Equal(traded.OrderBy(s => s), Labels(room, "summarySymbolLabel").OrderBy(s => s));
    }

    [Fact]
    public void Results_list_every_contestant_and_my_row_with_its_medal()
    {
        SignUp("alice");
        // Starts in two seconds and lasts two. Waiting until three seconds past the start means it
        // has ended and sits under history.
        DateTime start = DateTime.Now.AddSeconds(2);
        Joined(1, 1, start, TimeSpan.FromSeconds(2), "Bottie");
        Assert.True(RunUntil(() => DateTime.Now > start.AddSeconds(3)));
        Open("button_myContests");
        string history = Toggle("history");
        Assert.Equal(new[] { "Classic Long Special" }, Labels(history, "contestNameLabel"));
        Assert.Contains("contestEntriesLabel: 2", history);
        Assert.Contains("contestTopPrizeLabel: $6.66", history);

        Play("click ContestListEntry#1 button_enterContest");
        Tips();
        string results = Play("show");
        // Alice's row comes first, at rank 2, followed by Bottie at rank 1; the tie goes to
        // Bottie, who joined first. P&L is $0.00 for both.
        Assert.Equal(new[] { "2", "1" }, Labels(results, "rankLabel"));
        Assert.Equal(new[] { "alice", "Bottie" }, Labels(results, "userNameLabel"));
        Assert.Equal(new[] { "$6.66", "$10.00" }, Labels(results, "winningsLabel"));
        Assert.Equal(new[] { "$0.00", "$0.00" }, Labels(results, "PnLLabel"));
        // Exactly one medal sprite is printed on the whole results screen, and it is gold.
        Assert.Equal(new[] { "goldMedalObject [sprite]: medal_gold" }, results.Split('\n').Select(l => l.Trim()).Where(l => l.Contains("medal_")));
    }

    [Fact]
    public void Contest_updates_flag_a_full_refresh_only_when_it_starts_or_finishes()
    {
        // StartGame runs the client, then the test drives a Contests collection directly with
        // MyContestInfo records.
        StartGame();
        Contests contests = new Contests();
        // Builds a five-minute contest starting now with the given id and state id. State 2 reads
        // back as InProgress.
        Func<int, int, MyContestInfo> info = (id, state) => new MyContestInfo
        {
            ScheduledContestID = id, ContestStateID = state, PortfolioTypeID = 1, StartTime = DateTime.Now, EndTime = DateTime.Now.AddMinutes(5)
        };
        IContestInternal c = contests.AddOrUpdateContest(info(1, 1));
        Assert.False(c.needFullContestRefresh);
        // Repeating the same state returns false. Going from state 1 to 2 returns true and raises
        // the flag; a following repeat returns false and clears the flag.
        Assert.False(c.Update(info(1, 1)));
        Assert.True(c.Update(info(1, 2)));
        Assert.True(c.needFullContestRefresh);
        Assert.Equal(ContestState.InProgress, c.State);
        Assert.False(c.Update(info(1, 2)));
        Assert.False(c.needFullContestRefresh);
        // The same id finds the existing object, which is updated in place. The move to state 3
        // raises the flag again.
        Assert.Same(c, contests.AddOrUpdateContest(info(1, 3)));
        Assert.True(c.needFullContestRefresh);
        // Going on from state 3 to 4 returns false.
        Assert.False(c.Update(info(1, 4)));
        // First seen live: its trades must be fetched; first seen finished: not.
        Assert.True(contests.AddOrUpdateContest(info(2, 2)).needFullContestRefresh);
        Assert.False(contests.AddOrUpdateContest(info(3, 3)).needFullContestRefresh);
    }

    [Fact]
    public void Countdowns_shift_server_times_by_the_clock_sync_and_ask_for_a_refresh_just_after_the_start()
    {
        // SignUp logs in, which measures the clock sync against a server on the same machine, so
        // it starts near zero.
        SignUp("alice");
        DataRepositoryManager repo = DataRepositoryManager.instance;
        Assert.InRange(repo.ServerClockSync.TotalSeconds, -3, 3);
        // With a sync of -1 h, server times are shifted back an hour to local time. Each contest
        // below is therefore placed 60 minutes later to cancel that shift.
        repo.ServerClockSync = TimeSpan.FromHours(-1);
        DateTime now = DateTime.Now;
        Func<double, double, IContest> contest = (startMinutes, endMinutes) => new Contest(new ScheduledContestBase
        {
            ContestStateID = 1, PortfolioTypeID = 1, StartTime = now.AddMinutes(60 + startMinutes), EndTime = now.AddMinutes(60 + endMinutes)
        });
        // The start is now + 90.01 minutes of server time, which is now + 30.01 locally. The spare
        // 0.6 s covers the time the call takes, so the countdown prints 0:00:30:00.
        IContest c = contest(30.01, 40.01);
        Assert.Equal("0:00:30:00", c.GetTimeTillStart());
        Assert.False(c.NeedRefresh);
        Assert.Equal("0:00:40:00", c.GetTimeTillEnd());
        // Thirty seconds after the start the contest is In Progress and asks for a refresh.
        c = contest(-0.5, 5);
        Assert.Equal("In Progress", c.GetTimeTillStart());
        Assert.True(c.NeedRefresh);
        // Two minutes after the start it no longer asks, so the refresh window closes somewhere
        // between 30 s and 2 min after the start.
        c = contest(-2, 5);
        Assert.Equal("In Progress", c.GetTimeTillStart());
        Assert.False(c.NeedRefresh);
        // Once the end has passed, both countdowns read Complete.
        c = contest(-10, -5);
        Assert.Equal("Complete", c.GetTimeTillStart());
        Assert.Equal("Complete", c.GetTimeTillEnd());
    }

    [Fact]
    public void My_contests_filter_by_state_contest_type_and_trading_type()
    {
        SignUp("alice");
        DateTime start = DateTime.Now.AddMinutes(10);
        // Seeds three contests as (type, side): (1,1), (1,2) and (3,1). All start in ten minutes,
        // so none is live or in history.
        Joined(1, 1, start, TimeSpan.FromMinutes(5));
        Joined(1, 2, start, TimeSpan.FromMinutes(5));
        Joined(3, 1, start, TimeSpan.FromMinutes(5));
        Assert.Empty(Labels(Open("button_myContests"), "contestNameLabel"));
        // Under the default filters both classic contests show. They are sorted because their list
        // order isn't asserted.
        Assert.Equal(new[] { "Classic Long Special", "Classic Short Special" }, Labels(Toggle("upcoming"), "contestNameLabel").OrderBy(n => n));
        string mine = Play("set popup_contests tradingTypesPopup Short", "click popup_contests popup_TradingTypeChanged", "show");
        Assert.Equal(new[] { "Classic Short Special" }, Labels(mine, "contestNameLabel"));
        // The Mixed trading type lets both the long and the short classic contest through.
        mine = Play("set popup_contests tradingTypesPopup Mixed", "click popup_contests popup_TradingTypeChanged", "show");
        Assert.Equal(2, Labels(mine, "contestNameLabel").Length);
        mine = Play("set popup_contests contestTypePopup Team", "click popup_contests popup_ContestTypeChanged", "show");
        Assert.Equal(new[] { "Team Long Special" }, Labels(mine, "contestNameLabel"));
        // Nothing has ended, so history is empty.
        Assert.Empty(Labels(Toggle("history"), "contestNameLabel"));
    }

    [Fact]
    public void Team_PnL_sums_the_last_PnL_of_each_team()
    {
        StartGame();
        IContest team = new Contest(new ScheduledContestBase
        {
            ContestTypeID = (int)ContestType.Team, ContestStateID = 2, PortfolioTypeID = 3, NumberTeams = 2, StartTime = DateTime.Now, EndTime = DateTime.Now.AddMinutes(5)
        });
        // CalculateTeamPnL sums LastPNL over the players with that TeamID. Team 0 gives 120.50 −
        // 20.25 = 100.25, team 1 gives −20 + 5 = −15, and team 2, with no players, gives 0.
        List<OpponentContestant> players = new List<OpponentContestant>
        {
            new OpponentContestant { TeamID = 0, LastPNL = 120.50m }, new OpponentContestant { TeamID = 1, LastPNL = -20m },
            new OpponentContestant { TeamID = 0, LastPNL = -20.25m }, new OpponentContestant { TeamID = 1, LastPNL = 5m },
        };
        Assert.Equal(100.25m, team.CalculateTeamPnL(0, players));
        Assert.Equal(-15m, team.CalculateTeamPnL(1, players));
        Assert.Equal(0m, team.CalculateTeamPnL(2, players));
    }
}
