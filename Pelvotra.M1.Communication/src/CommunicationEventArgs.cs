/*
 * Payloads of the modem controllers' events: a modem not found or lost on a port, a modem found,
 * a message received, and an outbox message being sent or sent.
 */
namespace Pelvotra.M1.Communication
{
   using System;

   public class ModemDetectErrorEventArgs : EventArgs
   {
      public ModemDetectErrorEventArgs(string sPort, string sMessage, int nErrorNumber)
      {
         Port = sPort;
         Message = sMessage;
         ErrorNumber = nErrorNumber;
      }

      public string Port { get; private set; }
      public string Message { get; private set; }
      public int ErrorNumber { get; private set; }
   }

   public class ModemFoundEventArgs : EventArgs
   {
      public ModemFoundEventArgs(Modem modemFound)
      {
         ModemFound = modemFound;
      }

      /// <summary>The modem as it reported itself: IMEI, make, model, own number, port.</summary>
      public Modem ModemFound { get; private set; }
   }

   public class NewMessageEventArgs : EventArgs
   {
      public NewMessageEventArgs(InboundSMS smsMessage, bool bIsNewNotification)
      {
         SMSMessage = smsMessage;
         IsNewNotification = bIsNewNotification;
      }

      /// <summary>The message received; its Modem is the modem it came through.</summary>
      public InboundSMS SMSMessage { get; private set; }

      /// <summary>True for a message not read before ("REC UNREAD"), false for one read already.</summary>
      public bool IsNewNotification { get; private set; }
   }

   public class MessageSentEventArgs : EventArgs
   {
      public MessageSentEventArgs(OutboundSMS smsSent, int nErrorCode)
      {
         SMSSent = smsSent;
         ErrorCode = nErrorCode;
      }

      /// <summary>The message with its QueueRef, Destination and MessageText.</summary>
      public OutboundSMS SMSSent { get; private set; }

      /// <summary>0 when the modem accepted it; 4001 or more when sending failed.</summary>
      public int ErrorCode { get; private set; }
   }

   /// <summary>A message read from the modem could not be deleted from its storage.</summary>
   public class SMSDeleteException : Exception
   {
      public SMSDeleteException(string sMessage, Exception inner) : base(sMessage, inner)
      {
      }
   }
}
