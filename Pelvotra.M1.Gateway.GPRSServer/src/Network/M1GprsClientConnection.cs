/*
 * Drives one device socket. An asynchronous receive loop hands each chunk to the server's
 * DataReceived event. While a firmware upload runs, each chunk is first read as a reply that can
 * trigger the next firmware packet. Sends are synchronous under a lock, and DataSent is reported
 * on a pool thread. Disconnect runs only once and raises the server's disconnection event, which
 * removes the connection from the server's lists. The upload state is shared between ContinueFW
 * and HandleUploadReply: cached packets, the last index sent and the counters of retries, "+++"
 * replies and other bytes. SendClientInformation writes a system log row through a new data
 * context.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Pelvotra.M1.Communication;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// One device connected to the GPRS server: receives its packets, sends commands and
    /// acknowledgements, uploads firmware in packets and records the connection in the system log.
    /// Firmware packets: "FW", packet number (2), packet count (2), data length (2), data (up to
    /// 512 bytes), CRC-16-CCITT of the data (2). The device asks for the next packet with
    /// "fw,next,&lt;number&gt;" (the count when it has all), answers "UCK" to have one sent again.
    /// </summary>
    public class M1GprsClientConnection
    {
        public const string UNKNOWN_REMOTE_ENDPOINT = "Unknown";
        public const int FW_PACKET_SIZE = 512;
        private const int MAX_UCK = 5;
        private const int MAX_PLUS_PLUS = 3;
        private const int MAX_NON_OTA_BYTES = 1024;
        private const int EVENT_CLIENT_INFORMATION = 2015;
        private static readonly Regex FwReply = new Regex(@"fw,\w+,(\d+)", RegexOptions.IgnoreCase);

        private readonly M1GprsServer _server;
        private readonly byte[] _buffer;
        private readonly object _sendLock = new object();
        private readonly string _remoteEndPoint;
        /// <summary>
        /// The last info text written to the log. An identical text is not written again.
        /// </summary>
        private string _lastClientInformation = string.Empty;

        private string _fwFile = string.Empty;
        /// <summary>
        /// Built on the first ContinueFW call and again whenever it is called with packet 0. Calls
        /// with other numbers reuse the cached packets, so the file is not read again.
        /// </summary>
        private byte[][] _fwPackets;
        /// <summary>
        /// The last packet sent. A "UCK" reply resends this packet.
        /// </summary>
        private int _fwIndex;
        private int _uckCount;
        private int _plusPlusCount;
        private int _nonOtaBytes;

        internal M1GprsClientConnection(Socket socket, M1GprsServer server, int bufferSize)
        {
            ConnectedSocket = socket;
            _server = server;
            _buffer = new byte[bufferSize];
            ID = Guid.NewGuid().ToString();
            SessionID = string.Empty;
            DetectedDeviceName = string.Empty;
            try
            {
                // RemoteEndPoint is read once here. If the socket cannot give it, "Unknown" is
                // used for the life of the connection.
                _remoteEndPoint = socket.RemoteEndPoint.ToString();
            }
            catch (Exception)
            {
                _remoteEndPoint = UNKNOWN_REMOTE_ENDPOINT;
            }
        }

        public string ID { get; private set; }

        public Socket ConnectedSocket { get; private set; }

        public string RemoteEndPoint
        {
            get { return _remoteEndPoint; }
        }

        /// <summary>The sender id of the device's packets, once one was read.</summary>
        public string SessionID { get; set; }

        public string DetectedDeviceName { get; set; }

        /// <summary>The device row found for this connection.</summary>
        public object DeviceIdentity { get; set; }

        public int InvalidDataCount { get; set; }

        public uint LastDiregardedMsgID { get; set; }

        public bool IsDisconnected { get; private set; }

        public bool IsForceDisconnected { get; set; }

        public bool IsLoggedAsDisconnected { get; set; }

        public bool IsSending { get; private set; }

        public bool IsUploadingFile { get; private set; }

        public bool IsMaxUCK
        {
            get { return _uckCount >= MAX_UCK; }
        }

        public bool IsMaxPlusPlus
        {
            get { return _plusPlusCount >= MAX_PLUS_PLUS; }
        }

        public bool IsMax_NonOtaBytes
        {
            // The test is strictly greater: 1024 stray bytes still pass, and 1025 trip it.
            get { return _nonOtaBytes > MAX_NON_OTA_BYTES; }
        }

        #region receiving

        internal void StartReceive()
        {
            try
            {
                ConnectedSocket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, OnReceive, null);
            }
            catch (Exception)
            {
                Disconnect();
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            int received;
            try
            {
                received = ConnectedSocket.EndReceive(ar);
            }
            catch (Exception)
            {
                Disconnect();
                return;
            }
            if (received <= 0)
            {
                Disconnect();
                return;
            }

            byte[] data = new byte[received];
            Array.Copy(_buffer, 0, data, 0, received);

            bool uploadFinished = false;
            if (IsUploadingFile)
            {
                // The reply is handled before listeners see it, so a requested packet is already
                // sent when DataReceived runs.
                uploadFinished = HandleUploadReply(data);
            }

            _server.RaiseDataReceived(this, new EAGprsClientDataReceivedEventArgs(data));

            if (uploadFinished)
            {
                // the device's last reply still counted as upload traffic
                IsUploadingFile = false;
            }

            // Once disconnected, no new receive is posted, which ends the loop.
            if (!IsDisconnected)
            {
                StartReceive();
            }
        }

        #endregion

        #region sending

        /// <summary>Sends the bytes; DataSent (or SendError) reports it with the given reference.</summary>
        public void StartSend(byte[] data, string guidReference)
        {
            var eds = new EAGprsClientDataSentEventArgs(data, guidReference);
            if (IsDisconnected || data == null)
            {
                // Null data or a closed connection gives SendError with the same reference, and
                // nothing is sent.
                _server.RaiseSendError(this, eds);
                return;
            }
            try
            {
                // This lock is shared with Disconnect, so Disconnect waits for a send in progress
                // to finish.
                lock (_sendLock)
                {
                    IsSending = true;
                    try
                    {
                        ConnectedSocket.Send(data);
                    }
                    finally
                    {
                        IsSending = false;
                    }
                }
            }
            catch (Exception)
            {
                _server.RaiseSendError(this, eds);
                // A failed send reports SendError before it disconnects, so the error comes before
                // the disconnection event.
                Disconnect();
                return;
            }
            // DataSent is raised on a pool thread, so the caller is not held up by handlers. Its
            // order relative to later events is not fixed.
            ThreadPool.QueueUserWorkItem(delegate { _server.RaiseDataSent(this, eds); });
        }

        /// <summary>Closes the connection from the server's side.</summary>
        public void CloseConnection()
        {
            // The flag is set before Disconnect raises the event, so disconnection handlers can
            // tell a server-side close apart.
            IsForceDisconnected = true;
            Disconnect();
        }

        internal void Disconnect()
        {
            // The check and the set happen under one lock, so of several concurrent callers only
            // one goes on. Any upload stops here.
            lock (_sendLock)
            {
                if (IsDisconnected)
                {
                    return;
                }
                IsDisconnected = true;
                IsUploadingFile = false;
            }
            try
            {
                // Shutdown and Close errors are ignored. The disconnection event is raised between
                // the two, while the socket is still open.
                ConnectedSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _server.RaiseDisconnected(this);
            try
            {
                ConnectedSocket.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region firmware upload

        public void SetFWFile(string path)
        {
            _fwFile = path ?? string.Empty;
        }

        public void UploadFWBeginning()
        {
            ContinueFW(0);
        }

        /// <summary>Sends the firmware from packet number (from 0) on.</summary>
        public void ContinueFW(int packetNumber)
        {
            // With no file the upload state is left as it was, and only a client error is
            // reported.
            if (_fwFile.Length == 0 || !File.Exists(_fwFile))
            {
                _server.RaiseClientError(this, RemoteEndPoint + " - no firmware file to upload");
                return;
            }
            if (_fwPackets == null || packetNumber == 0)
            {
                byte[] content = File.ReadAllBytes(_fwFile);
                // The count is the ceiling of the file length over 512. For example, 1300 bytes
                // give (1300+511)/512 = 3 packets of 512, 512 and 276 bytes. An empty file gives 0
                // packets, so any number is out of range below.
                int count = (content.Length + FW_PACKET_SIZE - 1) / FW_PACKET_SIZE;
                _fwPackets = new byte[count][];
                for (int i = 0; i < count; i++)
                {
                    int length = Math.Min(FW_PACKET_SIZE, content.Length - i * FW_PACKET_SIZE);
                    byte[] chunk = new byte[length];
                    Array.Copy(content, i * FW_PACKET_SIZE, chunk, 0, length);
                    _fwPackets[i] = BuildFWPacket(i, count, chunk);
                }
            }
            // Every call resets the three counters, so IsMaxUCK, IsMaxPlusPlus and
            // IsMax_NonOtaBytes count only from the latest start.
            _uckCount = 0;
            _plusPlusCount = 0;
            _nonOtaBytes = 0;
            // A negative number or one past the last packet ends the upload without sending
            // anything.
            if (packetNumber < 0 || packetNumber >= _fwPackets.Length)
            {
                IsUploadingFile = false;
                return;
            }
            IsUploadingFile = true;
            SendFWPacket(packetNumber);
        }

        private static byte[] BuildFWPacket(int number, int count, byte[] chunk)
        {
            // The packet is 8 header bytes, the data and a 2-byte CRC. For example, a 276-byte
            // chunk gives 286 bytes. The ushort casts keep only the low 16 bits, so more than
            // 65535 packets would wrap.
            byte[] packet = new byte[8 + chunk.Length + 2];
            packet[0] = (byte)'F';
            packet[1] = (byte)'W';
            Array.Copy(BitConverter.GetBytes((ushort)number), 0, packet, 2, 2);
            Array.Copy(BitConverter.GetBytes((ushort)count), 0, packet, 4, 2);
            Array.Copy(BitConverter.GetBytes((ushort)chunk.Length), 0, packet, 6, 2);
            Array.Copy(chunk, 0, packet, 8, chunk.Length);
            Array.Copy(new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksumBytes(chunk), 0, packet, 8 + chunk.Length, 2);
            return packet;
        }

        private void SendFWPacket(int number)
        {
            _fwIndex = number;
            StartSend(_fwPackets[number], string.Empty);
            // Progress is one-based: sending packet 0 of 3 reports 1 of 3. It is raised after the
            // send attempt, whether or not the send worked.
            _server.RaiseUploadProgress(this, new EAGprsUploadFileProgressChangedEventArgs(_fwPackets[number], number + 1, _fwPackets.Length));
        }

        /// <summary>Answers a device's reply during an upload; true when the device has every packet.</summary>
        private bool HandleUploadReply(byte[] data)
        {
            string text = Encoding.ASCII.GetString(data);
            MatchCollection requests = FwReply.Matches(text);
            // A firmware request takes precedence over "UCK", which takes precedence over "+++".
            // Anything else is counted as stray bytes.
            if (requests.Count > 0)
            {
                // replies that arrive together: the last one tells what the device still needs
                int number = int.Parse(requests[requests.Count - 1].Groups[1].Value);
                // When the device asks for a packet number equal to the count, it has every
                // packet. For example, with 3 packets, "fw,next,3" ends the upload.
                if (number >= _fwPackets.Length)
                {
                    return true;
                }
                SendFWPacket(number);
            }
            else if (text.Contains("UCK"))
            {
                // The counter is only counted here. This class acts on it only through IsMaxUCK.
                _uckCount++;
                SendFWPacket(_fwIndex);
            }
            else if (text.Contains("+++"))
            {
                _plusPlusCount++;
            }
            else
            {
                _nonOtaBytes += data.Length;
            }
            return false;
        }

        #endregion

        #region client information

        public void SendClientInformation(ref LINQ_SQL_CommunicationDataContext db)
        {
            // Same as the full overload, with errors not reported and the info type Device.
            SendClientInformation(ref db, false, EClientInfoType.Device, null);
        }

        public void SendClientInformation(ref LINQ_SQL_CommunicationDataContext db, bool logBytes, EClientInfoType infoType)
        {
            SendClientInformation(ref db, logBytes, infoType, null);
        }

        /// <summary>
        /// Records in the system log (event 2015, connection established) which address a device
        /// or unit speaks from, once for each new session or address.
        /// </summary>
        public void SendClientInformation(ref LINQ_SQL_CommunicationDataContext db, bool logBytes, EClientInfoType infoType, object device)
        {
            try
            {
                string session = SessionID ?? string.Empty;
                // With no session id yet, or no context, nothing is logged.
                if (session.Length == 0 || db == null)
                {
                    return;
                }
                string info = infoType.ToString() + " " + RemoteEndPoint + (DetectedDeviceName.Length > 0 ? " (" + DetectedDeviceName + ")" : string.Empty);
                if (info == _lastClientInformation)
                {
                    return;
                }

                string connectionString = db.Connection.ConnectionString;
                // The row is written through a new context built from the caller's connection
                // string, so the caller's context is not changed.
                using (var ctx = new LINQ_SQL_CommunicationDataContext(connectionString))
                {
                    var log = new SysLog();
                    log.EventID = EVENT_CLIENT_INFORMATION;
                    log.EventDateTime = DateTime.Now;
                    // The parameter keeps the last eight characters of the session. For example,
                    // "123456789012" gives "56789012".
                    log.Parameters = session.Length > 8 ? session.Substring(session.Length - 8) : session;
                    log.OtherInfo = info;
                    ctx.SysLogs.InsertOnSubmit(log);
                    ctx.SubmitChanges();
                }
                // This is updated only after a successful submit, so a failed write is tried again
                // on the next call.
                _lastClientInformation = info;
            }
            catch (Exception ex)
            {
                // Errors are reported only when logBytes is true. Otherwise they are ignored.
                if (logBytes)
                {
                    _server.RaiseClientError(this, "Unable to record client information. " + ex.Message);
                }
            }
        }

        #endregion
    }
}
