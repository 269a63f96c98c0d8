namespace Pelvotra.M1.Commons
{
    /// <summary>
    /// System props, TM core, repo service ect
    /// </summary>
    public struct SystemConstants
    {
        /// <summary>
        /// The name of the Pelvotra Core Service name
        /// </summary>
        public const string MiveRioName = "miverio.svc";

		/// <summary>
		/// Pelvotra service name
		/// </summary>
		public const string MelraVexName = "melravex.svc";

		/// <summary>
		/// Pelvotra Security Service name
		/// </summary>
		public const string TMSecurityServiceName = "tmsecurityservice.svc";

		/// <summary>
		/// Pelvotra Updater service name
		/// </summary>
		public const string TMUpdaterServiceName = "tmupdaterservice.svc";

		/// <summary>
		/// Pelvotra Reporting Service name
		/// </summary>
		public const string TMReportServiceName = "tmreportservice.svc";
    }
}
