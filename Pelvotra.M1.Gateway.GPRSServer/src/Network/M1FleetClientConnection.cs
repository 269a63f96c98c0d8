/*
 * Wraps one socket of a fleet monitor. Asynchronous receives hand each chunk of bytes to
 * DataReceived and then post the next receive, so chunks reach the handler one at a time and in
 * order. StartSend writes synchronously and then raises DataSent. A socket error, or a receive of
 * zero bytes, ends in Close. After Close, StartSend does nothing.
 */
using System;
using System.Net.Sockets;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// A fleet monitor connected to the data forward port: its text commands ("cmd|...", "fw|...")
    /// come in through DataReceived, the server's notices ("con|...", "upg|...") go out with StartSend.
    /// </summary>
    public class M1FleetClientConnection
    {
        private readonly Socket _socket;
        /// <summary>
        /// One buffer is reused by every receive, so OnReceive copies each chunk out before the
        /// next receive can overwrite it.
        /// </summary>
        private readonly byte[] _buffer;
        /// <summary>
        /// Sends from different threads take this lock, so their bytes do not interleave on the
        /// stream.
        /// </summary>
        private readonly object _sendLock = new object();

        public event OnGprsClientDataReceived DataReceived;
        public event OnGprsClientDataSent DataSent;

        public M1FleetClientConnection(Socket socket, int bufferSize)
        {
            _socket = socket;
            _buffer = new byte[bufferSize];
        }

        public Socket ConnectedSocket
        {
            get { return _socket; }
        }

        public bool IsDisconnected { get; private set; }

        public void StartReceiveData()
        {
            try
            {
                _socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, OnReceive, null);
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            int received;
            try
            {
                received = _socket.EndReceive(ar);
            }
            catch (Exception)
            {
                Close();
                return;
            }
            // A receive of zero bytes means the peer closed its side of the connection.
            if (received <= 0)
            {
                Close();
                return;
            }

            byte[] data = new byte[received];
            Array.Copy(_buffer, 0, data, 0, received);
            try
            {
                OnGprsClientDataReceived handler = DataReceived;
                if (handler != null)
                {
                    // Handlers get a copy the size of what was received, not the whole buffer. For
                    // example, 12 bytes received give a 12-byte array.
                    handler(this, new EAGprsClientDataReceivedEventArgs(data));
                }
            }
            catch (Exception)
            {
                // a command that fails is dropped; the link stays open
            }
            // The next receive is posted only after the handler has returned. If Close already
            // ran, BeginReceive fails and the catch calls Close, which returns at once.
            StartReceiveData();
        }

        public void StartSend(byte[] data)
        {
            if (IsDisconnected)
            {
                // Data given after Close is dropped without raising any event.
                return;
            }
            try
            {
                lock (_sendLock)
                {
                    _socket.Send(data);
                }
                OnGprsClientDataSent handler = DataSent;
                if (handler != null)
                {
                    // DataSent carries an empty reference string. It is raised outside the lock,
                    // so a slow handler does not hold up other senders.
                    handler(this, new EAGprsClientDataSentEventArgs(data, string.Empty));
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            // The flag makes Close run only once: later calls return here, and so do the Close
            // calls that follow a failed receive or send on a closed socket.
            if (IsDisconnected)
            {
                return;
            }
            IsDisconnected = true;
            try
            {
                _socket.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
