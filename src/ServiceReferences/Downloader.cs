//------------------------------------------------------------------------------
// Service reference "AuditaNET.Downloader": client proxy of the SAT web service DescargaMasivaService (Descargar: one package, a base64 zip)
// (only the members the program calls). Endpoint, binding and address come from the start program's .config:
// <system.serviceModel><client><endpoint contract="AuditaNET.Downloader.IDescargaMasivaTercerosService" .../>.
//------------------------------------------------------------------------------
namespace AuditaNET.Downloader
{
    /// <summary>
    /// The SAT namespace here has no trailing slash, unlike the request and verification contracts,
    /// so the SOAP action and element names must keep this exact text.
    /// </summary>
    [System.ServiceModel.ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "AuditaNET.Downloader.IDescargaMasivaTercerosService")]
    public interface IDescargaMasivaTercerosService
    {
        /// <summary>
        /// ReplyAction "*" accepts a reply whatever its action; SupportFaults makes the
        /// XmlSerializer read fault details too, and a SOAP fault reaches the caller as an
        /// exception from Descargar.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        RespuestaDescargaMasivaTercerosSalida Descargar(PeticionDescargaMasivaTercerosEntrada request);
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public partial class PeticionDescargaMasivaTerceros
    {
        /// <summary>
        /// Only Signature is an element, in the xmldsig namespace; IdPaquete and RfcSolicitante
        /// become attributes of the same element, and a null value leaves its attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string IdPaquete { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RfcSolicitante { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public partial class RespuestaDescargaMasivaTerceros
    {
        /// <summary>
        /// Both reply fields are text attributes of the respuesta header, so any status text,
        /// numeric or not, reads without a parse step.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CodEstatus { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Mensaje { get; set; }
    }

    [System.ServiceModel.MessageContract(WrapperName = "PeticionDescargaMasivaTercerosEntrada", WrapperNamespace = "http://DescargaMasivaTerceros.sat.gob.mx", IsWrapped = true)]
    public partial class PeticionDescargaMasivaTercerosEntrada
    {
        /// <summary>
        /// With IsWrapped, the body holds a PeticionDescargaMasivaTercerosEntrada element whose
        /// only child, at Order 0, is peticionDescarga.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", Order = 0)]
        public PeticionDescargaMasivaTerceros peticionDescarga;

        public PeticionDescargaMasivaTercerosEntrada()
        {
        }

        public PeticionDescargaMasivaTercerosEntrada(PeticionDescargaMasivaTerceros peticionDescarga)
        {
            this.peticionDescarga = peticionDescarga;
        }
    }

    [System.ServiceModel.MessageContract(WrapperName = "RespuestaDescargaMasivaTercerosSalida", WrapperNamespace = "http://DescargaMasivaTerceros.sat.gob.mx", IsWrapped = true)]
    public partial class RespuestaDescargaMasivaTercerosSalida
    {
        /// <summary>
        /// respuesta travels as a SOAP header, not in the body, while Paquete is the body's only
        /// member.
        /// </summary>
        [System.ServiceModel.MessageHeader(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
        public RespuestaDescargaMasivaTerceros respuesta;

        /// <summary>The package: a zip, base64.</summary>
        [System.ServiceModel.MessageBodyMember(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", Order = 0)]
        public string Paquete;
    }

    public partial class DescargaMasivaTercerosServiceClient : System.ServiceModel.ClientBase<IDescargaMasivaTercerosService>, IDescargaMasivaTercerosService
    {
        /// <summary>
        /// One inspector per client instance; its Respuesta holds the header of the latest reply on
        /// this client, and Descargar clears it before each call.
        /// </summary>
        private readonly RespuestaHeaderInspector respuestaInspector = new RespuestaHeaderInspector();

        public DescargaMasivaTercerosServiceClient()
        {
            // Added in the constructor so it is in place before the first use of Channel opens the
            // channel factory, which is when the endpoint's behaviors are applied.
            this.Endpoint.Behaviors.Add(this.respuestaInspector);
        }

        /// <summary>
        /// Takes binding and address from the caller instead of the .config endpoint, and still
        /// adds the inspector.
        /// </summary>
        public DescargaMasivaTercerosServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
            this.Endpoint.Behaviors.Add(this.respuestaInspector);
        }

        RespuestaDescargaMasivaTercerosSalida IDescargaMasivaTercerosService.Descargar(PeticionDescargaMasivaTercerosEntrada request)
        {
            // The WCF channel is created on first access to Channel; this explicit member is how
            // the public Descargar reaches it.
            return base.Channel.Descargar(request);
        }

        /// <summary>Downloads one package: the reply's header, and the package (the zip) as a stream, null when the reply has none.</summary>
        public RespuestaDescargaMasivaTerceros Descargar(PeticionDescargaMasivaTerceros peticionDescarga, out System.IO.Stream Paquete)
        {
            // Cleared first, so a reply without the header cannot return the header of an earlier
            // call.
            this.respuestaInspector.Respuesta = null;
            // The cast selects the explicit interface member, since the public overload of the
            // same name has a different signature.
            RespuestaDescargaMasivaTercerosSalida retVal = ((IDescargaMasivaTercerosService)this).Descargar(new PeticionDescargaMasivaTercerosEntrada(peticionDescarga));
            // The whole package is decoded into memory at once: every 4 base64 characters become 3
            // bytes, so a 4,000,000-character package gives a stream of up to 3,000,000 bytes,
            // positioned at 0; text that is not valid base64 throws FormatException.
            Paquete = retVal.Paquete == null ? null : new System.IO.MemoryStream(System.Convert.FromBase64String(retVal.Paquete));
            // Prefers the field the formatter filled; when it is null the inspector's copy is
            // returned, and that too is null when the reply had no respuesta header.
            return retVal.respuesta ?? this.respuestaInspector.Respuesta;
        }
    }

    /// <summary>
    /// Reads the reply's "respuesta" SOAP header itself: Mono's XmlSerializer message formatter leaves the headers of a
    /// message contract unread (the field stays null there), .NET's fills it.
    /// </summary>
    internal class RespuestaHeaderInspector : System.ServiceModel.Description.IEndpointBehavior, System.ServiceModel.Dispatcher.IClientMessageInspector
    {
        /// <summary>
        /// Shared and built once: the root attribute makes it read a respuesta element in the SAT
        /// namespace, and serializers made with this overload are not cached by the framework, so
        /// building one per reply would create a new one every time.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(
            typeof(RespuestaDescargaMasivaTerceros), new System.Xml.Serialization.XmlRootAttribute("respuesta") { Namespace = "http://DescargaMasivaTerceros.sat.gob.mx" });

        public RespuestaDescargaMasivaTerceros Respuesta { get; set; }

        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            // FindHeader returns -1 when no such header is present, leaving Respuesta as Descargar
            // cleared it.
            int index = reply.Headers.FindHeader("respuesta", "http://DescargaMasivaTerceros.sat.gob.mx");
            if (index >= 0)
            {
                // The reader starts at the header element itself, so Deserialize reads that
                // element and its attributes into a new object.
                using (var reader = reply.Headers.GetReaderAtHeader(index))
                {
                    this.Respuesta = (RespuestaDescargaMasivaTerceros)serializer.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Requests pass through unchanged; the null returned here is the correlation state
        /// AfterReceiveReply receives, and it uses none.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)
        {
            return null;
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// The only behavior hook with work to do: it registers this object as a message inspector
        /// on the client runtime, so AfterReceiveReply sees every reply on this endpoint.
        /// </summary>
        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
        }
    }

    #region xmldsig

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class SignatureType
    {
        /// <summary>
        /// Null members are left out of the XML, and byte[] members marked base64Binary are written
        /// and read as base64 text.
        /// </summary>
        public SignedInfoType SignedInfo { get; set; }
        [System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] SignatureValue { get; set; }
        public KeyInfoType KeyInfo { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class SignedInfoType
    {
        public CanonicalizationMethodType CanonicalizationMethod { get; set; }
        public SignatureMethodType SignatureMethod { get; set; }
        /// <summary>
        /// A single Reference, so a signature with several references cannot be held here.
        /// </summary>
        public ReferenceType Reference { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class CanonicalizationMethodType
    {
        [System.Xml.Serialization.XmlAttribute(DataType = "anyURI")]
        public string Algorithm { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class SignatureMethodType
    {
        [System.Xml.Serialization.XmlAttribute(DataType = "anyURI")]
        public string Algorithm { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class ReferenceType
    {
        public DigestMethodType DigestMethod { get; set; }
        [System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] DigestValue { get; set; }
        [System.Xml.Serialization.XmlAttribute(DataType = "anyURI")]
        public string URI { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class DigestMethodType
    {
        [System.Xml.Serialization.XmlAttribute(DataType = "anyURI")]
        public string Algorithm { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class KeyInfoType
    {
        public X509DataType X509Data { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class X509DataType
    {
        public X509IssuerSerialType X509IssuerSerial { get; set; }
        [System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] X509Certificate { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class X509IssuerSerialType
    {
        /// <summary>
        /// The serial number is kept as text, so its size is never bounded by a numeric type.
        /// </summary>
        public string X509IssuerName { get; set; }
        public string X509SerialNumber { get; set; }
    }

    #endregion
}
