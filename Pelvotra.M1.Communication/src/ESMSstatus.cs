/*
 * The status of an OutboundSMS row (its Status column). The message server sends rows in NotSent
 * or Error while RetryNo is below 6; the GPRS server sends the "#GPRSServer#" rows the same way
 * and resends those that wait for a confirmation too long.
 */
namespace Pelvotra.M1.Communication
{
   public enum ESMSstatus
   {
      /// <summary>New, waiting in the outbox.</summary>
      NotSent = 0,
      /// <summary>Handed to a modem's send queue.</summary>
      Queued = 1,
      /// <summary>Being sent to the device.</summary>
      SendingCommand = 2,
      /// <summary>Sending failed; sent again while RetryNo allows.</summary>
      Error = 3,
      Sent = 4,
      /// <summary>Sent to a device that confirms it; sent again when no confirmation comes.</summary>
      SendingCommandConfirmationRequired = 5,
      Failed_Permanently = 7,
   }
}
