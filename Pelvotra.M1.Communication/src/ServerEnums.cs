/*
 * Identifiers the message server writes: its ServerComponent row, its status values and the
 * event numbers of its system log.
 */
namespace Pelvotra.M1.Communication
{
   /// <summary>SystemServerID of a server's ServerComponent row.</summary>
   public enum EServerID
   {
      Gateway = 1001,
   }

   /// <summary>CurrentStatus values of a ServerComponent row.</summary>
   public enum EServiceStatus
   {
      STOPPED = 0,
   }

   /// <summary>Numbers of the messages the server logs.</summary>
   public enum ESysMessageID
   {
      UpdatesDownloading = 5001,
   }

   /// <summary>Event numbers of the message server's system log.</summary>
   public enum ETMGatewayEventType
   {
      EventSMSMessageProcessed = 4004,
      EventSMSMessageDumped = 4005,
   }
}
