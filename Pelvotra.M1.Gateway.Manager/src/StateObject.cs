using System.Linq;
using System.Text;

namespace Pelvotra.M1.Gateway.Manager
{
    using System.Net.Sockets;

    // State object for receiving data from remote device.
    public class StateObject
    {
        // Size of receive buffer.
        public const int BufferSize = 1024;

        // Client socket.
        public Socket workSocket { get; set; }

        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];

        // Received data string.
        public StringBuilder sb { get; set; }
    }
}
