// Stand-in for the maker's CFDI serializer library, model CFDlibSerializer.Entities.Cfd40: a CFDI 4.0 (SAT namespace
// http://www.sat.gob.mx/cfd/4) read with XmlSerializer through CFDlibSerializer.Serializer.V40. Only the members the import reads;
// the complements stay as XML elements (Complemento.Any).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CFDlibSerializer.Entities.Cfd40
{
    [XmlRoot("Comprobante", Namespace = Ns)]
    [XmlType(Namespace = Ns)]
    public class Comprobante
    {
        public const string Ns = "http://www.sat.gob.mx/cfd/4";
        [XmlAttribute] public string Version { get; set; }
        [XmlAttribute] public string Serie { get; set; }
        [XmlAttribute] public string Folio { get; set; }
        [XmlAttribute] public DateTime Fecha { get; set; }
        [XmlAttribute] public string FormaPago { get; set; }
        [XmlAttribute] public decimal SubTotal { get; set; }
        [XmlAttribute] public decimal Descuento { get; set; }
        [XmlIgnore] public bool DescuentoSpecified { get; set; }
        [XmlAttribute] public string Moneda { get; set; }
        [XmlAttribute] public decimal TipoCambio { get; set; }
        [XmlIgnore] public bool TipoCambioSpecified { get; set; }
        [XmlAttribute] public decimal Total { get; set; }
        [XmlAttribute] public string TipoDeComprobante { get; set; }
        [XmlAttribute] public string MetodoPago { get; set; }
        [XmlAttribute] public string Exportacion { get; set; }
        [XmlAttribute] public string LugarExpedicion { get; set; }

        [XmlElement("CfdiRelacionados")] public List<ComprobanteCfdiRelacionados> CfdiRelacionados { get; set; }
        [XmlElement("Emisor")] public ComprobanteEmisor Emisor { get; set; }
        [XmlElement("Receptor")] public ComprobanteReceptor Receptor { get; set; }
        [XmlArray("Conceptos"), XmlArrayItem("Concepto")] public List<ComprobanteConcepto> Conceptos { get; set; }
        [XmlElement("Impuestos")] public ComprobanteImpuestos Impuestos { get; set; }
        [XmlElement("Complemento")] public ComprobanteComplemento Complemento { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteCfdiRelacionados
    {
        [XmlAttribute] public string TipoRelacion { get; set; }
        [XmlElement("CfdiRelacionado")] public List<ComprobanteCfdiRelacionadosCfdiRelacionado> CfdiRelacionado { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteCfdiRelacionadosCfdiRelacionado
    {
        [XmlAttribute] public string UUID { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteEmisor
    {
        [XmlAttribute] public string Rfc { get; set; }
        [XmlAttribute] public string Nombre { get; set; }
        [XmlAttribute] public string RegimenFiscal { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteReceptor
    {
        [XmlAttribute] public string Rfc { get; set; }
        [XmlAttribute] public string Nombre { get; set; }
        [XmlAttribute] public string UsoCFDI { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConcepto
    {
        [XmlAttribute] public string ClaveProdServ { get; set; }
        [XmlAttribute] public string NoIdentificacion { get; set; }
        [XmlAttribute] public decimal Cantidad { get; set; }
        [XmlAttribute] public string ClaveUnidad { get; set; }
        [XmlAttribute] public string Unidad { get; set; }
        [XmlAttribute] public string Descripcion { get; set; }
        [XmlAttribute] public decimal ValorUnitario { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
        [XmlAttribute] public decimal Descuento { get; set; }
        [XmlIgnore] public bool DescuentoSpecified { get; set; }
        [XmlAttribute] public string ObjetoImp { get; set; }
        [XmlElement("Impuestos")] public ComprobanteConceptoImpuestos Impuestos { get; set; }
        [XmlElement("InformacionAduanera")] public List<ComprobanteConceptoInformacionAduanera> InformacionAduanera { get; set; }
        [XmlElement("CuentaPredial")] public List<ComprobanteConceptoCuentaPredial> CuentaPredial { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoImpuestos
    {
        [XmlArray("Traslados"), XmlArrayItem("Traslado")] public List<ComprobanteConceptoImpuestosTraslado> Traslados { get; set; }
        [XmlArray("Retenciones"), XmlArrayItem("Retencion")] public List<ComprobanteConceptoImpuestosRetencion> Retenciones { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoImpuestosTraslado
    {
        [XmlAttribute] public decimal Base { get; set; }
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public string TipoFactor { get; set; }
        [XmlAttribute] public decimal TasaOCuota { get; set; }
        [XmlIgnore] public bool TasaOCuotaSpecified { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
        [XmlIgnore] public bool ImporteSpecified { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoImpuestosRetencion
    {
        [XmlAttribute] public decimal Base { get; set; }
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public string TipoFactor { get; set; }
        [XmlAttribute] public decimal TasaOCuota { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoInformacionAduanera
    {
        [XmlAttribute] public string NumeroPedimento { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoCuentaPredial
    {
        [XmlAttribute] public string Numero { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteImpuestos
    {
        [XmlAttribute] public decimal TotalImpuestosRetenidos { get; set; }
        [XmlIgnore] public bool TotalImpuestosRetenidosSpecified { get; set; }
        [XmlAttribute] public decimal TotalImpuestosTrasladados { get; set; }
        [XmlIgnore] public bool TotalImpuestosTrasladadosSpecified { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteComplemento
    {
        [XmlAnyElement] public List<XmlElement> Any { get; set; }
    }
}

namespace CFDlibSerializer.Serializer
{
    /// <summary>Lectura de un CFDI 4.0.</summary>
    public static class V40
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Entities.Cfd40.Comprobante));

        public static Entities.Cfd40.Comprobante DeserializeFromFile(string path)
        {
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                return (Entities.Cfd40.Comprobante)serializer.Deserialize(reader);
            }
        }
    }
}
