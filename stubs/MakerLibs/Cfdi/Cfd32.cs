// Stand-in for the maker's CFDI serializer library, model CFDlibSerializer.Entities.Cfd32: a CFDI 3.2 (SAT namespace
// http://www.sat.gob.mx/cfd/3, lower-camel attributes) read with XmlSerializer. Only the members the import reads;
// the complements stay as XML elements (Complemento.Any).
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CFDlibSerializer.Entities.Cfd32
{
    [XmlRoot("Comprobante", Namespace = Ns)]
    [XmlType(Namespace = Ns)]
    public class Comprobante
    {
        public const string Ns = "http://www.sat.gob.mx/cfd/3";
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Comprobante));

        public static Comprobante LoadFromFile(string fileName)
        {
            using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                return (Comprobante)serializer.Deserialize(reader);
            }
        }

        [XmlAttribute] public string version { get; set; }
        [XmlAttribute] public string serie { get; set; }
        [XmlAttribute] public string folio { get; set; }
        [XmlAttribute] public DateTime fecha { get; set; }
        [XmlAttribute] public string formaDePago { get; set; }
        [XmlAttribute] public decimal subTotal { get; set; }
        [XmlAttribute] public decimal descuento { get; set; }
        [XmlIgnore] public bool descuentoSpecified { get; set; }
        [XmlAttribute] public string TipoCambio { get; set; }
        [XmlAttribute] public string Moneda { get; set; }
        [XmlAttribute] public decimal total { get; set; }
        [XmlAttribute] public string tipoDeComprobante { get; set; }
        [XmlAttribute] public string metodoDePago { get; set; }
        [XmlAttribute] public string LugarExpedicion { get; set; }

        [XmlElement("Emisor")] public ComprobanteEmisor Emisor { get; set; }
        [XmlElement("Receptor")] public ComprobanteReceptor Receptor { get; set; }
        [XmlArray("Conceptos"), XmlArrayItem("Concepto")] public List<ComprobanteConcepto> Conceptos { get; set; }
        [XmlElement("Impuestos")] public ComprobanteImpuestos Impuestos { get; set; }
        [XmlElement("Complemento")] public ComprobanteComplemento Complemento { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteEmisor
    {
        [XmlAttribute] public string rfc { get; set; }
        [XmlAttribute] public string nombre { get; set; }
        [XmlElement("RegimenFiscal")] public List<ComprobanteEmisorRegimenFiscal> RegimenFiscal { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteEmisorRegimenFiscal
    {
        [XmlAttribute] public string Regimen { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteReceptor
    {
        [XmlAttribute] public string rfc { get; set; }
        [XmlAttribute] public string nombre { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConcepto
    {
        [XmlAttribute] public decimal cantidad { get; set; }
        [XmlAttribute] public string unidad { get; set; }
        [XmlAttribute] public string noIdentificacion { get; set; }
        [XmlAttribute] public string descripcion { get; set; }
        [XmlAttribute] public decimal valorUnitario { get; set; }
        [XmlAttribute] public decimal importe { get; set; }
        [XmlElement("InformacionAduanera")] public List<ComprobanteConceptoInformacionAduanera> InformacionAduanera { get; set; }
        [XmlElement("CuentaPredial")] public ComprobanteConceptoCuentaPredial CuentaPredial { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoInformacionAduanera
    {
        [XmlAttribute] public string numero { get; set; }
        [XmlAttribute] public string aduana { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteConceptoCuentaPredial
    {
        [XmlAttribute] public string numero { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteImpuestos
    {
        [XmlAttribute] public decimal totalImpuestosRetenidos { get; set; }
        [XmlIgnore] public bool totalImpuestosRetenidosSpecified { get; set; }
        [XmlAttribute] public decimal totalImpuestosTrasladados { get; set; }
        [XmlIgnore] public bool totalImpuestosTrasladadosSpecified { get; set; }
        [XmlArray("Retenciones"), XmlArrayItem("Retencion")] public List<ComprobanteImpuestosRetencion> Retenciones { get; set; }
        [XmlArray("Traslados"), XmlArrayItem("Traslado")] public List<ComprobanteImpuestosTraslado> Traslados { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteImpuestosRetencion
    {
        [XmlAttribute] public string impuesto { get; set; }
        [XmlAttribute] public decimal importe { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteImpuestosTraslado
    {
        [XmlAttribute] public string impuesto { get; set; }
        [XmlAttribute] public decimal tasa { get; set; }
        [XmlAttribute] public decimal importe { get; set; }
    }

    [XmlType(Namespace = Comprobante.Ns)]
    public class ComprobanteComplemento
    {
        [XmlAnyElement] public List<XmlElement> Any { get; set; }
    }
}
