// Stand-in for the game's HTTP server: Kestrel on 127.0.0.1, every API path answered with HTTP 200
// and JSON from ServerState, the profile and chart pages, 404 for anything else.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public sealed class GameServerApp : IDisposable
    {
        readonly WebApplication _app;
        readonly Timer _timer;
        bool _stopped;

        public string BaseUrl { get; }
        public ServerState State { get; }

        GameServerApp(WebApplication app, ServerState state, string baseUrl)
        {
            _app = app;
            State = state;
            BaseUrl = baseUrl;
            // Keeps contests and computer players moving between requests.
            _timer = new Timer(_ =>
            {
                try { state.Tick(); }
                catch (Exception e) { Console.Error.WriteLine("tick: " + e); }
            }, null, 1000, 1000);
        }

        // Only the port of url is used; the server always listens on 127.0.0.1. Port 0 picks a free one.
        public static GameServerApp Start(string url = "http://127.0.0.1:0", ServerOptions options = null)
        {
            var state = new ServerState(options);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, new Uri(url.Split(';')[0]).Port));
            var app = builder.Build();
            app.Run(ctx => Serve(ctx, state));
            app.StartAsync().GetAwaiter().GetResult();
            return new GameServerApp(app, state, app.Urls.First().TrimEnd('/'));
        }

        static async Task Serve(HttpContext ctx, ServerState state)
        {
            string path = ctx.Request.Path.Value ?? "/", body, type = "application/json; charset=utf-8";
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8)) body = await reader.ReadToEndAsync();
            if (!state.TryApi(path, body, out var text)) text = state.Page(path, k => ctx.Request.Query[k].ToString(), out type);
            if (text == null)
            {
                ctx.Response.StatusCode = 404;
                (text, type) = ("Not found: " + path, "text/plain; charset=utf-8");
            }
            ctx.Response.ContentType = type;
            await ctx.Response.WriteAsync(text, Encoding.UTF8);
        }

        internal void WaitForShutdown() => _app.WaitForShutdown();

        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            _timer.Dispose();
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void Dispose() => Stop();
    }

    static class Program
    {
        // Arguments: --urls URL, and schedule settings in seconds: --lead, --interval, --duration,
        // --keep, --tick; --seed N.
        static int Main(string[] args)
        {
            string url = "http://127.0.0.1:5000";
            var o = new ServerOptions();
            for (int k = 0; k < args.Length; k += 2)
            {
                string v = k + 1 < args.Length ? args[k + 1] : null;
                TimeSpan S() => TimeSpan.FromSeconds(double.Parse(v, CultureInfo.InvariantCulture));
                switch (v == null ? null : args[k])
                {
                    case "--urls": url = v; break;
                    case "--lead": o.LeadTime = S(); break;
                    case "--interval": o.Interval = S(); break;
                    case "--duration": o.Duration = S(); break;
                    case "--keep": o.KeepFinished = S(); break;
                    case "--tick": o.PriceTick = S(); break;
                    case "--seed": o.Seed = int.Parse(v, CultureInfo.InvariantCulture); break;
                    default:
                        Console.Error.WriteLine("usage: GameServer [--urls http://127.0.0.1:PORT] [--lead S] [--interval S] [--duration S] [--keep S] [--tick S] [--seed N]");
                        return 2;
                }
            }
            using (var server = GameServerApp.Start(url, o))
            {
                Console.WriteLine("GameServer listening on " + server.BaseUrl);
                server.WaitForShutdown();
            }
            return 0;
        }
    }
}
