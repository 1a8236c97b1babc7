// Stand-in for the two web pages the game fetches: a stock profile page laid out the way
// ServerProxy's profile step lists cut it, and chart rows for popup_stockProfile.onChartData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace GameServer
{
    public partial class ServerState
    {
        static readonly Dictionary<string, string> SectorText = new Dictionary<string, string>
        {
            { "Technology", "designs and sells computers, software, networking gear and online services" },
            { "Financials", "provides banking, lending, trading and investment services" },
            { "Consumer", "makes and sells goods, food and drink to consumers around the world" },
            { "Energy", "explores for, produces, refines and sells oil and natural gas" },
            { "Index Funds", "is an exchange-traded fund that follows a broad stock market index" },
            { "Sector Funds", "is an exchange-traded fund that holds the large companies of one market sector" },
            { "Currencies", "is the exchange rate between two currencies, traded around the clock" },
            { "Commodities", "is a raw material traded on futures markets" },
        };

        // GET pages; null means not found. arg reads a query parameter.
        internal string Page(string path, Func<string, string> arg, out string contentType)
        {
            contentType = "text/html; charset=utf-8";
            lock (_lock)
            {
                Tick();
                if (path.Equals("/profile", StringComparison.OrdinalIgnoreCase)) return ProfilePage(arg("s"));
                if (!path.Equals("/chart", StringComparison.OrdinalIgnoreCase)) return null;
                contentType = "application/json; charset=utf-8";
                return ChartRows(arg("symbol"), arg("frequency"));
            }
        }

        // Equities: a cell of class yfnc_modtitlew1 followed by <p>text</p>; ETFs: "Fund Summary" then <td>text</td>.
        string ProfilePage(string symbol)
        {
            if (!_instruments.TryGetValue(symbol ?? string.Empty, out var i)) return null;
            var b = i.Info;
            var text = WebUtility.HtmlEncode(b.Name + " (" + b.Symbol + ") " + SectorText[b.Sector] + ". Sector: " + b.Sector
                + ". Previous close: " + i.PrevClose.ToString(CultureInfo.InvariantCulture) + ".");
            var body = b.Type == "ETF"
                ? "<table><tr><th>Fund Summary</th></tr><tr><td>" + text + "</td></tr></table>"
                : "<table><tr><td class=\"yfnc_modtitlew1\"><b>Business Summary</b><p>" + text + "</p></td></tr></table>";
            return "<html><body>" + body + "</body></html>";
        }

        // A JSON array: a header row, then [open, high, low, close, bar open time, bar close time, volume]
        // as strings, oldest first; "5Minute" gives 5-minute bars, "Day" daily bars.
        string ChartRows(string symbol, string frequency)
        {
            if (!_instruments.TryGetValue(symbol ?? string.Empty, out var i)) return null;
            List<Bar> bars;
            TimeSpan length;
            if (frequency == "5Minute") (bars, length) = (i.Intraday, BarLength);
            else if (frequency == "Day") (bars, length) = (i.Daily, TimeSpan.FromDays(1));
            else return null;
            var rows = new List<string[]> { new[] { "Open", "High", "Low", "Close", "BarOpenTime", "BarCloseTime", "Volume" } };
            string F(decimal d) => d.ToString(CultureInfo.InvariantCulture);
            rows.AddRange(bars.Skip(Math.Max(0, bars.Count - 80)).Select(b => new[]
            {
                F(b.Open), F(b.High), F(b.Low), F(b.Close), b.Time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                (b.Time + length).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), b.Volume.ToString(CultureInfo.InvariantCulture)
            }));
            return JsonConvert.SerializeObject(rows);
        }
    }
}
