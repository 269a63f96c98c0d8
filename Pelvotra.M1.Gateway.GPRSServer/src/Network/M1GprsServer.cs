/*
 * Listens for device connections on one TCP endpoint. Each accepted socket becomes a connection
 * that is counted and kept in an internal list. GprsClientAccepted is raised before its receive
 * loop starts. The connections call back into the Raise methods. These forward to the public
 * events and turn handler exceptions into client errors, so a failing handler does not break a
 * connection's loop. Disconnection removes a connection from both the internal list and
 * ClientConnections. Stop clears IsListening before it closes the listener, so no further accept
 * is posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// The TCP listener the devices connect to. It accepts connections and raises the events of its
    /// connections; ClientConnections lists the connections whose device is known (the service adds
    /// them once a packet names the sender).
    /// </summary>
    public class M1GprsServer
    {
        /// <summary>
        /// These counters are process-wide, shared by all server instances, and only incremented,
        /// with Interlocked.
        /// </summary>
        public static int GPRSSERVER_CONNECTION_COUNT = 0;
        public static int GPRSSERVER_DISCONNECTION_COUNT = 0;

        private const int RECEIVE_BUFFER_SIZE = 8192;

        private readonly IPEndPoint _endPoint;
        private Socket _listener;
        /// <summary>
        /// Holds every open connection, so Stop can close them. It is locked on the list itself.
        /// ClientConnections is filled by others and is locked the same way on removal.
        /// </summary>
        private readonly List<M1GprsClientConnection> _accepted = new List<M1GprsClientConnection>();

        public event OnGprsStarted GprsStarted;
        public event OnGprsStartError GprsStartError;
        public event OnGprsClientError GprsClientError;
        public event OnGprsClientConnectionAccepted GprsClientAccepted;
        public event OnGprsClientDataReceived GprsClientDataReceived;
        public event OnGprsClientDisconnected GprsClientDisconnected;
        public event OnGprsClientDataSent GprsClientDataSent;
        public event OnGprsClientDataSendError GprsClientSendError;
        public event OnGprsFileUploadProgressChanged GprsClientFileUploadProgressChanged;

        public M1GprsServer(string ipAddress, int port)
        {
            // IPAddress.Parse throws on an address it cannot read, so a bad address fails here and
            // not in Start.
            _endPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            // The backlog is read only by Start, so a change has to come before Start.
            BackLog = 10;
            ClientConnections = new List<M1GprsClientConnection>();
        }

        public M1GprsServer(int port)
        {
            _endPoint = new IPEndPoint(IPAddress.Any, port);
            BackLog = 10;
            ClientConnections = new List<M1GprsClientConnection>();
        }

        /// <summary>Length of the queue of connections waiting to be accepted.</summary>
        public int BackLog { get; set; }

        public List<M1GprsClientConnection> ClientConnections { get; private set; }

        public bool IsListening { get; private set; }

        public void Start()
        {
            try
            {
                _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _listener.Bind(_endPoint);
                _listener.Listen(BackLog);
                // IsListening is set before the first accept is posted, because OnAccept posts the
                // next accept only while it is true.
                IsListening = true;
                _listener.BeginAccept(OnAccept, null);
            }
            catch (Exception ex)
            {
                IsListening = false;
                try
                {
                    // The listener may be bound or not when an error happens. Any error from
                    // closing it is ignored.
                    _listener.Close();
                }
                catch (Exception)
                {
                }
                // reported from another thread: the handler may wait and start again
                OnGprsStartError handler = GprsStartError;
                if (handler != null)
                {
                    // The start error is raised on a pool thread, so Start returns before the
                    // handler runs.
                    ThreadPool.QueueUserWorkItem(delegate { handler(this, new EAGprsStartErrorEventArgs(ex.Message)); });
                }
                return;
            }

            OnGprsStarted started = GprsStarted;
            if (started != null)
            {
                // GprsStarted is raised on the caller's thread, only when binding and listening
                // worked.
                started(this);
            }
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            // IsListening is cleared first, so the OnAccept that fails when the listener closes
            // does not post another accept.
            IsListening = false;
            try
            {
                _listener.Close();
            }
            catch (Exception)
            {
            }
            M1GprsClientConnection[] open;
            lock (_accepted)
            {
                // Iterates over a copy, because each CloseConnection ends in RaiseDisconnected,
                // which removes the connection from _accepted under the same lock.
                open = _accepted.ToArray();
            }
            foreach (M1GprsClientConnection c in open)
            {
                c.CloseConnection();
            }
        }

        public void DisconnectClient(M1GprsClientConnection connection)
        {
            if (connection != null)
            {
                // A null connection is ignored.
                connection.CloseConnection();
            }
        }

        private void OnAccept(IAsyncResult ar)
        {
            Socket socket;
            try
            {
                socket = _listener.EndAccept(ar);
            }
            catch (Exception)
            {
                // listener closed
                return;
            }
            finally
            {
                // The finally also runs after the return in the catch, so a single failed accept
                // does not stop listening while IsListening is true.
                if (IsListening)
                {
                    try
                    {
                        _listener.BeginAccept(OnAccept, null);
                    }
                    catch (Exception ex)
                    {
                        RaiseClientError(this, "Unable to accept connections. " + ex.Message);
                    }
                }
            }

            var connection = new M1GprsClientConnection(socket, this, RECEIVE_BUFFER_SIZE);
            Interlocked.Increment(ref GPRSSERVER_CONNECTION_COUNT);
            lock (_accepted)
            {
                _accepted.Add(connection);
            }
            try
            {
                OnGprsClientConnectionAccepted handler = GprsClientAccepted;
                if (handler != null)
                {
                    // The accepted handler runs before StartReceive, so no data event for this
                    // connection can come before it. A handler exception is reported, and the
                    // connection still starts receiving.
                    handler(this, new EAGprsClientAcceptedEventArgs(connection));
                }
            }
            catch (Exception ex)
            {
                RaiseClientError(connection, ex.Message);
            }
            connection.StartReceive();
        }

        internal void RaiseDataReceived(M1GprsClientConnection connection, EAGprsClientDataReceivedEventArgs edr)
        {
            try
            {
                OnGprsClientDataReceived handler = GprsClientDataReceived;
                if (handler != null)
                {
                    // Runs on the connection's receive thread. The next receive is posted only
                    // after this returns.
                    handler(connection, edr);
                }
            }
            catch (Exception ex)
            {
                RaiseClientError(connection, ex.Message);
            }
        }

        internal void RaiseDisconnected(M1GprsClientConnection connection)
        {
            Interlocked.Increment(ref GPRSSERVER_DISCONNECTION_COUNT);
            lock (_accepted)
            {
                // The connection is removed from both lists before the handler runs, so the
                // handler no longer finds it there.
                _accepted.Remove(connection);
            }
            lock (ClientConnections)
            {
                ClientConnections.Remove(connection);
            }
            try
            {
                OnGprsClientDisconnected handler = GprsClientDisconnected;
                if (handler != null)
                {
                    handler(connection);
                }
            }
            catch (Exception ex)
            {
                RaiseClientError(connection, ex.Message);
            }
        }

        internal void RaiseDataSent(M1GprsClientConnection connection, EAGprsClientDataSentEventArgs eds)
        {
            try
            {
                OnGprsClientDataSent handler = GprsClientDataSent;
                if (handler != null)
                {
                    handler(connection, eds);
                }
            }
            catch (Exception ex)
            {
                RaiseClientError(connection, ex.Message);
            }
        }

        /// <summary>
        /// Handler exceptions are dropped here and not passed to RaiseClientError.
        /// </summary>
        internal void RaiseSendError(M1GprsClientConnection connection, EAGprsClientDataSentEventArgs eds)
        {
            try
            {
                OnGprsClientDataSendError handler = GprsClientSendError;
                if (handler != null)
                {
                    handler(connection, eds);
                }
            }
            catch (Exception)
            {
            }
        }

        internal void RaiseUploadProgress(M1GprsClientConnection connection, EAGprsUploadFileProgressChangedEventArgs pea)
        {
            try
            {
                OnGprsFileUploadProgressChanged handler = GprsClientFileUploadProgressChanged;
                if (handler != null)
                {
                    handler(connection, pea);
                }
            }
            catch (Exception ex)
            {
                // A failing progress handler does not stop the upload.
                RaiseClientError(connection, ex.Message);
            }
        }

        internal void RaiseClientError(object sender, string description)
        {
            // Exceptions from the error handler itself are dropped, since reporting them here
            // would call this method again.
            try
            {
                OnGprsClientError handler = GprsClientError;
                if (handler != null)
                {
                    handler(sender, description);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
