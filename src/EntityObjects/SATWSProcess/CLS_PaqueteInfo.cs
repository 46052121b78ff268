namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Un paquete de una solicitud de descarga del SAT.
    /// </summary>
    public class CLS_PaqueteInfo
    {
        public string IdPaquete { get; set; }
    }
}
