namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Un paquete descargado del SAT: el zip guardado en RutaZip (&lt;ruta&gt;\&lt;IdSolicitud&gt;\&lt;IdPaquete&gt;.zip).
    /// </summary>
    public class CLS_DescargaInfo
    {
        public string CodEstatus { get; set; }
        public string Mensaje { get; set; }
        public string IdPaquete { get; set; }
        public string IdSolicitud { get; set; }
        public string RFCSolicitante { get; set; }
        public string NombreZip { get; set; }
        public string RutaZip { get; set; }
    }
}
