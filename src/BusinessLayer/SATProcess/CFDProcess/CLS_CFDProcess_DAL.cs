namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.CFDProcess
{
    /// <summary>
    /// Acceso a datos del proceso de CFD. La carga de CFDI (CLS_LoaderDataSet) lo nombra en un alias y no usa ningún
    /// miembro.
    /// </summary>
    public class CLS_CFDProcess_DAL
    {
    }
}
