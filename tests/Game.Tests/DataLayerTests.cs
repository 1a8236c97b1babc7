/*
 * Exercises the client's data layer with no network. A DataRepositoryManager is built over a
 * FakeProxy, which records each operation requested and lets a test play back a JSON reply for any
 * operation. The DataReady events of all data managers feed one list, so a test sees which replies
 * reached a manager and how each became an OperationResponsePackage. Separate tests cover response
 * status parsing, clock sync under different device time zones, chat sessions, and instruments
 * with their sectors and prices. The last two tests start the game and watch the hub's price wait
 * through the printed screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel;
using TelleDex.DataModel.BankingData;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.InstrumentData;
using TelleDex.Server;
using Xunit;

// The rules the account and hub jobs rest on: reply routing, status and errors, clock sync, prices and sectors, chat sessions.
public class DataLayerTests : GameTest
{
    // Records what the repository sends and hands it the replies a test gives.
    class FakeProxy : IServerProxy
    {
        /// <summary>
        /// Operations in the order they were requested; replies are not added here.
        /// </summary>
        public readonly List<OperationName> Sent = new List<OperationName>();
        public event ServerDataReady ServerDataReceived;

        /// <summary>
        /// Only records the request. No reply comes until a test calls Reply.
        /// </summary>
        public void GetData(OperationName operationName, TelleDexRequestBase request)
        {
            Sent.Add(operationName);
        }

        public void Reply(OperationName operationName, string json)
        {
            // Raises the event directly, so the repository handles the reply before Reply returns.
            // The second ResponseData argument is null in every call here.
            ServerDataReceived(operationName, new ResponseData(json, null));
        }
    }

    readonly FakeProxy _proxy = new FakeProxy();
    readonly DataRepositoryManager _repository;
    /// <summary>
    /// Every package raised by any manager, in order.
    /// </summary>
    readonly List<OperationResponsePackage> _packages = new List<OperationResponsePackage>();

    public DataLayerTests()
    {
        _repository = new DataRepositoryManager(_proxy);
        // GetValues covers every DataManagerName, so a package from any manager lands in
        // _packages.
        foreach (DataManagerName name in Enum.GetValues(typeof(DataManagerName)))
            _repository.GetDataManager(name).DataReady += _packages.Add;
    }

    [Fact]
    public void Replies_go_to_the_manager_of_their_operation_and_one_without_a_route_is_ignored()
    {
        // ForgotPassword reaches no manager, so no DataReady is raised.
        _proxy.Reply(OperationName.ForgotPassword, "{\"status\":\"success\",\"errors\":\"\"}");
        Assert.Empty(_packages);

        BankingDataManager banking = (BankingDataManager)_repository.GetDataManager(DataManagerName.Banking);
        // The request goes out through the proxy, and the package appears only when the matching
        // reply is played back.
        banking.RequestOperationAction(OperationName.BankingSummary);
        Assert.Equal(new[] { OperationName.BankingSummary }, _proxy.Sent);
        _proxy.Reply(OperationName.BankingSummary, "{\"status\":\"success\",\"BankingSummary\":{\"CurrentBalance\":250.0}}");
        OperationResponsePackage package = Assert.Single(_packages);
        Assert.Equal(OperationName.BankingSummary, package.CurrentOperationName);
        // The response object is the parsed BankingSummary with its balance as a decimal. On
        // success, Errors stays null.
        Assert.Equal(250m, ((BankingSummaryBase)package.ResponseObject).CurrentBalance);
        Assert.True(package.ResponseStatus.IsSuccess);
        Assert.Null(package.Errors);
    }

    [Fact]
    public void Failed_empty_and_unreadable_bodies_give_a_failed_status_with_their_error()
    {
        // A failed status passes its errors text through as GeneralDetails. With no errors field,
        // a default message is used instead.
        Assert.Equal("Nope", new OperationResponseStatus(new ResponseData("{\"status\":\"fail\",\"errors\":\"Nope\"}", null).getResponse<resp_Login>()).GeneralDetails);
        Assert.Equal("The request failed.", new OperationResponseStatus(new ResponseData("{\"status\":\"fail\"}", null).getResponse<resp_Login>()).GeneralDetails);
        // An empty body or a non-JSON body gives a failed response carrying its reason, rather
        // than throwing.
        resp_Login empty = new ResponseData("", null).getResponse<resp_Login>();
        Assert.False(empty.isSuccess);
        Assert.Contains("empty", empty.errors);
        Assert.Contains("could not be read", new ResponseData("<html>", null).getResponse<resp_Login>().errors);

        // Routed through the repository, an unreadable reply still raises one package. That
        // package is marked failed and carries the same text in Errors and in GeneralDetails.
        _proxy.Reply(OperationName.BankingSummary, "not json");
        OperationResponsePackage package = Assert.Single(_packages);
        Assert.False(package.ResponseStatus.IsSuccess);
        Assert.Equal(package.ResponseStatus.GeneralDetails, package.Errors);
        Assert.Contains("could not be read", package.Errors);
    }

    // A login reply as a device in the given time zone takes it.
    void LoginReplyIn(string zone, string reply)
    {
        // TZ is swapped and TimeZoneInfo's cache is cleared, so the local zone is read again while
        // this reply is handled. Both are restored in finally, so later tests run in the machine's
        // own zone.
        string tz = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", zone);
        TimeZoneInfo.ClearCachedData();
        try
        {
            _proxy.Reply(OperationName.Login, reply);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void Login_reply_sets_the_session_and_the_clock_sync_and_loads_the_instruments()
    {
        // The reply's ServerTime is 90 seconds behind local time. %TZ% is replaced by the server's
        // TimeZone value in each case below.
        string reply = "{\"status\":\"success\",\"session_token\":42,\"user\":{\"UserID\":7,\"Username\":\"kim\"},\"TimeZone\":%TZ%,\"ServerTime\":\""
            + DateTime.Now.AddSeconds(-90).ToString("o") + "\"}";
        LoginReplyIn("Africa/Lagos", reply.Replace("%TZ%", "1"));
        // A successful login stores the session token and the user id from the reply.
        Assert.Equal(42, _repository.SessionToken);
        Assert.Equal(7, _repository.UserId);
        // The sync is what is added to a server time to reach local time: about +90 s here. The
        // range of 89 to 95 leaves room for the time the test takes.
        Assert.InRange(_repository.ServerClockSync.TotalSeconds, 89, 95);
        // A successful login also requests the instrument list.
        Assert.Contains(OperationName.GetInstruments, _proxy.Sent);

        // A server an hour east of the client: its time is taken back by that hour.
        LoginReplyIn("Africa/Lagos", reply.Replace("%TZ%", "2"));
        Assert.InRange(_repository.ServerClockSync.TotalSeconds, 89 - 3600, 95 - 3600);

        // A client five and a half hours east of a server on UTC: its time is moved on by all of that.
        LoginReplyIn("Asia/Kolkata", reply.Replace("%TZ%", "0"));
        // 19800 s is 5.5 h.
        Assert.InRange(_repository.ServerClockSync.TotalSeconds, 89 + 19800, 95 + 19800);
    }

    [Fact]
    public void Friend_chat_sessions_are_every_cached_group_session()
    {
        // Of the cached sessions, only those with ChatTypeID 1 are returned: ids 1 and 3. Id 2,
        // with type 2, is left out.
        _proxy.Reply(OperationName.srv_GetUserChatSessions, "{\"status\":\"success\",\"ChatList\":[{\"ChatID\":1,\"ChatTypeID\":1},{\"ChatID\":2,\"ChatTypeID\":2},{\"ChatID\":3,\"ChatTypeID\":1}]}");
        _repository.GetDataManager(DataManagerName.Chat).RequestOperationAction(OperationName.GetFriendChatSessions);
        List<IChatSession> sessions = Assert.IsType<List<IChatSession>>(Assert.Single(_packages).ResponseObject);
        Assert.Equal(new[] { 1, 3 }, sessions.Select(s => s.ChatSessionId));
    }

    [Fact]
    public void Instruments_bring_their_sectors_and_prices_and_each_price_update_raises_GetMarketData()
    {
        InstrumentsDataManager manager = (InstrumentsDataManager)_repository.GetDataManager(DataManagerName.Instrument);
        _proxy.Reply(OperationName.GetInstruments, "{\"status\":\"success\",\"instruments\":[{\"Symbol\":\"AAPL\",\"Type\":\"Equity\"},{\"Symbol\":\"SPY\",\"Type\":\"ETF\"}]}");
        // The instruments reply sets off two requests in this order: sector portfolios, then
        // market data.
        Assert.Equal(new[] { OperationName.GetKVPortfolios, OperationName.GetMarketData }, _proxy.Sent);

        // data is a JSON string holding an array, so it is parsed a second time. Technology lists
        // only AAPL, so SPY ends up with no sectors.
        _proxy.Reply(OperationName.GetKVPortfolios, "{\"status\":\"success\",\"data\":\"[{\\\"Name\\\":\\\"Technology\\\",\\\"Symbols\\\":[\\\"AAPL\\\"]}]\"}");
        IInstrument aapl = manager.Instruments.GetInstrument("AAPL");
        Assert.Equal(new[] { "Technology" }, aapl.SectorClassTypes);
        Assert.Empty(manager.Instruments.GetInstrument("SPY").SectorClassTypes);

        // Cleared so that only the two price updates below are counted.
        _packages.Clear();
        _proxy.Reply(OperationName.GetMarketData, "{\"status\":\"success\",\"data\":\"[{\\\"Symbol\\\":\\\"AAPL\\\",\\\"Price\\\":101.5,\\\"PreviousClose\\\":100}]\"}");
        Assert.Equal(101.5m, aapl.Price);
        // Prices can also be pushed straight into UpdateMarketData. The unknown symbol XYZ is
        // skipped rather than added, and each update raises one GetMarketData package without
        // errors.
        manager.UpdateMarketData("[{\"Symbol\":\"AAPL\",\"Price\":99,\"PreviousClose\":100},{\"Symbol\":\"XYZ\",\"Price\":5,\"PreviousClose\":5}]");
        Assert.Equal(99m, aapl.Price);
        Assert.False(manager.Instruments.ContainsInstrument("XYZ"));
        Assert.Equal(2, _packages.Count(p => p.CurrentOperationName == OperationName.GetMarketData && p.Errors == null));
    }

    [Fact]
    public void Hub_waits_for_prices_and_closes_the_wait_with_the_first_tip_once_they_arrive()
    {
        StartAtWelcome();
        UI.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.welcomeDialog, BFWUIManager.uiDialogs.HUDMapHUD);
        Host.RunUntilIdle();
        // Until prices arrive, the hub shows this wait message.
        Assert.Contains("waitLabel: Getting the latest instrument prices. One moment...", Host.Show());

        // An empty price list is enough to end the wait, and the first tip then opens over the
        // hub.
        GameDataSource._instrumentsDataManager.UpdateMarketData("[]");
        Host.RunUntilIdle();
        Assert.Equal(new[] { "popup_Tips", "popup_mapHud" }, Headings());
        Assert.Contains("tipsTitleLabel: Welcome!", Host.Show());
    }

    [Fact]
    public void Hub_closes_the_price_wait_and_shows_the_error_when_the_prices_fail()
    {
        StartAtWelcome();
        UI.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.welcomeDialog, BFWUIManager.uiDialogs.HUDMapHUD);
        Host.RunUntilIdle();
        // Asking again for prices from the unreachable API makes the request fail. The wait closes
        // and an ok dialog titled Prices Unavailable opens over the hub.
        GameDataSource._instrumentsDataManager.RequestOperationAction(OperationName.GetMarketData);
        Host.RunUntilIdle();
        Assert.Equal(new[] { "popup_okDialog", "popup_mapHud" }, Headings());
        Assert.Contains("okTitleLabel: Prices Unavailable", Host.Show());
    }
}
