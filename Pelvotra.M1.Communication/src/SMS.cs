/*
 * Enums classify a short message by kind and direction and give validity-period format codes as
 * bit values.
 */
namespace Pelvotra.M1.Communication
{
   public enum SMSType
   {
      SMS,
      StatusReport,
   }

   public enum SMSDirection
   {
      Received,
      Submited,
   }

   public enum ValidityPeriodFormat
   {
      FieldNotPresent = 0x00,
      Relative = 0x10,
      Enhanced = 0x08,
      Absolute = 0x18,
   }
}
