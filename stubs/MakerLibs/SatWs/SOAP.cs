// Stand-in for the maker's SOAP helper LORVAVEX.EVRERA.BusinessLayer.CLS_WebService.SOAP (EVRERA library): it POSTs a
// hand-written SOAP envelope (WsRequestInfo.CustomSoapRequestString) through the caller's HttpWebRequest and hands back
// the reply, a fault (HTTP 500) included, as an XDocument with the XML namespaces removed, as its callers read it
// (element and attribute names matched without namespace). Only the members the in-build code calls.
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace LORVAVEX.EVRERA.BusinessLayer.CLS_WebService
{
    public class SOAP
    {
        public SOAP(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }

        /// <summary>
        /// Sends the request. Without a CustomHttpRequest the POST goes to Url with the SoapAction header. A transport
        /// failure with no HTTP reply throws the WebException.
        /// </summary>
        public WsResponseInfo Invoke(ref WsRequestInfo info)
        {
            HttpWebRequest request = info.CustomHttpRequest;
            if (request == null)
            {
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=UTF-8";
                request.Headers.Add("SOAPAction", "\"" + info.SoapAction + "\"");
            }

            string envelope = info.CustomSoapRequestString ?? string.Empty;
            byte[] body = new UTF8Encoding(false).GetBytes(envelope);
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            var response = new WsResponseInfo { RequestXml = StripNamespaces(envelope) };
            try
            {
                using (var reply = (HttpWebResponse)request.GetResponse())
                {
                    response.StatusCode = (int)reply.StatusCode;
                    response.ResponseString = Read(reply);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var reply = (HttpWebResponse)ex.Response)
                {
                    response.StatusCode = (int)reply.StatusCode;
                    response.ResponseString = Read(reply);
                }
            }
            response.ResponseXml = StripNamespaces(response.ResponseString);
            return response;
        }

        private static string Read(WebResponse reply)
        {
            using (var reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The document with every element and attribute under its local name and no namespace declarations; null for blank text.</summary>
        public static XDocument StripNamespaces(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            return new XDocument(Strip(XDocument.Parse(xml).Root));
        }

        private static XElement Strip(XElement element)
        {
            return new XElement(element.Name.LocalName,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).GroupBy(a => a.Name.LocalName)
                    .Select(g => new XAttribute(g.Key, g.First().Value)),
                element.Nodes().Select(n => n is XElement child ? Strip(child) : (object)n));
        }

        public class WsRequestInfo
        {
            public string SoapAction { get; set; }
            public string MethodName { get; set; }
            public HttpWebRequest CustomHttpRequest { get; set; }
            public string CustomSoapRequestString { get; set; }
        }

        public class WsResponseInfo
        {
            /// <summary>The request that was sent, namespaces removed.</summary>
            public XDocument RequestXml { get; set; }
            /// <summary>The reply, namespaces removed; null when the reply had no body.</summary>
            public XDocument ResponseXml { get; set; }
            public string ResponseString { get; set; }
            public int StatusCode { get; set; }
        }
    }
}
