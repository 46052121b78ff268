namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Un renglón de la tabla de rutas (la acción que sigue a un estatus); CLS_rutasolicitudesBAL.getNextStep la lee.
    /// </summary>
    public class CLS_rutasolicitudesInfo
    {
    }
}
