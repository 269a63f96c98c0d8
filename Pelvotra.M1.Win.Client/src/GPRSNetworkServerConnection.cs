/*
 * Holds the address and port of a GPRS server. The constructor sets both, and the two properties
 * can read or replace them later.
 */
using System.Net.Sockets;

namespace Pelvotra.M1.Win.Client
{
    public class GPRSNetworkServerConnection
    {
        private string sMainIPServer;
        private int sMainGprsPort = 9566;
        private Socket _socketMainConnect = null;

        public string Server_IPAddress
        {
            get { return this.sMainIPServer; }
            set { this.sMainIPServer = value; }
        }

        public int Server_Port
        {
            get { return this.sMainGprsPort; }
            set { this.sMainGprsPort = value; }
        }

        /// <summary>
        /// The address and port are stored as given, without checks, and the given port replaces
        /// the field's initial 9566.
        /// </summary>
        public GPRSNetworkServerConnection(string  sIPAddress, int nPort)
        {
            this.sMainIPServer = sIPAddress;
            this.sMainGprsPort = nPort;                        
        }
        
        public void Start()
        {

        }
    }

}
