/*
 * Holds fixed values shared across the service: default port numbers, NLog layout strings and log
 * file names, the inputs named Rij, and GPRS identifiers and command formats.
 */
namespace Pelvotra.M1.Configuration
{
    public struct Constants
    {
        /// <summary>
        /// TMServiceSettings.FromConfig falls back to this port when the portlogbroadcast key is
        /// missing or set to #default.
        /// </summary>
        public const int c_nPORT_LOG_BROADCAST = 7070;
        public const string c_sLOG_LAYOUT = "${longdate} | ${level}|${message}";
        public const string c_sSMSLOG_LAYOUT = "${longdate}|${message}";

        public const string c_sSERVICE_LOGFILENAME = "gatewayservice.log";
        public const string c_sGPRS_LOGFILENAME = "gatewaygprs.log";
        public const string c_sSERVICE_ARCHIVEFILENAME = "gatewayservice_archive.log";

        public const string RijPassPhrase   = "<passphrase>";
        public const string RijSaltPhrase   = "<salt>";
        public const string RijAlgo         = "SHA1";
        public const string RijInitVector   = "@1B2c3D4e5F6g7H8";

        public const int c_nPORT_FWD_BROADCAST = 9565;
        public const int c_nPORT_MAIN_LISTEN = 9566;

        public const string c_sGPRSMODEMIMEI = "#GPRSServer#";
        public const string c_sGPRSPort = "GPRS";
        
        /// <summary>
        /// Filled by string.Format with three values, so a, b and c give cmd|a|b|c.
        /// </summary>
        public const string GPRSSendCmdFormat = "cmd|{0}|{1}|{2}";
        public const string GPRSRcvFormat = "rcv";        
    }
}
