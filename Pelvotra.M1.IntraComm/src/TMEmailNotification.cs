using System;
using System.Collections;
using System.Text;
using ADODB;
using CDO;
using System.Net.Mail;
using Field = ADODB.Field;


namespace Pelvotra.M1.IntraComm
{
    public class TMEmailNotification
    {
        #region Variables
        /// <summary>
        /// Array List object to hold addition email fileds
        /// </summary>
        private ArrayList m_sArrEmailFields;
        /// <summary>
        /// From Text string
        /// </summary>
        private string m_sFromMsg = string.Empty;
        /// <summary>
        /// Message
        /// </summary>
        private string m_sBody = string.Empty;
        /// <summary>
        /// Subject Name
        /// </summary>
        private string m_sSubject = string.Empty;
        /// <summary>
        /// SMTP Server
        /// </summary>
        private string m_sSmtpServer = string.Empty;
        /// <summary>
        /// SMTP User
        /// </summary>
        private string m_sSmtpUser = string.Empty;
        /// <summary>
        /// SMTP Password
        /// </summary>
        private string m_sSmtpPwd = string.Empty;
        /// <summary>
        /// From Display Name
        /// </summary>
        private string m_sFromDisplay = string.Empty;
        /// <summary>
        /// Use SSL for the email connection
        /// </summary>
        private bool m_bUseSSL = false;
        /// <summary>
        /// Server Port for SMTP
        /// </summary>
        private int m_nServerPort = 25;
        #endregion

        #region Properties
        /// <summary>
        /// Get/Set the Email Array - ArrayList
        /// </summary>
        public ArrayList EmailReceipients
        {
            get { return m_sArrEmailFields; }
            set { m_sArrEmailFields = value; }
        }

        /// <summary>
        /// Get/Set the From Field String
        /// </summary>
        public string FromField
        {
            get { return m_sFromMsg; }
            set { m_sFromMsg = value; }
        }

        /// <summary>
        /// Get/Set the Display Name
        /// </summary>
        public string FromDisplay
        {
            get { return m_sFromDisplay; }
            set { m_sFromDisplay = value; }
        }

        /// <summary>
        /// Get/Set the UseSSL
        /// </summary>
        public bool UseSSL
        {
            get { return m_bUseSSL; }
            set { m_bUseSSL = value; }
        }

        /// <summary>
        /// Get/Set the SMTP Value - string
        /// </summary>
        public string SmtpServer
        {
            get { return m_sSmtpServer; }
            set { m_sSmtpServer = value; }
        }

        /// <summary>
        /// Get/Set the SMTP User
        /// </summary>
        public string SmtpUser
        {
            get { return m_sSmtpUser; }
            set { m_sSmtpUser = value; }
        }

        /// <summary>
        /// Get/Set the SMTP Pwd
        /// </summary>
        public string SmtpPassword
        {
            get { return m_sSmtpPwd; }
            set { m_sSmtpPwd = value; }
        }

        /// <summary>
        /// Get/Set the SMTP Server Port
        /// </summary>
        public int SmtpServerPort
        {
            get { return m_nServerPort; }
            set { m_nServerPort = value; }
        }

        /// <summary>
        /// Get/Set the Body of the Message
        /// </summary>
        public string BodyMessage
        {
            get { return m_sBody; }
            set { m_sBody = value; }
        }

        /// <summary>
        /// Get/Set Subject Line
        /// </summary>
        public string Subject
        {
            get { return m_sSubject; }
            set { m_sSubject = value; }
        }

        #endregion


        #region Methods
        /// <summary>
        /// Send the mail
        /// </summary>
        public void Send()
        {
            try
            {
                CDO.Message msgObj = new CDO.Message();
                IConfiguration cnfMsg = msgObj.Configuration;
                Fields flds = (Fields)cnfMsg.Fields;
                object sendUsing = flds["http://schemas.microsoft.com/cdo/configuration/sendusing"];

                //Set the Field configuration elements
                Field sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/smtpserver"];
                sSmtpSetting.Value = m_sSmtpServer;
                //Smtp Port
                sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/smtpserverport"];
                sSmtpSetting.Value = m_nServerPort;
                //Using port
                sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/sendusing"];
                sSmtpSetting.Value = CdoSendUsing.cdoSendUsingPort;
                //Authentication - basic
                sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"];
                sSmtpSetting.Value = CdoProtocolsAuthentication.cdoBasic;
                //Username
                sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/sendusername"];
                sSmtpSetting.Value = m_sSmtpUser;
                //Password
                sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/sendpassword"];
                sSmtpSetting.Value = m_sSmtpPwd;
                //SSL
                sSmtpSetting = flds["http://schemas.microsoft.com/cdo/configuration/smtpusessl"];
                sSmtpSetting.Value = m_bUseSSL.ToString();

                //update the settings
                flds.Update();

                //Set the outgoing message properties
                msgObj.HTMLBody = m_sBody;
                msgObj.Subject = m_sSubject;
                msgObj.From = string.IsNullOrEmpty(m_sFromMsg) ? m_sSmtpUser
                    : (string.IsNullOrEmpty(m_sFromDisplay) ? m_sFromMsg : "\"" + m_sFromDisplay + "\" <" + m_sFromMsg + ">");

                //Send the mail to all the fields
                StringBuilder emailField = new StringBuilder();
                foreach (string sEmail in m_sArrEmailFields)
                {
                    emailField.Append(sEmail + ";"); 
                }

                msgObj.To = emailField.ToString();
                msgObj.Send();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
        #endregion
    }
}
