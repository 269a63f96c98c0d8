/*
 * Builds a SOAP 1.1 request, wraps it as the single root part of an MTOM multipart/related body,
 * posts it, then cuts the envelope out of the reply text and returns the first element of its
 * Body. Callers pass parameters as alternating name and value; each value is written under the
 * tempuri.org namespace by a DataContractSerializer built for its runtime type, so the names must
 * match the operation's parameter names. Call<T> and Read<T> take that reply element and
 * deserialize its "<operation>Result" child, or any other named child, in the same way. A SOAP
 * fault in the reply is raised as SoapFaultException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Pelvotra.M1.Tests.WebComm
{
    /// <summary>
    /// Calls an operation of a hosted WCF service as a .NET Framework client with an MTOM binding
    /// does: a SOAP 1.1 envelope in the root part of a multipart/related message, its boundary, start
    /// and start-info in the HTTP Content-Type. Parameters and results go through the
    /// DataContractSerializer, as WCF serializes them.
    /// </summary>
    public class SoapClient
    {
        private const string Ns = "http://tempuri.org/";
        private readonly string _baseUri;

        /// <summary>HTTP request headers added to every call.</summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public SoapClient(string baseUri)
        {
            _baseUri = baseUri;
        }

        public XElement Call(string service, string contract, string operation, params object[] nameValues)
        {
            var body = new StringBuilder();
            // Fragment level without a declaration lets the writer emit only the operation
            // element, which is then pasted into the envelope string.
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment };
            using (var writer = XmlWriter.Create(body, settings))
            {
                writer.WriteStartElement(operation, Ns);
                // Pairs are read two at a time; a trailing name without a value is ignored.
                for (int i = 0; i + 1 < nameValues.Length; i += 2)
                {
                    string name = (string)nameValues[i];
                    object value = nameValues[i + 1];
                    // A null value is written by the serializer for object, which produces an
                    // element marked nil.
                    Type type = value == null ? typeof(object) : value.GetType();
                    new DataContractSerializer(type, name, Ns).WriteObject(writer, value);
                }
                writer.WriteEndElement();
            }

            string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + body + "</s:Body></s:Envelope>";
            // A fresh boundary per call; it must match the one named in the Content-Type header
            // set below.
            string boundary = "uuid:" + Guid.NewGuid() + "+id=1";
            string start = "<http://tempuri.org/0>";
            // The part's Content-ID equals the start parameter of the HTTP Content-Type, which is
            // how the receiver finds the root part holding the envelope.
            string message = "--" + boundary + "\r\n" +
                "Content-ID: " + start + "\r\n" +
                "Content-Transfer-Encoding: 8bit\r\n" +
                "Content-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n" +
                envelope + "\r\n--" + boundary + "--\r\n";

            var request = (HttpWebRequest)WebRequest.Create(_baseUri.TrimEnd('/') + "/" + service);
            request.Method = "POST";
            request.Proxy = null;
            request.KeepAlive = false;
            request.Timeout = 120000;
            request.ContentType = "multipart/related; type=\"application/xop+xml\"; start=\"" + start + "\"; boundary=\"" + boundary + "\"; start-info=\"text/xml\"";
            request.Headers["SOAPAction"] = "\"" + Ns + contract + "/" + operation + "\"";
            foreach (var header in Headers)
            {
                // Extra headers are set last, so one with the same name replaces a header set
                // above.
                request.Headers[header.Key] = header.Value;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            string responseText;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // An HTTP error status raises WebException, yet its response is read anyway so a
                // fault body can be parsed; only a failure with no response at all is rethrown.
                response = (HttpWebResponse)ex.Response;
                if (response == null) throw;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                responseText = reader.ReadToEnd();
            }

            // The reply is itself multipart; instead of parsing MIME, the text from the first
            // "<s:Envelope" to the last "</s:Envelope>" is taken, which relies on the "s" prefix.
            int startXml = responseText.IndexOf("<s:Envelope", StringComparison.Ordinal);
            int endXml = responseText.LastIndexOf("</s:Envelope>", StringComparison.Ordinal);
            if (startXml < 0 || endXml < 0)
            {
                throw new InvalidOperationException("No SOAP envelope in the answer: " + responseText);
            }
            // The length runs from the start tag through the closing tag: endXml minus startXml
            // plus the 13 characters of "</s:Envelope>".
            XElement envelopeOut = XElement.Parse(responseText.Substring(startXml, endXml - startXml + "</s:Envelope>".Length));
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            // The first child of Body is either the operation's response element or a Fault.
            XElement result = envelopeOut.Element(soap + "Body").Elements().First();
            if (result.Name == soap + "Fault")
            {
                // In SOAP 1.1, faultstring is an unqualified child of Fault, hence the plain name.
                throw new SoapFaultException((string)result.Element("faultstring"));
            }
            return result;
        }

        /// <summary>Calls the operation and reads its return value as T.</summary>
        public T Call<T>(string service, string contract, string operation, params object[] nameValues)
        {
            XElement response = Call(service, contract, operation, nameValues);
            // The return value's element is the operation name plus "Result", e.g. Authenticate
            // gives AuthenticateResult.
            return Read<T>(response, operation + "Result");
        }

        /// <summary>Reads the element name of a response (a result or an out parameter) as T.</summary>
        public static T Read<T>(XElement response, string name)
        {
            XElement element = response.Element(XName.Get(name, Ns));
            // A missing element gives default(T): null for classes, 0 for int, false for bool.
            if (element == null) return default(T);
            using (XmlReader reader = element.CreateReader())
            {
                // The serializer's root name and namespace must match the element, or ReadObject
                // fails.
                return (T)new DataContractSerializer(typeof(T), name, Ns).ReadObject(reader);
            }
        }
    }

    public class SoapFaultException : Exception
    {
        public SoapFaultException(string message) : base(message) { }
    }
}
