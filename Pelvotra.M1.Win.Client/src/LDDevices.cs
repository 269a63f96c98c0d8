/*
 * Plain data holder pairing one LDID with an array of device IDs.
 */
namespace Pelvotra.M1.Win.Client
{
    public class LDDevices
    {
        public int LDID { get; set; }
        /// <summary>
        /// Defaults to null until assigned, since no constructor sets it.
        /// </summary>
        public int[] DeviceIds { get; set; }
    }
}
