/*
 * Installs a WebProxy for one endpoint as the process-wide WebRequest.DefaultWebProxy and puts the
 * previous one back on Dispose. Callers should wrap it in a using block and call one With method
 * inside. WithUserImpersonation, in a SYSTEM process, creates the proxy while impersonating the
 * active session's user through the token from IWebAuthProxy. WithComputerImpersonation requires
 * SYSTEM and creates it directly, and WithoutComputerImpersonation skips identity checks. With
 * byPassAuth set, the proxy carries the default credentials.
 */
using System;
using System.Net;
using System.Security.Principal;
using IXVEVO.NetworkProxy.Utils;

using log4net;

namespace IXVEVO.NetworkProxy.Helper
{
    sealed class WebProxyRequestHelper : IDisposable
    {
        private static readonly ILog Log;

        /// <summary>
        /// Null until a With method runs, so disposing before then sets the default proxy to null.
        /// </summary>
        internal IWebProxy PrevProxy { get; private set; }

        internal IWebProxy CurrentProxy { get; private set; }

        private readonly IWebAuthProxy _authProxy;

        private readonly bool _byPassAuth;

        readonly string _endpoint = string.Empty;

        static WebProxyRequestHelper() => Log = LogHelper.GetLogger(typeof(WebProxyRequestHelper));

        /// <summary>
        /// Defaults byPassAuth to false, so the proxy gets no credentials.
        /// </summary>
        internal WebProxyRequestHelper(IWebAuthProxy authProxyHelper, String endpoint) : this(authProxyHelper, endpoint, false)
        {
        }

        internal WebProxyRequestHelper(IWebAuthProxy authProxyHelper, String endpoint, bool byPassAuth)
        {
            _authProxy = authProxyHelper;
            _endpoint = endpoint;
            _byPassAuth = byPassAuth;
        }

        internal void WithUserImpersonation()
        {
            var currentLoggedIn = GetCurrentLoggedinName();

            Log.Info("Before User-Impersonation User Name : " + currentLoggedIn);
            Log.Info($"Before User-Impersonation User Session Id : {_authProxy.ActiveSessionId}");

            // Only a SYSTEM process impersonates. A user process already runs as the user and
            // creates the proxy directly.
            if (_authProxy.CurrentWindowsIdentity.IsSystem)
            {
                if (_authProxy.GetWtsQueryToken(out var activeSessionId, out var safeToken))
                {
                    Log.Info("Able to fetch WtsQueryToken");
                    Log.Info($"Active Session Id : {activeSessionId}");

                    // The impersonation context is disposed first, then the identity, then the
                    // token handle. Impersonation has therefore ended before the name is logged
                    // again.
                    using (safeToken)
                    {
                        Log.Info($"Value of Windows NT token: {safeToken.DangerousGetHandle()}");

                        using (WindowsIdentity identity = new WindowsIdentity(safeToken.DangerousGetHandle()))
                        {
                            Log.Info("Running for NET_FRAMEWORK");

                            using (var impersonationContext = identity.Impersonate())
                            {
                                CreateWebProxyInstance(_byPassAuth);
                            }

                            Log.Info("After User-Impersonation: " + GetCurrentLoggedinName());
                        }
                    }
                }
                else
                {
                    // Without a token, no proxy is installed and PrevProxy stays unset.
                    throw new Exception("Unable to get 'WtsQueryToken' for current user.");
                }
            }
            else
            {
                Log.Info("Application is running in user space, no User-Impersonation required.!!!");
                CreateWebProxyInstance(_byPassAuth);
            }
        }

        internal void WithComputerImpersonation()
        {
            // The opposite rule to user mode: a process not running as SYSTEM gets
            // NotSupportedException here.
            if (_authProxy.CurrentWindowsIdentity.IsSystem)
            {
                Log.Info("Application is running in System space, no Computer-Impersonation required.!!!");
                CreateWebProxyInstance(_byPassAuth);
            }
            else
            {
                throw new NotSupportedException(
                    $"Computer-Impersonation is not supported for application running in user space.");
            }
        }

        internal void WithoutComputerImpersonation()
        {
            CreateWebProxyInstance(_byPassAuth);
        }

        /// <summary>
        /// Restores whatever default was captured. See PrevProxy for the case where no With method
        /// ran.
        /// </summary>
        public void Dispose() => WebRequest.DefaultWebProxy = PrevProxy;

        private void CreateWebProxyInstance(bool bypassAuth)
        {
            Log.Info("Using NET_FRAMEWORK");
            IWebProxy proxy = new WebProxy(_endpoint);

            // Captured on every call. A second With call on the same instance therefore saves the
            // proxy set by the first, and Dispose restores that one.
            PrevProxy = WebRequest.DefaultWebProxy;
            // new Uri throws UriFormatException if the endpoint is not an absolute URI, and this
            // happens before the default proxy is replaced.
            proxy.IsBypassed(new Uri(_endpoint));

            Log.Info($"BypassAuth status :: {bypassAuth}");

            if (bypassAuth)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
                Log.Info($"Using Default Credentials..");
            }

            // Process-wide: every WebRequest made on any thread uses this proxy until Dispose.
            WebRequest.DefaultWebProxy = proxy;
            CurrentProxy = proxy;
        }

        /// <summary>
        /// A null provider or identity gives an empty string, so the logging calls do not fail
        /// here.
        /// </summary>
        private string GetCurrentLoggedinName() => _authProxy?.CurrentWindowsIdentity?.Name ?? String.Empty;

    }
}
