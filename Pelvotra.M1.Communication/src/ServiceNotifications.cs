/*
 * Notifies the people named in the server's notification settings of a server event: by e-mail
 * (TMEmailNotification through the SMTP server of the settings) and, for TryNotify, by SMS queued
 * in the outbox of the modem that sends notifications.
 */
namespace Pelvotra.M1.Communication
{
   using System;
   using System.Collections;
   using Pelvotra.M1.Configuration;
   using Pelvotra.M1.IntraComm;
   using Pelvotra.M1.Security;

   public class ServiceNotifications
   {
      /// <summary>The modem whose outbox the SMS notifications go to.</summary>
      public Modem ModemSender { get; set; }

      public LINQ_SQL_CommunicationDataContext LinqCommunication { get; set; }

      public TMNotificationSettings NotifySettings { get; set; }

      /// <summary>Sends the e-mail and queues the SMS notifications of an event the settings notify.</summary>
      public void TryNotify(ENotificationEvent eNotifyEvent, string sMessage, string sSubjectSuffix)
      {
         if (!IsNotified(eNotifyEvent))
            return;

         if (NotifySettings.EnableEmailNotification)
            SendEmail(sMessage, sSubjectSuffix);

         if (NotifySettings.EnableMobileNotification)
            QueueSMS(sMessage);
      }

      /// <summary>Sends only the e-mail notification of an event the settings notify.</summary>
      public void TryNotifyEmail(ENotificationEvent eNotifyEvent, string sMessage, string sSubjectSuffix)
      {
         if (!IsNotified(eNotifyEvent))
            return;

         if (NotifySettings.EnableEmailNotification)
            SendEmail(sMessage, sSubjectSuffix);
      }

      /// <summary>
      /// The settings' StringData flags "Error|Warning|ServiceStop|ServiceStart|ModemInactivity,value,unit"
      /// switch those events on or off; other events are always notified.
      /// </summary>
      private bool IsNotified(ENotificationEvent eNotifyEvent)
      {
         string[] arrFlags = (NotifySettings.StringData ?? string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
         int nFlag;
         switch (eNotifyEvent)
         {
            case ENotificationEvent.None: return false;
            case ENotificationEvent.Error: nFlag = 0; break;
            case ENotificationEvent.Warn: nFlag = 1; break;
            case ENotificationEvent.ServiceStop: nFlag = 2; break;
            case ENotificationEvent.ServiceStart: nFlag = 3; break;
            case ENotificationEvent.ModemInactivity: nFlag = 4; break;
            default: return true;
         }
         if (arrFlags.Length <= nFlag)
            return true;
         return arrFlags[nFlag].Split(',')[0].Trim() != "0";
      }

      private void SendEmail(string sMessage, string sSubjectSuffix)
      {
         if (NotifySettings.EmailAddressToNotify == null || NotifySettings.EmailAddressToNotify.Length == 0)
            return;

         TMEmailNotification objEmail = new TMEmailNotification();
         objEmail.EmailReceipients = new ArrayList(NotifySettings.EmailAddressToNotify);
         objEmail.SmtpServer = NotifySettings.SmtpServer;
         objEmail.SmtpServerPort = NotifySettings.SmtpPort;
         objEmail.SmtpUser = NotifySettings.SmtpUser;
         objEmail.SmtpPassword = String.IsNullOrEmpty(NotifySettings.SmtpPassword) ? string.Empty : Utility.DecryptRij(NotifySettings.SmtpPassword, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
         objEmail.UseSSL = NotifySettings.UseSSL;
         objEmail.FromField = NotifySettings.SmtpUser;
         objEmail.Subject = ((NotifySettings.EmailSubjectPrefix ?? string.Empty) + " " + sSubjectSuffix).Trim();
         objEmail.BodyMessage = sMessage;
         objEmail.Send();
      }

      private void QueueSMS(string sMessage)
      {
         if (ModemSender == null || LinqCommunication == null || NotifySettings.MobileToNotify == null)
            return;

         foreach (string sMobile in NotifySettings.MobileToNotify)
         {
            OutboundSMS oSMS = new OutboundSMS();
            oSMS.DateCreated = DateTime.Now;
            oSMS.Status = (int)ESMSstatus.NotSent;
            oSMS.User_ID = 1;
            oSMS.Sender = ModemSender.IMEI;
            oSMS.Destination = sMobile.Trim();
            oSMS.MessageText = sMessage;
            oSMS.RetryNo = 0;
            LinqCommunication.OutboundSMS.InsertOnSubmit(oSMS);
         }
         LinqCommunication.SubmitChanges();
      }
   }
}
