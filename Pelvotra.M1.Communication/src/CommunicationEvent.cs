/*
 * Declares licence constants and the delegate signatures used for modem events. The events cover
 * detection errors, timeouts, general errors, modems found, received messages, queued and outbox
 * sends, notification-setting changes, and AT command traffic. Each delegate receives the raising
 * object as sender, plus a payload specific to the event.
 */
namespace Pelvotra.M1.Communication
{
   using System;
   using mCore;
   using Pelvotra.M1.Security;

   /// <summary>
   /// These internal constants can be read only inside this assembly, and their values are compiled
   /// into the code that reads them.
   /// </summary>
   public struct Constants
   {
      internal const string kLicenseCompany = "JOHN SAMPLE"; 
      internal const string kLicenseType = "PRO-DISTRIBUTION";
      internal const string kLicenseKey = "<license-key>";
   }

   public delegate void DModemDetectionError(object sender, ModemDetectErrorEventArgs err);
   /// <summary>
   /// A timeout passes only the sender, so handlers get no detail about which exchange went
   /// unanswered.
   /// </summary>
   public delegate void DCommmTimeOutNoResponse(object sender);
   public delegate void DCommmGeneralError(object sender, Exception ex);
   public delegate void DModemFound(object sender, ModemFoundEventArgs e);
   public delegate void DNewMessageReceived(object sender, NewMessageEventArgs nwa);
   public delegate void DMessageSent(object sender, QueueSMSSentEventArgs e);
   public delegate void DMessageSending(object sender, QueueSMSSendingEventArgs e);
   public delegate void DOutboxSent(object sender, MessageSentEventArgs ea);
   public delegate void DOutboxSending(object sender, MessageSentEventArgs ea);
   public delegate void DModemNotificationSettingsChanged(object sender, bool IsOK);

   /// <summary>
   /// AT Response received which is passed on onto the q controller.
   /// </summary>
   public delegate void LogATReceived(object sender, String ATResponse);

   /// <summary>
   /// AT Command being sent by the q controller.
   /// </summary>
   public delegate void LogATSent(object sender, String ATCommand);

}
