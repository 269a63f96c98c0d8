using System;

namespace Pelvotra.M1.IntraComm
{
    public class TMIntraDataEventArgs : EventArgs
    {

        private byte[] byteReceived;
        /// <summary>
        /// Returns back the raw bytes that were received.
        /// </summary>
        public byte[] BytesReceived
        {
            get { return byteReceived; }
        }

        /// <summary>
        /// Initializes the IntraComm Data Event argument element
        /// </summary>
        /// <param name="bytesReceived"></param>
        public TMIntraDataEventArgs(byte [] bytesReceived)
        {
            byteReceived = bytesReceived;
        }

    }
}
