namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Acciones (pasos) de la máquina de estados de las solicitudes.
    /// </summary>
    public class CLS_AccionInfo
    {
        public enum Acciones
        {
            /// <summary>Sin acción: el estatus no tiene ruta (por ejemplo Finalizado).</summary>
            Ninguna = 0,
            Preparar,
            Enviar,
            Dividir,
            MarcarDetenido,
            Reintentar,
            Verificar,
            IntentarNuevo,
            DeterminarError,
            PrepararDescarga,
            Esperar,
            Descargar,
            ValidarAvance,
            DeterminarFalla,
            MarcarDescargada,
            Extraer,
            ValidarAvanceExtraccion,
            DeterminarFallaExtraccion,
            ReintentarDescarga,
            Importar,
            MarcarExtraido,
            ValidarImportacion,
            DeterminarFallaImportacion,
            ReintentarImportacion,
            MarcarImportado,
            Terminar,
            ReintentarExtraccion,
            Detener
        }
    }
}
