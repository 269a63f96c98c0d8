using System;
using System.Net;
using System.Net.Sockets;

namespace Pelvotra.M1.IntraComm
{

    public delegate void OnDataReceived(object sender, TMIntraDataEventArgs eda);
    public class TMIntraServer
    {
        #region Variables
        private ProtocolType m_eProtocolType=ProtocolType.Udp;
        private int m_nPort =4455;
        private IPAddress _ipAddress = IPAddress.Any;
        private byte[] byteData = new byte[1024];
        
         /// <summary>
        /// Event that is called when data is received.
        /// </summary>
        public event OnDataReceived DataReceived;

        private Socket _socket;
        #endregion
        #region Properties

        /// <summary>
        /// Get/Set the Protocol Type used.
        /// </summary>
        public ProtocolType Protocol
        {
            set { m_eProtocolType = value; }
            get { return m_eProtocolType; }
        }

        /// <summary>
        /// Get/Set the port that is used.
        /// </summary>
        public int Port
        {
            set { m_nPort = value; }
            get { return m_nPort; }
        }

        /// <summary>
        /// Get/Set the IP address that is used.
        /// </summary>
        public IPAddress ListeningIP
        {
            set { _ipAddress = value; }
            get { return _ipAddress; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the server
        /// </summary>
        public void Initialize()
        {

            try
            {
                //Get the socket to open a dgram connection on
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, m_eProtocolType);
                //The Endpoint of the server
                IPEndPoint ipLocal = new IPEndPoint(_ipAddress, m_nPort);
                //Bind to the local IP Address and port.
                _socket.Bind(ipLocal);

                //Define the client on which the buffer would be received
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                //Define the endpoint
                EndPoint eClient = (EndPoint)client;
                //Start the aschyncronous receving method
                _socket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref eClient, new AsyncCallback(OnReceive), eClient);
            }
            catch (Exception Exp)
            {
                throw Exp;
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            try
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                EndPoint eClient = (EndPoint)client;
                
                //End the receive
                int nReceived = _socket.EndReceiveFrom(ar, ref eClient);

                if (DataReceived != null)
                {
                    byte[] byteReceived = new byte[nReceived];
                    Array.Copy(byteData, byteReceived, nReceived);
                    TMIntraDataEventArgs eda = new TMIntraDataEventArgs(byteReceived);
                    //Call back the data received function
                    DataReceived(this, eda);
                }

                //Restore a empty buffer
                byteData = new byte[1024];
                //Call the next receive
                _socket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref eClient, new AsyncCallback(OnReceive), eClient);
            }
            catch (Exception)
            {
                // A failed receive or handler still starts the next receive, so the server keeps listening.
                try
                {
                    EndPoint eClient = new IPEndPoint(IPAddress.Any, 0);
                    _socket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref eClient, new AsyncCallback(OnReceive), eClient);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
