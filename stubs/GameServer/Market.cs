// Stand-in for the game's HTTP server: instruments, sectors and prices. Prices follow a seeded
// random walk, advanced by the clock in PriceTick steps; 5-minute and daily bars feed the chart page.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelleDex.ApiModels;

namespace GameServer
{
    class Bar
    {
        public DateTime Time;
        public decimal Open, High, Low, Close;
        public long Volume;
    }

    class Instrument
    {
        public InstrumentBase Info;
        public decimal Base, Price, PrevClose;
        public double Sigma;
        public int Decimals;
        public List<Bar> Intraday = new List<Bar>(), Daily = new List<Bar>();
    }

    public partial class ServerState
    {
        static readonly string[] AssetClasses = { "Equity", "Currency", "ETF", "Commodity" };
        static readonly (string Symbol, string Name, string Type, string Sector, double Price)[] Listing =
        {
            ("AAPL", "Apple Inc.", "Equity", "Technology", 123.45),
            ("MSFT", "Microsoft Corporation", "Equity", "Technology", 245.10),
            ("GOOG", "Alphabet Inc.", "Equity", "Technology", 98.60),
            ("INTC", "Intel Corporation", "Equity", "Technology", 32.15),
            ("CSCO", "Cisco Systems, Inc.", "Equity", "Technology", 48.90),
            ("JPM", "JPMorgan Chase & Co.", "Equity", "Financials", 135.20),
            ("BAC", "Bank of America Corporation", "Equity", "Financials", 31.75),
            ("GS", "The Goldman Sachs Group, Inc.", "Equity", "Financials", 342.80),
            ("WFC", "Wells Fargo & Company", "Equity", "Financials", 41.30),
            ("KO", "The Coca-Cola Company", "Equity", "Consumer", 60.25),
            ("MCD", "McDonald's Corporation", "Equity", "Consumer", 265.40),
            ("NKE", "NIKE, Inc.", "Equity", "Consumer", 112.70),
            ("WMT", "Walmart Inc.", "Equity", "Consumer", 148.90),
            ("XOM", "Exxon Mobil Corporation", "Equity", "Energy", 105.60),
            ("CVX", "Chevron Corporation", "Equity", "Energy", 160.35),
            ("SPY", "SPDR S&P 500 ETF Trust", "ETF", "Index Funds", 410.50),
            ("QQQ", "Invesco QQQ Trust", "ETF", "Index Funds", 318.20),
            ("DIA", "SPDR Dow Jones Industrial Average ETF", "ETF", "Index Funds", 335.10),
            ("XLE", "Energy Select Sector SPDR Fund", "ETF", "Sector Funds", 88.40),
            ("XLF", "Financial Select Sector SPDR Fund", "ETF", "Sector Funds", 35.60),
            ("EURUSD", "Euro / US Dollar", "Currency", "Currencies", 1.0850),
            ("GBPUSD", "British Pound / US Dollar", "Currency", "Currencies", 1.2430),
            ("USDJPY", "US Dollar / Japanese Yen", "Currency", "Currencies", 132.40),
            ("GOLD", "Gold (troy ounce)", "Commodity", "Commodities", 1925.00),
            ("SILVER", "Silver (troy ounce)", "Commodity", "Commodities", 23.40),
            ("OIL", "Crude Oil WTI (barrel)", "Commodity", "Commodities", 76.80),
        };
        static readonly TimeSpan BarLength = TimeSpan.FromMinutes(5);
        const int KeptBars = 100;

        readonly Dictionary<string, Instrument> _instruments = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
        DateTime _pricesAt;

        void InitMarket()
        {
            _pricesAt = _started;
            foreach (var l in Listing)
            {
                var i = new Instrument
                {
                    Info = new InstrumentBase { ID = _instruments.Count + 1, Symbol = l.Symbol, Name = l.Name, Type = l.Type, Sector = l.Sector },
                    Base = (decimal)l.Price,
                    Decimals = l.Type == "Currency" ? 4 : 2,
                    Sigma = l.Type == "Currency" ? 0.0002 : l.Type == "ETF" ? 0.0006 : l.Type == "Commodity" ? 0.0008 : 0.001
                };
                i.Price = i.Base;
                // History walks backwards from today's price: daily bars before today, 5-minute bars before now.
                i.Daily = History(i, _started.Date, TimeSpan.FromDays(1), i.Sigma * 20);
                i.Intraday = History(i, _started.AddTicks(-(_started.Ticks % BarLength.Ticks)), BarLength, i.Sigma * 3);
                i.PrevClose = i.Daily[i.Daily.Count - 1].Close;
                var today = i.Intraday.Where(b => b.Time >= _started.Date).ToList();
                i.Daily.Add(new Bar
                {
                    Time = _started.Date, Open = i.PrevClose, Close = i.Price, Volume = today.Sum(b => b.Volume),
                    High = today.Select(b => b.High).Append(i.PrevClose).Append(i.Price).Max(),
                    Low = today.Select(b => b.Low).Append(i.PrevClose).Append(i.Price).Min()
                });
                _instruments[l.Symbol] = i;
            }
        }

        // KeptBars bars that end just before `end` (the last one ends at the current price, for intraday).
        List<Bar> History(Instrument i, DateTime end, TimeSpan step, double sigma)
        {
            var bars = new List<Bar>();
            bool intraday = step < TimeSpan.FromDays(1);
            var close = intraday ? i.Price : Round(i, i.Price / (decimal)Math.Exp(sigma * Gauss()));
            for (int k = intraday ? 0 : 1; bars.Count < KeptBars; k++)
            {
                var open = Round(i, close / (decimal)Math.Exp(sigma * Gauss()));
                var wick = (decimal)(1 + Math.Abs(Gauss()) * sigma / 3);
                bars.Insert(0, new Bar
                {
                    Time = end - TimeSpan.FromTicks(step.Ticks * k), Open = open, Close = close, Volume = _rnd.Next(10000, 500000) * (intraday ? 1 : 60),
                    High = Round(i, Math.Max(open, close) * wick), Low = Round(i, Math.Min(open, close) / wick)
                });
                close = open;
            }
            return bars;
        }

        double Gauss() => Math.Sqrt(-2 * Math.Log(1 - _rnd.NextDouble())) * Math.Cos(2 * Math.PI * _rnd.NextDouble());

        static decimal Round(Instrument i, decimal p) => Math.Max(Math.Round(p, i.Decimals), i.Decimals == 4 ? 0.0001m : 0.01m);

        void MovePrices(DateTime now)
        {
            // After a long idle time only the last hour of steps is walked.
            var steps = (long)((now - _pricesAt).Ticks / _options.PriceTick.Ticks);
            if (steps > 720) _pricesAt = now - TimeSpan.FromTicks(_options.PriceTick.Ticks * (steps = 720));
            for (; steps > 0; steps--)
            {
                _pricesAt += _options.PriceTick;
                foreach (var i in _instruments.Values)
                {
                    // A weak pull back to the listing price keeps long runs in range.
                    var drift = -0.002 * Math.Log((double)(i.Price / i.Base));
                    Record(i, _pricesAt, Round(i, i.Price * (decimal)Math.Exp(i.Sigma * Gauss() + drift)));
                }
            }
        }

        void Record(Instrument i, DateTime t, decimal price)
        {
            i.Price = price;
            long volume = _rnd.Next(100, 5000);
            var bucket = t.AddTicks(-(t.Ticks % BarLength.Ticks));
            if (i.Intraday[i.Intraday.Count - 1].Time != bucket)
                i.Intraday.Add(new Bar { Time = bucket, Open = i.Intraday[i.Intraday.Count - 1].Close, High = price, Low = price });
            if (i.Daily[i.Daily.Count - 1].Time != t.Date)
            {
                // A new day: yesterday's last price becomes the previous close.
                i.PrevClose = i.Daily[i.Daily.Count - 1].Close;
                i.Daily.Add(new Bar { Time = t.Date, Open = i.PrevClose, High = price, Low = price });
            }
            foreach (var list in new[] { i.Intraday, i.Daily })
            {
                var b = list[list.Count - 1];
                b.High = Math.Max(b.High, price);
                b.Low = Math.Min(b.Low, price);
                b.Close = price;
                b.Volume += volume;
                if (list.Count > KeptBars + 20) list.RemoveRange(0, 20);
            }
        }

        Instrument InstrumentBySymbol(string symbol) =>
            _instruments.TryGetValue(symbol ?? string.Empty, out var i) ? i : throw new ApiError("Unknown instrument " + symbol + ".");

        string MarketDataText() =>
            JsonConvert.SerializeObject(_instruments.Values.Select(i => new { i.Info.Symbol, i.Price, PreviousClose = i.PrevClose }));

        void RegisterMarket()
        {
            On<req_GetInstruments, resp_GetInstruments>("/Instruments/List", (q, u, r) =>
                r.instruments = _instruments.Values.Select(i => i.Info).ToList(), false);
            // data is the JSON text of the sectors: [{Name, AssetClass, Symbols}].
            On<req_GetKVPortfolios, resp_GetKVPortfolios>("/Instruments/KVPortfolios", (q, u, r) =>
                r.data = JsonConvert.SerializeObject(_instruments.Values.GroupBy(i => i.Info.Sector).Select(g => new
                {
                    Name = g.Key,
                    AssetClass = Array.IndexOf(AssetClasses, g.First().Info.Type),
                    Symbols = g.Select(i => i.Info.Symbol).ToList()
                })), false);
            On<req_GetMarketData, resp_GetMarketData>("/Instruments/MarketData", (q, u, r) => r.data = MarketDataText(), false);
        }
    }
}
