using System;
using System.Net.Sockets;

namespace Pelvotra.M1.Network
{
    public delegate void OnGprsStarted(object sender);
    public delegate void OnGprsStartError(object sender, EAGprsStartErrorEventArgs eax);
    public delegate void OnGprsClientError(object sender, string description);
    public delegate void OnGprsClientConnectionAccepted(object sender, EAGprsClientAcceptedEventArgs eac);
    public delegate void OnGprsClientDataReceived(object sender, EAGprsClientDataReceivedEventArgs edr);
    public delegate void OnGprsClientDisconnected(object sender);
    public delegate void OnGprsClientDataSent(object sender, EAGprsClientDataSentEventArgs eds);
    public delegate void OnGprsClientDataSendError(object sender, EAGprsClientDataSentEventArgs eds);
    public delegate void OnGprsFileUploadProgressChanged(object sender, EAGprsUploadFileProgressChangedEventArgs pea);

    /// <summary>The listener could not start.</summary>
    public class EAGprsStartErrorEventArgs : EventArgs
    {
        public EAGprsStartErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>A device connected.</summary>
    public class EAGprsClientAcceptedEventArgs : EventArgs
    {
        public EAGprsClientAcceptedEventArgs(M1GprsClientConnection client)
        {
            Client = client;
        }

        public M1GprsClientConnection Client { get; private set; }
    }

    /// <summary>
    /// Bytes received from a connection. Parts of one packet that arrive apart are joined with
    /// Concat; Created tells when the first part arrived.
    /// </summary>
    public class EAGprsClientDataReceivedEventArgs : EventArgs
    {
        public EAGprsClientDataReceivedEventArgs(byte[] data)
        {
            Data = data ?? new byte[0];
            Created = DateTime.Now;
        }

        public byte[] Data { get; private set; }

        public DateTime Created { get; private set; }

        /// <summary>Time between this data's arrival and the given time, never negative.</summary>
        public TimeSpan GetAbsoluteDiff(DateTime other)
        {
            return (other - Created).Duration();
        }

        /// <summary>Appends the bytes of a later part.</summary>
        public void Concat(byte[] more)
        {
            if (more == null || more.Length == 0)
            {
                return;
            }
            byte[] joined = new byte[Data.Length + more.Length];
            Array.Copy(Data, 0, joined, 0, Data.Length);
            Array.Copy(more, 0, joined, Data.Length, more.Length);
            Data = joined;
        }
    }

    /// <summary>Bytes sent (or failed to be sent) to a connection, with the reference the sender gave them.</summary>
    public class EAGprsClientDataSentEventArgs : EventArgs
    {
        public EAGprsClientDataSentEventArgs(byte[] data, string guidReference)
        {
            Data = data;
            GuidReference = guidReference;
        }

        public byte[] Data { get; private set; }

        public string GuidReference { get; private set; }
    }

    /// <summary>One firmware packet was sent: its bytes, its number (from 1) and the number of packets.</summary>
    public class EAGprsUploadFileProgressChangedEventArgs : EventArgs
    {
        public EAGprsUploadFileProgressChangedEventArgs(byte[] packetSent, int packetCount, int packetMax)
        {
            PacketSent = packetSent;
            PacketCount = packetCount;
            PacketMax = packetMax;
        }

        public byte[] PacketSent { get; private set; }

        public int PacketCount { get; private set; }

        public int PacketMax { get; private set; }
    }
}
