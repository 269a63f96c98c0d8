using System.Collections.Generic;
using System.Linq;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The logged user's feature permissions (Login fills AccessList with the AccessOnly permissions of
    /// the user's groups); the windows ask HasAccess with a feature's access value.
    /// </summary>
    public class SecurityToken
    {
        public List<Pelvotra.M1.Security.Permission> AccessList = new List<Pelvotra.M1.Security.Permission>();

        public bool HasAccess(string sAccessValue)
        {
            return AccessList.Any(p => p.Access_Value == sAccessValue);
        }
    }
}

namespace Pelvotra.M1.Security
{
    public static class Types
    {
        /// <summary>Permission.Access_Type values: features (3), devices (4), device groups (5).</summary>
        public enum PermissionTypeCode
        {
            AccessOnly = 3,
            Device = 4,
            DeviceGroup = 5
        }
    }
}
