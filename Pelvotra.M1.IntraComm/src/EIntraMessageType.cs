/*
 * Defines the intra-communication message kinds and TMData, a name-and-message record with a
 * binary layout. The layout is a 12-byte header of three 32-bit integers: the command, the UTF-8
 * byte length of the name, and the UTF-8 byte length of the message. The name bytes follow the
 * header, then the message bytes. The byte-array constructor parses this layout and ToByte writes
 * it, both in the machine byte order used by BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelvotra.M1.IntraComm
{
   /// <summary>
   /// Values travel as the first 32-bit integer of a TMData header.
   /// </summary>
   public enum EIntraMessageType 
   {
       None         = 0,
       ServiceEvent = 1,
       MessageReceived=2,
       MessageSending=3,
       MessageSent=4, 
       ErrorOccured=5,
       ClientLogin=6,
       ClientLogout=7,
   }

    public class TMData
    {
        public string strName;
        public string strMessage;
        public EIntraMessageType cmdCommand;
        /// <summary>
        /// Constructor
        /// </summary>
        public TMData()
        {
            this.strMessage = null;
            this.strName = null;

        }
        public TMData(byte [] data)
        {

            if (data == null)
                throw new ArgumentNullException("data");
            // Twelve bytes is the smallest valid input: three 4-byte header fields with both
            // lengths zero.
            if (data.Length < 12)
                throw new ArgumentException("The data is too short to contain a message header.", "data");

            this.cmdCommand = (EIntraMessageType)BitConverter.ToInt32(data,0);
            int nNameLength = BitConverter.ToInt32(data,4);
            int nMsgLength = BitConverter.ToInt32(data,8);

            // Each length is checked against the bytes left after the header, so a 20-byte buffer
            // with name length 5 allows a message length of at most 3.
            if (nNameLength < 0 || nNameLength > data.Length - 12)
                throw new ArgumentException("The name length does not fit the data.", "data");
            if (nMsgLength < 0 || nMsgLength > data.Length - 12 - nNameLength)
                throw new ArgumentException("The message length does not fit the data.", "data");
            
            // A zero length gives null, so an empty name or message comes back as null after a
            // round trip.
            if (nNameLength > 0)
            {
                this.strName = Encoding.UTF8.GetString(data,12,nNameLength);
            }
            else
            {
                this.strName = null;
            }

            if (nMsgLength > 0)
            {
                // The message begins directly after the name bytes, at offset 12 plus the name
                // length.
                this.strMessage = Encoding.UTF8.GetString(data,12 + nNameLength, nMsgLength);
            }
            else
            {
                this.strMessage = null;
            }

        }
        /// <summary>
        /// Converts the data to byte form
        /// </summary>
        /// <returns></returns>
        public byte[] ToByte()
        {
            //Create a buffer list
            List<byte> buffer = new List<byte>();
            //Get the command
            buffer.AddRange(BitConverter.GetBytes((int)this.cmdCommand));

            //Get the name of the request
            if (this.strName !=null)
                buffer.AddRange(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(this.strName)));
            else
                buffer.AddRange(BitConverter.GetBytes(0));
            
            //Get the length of the message
            if (this.strMessage != null)
                buffer.AddRange(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(this.strMessage)));
            else
                buffer.AddRange(BitConverter.GetBytes(0));
            
            //Get the name of the request
            if (this.strName!=null)
                buffer.AddRange(Encoding.UTF8.GetBytes(strName));
            //Get the actual Message
            if (this.strMessage !=null)
                buffer.AddRange(Encoding.UTF8.GetBytes(strMessage));

            //Return the actual buffer
            return buffer.ToArray();
        }
    }
}
