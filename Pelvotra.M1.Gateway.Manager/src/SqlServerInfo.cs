using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Pelvotra.M1.Utilities
{
    /// <summary>
    /// A SQL Server instance found on the network through the SQL Server Browser service (UDP port
    /// 1434): Seek sends one request and gathers the answers for two seconds.
    /// </summary>
    public class SqlServerInfo
    {
        private const int cBrowserPort = 1434;
        private const int cSeekMilliseconds = 2000;

        private string sServerName;
        private string sInstanceName;

        private SqlServerInfo(string sServerName, string sInstanceName)
        {
            this.sServerName = sServerName;
            this.sInstanceName = sInstanceName;
        }

        /// <summary>
        /// Asks the browser services at the address of the manager's appSetting
        /// "sqlbrowseraddress" (this machine when unset; 255.255.255.255 asks the local network)
        /// for their instances and returns every instance that answered within the wait.
        /// </summary>
        public static SqlServerInfo[] Seek()
        {
            List<SqlServerInfo> lServers = new List<SqlServerInfo>();
            KeyValueConfigurationElement address = ConfigurationManager.OpenExeConfiguration(typeof(SqlServerInfo).Assembly.Location).AppSettings.Settings["sqlbrowseraddress"];
            IPAddress ipTarget = (address == null || address.Value.Length == 0) ? IPAddress.Loopback : IPAddress.Parse(address.Value);

            using (UdpClient udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                // CLNT_BCAST_EX: every instance of every server that hears it answers.
                udp.Send(new byte[] { 0x02 }, 1, new IPEndPoint(ipTarget, cBrowserPort));

                DateTime dtEnd = DateTime.Now.AddMilliseconds(cSeekMilliseconds);
                while (DateTime.Now < dtEnd)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(dtEnd - DateTime.Now).TotalMilliseconds);
                    try
                    {
                        IPEndPoint epFrom = new IPEndPoint(IPAddress.Any, 0);
                        byte[] aResponse = udp.Receive(ref epFrom);
                        lServers.AddRange(Parse(aResponse));
                    }
                    catch (SocketException)
                    {
                        // A timeout, or no browser at the address: the wait runs to its end.
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            return lServers.ToArray();
        }

        /// <summary>
        /// SVR_RESP: 0x05, a two-byte length, then "ServerName;A;InstanceName;B;...;;" once per
        /// instance.
        /// </summary>
        private static List<SqlServerInfo> Parse(byte[] aResponse)
        {
            List<SqlServerInfo> lServers = new List<SqlServerInfo>();
            if (aResponse.Length < 3 || aResponse[0] != 0x05)
            {
                return lServers;
            }
            string sData = Encoding.ASCII.GetString(aResponse, 3, aResponse.Length - 3);
            foreach (string sInstance in sData.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] aParts = sInstance.Split(';');
                Dictionary<string, string> dValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i + 1 < aParts.Length; i += 2)
                {
                    dValues[aParts[i]] = aParts[i + 1];
                }
                string sServer, sInstanceName;
                if (dValues.TryGetValue("ServerName", out sServer))
                {
                    dValues.TryGetValue("InstanceName", out sInstanceName);
                    lServers.Add(new SqlServerInfo(sServer, sInstanceName));
                }
            }
            return lServers;
        }

        /// <summary>"Server" for the default instance, "Server\Instance" for a named one.</summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(sInstanceName) || sInstanceName.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
            {
                return sServerName;
            }
            return sServerName + "\\" + sInstanceName;
        }
    }
}
