using System;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// The licence check the client's start-up runs (Splash.CheckRegistration) on the licence code and
    /// registration key the License table holds.
    /// </summary>
    public static class License
    {
        /// <summary>
        /// The rule that ties a registration key to its licence code is held by no file of the suite and can't be
        /// worked out from its callers, so no key is accepted: every code/key pair is refused.
        /// </summary>
        public static bool ValidRegistration(string LicenseCode, string RegistrationKey)
        {
            return false;
        }
    }
}
