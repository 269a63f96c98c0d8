using System;
using System.Net;
using System.Net.Sockets;

namespace Pelvotra.M1.IntraComm
{
    public class TMIntraDataPost
    {
        private string sIPAddressOfReceiptient = string.Empty;
        private Socket _socket;
        private byte[] btDataToSend;
        /// <summary>
        /// Send the data to the client specified
        /// </summary>
        /// <param name="sData">The data that needs to be send</param>
        /// <param name="sIPAddress">The IP address that the data needs be sent to</param>
        /// <param name="nPort">The port that the data needs be sent to</param>
        /// <param name="pProtocol">The protocol used to send the data</param>
        public void SendData(byte [] sData, string sIPAddress, int nPort, ProtocolType pProtocol)
        {
            try
            {
                //define the variables
                btDataToSend = sData;
                byte[] byteData = btDataToSend;

                IPAddress ipClient = IPAddress.Parse(sIPAddress);
                IPEndPoint endPointClient = new IPEndPoint(ipClient,nPort);
            

                Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, pProtocol);
                _socket = sendSocket;
                EndPoint eClient = (EndPoint)endPointClient;
                //Begin broadcasting the data
                sendSocket.BeginSendTo(byteData, 0, byteData.Length, SocketFlags.None, eClient, new AsyncCallback(OnSend), sendSocket);

            }
            catch (Exception Exp)
            {
                throw Exp;
            }
        }

        private void OnSend(IAsyncResult ar)
        {
            Socket sendSocket = (Socket)ar.AsyncState;
            try
            {
                sendSocket.EndSendTo(ar);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            finally
            {
                sendSocket.Close();
            }
        }
    }
}
