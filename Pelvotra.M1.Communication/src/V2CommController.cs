/*
 * Drives one GSM modem with the project's own text-mode AT commands over a serial port (the same
 * command set the mCore stand-in sends; see stubs/mCore/SMS.cs): finds and reports the modem, then
 * a worker reads the inbox every "modeminboxread" seconds (each message is raised, then deleted),
 * sends the queued outbox messages and watches for modem silence ("timeoutminutesnomsg" minutes
 * without a received message).
 */
namespace Pelvotra.M1.Communication
{
   using System;
   using System.Collections.Generic;
   using System.Configuration;
   using System.Globalization;
   using System.IO;
   using System.IO.Ports;
   using System.Text;
   using System.Threading;

   public class V2CommController : IDisposable
   {
      /// <summary>
      /// These codes go into ModemDetectErrorEventArgs and MessageSentEventArgs: 4001 when the
      /// modem replied with an error or the port failed, and 4002 when nothing came back in time.
      /// </summary>
      private const int c_ERROR_MODEM = 4001;
      private const int c_ERROR_NORESPONSE = 4002;
      /// <summary>
      /// A queued message waits at least this many milliseconds before SendQueued will take it.
      /// </summary>
      private const int c_QUEUE_HOLD_MS = 1000;

      private readonly string sPort;
      private readonly int nBaudRate;
      private readonly int nDataBits;
      private readonly int nReadTimeout;
      private readonly int nWriteTimeout;
      /// <summary>
      /// Guards objPort and each command-and-reply exchange, so the worker thread and
      /// InitializeModem or Dispose on another thread never interleave on the port.
      /// </summary>
      private readonly object objPortLock = new object();
      /// <summary>
      /// The outbox, stamped with each message's queue time; it is guarded by locking the list
      /// itself and taken oldest first.
      /// </summary>
      private readonly List<KeyValuePair<DateTime, OutboundSMS>> lstQueue = new List<KeyValuePair<DateTime, OutboundSMS>>();
      private SerialPort objPort;
      /// <summary>
      /// InitializeModem, Dispose and a failing worker each raise this. A worker loops only while
      /// it still equals the value the worker started with, so a restart or dispose stops the old
      /// worker at its next check.
      /// </summary>
      private int nGeneration;
      /// <summary>
      /// Limits OnNoMsgReceivedTimeout to one raise per initialization; InitializeModem clears it.
      /// </summary>
      private bool bNoMsgTimeoutRaised;

      public event DModemDetectionError ModemDetectionError;
      public event DModemDetectionError ModemDisconnectionError;
      public event LogATSent ATCommandSent;
      public event LogATReceived ATResponseReceived;
      public event DModemFound ModemFound;
      public event DNewMessageReceived NewMessageReceived;
      public event DOutboxSending MessageSending;
      public event DOutboxSent MessageSent;
      public event DCommmTimeOutNoResponse OnNoResponse;
      public event DCommmTimeOutNoResponse OnNoMsgReceivedTimeout;
      public event DCommmGeneralError OnModemError;

      /// <param name="sPortName">Serial port of the modem.</param>
      /// <param name="nBaud">Line speed.</param>
      /// <param name="nBits">Data bits.</param>
      /// <param name="nReadTimeoutMs">Milliseconds to wait for the reply to a command.</param>
      /// <param name="nWriteTimeoutMs">Milliseconds a write to the port may take.</param>
      public V2CommController(string sPortName, int nBaud, int nBits, int nReadTimeoutMs, int nWriteTimeoutMs)
      {
         sPort = sPortName;
         nBaudRate = nBaud;
         nDataBits = nBits;
         nReadTimeout = nReadTimeoutMs;
         nWriteTimeout = nWriteTimeoutMs;
         // Starts the silence clock at construction, so the no-message check counts from now.
         LastMsgReceivedTimeStamp = DateTime.Now;
      }

      public string Port { get { return sPort; } }

      /// <summary>How many times InitializeModem has run.</summary>
      public int InitCount { get; private set; }

      /// <summary>When the last message came in; set by the server as it processes one.</summary>
      public DateTime LastMsgReceivedTimeStamp { get; set; }

      /// <summary>Raise ATCommandSent and ATResponseReceived for the AT traffic.</summary>
      public bool LogEnabled { get; set; }

      /// <summary>The modem found on the port, as it reported itself.</summary>
      public Modem AttachedModem { get; private set; }

      /// <summary>
      /// Opens the port, checks a modem answers, reads its identity and reports it with ModemFound,
      /// then starts the worker. A port with no modem raises ModemDetectionError and returns false.
      /// </summary>
      public bool InitializeModem()
      {
         InitCount++;
         // The generation is raised before the port closes. An old worker whose next port access
         // fails then sees it is out of date and exits without raising events.
         int nMyGeneration = Interlocked.Increment(ref nGeneration);
         ClosePort();

         try
         {
            lock (objPortLock)
            {
               // Parity, stop bits and handshake are fixed at none, one and none; only the port,
               // speed and data bits come from the constructor.
               objPort = new SerialPort(sPort, nBaudRate, Parity.None, nDataBits, StopBits.One);
               objPort.Handshake = Handshake.None;
               objPort.ReadTimeout = nReadTimeout;
               objPort.WriteTimeout = nWriteTimeout;
               // ISO-8859-1 maps each byte to one char, so bytes pass through reads and writes one
               // to one.
               objPort.Encoding = Encoding.GetEncoding("ISO-8859-1");
               objPort.Open();
            }

            List<string> lstReply = null;
            // Makes up to three plain AT probes; Command returns null on silence or an error
            // reply, so the loop ends at the first probe that gets OK.
            for (int i = 0; i < 3 && lstReply == null; i++)
            {
               lstReply = Command("AT", nReadTimeout);
            }
            if (lstReply == null)
               throw new IOException("No modem answers on " + sPort + ".");

            // First echo off, then text mode. Expect throws if either fails, and the catch below
            // then reports the port as having no working modem.
            Expect("ATE0");
            Expect("AT+CMGF=1");

            Modem objModem = new Modem();
            objModem.Manufacturer = FirstLine(Expect("AT+CGMI"));
            objModem.Model = FirstLine(Expect("AT+CGMM"));
            objModem.IMEI = FirstLine(Expect("AT+CGSN"));
            // IMSI and own number are optional: where the modem refuses them, Command gives null
            // and the fields become empty strings.
            List<string> lstIMSI = Command("AT+CIMI", nReadTimeout);
            objModem.IMSI = lstIMSI == null ? string.Empty : FirstLine(lstIMSI);
            objModem.CurrentMobileNo = OwnNumber(Command("AT+CNUM", nReadTimeout));
            objModem.Port = sPort;
            objModem.BaudRate = nBaudRate;
            objModem.Databits = nDataBits;
            objModem.Active = true;
            // Sets how new messages are indicated. The reply is not checked; received messages
            // come in through the periodic inbox read either way.
            Command("AT+CNMI=2,1,0,0,0", nReadTimeout);
            AttachedModem = objModem;
         }
         catch (Exception ex)
         {
            // Every failure during detection closes the port and is reported with 4002, whatever
            // its cause.
            ClosePort();
            if (ModemDetectionError != null)
               ModemDetectionError(this, new ModemDetectErrorEventArgs(sPort, ex.Message, c_ERROR_NORESPONSE));
            return false;
         }

         // Raised outside the try, so an exception from a ModemFound handler goes to the caller
         // and the worker is never started.
         if (ModemFound != null)
            ModemFound(this, new ModemFoundEventArgs(AttachedModem));

         LastMsgReceivedTimeStamp = DateTime.Now;
         bNoMsgTimeoutRaised = false;
         // A background thread does not keep the process alive; it carries the generation of this
         // initialization.
         new Thread(() => Work(nMyGeneration)) { IsBackground = true, Name = "V2CommController " + sPort }.Start();
         return true;
      }

      /// <summary>Queues the message for sending; returns the queue reference MessageSent carries.</summary>
      public string SendMessageToQueue(OutboundSMS smsMessage)
      {
         // Only the destination and text are copied into a fresh entity, so the worker never
         // touches the caller's object; callers match MessageSent back to their row by the
         // returned QueueRef.
         OutboundSMS smsQueued = new OutboundSMS();
         smsQueued.QueueRef = Guid.NewGuid().ToString();
         smsQueued.Destination = smsMessage.Destination;
         smsQueued.MessageText = smsMessage.MessageText;
         lock (lstQueue)
         {
            lstQueue.Add(new KeyValuePair<DateTime, OutboundSMS>(DateTime.Now, smsQueued));
         }
         return smsQueued.QueueRef;
      }

      public void Dispose()
      {
         // Raising the generation stops the worker at its next check; InitializeModem can open the
         // port again afterwards.
         Interlocked.Increment(ref nGeneration);
         ClosePort();
      }

      private void Work(int nMyGeneration)
      {
         // Read once per worker, with a default of 10 seconds; values below 1 are treated as 1
         // when the next read is scheduled.
         int nInterval = ReadSetting("modeminboxread", 10);
         // Starting at now makes the first inbox read happen on the first pass.
         DateTime dtNextRead = DateTime.Now;
         while (nMyGeneration == nGeneration)
         {
            try
            {
               if (DateTime.Now >= dtNextRead)
               {
                  ReadInbox();
                  dtNextRead = DateTime.Now.AddSeconds(Math.Max(1, nInterval));
               }
               SendQueued(nMyGeneration);
               CheckNoMessageTimeout();
            }
            catch (TimeoutException)
            {
               // A worker that is no longer current exits quietly. The current worker marks itself
               // out of date and raises OnNoResponse, but leaves the port open. The
               // TimeoutException comes from Expect when the modem stays silent.
               if (nMyGeneration != nGeneration)
                  return;
               Interlocked.Increment(ref nGeneration);
               if (OnNoResponse != null)
                  OnNoResponse(this);
               return;
            }
            catch (Exception ex)
            {
               if (nMyGeneration != nGeneration)
                  return;
               Interlocked.Increment(ref nGeneration);
               ClosePort();
               // Port-level failures count as a disconnection with 4001. Anything else, such as
               // InvalidDataException from an ERROR reply or a FormatException while parsing, goes
               // to OnModemError.
               if (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
               {
                  if (ModemDisconnectionError != null)
                     ModemDisconnectionError(this, new ModemDetectErrorEventArgs(sPort, ex.Message, c_ERROR_MODEM));
               }
               else if (OnModemError != null)
               {
                  OnModemError(this, ex);
               }
               return;
            }
            // Every pass ends with a 200 ms pause, which sets how quickly newly queued messages
            // are noticed.
            Thread.Sleep(200);
         }
      }

      private void ReadInbox()
      {
         // Parallel lists: lstUnread[i] is the unread flag of lstReceived[i].
         List<InboundSMS> lstReceived = new List<InboundSMS>();
         List<bool> lstUnread = new List<bool>();
         InboundSMS current = null;
         // Each "+CMGL:" header starts a message, with the index in f[0], status in f[1], sender
         // in f[2] and timestamp in f[4]. The lines that follow, up to the next header, are that
         // message's text, joined with "\n".
         foreach (string sLine in Expect("AT+CMGL=\"ALL\""))
         {
            if (sLine.StartsWith("+CMGL:"))
            {
               string[] f = SplitFields(sLine.Substring(6));
               current = new InboundSMS();
               // A malformed index makes int.Parse throw, which ends the worker through
               // OnModemError.
               current.MessageNumber = int.Parse(f[0], CultureInfo.InvariantCulture);
               current.Sender = f.Length > 2 ? f[2] : string.Empty;
               if (f.Length > 4)
               {
                  current.TimeStampRFC = f[4];
                  SetTimeStamp(current, f[4]);
               }
               current.TotalParts = 1;
               lstReceived.Add(current);
               lstUnread.Add(f.Length > 1 && f[1] == "REC UNREAD");
            }
            else if (current != null)
            {
               // Lines has already trimmed every line and dropped empty ones, so the text is
               // rebuilt from the non-empty lines only.
               current.MessageText = current.MessageText == null ? sLine : current.MessageText + "\n" + sLine;
            }
         }

         for (int i = 0; i < lstReceived.Count; i++)
         {
            InboundSMS sms = lstReceived[i];
            if (sms.MessageText == null)
               sms.MessageText = string.Empty;
            sms.DateTimeReceived = DateTime.Now;
            // Each message gets a detached copy of the modem; see CopyOfAttachedModem.
            sms.Modem = CopyOfAttachedModem();
            // Handler exceptions are swallowed so that one message cannot stop the read, and the
            // delete below runs either way.
            try
            {
               if (NewMessageReceived != null)
                  NewMessageReceived(this, new NewMessageEventArgs(sms, lstUnread[i]));
            }
            catch (Exception)
            {
               // The server logs and dumps a message it cannot process; it is deleted all the same.
            }
            // Each message is deleted after its event. If a delete fails, Expect throws out of
            // ReadInbox and ends the worker, and the rest of this read's messages are never
            // raised.
            Expect("AT+CMGD=" + sms.MessageNumber.Value.ToString(CultureInfo.InvariantCulture));
         }
      }

      private void SendQueued(int nMyGeneration)
      {
         // Takes every message whose hold time has passed, one per pass. It stops when none is
         // ready or when the worker is no longer current.
         while (nMyGeneration == nGeneration)
         {
            OutboundSMS sms = null;
            lock (lstQueue)
            {
               // A queued message is held a moment so that the server has stored its queue
               // reference before MessageSent reports it.
               if (lstQueue.Count > 0 && (DateTime.Now - lstQueue[0].Key).TotalMilliseconds >= c_QUEUE_HOLD_MS)
               {
                  sms = lstQueue[0].Value;
                  lstQueue.RemoveAt(0);
               }
            }
            if (sms == null)
               return;

            // Before anything is written, MessageSending reuses MessageSentEventArgs with error
            // code 0.
            if (MessageSending != null)
               MessageSending(this, new MessageSentEventArgs(sms, 0));

            int nError = 0;
            // The port stays locked for the whole exchange, so no other command can come between
            // the prompt and the text.
            lock (objPortLock)
            {
               Write("AT+CMGS=\"" + sms.Destination + "\"\r");
               // Waits for the ">" prompt or a final result. Silence gives 4002, and a reply
               // without the prompt gives 4001.
               string sPrompt = ReadUntil(s => s.Contains(">") || IsFinal(s), nReadTimeout);
               if (sPrompt == null || !sPrompt.Contains(">"))
               {
                  nError = sPrompt == null ? c_ERROR_NORESPONSE : c_ERROR_MODEM;
               }
               else
               {
                  // Ctrl-Z (0x1A) ends the text and tells the modem to send it.
                  Write(sms.MessageText + "\u001A");
                  // Network delivery can be slow, so this wait is at least 30 seconds whatever
                  // nReadTimeout is.
                  string sReply = ReadUntil(IsFinal, Math.Max(nReadTimeout, 30000));
                  if (sReply == null)
                     nError = c_ERROR_NORESPONSE;
                  else if (Lines(sReply, "AT+CMGS") == null)
                     nError = c_ERROR_MODEM;
               }
            }

            // Send failures are reported here, not thrown, and the message is not queued again; a
            // silent modem here does not stop the worker.
            if (MessageSent != null)
               MessageSent(this, new MessageSentEventArgs(sms, nError));
         }
      }

      private void CheckNoMessageTimeout()
      {
         // A missing, non-numeric, zero or negative setting turns the check off.
         int nMinutes = ReadSetting("timeoutminutesnomsg", 0);
         if (nMinutes <= 0 || bNoMsgTimeoutRaised)
            return;
         // For example, with 30 minutes set and the last message 31 minutes ago, the event fires
         // once. It does not fire again until InitializeModem clears the flag, even if
         // LastMsgReceivedTimeStamp moves on in the meantime.
         if ((DateTime.Now - LastMsgReceivedTimeStamp).TotalMinutes >= nMinutes)
         {
            bNoMsgTimeoutRaised = true;
            if (OnNoMsgReceivedTimeout != null)
               OnNoMsgReceivedTimeout(this);
         }
      }

      /// <summary>Sends a command; returns its reply lines, or null when the modem answers ERROR
      /// or nothing.</summary>
      private List<string> Command(string sCommand, int nTimeout)
      {
         lock (objPortLock)
         {
            Write(sCommand + "\r");
            string sReply = ReadUntil(IsFinal, nTimeout);
            // Unlike Expect, silence returns null here instead of throwing, so callers treat no
            // answer and ERROR alike.
            return sReply == null ? null : Lines(sReply, sCommand);
         }
      }

      /// <summary>Sends a command that must succeed: no answer throws TimeoutException, ERROR throws
      /// InvalidDataException.</summary>
      private List<string> Expect(string sCommand)
      {
         lock (objPortLock)
         {
            Write(sCommand + "\r");
            string sReply = ReadUntil(IsFinal, nReadTimeout);
            if (sReply == null)
               throw new TimeoutException("No response to " + sCommand + " on " + sPort + ".");
            List<string> lstLines = Lines(sReply, sCommand);
            if (lstLines == null)
               throw new InvalidDataException(sCommand + " failed on " + sPort + ": " + sReply.Trim());
            return lstLines;
         }
      }

      private void Write(string sData)
      {
         // Unread input is dropped before every write, so lines that arrived between commands are
         // not mistaken for this reply, and they are lost.
         objPort.DiscardInBuffer();
         objPort.Write(sData);
         if (LogEnabled && ATCommandSent != null)
            ATCommandSent(this, sData);
      }

      /// <summary>Reads until done() holds for what came in; null when nothing done came in time.</summary>
      private string ReadUntil(Func<string, bool> done, int nTimeout)
      {
         StringBuilder sb = new StringBuilder();
         // The deadline is wall-clock time. Each new chunk is added and the whole text is tested
         // again, since a reply can arrive in pieces; an idle port is polled every 20 ms.
         DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeout);
         bool bDone = false;
         while (!bDone && DateTime.Now < dtEnd)
         {
            if (objPort.BytesToRead > 0)
            {
               sb.Append(objPort.ReadExisting());
               bDone = done(sb.ToString());
            }
            else
            {
               Thread.Sleep(20);
            }
         }
         // Partial replies are logged too, even when the call returns null.
         if (sb.Length > 0 && LogEnabled && ATResponseReceived != null)
            ATResponseReceived(this, sb.ToString());
         return bDone ? sb.ToString() : null;
      }

      /// <summary>The reply lines without echo and final result; null when the final result is an error.</summary>
      private static List<string> Lines(string sReply, string sCommand)
      {
         List<string> lstLines = new List<string>();
         // For the reply "AT+CGMI\r\r\nM20\r\n\r\nOK\r\n", the echo is dropped, "M20" is kept and
         // the loop stops at OK, giving ["M20"].
         foreach (string s in sReply.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
         {
            string sLine = s.Trim();
            if (sLine.Length == 0 || sLine == sCommand || sLine == ">")
               continue;
            // The list stops at the first OK and anything after it is ignored; a reply with no
            // final line returns every line collected.
            if (sLine == "OK")
               return lstLines;
            if (sLine == "ERROR" || sLine.StartsWith("+CME ERROR") || sLine.StartsWith("+CMS ERROR"))
               return null;
            lstLines.Add(sLine);
         }
         return lstLines;
      }

      private static bool IsFinal(string sReply)
      {
         // The text must end in a line break, so a final line such as "+CMS ERROR: 3" is only
         // accepted once all of it has arrived.
         if (!(sReply.EndsWith("\n") || sReply.EndsWith("\r")))
            return false;
         foreach (string s in sReply.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
         {
            string sLine = s.Trim();
            if (sLine == "OK" || sLine == "ERROR" || sLine.StartsWith("+CME ERROR") || sLine.StartsWith("+CMS ERROR"))
               return true;
         }
         return false;
      }

      private static string FirstLine(List<string> lstLines)
      {
         // An empty reply gives an empty string, not null.
         return lstLines.Count > 0 ? lstLines[0] : string.Empty;
      }

      private static string OwnNumber(List<string> lstLines)
      {
         if (lstLines != null)
         {
            foreach (string sLine in lstLines)
            {
               if (sLine.StartsWith("+CNUM:"))
               {
                  // For +CNUM: "","+123",145, SplitFields gives ["", "+123", "145"], so the number
                  // is f[1].
                  string[] f = SplitFields(sLine.Substring(6));
                  if (f.Length > 1)
                     return f[1];
               }
            }
         }
         return string.Empty;
      }

      /// <summary>Splits comma-separated fields, keeping commas inside quotes, and unquotes them.</summary>
      private static string[] SplitFields(string s)
      {
         List<string> lst = new List<string>();
         StringBuilder sb = new StringBuilder();
         // Quote characters switch the state and are not kept, so "a,b",c yields [a,b] and [c]; an
         // unbalanced quote makes the rest of the text one field.
         bool bQuoted = false;
         foreach (char c in s)
         {
            if (c == '"') bQuoted = !bQuoted;
            else if (c == ',' && !bQuoted) { lst.Add(sb.ToString().Trim()); sb.Length = 0; }
            else sb.Append(c);
         }
         // The last field is always added, so an empty input gives a single empty field.
         lst.Add(sb.ToString().Trim());
         return lst.ToArray();
      }

      /// <summary>Sets TimeStamp and TimeZone (quarter hours) from "yy/MM/dd,HH:mm:ss+zz".</summary>
      private static void SetTimeStamp(InboundSMS sms, string s)
      {
         string sTime = s;
         // The zone is taken from the last + or - only past index 8. For "…,HH:mm:ss+08" the sign
         // sits at index 17, and TimeZone becomes 8 quarter hours.
         int nSign = Math.Max(s.LastIndexOf('+'), s.LastIndexOf('-'));
         if (nSign > 8)
         {
            int nZone;
            if (int.TryParse(s.Substring(nSign), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nZone))
               sms.TimeZone = nZone;
            sTime = s.Substring(0, nSign);
         }
         DateTime dt;
         // A time that does not match the pattern leaves TimeStamp unset and raises no error.
         if (DateTime.TryParseExact(sTime, "yy/MM/dd,HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            sms.TimeStamp = dt;
      }

      private static int ReadSetting(string sKey, int nDefault)
      {
         int n;
         string sValue = ConfigurationManager.AppSettings[sKey];
         // A missing or non-numeric value falls back to the default; the parse uses the current
         // culture.
         return sValue != null && int.TryParse(sValue, out n) ? n : nDefault;
      }

      /// <summary>
      /// A detached copy of the attached modem for a received message, so that the message does not
      /// join the attached modem's own InboundSMS set.
      /// </summary>
      private Modem CopyOfAttachedModem()
      {
         // Only identity fields are copied; the copy's serial settings, IMSI and Active stay null.
         Modem m = new Modem();
         m.IMEI = AttachedModem.IMEI;
         m.Port = AttachedModem.Port;
         m.Manufacturer = AttachedModem.Manufacturer;
         m.Model = AttachedModem.Model;
         m.CurrentMobileNo = AttachedModem.CurrentMobileNo;
         return m;
      }

      private void ClosePort()
      {
         lock (objPortLock)
         {
            // Close errors are swallowed so ClosePort can run on error paths; objPort keeps the
            // closed instance until the next InitializeModem replaces it.
            try
            {
               if (objPort != null && objPort.IsOpen)
                  objPort.Close();
            }
            catch (Exception)
            {
            }
         }
      }
   }
}
