/*
 * Sends one HTTP request through a prioritised list of proxy sources, falling back to a direct
 * connection, over one or more rounds with growing delays. ExecuteHttpRequestAsync orders the
 * proxy types, then for each round and type asks a helper for proxy URLs. Each proxy URL is tried
 * plainly, then with the session user's credentials, then with the computer's, until a response
 * passes the status check. Every send builds a fresh HttpClient from cloned request and content,
 * and a proxied send reads its proxy from the process-wide WebRequest.DefaultWebProxy. Failures
 * are collected and rethrown, alone or as an AggregateException, only when no attempt produced an
 * accepted response.
 */
using IXVEVO.NetworkProxy.Helper;
using IXVEVO.NetworkProxy.Http;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using IXVEVO.NetworkProxy.Utils;
using static IXVEVO.NetworkProxy.Utils.LoggingUtils;
using IXVEVO.NetworkProxy.Http.Headers;

namespace IXVEVO.NetworkProxy
{
    /// <summary>
    /// Thrown when NetWorkIdentifierUtils.Connected is false, both before any attempt and before
    /// each single send; the later ones are collected like other attempt failures and may reach the
    /// caller inside an AggregateException.
    /// </summary>
    public class InternetNotAvailableException : Exception
    {
        public InternetNotAvailableException()
        {
        }

        public InternetNotAvailableException(string message) : base(message)
        {
        }

        public InternetNotAvailableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// The Base class of Proxy,
    /// </summary>
    public abstract class AbsNetworkClientProxy : IWebAuthProxy
    {
        /// <summary>
        /// Delay table in milliseconds per round, built on first use by GetExponentialDuration and
        /// never rebuilt, so later changes to RequestRetires or the delay bounds do not alter it.
        /// </summary>
        private IEnumerable<double> _exponentialDelayDataSet;
        /// <summary>
        /// Header map built once in the constructor and applied to every send; a Content-Type entry
        /// here replaces the content's own Content-Type.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<string>> _headerKeyValue;

        /// <summary>
        /// Gets or Sets Proxy Priority order to be used while attempting a HTTP Request
        /// </summary>
        public IEnumerable<ProxiesType> ProxiesOrder { get; set; }

        /// <summary>
        /// Read from ApplicationUtils in the constructor; when false the user-auth stage returns
        /// null without sending.
        /// </summary>
        public bool UserAuthProxiesEnabled { get; set; }

        /// <summary>
        /// Read from ApplicationUtils in the constructor; when false the computer-auth stage
        /// returns null without sending.
        /// </summary>
        public bool ComputerAuthProxiesEnabled { get; set; }

        /// <summary>
        /// Gets or Sets Custom Http/Https proxie list
        /// </summary>
        public IEnumerable<string> ProxiesEndpoint { get; set; }
        /// <summary>
        /// Used only when ProxiesOrder is null.
        /// </summary>
        private static readonly IEnumerable<ProxiesType> _defaultProxiesTypes = new[] { ProxiesType.All, ProxiesType.DirectNoProxy };


        private static readonly ILog Log = LogHelper.GetLogger(typeof(AbsNetworkClientProxy));

        /// <summary>
        /// Set on each HttpClient, so it bounds one send, not the whole call; a call can make many
        /// sends plus the round delays.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Read only when the delay table is first built; it is the delay before the second round.
        /// </summary>
        public TimeSpan MinExponentialDelay { get; set; } = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Read only when the delay table is first built; it is the delay before the last round
        /// when there are three or more rounds.
        /// </summary>
        public TimeSpan MaxExponentialDelay { get; set; } = TimeSpan.FromMinutes(3);
        /// <summary>
        /// Number of rounds over all proxy types, not extra tries: 1 gives a single round with no
        /// delay, and 0 sends nothing and returns null after the connectivity check.
        /// </summary>
        public uint RequestRetires { get; set; } = 1;
        /// <summary>
        /// Evaluated on every access, not cached.
        /// </summary>
        uint IWebAuthProxy.ActiveSessionId => CurrentUserUtils.GetActiveSessionId();
        /// <summary>
        /// Evaluated on every access, so under impersonation it returns the impersonated identity,
        /// which the log after impersonation relies on.
        /// </summary>
        WindowsIdentity IWebAuthProxy.CurrentWindowsIdentity => WindowsIdentity.GetCurrent();

        /// <summary>
        /// The same dictionary instance as the field, so a subclass changing it changes the headers
        /// of every later send.
        /// </summary>
        protected Dictionary<string, IEnumerable<string>> RequestHeaders => _headerKeyValue;


        /// <summary>
        /// Instantiate the proxy - Http Client.
        /// </summary>
        /// <param name="requestedHeaders">List of request headers as Key values.</param>
        protected internal AbsNetworkClientProxy(IEnumerable<RequestHeaderType> requestedHeaders)
        {
            // A null header list gives the single default Content-Type of application/json.
            _headerKeyValue = GetHttpRequestHeader(requestedHeaders);
            CheckAndSetProxyAuthStatus();
        }

        /// <summary>
        /// Instantiate the proxy - Http Client.
        /// </summary>
        /// <param name="rawRequestedHeaders">List of request headers as Key values.</param>
        protected internal AbsNetworkClientProxy(IEnumerable<RawRequestHeaderType> rawRequestedHeaders)
        {
            // A null raw list gives an empty map, so request content keeps its own Content-Type.
            _headerKeyValue = GetHttpRequestHeader(rawRequestedHeaders);
            CheckAndSetProxyAuthStatus();
        }

        /// <summary>
        /// The flags are read once here; later policy changes are only seen if the properties are
        /// set again.
        /// </summary>
        private void CheckAndSetProxyAuthStatus()
        {
            this.UserAuthProxiesEnabled = ApplicationUtils.IsUserAuthProxyEnabled();
            this.ComputerAuthProxiesEnabled = ApplicationUtils.IsComputerAuthProxyEnabled();
            Log.Info($"UserAuthProxiesEnabled :: {UserAuthProxiesEnabled}");
            Log.Info($"ComputerAuthProxiesEnabled :: {ComputerAuthProxiesEnabled}");
        }

        /// <summary>
        /// Looks up the active session id and asks for that session's user token; both are handed
        /// back even when the lookup result is false.
        /// </summary>
        bool IWebAuthProxy.GetWtsQueryToken(out uint activeSessionId, out SafeTokenHandle safeToken)
        {
            activeSessionId = CurrentUserUtils.GetActiveSessionId();
            return CurrentUserUtils.WTSQueryUserToken(activeSessionId, out safeToken);
        }

        /// <summary>
        /// The argument indexes the delay table; an index past its end yields 0. With
        /// RequestRetires 3 the table is {0, 60000, 180000}, so 2 gives 180000 ms. Convert.ToInt32
        /// rounds the double to the nearest integer.
        /// </summary>
        protected internal virtual int GetExponentialDuration(int failedAttempts)
        {
            _exponentialDelayDataSet = _exponentialDelayDataSet ?? ExponentialDelayDataSet();
            return Convert.ToInt32(_exponentialDelayDataSet.ElementAtOrDefault(failedAttempts));
        }

        /// <summary>
        /// Blocks the calling thread until the async version finishes, and rethrows its exceptions.
        /// </summary>
        protected internal HttpResponseMessage ExecuteHttpRequest(string endpointUrl, HttpMethod requestType, HttpContent requestContent, ISet<HttpStatusCode> acceptableStatusCodes = null)
        {
            return ExecuteHttpRequestAsync(endpointUrl, requestType, requestContent, acceptableStatusCodes).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends a HTTP Request based.
        /// </summary>
        /// <param name="endpointUrl">The HTTP/HTTPS url to be requested.</param>
        /// <param name="requestType">The HTTP request type.</param>
        /// <param name="requestContent">The HTTP request message Content.</param>
        /// <returns>(if request is successful), response status, content and other http properties</returns>
        public virtual async Task<HttpResponseMessage> ExecuteHttpRequestAsync(string endpointUrl, HttpMethod requestType, HttpContent requestContent, ISet<HttpStatusCode> acceptableStatusCodes = null)
        {
            // Recomputed on every call, so changes to ProxiesOrder between requests take effect.
            var proxiesOrder = SortProxiesOnPriority();
            Log.Info(SanitizeMessage($"{nameof(ExecuteHttpRequestAsync)} got called for :: {endpointUrl}"));
            // Fails before any delay or attempt, so nothing is collected and the exception reaches
            // the caller as it is.
            if (!NetWorkIdentifierUtils.Connected)
            {
                throw new InternetNotAvailableException($"Network not Available, unable to request endpoint '{endpointUrl}'");
            }

            var exceptions = new List<Exception>();
            for (var retryAttempt = 0; retryAttempt < RequestRetires; retryAttempt++)
            {
                foreach (var proxiesType in proxiesOrder)
                {
                    Log.Info($"Attempt '{retryAttempt + 1}'");
                    // The delay is waited for before every proxy type in a round, not once per
                    // round: with three rounds and the default order, round two waits 60 s before
                    // All and again 60 s before DirectNoProxy.
                    Task.Delay(GetExponentialDuration(retryAttempt)).Wait();
                    try
                    {
                        // A null result means that type produced no accepted response and threw
                        // nothing, so the next type is tried.
                        var response = await ExecuteHttpRequestAsync(proxiesType, endpointUrl, requestType, requestContent, acceptableStatusCodes);
                        if (response != null)
                        {
                            return response;
                        }
                    } catch (Exception exception)
                    {
                        exceptions.Add(exception);
                    }
                }
            }
            // Rejected responses leave no trace, so when every attempt returned a rejected
            // response without throwing, the caller gets null.
            if (exceptions.Count > 1)
            {
                throw new AggregateException("All Proxy Types and retry attempts failed", exceptions);
            }
            else if (exceptions.Count == 1)
            {
                throw exceptions[0];
            }
            return null;
        }

        /// <summary>
        /// Tries every proxy URL the helper returns for one proxy type, in order, and returns the
        /// first response the checker accepts.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteHttpRequestAsync(ProxiesType proxyType, string endpointUrl, HttpMethod requestType,
            HttpContent requestContent, ISet<HttpStatusCode> acceptableStatusCodes)
        {
            HttpResponseMessage httpResponse = null;
            var exceptions = new List<Exception>();
            var proxiesIterables = GetProxiesInstance(proxyType, endpointUrl);
            Func<HttpResponseMessage, bool> responseChecker;
            // Without a set, any non-null response other than 407 is accepted; with a set, only
            // its listed codes are. The same checker is handed to the auth stages.
            if (acceptableStatusCodes == null)
            {
                responseChecker = response => response != null && response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired;
            }
            else
            {
                responseChecker = response => response != null && acceptableStatusCodes.Contains(response.StatusCode);
            }
            foreach (var proxyEndpointUrl in proxiesIterables ?? Enumerable.Empty<string>())
            {
                // Null or empty entries are skipped without a send and without an error.
                if (string.IsNullOrEmpty(proxyEndpointUrl)) continue;

                // For DirectNoProxy the entry only drives the loop; each non-empty entry causes
                // one send straight to endpointUrl with no proxy.
                if (proxyType == ProxiesType.DirectNoProxy)
                {
                    Log.Info(SanitizeMessage($"Accessing '{endpointUrl}' direct url."));
                }
                else
                {
                    Log.Info(SanitizeMessage($"Accessing '{proxyEndpointUrl}' proxy url."));
                }


                try
                {

                    // The message is disposed after each entry; within one entry it is reused for
                    // every auth stage, which works because each send goes out as a clone.
                    using (var requestMessage = new HttpRequestMessage(requestType, endpointUrl))
                    {
                        if (proxyType == ProxiesType.DirectNoProxy)
                        {
                            Log.Info("Trying with Drirect No Proxy");
                            httpResponse =
                                await SendDataViaDirectHttpAsync(requestContent, requestMessage,
                                    endpointUrl);
                            Log.Info($"Response Status:: {httpResponse.StatusCode}");
                        }
                        else
                        {
                            Log.Info(SanitizeMessage($"Trying with Proxy:: {proxyEndpointUrl}"));
                            //to store Status code of Response
                            httpResponse = await
                                SendDataViaProxiesAsync(requestContent, requestMessage, proxyEndpointUrl, responseChecker);
                            // SendDataViaProxiesAsync returns null when no auth variant matched;
                            // the loop then moves on to the next proxy entry.
                            Log.Info($"Response Status:: {httpResponse?.StatusCode}");
                        }
                        Log.Info(SanitizeMessage($"'{proxyEndpointUrl}' :: '{httpResponse?.StatusCode}'"));
                        // A rejected response is dropped and the loop goes on to the next entry.
                        if (responseChecker.Invoke(httpResponse))
                        {
                            return httpResponse;
                        }
                    }
                }catch (Exception exception)
                {
                    exceptions.Add(exception);
                }
            }
            // Collected exceptions are thrown even when other entries returned rejected responses.
            if (exceptions.Count > 1)
            {
                throw new AggregateException($"All ExecuteHttpRequest methods failed for proxy type={proxyType}", exceptions);
            }
            else if (exceptions.Count == 1)
            {
                throw exceptions[0];
            }
            return null;
        }

        /// <summary>
        /// Returns calculated [Non-Decreasing and non-Zero] data set to be appended to previous delay in Retries attempts.<br/>
        /// e.g RequestRetries = 5 , MinExponentialDelay = 60 Seconds, MaxExponentialDelay = 180 seconds, then<br/>
        /// returns {
        ///     First Time = 0
        ///     Second Time = 60 Seconds,
        ///     Third Time = 120 Seconds,
        ///     Fourth Time = 150 Seconds,
        ///     Fifth Time = 180 Seconds
        /// }
        /// </summary>
        private IEnumerable<double> ExponentialDelayDataSet()
        {
            // One slot per round; slot 0 stays 0, so the first round never waits, and the loop
            // below runs only when there are two or more rounds.
            var delayArray = new double[(int)RequestRetires];
            // With 5 rounds, a 60 s minimum and a 180 s maximum, this yields {0, 60000, 120000,
            // 150000, 180000}, the values in the summary.
            for (var index = 1; index < delayArray.Length; index++)
            {
                double calculatedDelay;
                // Index 1 takes the minimum even when it is also the last index, so two rounds
                // give {0, 60000}.
                if (index == 1)
                {
                    calculatedDelay = MinExponentialDelay.TotalMilliseconds;
                }
                else if (index == delayArray.Length - 1)
                {
                    calculatedDelay = MaxExponentialDelay.TotalMilliseconds;
                }
                else
                {
                    // Halves the gap to the maximum: after 60000 comes (60000 + 180000) / 2 =
                    // 120000, then 150000.
                    calculatedDelay = (delayArray[index - 1] + MaxExponentialDelay.TotalMilliseconds) / 2;
                }

                // Math.Max keeps the table non-decreasing when the minimum exceeds the maximum:
                // Min 5 min, Max 3 min and 3 rounds give {0, 300000, 300000}.
                delayArray[index] = Math.Max(delayArray[index - 1], calculatedDelay);
            }
            return delayArray;
        }
        private IEnumerable<string> GetProxiesInstance(ProxiesType proxyType, string endpointUrl)
        {
            // DirectNoProxy and any type not listed fall to DefaultWebClientHelper.
            AbsProxiesEnableHelper absProxies = proxyType switch
            {
                ProxiesType.GPOEnabled => new GpoEnabledProxyHelper(endpointUrl),
                ProxiesType.UserIEEnabled => new UserIEEnabledProxyHelper(endpointUrl),
                ProxiesType.DaasEnabled => new DaasEnabledProxyHelper(endpointUrl),
                ProxiesType.All => new EnabledAllProxyHelper(endpointUrl),
                _ => new DefaultWebClientHelper(endpointUrl),
            };

            // A null list from GetProxies becomes an empty one, so the caller's loop then sends
            // nothing for that type.
            IEnumerable<string> proxiesIterables = absProxies?.GetProxies() ?? new List<string>();
            if (proxyType == ProxiesType.DirectNoProxy)
            {
                Log.Info(SanitizeMessage($"{absProxies.ProxiesType}, direct endpoint {string.Join(",", proxiesIterables)}"));
            }
            else
            {
                Log.Info(SanitizeMessage($"{absProxies.ProxiesType}, proxy list: {string.Join(",", proxiesIterables)}"));
            }

            return proxiesIterables;
        }
        /// <summary>
        /// Duplicates are dropped, All cuts the order down to {All, DirectNoProxy}, and
        /// DirectNoProxy is moved to the end and added there if it is absent.
        /// </summary>
        private List<ProxiesType> SortProxiesOnPriority()
        {
            var proxiesOrderList = ProxiesOrder?.ToList() ?? _defaultProxiesTypes.ToList();
            // Remove duplicates
            proxiesOrderList = proxiesOrderList.Distinct().ToList();
            // Only one "DirectNoProxy" should be allowed across all proxies Items.
            for (var i = 0; i < proxiesOrderList.Count; i++)
            {
                var item = proxiesOrderList[i];
                // All anywhere in the scan replaces the whole order, dropping every other type
                // that was asked for.
                if (item == ProxiesType.All)
                {
                    proxiesOrderList = new List<ProxiesType>(new[] { ProxiesType.All, ProxiesType.DirectNoProxy });
                    break;
                }
                // Swaps with the last item rather than shifting: {DirectNoProxy, GPOEnabled,
                // UserIEEnabled} becomes {UserIEEnabled, GPOEnabled, DirectNoProxy}.
                if (item == ProxiesType.DirectNoProxy)
                {
                    proxiesOrderList[i] = proxiesOrderList[proxiesOrderList.Count - 1];
                    proxiesOrderList[proxiesOrderList.Count - 1] = ProxiesType.DirectNoProxy;
                }
            }
            // Guarantees a direct fallback; an empty non-null ProxiesOrder yields just
            // {DirectNoProxy}.
            if (!proxiesOrderList.Contains(ProxiesType.DirectNoProxy))
            {
                proxiesOrderList.Add(ProxiesType.DirectNoProxy);
            }
            return proxiesOrderList;
        }
        /// <summary>
        /// Turns header enum values into HTTP header names mapped to their values.
        /// </summary>
        private Dictionary<string, IEnumerable<string>> GetHttpRequestHeader(IEnumerable<RequestHeaderType> requestedHeaders)
        {
            var returningDictionary = new Dictionary<string, IEnumerable<string>>();
            if (requestedHeaders == null)
            {
                var defaultHeader = new RequestHeaderType
                {
                    Name = HttpRequestHeader.ContentType,
                    Values = new[] { "application/json" }
                };
                requestedHeaders = new[] { defaultHeader };
            }

            foreach (var header in requestedHeaders)
            {
                // Null entries are skipped; an entry with null values throws instead.
                if (header != null)
                {
                    if (header.Values != null)
                    {
                        switch (header.Name)
                        {
                            case HttpRequestHeader.ContentType:
                                // Dictionary.Add throws ArgumentException when a header name
                                // appears twice in the list.
                                returningDictionary.Add("Content-Type", header.Values);
                                break;
                            case HttpRequestHeader.UserAgent:
                                returningDictionary.Add("User-Agent", header.Values);
                                break;
                            default:
                                // Other enum names are hyphenated between words, for example
                                // "Accept" or "Cache-Control".
                                returningDictionary.Add(System.Text.RegularExpressions.Regex.Replace(header.Name.ToString(), "(?<=.)([A-Z])", "-$1"), header.Values);
                                break;
                        }
                    }
                    else
                    {
                        throw new ArgumentNullException($"{header.Name} value cannot be Null.");
                    }
                }
            }
            return returningDictionary;
        }
        /// <summary>
        /// Uses each name's ToString as it is, with no hyphenation and no default header.
        /// </summary>
        private Dictionary<string, IEnumerable<string>> GetHttpRequestHeader(IEnumerable<RawRequestHeaderType> requestedHeaders)
        {
            var returningDictionary = new Dictionary<string, IEnumerable<string>>();
            if (requestedHeaders != null)
            {
                foreach (var header in requestedHeaders)
                {
                    if (header != null)
                    {
                        if (header.Values != null)
                        {
                            returningDictionary.Add(header.Name.ToString(), header.Values);
                        }
                        else
                        {
                            throw new ArgumentNullException(header.Name + " value cannot be Null.");
                        }
                    }
                }
            }
            return returningDictionary;
        }
        private void UpdateHeaderToClientRequest(HttpClient httpClient)
        {
            // TryAddWithoutValidation silently skips headers the client rejects. Content-Type is a
            // content header, so it is not applied at request level this way but on the content.
            foreach (var header in _headerKeyValue ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
        /// <summary>
        /// HttpClient refuses to send one HttpRequestMessage twice, so every send uses this clone.
        /// Method, URI, version, properties and headers are copied; the content is the same object,
        /// so callers put fresh content on the source first.
        /// </summary>
        private HttpRequestMessage CloneHttpRequestMessage(HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Content = request.Content,
                Version = request.Version
            };

            foreach (var prop in request.Properties)
            {
                clone.Properties.Add(prop);
            }

            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return clone;
        }
        /// <summary>
        /// Buffers the whole content into memory and copies its headers; null gives null. Being
        /// called per send, it needs requestContent to be readable more than once.
        /// </summary>
        private HttpContent CloneHttpContent(HttpContent content)
        {
            if (content == null) return null;

            var ms = new MemoryStream();
            // Blocks until the copy has finished.
            content.CopyToAsync(ms).Wait();
            // Rewinds the buffer so the new content is read from its start.
            ms.Position = 0;

            var clone = new StreamContent(ms);
            foreach (var header in content.Headers)
            {
                clone.Headers.Add(header.Key, header.Value);
            }
            return clone;
        }
        public string PrependHttpToUriIfNeeded(string proxyEndpointUrl)
        {
            if (!proxyEndpointUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                proxyEndpointUrl = proxyEndpointUrl.Insert(0, @"http://");
            }
            return proxyEndpointUrl;
        }

        /// <summary>
        /// Tries one proxy URL in three stages: plain proxy, user-auth, then computer-auth,
        /// stopping at the first accepted response.
        /// </summary>
        private async Task<HttpResponseMessage> SendDataViaProxiesAsync(HttpContent requestContent,
            HttpRequestMessage requestMessage, string proxyEndpointUrl, Func<HttpResponseMessage, bool> responseChecker)
        {
            proxyEndpointUrl = PrependHttpToUriIfNeeded(proxyEndpointUrl);

            var exceptions = new List<Exception>();
            HttpResponseMessage httpResponse;
            try
            {
                httpResponse = await SendDataViaProxyAsync(requestContent, requestMessage, proxyEndpointUrl);
                Log.Info($"Response Status:: {httpResponse.StatusCode}");
                if (responseChecker.Invoke(httpResponse))
                {
                    return httpResponse;
                }
            } catch (Exception exception)
            {
                Log.Error("Error occured while sending data via proxy");
                Log.Error(exception.Message);
                exceptions.Add(exception);
            }
            // Reached both when the plain stage threw and when it returned a rejected response
            // such as 407.
            try
            {
                Log.Info("Trying via SendDataViaUserAuthProxyAsync. ");
                httpResponse = await SendDataViaUserAuthProxyAsync(requestContent, requestMessage, proxyEndpointUrl);
                Log.Info($"Response Status:: {httpResponse?.StatusCode}");
                if (responseChecker.Invoke(httpResponse))
                {
                    return httpResponse;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error occured while sending data using User Auth-Proxy");
                Log.Error(exception.Message);
                exceptions.Add(exception);
            }
            try
            {
                Log.Info("Trying via SendDataViaComputerAuthProxyAsync. ");
                httpResponse = await SendDataViaComputerAuthProxyAsync(requestContent, requestMessage, proxyEndpointUrl);
                Log.Info($"Response Status:: {httpResponse?.StatusCode}");
                if (responseChecker.Invoke(httpResponse))
                {
                    return httpResponse;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error occured while sending data using Computer Auth-Proxy");
                Log.Error(exception.Message);
                exceptions.Add(exception);
            }
            // Any exception from a stage outranks a null result, even when another stage returned
            // a rejected response.
            if (exceptions.Count > 1)
            {
                throw new AggregateException("All SendDataViaProxy methods failed", exceptions);
            }
            else if (exceptions.Count == 1)
            {
                throw exceptions[0];
            }
            return null;
        }

        private async Task<HttpResponseMessage> SendDataViaUserAuthProxyAsync(HttpContent requestContent,
            HttpRequestMessage requestMessage, string endpointUrl)
        {
            Log.Info($"Use User-Auth-Proxy enabled status :: {UserAuthProxiesEnabled}");

            // A disabled mode returns null, which the caller's checker does not accept.
            if (!UserAuthProxiesEnabled)
            {
                Log.Warn($"Auth-Proxy not enabled.");
                return null;
            }

            // endpointUrl here is the proxy URL, not the requested endpoint.
            using (new WebProxyRequestHelper(this, endpointUrl, true))
            {
                // To impersonate, we need the current logged in user.
                return await WithUserImpersonation(this, true, requestMessage, requestContent, endpointUrl, useProxy: true);
            }
        }

        /// <summary>
        /// The default proxy saved just before CreateWebProxyInstance replaces it; this class only
        /// writes it there.
        /// </summary>
        internal IWebProxy PrevProxy { get; private set; }

        /// <summary>
        /// The proxy CreateWebProxyInstance last installed as the process default.
        /// </summary>
        internal IWebProxy CurrentProxy { get; private set; }

        private string GetCurrentLoggedinName(IWebAuthProxy authProxy)
        {
            // Gives an empty string when there is no proxy or identity, so the log lines never see
            // null.
            return authProxy?.CurrentWindowsIdentity?.Name ?? string.Empty;
        }

        /// <summary>
        /// When bypassAuth is true, the installed proxy carries the current context's default
        /// credentials; the send always goes through the default proxy.
        /// </summary>
        internal async Task<HttpResponseMessage> WithUserImpersonation(IWebAuthProxy authProxy, bool bypassAuth,
            HttpRequestMessage requestMessage, HttpContent requestContent, string endpoint, bool useProxy)
        {
            var currentUserName = GetCurrentLoggedinName(authProxy);
            Log.Info("Before User-Impersonation User Name : " + currentUserName);
            Log.Info($"Before User-Impersonation User Session Id : {authProxy.ActiveSessionId}");
            // A process not running as SYSTEM already is the user, so it sends as it is. Only the
            // SYSTEM path impersonates the session user before it sends.
            if (!authProxy.CurrentWindowsIdentity.IsSystem)
            {
                Log.Info("Application is running in user space, no User-Impersonation required.!!!");
                CreateWebProxyInstance(bypassAuth, endpoint);
                return await ProcessHttpRequestAsync(requestMessage, requestContent, endpoint, true);
            }
            else
            {
                // Fetches the token of the active session's user, which the SYSTEM process then
                // impersonates.
                if (authProxy.GetWtsQueryToken(out var activeSessionId, out var safeToken))
                {
                    Log.Info("Able to fetch WtsQueryToken");
                    Log.Info($"Active Session Id : {activeSessionId}");
                    using (safeToken)
                    {
                        // The handle is only valid while safeToken is undisposed, which the
                        // enclosing using ensures.
                        using (var newId = new WindowsIdentity(safeToken.DangerousGetHandle()))
                        {
                            using (newId.Impersonate())
                            {
                                Log.Info($"After User-Impersonation: " + GetCurrentLoggedinName(authProxy));
                                CreateWebProxyInstance(bypassAuth, endpoint);
                                // The send is waited for on this thread, not awaited, so that the
                                // impersonation is undone on the thread that began it.
                                return ProcessHttpRequestAsync(requestMessage, requestContent, endpoint, true).GetAwaiter().GetResult();
                            }
                        }
                    }
                }

                // Reached only when no token was obtained; the calling stage catches it as an
                // ordinary failure.
                throw new Exception("Unable to get 'WtsQueryToken' for current user.");
            }
        }

        private void CreateWebProxyInstance(bool bypassAuth, string endpoint)
        {
            // Builds a proxy for the given proxy URL; the IsBypassed result below is not used.
            IWebProxy webProxy = new WebProxy(endpoint);
            PrevProxy = WebRequest.DefaultWebProxy;
            webProxy.IsBypassed(new Uri(endpoint));
            Log.Info($"BypassAuth status :: {bypassAuth}");
            if (bypassAuth)
            {
                // DefaultCredentials are those of the current security context, so under
                // impersonation they belong to the impersonated user.
                webProxy.Credentials = CredentialCache.DefaultCredentials;
                Log.Info("Using Default Credentials..");
            }
            // This is process-wide state; ProcessHttpRequestAsync reads it right after, so it has
            // to be set before that call.
            WebRequest.DefaultWebProxy = webProxy;
            CurrentProxy = webProxy;
        }

        private async Task<HttpResponseMessage> SendDataViaComputerAuthProxyAsync(HttpContent requestContent,
            HttpRequestMessage requestMessage, string proxyEndpointUrl)
        {
            Log.Info($"Use Computer-Auth-Proxy enabled status :: {ComputerAuthProxiesEnabled}");

            if (!ComputerAuthProxiesEnabled)
            {
                Log.Warn($"Computer-Auth-Proxy not enabled");
                return null;
            }

            // The third argument is true here as in the user-auth stage, unlike the plain stage.
            using (var requestHelper = new WebProxyRequestHelper(this, proxyEndpointUrl, true))
            {
                requestHelper.WithComputerImpersonation();
                return await ProcessHttpRequestAsync(requestMessage, requestContent, proxyEndpointUrl, true)
                    .ConfigureAwait(false);
            }
        }

        private async Task<HttpResponseMessage> SendDataViaProxyAsync(HttpContent requestContent,
            HttpRequestMessage requestMessage, string proxyEndpointUrl)
        {
            Log.Info("Proxy: Trying via SendDataViaProxyAsync");

            requestMessage.Content = CloneHttpContent(requestContent);

            using (var requestHelper = new WebProxyRequestHelper(this, proxyEndpointUrl))
            {
                requestHelper.WithoutComputerImpersonation();
                return await ProcessHttpRequestAsync(requestMessage, requestContent, proxyEndpointUrl, true)
                    .ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Logs and rethrows the original exception, so the per-type loop collects it unchanged.
        /// </summary>
        private async Task<HttpResponseMessage> SendDataViaDirectHttpAsync(HttpContent requestContent,
            HttpRequestMessage requestMessage, string endpointUrl)
        {
            try
            {
                return await ProcessHttpRequestAsync(requestMessage, requestContent, endpointUrl, false);
            } catch (Exception exp)
            {
                Log.Error($"Error occured while sending data using Direct Http.");
                Log.Error(exp);
                throw;
            }
        }
            

        /// <summary>
        /// Sends one cloned request with a new HttpClient, through the current default proxy or
        /// with proxies disabled.
        /// </summary>
        private async
            Task<HttpResponseMessage>
            ProcessHttpRequestAsync(HttpRequestMessage requestMessage, HttpContent requestContent,
                string endpoint, bool useProxy)
        {
            if (NetWorkIdentifierUtils.Connected)
            {
                // A fresh buffered copy per send, since an earlier send may already have consumed
                // or disposed the previous content.
                requestMessage.Content = CloneHttpContent(requestContent);
                // Content-Type is a content header, so the requested one is set on the content.
                if (requestMessage.Content != null && _headerKeyValue.TryGetValue("Content-Type", out var contentType))
                {
                    requestMessage.Content.Headers.Remove("Content-Type");
                    requestMessage.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }

                HttpClient httpClient;

                if (useProxy)
                {
                    // The handler is given WebRequest.DefaultWebProxy, set just before; .NET
                    // Framework uses it anyway, while Mono's handler would otherwise ignore it.
                    httpClient = new HttpClient(new HttpClientHandler() { UseProxy = true, Proxy = WebRequest.DefaultWebProxy }, true);
                    try
                    {
                        // HttpClient only uses BaseAddress for relative request URIs; on this path
                        // it holds the proxy URL, while the request keeps its own URI.
                        httpClient.BaseAddress = new Uri(endpoint);
                        httpClient.Timeout = Timeout;
                        UpdateHeaderToClientRequest(httpClient);

                        // add TimeOut in HttpClient
                        Log.Info(SanitizeMessage($"BaseAddress :: '{httpClient.BaseAddress}' url."));
                        Log.Info($"Timeout :: '{httpClient.Timeout}'.");
                        return await httpClient.SendAsync(CloneHttpRequestMessage(requestMessage));
                    }
                    finally
                    {
                        httpClient?.Dispose();
                    }
                }
                else
                {
                    // Proxies are turned off on the handler, so the process default proxy is
                    // ignored here.
                    httpClient = new HttpClient(new HttpClientHandler() { UseProxy = false }, true);
                    try
                    {
                        httpClient.BaseAddress = new Uri(endpoint);
                        httpClient.Timeout = Timeout;
                        UpdateHeaderToClientRequest(httpClient);

                        // add TimeOut in HttpClient
                        Log.Info(SanitizeMessage($"BaseAddress :: '{httpClient.BaseAddress}' url."));
                        Log.Info($"Timeout :: '{httpClient.Timeout}'.");
                        return await httpClient.SendAsync(CloneHttpRequestMessage(requestMessage));
                    }
                    finally
                    {
                        httpClient?.Dispose();
                    }
                }
            }
            else
            {
                // Thrown inside an attempt, so the loops above collect it like any other send
                // failure.
                var connectivityErrorMessage = $"Network not Available Unable to request endpoint '{endpoint}'";
                Log.Error(SanitizeMessage(connectivityErrorMessage));

                throw new InternetNotAvailableException(connectivityErrorMessage);
            }
        }


    }

    /// <summary>
    /// Data holder whose setters are internal, so only code in this assembly fills it in.
    /// </summary>
    public class ProxyInformation
    {
        public PolicyEnum MethodType { get; internal set; }
        public List<string> ProxyEndpoints { get; internal set; }
        public string ProxyType { get; internal set; }
    }
}
