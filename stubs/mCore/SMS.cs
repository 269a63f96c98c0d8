// Stand-in for the commercial mCore SMS library (not available here): own code written from the
// project's callers (CommController, TMGateway), only the members they use. It talks to a
// GSM modem with plain text-mode AT commands over System.IO.Ports.SerialPort.
//
// AT commands sent (each terminated by CR "\r"), and the replies expected (lines ending CR LF;
// every command ends with a final "OK", or "ERROR" / "+CME ERROR: <n>" / "+CMS ERROR: <n>"):
//   AT                        -> OK                          (is a modem there?)
//   ATE0                      -> OK                          (echo off; echoed lines are ignored anyway)
//   AT+CMGF=1                 -> OK                          (text mode)
//   AT+CGMI                   -> <manufacturer> OK
//   AT+CGMM                   -> <model> OK
//   AT+CGSN                   -> <IMEI> OK
//   AT+CIMI                   -> <IMSI> OK                   (an ERROR leaves it empty)
//   AT+CNUM                   -> [+CNUM: "<name>","<own number>",<type>] OK   (optional line)
//   AT+CNMI=2,1,0,0,0         -> OK                          (new-message indications on)
//   AT+CPMS="ME","ME","ME"    -> [+CPMS: ...] OK             (message storage, SetMessageMemory)
//   AT+CMGL="ALL"             -> per message: +CMGL: <index>,"<stat>","<sender>",[<alpha>],"<yy/MM/dd,HH:mm:ss+zz>"
//                                then the text on the next line(s); finally OK
//   AT+CMGD=<index>           -> OK                          (delete a message read)
//   AT+CMGS="<destination>"   -> the prompt "> "; then the text followed by Ctrl-Z (0x1A)
//                                -> +CMGS: <reference> OK
// Unsolicited lines (e.g. +CMTI: "ME",<index>) are ignored; the inbox is polled with AT+CMGL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace mCore
{
    /// <summary>Line speed; any value the modem supports can be cast to it, e.g. (BaudRate)115200.</summary>
    public enum BaudRate
    {
    }

    public enum DataBits
    {
        Data8 = 8,
        EIGHTBITS = 8,
    }

    public enum StopBits
    {
        StopBits1 = 1,
        ONE = 1,
    }

    public enum Parity
    {
        None = 0,
        NO_PARITY = 0,
    }

    public enum FlowControl
    {
        None = 0,
    }

    /// <summary>Message storage, named as in AT+CPMS.</summary>
    public enum MessageMemory
    {
        ME,
    }

    /// <summary>A message read from the modem's storage.</summary>
    public class SMSMessage
    {
        public int Index { get; internal set; }
        public string Status { get; internal set; }
        public string Sender { get; internal set; }
        /// <summary>Service-centre time stamp as the modem gave it.</summary>
        public string TimeStampRFC { get; internal set; }
        public DateTime? TimeStamp { get; internal set; }
        /// <summary>Time zone of the time stamp, in quarter hours.</summary>
        public int? TimeZone { get; internal set; }
        public string Message { get; internal set; }
    }

    public class QueueSMSSendingEventArgs : EventArgs
    {
        public QueueSMSSendingEventArgs(string sQueueMessageKey, string sDestination, string sMessage)
        {
            QueueMessageKey = sQueueMessageKey;
            DestinationNumber = sDestination;
            Message = sMessage;
        }
        public string QueueMessageKey { get; private set; }
        public string DestinationNumber { get; private set; }
        public string Message { get; private set; }
    }

    public class QueueSMSSentEventArgs : EventArgs
    {
        public QueueSMSSentEventArgs(string sQueueMessageKey, string sDestination, long nErrorCode, string sErrorDescription)
        {
            QueueMessageKey = sQueueMessageKey;
            DestinationNumber = sDestination;
            ErrorCode = nErrorCode;
            ErrorDescription = sErrorDescription;
        }
        public string QueueMessageKey { get; private set; }
        public string DestinationNumber { get; private set; }
        /// <summary>0 when the modem accepted the message; 4001 when it answered with an error, 4002 when it did not answer.</summary>
        public long ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }
    }

    public delegate void QueueSMSSendingEventHandler(object sender, QueueSMSSendingEventArgs e);
    public delegate void QueueSMSSentEventHandler(object sender, QueueSMSSentEventArgs e);

    /// <summary>An AT command the modem answered with an error, or did not answer.</summary>
    public class ModemException : Exception
    {
        public ModemException(string sMessage, long nErrorCode) : base(sMessage) { ErrorCode = nErrorCode; }
        public long ErrorCode { get; private set; }
    }

    /// <summary>One GSM modem on a serial port.</summary>
    public class SMS : IDisposable
    {
        private const long ErrorModemError = 4001;
        private const long ErrorNoResponse = 4002;
        // Milliseconds to wait for the final reply of a command.
        private const int Timeout = 3000;
        // Milliseconds a queued message waits before it is sent.
        private const int QueueHold = 1000;

        private readonly object _lock = new object();
        private readonly Queue<string[]> _queue = new Queue<string[]>();
        private SerialPort _port;
        private Thread _sender;
        private volatile bool _connected;

        public SMS()
        {
            BaudRate = (BaudRate)115200;
            DataBits = DataBits.Data8;
            StopBits = StopBits.StopBits1;
            Parity = Parity.None;
            FlowControl = FlowControl.None;
        }

        public string Port { get; set; }
        public BaudRate BaudRate { get; set; }
        public DataBits DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
        public FlowControl FlowControl { get; set; }


        public event QueueSMSSendingEventHandler QueueSMSSending;
        public event QueueSMSSentEventHandler QueueSMSSent;

        /// <summary>Opens the port and checks that a modem answers; sets echo off and text mode.</summary>
        public void Connect()
        {
            _port = new SerialPort(Port, (int)BaudRate, System.IO.Ports.Parity.None, (int)DataBits, System.IO.Ports.StopBits.One);
            _port.Handshake = Handshake.None;
            _port.ReadTimeout = 500;
            _port.WriteTimeout = Timeout;
            _port.Encoding = Encoding.GetEncoding("ISO-8859-1");
            _port.Open();
            try
            {
                Execute("AT");
                Execute("ATE0");
                Execute("AT+CMGF=1");
            }
            catch
            {
                Close();
                throw;
            }
            _connected = true;
            _sender = new Thread(SendLoop) { IsBackground = true, Name = "mCore " + Port };
            _sender.Start();
        }

        public void Disconnect()
        {
            _connected = false;
            lock (_queue) Monitor.PulseAll(_queue);
            Close();
        }

        public void Dispose()
        {
            Disconnect();
        }

        public string Manufacturer { get { return Single("AT+CGMI"); } }
        public string Model { get { return Single("AT+CGMM"); } }
        public string IMEI { get { return Single("AT+CGSN"); } }

        public string IMSI
        {
            get
            {
                try { return Single("AT+CIMI"); }
                catch (ModemException) { return string.Empty; }
            }
        }

        /// <summary>The modem's own number (AT+CNUM), empty when the SIM does not hold it.</summary>
        public string OwnNumber
        {
            get
            {
                try
                {
                    foreach (string sLine in Execute("AT+CNUM"))
                    {
                        if (sLine.StartsWith("+CNUM:"))
                        {
                            string[] arrFields = SplitFields(sLine.Substring(6));
                            if (arrFields.Length > 1) return arrFields[1];
                        }
                    }
                }
                catch (ModemException) { }
                return string.Empty;
            }
        }

        /// <summary>Turns on the indications of new messages (AT+CNMI); false when the modem refuses.</summary>
        public bool SetNewMessageIndication()
        {
            try
            {
                Execute("AT+CNMI=2,1,0,0,0");
                return true;
            }
            catch (ModemException)
            {
                return false;
            }
        }

        /// <summary>Selects the storage messages are read from and received into (AT+CPMS).</summary>
        public MessageMemory MessageMemory
        {
            set
            {
                string sMem = value.ToString();
                Execute("AT+CPMS=\"" + sMem + "\",\"" + sMem + "\",\"" + sMem + "\"");
            }
        }

        /// <summary>Reads every message in storage (AT+CMGL="ALL").</summary>
        public List<SMSMessage> ReadMessages()
        {
            List<SMSMessage> lstMessages = new List<SMSMessage>();
            SMSMessage current = null;
            foreach (string sLine in Execute("AT+CMGL=\"ALL\""))
            {
                if (sLine.StartsWith("+CMGL:"))
                {
                    string[] f = SplitFields(sLine.Substring(6));
                    current = new SMSMessage();
                    current.Index = int.Parse(f[0].Trim(), CultureInfo.InvariantCulture);
                    current.Status = f.Length > 1 ? f[1] : string.Empty;
                    current.Sender = f.Length > 2 ? f[2] : string.Empty;
                    if (f.Length > 4)
                    {
                        current.TimeStampRFC = f[4];
                        DateTime dt;
                        int nZone;
                        if (ParseTimeStamp(f[4], out dt, out nZone))
                        {
                            current.TimeStamp = dt;
                            current.TimeZone = nZone;
                        }
                    }
                    current.Message = null;
                    lstMessages.Add(current);
                }
                else if (current != null)
                {
                    current.Message = current.Message == null ? sLine : current.Message + "\n" + sLine;
                }
            }
            foreach (SMSMessage m in lstMessages)
            {
                if (m.Message == null) m.Message = string.Empty;
            }
            return lstMessages;
        }

        /// <summary>Deletes one message from storage (AT+CMGD).</summary>
        public void DeleteMessage(int nIndex)
        {
            Execute("AT+CMGD=" + nIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Queues a message for sending; returns its queue key. QueueSMSSending and
        /// QueueSMSSent are raised with that key when it goes out.</summary>
        public string SendSMSAsync(string sDestination, string sMessage)
        {
            if (!_connected) throw new InvalidOperationException("The modem on " + Port + " is not connected.");
            string sKey = Guid.NewGuid().ToString();
            lock (_queue)
            {
                _queue.Enqueue(new string[] { sKey, sDestination, sMessage, DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture) });
                Monitor.PulseAll(_queue);
            }
            return sKey;
        }

        private void SendLoop()
        {
            while (_connected)
            {
                string[] item;
                lock (_queue)
                {
                    while (_connected && _queue.Count == 0) Monitor.Wait(_queue, 1000);
                    if (!_connected) return;
                    // A queued message is held for QueueHold ms, so that the caller has stored
                    // its queue key before the sent event reports it.
                    TimeSpan tsHeld = DateTime.UtcNow - new DateTime(long.Parse(_queue.Peek()[3], CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    if (tsHeld.TotalMilliseconds < QueueHold)
                    {
                        Monitor.Wait(_queue, Math.Max(1, QueueHold - (int)tsHeld.TotalMilliseconds));
                        continue;
                    }
                    item = _queue.Dequeue();
                }
                QueueSMSSendingEventHandler sending = QueueSMSSending;
                if (sending != null) sending(this, new QueueSMSSendingEventArgs(item[0], item[1], item[2]));
                long nError = 0;
                string sError = string.Empty;
                try
                {
                    SendText(item[1], item[2]);
                }
                catch (ModemException ex)
                {
                    nError = ex.ErrorCode;
                    sError = ex.Message;
                }
                catch (Exception ex)
                {
                    nError = ErrorNoResponse;
                    sError = ex.Message;
                }
                QueueSMSSentEventHandler sent = QueueSMSSent;
                if (sent != null) sent(this, new QueueSMSSentEventArgs(item[0], item[1], nError, sError));
            }
        }

        private void SendText(string sDestination, string sMessage)
        {
            lock (_lock)
            {
                _port.DiscardInBuffer();
                _port.Write("AT+CMGS=\"" + sDestination + "\"\r");
                StringBuilder sb = new StringBuilder();
                if (!WaitFor(sb, s => s.Contains(">"), Timeout))
                    throw new ModemException("No prompt for the message text. " + sb.ToString().Trim(), ErrorModemError);
                _port.Write(sMessage + "\u001A");
                sb.Length = 0;
                if (!WaitFor(sb, IsFinal, Math.Max(Timeout, 30000)))
                    throw new ModemException("The modem did not confirm the message.", ErrorNoResponse);
                CheckFinal(sb.ToString(), "AT+CMGS");
            }
        }

        /// <summary>Sends one command and returns its reply lines without echo and final result.</summary>
        private List<string> Execute(string sCommand)
        {
            lock (_lock)
            {
                if (_port == null || !_port.IsOpen) throw new ModemException("The port is closed.", ErrorNoResponse);
                _port.DiscardInBuffer();
                _port.Write(sCommand + "\r");
                StringBuilder sb = new StringBuilder();
                if (!WaitFor(sb, IsFinal, Timeout))
                    throw new ModemException("No response to " + sCommand + " on " + Port + ".", ErrorNoResponse);
                return CheckFinal(sb.ToString(), sCommand);
            }
        }

        private string Single(string sCommand)
        {
            foreach (string sLine in Execute(sCommand))
            {
                if (sLine.Length > 0) return sLine;
            }
            return string.Empty;
        }

        private static List<string> CheckFinal(string sReply, string sCommand)
        {
            List<string> lstLines = new List<string>();
            foreach (string s in sReply.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sLine = s.Trim();
                if (sLine.Length == 0 || sLine == sCommand) continue;
                if (sLine == "OK") return lstLines;
                if (sLine == "ERROR" || sLine.StartsWith("+CME ERROR") || sLine.StartsWith("+CMS ERROR"))
                    throw new ModemException(sCommand + ": " + sLine, ErrorModemError);
                lstLines.Add(sLine);
            }
            return lstLines;
        }

        private static bool IsFinal(string sReply)
        {
            foreach (string s in sReply.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sLine = s.Trim();
                if (sLine == "OK" || sLine == "ERROR" || sLine.StartsWith("+CME ERROR") || sLine.StartsWith("+CMS ERROR"))
                    return sReply.EndsWith("\n") || sReply.EndsWith("\r");
            }
            return false;
        }

        private bool WaitFor(StringBuilder sb, Func<string, bool> done, int nTimeout)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeout);
            while (DateTime.Now < dtEnd)
            {
                if (_port.BytesToRead > 0)
                {
                    sb.Append(_port.ReadExisting());
                    if (done(sb.ToString())) return true;
                }
                else
                {
                    Thread.Sleep(20);
                }
            }
            return done(sb.ToString());
        }

        private void Close()
        {
            lock (_lock)
            {
                try
                {
                    if (_port != null && _port.IsOpen) _port.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>Splits comma-separated fields, keeping commas inside quotes, and unquotes them.</summary>
        private static string[] SplitFields(string s)
        {
            List<string> lst = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool bQuoted = false;
            foreach (char c in s)
            {
                if (c == '"') bQuoted = !bQuoted;
                else if (c == ',' && !bQuoted) { lst.Add(sb.ToString().Trim()); sb.Length = 0; }
                else sb.Append(c);
            }
            lst.Add(sb.ToString().Trim());
            return lst.ToArray();
        }

        /// <summary>Parses "yy/MM/dd,HH:mm:ss+zz" (zz in quarter hours).</summary>
        private static bool ParseTimeStamp(string s, out DateTime dt, out int nZone)
        {
            nZone = 0;
            string sTime = s;
            int nSign = Math.Max(s.LastIndexOf('+'), s.LastIndexOf('-'));
            if (nSign > 8)
            {
                int.TryParse(s.Substring(nSign), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nZone);
                sTime = s.Substring(0, nSign);
            }
            return DateTime.TryParseExact(sTime, "yy/MM/dd,HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }
    }
}
