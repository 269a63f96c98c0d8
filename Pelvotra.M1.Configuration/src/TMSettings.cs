/*
 * Declares two plain value-type holders: one for email and mobile notification options including
 * SMTP connection details, one for a proxy address and its credentials. Neither has loading or
 * saving logic; every property just reads or writes its backing field.
 */
using System.Configuration;
using NLog;
using NLog.Targets;

namespace Pelvotra.M1.Configuration
{
    /// <summary>
    /// Copying this struct copies the references to its two string arrays, so element changes made
    /// through one copy are seen through the other.
    /// </summary>
    public struct TMNotificationSettings
    {
        private bool bEnableEmailNotification;
        private bool bEnableMobileNotification;
        /// <summary>
        /// Null until assigned; no default recipient list is created.
        /// </summary>
        private string[] sEmailAddress;
        private string[] sMobileNotification;
        private string sStringData;
        private string sSmtpServer;
        private string sSmtpUser;
        private string sSmtpPassword;
        private string sEmailSubjectPrefix;
        /// <summary>
        /// Zero until set; no default SMTP port is applied here.
        /// </summary>
        private int nSmtpPort;
        private bool bUseSSL;

        public bool EnableEmailNotification
        {
            get { return bEnableEmailNotification; }
            set { bEnableEmailNotification = value; }
        }

        public bool EnableMobileNotification
        {
            get { return bEnableMobileNotification; }
            set { bEnableMobileNotification = value; }
        }

        public string[] EmailAddressToNotify
        {
            get { return sEmailAddress; }
            set { sEmailAddress = value; }
        }

        public string EmailSubjectPrefix
        {
            get { return sEmailSubjectPrefix; }
            set { sEmailSubjectPrefix = value; }
        }

        public string[] MobileToNotify
        {
            get { return sMobileNotification; }
            set { sMobileNotification = value; }
        }
     
        public string StringData
        {
            get { return sStringData; }
            set { sStringData = value; }
        }

        public string SmtpServer
        {
            get { return sSmtpServer; }
            set { sSmtpServer = value; }
        }

        public string SmtpUser
        {
            get { return sSmtpUser; }
            set { sSmtpUser = value; }
        }

        public string SmtpPassword
        {
            get { return sSmtpPassword; }
            set { sSmtpPassword = value; }
        }

        public int SmtpPort
        {
            get { return nSmtpPort; }
            set { nSmtpPort = value; }
        }

        public bool UseSSL
        {
            get { return bUseSSL; }
            set { bUseSSL = value; }
        }
    }

    /// <summary>
    /// Three string fields, all null in a default instance; nothing here checks the address format.
    /// </summary>
    public struct TMProxySettings
    {
        private string sProxyAddress;
        private string sProxyUser;
        private string sProxyPassword;


        public string ProxyAddress
        {
            get { return sProxyAddress; }
            set { sProxyAddress = value; }
        }

        public string ProxyUser
        {
            get { return sProxyUser; }
            set { sProxyUser = value; }
        }
        
        public string ProxyPassword
        {
            get { return sProxyPassword; }
            set { sProxyPassword = value; }
        }
        
    
    }
}
