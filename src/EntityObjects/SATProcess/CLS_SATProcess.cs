namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATProcess
{
    /// <summary>
    /// Proceso de descarga del SAT por sesión.
    /// </summary>
    public class CLS_SATProcess
    {
        /// <summary>Tipo de los CFDI de la sesión (columna TipoCFDI de satProcesoCFDI).</summary>
        public enum CFDIType
        {
            Issued = 0,
            Received = 1
        }
    }
}
