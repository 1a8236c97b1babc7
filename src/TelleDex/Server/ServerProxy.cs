/*
 * Sends API calls and plain web fetches from a Unity component, running each as a coroutine.
 * GetData stamps the current user ID and session token onto a request, finds the operation's path
 * in api_urls and starts RequestWorker. RequestWorker posts the JSON, turns transport errors into
 * a fail-status body and passes the result to the per-call handler or else the ServerDataReceived
 * event. Typed helpers wrap GetData and convert replies with getResponse. Chart and
 * company-profile lookups fetch URLs built from Settings and push results to the stock profile
 * popup; profile text is first cut down by a step list and stripped of HTML.
 */
using TelleDex.Common;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using Combine;
using Newtonsoft.Json;
using TelleDex.ApiModels;
using TelleDex.DataModel;
using System.Text.RegularExpressions;

namespace TelleDex.Server
{
    public class ServerProxy : MonoBehaviour, IServerProxy
    {
        /// <summary>
        /// Prefix for every api_urls path: RequestWorker posts to API_BASE plus the path. It is
        /// static, so one value is shared by every instance.
        /// </summary>
        public static string API_BASE = "https://api.example";
                
        public Dictionary<string, string> Settings = new Dictionary<string, string> {
            {"stock_profile_urleqt", "http://finance.yahoo.com/q/pr?s=%%"},
            {"stock_profile_rxeqt", "a:class=\"yfnc_modtitlew1\".*?>\u0003a:<p>\u0003b:</p>"},
            {"stock_profile_urlcur", string.Empty},
            {"stock_profile_rxcur", string.Empty},
            {"stock_profile_urletf", "http://finance.yahoo.com/q/pr?s=%%"},
            {"stock_profile_rxetf", "a:>Fund Summary<\u0003a:<td>\u0003b:</td>"},
            {"stock_profile_urlcom", string.Empty},
            {"stock_profile_rxcom", string.Empty},
            {"stock_chart_url", "https://charts.example/chart?symbol=%s%&frequency=%t%"}
        };

        /// <summary>
        /// Maps each OperationName to its path under API_BASE. For an operation missing here,
        /// GetData logs an error and returns without calling any handler.
        /// </summary>
        Dictionary<OperationName, string> api_urls = new Dictionary<OperationName, string> {
                { OperationName.RegisterUser, "/Account/Register" },
                { OperationName.Login, "/Account/Login" },
                { OperationName.GetUser, "/Account/GetUser" },
                { OperationName.UpdateUser, "/Account/UpdateUser" },
                { OperationName.GetPlayers, "/Account/PlayerProfiles" },
                { OperationName.ForgotPassword, "/Account/ForgotPassword" },
                { OperationName.GetFriendList, "/Account/Friends" },
                { OperationName.AddFriend, "/Account/AddFriend" },
                { OperationName.RemoveFriend, "/Account/RemoveFriend" },
                
                { OperationName.GetInstruments, "/Instruments/List" },
                { OperationName.GetKVPortfolios, "/Instruments/KVPortfolios" },
                { OperationName.GetMarketData, "/Instruments/MarketData" },
                { OperationName.srv_GetPortfolioTypes, "/Portfolios/Types" },

                { OperationName.GetDraftPortfolios, "/Portfolios/List" },
                { OperationName.GetDraftPortfolioHeaders, "/Portfolios/Headers" },
                { OperationName.GetDraftPortfolio, "/Portfolios/GetPortfolio" },
                { OperationName.CreateDraftPortfolio, "/Portfolios/New" },
                { OperationName.SaveDraftPortfolio, "/Portfolios/Update" },
                { OperationName.DeleteDraftPortfolio, "/Portfolios/Delete" },

                { OperationName.GetContestList, "/Contests/List" },
                { OperationName.srv_GetContestTypes, "/Contests/Types" },
                { OperationName.srv_GetPlayersInContest, "/Contests/Contestants" },
                { OperationName.JoinContest, "/Contests/JoinContest" },
                { OperationName.ExecuteTransaction, "/Contests/ExecuteTransaction" },
                { OperationName.srv_GetUserContestTransactions, "/Contests/MyTransactions" },
                { OperationName.GetMyContests, "/Contests/MyList" },
                { OperationName.GetContestPortfolio, "/Contests/GetPortfolio" },
                { OperationName.UpdateContestPortfolio, "/Contests/UpdatePortfolio" },

                { OperationName.DepositCC, "/Payments/DepositCC" },
                { OperationName.DepositInApp, "/Payments/DepositInApp" },
                { OperationName.WithdrawPP, "/Payments/WithdrawPP" },

                { OperationName.BankingSummary, "/Accounting/MySummary" },

                { OperationName.GetChatTypes, "/Chat/Types" },
                { OperationName.CreateGroupChatSession, "/Chat/New" },
                { OperationName.srv_GetUserChatSessions, "/Chat/MyChats" },
                { OperationName.SendChatMessage, "/Chat/SendMessage" },
                { OperationName.SendDirectChatMessage, "/Chat/SendDirectMessage" },
                { OperationName.GetLatestMessagesAndEvents, "/Chat/LatestMessages" }
            };

        // Requests from server notify completions
        public event ServerDataReady ServerDataReceived;
        
        void Awake()
        {
                         
        }

        
        /// <summary>
        /// Coroutine for one API call: it serializes the body, posts it, waits, and delivers JSON
        /// text on success and on failure, so handlers can parse the same kind of reply either way.
        /// </summary>
        protected IEnumerator RequestWorker(OperationName operationName, string url, TelleDexRequestBase request, ServerDataReady handler = null)
        {
            object root = request;
            // A RootDataRequest is unwrapped so only its data object becomes the body, which means
            // the _UserID and _Token set in GetData are not sent. ForgotPassword uses this to post
            // a bare req_Login.
            if (request is RootDataRequest)
            {
                root = (request as RootDataRequest).data;
            }

            string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(root);

            // These four operations are logged without their JSON, which keeps bodies such as
            // passwords out of the log.
            bool hideBody = operationName == OperationName.Login || operationName == OperationName.RegisterUser
                || operationName == OperationName.UpdateUser || operationName == OperationName.DepositCC;

            if (operationName != OperationName.GetLatestMessagesAndEvents)
            {
                Debug.Log("Going to website for  (" + operationName.ToString() + ")" + (hideBody ? string.Empty : " json = " + jsonData));
            }

            var headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/json; charset=utf-8"}
            };
            
            // Passing a body makes WWW send a POST; the header declares the UTF-8 JSON that the
            // bytes were encoded as.
            var response = new WWW(API_BASE + url, Encoding.UTF8.GetBytes(jsonData), headers);
            // Yielding the WWW suspends the coroutine until the download finishes or fails.
            yield return response;

            var jsonResult = string.Empty;
            if (!string.IsNullOrEmpty(response.error))
            {
                // A transport or HTTP error is rewritten as {"status":"fail","errors":message}, so
                // handlers parse the same shape as a server reply; the raw response text is only
                // logged.
                var result = new JSONObject();
                result.AddField("status", "fail");
                result.AddField("errors", response.error);                
                jsonResult = result.ToString();

                Debug.Log("Full Server Error Response: " + response.text);
            }
            else
            {
                jsonResult = response.text;
            }

            // Hidden operations and the instrument, market data and chat poll replies are logged
            // by name only; all others are logged with their full JSON.
            if(hideBody || operationName == OperationName.GetInstruments || operationName == OperationName.GetMarketData || operationName == OperationName.GetLatestMessagesAndEvents)
                Debug.Log("Received server data for " + operationName.ToString());
            else if(operationName != OperationName.GetLatestMessagesAndEvents)
                Debug.Log("Received server data for " + operationName.ToString() + ".  jsonData = " + jsonResult);

            // A per-call handler takes precedence, so ServerDataReceived does not fire when one is
            // given; with neither set, the reply is dropped. The original request travels with the
            // JSON in ResponseData.
            if (handler != null)
            {
                handler(operationName, new ResponseData(jsonResult, request));
            }
            else if (ServerDataReceived != null)
            {
                ServerDataReceived(operationName, new ResponseData(jsonResult, request));
            }
        }

        /// <summary>
        /// The reply from this overload goes only to ServerDataReceived subscribers.
        /// </summary>
        public void GetData(OperationName operationName, TelleDexRequestBase request)
        {
            GetData(operationName, request, (ServerDataReady)null);
        }

        /// <summary>
        /// Reads DataRepositoryManager.instance.CurrentUser before routing, so a current user
        /// object must exist even for login or registration calls. The request object is changed in
        /// place.
        /// </summary>
        public void GetData(OperationName operationName, TelleDexRequestBase request, ServerDataReady handler)
        {
            request._UserID = DataRepositoryManager.instance.CurrentUser.UserId;
            request._Token = DataRepositoryManager.instance.SessionToken;            

            // Route to proper URL
            string url;

            if (!api_urls.TryGetValue(operationName, out url))
            {
                Debug.LogError("Operation " + operationName.ToString() + " does not have a defined server url.");
                return;
            }

            // Returns at once; the handler runs later on Unity's main thread when the coroutine
            // resumes after the reply.
            StartCoroutine(RequestWorker(operationName, url, request, handler));
        }

        /// <summary>
        /// Each typed helper follows one pattern: it builds the request, calls GetData with a
        /// lambda, and hands the handler the reply converted by getResponse. The lambda ignores its
        /// operation argument.
        /// </summary>
        public void GetContestList(int ContestTypeID, int AssetTypeID, int? PortfolioTypeID, System.Action<resp_GetContestList> handler)
        {
            GetData(OperationName.GetContestList, new req_GetContestList()
            {
                ContestTypeID = ContestTypeID,
                AssetTypeID = AssetTypeID,
                PortfolioTypeID = PortfolioTypeID
            }, (op, data) =>
            {
                handler(data.getResponse<resp_GetContestList>());
            });
        }

        public void GetContestants(int ContestID, System.Action<OpponentContestantsResponse> handler)
        {
            GetData(OperationName.srv_GetPlayersInContest, new ContestantsRequest()
            {
                ContestID = ContestID
            }, (op, data) =>
            {
                handler(data.getResponse<OpponentContestantsResponse>());
            });
        }

        public void GetDraftPortfolioHeaders(System.Action<PortfolioListResponse> handler)
        {
            GetData(OperationName.GetDraftPortfolioHeaders, new TelleDexRequestBase()
            , (op, data) =>
            {
                handler(data.getResponse<PortfolioListResponse>());
            });
        }

        public void GetDraftPortfolio(int PortfolioID, System.Action<PortfolioResponse> handler)
        {
            GetData(OperationName.GetDraftPortfolio, new IDRequest()
            {
                ID = PortfolioID
            }
            , (op, data) =>
            {
                handler(data.getResponse<PortfolioResponse>());
            });
        }

        public void GetContestPortfolio(int ContestantID, System.Action<PortfolioResponse> handler)
        {
            GetData(OperationName.GetContestPortfolio, new ContestantRequest()
            {
                ContestantID = ContestantID
            }
                , (op, data) =>
                {
                    handler(data.getResponse<PortfolioResponse>());
                });
        }

        public void UpdateContestPortfolio(FullPortfolio portfolio, int ContestantID, System.Action<TelleDexResponseBase> handler)
        {
            GetData(OperationName.UpdateContestPortfolio, new ContestantPortfolioRequest()
            {
                Portfolio = portfolio,
                ContestantID = ContestantID
            }, (op, data) =>
            {
                handler(data.getResponse<TelleDexResponseBase>());
            });
        }

        /// <summary>
        /// Either recipient field may be null; both are sent as given.
        /// </summary>
        public void SendDirectChatMessage(int? ToUserID, long? ToFacebookID, string Message, System.Action<TelleDexResponseBase> handler)
        {
            GetData(OperationName.SendDirectChatMessage, new SendDirectChatMessageRequest()
            {
                ToUserID = ToUserID,
                ToFacebookID = ToFacebookID,
                Message = Message
            }
                , (op, data) =>
                {
                    handler(data.getResponse<TelleDexResponseBase>());
                });
        }
        
        public void AddFriend(int FriendUserID, System.Action<TelleDexResponseBase> handler)
        {
            GetData(OperationName.AddFriend, new FriendRequest()
                {
                    FriendID = FriendUserID
                }
                , (op, data) =>
                {
                    handler(data.getResponse<TelleDexResponseBase>());
                });
        }

        public void DepositInApp(decimal amount, string InAppConfirmation, System.Action<resp_DepositInApp> handler)
        {
            GetData(OperationName.DepositInApp, new req_DepositInApp()
            {
                Amount = amount,
                InAppConfirmation = InAppConfirmation
            }
                , (op, data) =>
                {
                    handler(data.getResponse<resp_DepositInApp>());
                });
        }

        public void ForgotPassword(string username, Action<TelleDexResponseBase> handler = null)
        {
            // Sends the username inside a req_Login whose Password is the fixed text "forgot";
            // RootDataRequest makes that object the whole body. Because handler is optional, the
            // lambda checks it for null.
            GetData(OperationName.ForgotPassword, new RootDataRequest()
            {
                data = new req_Login() { Username = username, Password = "forgot" }
            }
                , (op, data) =>
                {
                    if (handler != null)
                        handler(data.getResponse<TelleDexResponseBase>());
                });
        }

        /// <summary>
        /// Plain GET with no API routing, token or fail-JSON wrapping. The handler receives WWW's
        /// error string (null or empty on success) and the text, and must check the error itself.
        /// </summary>
        protected IEnumerator WebRequestWorker(string url, System.Action<string, string> handler)
        {
            Debug.Log("Web Request: " + url);
            var response = new WWW(url);
            yield return response;
            handler(response.error, response.text);
        }

        public void GetWebData(string url, System.Action<string, string> handler)
        {
            StartCoroutine(WebRequestWorker(url, handler));
        }

        /// <summary>
        /// Fetches chart data and forwards it to the stock profile popup. On error null is
        /// forwarded, so the popup closes its wait dialog.
        /// </summary>
        public void GetChartData(string symbol, string interval)
        {
            // Example: symbol "ABC" and interval "1d" fill the template as
            // symbol=ABC&frequency=1d. The interval is also passed to the popup along with the
            // data.
            string url = Settings["stock_chart_url"].Replace("%s%", symbol).Replace("%t%", interval);
            GetWebData(url, (error, data) =>
            {
                if (string.IsNullOrEmpty(error))
                {
                    JSONObject obj = new JSONObject(data, -2, false, false);
                    popup_stockProfile.singleton.onChartData(obj, interval);
                }
                else
                {
                    popup_stockProfile.singleton.onChartData(null, interval);
                }
            });
        }

        /// <summary>
        /// Narrows a downloaded page to one text fragment by running the asset class's step list in
        /// order. Steps are split on \x0003. An a:, b:, m: or g: prefix introduces a regex; f:
        /// pushes the current text, p: pops it back, s: appends it to the saved text, and any other
        /// step is skipped. The result is the saved text followed by the final current text.
        /// </summary>
        protected string ExtractCompanyProfile(string data, AssetClass assetClass)
        {
            string current = data;
            string saved = string.Empty;
            string[] steps;
            switch (assetClass)
            {
                case AssetClass.Equity:
                    steps = this.Settings["stock_profile_rxeqt"].Split(new char[1]
                    {
                        '\x0003'
                    });
                    break;
                case AssetClass.Currency:
                    steps = this.Settings["stock_profile_rxcur"].Split(new char[1]
                    {
                        '\x0003'
                    });
                    break;
                case AssetClass.ETF:
                    steps = this.Settings["stock_profile_rxetf"].Split(new char[1]
                    {
                        '\x0003'
                    });
                    break;
                case AssetClass.Commodity:
                    steps = this.Settings["stock_profile_rxcom"].Split(new char[1]
                    {
                        '\x0003'
                    });
                    break;
                // An unknown asset class has no steps and empty current text, so the result is an
                // empty string.
                default:
                    steps = new string[0];
                    current = string.Empty;
                    break;
            }
            Stack<string> stack = new Stack<string>();
            foreach (string step in steps)
            {
                // mode selects the regex action: 1 cuts after the match, 2 cuts before it, 3 keeps
                // the match, and 4 keeps its named group content.
                int mode = 0;
                string pattern = string.Empty;
                if (step.StartsWith("a:"))
                {
                    mode = 1;
                    pattern = step.Substring(2);
                }
                else if (step.StartsWith("b:"))
                {
                    mode = 2;
                    pattern = step.Substring(2);
                }
                else if (step.StartsWith("m:"))
                {
                    mode = 3;
                    pattern = step.Substring(2);
                }
                else if (step.StartsWith("g:"))
                {
                    mode = 4;
                    pattern = step.Substring(2);
                }
                else
                {
                    if (step.StartsWith("f:"))
                    {
                        stack.Push(current);
                    }
                    else if (step.StartsWith("p:"))
                    {
                        // A p: step needs an earlier f:, because popping an empty stack throws
                        // InvalidOperationException.
                        current = stack.Pop();
                    }
                    else if (step.StartsWith("s:"))
                    {
                        saved += current;
                    }
                    continue;
                }
                Match match = Regex.Match(current, pattern);
                // A step whose regex finds nothing leaves current unchanged, and processing moves
                // on to the next step.
                if (match.Success)
                {
                    switch (mode)
                    {
                        case 1:
                            // Example: steps a:<p> then b:</p> on x<p>hi</p>y. The a: step leaves
                            // hi</p>y, and the b: step then leaves hi.
                            current = current.Substring(match.Index + match.Length);
                            break;
                        case 2:
                            current = current.Substring(0, match.Index);
                            break;
                        case 3:
                            current = match.Value;
                            break;
                        case 4:
                            // A pattern without a group named content yields an empty string here,
                            // because a group that did not take part has an empty Value.
                            current = match.Groups["content"].Value;
                            break;
                    }
                }
            }
            return saved + current;
        }

        /// <summary>
        /// Picks the profile URL for the asset class. As initialized, the Currency and Commodity
        /// templates are empty, as is the URL for any other class, so these report empty text at
        /// once without a request.
        /// </summary>
        public void GetCompanyProfileData(string symbol, AssetClass assetClass)
        {
            string url;
            switch (assetClass)
            {
                case AssetClass.Equity:
                    url = this.Settings["stock_profile_urleqt"];
                    break;
                case AssetClass.Currency:
                    url = this.Settings["stock_profile_urlcur"];
                    break;
                case AssetClass.ETF:
                    url = this.Settings["stock_profile_urletf"];
                    break;
                case AssetClass.Commodity:
                    url = this.Settings["stock_profile_urlcom"];
                    break;
                default:
                    url = string.Empty;
                    break;
            }
            if (url == string.Empty)
            {
                popup_stockProfile.singleton.onProfileData(string.Empty, symbol);
            }
            else
            {
                // On success, the page passes through ExtractCompanyProfile and clearHtml before
                // it reaches the popup. On a fetch error, the popup receives no call.
                GetWebData(url.Replace("%%", symbol), (error, data) =>
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        string profile = ExtractCompanyProfile(data, assetClass);
                        string text = clearHtml(profile);
                        popup_stockProfile.singleton.onProfileData(text, symbol);
                    }
                });
            }
        }

        /// <summary>
        /// Reduces markup to plain text: it drops comments and style blocks, replaces each
        /// remaining tag with a space, collapses whitespace runs, optionally decodes entities and
        /// trims. A null input returns null.
        /// </summary>
        protected static string clearTags(string str, bool htmlDecode)
        {
            if (str == null)
                return null;
            str = clearComments(str);
            while (true)
            {
                // The lowercase copy makes the search case-insensitive and keeps the same length,
                // so its indexes apply to str.
                int startIndex = str.ToLower().IndexOf("<style");
                if (startIndex == -1)
                    break;
                int endIndex = str.ToLower().IndexOf("</style>", startIndex);
                if (endIndex == -1)
                    break;
                // Removal stops at the start of </style>, so the closing tag stays and is replaced
                // later by the tag regex. A <style with no closing tag ends the loop and is left
                // in place.
                str = str.Remove(startIndex, endIndex - startIndex);
            }
            // Example: <b>Hi</b><i>you</i> becomes " Hi  you " here; collapsing and trimming then
            // give "Hi you".
            str = Regex.Replace(str, "<[^>]*?>", " ");
            str = Regex.Replace(str, "\\s+", " ");
            if (htmlDecode)
                str = HttpUtility.HtmlDecode(str);
            return str.Trim();
        }

        /// <summary>
        /// Deletes &lt;script blocks the same way clearTags deletes style blocks, leaving each
        /// &lt;/script&gt; for later tag stripping. A null input returns null.
        /// </summary>
        protected static string clearScripts(string str)
        {
            if (str == null)
                return null;
            while (true)
            {
                int startIndex = str.ToLower().IndexOf("<script");
                if (startIndex == -1)
                    break;
                int endIndex = str.ToLower().IndexOf("</script>", startIndex);
                if (endIndex == -1)
                    break;
                str = str.Remove(startIndex, endIndex - startIndex);
            }
            return str;
        }

        protected static string clearHtml(string html)
        {
            // The order matters. Comments go first so that tags inside them are not matched,
            // scripts next so that their code is not kept as text, and then clearTags strips the
            // rest and decodes entities.
            return ServerProxy.clearTags(ServerProxy.clearScripts(ServerProxy.clearComments(html)), true);
        }

        protected static string clearComments(string str)
        {
            if (str == null)
                return null;
            // The lazy [\s\S]*? stops at the first -->, so neighbouring comments are removed
            // separately and the text between them is kept; [\s\S] lets a comment span several
            // lines.
            return Regex.Replace(str, "<!--[\\s\\S]*?-->", string.Empty);
        }
    }
}
