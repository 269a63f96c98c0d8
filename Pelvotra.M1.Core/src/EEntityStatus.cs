/*
 * Tracks an entity's change state; zero, None, is the default.
 */
namespace Pelvotra.M1.Core
{
    public enum EEntityStatus
    {
        None = 0,
        New = 1,
        Updated = 2,
        Deleted = 3,
    }
}
