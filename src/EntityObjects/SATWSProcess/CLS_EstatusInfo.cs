namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Estatus de una solicitud tal como los maneja la máquina de estados (rutas y bitácora de control).
    /// Los valores son los mismos de CLS_SolicitudInfo.Estatus.
    /// </summary>
    public class CLS_EstatusInfo
    {
        public enum valEstatus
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
    }
}
