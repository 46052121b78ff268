namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Utilerías de la importación. El importador solo declara un campo de este tipo; no usa ningún miembro.
    /// </summary>
    public class CLS_UtilImport
    {
    }
}
