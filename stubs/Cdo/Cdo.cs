// Stand-in for the CDO / ADODB COM interop (Windows e-mail, not available here): only the members
// the project calls (TMEmailNotification), own code; Message.Send delivers through
// System.Net.Mail.SmtpClient using the cdo/configuration fields set on Message.Configuration.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace ADODB
{
    /// <summary>One named configuration value.</summary>
    public class Field
    {
        public Field(string name) { Name = name; }
        public string Name { get; private set; }
        public object Value { get; set; }
    }

    /// <summary>Configuration fields by schema name; a name not set yet is created empty on first use.</summary>
    public class Fields
    {
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);

        public Field this[object index]
        {
            get
            {
                string name = Convert.ToString(index);
                Field f;
                if (!_fields.TryGetValue(name, out f))
                {
                    f = new Field(name);
                    _fields[name] = f;
                }
                return f;
            }
        }

        /// <summary>Commits the values; they are read when the message is sent.</summary>
        public void Update() { }

        internal object ValueOf(string name)
        {
            Field f;
            return _fields.TryGetValue(name, out f) ? f.Value : null;
        }
    }
}

namespace CDO
{
    public enum CdoSendUsing
    {
        cdoSendUsingPickup = 1,
        cdoSendUsingPort = 2,
    }

    public enum CdoProtocolsAuthentication
    {
        cdoAnonymous = 0,
        cdoBasic = 1,
        cdoNTLM = 2,
    }

    public interface IConfiguration
    {
        ADODB.Fields Fields { get; }
    }

    public class Configuration : IConfiguration
    {
        private readonly ADODB.Fields _fields = new ADODB.Fields();
        public ADODB.Fields Fields { get { return _fields; } }
    }

    public class Message
    {
        private const string Schema = "http://schemas.microsoft.com/cdo/configuration/";
        private readonly Configuration _configuration = new Configuration();

        public IConfiguration Configuration { get { return _configuration; } }
        public string HTMLBody { get; set; }
        public string TextBody { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }

        /// <summary>Sends the message to the SMTP server named in the configuration fields.</summary>
        public void Send()
        {
            ADODB.Fields f = _configuration.Fields;
            string server = Convert.ToString(f.ValueOf(Schema + "smtpserver"));
            object port = f.ValueOf(Schema + "smtpserverport");
            object auth = f.ValueOf(Schema + "smtpauthenticate");
            string user = Convert.ToString(f.ValueOf(Schema + "sendusername"));
            string password = Convert.ToString(f.ValueOf(Schema + "sendpassword"));
            string ssl = Convert.ToString(f.ValueOf(Schema + "smtpusessl"));

            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(From);
                foreach (string to in (To ?? string.Empty).Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (to.Trim().Length > 0)
                        mail.To.Add(to.Trim());
                }
                mail.Subject = Subject;
                // When HTMLBody is set, TextBody is dropped and only the HTML body is sent in this
                // stub, unlike CDO, which sends both bodies as multipart/alternative parts.
                if (HTMLBody != null)
                {
                    mail.Body = HTMLBody;
                    mail.IsBodyHtml = true;
                }
                else
                {
                    mail.Body = TextBody;
                }

                using (SmtpClient client = new SmtpClient(server, port == null ? 25 : Convert.ToInt32(port)))
                {
                    // The sendusing field is never read, so delivery always goes to the SMTP port
                    // in this stub, unlike CDO, which writes the message to the pickup directory
                    // under cdoSendUsingPickup.
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    client.EnableSsl = string.Equals(ssl, "true", StringComparison.OrdinalIgnoreCase) || ssl == "1";
                    // cdoNTLM sends without credentials here, unlike CDO, which then authenticates
                    // as the current Windows account.
                    if (auth != null && Convert.ToInt32(auth) == (int)CdoProtocolsAuthentication.cdoBasic && !string.IsNullOrEmpty(user))
                        client.Credentials = new NetworkCredential(user, password);
                    client.Send(mail);
                }
            }
        }
    }
}
