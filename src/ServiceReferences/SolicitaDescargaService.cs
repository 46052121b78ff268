//------------------------------------------------------------------------------
// Service reference "SolicitaDescargaService": data types of the SAT's current (2022) SolicitaDescargaService contract.
// The request itself (SolicitaDescargaRecibidos) is written and sent by hand by CLS_SATWSProcess, so there is no client.
//------------------------------------------------------------------------------
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.SolicitaDescargaService
{
    /// <summary>
    /// Member names are the wire values; this enum is a separate type from the Requester one of the
    /// same shape, so values pass between them only by cast or by name.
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
        /// Written as an RfcReceptores element holding one RfcReceptor child per entry, so
        /// {"A","B"} gives two children; with IsNullable false a null entry is left out, and a null
        /// array writes no RfcReceptores element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("RfcReceptor", IsNullable = false)]
        public string[] RfcReceptores { get; set; }
        /// <summary>
        /// Besides RfcReceptores, Signature is the only child element; the remaining members become
        /// attributes.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string RfcSolicitante { get; set; }
        /// <summary>
        /// Written only while FechaInicialSpecified is true: setting the date alone sends no
        /// FechaInicial, and on reading the flag is set true when the attribute is present.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public System.DateTime FechaInicial { get; set; }
        /// <summary>
        /// XmlIgnore keeps the flag itself off the wire; the serializer pairs it with FechaInicial
        /// by its name.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool FechaInicialSpecified { get; set; }
        /// <summary>
        /// Same rule as FechaInicial, governed by FechaFinalSpecified; each flag defaults to false.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public System.DateTime FechaFinal { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool FechaFinalSpecified { get; set; }
        /// <summary>
        /// Has no Specified flag, so it is always written; left unset it is CFDI, the enum's zero
        /// value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public TipoDescargaMasivaTerceros TipoSolicitud { get; set; }
        /// <summary>
        /// A null RfcEmisor leaves the attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RfcEmisor { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx/")]
    public partial class RespuestaSolicitudDescMasTercero
    {
        /// <summary>
        /// Reply values, all read as text attributes; a missing one stays null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string IdSolicitud { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string CodEstatus { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Mensaje { get; set; }
    }

    #region xmldsig

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public partial class SignatureType
    {
        /// <summary>
        /// Each service namespace declares its own copy of these xmldsig types, so instances cannot
        /// be shared across them without copying.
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
