using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Cantidad de CFDI de un día según los metadatos del SAT (un renglón de la tabla SatCfdiDiario).
    /// </summary>
    public class CLS_SatCfdiDiarioInfo
    {
        /// <summary>
        /// Sentido de los comprobantes respecto de la compañía.
        /// </summary>
        public enum Tipo
        {
            Emitidos = 0,
            Recibidos = 1
        }

        public DateTime Fecha { get; set; }
        public Tipo TipoComprobante { get; set; }
        public int Cantidad { get; set; }
        public bool MasQuinientos { get; set; }
    }
}
