// Stand-in for the game's HTTP server: draft portfolios, the rolling contest schedule, entries,
// trades booked by the same rules as the client's UserContestant, P&L, ranks, winnings, and the
// computer players who join and trade.
using System;
using System.Collections.Generic;
using System.Linq;
using TelleDex.ApiModels;

namespace GameServer
{
    class Position
    {
        public int Shares;
        public decimal Escrow, Traded;
    }

    class Entry
    {
        public ContestantBase C;
        public FullPortfolio Portfolio;
        public decimal Cash, Paid;
        public Dictionary<string, Position> Holdings = new Dictionary<string, Position>();
        public List<ContestTransactionBase> Trades = new List<ContestTransactionBase>();
    }

    class Contest
    {
        public ScheduledContestBase Info;
        public List<Entry> Entries = new List<Entry>();
    }

    class Series
    {
        public int Type, PortfolioType, Count;
        public DateTime Next;
    }

    // PortfolioResponse plus the new id on its own, for /Portfolios/New.
    class NewPortfolioResponse : PortfolioResponse
    {
        public int ID { get; set; }
    }

    public partial class ServerState
    {
        static readonly string[] BotNames = { "RoboRita", "BullishBen", "BearishBea", "IndexIvan" };
        static readonly string[] TypeNames = { "Classic", "Best", "Team" };
        static readonly string[] SideNames = { "Long", "Short", "Long/Short" };
        // Per contest type (Classic, Best, Team): max entries, teams, players per team, paid places, fees.
        static readonly int[] MaxEntries = { 3, 1, 1 }, Teams = { 1, 1, 2 }, PerTeam = { 20, 10, 5 }, Winners = { 3, 1, 2 };
        static readonly decimal[][] Fees = { new[] { 5m, 10m, 25m }, new[] { 10m, 25m, 50m }, new[] { 5m, 10m, 20m } };
        const decimal StartingCash = 100000m;
        const int NotStarted = 1, InProgress = 2, Complete = 3;

        readonly Dictionary<int, Contest> _contests = new Dictionary<int, Contest>();
        readonly List<Series> _series = new List<Series>();
        int _nextContestId = 1, _nextContestantId = 1;
        long _nextTradeId = 1;
        DateTime _lastRun;

        void InitContests()
        {
            _lastRun = _started;
            foreach (var name in BotNames) AddUser(name, true);
            // Nine series (contest type x portfolio type), staggered, starting in the past so that
            // the first tick already has finished, live and upcoming contests.
            for (int k = 0; k < 9; k++)
                _series.Add(new Series
                {
                    Type = k / 3 + 1, PortfolioType = k % 3 + 1,
                    Next = _started - _options.Duration - _options.Interval + TimeSpan.FromTicks(_options.Interval.Ticks * (k % 3 * 3 + k / 3) / 9)
                });
        }

        // Adds a contest outside the schedule; returns its id.
        public int AddContest(int contestTypeId, int portfolioTypeId, DateTime start, TimeSpan duration, decimal entryFee = 10m)
        {
            lock (_lock) return NewContest(contestTypeId, portfolioTypeId, start, duration, entryFee, "Special").Info.ScheduledContestID;
        }

        // Adds a computer player (it joins later contests like the others); with a contest id it also joins that one now.
        public int AddComputerPlayer(string name, int contestId = 0)
        {
            lock (_lock)
            {
                if (FindUser(name) != null) throw new InvalidOperationException("The user name " + name + " is already taken.");
                var b = AddUser(name, true);
                if (contestId != 0)
                {
                    try { BotJoin(b, ContestById(contestId)); }
                    catch (ApiError e) { throw new InvalidOperationException(e.Message); }
                }
                return b.Id;
            }
        }

        // Enters a player into a contest that has not started, as a join with one entry would; each pick is a
        // symbol with its percent of the starting cash, a negative percent for a short position.
        public void Enter(string userName, int contestId, params (string Symbol, decimal Percent)[] picks)
        {
            lock (_lock)
            {
                var p = new FullPortfolio
                {
                    Name = "Entry", PortfolioTypeID = 3, PortfolioInstruments = picks.Select(x => new PortfolioInstrumentBase
                    {
                        Symbol = x.Symbol, PortfolioTypeID = x.Percent < 0 ? 2 : 1, SharesPercent = Math.Abs(x.Percent)
                    }).ToList()
                };
                try { Join(FindUser(userName) ?? throw new ApiError("There is no user " + userName + "."), ContestById(contestId), 0, 1, p, null); }
                catch (ApiError e) { throw new InvalidOperationException(e.Message); }
            }
        }

        // Joins a player with a random portfolio, as the game's join would (for tests until the game joins by itself).
        public int JoinContest(string userName, int contestId, int teamId = 0, int entries = 1)
        {
            lock (_lock)
            {
                var u = FindUser(userName) ?? throw new InvalidOperationException("There is no user " + userName + ".");
                try { return BotJoin(u, ContestById(contestId), teamId, entries).C.ContestantID; }
                catch (ApiError e) { throw new InvalidOperationException(e.Message); }
            }
        }

        Contest NewContest(int type, int side, DateTime start, TimeSpan duration, decimal fee, string label)
        {
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            if (type < 1 || type > 3 || side < 1 || side > 3) throw new ArgumentException("Contest type and portfolio type are 1 to 3.");
            int t = type - 1, n = Winners[t];
            var id = _nextContestId++;
            var chat = NewChat(ContestChat, id, new List<int>());
            var info = new ScheduledContestBase
            {
                ScheduledContestID = id, ContestTypeID = type, Name = TypeNames[t] + " " + SideNames[side - 1] + " " + label,
                Description = TypeNames[t] + " contest with " + (side == 1 ? "long positions only" : side == 2 ? "short positions only" : "long and short positions")
                    + ". The best " + n + " P&L" + (n > 1 ? "s are" : " is") + " paid from the entry fees.",
                StartTime = start, EndTime = start + duration, NumberTeams = Teams[t], PlayersPerTeam = PerTeam[t], MinPlayersPerTeam = 1,
                EntryFee = fee, StartingCash = StartingCash, MaxNumberEntries = MaxEntries[t], Multiplier = 1, NumberWinners = n,
                Prizes = string.Join(", ", Enumerable.Range(0, n).Select(k => "#" + (k + 1) + " " + Math.Round(100m * (n - k) / (n * (n + 1) / 2m)) + "%")) + " of the entry fees",
                ContestStateID = NotStarted, PortfolioTypeID = side, ChatID = chat.ChatID
            };
            var c = new Contest { Info = info };
            _contests[id] = c;
            return c;
        }

        Contest ContestById(int id) => _contests.TryGetValue(id, out var c) ? c : throw new ApiError("There is no contest " + id + ".");

        Entry EntryOf(Contest c, ServerUser u) => c.Entries.Find(e => e.C.UserID == u.Id);

        void RunSchedule(DateTime now)
        {
            foreach (var s in _series)
                for (; s.Next <= now + _options.LeadTime; s.Next += _options.Interval)
                {
                    var fees = Fees[s.Type - 1];
                    var c = NewContest(s.Type, s.PortfolioType, s.Next, _options.Duration, fees[s.Count % fees.Length], "#" + ++s.Count);
                    foreach (var b in _users.Values.Where(u => u.IsBot).ToList())
                        if (_rnd.NextDouble() < 0.6) BotJoin(b, c);
                }
            double seconds = (now - _lastRun).TotalSeconds;
            _lastRun = now;
            foreach (var c in _contests.Values.ToList())
            {
                var i = c.Info;
                if (i.ContestStateID == NotStarted && now >= i.StartTime) StartContest(c);
                if (i.ContestStateID == InProgress && now >= i.EndTime) FinishContest(c);
                else if (i.ContestStateID == InProgress)
                {
                    BotsTrade(c, seconds);
                    Rank(c);
                }
                else if (i.ContestStateID == Complete && now - i.EndTime.Value > _options.KeepFinished && c.Entries.All(e => _users[e.C.UserID].IsBot))
                    RemoveContest(c);
            }
        }

        // Books every entry's portfolio at the start prices: long instruments are bought, short ones sold short.
        void StartContest(Contest c)
        {
            c.Info.ContestStateID = InProgress;
            foreach (var e in c.Entries)
                foreach (var p in e.Portfolio.PortfolioInstruments)
                {
                    var i = _instruments[p.Symbol];
                    int shares = p.SharesPercent > 0 ? (int)(c.Info.StartingCash * p.SharesPercent / 100m / i.Price) : p.SharesAbsolute;
                    try { Trade(c, e, IsShort(p, c.Info.PortfolioTypeID.Value) ? 3 : 1, i, shares); }
                    catch (ApiError) { }
                }
            Rank(c);
        }

        // Ranks freeze here and the paid places are credited, once.
        void FinishContest(Contest c)
        {
            Rank(c);
            c.Info.ContestStateID = Complete;
            foreach (var e in c.Entries)
            {
                e.C.Winnings = e.C.LatestPotentialWinnings;
                _users[e.C.UserID].Balance += e.C.Winnings;
                _users[e.C.UserID].Winnings += e.C.Winnings;
            }
        }

        void RemoveContest(Contest c)
        {
            _contests.Remove(c.Info.ScheduledContestID);
            _chats.Remove(c.Info.ChatID.Value);
            _messages.RemoveAll(m => m.Message.ChatID == c.Info.ChatID);
        }

        decimal PnL(Entry e) =>
            e.Cash + e.Holdings.Sum(h => h.Value.Shares * _instruments[h.Key].Price + h.Value.Escrow) - e.C.StartupCash;

        // P&L at current prices, ranks 1.. by P&L (earlier entry first on a tie), and the prize
        // each rank would get from the pool of entry fees.
        void Rank(Contest c)
        {
            var i = c.Info;
            decimal pool = c.Entries.Sum(e => e.Paid);
            foreach (var e in c.Entries) e.C.LastPNL = Math.Round(PnL(e), 2);
            var order = c.Entries.OrderByDescending(e => e.C.LastPNL).ThenBy(e => e.C.ContestantID).ToList();
            for (int k = 0; k < order.Count; k++)
            {
                order[k].C.LastRank = k + 1;
                order[k].C.LatestPotentialWinnings = Prize(i, pool, k);
            }
            i.TopPrize = Prize(i, pool, 0);
            i.EntryCount = c.Entries.Count;
        }

        static decimal Prize(ScheduledContestBase i, decimal pool, int place)
        {
            int n = i.NumberWinners;
            return place >= n ? 0 : Math.Floor(pool * (n - place) / (n * (n + 1) / 2m) * 100m) / 100m;
        }

        static bool IsShort(PortfolioInstrumentBase p, int contestSide) =>
            p.PortfolioTypeID == 2 || (p.PortfolioTypeID != 1 && contestSide == 2);

        // contestSide 0 checks a draft: any sides, may be empty or over budget.
        void CheckPortfolio(FullPortfolio p, int contestSide)
        {
            Require(p != null, "No portfolio was sent.");
            var items = p.PortfolioInstruments ?? new List<PortfolioInstrumentBase>();
            Require(contestSide == 0 || items.Count > 0, "The portfolio has no instruments.");
            foreach (var x in items)
            {
                Require(x != null && _instruments.ContainsKey(x.Symbol ?? string.Empty), "Unknown instrument " + x?.Symbol + ".");
                Require(x.SharesPercent >= 0 && x.SharesAbsolute >= 0, x.Symbol + ": the allocation cannot be negative.");
                Require(contestSide != 1 || !IsShort(x, 1), x.Symbol + ": this contest allows long positions only.");
                Require(contestSide != 2 || IsShort(x, 2), x.Symbol + ": this contest allows short positions only.");
            }
            Require(contestSide == 0 || items.Sum(x => x.SharesPercent) <= 100, "The portfolio is over budget.");
        }

        // Copies a sent portfolio into a stored one, keeping the stored id and usage count.
        void StorePortfolio(FullPortfolio target, FullPortfolio sent)
        {
            target.Name = string.IsNullOrWhiteSpace(sent.Name) ? (target.Name ?? "New Portfolio") : sent.Name;
            target.Description = sent.Description;
            target.PortfolioTypeID = sent.PortfolioTypeID >= 1 && sent.PortfolioTypeID <= 3 ? sent.PortfolioTypeID : Math.Max(target.PortfolioTypeID, 1);
            target.ContestTypeID = sent.ContestTypeID;
            target.StartingCash = sent.StartingCash > 0 ? sent.StartingCash : StartingCash;
            target.PortfolioInstruments = Clone(sent.PortfolioInstruments) ?? new List<PortfolioInstrumentBase>();
            foreach (var x in target.PortfolioInstruments.Where(x => x.ID == 0)) x.ID = _nextRowId++;
        }

        // Joins, or changes an entry before the start: the fee difference is charged or refunded.
        Entry Join(ServerUser u, Contest c, int team, int entries, FullPortfolio portfolio, int? portfolioId)
        {
            var i = c.Info;
            var e = EntryOf(c, u);
            Require(i.ContestStateID == NotStarted, "The contest has already started.");
            Require(entries >= 1 && entries <= i.MaxNumberEntries, "Choose from 1 to " + i.MaxNumberEntries + " entries.");
            CheckPortfolio(portfolio, i.PortfolioTypeID.Value);
            team = i.NumberTeams < 2 ? 0 : e != null ? e.C.TeamID : team;
            Require(team >= 0 && team < i.NumberTeams, "Pick one of the " + i.NumberTeams + " teams.");
            Require(e != null || c.Entries.Count < i.NumberTeams * i.PlayersPerTeam, "The contest is full.");
            Require(e != null || c.Entries.Count(x => x.C.TeamID == team) < i.PlayersPerTeam, "That team is full.");
            decimal fee = i.EntryFee * entries - (e?.Paid ?? 0);
            Require(fee <= u.Balance, "Not enough funds: the entry costs " + fee + " and the balance is " + u.Balance + ".");
            u.Balance -= fee;
            if (e == null)
            {
                e = new Entry
                {
                    Cash = i.StartingCash,
                    C = new ContestantBase
                    {
                        ContestantID = _nextContestantId++, UserID = u.Id, ScheduledContestID = i.ScheduledContestID, TeamID = team,
                        TimeJoined = Now, StartupCash = i.StartingCash, AvailableCash = i.StartingCash
                    }
                };
                c.Entries.Add(e);
            }
            e.Paid += fee;
            e.C.NumberOfEntries = entries;
            e.C.PortfolioID = portfolioId ?? portfolio.ID;
            e.Portfolio = new FullPortfolio { ID = e.C.PortfolioID.Value };
            StorePortfolio(e.Portfolio, portfolio);
            e.Portfolio.StartingCash = i.StartingCash;
            Rank(c);
            return e;
        }

        Entry BotJoin(ServerUser b, Contest c, int team = -1, int entries = 1)
        {
            int side = c.Info.PortfolioTypeID.Value;
            var picks = _instruments.Values.OrderBy(_ => _rnd.Next()).Take(_rnd.Next(4, 7)).ToList();
            var p = new FullPortfolio
            {
                Name = b.Name + "'s picks", PortfolioTypeID = side,
                PortfolioInstruments = picks.Select(i => new PortfolioInstrumentBase
                {
                    Symbol = i.Info.Symbol, PortfolioTypeID = side == 3 ? _rnd.Next(1, 3) : side, SharesPercent = Math.Floor(90m / picks.Count)
                }).ToList()
            };
            if (team < 0) team = Enumerable.Range(0, c.Info.NumberTeams).OrderBy(k => c.Entries.Count(e => e.C.TeamID == k)).First();
            return Join(b, c, team, entries, p, null);
        }

        void BotsTrade(Contest c, double seconds)
        {
            foreach (var e in c.Entries.Where(x => _users[x.C.UserID].IsBot).ToList())
            {
                // About one trade per bot every 20 seconds.
                if (_rnd.NextDouble() >= seconds / 20) continue;
                var longs = e.Holdings.Where(h => h.Value.Shares > 0).ToList();
                try
                {
                    if (longs.Count > 0 && _rnd.NextDouble() < 0.4)
                    {
                        var h = longs[_rnd.Next(longs.Count)];
                        Trade(c, e, 2, _instruments[h.Key], Math.Max(1, h.Value.Shares / 2));
                    }
                    else
                    {
                        var i = _instruments.Values.ElementAt(_rnd.Next(_instruments.Count));
                        int side = c.Info.PortfolioTypeID.Value;
                        Trade(c, e, side == 2 || (side == 3 && _rnd.Next(2) == 0) ? 3 : 1, i, (int)(e.Cash * 0.05m / i.Price));
                    }
                }
                catch (ApiError) { }
            }
        }

        // Type 1 buys (covering a short first and returning its escrow in proportion), 2 sells a
        // long holding, 3 sells short (cash pays the amount, escrow holds twice the amount).
        ContestTransactionBase Trade(Contest c, Entry e, int type, Instrument i, int shares)
        {
            Require(shares > 0, "The number of shares must be a whole number above zero.");
            string symbol = i.Info.Symbol;
            decimal amount = shares * i.Price;
            e.Holdings.TryGetValue(symbol, out var h);
            switch (type)
            {
                case 1:
                    decimal back = h != null && h.Shares < 0 && h.Escrow > 0 ? -((decimal)Math.Min(-h.Shares, shares) / h.Shares) * h.Escrow : 0;
                    Require(amount - back <= e.Cash, "Not enough cash: the trade needs " + Math.Round(amount - back, 2) + " and the cash is " + Math.Round(e.Cash, 2) + ".");
                    e.Cash -= amount - back;
                    Hold(e, symbol, shares, amount, -back);
                    break;
                case 2:
                    Require(h != null && h.Shares >= shares, "You hold fewer than " + shares + " shares of " + symbol + ".");
                    e.Cash += amount;
                    Hold(e, symbol, -shares, -amount, 0);
                    break;
                case 3:
                    Require(amount <= e.Cash, "Not enough cash to cover a short sale of " + amount + "; the cash is " + Math.Round(e.Cash, 2) + ".");
                    e.Cash -= amount;
                    Hold(e, symbol, -shares, -amount, 2 * amount);
                    break;
                default:
                    throw new ApiError("Unknown transaction type " + type + ".");
            }
            e.C.AvailableCash = e.Cash;
            var t = new ContestTransactionBase
            {
                ContestTransactionID = _nextTradeId++, ContestantID = e.C.ContestantID, ContestID = c.Info.ScheduledContestID,
                TransactionType = type, Symbol = symbol, Amount = shares, Price = (double)i.Price, TimePosted = Now
            };
            e.Trades.Add(t);
            return t;
        }

        // A trade that exactly closes a position removes it with its escrow, like the client's HoldingsCalculator.
        static void Hold(Entry e, string symbol, int shares, decimal value, decimal escrow)
        {
            if (!e.Holdings.TryGetValue(symbol, out var h)) e.Holdings[symbol] = new Position { Shares = shares, Traded = value, Escrow = escrow };
            else if (-shares == h.Shares) e.Holdings.Remove(symbol);
            else
            {
                h.Shares += shares;
                h.Traded += value;
                h.Escrow += escrow;
            }
        }

        MyContestInfo Mine(Contest c, Entry e)
        {
            var m = Copy<MyContestInfo>(c.Info);
            m.ContestantID = e.C.ContestantID;
            m.PortfolioID = e.C.PortfolioID ?? 0;
            m.MyLastTopPNL = e.C.LastPNL;
            m.MyLastTopRank = e.C.LastRank;
            m.MyTotalWinnings = e.C.Winnings;
            m.MyTotalEntries = e.C.NumberOfEntries;
            m.MyTotalPotentialWinnings = e.C.LatestPotentialWinnings;
            return m;
        }

        (Contest, Entry) OwnEntry(ServerUser u, int contestantId)
        {
            foreach (var c in _contests.Values)
            {
                var e = c.Entries.Find(x => x.C.ContestantID == contestantId);
                if (e != null && e.C.UserID == u.Id) return (c, e);
            }
            throw new ApiError("You have no contest entry " + contestantId + ".");
        }

        FullPortfolio Draft(ServerUser u, int id) => u.Drafts.Find(p => p.ID == id) ?? throw new ApiError("You have no portfolio " + id + ".");

        static bool Matches(int? filter, int? value) => filter == null || filter == 0 || filter == value;

        void RegisterContests()
        {
            On<TelleDexRequestBase, PortfolioTypesResponse>("/Portfolios/Types", (q, u, r) =>
                r.portfolioTypes = SideNames.Select((n, k) => new PortfolioTypeBase { PortfolioTypeID = k + 1, Name = n }).ToList(), false);
            On<req_GetDraftPortfolios, resp_GetDraftPortfolios>("/Portfolios/List", (q, u, r) => r.portfolios = u.Drafts.ToList());
            On<TelleDexRequestBase, PortfolioListResponse>("/Portfolios/Headers", (q, u, r) => r.portfolios = u.Drafts.Select(Copy<PortfolioBase>).ToList());
            On<IDRequest, PortfolioResponse>("/Portfolios/GetPortfolio", (q, u, r) => r.portfolio = Draft(u, q.ID));
            On<PortfolioRequest, NewPortfolioResponse>("/Portfolios/New", (q, u, r) =>
            {
                var sent = q.portfolio ?? new FullPortfolio();
                CheckPortfolio(sent, 0);
                var p = new FullPortfolio { ID = _nextPortfolioId++, Name = "New Portfolio" };
                StorePortfolio(p, sent);
                u.Drafts.Add(p);
                r.portfolio = p;
                r.ID = p.ID;
            });
            On<PortfolioRequest, PortfolioResponse>("/Portfolios/Update", (q, u, r) =>
            {
                CheckPortfolio(q.portfolio, 0);
                var p = Draft(u, q.portfolio.ID);
                StorePortfolio(p, q.portfolio);
                r.portfolio = p;
            });
            On<IDRequest, TelleDexResponseBase>("/Portfolios/Delete", (q, u, r) => u.Drafts.Remove(Draft(u, q.ID)));

            On<TelleDexRequestBase, ContestTypesResponse>("/Contests/Types", (q, u, r) =>
                r.contestTypes = new List<ContestTypeBase>
                {
                    new ContestTypeBase { ContestTypeID = 1, Name = "Classic", Descritpion = "Everyone trades for themselves; the best three P&Ls share the entry fees." },
                    new ContestTypeBase { ContestTypeID = 2, Name = "Best", Descritpion = "One entry each; the single best P&L takes all the entry fees." },
                    new ContestTypeBase { ContestTypeID = 3, Name = "Team", Descritpion = "Play for the red or the blue team; the team totals show who leads, and the best two P&Ls are paid." }
                }, false);
            // A null or 0 filter means any; contests take every asset class. The lobby lists only
            // contests that can still be entered (its rows count down to the start).
            On<req_GetContestList, resp_GetContestList>("/Contests/List", (q, u, r) =>
                r.contests = _contests.Values.Select(c => c.Info)
                    .Where(i => i.ContestStateID == NotStarted && Matches(q.ContestTypeID, i.ContestTypeID) && Matches(q.AssetTypeID, i.AssetTypeID ?? q.AssetTypeID) && Matches(q.PortfolioTypeID, i.PortfolioTypeID))
                    .OrderBy(i => i.StartTime).ThenBy(i => i.ScheduledContestID).ToList(), false);
            On<TelleDexRequestBase, MyContestsResponse>("/Contests/MyList", (q, u, r) =>
                r.contests = _contests.Values.Where(c => EntryOf(c, u) != null).Select(c => Mine(c, EntryOf(c, u))).ToList());
            On<ContestantsRequest, ContestantsResponse>("/Contests/Contestants", (q, u, r) =>
                r.contestants = ContestById(q.ContestID).Entries.Select(e => e.C).OrderBy(x => x.LastRank).ToList());
            On<ContestantsRequest, TransactionsResponse>("/Contests/MyTransactions", (q, u, r) =>
                r.Transactions = EntryOf(ContestById(q.ContestID), u)?.Trades.ToList() ?? new List<ContestTransactionBase>());
            On<JoinContestRequest, JoinContestResponse>("/Contests/JoinContest", (q, u, r) =>
            {
                var c = ContestById(q.ContestID);
                bool isNew = EntryOf(c, u) == null;
                var e = Join(u, c, q.TeamID, q.NumberOfEntries, q.portfolio, q.PortfolioID);
                // With UpdatePortfolioBook the user's draft of that id takes the portfolio as sent.
                var d = q.UpdatePortfolioBook ? u.Drafts.Find(p => p.ID == e.C.PortfolioID) : null;
                if (d != null)
                {
                    StorePortfolio(d, q.portfolio);
                    if (isNew) d.UsageCount++;
                }
                r.Contest = Mine(c, e);
            });
            On<ContestantRequest, PortfolioResponse>("/Contests/GetPortfolio", (q, u, r) => r.portfolio = OwnEntry(u, q.ContestantID).Item2.Portfolio);
            On<ContestantPortfolioRequest, TelleDexResponseBase>("/Contests/UpdatePortfolio", (q, u, r) =>
            {
                var (c, e) = OwnEntry(u, q.ContestantID);
                Require(c.Info.ContestStateID == NotStarted, "The contest has already started.");
                CheckPortfolio(q.Portfolio, c.Info.PortfolioTypeID.Value);
                StorePortfolio(e.Portfolio, q.Portfolio);
                e.Portfolio.StartingCash = c.Info.StartingCash;
            });
            // Amount is the number of shares; the trade runs at the server's current price.
            On<TransactionRequest, TransactionResponse>("/Contests/ExecuteTransaction", (q, u, r) =>
            {
                var t = q.Transaction;
                Require(t != null, "No transaction was sent.");
                var c = ContestById(t.ContestID);
                Require(c.Info.ContestStateID == InProgress, c.Info.ContestStateID == NotStarted ? "The contest has not started yet." : "The contest is over.");
                var e = EntryOf(c, u);
                Require(e != null, "You have not entered this contest.");
                Require(t.Amount >= 1 && t.Amount <= 1e9 && t.Amount == Math.Floor(t.Amount), "The number of shares must be a whole number above zero.");
                r.Transaction = Trade(c, e, t.TransactionType, InstrumentBySymbol(t.Symbol), (int)t.Amount);
                Rank(c);
            });
        }
    }
}
