/*
 * Drives the game's social screens through the command host while the other players are Peer
 * objects that post JSON requests straight to the in-process server; Me gives a Peer for the
 * game's own signed-in account. Peers join contests, chat, befriend and send invitation texts made
 * with the game's own message builders. The game's screens, notification count and persisted state
 * are then checked. Several tests instead call the notifications processor directly to check
 * parsing, the general-message cursor and the contest-notice time windows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using TelleDex.ApiModels;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.UserData;
using Xunit;

// Chat, friends, invitations and notifications. The game plays alice; the other players are
// played through the server stand-in's own requests (Peer).
public class SocialTests : ServerTest
{
    // A player that talks to the server directly, as a second game would.
    class Peer
    {
        /// <summary>
        /// One client is shared by every peer, and Call blocks on its results.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        readonly string _api;
        readonly long _token;
        public readonly int Id;

        public Peer(string api, int id, long token)
        {
            (_api, Id, _token) = (api, id, token);
        }

        public static Peer Register(string api, string name)
        {
            // A throwaway peer with id 0 and token 0 makes the register call; the returned user id
            // and session token build the real peer.
            resp_Login r = new Peer(api, 0, 0).Call<resp_Login>("/Account/Register", new req_Register { Username = name, Email = name + "@example.com", Password = "secret1" });
            return new Peer(api, r.user.UserID, r.session_token);
        }

        public T Call<T>(string path, object request) where T : TelleDexResponseBase
        {
            // Only requests of the base request type carry the caller's id and token; other
            // request objects are sent as given.
            if (request is TelleDexRequestBase b)
            {
                b._UserID = Id;
                b._Token = _token;
            }
            // Posts synchronously and reads the body as text. A reply that isn't isSuccess fails
            // the test, with the path and errors in the message.
            string json = Http.PostAsync(_api + path, new StringContent(JsonConvert.SerializeObject(request))).Result.Content.ReadAsStringAsync().Result;
            T r = JsonConvert.DeserializeObject<T>(json);
            Assert.True(r.isSuccess, path + ": " + r.errors);
            return r;
        }

        public void Join(int contestId)
        {
            // A single entry with a portfolio holding one AAPL instrument at 10 percent; the
            // assert in Call shows that the server accepts it.
            Call<JoinContestResponse>("/Contests/JoinContest", new JoinContestRequest
            {
                ContestID = contestId, NumberOfEntries = 1, portfolio = new FullPortfolio
                {
                    PortfolioTypeID = 1, PortfolioInstruments = new List<PortfolioInstrumentBase> { new PortfolioInstrumentBase { Symbol = "AAPL", PortfolioTypeID = 1, SharesPercent = 10 } }
                }
            });
        }

        /// <summary>
        /// The chat id is narrowed to int for the request.
        /// </summary>
        public void Say(long chatId, string text) => Call<TelleDexResponseBase>("/Chat/SendMessage", new SendChatMessageRequest { ChatID = (int)chatId, Message = text });
        public void Tell(int userId, string text) => Call<TelleDexResponseBase>("/Chat/SendDirectMessage", new SendDirectChatMessageRequest { ToUserID = userId, Message = text });
        public void Befriend(int userId) => Call<TelleDexResponseBase>("/Account/AddFriend", new FriendRequest { FriendID = userId });

        public List<int> Friends() => Call<FriendsResponse>("/Account/Friends", new TelleDexRequestBase()).UserIDs;

        /// <summary>
        /// Returns the message texts only, in the order the reply lists them.
        /// </summary>
        public List<string> Inbox() =>
            Call<resp_MessagesAndEvents>("/Chat/LatestMessages", new req_LatestChatMessages()).MessageList.Select(m => m.Message).ToList();
    }

    Peer Me()
    {
        // Built from the game's stored id and session token, so server calls made through it act
        // as the signed-in player.
        return new Peer(Api, GameDataSource._repository.UserId, GameDataSource._repository.SessionToken);
    }

    PersistedStateData State
    {
        get { return GameDataSource._repository.CurrentUser.PersistedState; }
    }

    // Plays the lines, then closes any first-visit tips.
    string Tap(params string[] lines)
    {
        Play(lines);
        // Closes at most five tips, and only while a tips dialog is on top.
        for (int i = 0; i < 5 && Headings().FirstOrDefault() == "popup_Tips"; i++)
            Play("click popup_Tips button_ok");
        return Host.Show();
    }

    bool Shows(string text)
    {
        // Polls until the game is idle and the printed screen contains the text; returns false if
        // RunUntil gives up.
        return RunUntil(() => GameHost.IsIdle() && Host.Show().Contains(text));
    }

    // The tap on the notification row whose print contains text.
    string Open(string text)
    {
        string[] lines = Host.Show().Split('\n');
        // Finds the first line holding the text and the nearest NotificationsListEntry header
        // above it, then drops the leading dash and space. For example, - NotificationsListEntry#2
        // above a line containing fay has invited gives click NotificationsListEntry#2
        // button_viewEntry.
        return "click " + lines.Take(Array.FindIndex(lines, l => l.Contains(text))).Last(l => l.Contains("- NotificationsListEntry#")).Trim().Substring(2) + " button_viewEntry";
    }

    static string InviteTo(int contestId, DateTime start, string from)
    {
        // Builds the same text the game sends for a contest invitation, from a five-minute contest
        // named Cup with type 1 and portfolio type 1.
        return ContestInviteNotification.GenerateTransferMessage(new Contest(new ScheduledContestBase
        {
            ScheduledContestID = contestId, ContestTypeID = 1, PortfolioTypeID = 1, Name = "Cup", StartTime = start, EndTime = start.AddMinutes(5)
        }), from);
    }

    void OpenUpcomingRoom()
    {
        // Enters the first row of the upcoming list and requires the room to be the top dialog.
        Tap("click popup_mapHud button_myContests", "set popup_contests upcomingToggle true", "click popup_contests checkbox_toggleUpcoming",
            "click ContestListEntry#1 button_enterContest");
        Assert.Equal("popup_contestChat", Headings().First());
    }

    public override void Dispose()
    {
        // The Facebook ids are static, so they are cleared before the base teardown to keep them
        // from reaching the next test.
        SocialFacebookManager.FacebookId = SocialFacebookManager.FriendIds = null;
        base.Dispose();
    }

    [Fact]
    public void Chat_in_a_contest_room_shows_both_players_lines_in_order()
    {
        SignUp("alice");
        // It starts in eight minutes, so it is listed as upcoming and its room can be opened.
        int contest = Server.State.AddContest(1, 1, DateTime.Now.AddMinutes(8), TimeSpan.FromMinutes(5));
        Peer me = Me(), bob = Peer.Register(Api, "bob");
        me.Join(contest);
        bob.Join(contest);
        OpenUpcomingRoom();
        Play("click popup_contestChat button_Chat");
        // The chat id of the room's contest, which bob posts to.
        long chat = popup_contestChat.singleton.currentContest.ChatID.Value;
        bob.Say(chat, "hi alice");
        Play("type popup_contestChat chatInput hello bob", "click popup_contestChat button_submitNewChatLine");
        Assert.True(Shows("chatBodyLabel: hello bob"));

        // A plain direct message never moves the general cursor, so every general poll brings it
        // back with an id above the contest line; both polls then run at once.
        bob.Say(chat, "how are you");
        bob.Tell(me.Id, "psst");
        GameDataSource._chatDataManager.GetLatestGeneralMessages();
        popup_contestChat.singleton.messageFetcher.nextFetchTime = 0f;
        Assert.True(Shows("chatBodyLabel: how are you"));
        string[] lines = Host.Show().Split('\n').Where(l => l.Contains("chatBodyLabel")).Select(l => l.Trim()).ToArray();
        // Only room lines appear, in the order they were sent; the direct message psst does not
        // show as a chat line.
        Assert.Equal(new[] { "chatBodyLabel: hi alice", "chatBodyLabel: hello bob", "chatBodyLabel: how are you" }, lines);

        // The server refuses an empty line; polling goes on.
        Play("click popup_contestChat button_submitNewChatLine");
        bob.Say(chat, "bye");
        Assert.True(Shows("chatBodyLabel: bye"));

        // A fetch that fails while the server is out of reach; polling goes on once it is back.
        string api = TelleDex.Server.ServerProxy.API_BASE;
        TelleDex.Server.ServerProxy.API_BASE = "http://127.0.0.1:9";
        popup_contestChat.singleton.messageFetcher.nextFetchTime = 0f;
        // Waiting for the flag proves that a fetch went to the unreachable address. RunUntilIdle
        // lets it end before the working address is restored.
        Assert.True(RunUntil(() => popup_contestChat.singleton.messageFetcher.isWaitingForResponse));
        Host.RunUntilIdle();
        TelleDex.Server.ServerProxy.API_BASE = api;
        bob.Say(chat, "back again");
        Assert.True(Shows("chatBodyLabel: back again"));
    }

    [Fact]
    public void Invite_a_friend_to_an_upcoming_contest_and_open_invitations()
    {
        SignUp("alice");
        DateTime start = DateTime.Now.AddMinutes(8);
        int mine = Server.State.AddContest(1, 1, start, TimeSpan.FromMinutes(5));
        // A second contest that alice does not join; an invitation to it opens its preview.
        int other = Server.State.AddContest(1, 1, start, TimeSpan.FromMinutes(5));
        Peer me = Me(), pal = Peer.Register(Api, "pal");
        me.Join(mine);
        // Pal befriends alice, which puts pal in her invite list as the row selected below.
        pal.Befriend(me.Id);
        OpenUpcomingRoom();
        // A row selected before a Cancel comes back unselected from the pool, which hands out its five
        // rows in turn; a tap then selects it again.
        Play("click popup_contestChat button_InviteFriends", "click InviteFriendToContestEntry#1 button_selectFriend", "click popup_contestChat button_InviteFriends_Cancel");
        for (int i = 0; i < 4; i++)
            Play("click popup_contestChat button_InviteFriends", "click popup_contestChat button_InviteFriends_Cancel");
        Play("click popup_contestChat button_InviteFriends", "click InviteFriendToContestEntry#1 button_selectFriend", "click popup_contestChat button_InviteFriends_Invite");
        Assert.Contains("okTitleLabel: Friends Invited!", Host.Show());
        // The server hands the invitation to pal as a direct message whose text starts with the
        // contest id field.
        Assert.StartsWith("@@ContestInviteFriend:|contestId=" + mine + "|", pal.Inbox().Single());

        pal.Tell(me.Id, InviteTo(other, start, "pal"));
        // Two invitations from pal: one to the contest alice hasn't joined and one naming contest
        // 9999.
        pal.Tell(me.Id, InviteTo(9999, start, "pal"));
        Tap("click popup_okDialog button_ok", "click popup_contestChat button_Back", "click popup_contests button_Back");
        Assert.True(Shows("notificationsCountLabel: 2"));
        Tap("click popup_mapHud button_Notifications");
        // Row 2 is the 9999 invitation; viewing it reports the contest as gone and drops it from
        // the stored notifications.
        Play("click NotificationsListEntry#2 button_viewEntry");
        Assert.Contains("okBodyLabel: The original contest is no longer available", Host.Show());
        Assert.Single(State.Notifications);

        Play("click popup_okDialog button_ok", "click NotificationsListEntry#1 button_viewEntry");
        // Row 1, the invitation to the other contest, opens its preview, since alice hasn't
        // entered that contest.
        Assert.Equal("popup_contestPreview", Headings().First());
        Assert.Contains("contestNameLabel: Classic Long Special", Host.Show());

        // An invitation to a contest already entered opens its room with alice's entry.
        pal.Tell(me.Id, InviteTo(mine, start, "pam"));
        Tap("click popup_contestPreview button_Back", "click popup_contests button_Back");
        // The count is 2 again: one earlier invitation was removed, one remains, and pam's is new.
        Assert.True(Shows("notificationsCountLabel: 2"));
        Tap("click popup_mapHud button_Notifications");
        // Open finds the row by its sender text, so the test does not depend on the row order.
        Play(Open("pam says"), "click popup_contestChat button_Portfolio");
        Assert.Equal("popup_draftPortfolio", Headings().First());
    }

    [Fact]
    public void Friends_lists_names_links_Facebook_and_invites_Facebook_friends()
    {
        // Set before sign-up: the game's Facebook id is 100 and its friend list holds 200, which
        // fay takes as her Facebook id below.
        SocialFacebookManager.FacebookId = "100";
        SocialFacebookManager.FriendIds = "200";
        SignUp("alice");
        Peer fay = Peer.Register(Api, "fay");
        fay.Call<UserResponse>("/Account/UpdateUser", new UserRequest { user = new TelleDex.DataModel.UserInfo { FacebookID = 200 } });
        fay.Befriend(GameDataSource._repository.UserId);

        // The friends list shows fay and, with no Facebook account linked, asks to link one.
        string shown = Tap("click popup_mapHud button_Friends");
        Assert.Contains("friendNameLabel: fay", shown);
        Assert.Contains("yesNoTitleLabel: Facebook Needed", shown);
        Play("click popup_yesNoDialog button_yes");
        // The yes links the account, and the local user's Facebook id becomes 100.
        Assert.True(RunUntil(() => GameHost.IsIdle() && GameDataSource._userDataManager.LocalUser.FacebookID == 100));

        Play("click popup_Friends button_addFacebookFriends");
        // Fay, as Facebook friend 200, receives a friend invitation built the same way the game
        // builds one for alice.
        Assert.True(RunUntil(() => GameHost.IsIdle() && fay.Inbox().Count == 1));
        Assert.Equal(UserNotification.GenerateTransferMessage(GameDataSource._repository.UserId, "alice"), fay.Inbox()[0]);

        // The Facebook session outlives the game: after a restart the invite goes out again.
        UnityEngine.PlayerPrefs.Save();
        // With the prefs saved, ResetEngine and StartGame reach the hub without signing up again.
        ResetEngine();
        StartGame();
        Assert.True(RunUntil(() => UI.isDialogOpen(BFWUIManager.uiDialogs.HUDMapHUD) && GameHost.IsIdle()));
        Play("click popup_mapHud button_Friends", "click popup_Friends button_addFacebookFriends");
        Assert.True(RunUntil(() => GameHost.IsIdle() && fay.Inbox().Count == 2));
    }

    [Fact]
    public void Notifications_count_on_the_hub_and_open_invites_and_contest_notices()
    {
        SignUp("alice");
        Peer me = Me(), fay = Peer.Register(Api, "fay"), gus = Peer.Register(Api, "gus");
        DateTime endSoon = DateTime.Now.AddSeconds(4);
        me.Join(Server.State.AddContest(1, 1, DateTime.Now.AddMinutes(3), TimeSpan.FromMinutes(5)));
        // The second contest starts two seconds before endSoon and lasts two, so it ends at
        // endSoon. The first starts in three minutes, inside the about-to-start window.
        me.Join(Server.State.AddContest(1, 1, endSoon.AddSeconds(-2), TimeSpan.FromSeconds(2)));
        fay.Tell(me.Id, UserNotification.GenerateTransferMessage(fay.Id, "fay"));
        gus.Tell(me.Id, UserNotification.GenerateTransferMessage(gus.Id, "gus"));
        // Waiting one second past the end puts the second contest in its just-ended window.
        Assert.True(RunUntil(() => DateTime.Now > endSoon.AddSeconds(1)));
        // My Contests reloads the contests, so the cache knows the second one has ended.
        Tap("click popup_mapHud button_myContests", "click popup_contests button_Back");
        // 4 is the two friend invitations plus the about-to-start and just-ended notices.
        Assert.True(Shows("notificationsCountLabel: 4"));

        Tap("click popup_mapHud button_Notifications");
        Play(Open("fay has invited"), "click popup_yesNoDialog button_yes");
        // After accepting, only gus's invitation stays stored, since contest notices are not kept
        // in the stored notifications. The server now lists alice among fay's friends.
        Assert.True(RunUntil(() => GameHost.IsIdle() && State.Notifications.Count == 1));
        Assert.Contains(me.Id, fay.Friends());
        Tap("click popup_mapHud button_Notifications");
        // Declining removes the invitation without creating a friendship; the count falls to the
        // two contest notices.
        Play(Open("gus has invited"), "click popup_yesNoDialog button_no");
        Assert.Empty(State.Notifications);
        Assert.Empty(gus.Friends());
        Assert.True(Shows("notificationsCountLabel: 2"));

        Tap("click popup_mapHud button_Notifications");
        Play(Open("about to start"));
        // The about-to-start notice opens the contest's room.
        Assert.Equal("popup_contestChat", Headings().First());
        // Reused rows show only their own style's label.
        Assert.DoesNotContain("user_label_info", Tap("click popup_contestChat button_Back", "click popup_contests button_Back", "click popup_mapHud button_Notifications"));
        Tap(Open("just ended"));
        // The just-ended notice opens the results.
        Assert.Equal("popup_Results", Headings().First());
    }

    [Fact]
    public void Invitations_of_both_kinds_parse_back_and_malformed_ones_fail()
    {
        // Parsing needs only a started game, with no account signed in.
        StartGame();
        NotificationsProcessor p = GameDataSource._notificationsProcessor;
        INotification n;
        // A contest invitation for id 7 and a friend invitation from user 5, both sent by bob.
        string error, contest = InviteTo(7, new DateTime(2030, 1, 2, 3, 4, 5), "bob"), friend = UserNotification.GenerateTransferMessage(5, "bob");
        Assert.True(p.TryCreateNotification(1, contest, out n, out error), error);
        Assert.Equal(NotificationStyle.Contest, n.GetNotificationStyle());
        // The properties come back as strings keyed by name.
        Assert.Equal(new[] { "7", "1", "1" }, new[] { "contestId", "contestTypeId", "contestPortfolioTypeId" }.Select(k => n.NotificationProperties[k]));
        Assert.Equal("bob says: Join me in the contest 'Cup'", n.GetDisplayMessage());
        Assert.True(p.TryCreateNotification(2, friend, out n, out error), error);
        Assert.Equal(NotificationStyle.User, n.GetNotificationStyle());
        Assert.Equal("5", n.NotificationProperties["fromUserId"]);

        // A sender with day-first dates and a receiver with month-first ones.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            // 13 January has no month-first reading, since there is no month 13. The parse under
            // en-US is still required to succeed.
            string british = InviteTo(7, new DateTime(2030, 1, 13, 3, 4, 5), "bob");
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.True(p.TryCreateNotification(6, british, out n, out error), error);
        }
        finally
        {
            // Restored in finally, so a failing assert does not leave the changed culture to later
            // tests.
            CultureInfo.CurrentCulture = culture;
        }

        // In order: a key with no equals sign, a non-numeric contest id, an unreadable end time, a
        // friend invitation cut off before its message field, a non-numeric user id, and an
        // unknown kind.
        string[] bad =
        {
            contest.Replace("|contestTypeId=", "|contestTypeId"), contest.Replace("contestId=7", "contestId=seven"), contest.Replace("contestEnd=", "contestEnd=soon "),
            friend.Substring(0, friend.IndexOf("|message")), friend.Replace("=5", "=five"), "@@Other:|a=b"
        };
        foreach (string text in bad)
            Assert.False(p.TryCreateNotification(3, text, out n, out error), text);
    }

    [Fact]
    public void The_general_cursor_moves_past_handled_invitations_only()
    {
        SignUp("alice");
        Peer bob = Peer.Register(Api, "bob");
        string invite = UserNotification.GenerateTransferMessage(bob.Id, "bob");
        bob.Tell(GameDataSource._repository.UserId, "hello");
        bob.Tell(GameDataSource._repository.UserId, invite);
        // Waits until the invitation is stored; the plain hello is not stored.
        Assert.True(RunUntil(() => State.Notifications.Count == 1));
        // The cursor stops at the id of the handled invitation.
        Assert.Equal(State.Notifications[0].ID, State.LastGeneralMessageIdReceived);

        ChatMessageBase M(long id, long? chat, string text) => new ChatMessageBase { ID = id, ChatID = chat, Message = text };
        // Fed straight to the processor: a message with a chat id, a general invitation delivered
        // twice, a malformed FBFriendInvite text, a plain line, and an invitation with an id below
        // the cursor.
        GameDataSource._notificationsProcessor.InterceptNotificationsReceivedFromServer(new List<ChatMessageBase>
        {
            M(1001, 7, invite), M(1002, null, invite), M(1002, null, invite), M(1003, null, "@@FBFriendInvite:|broken"), M(1004, null, "plain"), M(5, null, invite)
        });
        // 1003 is the last id the cursor moves past: the malformed invitation text still counts,
        // while the plain 1004 does not.
        Assert.Equal(1003, State.LastGeneralMessageIdReceived);
        // 1002 is stored once despite arriving twice; 1001 and the late id 5 are not stored.
        Assert.Equal(new long[] { State.Notifications[0].ID, 1002 }, State.Notifications.Select(m => m.ID));
    }

    [Fact]
    public void Contest_notices_show_only_inside_their_five_minute_windows()
    {
        StartGame();
        DateTime now = DateTime.Now;
        // Builds a contest in the given state whose start and end lie that many minutes from now,
        // and returns its notice text, or null when no notice applies.
        string Notice(ContestState state, double start, double end)
        {
            INotification n;
            Contest c = new Contest(new MyContestInfo
            {
                ScheduledContestID = 1, ContestTypeID = 1, PortfolioTypeID = 1, ContestStateID = (int)state, Name = "Cup", StartTime = now.AddMinutes(start), EndTime = now.AddMinutes(end)
            });
            return GameDataSource._notificationsProcessor.TryGetContestEventNotification(-1, c, out n) ? n.GetDisplayMessage() : null;
        }
        // The windows are five minutes wide. A start 4 minutes ahead gives about-to-start and 6
        // gives nothing; the same holds after the start and after the end. With a start at -2 and
        // an end at 3, both just-started and about-to-end fit, and about-to-end is returned.
        Assert.Equal("Contest 'Cup' is about to start.", Notice(ContestState.NotStarted, 4, 10));
        Assert.Null(Notice(ContestState.NotStarted, 6, 10));
        Assert.Equal("Contest 'Cup' just started.", Notice(ContestState.InProgress, -4, 60));
        Assert.Null(Notice(ContestState.InProgress, -6, 60));
        Assert.Equal("Contest 'Cup' is about to end.", Notice(ContestState.InProgress, -2, 3));
        Assert.Equal("Contest 'Cup' just ended.", Notice(ContestState.Complete, -10, -4));
        Assert.Null(Notice(ContestState.Complete, -10, -6));
        // Server times are moved by the clock sync: a start 6 minutes off on a clock 2 minutes ahead.
        GameDataSource._repository.ServerClockSync = TimeSpan.FromMinutes(-2);
        Assert.NotNull(Notice(ContestState.NotStarted, 6, 10));
    }

    [Fact]
    public void Obsolete_invitations_are_deleted()
    {
        SignUp("alice");
        int contest = Server.State.AddContest(1, 1, DateTime.Now.AddMinutes(8), TimeSpan.FromMinutes(5));
        Me().Join(contest);
        // Invited users are recorded for the joined contest and for contest 9999, and the stored
        // invitation names contest 1.
        State.UsersInvitedToContest[contest] = new List<int> { 2 };
        State.UsersInvitedToContest[9999] = new List<int> { 3 };
        State.Notifications.Add(new ChatMessageBase { ID = 77, Message = "@@ContestInviteFriend:|contestId=1" });
        string shown = Tap("click popup_mapHud button_myContests", "click popup_contests button_Back", "click popup_mapHud button_Notifications");
        // After My Contests reloads, only the joined contest's key remains. The invitation to
        // contest 1 is also dropped, leaving the notifications table empty.
        Assert.Equal(new[] { contest }, State.UsersInvitedToContest.Keys);
        Assert.Empty(State.Notifications);
        Assert.Contains("table [0 rows]", shown);
    }
}
