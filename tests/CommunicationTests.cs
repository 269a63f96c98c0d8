/*
 * Checks how ServiceNotifications.TryNotifyEmail decides which events produce a mail. The settings
 * point SMTP at a local SmtpSink's port, and StringData switches individual event mails on or off.
 * The test sends three events and counts the mails that arrive at the sink.
 */
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Tests.MessageServer;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>The rules the message server's notifications rest on (ServiceNotifications, sent by TMEmailNotification).</summary>
    public class CommunicationTests
    {
        [Fact]
        public void NotificationFlagsSwitchEventMailsOffAndOtherEventsAlwaysMail()
        {
            using (var smtp = new SmtpSink())
            {
                var settings = new TMNotificationSettings
                {
                    EnableEmailNotification = true,
                    EmailAddressToNotify = new[] { "ops@localhost" },
                    EmailSubjectPrefix = "M1",
                    SmtpServer = "127.0.0.1",
                    SmtpPort = smtp.Port,
                    SmtpUser = "m1@localhost",
                    SmtpPassword = string.Empty,
                    // Error|Warning|ServiceStop|ServiceStart|ModemInactivity,value,unit: start mails off.
                    StringData = "1|1|1|0|0,30,1",
                };
                // NotifySettings is the only state the notifier is given. Each TryNotifyEmail call
                // below reads its flags and SMTP fields from it.
                var notifications = new ServiceNotifications { NotifySettings = settings };

                // ServiceStart is switched off in StringData, so this call sends nothing.
                // ServiceRestart has no flag in that list and mails anyway. Together with the
                // Error mail, that gives the count of two checked below.
                notifications.TryNotifyEmail(ENotificationEvent.ServiceStart, "server started", "Started");
                notifications.TryNotifyEmail(ENotificationEvent.Error, "modem lost", "Error");
                notifications.TryNotifyEmail(ENotificationEvent.ServiceRestart, "server restarted", "Restart");

                Assert.Equal(2, smtp.Mails.Count);
                // The subject is the prefix "M1", a space, then the title passed to
                // TryNotifyEmail.
                Assert.Contains("Subject: M1 Error", smtp.All);
                Assert.Contains("modem lost", smtp.All);
                Assert.Contains("server restarted", smtp.All);
                Assert.DoesNotContain("server started", smtp.All);
            }
        }
    }
}
