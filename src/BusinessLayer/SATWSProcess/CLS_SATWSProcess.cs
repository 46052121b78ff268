/*
 * Runs the SAT bulk CFDI download cycle with the company's e.firma certificate. The cycle has
 * three stages: request, verification and package download. Each request, verify and download
 * method calls GetOrCreatePFX before contacting a service. That call writes the PFX to disk and
 * sets the static PasswordPfx. GetToken then exchanges that certificate for a token, which is sent
 * in a "WRAP access_token" Authorization header. The current request path builds its SOAP envelope
 * by hand (GetWsRequestInfo, GetInnerSolicitud, GetXmlDsig) and reads the reply attributes back
 * with GetValue; verification and download use generated WCF clients. Those methods catch their
 * own exceptions and report through return values and ref parameters, while the shared PFX path
 * and password live in static fields seen by every caller in the process.
 */
using AuditaNET.Authenticator;
using AuditaNET.Downloader;
using AuditaNET.Requester;
using AuditaNET.Verifier;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Web;
using System.Xml.Linq;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.CFDIProcess;
using LORVAVEX.EVRERA.BusinessLayer;
using LORVAVEX.EVRERA.BusinessLayer.CLS_WebService;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using RequesterWS = AuditaNET.Requester;
using VerifierWS = AuditaNET.Verifier;
using DownloaderWS = AuditaNET.Downloader;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public class CLS_SATWSProcess
    {
        /// <summary>
        /// Per-instance message holder exposed through MssgGral; unlike the PFX fields it is not
        /// shared between callers.
        /// </summary>
        private string _MssgGral;
        /// <summary>
        /// Password of the PFX last loaded by GetOrCreatePFX; GetToken and every signature builder
        /// read it through PasswordPfx, so it must be set before them.
        /// </summary>
        private static string _PasswordPFX;
        /// <summary>
        /// Path of the PFX on disk; each web-service method reassigns it from GetOrCreatePFX before
        /// using it.
        /// </summary>
        private static string _FileNamePfX;

        #region Import library User32.dll
        /// <summary>
        /// Win32 imports used only by CreateTagForm to find a window by its title and bring it
        /// forward.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern IntPtr SetForegroundWindow(int hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int SW_COMMAND);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);
        #endregion

        #region Constructores

        /// <summary>
        /// Holds no setup; all web-service members are static, so an instance is only needed for
        /// CreateTagForm and MssgGral.
        /// </summary>
        public CLS_SATWSProcess()
        {
        }

        #endregion

        #region Propiedades
        public string MssgGral { get => _MssgGral; set => _MssgGral = value; }
        /// <summary>
        /// Static, so a password stored here is seen by every caller in the process until the next
        /// GetOrCreatePFX overwrites it.
        /// </summary>
        public static string PasswordPfx { get => _PasswordPFX; set => _PasswordPFX = value; }
        public static string FileNamePfX { get => _FileNamePfX; set => _FileNamePfX = value; }
        /// <summary>
        /// Base de datos de la empresa en curso: de ella se leen la e.firma (CLS_FIEL_BAL) y las verificaciones
        /// (CLS_Verificacion_BAL). Vacía, se usa la del sistema.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// La base de datos de la e.firma y las verificaciones: la propia del BAL; si no tiene, ConnectionString; si está
        /// vacía, la del sistema (GLOBAL.CONFIG.SystemConnectionString).
        /// </summary>
        internal static string GetConnectionString(string own)
        {
            // The first non-empty value wins, with null and empty treated alike: own "" with
            // ConnectionString "X" gives "X".
            if (!string.IsNullOrEmpty(own))
                return own;
            if (!string.IsNullOrEmpty(ConnectionString))
                return ConnectionString;
            return LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString;
        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Método que realiza la petición del WebService de descarga masiva de XMLs en la ruta especificada.
        ///
        /// 21/04/22 - Por política de seguridad SAT, el 26 de Febrero de 2022 se realizaron cambios a Web Services.
        /// Se actualizó el WSDL y todas las referencias al SAT y quedan descontinuados.
        ///
        /// Este método queda de respaldo
        /// </summary>
        /// <param name="SolicitudInfo">Datos de la solicitud</param>
        /// <param name="Tipo">Tipo de XML: CFDI o Retenciones</param>
        /// <returns>La solicitud de descarga masiva ejecutada</returns>
        [Obsolete("Este método quedó en desuso, ya que en 2022 el SAT cambió internamente sus WebServices y agregó nuevos parámetros a la solicitud, y cambiamos el código, pero con la misma url. (A este le pusimos OLD para marcarlo)")]
        public static string SendRequestWSSAT_OLD(ref CLS_SolicitudInfo SolicitudInfo, 
        TipoDescargaMasivaTerceros Tipo = TipoDescargaMasivaTerceros.CFDI)
        {


            // Uses the generated AuditaNET.Requester client and SignatureRequester. The result is
            // the error text, or an empty string once SolicitudInfo has been filled from the
            // reply.
            RespuestaSolicitudDescMasTercero _RespuestaSolicitudDescMasTercero = null;
            SolicitaDescargaServiceClient solicitaDescargaService = null;
            string _ResultOutput;

            try
            {
                #region Establecimeinto de Propiedades

                // GetOrCreatePFX must run first, because it sets PasswordPfx, which GetToken and
                // SignatureRequester read.
                FileNamePfX = GetOrCreatePFX();
                string strToken = GetToken(FileNamePfX, PasswordPfx);

                SolicitudDescargaMasivaTercero _SolicitudDescargaMasivaTercero = new SolicitudDescargaMasivaTercero();

                _SolicitudDescargaMasivaTercero.RfcSolicitante = SolicitudInfo.RFCSolicitante;
                _SolicitudDescargaMasivaTercero.RfcEmisor = SolicitudInfo.RFCEmisor;
                _SolicitudDescargaMasivaTercero.RfcReceptor = SolicitudInfo.RFCReceptor;
                // Formatting to whole seconds and parsing back drops any fraction of a second from
                // the request dates.
                _SolicitudDescargaMasivaTercero.FechaInicial = Convert.ToDateTime(SolicitudInfo.FechaInicial.ToString("yyyy-MM-ddTHH:mm:ss"));
                _SolicitudDescargaMasivaTercero.FechaFinal = Convert.ToDateTime(SolicitudInfo.FechaFinal.ToString("yyyy-MM-ddTHH:mm:ss"));
                _SolicitudDescargaMasivaTercero.TipoSolicitud = Tipo;
                _SolicitudDescargaMasivaTercero.Signature = SignatureRequester(FileNamePfX, PasswordPfx);

                #endregion

                // A new WCF client is created for each call.
                solicitaDescargaService = new SolicitaDescargaServiceClient();

                // The scope limits the Authorization header to the SolicitaDescarga call made
                // inside it.
                using (OperationContextScope scope = new OperationContextScope(solicitaDescargaService.InnerChannel))
                {
                    HttpRequestMessageProperty reqProp = new HttpRequestMessageProperty();
                    // This path URL-decodes the token before putting it in the header; the other
                    // methods insert it exactly as GetToken returned it.
                    reqProp.Headers["Authorization"] = "WRAP access_token=\"" + HttpUtility.UrlDecode(strToken) + "\"";
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = reqProp;
                    _RespuestaSolicitudDescMasTercero = solicitaDescargaService.SolicitaDescarga(_SolicitudDescargaMasivaTercero);
                }

                // A null reply becomes an exception, so the catch below turns it into the returned
                // error text.
                if (_RespuestaSolicitudDescMasTercero == null)
                {
                    throw new Exception("Respuesta a la solicitud de descarga: Sin respuesta");
                }

                // SolicitudInfo changes only after a non-null reply; on any failure it keeps its
                // earlier values.
                SolicitudInfo.IdSolicitud = _RespuestaSolicitudDescMasTercero.IdSolicitud;
                SolicitudInfo.CodEstatus = _RespuestaSolicitudDescMasTercero.CodEstatus;
                SolicitudInfo.Mensaje = _RespuestaSolicitudDescMasTercero.Mensaje;

                _ResultOutput = string.Empty;
            }
            catch (Exception ex)
            {
                // Every failure, including certificate, token or network errors, ends here.
                // Callers must treat a non-empty result as failure.
                _ResultOutput = string.Format("Error al realizar la solicitud de descarga de CFDIs al WebService: {0}", ex.Message);
            }

            return _ResultOutput;
        }

        /// <summary>
        /// Método que realiza la petición del WebService de descarga masiva de XMLs en la ruta especificada.
        /// 
        /// 21/04/22 - Por política de seguridad SAT, el 26 de Febrero de 2022 se realizaron cambios a Web Services, 
        /// Se actualizó el WSDL y todas las referencias al SAT. Actualmente implementamos la migración de Web Services
        /// </summary>
        /// <param name="SolicitudInfo">Datos de la solicitud</param>
        /// <param name="Tipo">Tipo de XML: CFDI o Retenciones</param>
        /// <returns>La solicitud de descarga masiva ejecutada</returns>
        public static string SendRequestWSSAT(ref CLS_SolicitudInfo SolicitudInfo, TipoDescargaMasivaTerceros Tipo = TipoDescargaMasivaTerceros.CFDI)
        {
            // Keeps the same contract as the older method, but sends a hand-built SOAP envelope
            // through SOAP.Invoke instead of a generated client call.
            SolicitaDescargaService.SolicitudDescargaMasivaTercero _SolicitudDescargaMasivaTercero;
            SolicitaDescargaService.RespuestaSolicitudDescMasTercero _RespuestaSolicitudDescMasTercero;
            string _ResultOutput;

            try
            {
                #region Establecimiento de Propiedades

                FileNamePfX = GetOrCreatePFX();
                string strToken = GetToken(FileNamePfX, PasswordPfx);

                _SolicitudDescargaMasivaTercero = new SolicitaDescargaService.SolicitudDescargaMasivaTercero();
                _SolicitudDescargaMasivaTercero.RfcSolicitante = SolicitudInfo.RFCSolicitante;
                _SolicitudDescargaMasivaTercero.RfcEmisor = SolicitudInfo.RFCEmisor;

                // The request always carries a one-item receptor list. An empty RFCReceptor
                // becomes a list holding an empty string, which GetInnerSolicitud writes as an
                // empty RfcReceptor element.
                if (string.IsNullOrEmpty(SolicitudInfo.RFCReceptor))
                    _SolicitudDescargaMasivaTercero.RfcReceptores = new string[] { string.Empty };
                else
                    _SolicitudDescargaMasivaTercero.RfcReceptores = new string[] { SolicitudInfo.RFCReceptor };

                // Same whole-second round trip as the older method, so fractional seconds are
                // dropped.
                _SolicitudDescargaMasivaTercero.FechaInicial = Convert.ToDateTime(SolicitudInfo.FechaInicial.ToString("yyyy-MM-ddTHH:mm:ss"));
                _SolicitudDescargaMasivaTercero.FechaFinal = Convert.ToDateTime(SolicitudInfo.FechaFinal.ToString("yyyy-MM-ddTHH:mm:ss"));
                // Only CFDI maps to CFDI; any other value of Tipo is sent as Metadata.
                _SolicitudDescargaMasivaTercero.TipoSolicitud = Tipo == TipoDescargaMasivaTerceros.CFDI ? SolicitaDescargaService.TipoDescargaMasivaTerceros.CFDI : SolicitaDescargaService.TipoDescargaMasivaTerceros.Metadata;
                // Marks both dates as set on the generated request object.
                _SolicitudDescargaMasivaTercero.FechaFinalSpecified = true;
                _SolicitudDescargaMasivaTercero.FechaInicialSpecified = true;
                // GetXmlDsig copies this object's digest, value, issuer, serial and certificate
                // into the envelope; it does not read the algorithm fields.
                _SolicitudDescargaMasivaTercero.Signature = SignatureSolicitaDescargaService(FileNamePfX, PasswordPfx);
                
                // The endpoint comes from the SolicitaDescargaServiceUrl setting, here and in
                // GetWsRequestInfo, where it is actually used.
                var soap = new SOAP(Properties.Settings.Default.SolicitaDescargaServiceUrl);
                // GetWsRequestInfo places the token in the HTTP Authorization header.
                // GetRespuestaSolicitud then maps the reply XML back to a response object.
                var info = GetWsRequestInfo(_SolicitudDescargaMasivaTercero, strToken);
                _RespuestaSolicitudDescMasTercero = GetRespuestaSolicitud(soap.Invoke(ref info));

                #endregion

                #region Verificación de respuesta

                // GetRespuestaSolicitud returns null when the call produced no response or no XML,
                // and that case ends up as the error text.
                if (_RespuestaSolicitudDescMasTercero == null)
                {
                    throw new Exception("Respuesta a la solicitud de descarga: Sin respuesta");
                }

                // Values missing from the reply come back from GetValue as empty strings rather
                // than null, so an empty IdSolicitud can still reach SolicitudInfo.
                SolicitudInfo.IdSolicitud = _RespuestaSolicitudDescMasTercero.IdSolicitud;
                SolicitudInfo.CodEstatus = _RespuestaSolicitudDescMasTercero.CodEstatus;
                SolicitudInfo.Mensaje = _RespuestaSolicitudDescMasTercero.Mensaje;

                #endregion

                _ResultOutput = string.Empty;
            }
            catch (Exception ex)
            {
                _ResultOutput = string.Format("Error al realizar la solicitud de descarga de CFDIs al WebService: {0}", ex.Message);
            }

            return _ResultOutput;
        }

        /// <summary>
        /// Reads IdSolicitud, CodEstatus and Mensaje as attributes of the
        /// SolicitaDescargaRecibidosResult element. It returns null only when there is no response
        /// or no XML; missing values become empty strings.
        /// </summary>
        private static SolicitaDescargaService.RespuestaSolicitudDescMasTercero GetRespuestaSolicitud(SOAP.WsResponseInfo response)
        {
            SolicitaDescargaService.RespuestaSolicitudDescMasTercero _RespuestaSolicitudDescMasTercero = null;            
            if (response != null && response.ResponseXml != null)
            {
                // In each path, the last name is an attribute and the names before it are elements
                // walked down from the document root.
                var idSolicitud = GetValue(response.ResponseXml, new string[] { "Envelope", "Body", "SolicitaDescargaRecibidosResponse", "SolicitaDescargaRecibidosResult", "IdSolicitud" });
                var codEstatus = GetValue(response.ResponseXml, new string[] { "Envelope", "Body", "SolicitaDescargaRecibidosResponse", "SolicitaDescargaRecibidosResult", "CodEstatus" });
                var mensaje = GetValue(response.ResponseXml, new string[] { "Envelope", "Body", "SolicitaDescargaRecibidosResponse", "SolicitaDescargaRecibidosResult", "Mensaje" });
                _RespuestaSolicitudDescMasTercero = new SolicitaDescargaService.RespuestaSolicitudDescMasTercero()
                {
                    IdSolicitud = idSolicitud,
                    CodEstatus = codEstatus,
                    Mensaje = mensaje
                };
            }

            return _RespuestaSolicitudDescMasTercero;
        }

        /// <summary>
        /// Walks a path through the document and returns an attribute value, or an empty string
        /// when any step is missing. The first name selects the root element, the middle names
        /// select child elements, and the last name is read as an attribute of the element reached.
        /// </summary>
        private static string GetValue(XDocument doc, params string[] path)
        {
            XElement _element = null;
            int i = 0;
            string value = string.Empty;
            // Example: for Envelope, Body, A, B, Id the loop steps through four elements and then
            // returns attribute Id of B. A missing element or attribute yields an empty string,
            // never an exception from the walk.
            foreach (string _path in path)
            {
                // With a one-name path this branch takes the only step, so the method returns the
                // empty initial value.
                if (i == 0) { _element = doc.Element(_path); }
                else if (i == path.Length - 1)
                {
                    // The attribute's presence is checked first, because Attribute returns null
                    // for a missing name and reading Value would then throw.
                    if (_element.Attributes(_path).Count() == 0)
                    {
                        return string.Empty;
                    }
                    value = _element.Attribute(_path).Value;
                }
                else
                {
                    _element = _element.Element(_path);
                }
                i++;
                // Checked after every step, so a missing intermediate element stops the walk
                // before the next Element call could run on null.
                if (_element == null)
                {
                    return string.Empty;
                }
            }
            return value;
        }

        /// <summary>
        /// Builds the HTTP request and the SOAP text that SOAP.Invoke sends. The body is assembled
        /// from fragments, and the order of the fragments matters.
        /// </summary>
        private static SOAP.WsRequestInfo GetWsRequestInfo(SolicitaDescargaService.SolicitudDescargaMasivaTercero solicitud, string token)
        {
            SOAP.WsRequestInfo _request = new SOAP.WsRequestInfo();
            string requestUrl = Properties.Settings.Default.SolicitaDescargaServiceUrl;
            _request.SoapAction = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaRecibidos";
            _request.MethodName = "SolicitaDescargaRecibidos";
            // A new HttpWebRequest is created on every call from the configured service URL.
            _request.CustomHttpRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
            _request.CustomHttpRequest.UserAgent = "Microsoft WCF Web Service Client 6.0.30319.28599";
            _request.CustomHttpRequest.Method = "POST";
            // The SOAPAction header carries the same value that SoapAction holds above.
            _request.CustomHttpRequest.Headers.Add("SOAPAction", "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaRecibidos");
            // The token goes in unchanged, without the URL decoding that the older request path
            // applies.
            _request.CustomHttpRequest.Headers.Add("Authorization", $"WRAP access_token=\"{token}\"");
            _request.CustomHttpRequest.ContentType = "text/xml; charset=UTF-8";
            _request.CustomHttpRequest.Accept = "text/xml";
            // Sixty minutes gives a timeout of 3,600,000 milliseconds.
            _request.CustomHttpRequest.Timeout = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
            var sb = new StringBuilder();
            sb.AppendLine($"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">");
            sb.AppendLine($"<s:Header/>");
            sb.AppendLine($"<s:Body>");

            sb.AppendLine($"<des:SolicitaDescargaRecibidos>");
            // The solicitud start tag is left open here. GetInnerSolicitud appends its attributes
            // and closes the tag. GetXmlDsig then writes the Signature inside it before the
            // closing tag below.
            sb.AppendLine($"<des:solicitud ");
            GetInnerSolicitud(ref sb, solicitud);
            GetXmlDsig(ref sb, solicitud);
            sb.AppendLine($"</des:solicitud>");
            sb.AppendLine($"</des:SolicitaDescargaRecibidos>");
            sb.AppendLine($"</s:Body>");
            sb.AppendLine($"</s:Envelope>");
            var soapRequest = sb.ToString();

            _request.CustomSoapRequestString = soapRequest;


            return _request;
        }

        /// <summary>
        /// Writes the attributes of the open solicitud tag, closes the tag and writes the
        /// RfcReceptores list. Only the first item of the receptor array is ever written.
        /// </summary>
        private static void GetInnerSolicitud(ref StringBuilder sb, SolicitaDescargaService.SolicitudDescargaMasivaTercero solicitud)
        {
            // Dates are written in the same whole-second pattern used when the request object was
            // filled.
            sb.AppendLine($"FechaInicial=\"{solicitud.FechaInicial.ToString("yyyy-MM-ddTHH:mm:ss")}\" ");
            sb.AppendLine($"FechaFinal=\"{solicitud.FechaFinal.ToString("yyyy-MM-ddTHH:mm:ss")}\" ");
            sb.AppendLine($"RfcEmisor=\"{solicitud.RfcEmisor}\"  ");
            sb.AppendLine($"RfcSolicitante=\"{solicitud.RfcSolicitante}\"  ");
            // The enum is written by its name through ToString, so the value is CFDI or Metadata.
            sb.AppendLine($"TipoSolicitud=\"{solicitud.TipoSolicitud}\"  ");
            // This attribute is always sent, with no value.
            sb.AppendLine($"RfcACuentaTerceros=\"{string.Empty}\"  ");
            // The leading ">" closes the solicitud start tag opened in GetWsRequestInfo.
            sb.AppendLine($"><des:RfcReceptores>");

            // A null array, an empty array and a blank first item all produce the empty element;
            // otherwise the first RFC is written.
            if (solicitud.RfcReceptores != null && solicitud.RfcReceptores.Length > 0
                && !string.IsNullOrWhiteSpace(solicitud.RfcReceptores[0]?.ToString()))
            {
                sb.AppendLine($"<des:RfcReceptor>{solicitud.RfcReceptores[0].ToString()}</des:RfcReceptor>");
            }
            else
            {
                sb.AppendLine($"<des:RfcReceptor />"); 
            }

            sb.AppendLine($"</des:RfcReceptores>");
        }

        /// <summary>
        /// Writes the signature object's values as XML-DSig elements under the des prefix. The
        /// algorithm URIs are fixed text, so only the digest, signature value, issuer, serial
        /// number and certificate come from the object.
        /// </summary>
        private static void GetXmlDsig(ref StringBuilder sb, SolicitaDescargaService.SolicitudDescargaMasivaTercero solicitud)
        {
            // Byte arrays are written as Base64. A null Signature or null nested part throws here,
            // and SendRequestWSSAT's catch reports it.
            var digestValue = Convert.ToBase64String(solicitud.Signature.SignedInfo.Reference.DigestValue);
            var signature = Convert.ToBase64String(solicitud.Signature.SignatureValue, 0, solicitud.Signature.SignatureValue.Length);
            var issuerName = solicitud.Signature.KeyInfo.X509Data.X509IssuerSerial.X509IssuerName;
            var serialNumber = solicitud.Signature.KeyInfo.X509Data.X509IssuerSerial.X509SerialNumber;
            var certificate = Convert.ToBase64String(solicitud.Signature.KeyInfo.X509Data.X509Certificate, 0, solicitud.Signature.KeyInfo.X509Data.X509Certificate.Length);

            

            sb.AppendLine($"<des:Signature>");
            sb.AppendLine($"<des:SignedInfo>");
            sb.AppendLine($"<des:CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\"></des:CanonicalizationMethod>");
            sb.AppendLine($"<des:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"></des:SignatureMethod>");
            sb.AppendLine($"<des:Reference URI=\"\">");
            sb.AppendLine($"<des:Transforms>");
            sb.AppendLine($"<des:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"></des:Transform>");
            sb.AppendLine($"</des:Transforms>");
            sb.AppendLine($"<des:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"></des:DigestMethod>");
            sb.AppendLine($"<des:DigestValue>{digestValue}</des:DigestValue>");
            sb.AppendLine($"</des:Reference>");
            sb.AppendLine($"</des:SignedInfo>");
            sb.AppendLine($"<des:SignatureValue>{signature}</des:SignatureValue>");
            sb.AppendLine($"<des:KeyInfo>");
            sb.AppendLine($"<des:X509Data>");
            sb.AppendLine($"<des:X509IssuerSerial>");
            sb.AppendLine($"<des:X509IssuerName>{issuerName}</des:X509IssuerName>");
            sb.AppendLine($"<des:X509SerialNumber>{serialNumber}</des:X509SerialNumber>");
            sb.AppendLine($"</des:X509IssuerSerial>");
            sb.AppendLine($"<des:X509Certificate>{certificate}</des:X509Certificate>");
            sb.AppendLine($"</des:X509Data>");
            sb.AppendLine($"</des:KeyInfo>");
            sb.AppendLine($"</des:Signature>");
        }






        /// <summary>
        /// Crear un obejto de firma
        /// </summary>
        /// <param name="path">Ruta del archivo PFX</param>
        /// <param name="password">Contraseña del archivo PFX</param>
        /// <returns>Un objeto SignatureType para ser usado en el WebService</returns>
        public static RequesterWS.SignatureType SignatureRequester(string path, string password)
        {
            // Loads the PFX and fills a Requester signature object. DigestValue gets the
            // certificate hash, SignatureValue the public key bytes, and KeyInfo the issuer name,
            // serial number string and raw certificate. A missing file or wrong password throws
            // from the constructor.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(path, password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
            var s = new RequesterWS.SignatureType
            {
                SignedInfo = new RequesterWS.SignedInfoType
                {
                    CanonicalizationMethod = new RequesterWS.CanonicalizationMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    SignatureMethod = new RequesterWS.SignatureMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    Reference = new RequesterWS.ReferenceType
                    {
                        DigestMethod = new RequesterWS.DigestMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                        DigestValue = cert.GetCertHash()
                    }
                },
                SignatureValue = cert.GetPublicKey(),
                KeyInfo = new RequesterWS.KeyInfoType
                {
                    X509Data = new RequesterWS.X509DataType()
                    {
                        X509IssuerSerial = new RequesterWS.X509IssuerSerialType() { X509IssuerName = cert.IssuerName.Name, X509SerialNumber = cert.GetSerialNumberString() },
                        X509Certificate = cert.RawData
                    }
                }
            };
            return s;
        }

        public static SolicitaDescargaService.SignatureType SignatureSolicitaDescargaService(string path, string password)
        {
            // Same shape as SignatureRequester, built from the SolicitaDescargaService types that
            // SendRequestWSSAT and GetXmlDsig use.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(path, password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
            var s = new SolicitaDescargaService.SignatureType
            {
                SignedInfo = new SolicitaDescargaService.SignedInfoType
                {
                    CanonicalizationMethod = new SolicitaDescargaService.CanonicalizationMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    SignatureMethod = new SolicitaDescargaService.SignatureMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    Reference = new SolicitaDescargaService.ReferenceType
                    {
                        DigestMethod = new SolicitaDescargaService.DigestMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                        DigestValue = cert.GetCertHash()
                    }
                },
                SignatureValue = cert.GetPublicKey(),
                KeyInfo = new SolicitaDescargaService.KeyInfoType
                {
                    X509Data = new SolicitaDescargaService.X509DataType()
                    {
                        X509IssuerSerial = new SolicitaDescargaService.X509IssuerSerialType() { X509IssuerName = cert.IssuerName.Name, X509SerialNumber = cert.GetSerialNumberString() },
                        X509Certificate = cert.RawData
                    }
                }
            };
            return s;
        }

        /// <summary>
        /// Verifica el estado de una solicitud de descarga SAT.
        /// 
        /// 21/04/22 - Por política de seguridad SAT, el 26 de Febrero de 2022 se realizaron cambios a Web Services.
        /// Se actualizó el WSDL y todas las referencias al SAT y quedan descontinuados.
        ///
        /// Este método queda de respaldo
        /// </summary>
        /// <param name="SolicitudInfo">Información de la solicitud y otras para ser verificada</param>
        /// <returns>Información de la verificación</returns>
        [Obsolete("Este método quedó en desuso, ya que en 2022 el SAT cambió internamente sus WebServices, y cambiamos el código, pero con la misma url. (A este le pusimos OLD para marcarlo)")]
        public static CLS_VerificacionInfo VerifyRequestWSSAT_OLD(ref CLS_SolicitudInfo SolicitudInfo)
        {
            // Asks the Verifier service about SolicitudInfo.IdSolicitud and builds a
            // CLS_VerificacionInfo with one CLS_PaqueteInfo per package id. Any failure returns
            // null, so no error text reaches the caller.
            RespuestaVerificaSolicitudDescMasTercero _RespuestaVerificaSolicitudDescMasTercero = null;
            VerificaSolicitudDescargaServiceClient _verificaSolicitudDescargaService;
            List<CLS_PaqueteInfo> _Paquetes;
            CLS_VerificacionInfo _VerificacionInfo;

            try
            {
                FileNamePfX = GetOrCreatePFX();
                string strToken = GetToken(FileNamePfX, PasswordPfx);

                var verificaSolicitudDescargaMasivaTercero = new VerificaSolicitudDescargaMasivaTercero
                {
                    IdSolicitud = SolicitudInfo.IdSolicitud,
                    RfcSolicitante = SolicitudInfo.RFCSolicitante,
                    Signature = SignatureVerifier(FileNamePfX, PasswordPfx)
                };
                // A new WCF client is created for each verification.
                _verificaSolicitudDescargaService = new VerificaSolicitudDescargaServiceClient();

                _RespuestaVerificaSolicitudDescMasTercero = null;

                using (OperationContextScope scope = new OperationContextScope(_verificaSolicitudDescargaService.InnerChannel))
                {
                    var reqProp = new HttpRequestMessageProperty();
                    reqProp.Headers["Authorization"] = "WRAP access_token=\"" + strToken + "\"";
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = reqProp;
                    _RespuestaVerificaSolicitudDescMasTercero = _verificaSolicitudDescargaService.VerificaSolicitudDescarga(verificaSolicitudDescargaMasivaTercero);
                }

                if (_RespuestaVerificaSolicitudDescMasTercero == null)
                {
                    throw new Exception("Respuesta de la verificación de la descarga: Sin respuesta");
                }

                _Paquetes = new List<CLS_PaqueteInfo>();

                // When IdsPaquetes is null the package list stays empty and IdsPaquete below
                // becomes an empty string.
                if (_RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes != null)
                {
                    foreach (string _IdPaquete in _RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes)
                    {
                        _Paquetes.Add(new CLS_PaqueteInfo { IdPaquete = _IdPaquete });
                    }
                }

                // IdsPaquete joins the package ids with commas: ids A and B give "A,B".
                _VerificacionInfo = new CLS_VerificacionInfo()
                {
                    EstadoSolicitud = _RespuestaVerificaSolicitudDescMasTercero.EstadoSolicitud.ToString(),
                    CodigoEstadoSolicitud = _RespuestaVerificaSolicitudDescMasTercero.CodigoEstadoSolicitud,
                    CodEstatus = _RespuestaVerificaSolicitudDescMasTercero.CodEstatus,
                    Mensaje = _RespuestaVerificaSolicitudDescMasTercero.Mensaje,
                    NumeroCFDIs = _RespuestaVerificaSolicitudDescMasTercero.NumeroCFDIs,
                    RFCSolicitante = SolicitudInfo.RFCSolicitante,
                    IdSolicitud = SolicitudInfo.IdSolicitud,
                    IdsPaquete = _RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes != null ? string.Join(",", _RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes) : string.Empty,
                    Paquetes = _Paquetes,
                    EstatusAuditaNET = _RespuestaVerificaSolicitudDescMasTercero.EstadoSolicitud
                };

                // The state value is cast straight to the local Estatus enum; Enum.GetName returns
                // null when the number matches no member.
                SolicitudInfo.EstatusAuditaNET = (CLS_SolicitudInfo.Estatus)_VerificacionInfo.EstatusAuditaNET;
                SolicitudInfo.DescEstatusAuditaNET = Enum.GetName(typeof(CLS_SolicitudInfo.Estatus), SolicitudInfo.EstatusAuditaNET);
            }
            catch (Exception)
            {
                // Every exception, from loading the certificate to the service call, collapses to
                // a null result, and SolicitudInfo keeps its previous status.
                _VerificacionInfo = null;
            }

            return _VerificacionInfo;
        }

        /// <summary>
        /// Verifica el estado de una solicitud de descarga SAT.
        /// 
        /// 21/04/22 - Por política de seguridad SAT, el 26 de Febrero de 2022 se realizaron cambios a Web Services e inicia la migración.
        /// Se actualizó el WSDL y todas las referencias al SAT. 
        /// </summary>
        /// <param name="SolicitudInfo">Información de la solicitud y otras para ser verificada</param>
        /// <returns>Información de la verificación</returns>
        public static CLS_VerificacionInfo VerifyRequestWSSAT(ref CLS_SolicitudInfo SolicitudInfo)
        {
            // Follows the same steps and returns the same result shape as the older method, using
            // the VerificaSolicitudDescargaService client and SignatureVerifierService.
            VerificaSolicitudDescargaService.RespuestaVerificaSolicitudDescMasTercero _RespuestaVerificaSolicitudDescMasTercero = null;
            VerificaSolicitudDescargaService.VerificaSolicitudDescargaServiceClient _verificaSolicitudDescargaService;
            List<CLS_PaqueteInfo> _Paquetes;
            CLS_VerificacionInfo _VerificacionInfo;

            try
            {
                FileNamePfX = GetOrCreatePFX();
                string strToken = GetToken(FileNamePfX, PasswordPfx);

                var verificaSolicitudDescargaMasivaTercero = new VerificaSolicitudDescargaService.VerificaSolicitudDescargaMasivaTercero
                {
                    IdSolicitud = SolicitudInfo.IdSolicitud,
                    RfcSolicitante = SolicitudInfo.RFCSolicitante,
                    Signature = SignatureVerifierService(FileNamePfX, PasswordPfx)
                };
                _verificaSolicitudDescargaService = new VerificaSolicitudDescargaService.VerificaSolicitudDescargaServiceClient();

                // The Authorization header is attached only to the call made inside this scope.
                using (OperationContextScope scope = new OperationContextScope(_verificaSolicitudDescargaService.InnerChannel))
                {
                    var reqProp = new HttpRequestMessageProperty();
                    reqProp.Headers["Authorization"] = "WRAP access_token=\"" + strToken + "\"";
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = reqProp;
                    _RespuestaVerificaSolicitudDescMasTercero = _verificaSolicitudDescargaService.VerificaSolicitudDescarga(verificaSolicitudDescargaMasivaTercero);
                }

                if (_RespuestaVerificaSolicitudDescMasTercero == null)
                {
                    throw new Exception("Respuesta de la verificación de la descarga: Sin respuesta");
                }

                _Paquetes = new List<CLS_PaqueteInfo>();

                if (_RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes != null)
                {
                    foreach (string _IdPaquete in _RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes)
                    {
                        _Paquetes.Add(new CLS_PaqueteInfo { IdPaquete = _IdPaquete });
                    }
                }

                _VerificacionInfo = new CLS_VerificacionInfo()
                {
                    EstadoSolicitud = _RespuestaVerificaSolicitudDescMasTercero.EstadoSolicitud.ToString(),
                    CodigoEstadoSolicitud = _RespuestaVerificaSolicitudDescMasTercero.CodigoEstadoSolicitud,
                    CodEstatus = _RespuestaVerificaSolicitudDescMasTercero.CodEstatus,
                    Mensaje = _RespuestaVerificaSolicitudDescMasTercero.Mensaje,
                    NumeroCFDIs = _RespuestaVerificaSolicitudDescMasTercero.NumeroCFDIs,
                    RFCSolicitante = SolicitudInfo.RFCSolicitante,
                    IdSolicitud = SolicitudInfo.IdSolicitud,
                    IdsPaquete = _RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes != null ? string.Join(",", _RespuestaVerificaSolicitudDescMasTercero.IdsPaquetes) : string.Empty,
                    Paquetes = _Paquetes,
                    EstatusAuditaNET = _RespuestaVerificaSolicitudDescMasTercero.EstadoSolicitud
                };

                // SolicitudInfo receives the new status only when the whole call succeeded.
                SolicitudInfo.EstatusAuditaNET = (CLS_SolicitudInfo.Estatus)_VerificacionInfo.EstatusAuditaNET;
                SolicitudInfo.DescEstatusAuditaNET = Enum.GetName(typeof(CLS_SolicitudInfo.Estatus), SolicitudInfo.EstatusAuditaNET);
            }
            catch (Exception)
            {
                _VerificacionInfo = null;
            }

            return _VerificacionInfo;
        }

        /// <summary>
        /// Crear un obejto de firma
        /// </summary>
        /// <param name="path">Ruta del archivo PFX</param>
        /// <param name="password">Contraseña del archivo PFX</param>
        /// <returns>Un objeto SignatureType para ser usado en el WebService</returns>
        public static VerifierWS.SignatureType SignatureVerifier(string path, string password)
        {
            // Same fields as SignatureRequester, built from the Verifier types that
            // VerifyRequestWSSAT_OLD sends.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(path, password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
            var s = new VerifierWS.SignatureType
            {
                SignedInfo = new VerifierWS.SignedInfoType
                {
                    CanonicalizationMethod = new VerifierWS.CanonicalizationMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    SignatureMethod = new VerifierWS.SignatureMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    Reference = new VerifierWS.ReferenceType
                    {
                        DigestMethod = new VerifierWS.DigestMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                        DigestValue = cert.GetCertHash()
                    }
                },
                SignatureValue = cert.GetPublicKey(),
                KeyInfo = new VerifierWS.KeyInfoType
                {
                    X509Data = new VerifierWS.X509DataType()
                    {
                        X509IssuerSerial = new VerifierWS.X509IssuerSerialType() { X509IssuerName = cert.IssuerName.Name, X509SerialNumber = cert.GetSerialNumberString() },
                        X509Certificate = cert.RawData
                    }
                }
            };
            return s;
        }

        public static VerificaSolicitudDescargaService.SignatureType SignatureVerifierService(string path, string password)
        {
            // Same fields as the other builders, built from the VerificaSolicitudDescargaService
            // types that VerifyRequestWSSAT sends.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(path, password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
            var s = new VerificaSolicitudDescargaService.SignatureType
            {
                SignedInfo = new VerificaSolicitudDescargaService.SignedInfoType
                {
                    CanonicalizationMethod = new VerificaSolicitudDescargaService.CanonicalizationMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    SignatureMethod = new VerificaSolicitudDescargaService.SignatureMethodType() { Algorithm = "http://www.w3.org/2000/09/xmldsig#rsa-sha1" },
                    Reference = new VerificaSolicitudDescargaService.ReferenceType
                    {
                        DigestMethod = new VerificaSolicitudDescargaService.DigestMethodType() { Algorithm = "http://www.w3.org/2000/09/xmldsig#sha1" },
                        DigestValue = cert.GetCertHash()
                    }
                },
                SignatureValue = cert.GetPublicKey(),
                KeyInfo = new VerificaSolicitudDescargaService.KeyInfoType
                {
                    X509Data = new VerificaSolicitudDescargaService.X509DataType()
                    {
                        X509IssuerSerial = new VerificaSolicitudDescargaService.X509IssuerSerialType() { X509IssuerName = cert.IssuerName.Name, X509SerialNumber = cert.GetSerialNumberString() },
                        X509Certificate = cert.RawData
                    }
                }
            };
            return s;
        }

        /// <summary>
        /// Descarga desde el SAT todos los paquetes disponibles
        /// </summary>
        /// <param name="SolicitudInfo">Datos de la solicitud ya aceptada</param>
        /// <param name="PathDownload">Path de descarga de archivos</param>
        /// <param name="ErrorMssgOutput">Mensaje de salida con mensajes de errores encontrados</param>
        /// <returns>Lista de archivos descargados</returns>
        public static List<CLS_DescargaInfo> DownloadFromSWSAT(ref CLS_SolicitudInfo SolicitudInfo, string PathDownload, ref string ErrorMssgOutput)
        {
            // Downloads every package listed in the stored verification for
            // SolicitudInfo.IdSolicitud and saves each one as a zip. It returns entries only for
            // packages that were written. Errors are appended to ErrorMssgOutput, and one failed
            // package does not stop the rest.
            RespuestaDescargaMasivaTerceros _RespuestaDescargaMasivaTerceros;
            string _PathPaquete;
            List<CLS_DescargaInfo> _Descargas = new List<CLS_DescargaInfo>();

            try
            {
                CLS_Verificacion_BAL cont = new CLS_Verificacion_BAL();
                // The package list is read from the database rather than from a new verification
                // call, so verification data must already be stored for this IdSolicitud. Single
                // quotes are doubled for the filter: O'X becomes 'O''X'.
                CLS_VerificacionInfo _VerificacionInfo = cont.GetEntityObjectByFilter(string.Format("{0} = '{1}'", "IdSolicitud", SolicitudInfo.IdSolicitud?.Replace("'", "''")));

                if (_VerificacionInfo == null)
                {
                    throw new Exception("Respuesta de la verificación de la descarga: Sin respuesta");
                }

                // A null package list and an empty one both end the method before any folder or
                // network work.
                if (_VerificacionInfo.Paquetes == null)
                {
                    throw new Exception("Paquetes vacíos");
                }

                if (_VerificacionInfo.Paquetes.Count == 0)
                {
                    throw new Exception("Paquetes vacíos");
                }

                // GetOrCreatePFX also refreshes PasswordPfx, which the token and signature calls
                // in the loop read.
                FileNamePfX = GetOrCreatePFX();

                // Zips are saved in a folder named after the request id, under PathDownload.
                _PathPaquete = System.IO.Path.Combine(PathDownload, SolicitudInfo.IdSolicitud);

                if (!System.IO.Directory.Exists(_PathPaquete))
                {
                    System.IO.Directory.CreateDirectory(_PathPaquete);
                }

                // One client is reused for all packages; each call gets its own scope and header.
                var _DescargaMasivaTerceros = new DescargaMasivaTercerosServiceClient();

                foreach (CLS_PaqueteInfo _Paquete in _VerificacionInfo.Paquetes)
                {
                    try
                    {
                        // A new token and a new signature are requested for every package.
                        var strToken = GetToken(FileNamePfX, PasswordPfx);

                        var peticionDescargaMasivaTercerosSolicitud = new PeticionDescargaMasivaTerceros
                        {
                            IdPaquete = _Paquete.IdPaquete,
                            RfcSolicitante = SolicitudInfo.RFCSolicitante,
                            Signature = SignatureDownloader(FileNamePfX, PasswordPfx)
                        };

                        using (OperationContextScope scope = new OperationContextScope(_DescargaMasivaTerceros.InnerChannel))
                        {
                            var reqProp = new HttpRequestMessageProperty();
                            reqProp.Headers["Authorization"] = "WRAP access_token=\"" + strToken + "\"";
                            OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = reqProp;

                            _RespuestaDescargaMasivaTerceros = _DescargaMasivaTerceros.Descargar(peticionDescargaMasivaTercerosSolicitud, out Stream stream);

                            if (_RespuestaDescargaMasivaTerceros == null)
                            {
                                throw new Exception(string.Format("Respuesta Sin descarga del paquete: {0} {1}", _Paquete.IdPaquete, Environment.NewLine));
                            }

                            if (stream == null)
                            {
                                throw new Exception(string.Format("Respuesta Sin stream a descargar del paquete: {0} {1}", _Paquete.IdPaquete, Environment.NewLine));
                            }

                            // Any status other than "5000" counts as a failed download, and the
                            // code and message go into the error text.
                            if (_RespuestaDescargaMasivaTerceros.CodEstatus != "5000")
                            {
                                throw new Exception(string.Format("Respuesta Sin descarga del paquete: {0}, CodEstatus: {1}, Mensaje: {2} {3}", _Paquete.IdPaquete, _RespuestaDescargaMasivaTerceros.CodEstatus, _RespuestaDescargaMasivaTerceros.Mensaje, Environment.NewLine));
                            }

                            string _ZipName = string.Format("{0}.zip", _Paquete.IdPaquete);
                            // File.Create overwrites an existing zip with the same package id.
                            string _ZipPath = string.Format(@"{0}\{1}", _PathPaquete, _ZipName);
                            // Both streams are disposed when the copy ends, including when it
                            // fails partway.
                            using (stream)
                            using (FileStream _FileStream = File.Create(_ZipPath))
                            {
                                stream.CopyTo(_FileStream);
                            }


                            _Descargas.Add(new CLS_DescargaInfo()
                            {
                                CodEstatus = _RespuestaDescargaMasivaTerceros.CodEstatus,
                                Mensaje = _RespuestaDescargaMasivaTerceros.Mensaje,
                                IdPaquete = _Paquete.IdPaquete,
                                IdSolicitud = SolicitudInfo.IdSolicitud,
                                RFCSolicitante = SolicitudInfo.RFCSolicitante,
                                NombreZip = _ZipName,
                                RutaZip = _ZipPath
                            });
                        }

                        // Lets a Windows Forms message loop process pending messages between
                        // packages.
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        // The package messages built above end with a newline, so ErrorMssgOutput
                        // gathers one line per such failure.
                        ErrorMssgOutput = ErrorMssgOutput + ex.Message;
                    }
                }


            }
            catch (Exception ex)
            {
                // Catches setup failures (no verification, no packages, PFX or folder errors); the
                // returned list is then empty.
                ErrorMssgOutput = ErrorMssgOutput + ex.Message;
            }

            return _Descargas;
        }

        /// <summary>
        /// Downloads one given package and does not read the stored verification. On failure it
        /// returns a new, empty CLS_DescargaInfo rather than null, so callers should check
        /// IdPaquete or RutaZip together with ErrorMssgOutput.
        /// </summary>
        public static CLS_DescargaInfo DownloadFromSWSATOneByOne(ref CLS_SolicitudInfo SolicitudInfo, string PathDownload, ref string ErrorMssgOutput, CLS_PaqueteInfo iPaquete)
        {
            RespuestaDescargaMasivaTerceros _RespuestaDescargaMasivaTerceros;
            string _PathPaquete;
            CLS_DescargaInfo _Descargas = new CLS_DescargaInfo();

            try
            {

                #region Establecimiento de Propiedades

                FileNamePfX = GetOrCreatePFX();

                _PathPaquete = System.IO.Path.Combine(PathDownload, SolicitudInfo.IdSolicitud);

                if (!System.IO.Directory.Exists(_PathPaquete))
                {
                    System.IO.Directory.CreateDirectory(_PathPaquete);
                }
                var _DescargaMasivaTerceros = new DescargaMasivaTercerosServiceClient();

                #endregion


                // The inner catch handles download errors and the outer one handles setup errors;
                // both only append to ErrorMssgOutput.
                try
                {
                    var strToken = GetToken(FileNamePfX, PasswordPfx);

                    var peticionDescargaMasivaTercerosSolicitud = new PeticionDescargaMasivaTerceros
                    {
                        IdPaquete = iPaquete.IdPaquete,
                        RfcSolicitante = SolicitudInfo.RFCSolicitante,
                        Signature = SignatureDownloader(FileNamePfX, PasswordPfx)
                    };

                    using (OperationContextScope scope = new OperationContextScope(_DescargaMasivaTerceros.InnerChannel))
                    {
                        var reqProp = new HttpRequestMessageProperty();
                        reqProp.Headers["Authorization"] = "WRAP access_token=\"" + strToken + "\"";
                        OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = reqProp;

                        _RespuestaDescargaMasivaTerceros = _DescargaMasivaTerceros.Descargar(peticionDescargaMasivaTercerosSolicitud, out Stream stream);

                        if (_RespuestaDescargaMasivaTerceros == null)
                        {
                            throw new Exception(string.Format("Respuesta Sin descarga del paquete: {0} {1}", iPaquete.IdPaquete, Environment.NewLine));
                        }

                        if (stream == null)
                        {
                            throw new Exception(string.Format("Respuesta Sin stream a descargar del paquete: {0} {1}", iPaquete.IdPaquete, Environment.NewLine));
                        }

                        if (_RespuestaDescargaMasivaTerceros.CodEstatus != "5000")
                        {
                            throw new Exception(string.Format("Respuesta Sin descarga del paquete: {0}, CodEstatus: {1}, Mensaje: {2} {3}", iPaquete.IdPaquete, _RespuestaDescargaMasivaTerceros.CodEstatus, _RespuestaDescargaMasivaTerceros.Mensaje, Environment.NewLine));
                        }

                        string _ZipName = string.Format("{0}.zip", iPaquete.IdPaquete);
                        string _ZipPath = string.Format(@"{0}\{1}", _PathPaquete, _ZipName);
                        using (stream)
                        using (FileStream _FileStream = File.Create(_ZipPath))
                        {
                            stream.CopyTo(_FileStream);
                        }

                        _Descargas = new CLS_DescargaInfo()
                        {
                            CodEstatus = _RespuestaDescargaMasivaTerceros.CodEstatus,
                            Mensaje = _RespuestaDescargaMasivaTerceros.Mensaje,
                            IdPaquete = iPaquete.IdPaquete,
                            IdSolicitud = SolicitudInfo.IdSolicitud,
                            RFCSolicitante = SolicitudInfo.RFCSolicitante,
                            NombreZip = _ZipName,
                            RutaZip = _ZipPath
                        };
                    }

                    System.Windows.Forms.Application.DoEvents();
                }
                catch (Exception ex)
                {
                    ErrorMssgOutput = ErrorMssgOutput + ex.Message;
                }

            }
            catch (Exception ex)
            {
                ErrorMssgOutput = ErrorMssgOutput + ex.Message;
            }

            return _Descargas;
        }

        /// <summary>
        /// Crear un objeto de firma
        /// </summary>
        /// <param name="path">Ruta del archivo PFX</param>
        /// <param name="password">Contraseña del archivo PFX</param>
        /// <returns>Un objeto SignatureType para ser usado en el WebService</returns>
        public static DownloaderWS.SignatureType SignatureDownloader(string path, string password)
        {
            // Same fields as the other builders, built from the Downloader types that both
            // download methods send.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(path, password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);

            var s = new DownloaderWS.SignatureType
            {
                SignedInfo = new DownloaderWS.SignedInfoType
                {
                    CanonicalizationMethod = new DownloaderWS.CanonicalizationMethodType() { Algorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315" },
                    SignatureMethod = new DownloaderWS.SignatureMethodType() { Algorithm = "http://www.w3.org/2000/09/xmldsig#rsa-sha1" },
                    Reference = new DownloaderWS.ReferenceType
                    {
                        DigestMethod = new DownloaderWS.DigestMethodType() { Algorithm = "http://www.w3.org/2000/09/xmldsig#sha1" },
                        DigestValue = cert.GetCertHash()
                    }
                },
                SignatureValue = cert.GetPublicKey(),
                KeyInfo = new DownloaderWS.KeyInfoType
                {
                    X509Data = new DownloaderWS.X509DataType()
                    {
                        X509IssuerSerial = new DownloaderWS.X509IssuerSerialType() { X509IssuerName = cert.IssuerName.Name, X509SerialNumber = cert.GetSerialNumberString() },
                        X509Certificate = cert.RawData
                    }
                }
            };
            return s;
        }

        /// <summary>
        /// Obtiene el token a partir del archivo de certificado.
        /// Usado para la autenticación del webservice de solicitud de CFDI.
        /// </summary>
        /// <param name="FileName">Ruta del archivo PFX</param>
        /// <param name="Pass">Contraseña del archivo PFX</param>
        /// <returns>Token para autenticar al web service del SAT</returns>
        public static string GetToken(string FileName, string Pass)
        {
            // Authenticates with the PFX as the client certificate and returns the token string
            // from Autentica, which callers place in the WRAP Authorization header.
            var _AutenticacionClient = new AutenticacionClient();

            // Sets a process-wide callback for every ServicePointManager HTTPS connection. It
            // accepts a server certificate only when there are no SSL policy errors, and it is
            // assigned again on each call.
            ServicePointManager.ServerCertificateValidationCallback =
           delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                    System.Security.Cryptography.X509Certificates.X509Chain chain,
                    System.Net.Security.SslPolicyErrors sslPolicyErrors) {

                       return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                   };

            // A missing file or a wrong password throws here, and the exception passes to the
            // caller.
            var cer = new System.Security.Cryptography.X509Certificates.X509Certificate2(FileName, Pass, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);

            _AutenticacionClient.ClientCredentials.ClientCertificate.Certificate = cer;

            return _AutenticacionClient.Autentica();
        }

        /// <summary>
        /// Creación de un archivo PFX.
        /// </summary>
        /// <param name="DataCer">Información del archivo CER</param>
        /// <param name="DataKey">Información del archivo KEY</param>
        /// <param name="keyPass">Contraseña del archivo key</param>
        /// <returns>Información del archivo pfx para guardar en disco</returns>
        public static byte[] CerKey2Pfx(byte[] DataCer, byte[] DataKey, string keyPass)
        {
            // Uses BouncyCastle to combine a DER certificate and an encrypted private key into
            // PKCS#12 bytes. Returns null on any failure, such as a wrong password or malformed
            // input.
            byte[] result;

            try
            {
                result = null;

                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(DataCer);

                // The key is decrypted with keyPass, and the same password protects the saved PFX,
                // so one secret opens both.
                Org.BouncyCastle.Crypto.AsymmetricKeyParameter bcKey = Org.BouncyCastle.Security.PrivateKeyFactory.DecryptKey(keyPass.ToCharArray(), new MemoryStream(DataKey));

                Org.BouncyCastle.X509.X509Certificate bcCert = new Org.BouncyCastle.X509.X509Certificate(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cert).CertificateStructure);

                // The chain holds only the certificate itself.
                Org.BouncyCastle.Pkcs.X509CertificateEntry[] chain = new Org.BouncyCastle.Pkcs.X509CertificateEntry[1];

                chain[0] = new Org.BouncyCastle.Pkcs.X509CertificateEntry(bcCert);

                Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12Store();

                store.SetKeyEntry(string.Empty, new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(bcKey), chain);

                // This turns out to be the wrong format for the default Windows 
                // keystore, but required for mono. 
                using (MemoryStream tmp = new MemoryStream())
                {
                    store.Save(tmp, keyPass.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
                    result = tmp.ToArray();
                }

                // The saved store is re-encoded in definite-length form before it is returned.
                return Org.BouncyCastle.Pkcs.Pkcs12Utilities.ConvertToDefiniteLength(result, keyPass.ToCharArray());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Función que se encarga de validar que el formualriovesté desplegado y envie cadena
        /// </summary>
        /// <param name="_TextForm">Empieza validar la cadena de inicio</param>
        /// <param name="code">Cadena código final</param>
        /// <returns></returns>
        public string CreateTagForm(string _TextForm, string code)
        {
            // The window title is the prefix followed by code: "Form" and "01" give "Form01". For
            // each running process named supergelatina it looks for a top-level window with
            // exactly that title. If one is found, it brings the window forward and returns an
            // empty string; otherwise it returns the title. With no such process, the title is
            // returned without any search.
            string TextForm = string.Format("{0}{1}", _TextForm, code);

            foreach (System.Diagnostics.Process theprocess in System.Diagnostics.Process.GetProcessesByName("supergelatina"))
            {
                // FindWindow matches by title only, so the window found need not belong to the
                // process being iterated.
                int hwnd = FindWindow(null, TextForm);
                if (hwnd != 0)
                {
                    // Failures while bringing the window forward are ignored; the empty result
                    // still reports that the window was found.
                    try
                    {
                        SetForegroundWindow(hwnd);
                        ShowWindow((IntPtr)hwnd, 9);
                    }
                    catch
                    {
                    }
                    return string.Empty;
                }
            }
            return TextForm;
        }

        /// <summary>
        /// Se obtienen los datos de autentificación del certificado digital de la compañía actual
        /// </summary>
        /// <returns></returns>
        public static string GetOrCreatePFX()
        {
            // Reads the company e.firma through CLS_FIEL_BAL, writes the PFX to disk and stores
            // its password in PasswordPfx. It returns the file path, which callers assign to
            // FileNamePfX.
            try
            {
                CLS_FIEL_BAL _fiel = new CLS_FIEL_BAL();

                var _ResultPfx = _fiel.GetPfx();

                if (_ResultPfx == null)
                {
                    throw new Exception(string.Format("No se encontró información para sacar el CSD "));
                }

                // The file is written before returning because GetToken and the signature builders
                // open the PFX by path.
                _ResultPfx.SaveToDisk();

                PasswordPfx = _ResultPfx.Password;

                return _ResultPfx.PfxFilePath;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing record, is rethrown with the "Error al
                // obtener el CSD" prefix and the inner message. The original exception is not kept
                // as the inner exception.
                throw new Exception(string.Format("Error al obtener el CSD {0}", ex.Message));
            }       
        }

        #endregion
    }
}
