/*
 * Numbers device kinds from 1, so a default zero matches no member.
 */
namespace Pelvotra.M1.Core
{
    public enum EDeviceType
    {
        T22 = 1,
        T23 = 2,
        T23Premimum = 3,
        Pocket = 4
    }
}
