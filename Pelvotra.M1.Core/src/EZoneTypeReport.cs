/*
 * Picks which zone crossings to report; zero, Both, is the default.
 */
namespace Pelvotra.M1.Core
{
    public enum EZoneTypeReport
    {
        Both = 0,
        In = 1,
        Out = 2,
    }
}
