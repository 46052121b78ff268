using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Una solicitud de descarga masiva al SAT (un renglón de la tabla de solicitudes).
    /// </summary>
    public class CLS_SolicitudInfo
    {
        /// <summary>
        /// Estatus de la solicitud. Los valores 1 a 6 son los códigos de EstadoSolicitud del SAT, que se convierten
        /// directamente a esta enumeración.
        /// </summary>
        public enum Estatus
        {
            Nueva = 0,
            Aceptada = 1,
            EnProceso = 2,
            Terminada = 3,
            Error = 4,
            Rechazada = 5,
            Vencida = 6,
            Descargando,
            Extrayendo,
            Importando,
            EsperaDescarga,
            Importada,
            DescargaFallida,
            ExtraccionFallida,
            ImportacionFallida,
            Recuperacion,
            Descargada,
            NoRespondida,
            Finalizado,
            PorExtraer,
            PorImportar,
            DetenidoPorEntorno,
            DetenidoPorSAT,
            Detenido,
            NoLogrado,
            PorDividir,
            Desconocido,
            EnColaDescarga,
            PorDescargar,
            Extraido,
            PaqueteIcompleto,
            ImportacionDetenidaPorEntorno,
            ExtraccionDetenidaPorEntorno,
            aFinalizar
        }

        public int Id { get; set; }
        /// <summary>Proyecto (empresa) al que pertenece; lo llena la capa de negocio al leer.</summary>
        public int ProjectId { get; set; }
        /// <summary>Identificador que el SAT asigna a la solicitud; vacío hasta que se envía.</summary>
        public string IdSolicitud { get; set; }
        public int IdSolicitudUsuario { get; set; }
        public DateTime FechaSolicitud { get; set; }
        public DateTime FechaInicial { get; set; }
        public DateTime FechaFinal { get; set; }
        public string RFCSolicitante { get; set; }
        public string RFCEmisor { get; set; }
        public string RFCReceptor { get; set; }
        public string TipoSolicitud { get; set; }
        public Estatus EstatusAuditaNET { get; set; }
        public string DescEstatusAuditaNET { get; set; }
        public string CodEstatus { get; set; }
        public string Mensaje { get; set; }
        /// <summary>IdSolicitud de la solicitud que se dividió para crear esta.</summary>
        public string Padre { get; set; }
        public bool ImportClients { get; set; }
        public bool ImportSuppliers { get; set; }
        public bool ImportSuplierProduct { get; set; }
        public bool ImportProducts { get; set; }
        public bool ImportEmployes { get; set; }
        public bool ImportEmployesProduct { get; set; }
        public bool Overwrite { get; set; }
        public bool KeepFiles { get; set; }
        public bool VerReporte { get; set; }
        /// <summary>Marca de ejecución del monitor: el paso de la solicitud está en curso. No se guarda.</summary>
        public bool Procesando { get; set; }
    }
}
