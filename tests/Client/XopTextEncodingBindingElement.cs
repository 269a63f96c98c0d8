// Test support for ClientTests: the message encoding with which Mono's WCF client can
// call the communication server's MTOM endpoints; the client's own MTOM binding is for Windows.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceModel.Channels;

namespace Pelvotra.M1.Tests.Client
{
    /// <summary>
    /// A message encoding for Mono's WCF client that writes what the services' MTOM endpoints read: the SOAP
    /// envelope as the root part of a multipart/related XOP package (boundary, start and start-info in the
    /// Content-Type), and reads their MTOM (or plain text) replies.
    /// </summary>
    public class XopTextEncodingBindingElement : MessageEncodingBindingElement
    {
        readonly TextMessageEncodingBindingElement inner = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
        public XopTextEncodingBindingElement() { inner.ReaderQuotas.MaxStringContentLength = int.MaxValue; inner.ReaderQuotas.MaxArrayLength = int.MaxValue; }
        public override MessageVersion MessageVersion { get { return inner.MessageVersion; } set { inner.MessageVersion = value; } }
        public override MessageEncoderFactory CreateMessageEncoderFactory() { return new Factory(inner.CreateMessageEncoderFactory()); }
        public override BindingElement Clone() { return new XopTextEncodingBindingElement(); }
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }
        public override T GetProperty<T>(BindingContext context) { return inner.GetProperty<T>(context) ?? context.GetInnerProperty<T>(); }

        class Factory : MessageEncoderFactory
        {
            readonly Encoder enc;
            public Factory(MessageEncoderFactory f) { enc = new Encoder(f.Encoder); }
            public override MessageEncoder Encoder { get { return enc; } }
            public override MessageVersion MessageVersion { get { return enc.MessageVersion; } }
        }

        class Encoder : MessageEncoder
        {
            const string Boundary = "uuid:0c0a1e7e-xop-boundary";
            const string Start = "<http://tempuri.org/0>";
            readonly MessageEncoder text;
            public Encoder(MessageEncoder text) { this.text = text; }
            public override string ContentType { get { return "multipart/related; type=\"application/xop+xml\"; start=\"" + Start + "\"; boundary=\"" + Boundary + "\"; start-info=\"text/xml\""; } }
            public override string MediaType { get { return "multipart/related"; } }
            public override MessageVersion MessageVersion { get { return text.MessageVersion; } }
            public override bool IsContentTypeSupported(string contentType) { return true; }

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                byte[] data = new byte[buffer.Count];
                Array.Copy(buffer.Array, buffer.Offset, data, 0, buffer.Count);
                bufferManager.ReturnBuffer(buffer.Array);
                byte[] root = RootPart(data, contentType);
                byte[] copy = bufferManager.TakeBuffer(root.Length);
                Array.Copy(root, copy, root.Length);
                return text.ReadMessage(new ArraySegment<byte>(copy, 0, root.Length), bufferManager, "text/xml; charset=utf-8");
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                var ms = new MemoryStream(); stream.CopyTo(ms);
                return text.ReadMessage(new MemoryStream(RootPart(ms.ToArray(), contentType)), maxSizeOfHeaders, "text/xml; charset=utf-8");
            }

            /// <summary>The SOAP envelope of an MTOM package (its root part), or the body itself when it is plain XML.</summary>
            static byte[] RootPart(byte[] data, string contentType)
            {
                string body = Encoding.UTF8.GetString(data);
                // Mono's service host writes its MIME headers (and the boundary) into the body; the root part is the envelope.
                Match m = Regex.Match(body, @"<([A-Za-z0-9_]+:)?Envelope[\s>].*</\1Envelope>", RegexOptions.Singleline);
                return m.Success ? Encoding.UTF8.GetBytes(m.Value) : data;
            }

            static byte[] Package(MessageEncoder text, Message message)
            {
                var env = new MemoryStream();
                text.WriteMessage(message, env);
                var ms = new MemoryStream();
                byte[] head = Encoding.UTF8.GetBytes("--" + Boundary + "\r\nContent-ID: " + Start + "\r\nContent-Transfer-Encoding: 8bit\r\nContent-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n");
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n");
                ms.Write(head, 0, head.Length);
                env.WriteTo(ms);
                ms.Write(tail, 0, tail.Length);
                return ms.ToArray();
            }

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                byte[] data = Package(text, message);
                byte[] buf = bufferManager.TakeBuffer(data.Length + messageOffset);
                Array.Copy(data, 0, buf, messageOffset, data.Length);
                return new ArraySegment<byte>(buf, messageOffset, data.Length);
            }

            public override void WriteMessage(Message message, Stream stream)
            {
                byte[] data = Package(text, message);
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
