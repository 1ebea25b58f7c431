/*
 * Wraps one SignalR hub connection and keeps it up. Connect replaces any previous connection,
 * saves the URL, creates the proxy for the hub name given at construction, and lets the subclass
 * register handlers through SetupCallback before Start. When the connection closes or Connect
 * throws, a five-second timer calls Connect again with the saved URL until an attempt goes
 * through. Disconnect ends this for good.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.AspNet.SignalR.Client;

namespace Garlatix.AmcManager.Service.Hubs
{
    public abstract class BaseHubClient
    {
        /// <summary>
        /// Delay in milliseconds before each reconnect attempt.
        /// </summary>
        private const int TimerInterval = 5000;

        private string _hubName;
        private string _url;
        private HubConnection _connection;
        private IHubProxy _proxy;
        private System.Timers.Timer _reConnectTimer;

        /// <summary>
        /// Null until the first Connect and replaced on every reconnect, so a reference kept
        /// elsewhere can go stale.
        /// </summary>
        protected IHubProxy Proxy => _proxy;

        public BaseHubClient(string hubName)
        {
            _hubName = hubName;
            // System.Timers.Timer repeats by default; onElapsedEvent stops it so that each arming
            // gives only one attempt.
            _reConnectTimer = new System.Timers.Timer(TimerInterval);
            _reConnectTimer.Elapsed += onElapsedEvent;
        }

        protected bool Connect(string url)
        {
            _url = url;
            try
            {
                if(_connection != null)
                {
                    DisposeConnection();
                }
                DebugLog.Output("Connect to {0}", url);
                _connection = new HubConnection(url);
                _connection.Closed += _connection_Closed;
                _proxy = _connection.CreateHubProxy(_hubName);
                DebugLog.Output("Create {0}Hub", _hubName);
                // Handlers are registered before Start, because the SignalR client only picks up
                // subscriptions made before the connection starts.
                SetupCallback(_proxy);
                // Start returns a task that is not awaited, so Connect returns true before the
                // connection is actually up.
                _connection.Start();
            }
            catch(Exception ex)
            {
                DebugLog.Output(ex.StackTrace);
                ReConnect();
                return false;
            }
            return true;
        }

        private void ReConnect()
        {
            // A retry that is already pending is left alone, so several closes in a row arm only
            // one attempt.
            if(!_reConnectTimer.Enabled)
            {
                DebugLog.Output("{0} : Try reconnect", GetType());
                _reConnectTimer.Start();
            }
            else
            {
                DebugLog.Output("{0} : ReconnectTimer is running", GetType());
            }
        }

        /// <summary>
        /// Ends for good: no retry is pending or armed afterwards (a new client connects again).
        /// </summary>
        protected void Disconnect()
        {
            _reConnectTimer.Dispose();
            DisposeConnection();
        }

        protected abstract void SetupCallback(IHubProxy proxy);

        /// <summary>
        /// Calls the hub method (by default the caller's member name). While the connection is not
        /// up the proxy throws; that is only logged, so the caller's job goes on.
        /// </summary>
        protected void Invoke([CallerMemberName] string method = null, params object[] args)
        {
            try
            {
                _proxy.Invoke(method, args);
            }
            catch(Exception ex)
            {
                DebugLog.Output("{0} : {1} not sent: {2}", GetType(), method, ex.Message);
            }
        }

        private void DisposeConnection()
        {
            if(_connection != null)
            {
                // Stopping raises Closed, which must not arm a retry for a connection let go on purpose.
                _connection.Closed -= _connection_Closed;
                _connection.Stop();
                _connection.Dispose();
                _connection = null;
            }
        }

        private void _connection_Closed()
        {
            DebugLog.Output("{0} : Connection closed", GetType());
            ReConnect();
        }

        private void onElapsedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            DebugLog.Output("{0} : Timer elapsed. try connect", GetType());
            // Stopping before Connect matters: if this attempt throws, ReConnect sees the timer
            // disabled and arms it again, which gives a retry every five seconds.
            _reConnectTimer.Stop();
            Connect(_url);
        }
    }
}
