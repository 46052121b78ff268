//------------------------------------------------------------------------------
// Service reference "AuditaNET.Requester": client proxy of the SAT web service SolicitaDescargaService (pre-2022 SolicitaDescarga)
// (only the members the program calls). Endpoint, binding and address come from the start program's .config:
// <system.serviceModel><client><endpoint contract="AuditaNET.Requester.ISolicitaDescargaService" .../>.
//------------------------------------------------------------------------------
namespace AuditaNET.Requester
{
    /// <summary>
    /// This SAT namespace ends in a slash, unlike the download contract's, and the .config endpoint
    /// must name the contract by the ConfigurationName text given here.
    /// </summary>
    [System.ServiceModel.ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx/", ConfigurationName = "AuditaNET.Requester.ISolicitaDescargaService")]
    public interface ISolicitaDescargaService
    {
        /// <summary>
        /// Not a message contract: the request goes in the body as a SolicitaDescarga wrapper
        /// holding a solicitud element, and the reply is read from the SolicitaDescargaResponse
        /// wrapper.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescarga", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        RespuestaSolicitudDescMasTercero SolicitaDescarga(SolicitudDescargaMasivaTercero solicitud);
    }

    /// <summary>
    /// Values go on the wire by member name, so TipoSolicitud is written as CFDI or Metadata, and
    /// renaming a member changes what is sent.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx/")]
    public enum TipoDescargaMasivaTerceros
    {
        CFDI,
        Metadata
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx/")]
    public partial class SolicitudDescargaMasivaTercero
    {
        /// <summary>
        /// Signature is the one child element; the other members become attributes, and a null
        /// string leaves its attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }
        /// <summary>
        /// With no Specified flag, both dates are always written as xs:dateTime text whose ending
        /// follows the DateTime's Kind: an Unspecified value carries no offset, a Utc one ends in Z
        /// and a Local one carries the machine's offset.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public System.DateTime FechaInicial { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public System.DateTime FechaFinal { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RfcEmisor { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RfcReceptor { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RfcSolicitante { get; set; }
        /// <summary>
        /// Always written; left unset it is CFDI, the enum's zero value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public TipoDescargaMasivaTerceros TipoSolicitud { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx/")]
    public partial class RespuestaSolicitudDescMasTercero
    {
        /// <summary>
        /// All three reply values are attributes read as text; a missing attribute leaves its
        /// property null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string IdSolicitud { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CodEstatus { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Mensaje { get; set; }
    }

    public partial class SolicitaDescargaServiceClient : System.ServiceModel.ClientBase<ISolicitaDescargaService>, ISolicitaDescargaService
    {
        /// <summary>
        /// Reads the endpoint from the .config by ConfigurationName; ClientBase throws when no
        /// endpoint, or more than one, names this contract.
        /// </summary>
        public SolicitaDescargaServiceClient()
        {
        }

        /// <summary>
        /// Bypasses the .config: the caller supplies binding and address.
        /// </summary>
        public SolicitaDescargaServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public RespuestaSolicitudDescMasTercero SolicitaDescarga(SolicitudDescargaMasivaTercero solicitud)
        {
            // Channel is created on first access and reused for later calls on this client; each
            // call blocks until the reply arrives, and a SOAP fault arrives as an exception.
            return base.Channel.SolicitaDescarga(solicitud);
        }
    }

    #region xmldsig

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class SignatureType
    {
        /// <summary>
        /// Every service reference declares its own xmldsig types, so a signature built with
        /// another namespace's SignatureType has to be copied member by member to be sent here.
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
        /// A single Reference, so a signature with several references cannot be held.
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
        /// <summary>
        /// The certificate goes on the wire as base64 text of these bytes.
        /// </summary>
        [System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] X509Certificate { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class X509IssuerSerialType
    {
        public string X509IssuerName { get; set; }
        /// <summary>
        /// The serial number is kept as text, so its size is never bounded by a numeric type.
        /// </summary>
        public string X509SerialNumber { get; set; }
    }

    #endregion
}
