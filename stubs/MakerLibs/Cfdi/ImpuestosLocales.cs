// Stand-in for the maker's CFDI library, model LORVAVEX.CFD.Comprobantes.Models.ComplementoImpuestosLocales: the SAT
// local-taxes complement (implocal, http://www.sat.gob.mx/implocal) read with XmlSerializer from the complement
// element of a CFDI. Only the members the import reads.
using System.Xml;
using System.Xml.Serialization;

namespace LORVAVEX.CFD.Comprobantes.Models.ComplementoImpuestosLocales
{
    [XmlRoot("ImpuestosLocales", Namespace = Ns)]
    [XmlType(Namespace = Ns)]
    public class ImpuestosLocales
    {
        public const string Ns = "http://www.sat.gob.mx/implocal";
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ImpuestosLocales));

        /// <summary>Lee el complemento de un elemento implocal:ImpuestosLocales.</summary>
        public static ImpuestosLocales Deserialize(XmlElement element)
        {
            using (var reader = new XmlNodeReader(element))
            {
                return (ImpuestosLocales)serializer.Deserialize(reader);
            }
        }

        [XmlAttribute] public decimal TotaldeRetenciones { get; set; }
        [XmlAttribute] public decimal TotaldeTraslados { get; set; }
    }
}
