/*
 * Keeps one shared SignalR hub connection with four hub proxies, which Connect builds when none
 * exists. Register and UnRegister turn a hub name into a server method name and send it through
 * Invoke, which connects first and queues any call that throws. The queue is replayed in order
 * after a successful start and on each Reconnected event, and it is cleared when the connection is
 * dismissed. State changes from the connection are copied into ConnectionState and raised again
 * through OnConnectionStateChanged.
 */
namespace Lanrinex.Support
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR.Client;
    using Newtonsoft.Json.Linq;
    using Services;
    using Xamarin.Forms;

    /// <summary>
    /// Provides access to SignalR via a singleton.
    /// </summary>
    public static class SignalRClient
    {
        /// <summary>
        /// The connection.
        /// </summary>
        private static HubConnection _connection;

        /// <summary>
        /// The proxy.
        /// </summary>
        private static IHubProxy _proxy;

        /// <summary>
        /// The transport connection timeout.
        /// </summary>
        private static TimeSpan? _transportConnectionTimeout;
        /// <summary>
        /// Calls that failed wait here and are replayed in arrival order.
        /// </summary>
        private static Queue<FailedInvoke> _queue = new Queue<FailedInvoke>();

        /// <summary>
        /// Each value gets one proxy in Connect and one register/unregister pair in GetMethodName.
        /// </summary>
        public enum HubName
        {
            Board,
            Project,
            Company,
            UserCompany
        }

        private static int _secondsToReconnect = 5;
        private static SimpleTimer _timer;

        /// <summary>
        /// The endpoint uri.
        /// </summary>
        private static string _endpointUri => LanrinexConfiguration.SIGNALR_URL;
        /// <summary>
        /// Holds one proxy per HubName for the connection Connect last built.
        /// </summary>
        private static Dictionary<HubName, IHubProxy> _lanrinexHubs = new Dictionary<HubName, IHubProxy>();

        private static int _retries = 0;

        private static List<int> _ids;

        /// <summary>
        /// Connect with the specified endpoint and hub.
        /// </summary>
        /// <returns>True if connection is possible; False if something went wrong.</returns>
        public static async Task<bool> Connect()
        {
            // While a connection object exists this returns false at once, so Invoke and
            // UnRegister can call it before every send without building a second connection.
            try
            {
                if (_connection != null)
                {
                    return false;
                }

                _connection = new HubConnection(_endpointUri);
                // These handlers are detached again in DismissCurrentConnection before the
                // connection is disposed.
                _connection.Reconnected += OnReconnectedHandler;
                _connection.StateChanged += OnConnectionStateChangedHandler;
                // The library default timeout stays in force unless a value was set.
                if (_transportConnectionTimeout.HasValue)
                {
                    _connection.TransportConnectTimeout = _transportConnectionTimeout.Value;
                }

                // Dictionary.Add throws on a duplicate key, and entries from an earlier connection
                // are still here, so the clear must come first.
                _lanrinexHubs.Clear();

                _lanrinexHubs.Add(HubName.Board, _connection.CreateHubProxy("ProjectBoardHub"));
                _lanrinexHubs.Add(HubName.Project, _connection.CreateHubProxy("ProjectHub"));
                _lanrinexHubs.Add(HubName.Company, _connection.CreateHubProxy("CompanyHub"));
                _lanrinexHubs.Add(HubName.UserCompany, _connection.CreateHubProxy("UserCompanyHub"));

                if (_connection.State != ConnectionState.Disconnected)
                {
                    return false;
                }

                // ProcessInvokeQueue sends nothing unless ConnectionState, which the StateChanged
                // handler sets, reads Connected.
                await _connection.Start();

                if (_queue != null)
                {
                    await ProcessInvokeQueue();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user as a message and are not rethrown.
                var navigationService = new NavigationService();
                navigationService.DisplayMessage(ex.Message);
                // A start that failed leaves no usable connection, so it is dismissed and the next
                // call builds a new one. A failed replay keeps the started connection.
                if (_connection?.State != ConnectionState.Connected)
                {
                    DismissCurrentConnection();
                    return false;
                }
            }

            // The result is true after a fresh start, and also after a failed replay on a
            // connection that did start.
            return true;
        }

        /// <summary>
        /// Maps the hub and direction to the server method: for example (false, Project) gives
        /// "UnregisterFromProject" and (true, Board) gives "RegisterForBoard". A value outside the
        /// enum gives an empty string.
        /// </summary>
        private static string GetMethodName(bool register, HubName hubName)
        {
            var methodName = string.Empty;
            switch (hubName)
            {
                case HubName.Board:
                    methodName = register ? "RegisterForBoard" : "UnregisterFromBoard";
                    break;
                case HubName.Project:
                    methodName = register ? "RegisterForProject" : "UnregisterFromProject";
                    break;
                case HubName.Company:
                    methodName = register ? "RegisterForCompany" : "UnregisterFromCompany";
                    break;
                case HubName.UserCompany:
                    methodName = register
                        ? "RegisterForUserCompany"
                        : "UnregisterFromUserCompany";
                    break;
                default:
                    methodName = string.Empty;
                    break;
            }

            return methodName;
        }

        public static List<int> Ids
        {
            get
            {
                return _ids ?? new List<int>();
            }
            set
            {
            }
        }

        /// <summary>
        /// Register the specified hubName, id and username.
        /// </summary>
        /// <param name="hubName">Hub name.</param>
        /// <param name="username">Username.</param>
        /// <param name="id">Identifier.</param>
        public static async Task Register(HubName hubName, string username, int id)
        {
            if (!Ids.Contains(id))
            {
                // This may block while a first connection is built; if no proxy exists for the
                // hub, nothing is sent.
                var proxy = GetLanrinexHub(hubName);

                if (proxy != null)
                {
                    Ids.Add(id);
                    await Invoke(proxy, GetMethodName(true, hubName), id, username);
                }
            }
        }

        /// <summary>
        /// Items are dequeued before they are sent, so if a replayed call throws, that call is
        /// dropped, the loop stops, and the later items stay queued for the next replay.
        /// </summary>
        public static async Task ProcessInvokeQueue()
        {
            if (_queue.Count > 0 && ConnectionState == ConnectionState.Connected)
            {
                while (_queue.Count > 0)
                {
                    var invoke = _queue.Dequeue();
                    await invoke.HubProxy.Invoke(invoke.MethodName, invoke.Args);
                }
            }
        }

        public static event Action<StateChange> OnConnectionStateChanged;

        /// <summary>
        /// Handlers of the library's Reconnected event must match its void signature, so this is
        /// async void and its replay is not awaited by anyone.
        /// </summary>
        public static async void OnReconnectedHandler()
        {
            if (_queue != null)
            {
                await ProcessInvokeQueue();
            }
        }

        /// <summary>
        /// ConnectionState is updated before subscribers are told, so they read the new state
        /// inside their callbacks.
        /// </summary>
        public static void OnConnectionStateChangedHandler(StateChange change)
        {
            ConnectionState = change.NewState;
            OnConnectionStateChanged?.Invoke(change);
        }

        public static ConnectionState ConnectionState { get; private set; } = ConnectionState.Disconnected;

        /// <summary>
        /// If there is no connection, this blocks the calling thread until Connect finishes. For a
        /// missing key, SingleOrDefault yields a default pair whose Value is null.
        /// </summary>
        public static IHubProxy GetLanrinexHub(HubName hubName)
        {
            if (_connection == null)
            {
                Task.Run(async () => { await Connect(); }).Wait();
            }
            return _lanrinexHubs.SingleOrDefault(x => x.Key == hubName).Value;
        }

        /// <summary>
        /// Any exception from the send is swallowed and the call is queued instead. Its queued form
        /// is replayed by the next Connect that starts a connection, or on reconnect.
        /// </summary>
        public static async Task Invoke(IHubProxy hubProxy, string method, params object[] args)
        {
            await Connect();
            try
            {
                await hubProxy.Invoke(method, args);
            }
            catch (InvalidOperationException)
            {
                // This is to retry on failed connection
                _queue?.Enqueue(new FailedInvoke(hubProxy, method, args));
            }
            catch (Exception)
            {
                _queue?.Enqueue(new FailedInvoke(hubProxy, method, args));
            }
        }

        public static async Task UnRegister(HubName hubname, int id)
        {
            await Connect();
            if (!Ids.Contains(id))
            {
                var proxy = GetLanrinexHub(hubname);

                if (proxy != null)
                {
                    Ids.Remove(id);
                    // Unlike Register, only the id is sent to the server.
                    await Invoke(proxy, GetMethodName(false, hubname), id);
                }
            }
        }

        /// <summary>
        /// Stops the timer before the connection is torn down.
        /// </summary>
        public static void Disconnect()
        {
            _timer?.Stop();
            DismissCurrentConnection();
            _proxy = null;
        }

        /// <summary>
        /// Subscribers get a Disconnected change built from the current state, because once the
        /// handlers are detached the connection can no longer report it.
        /// </summary>
        public static void DismissCurrentConnection()
        {
            if (_connection == null)
            {
                return;
            }

            OnConnectionStateChanged?.Invoke(new StateChange(_connection.State, ConnectionState.Disconnected));

            _connection.StateChanged -= OnConnectionStateChangedHandler;
            _connection.Reconnected -= OnReconnectedHandler;

            // _connection is nulled at once so the next Connect builds a new connection while the
            // old one is still being disposed.
            var connectionToDispose = _connection;
            _connection = null;
            // Calls queued on this connection's proxies cannot be replayed on the next one.
            _queue.Clear();

            // Disposal runs on a thread-pool task that nobody awaits, so the caller returns
            // without waiting for it.
            Task.Run(() => connectionToDispose.Dispose());
        }
    }

    /// <summary>
    /// Holds the proxy, method name and arguments of a failed call so ProcessInvokeQueue can resend
    /// it unchanged.
    /// </summary>
    internal class FailedInvoke
    {
        public string MethodName { get; }
        public object[] Args { get; }
        public IHubProxy HubProxy { get; }

        public FailedInvoke(IHubProxy hubproxy, string methodName, params object[] args)
        {
            MethodName = methodName;
            Args = args;
            HubProxy = hubproxy;
        }
    }
}
