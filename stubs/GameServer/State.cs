// Stand-in for the game's HTTP server: the in-memory state (users, sessions, balances, friends,
// payments) and the plumbing every API path shares (JSON in and out, envelope, session check).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelleDex.ApiModels;
using TelleDex.DataModel;

namespace GameServer
{
    public class ServerOptions
    {
        // Contests are listed LeadTime before they start; each series starts one every Interval.
        public TimeSpan LeadTime { get; set; } = TimeSpan.FromMinutes(10);
        public TimeSpan Interval { get; set; } = TimeSpan.FromMinutes(4);
        public TimeSpan Duration { get; set; } = TimeSpan.FromMinutes(5);
        // Finished contests without human players are dropped after this long.
        public TimeSpan KeepFinished { get; set; } = TimeSpan.FromMinutes(20);
        public TimeSpan PriceTick { get; set; } = TimeSpan.FromSeconds(5);
        public int Seed { get; set; } = 1;
    }

    class ApiError : Exception
    {
        public ApiError(string message) : base(message) { }
    }

    class ServerUser
    {
        public int Id;
        public string Name, Email, Password, Country, State, Avatar, PersistedState;
        public long? FacebookID;
        public bool IsBot;
        public decimal Balance, Winnings, Deposits, Withdrawals;
        public HashSet<int> Friends = new HashSet<int>();
        public List<FullPortfolio> Drafts = new List<FullPortfolio>();
    }

    public partial class ServerState
    {
        const decimal NewUserBalance = 100m;
        readonly object _lock = new object();
        readonly ServerOptions _options;
        readonly Random _rnd;
        readonly DateTime _started;
        readonly Dictionary<string, Func<string, string>> _api = new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<int, ServerUser> _users = new Dictionary<int, ServerUser>();
        readonly Dictionary<long, int> _sessions = new Dictionary<long, int>();
        readonly HashSet<string> _receipts = new HashSet<string>();
        readonly List<(string Username, DateTime Time)> _forgot = new List<(string, DateTime)>();
        int _nextUserId = 1, _nextRowId = 1, _nextPortfolioId = 1;

        public ServerState(ServerOptions options = null)
        {
            _options = options ?? new ServerOptions();
            if (_options.Interval <= TimeSpan.Zero || _options.PriceTick <= TimeSpan.Zero) throw new ArgumentException("Interval and PriceTick must be positive.");
            _rnd = new Random(_options.Seed);
            var now = Now;
            _started = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            InitMarket();
            InitContests();
            RegisterAccount();
            RegisterMarket();
            RegisterContests();
            RegisterChat();
            Tick();
        }

        static DateTime Now => DateTime.Now;

        public IReadOnlyList<(string Username, DateTime Time)> ForgotPasswordRequests
        {
            get { lock (_lock) return _forgot.ToList(); }
        }

        // Moves prices and runs the contest schedule up to now; also called before every request.
        public void Tick()
        {
            lock (_lock)
            {
                MovePrices(Now);
                RunSchedule(Now);
            }
        }

        internal bool TryApi(string path, string body, out string json)
        {
            json = null;
            if (!_api.TryGetValue(path, out var handler)) return false;
            json = handler(body);
            return true;
        }

        void On<TReq, TResp>(string path, Action<TReq, ServerUser, TResp> handler, bool needsUser = true)
            where TReq : class, new() where TResp : TelleDexResponseBase, new()
        {
            _api[path] = body =>
            {
                lock (_lock)
                {
                    var resp = Fresh<TResp>();
                    try
                    {
                        var req = JsonConvert.DeserializeObject<TReq>(string.IsNullOrWhiteSpace(body) ? "{}" : body) ?? new TReq();
                        Tick();
                        handler(req, needsUser ? SessionUser(req as TelleDexRequestBase) : null, resp);
                        resp.status = TelleDexResponseBase.STATUS_SUCCESS;
                        resp.errors = string.Empty;
                    }
                    catch (Exception e)
                    {
                        if (!(e is ApiError || e is JsonException)) Console.Error.WriteLine(path + ": " + e);
                        resp = Fresh<TResp>();
                        resp.status = TelleDexResponseBase.STATUS_FAILED;
                        resp.errors = e is ApiError ? e.Message : (e is JsonException ? "Invalid request: " : "Server error: ") + e.Message;
                    }
                    return JsonConvert.SerializeObject(resp);
                }
            };
        }

        // A new response with every list property set to an empty list, so no list goes out null.
        static T Fresh<T>() where T : new()
        {
            var r = new T();
            foreach (var p in typeof(T).GetProperties())
                if (p.CanWrite && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    p.SetValue(r, Activator.CreateInstance(p.PropertyType));
            return r;
        }

        static T Copy<T>(object source) where T : new()
        {
            var r = new T();
            foreach (var p in typeof(T).GetProperties())
            {
                var s = source.GetType().GetProperty(p.Name);
                if (s != null && p.CanWrite && p.PropertyType.IsAssignableFrom(s.PropertyType)) p.SetValue(r, s.GetValue(source));
            }
            return r;
        }

        static T Clone<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));

        ServerUser SessionUser(TelleDexRequestBase req)
        {
            if (req == null || !_sessions.TryGetValue(req._Token, out var id) || id != req._UserID)
                throw new ApiError("You are not logged in (unknown user or session).");
            return _users[id];
        }

        ServerUser FindUser(string name)
        {
            name = (name ?? string.Empty).Trim();
            return _users.Values.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        ServerUser UserById(int id) => _users.TryGetValue(id, out var u) ? u : throw new ApiError("There is no user " + id + ".");

        ServerUser AddUser(string name, bool isBot)
        {
            var u = new ServerUser { Id = _nextUserId++, Name = name, IsBot = isBot, Balance = isBot ? 1000000m : NewUserBalance, Country = "USA" };
            _users[u.Id] = u;
            return u;
        }

        static UserInfo Info(ServerUser u) => new UserInfo
        {
            UserID = u.Id, Username = u.Name, Email = u.Email, Country = u.Country, State_Province = u.State,
            FacebookID = u.FacebookID, AvatarBase64 = u.Avatar, PersistedState = u.PersistedState
        };

        void FillLogin(ServerUser u, resp_Login r)
        {
            long token;
            do token = Random.Shared.NextInt64(1, long.MaxValue); while (_sessions.ContainsKey(token));
            _sessions[token] = u.Id;
            r.session_token = token;
            r.user = Info(u);
            r.TimeZone = (int)TimeZoneInfo.Local.GetUtcOffset(Now).TotalHours;
            r.ServerTime = Now;
            r.KVPortfolioStamp = r.InstrumentsStamp = r.ContestTypesStamp = _started;
        }

        static void Require(bool ok, string error)
        {
            if (!ok) throw new ApiError(error);
        }

        void RegisterAccount()
        {
            On<req_Register, resp_Login>("/Account/Register", (q, _, r) =>
            {
                var name = (q.Username ?? string.Empty).Trim();
                Require(name.Length > 0, "A user name is required.");
                Require(!string.IsNullOrWhiteSpace(q.Email) && q.Email.Contains('@'), "A valid email address is required.");
                Require(q.Password != null && q.Password.Length >= 6, "The password must be at least 6 characters long.");
                Require(FindUser(name) == null, "The user name " + name + " is already taken.");
                var u = AddUser(name, false);
                u.Email = q.Email.Trim();
                u.Password = q.Password;
                u.Country = q.Country ?? u.Country;
                u.State = q.State_Province;
                FillLogin(u, r);
            }, false);
            On<req_Login, resp_Login>("/Account/Login", (q, _, r) =>
            {
                var u = FindUser(q.Username);
                Require(u != null && !u.IsBot && u.Password == q.Password, "Wrong user name or password.");
                FillLogin(u, r);
            }, false);
            // The reply is the same whether or not the user exists.
            On<req_Login, TelleDexResponseBase>("/Account/ForgotPassword", (q, _, r) => _forgot.Add((q.Username ?? string.Empty, Now)), false);
            On<TelleDexRequestBase, UserResponse>("/Account/GetUser", (q, u, r) => r.user = Info(u));
            On<UserRequest, UserResponse>("/Account/UpdateUser", (q, u, r) =>
            {
                var i = q.user;
                Require(i != null, "No user data was sent.");
                var name = (i.Username ?? string.Empty).Trim();
                Require(name.Length == 0 || FindUser(name) == null || FindUser(name) == u, "The user name " + name + " is already taken.");
                Require(string.IsNullOrEmpty(i.Email) || i.Email.Contains('@'), "A valid email address is required.");
                Require(string.IsNullOrEmpty(q.newPassword) || q.newPassword.Length >= 6, "The password must be at least 6 characters long.");
                Require(i.FacebookID == null || !_users.Values.Any(o => o != u && o.FacebookID == i.FacebookID), "That Facebook account belongs to another player.");
                if (name.Length > 0) u.Name = name;
                if (!string.IsNullOrEmpty(i.Email)) u.Email = i.Email.Trim();
                u.Country = i.Country ?? u.Country;
                u.State = i.State_Province ?? u.State;
                u.FacebookID = i.FacebookID;
                u.Avatar = i.AvatarBase64 ?? u.Avatar; // null means "unchanged"
                u.PersistedState = i.PersistedState;
                if (!string.IsNullOrEmpty(q.newPassword)) u.Password = q.newPassword;
                r.user = Info(u);
            });
            On<PlayerProfilesRequest, PlayerProfilesResponse>("/Account/PlayerProfiles", (q, u, r) =>
                r.Profiles = (q.UserIDs ?? new List<int>()).Distinct().Where(_users.ContainsKey).Select(id => _users[id])
                    .Select(p => new PlayerProfileBase { UserID = p.Id, Username = p.Name, Country = p.Country, AvatarBase64 = p.Avatar }).ToList());
            On<TelleDexRequestBase, FriendsResponse>("/Account/Friends", (q, u, r) => r.UserIDs = u.Friends.OrderBy(x => x).ToList());
            On<FriendRequest, TelleDexResponseBase>("/Account/AddFriend", (q, u, r) =>
            {
                var f = UserById(q.FriendID);
                Require(f != u, "You cannot add yourself as a friend.");
                u.Friends.Add(f.Id);
                f.Friends.Add(u.Id);
            });
            On<FriendRequest, TelleDexResponseBase>("/Account/RemoveFriend", (q, u, r) =>
            {
                Require(u.Friends.Remove(q.FriendID), "That player is not your friend.");
                if (_users.TryGetValue(q.FriendID, out var f)) f.Friends.Remove(u.Id);
            });

            On<req_DepositCC, resp_DepositCC>("/Payments/DepositCC", (q, u, r) =>
            {
                Require(q.form != null && q.form.Amount > 0, "The amount must be more than zero.");
                Require(!string.IsNullOrWhiteSpace(q.form.ccNumber), "A card number is required.");
                Deposit(u, q.form.Amount);
            });
            // A receipt is credited once; sending it again fails.
            On<req_DepositInApp, resp_DepositInApp>("/Payments/DepositInApp", (q, u, r) =>
            {
                Require(q.Amount > 0, "The amount must be more than zero.");
                Require(!string.IsNullOrWhiteSpace(q.InAppConfirmation), "The purchase receipt is missing.");
                Require(_receipts.Add(q.InAppConfirmation), "This purchase receipt was already used.");
                Deposit(u, q.Amount);
            });
            On<req_WithdrawalPP, resp_WithdrawalPP>("/Payments/WithdrawPP", (q, u, r) =>
            {
                Require(q.Amount > 0, "The amount must be more than zero.");
                Require(!string.IsNullOrWhiteSpace(q.Email) && q.Email.Contains('@'), "A valid PayPal email address is required.");
                Require(q.Amount <= u.Balance, "Not enough funds: the balance is " + u.Balance + ".");
                u.Balance -= q.Amount;
                u.Withdrawals += q.Amount;
            });
            On<TelleDexRequestBase, BankingSummaryResponse>("/Accounting/MySummary", (q, u, r) => r.BankingSummary = new BankingSummaryBase
            {
                CurrentBalance = u.Balance, TotalWinnings = u.Winnings, TotalDeposits = u.Deposits, TotalWithdrawals = u.Withdrawals
            });
        }

        static void Deposit(ServerUser u, decimal amount)
        {
            u.Balance += amount;
            u.Deposits += amount;
        }
    }
}
