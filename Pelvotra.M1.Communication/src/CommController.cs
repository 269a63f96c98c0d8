/*
 * Drives one GSM modem through the mCore SMS library: finds the modem on a port, reports it,
 * reads its inbox every InboxReadInterval seconds (each message read is raised, then deleted from
 * the modem) and sends outbox messages through mCore's send queue, whose sending and sent events
 * are passed on.
 */
namespace Pelvotra.M1.Communication
{
   using System;
   using System.Collections.Generic;
   using System.Timers;
   using mCore;

   public class CommController : IDisposable
   {
      private SMS objSMS;
      private Timer tmInbox;
      private bool bReadingInbox;
      private int nInboxReadInterval = 10;

      public event DModemNotificationSettingsChanged ModemNotificationSettingsChanged;
      public event DModemDetectionError ModemDetectionError;
      public event DNewMessageReceived NewMessageReceived;
      public event DMessageSending MessageSending;
      public event DMessageSent MessageSent;
      public event DModemFound ModemFound;

      /// <summary>Seconds between two reads of the modem's inbox.</summary>
      public int InboxReadInterval
      {
         get { return nInboxReadInterval; }
         set { nInboxReadInterval = value; }
      }

      /// <summary>The modem found on the port, as it reported itself.</summary>
      public Modem AttachedModem { get; private set; }

      /// <summary>Failed sends counted by the server; it resets the controller past its maximum.</summary>
      public int SendErrorCount { get; set; }

      /// <summary>
      /// Connects to the modem on the port and reports it with ModemFound, then switches new-message
      /// indications on and starts reading the inbox. A port with no modem raises ModemDetectionError
      /// and returns false.
      /// </summary>
      public bool InitializeModem(string sPort, BaudRate eBaudRate, DataBits eDataBits, StopBits eStopBits, Parity eParity, FlowControl eFlowControl)
      {
         try
         {
            objSMS = new SMS();
            objSMS.Port = sPort;
            objSMS.BaudRate = eBaudRate;
            objSMS.DataBits = eDataBits;
            objSMS.StopBits = eStopBits;
            objSMS.Parity = eParity;
            objSMS.FlowControl = eFlowControl;
            objSMS.Connect();

            Modem objModem = new Modem();
            objModem.IMEI = objSMS.IMEI;
            objModem.Manufacturer = objSMS.Manufacturer;
            objModem.Model = objSMS.Model;
            objModem.IMSI = objSMS.IMSI;
            objModem.CurrentMobileNo = objSMS.OwnNumber;
            objModem.Port = sPort;
            objModem.BaudRate = (int)eBaudRate;
            objModem.Databits = (int)eDataBits;
            objModem.StopBits = (int)eStopBits;
            objModem.Parity = (int)eParity;
            objModem.FlowControl = (int)eFlowControl;
            objModem.Active = true;
            AttachedModem = objModem;
         }
         catch (Exception ex)
         {
            Disconnect();
            if (ModemDetectionError != null)
               ModemDetectionError(this, new ModemDetectErrorEventArgs(sPort, ex.Message, ex is ModemException ? (int)((ModemException)ex).ErrorCode : 0));
            return false;
         }

         objSMS.QueueSMSSending += new QueueSMSSendingEventHandler(h_objSMS_QueueSMSSending);
         objSMS.QueueSMSSent += new QueueSMSSentEventHandler(h_objSMS_QueueSMSSent);

         if (ModemFound != null)
            ModemFound(this, new ModemFoundEventArgs(AttachedModem));

         bool bNotifyOK = objSMS.SetNewMessageIndication();
         if (ModemNotificationSettingsChanged != null)
            ModemNotificationSettingsChanged(this, bNotifyOK);

         tmInbox = new Timer(Math.Max(1, nInboxReadInterval) * 1000.0);
         tmInbox.AutoReset = true;
         tmInbox.Elapsed += new ElapsedEventHandler(h_tmInbox_Elapsed);
         tmInbox.Enabled = true;
         return true;
      }

      /// <summary>Selects the modem storage messages are read from.</summary>
      public void SetMessageMemory(MessageMemory eMemory)
      {
         objSMS.MessageMemory = eMemory;
      }

      /// <summary>Queues the message for sending; returns the queue key the sent event carries.</summary>
      public string SendMessage(OutboundSMS smsMessage)
      {
         return objSMS.SendSMSAsync(smsMessage.Destination, smsMessage.MessageText);
      }

      public void Disconnect()
      {
         if (tmInbox != null)
         {
            tmInbox.Enabled = false;
            tmInbox.Dispose();
            tmInbox = null;
         }
         if (objSMS != null)
            objSMS.Disconnect();
      }

      public void Dispose()
      {
         Disconnect();
      }

      private void h_tmInbox_Elapsed(object sender, ElapsedEventArgs e)
      {
         if (bReadingInbox)
            return;
         bReadingInbox = true;
         try
         {
            List<SMSMessage> lstMessages = objSMS.ReadMessages();
            foreach (SMSMessage msg in lstMessages)
            {
               InboundSMS sms = new InboundSMS();
               sms.Sender = msg.Sender;
               sms.MessageText = msg.Message;
               sms.TimeStamp = msg.TimeStamp;
               sms.TimeStampRFC = msg.TimeStampRFC;
               sms.TimeZone = msg.TimeZone;
               sms.MessageNumber = msg.Index;
               sms.TotalParts = 1;
               sms.DateTimeReceived = DateTime.Now;
               sms.Modem = CopyOfAttachedModem();

               try
               {
                  if (NewMessageReceived != null)
                     NewMessageReceived(this, new NewMessageEventArgs(sms, msg.Status == "REC UNREAD"));
               }
               catch (Exception)
               {
                  // The server logs and dumps a message it cannot process; it is deleted all the same.
               }

               try
               {
                  objSMS.DeleteMessage(msg.Index);
               }
               catch (Exception ex)
               {
                  throw new SMSDeleteException("Unable to delete message " + msg.Index + " on " + AttachedModem.Port + ".", ex);
               }
            }
         }
         catch (SMSDeleteException)
         {
         }
         catch (Exception ex)
         {
            // The modem stopped answering: report it lost and stop reading.
            if (tmInbox != null)
               tmInbox.Enabled = false;
            if (ModemDetectionError != null)
               ModemDetectionError(this, new ModemDetectErrorEventArgs(AttachedModem.Port, ex.Message, ex is ModemException ? (int)((ModemException)ex).ErrorCode : 0));
         }
         finally
         {
            bReadingInbox = false;
         }
      }

      /// <summary>
      /// A detached copy of the attached modem for a received message, so that the message does not
      /// join the attached modem's own InboundSMS set.
      /// </summary>
      private Modem CopyOfAttachedModem()
      {
         Modem m = new Modem();
         m.IMEI = AttachedModem.IMEI;
         m.Port = AttachedModem.Port;
         m.Manufacturer = AttachedModem.Manufacturer;
         m.Model = AttachedModem.Model;
         m.CurrentMobileNo = AttachedModem.CurrentMobileNo;
         return m;
      }

      private void h_objSMS_QueueSMSSending(object sender, QueueSMSSendingEventArgs e)
      {
         if (MessageSending != null)
            MessageSending(this, e);
      }

      private void h_objSMS_QueueSMSSent(object sender, QueueSMSSentEventArgs e)
      {
         if (MessageSent != null)
            MessageSent(this, e);
      }
   }
}
