/*
 * The serial ports of this machine, as the modem detection scans them.
 */
namespace Pelvotra.M1.Communication
{
   using System;
   using System.IO.Ports;
   using System.Linq;

   public static class HardwareUtilities
   {
      /// <summary>
      /// Names of the serial ports present (COM1... on Windows; /dev/ttyS*, /dev/ttyUSB*,
      /// /dev/ttyACM* under Mono on Linux), sorted and without repeats.
      /// </summary>
      public static string[] GetAllComPorts()
      {
         return SerialPort.GetPortNames().Distinct().OrderBy(s => s, StringComparer.Ordinal).ToArray();
      }
   }
}
