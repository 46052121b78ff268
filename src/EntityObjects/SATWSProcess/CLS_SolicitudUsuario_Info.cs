using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Una solicitud de descarga del usuario (un rango de fechas de comprobantes emitidos o recibidos). El motor la
    /// atiende con una o más solicitudes al SAT (CLS_SolicitudInfo) y la marca Completado o Detenido al terminar.
    /// </summary>
    public class CLS_SolicitudUsuario_Info
    {
        public enum Estatus_Solicitud
        {
            EnProceso = 0,
            Completado,
            Detenido
        }

        public enum Tipo_Solicitud
        {
            CFDI
        }

        public enum Tipo_Comprobante
        {
            Emitidos,
            Recibidos
        }

        public enum Modo_Envio
        {
            Usuario,
            Automatico
        }

        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaInicial { get; set; }
        public DateTime FechaFinal { get; set; }
        public string IdInterno { get; set; }
        public string TipoSolicitud { get; set; }
        public Tipo_Comprobante TipoComprobante { get; set; }
        public Modo_Envio ModoEnvio { get; set; }
        public Estatus_Solicitud EstatusSolicitud { get; set; }
        /// <summary>Opciones de la importación que pasan a las solicitudes al SAT de esta solicitud.</summary>
        public bool Overwrite { get; set; }
        public bool KeepFiles { get; set; }
        public bool ImportClients { get; set; }
        public bool ImportSuppliers { get; set; }
        public bool ImportSuplierProduct { get; set; }
        public bool ImportProducts { get; set; }
        public bool ImportEmployes { get; set; }
        public bool ImportEmployesProduct { get; set; }
    }
}
