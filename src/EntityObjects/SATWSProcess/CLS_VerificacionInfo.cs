using System.Collections.Generic;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Resultado de una verificación de solicitud de descarga del SAT (un renglón de la tabla Verificacion).
    /// </summary>
    public class CLS_VerificacionInfo
    {
        public int Id { get; set; }
        public string IdSolicitud { get; set; }
        public string RFCSolicitante { get; set; }
        /// <summary>EstadoSolicitud del SAT como texto (1 Aceptada, 2 EnProceso, 3 Terminada, 4 Error, 5 Rechazada, 6 Vencida).</summary>
        public string EstadoSolicitud { get; set; }
        public string CodigoEstadoSolicitud { get; set; }
        public string CodEstatus { get; set; }
        public string Mensaje { get; set; }
        public int NumeroCFDIs { get; set; }
        /// <summary>Identificadores de los paquetes separados por coma.</summary>
        public string IdsPaquete { get; set; }
        public List<CLS_PaqueteInfo> Paquetes { get; set; }
        /// <summary>EstadoSolicitud del SAT como número; se convierte a CLS_SolicitudInfo.Estatus.</summary>
        public int EstatusAuditaNET { get; set; }
    }
}
