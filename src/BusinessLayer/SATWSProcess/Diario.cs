/*
 * Holds one calendar day of the comparison: SAT metadata counts and locally stored counts of
 * emitted and received CFDI, plus the company RFC recorded when that day's SAT metadata matched
 * it.
 */
using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Esta entidad sirve para hacer el corte diario de los resultados.
    /// </summary>
    public class Diario
    {
        /// <summary>
        /// Counts start at 0 and both RFCs at "", so a day with no data compares 0 to 0 and fails
        /// the RFC checks in CLS_VerificacionCFDIBAL.
        /// </summary>
        public Diario(DateTime Fecha)
        {
            this.Fecha = Fecha;
            CantidadEmitidosSAT = 0;
            CantidadRecibidoSAT = 0;
            CantidadEmitidosBD = 0;
            CantidadRecibidosBD = 0;
            RfcReceptor = "";
            RfcEmisor = "";
        }

        public enum TiposComprobante
        {
            Ninguno,
            Emitidos,
            Recibidos,
            Ambos
        }

        public DateTime Fecha { get; set; }
        public int CantidadEmitidosSAT { get; set; }
        public int CantidadRecibidoSAT { get; set; }
        public int CantidadEmitidosBD { get; set; }
        public int CantidadRecibidosBD { get; set; }
        public string RfcReceptor { get; set; }
        public string RfcEmisor { get; set; }
    }
}
