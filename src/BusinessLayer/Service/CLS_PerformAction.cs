using System;
using System.Diagnostics;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.Classes;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    /// <summary>
    /// Ejecuta en el motor el siguiente paso de una solicitud para el monitor de solicitudes.
    /// </summary>
    internal class CLS_PerformAction
    {
        private CLS_DescargasPendientes_BAL _DescargasPendientes = new CLS_DescargasPendientes_BAL();
        private CLS_ExtraccionesPendientes_BAL _ExtraccionesPendientes = new CLS_ExtraccionesPendientes_BAL();
        private CLS_ImportacionesPendientes_BAL _ImportacionesPendientes = new CLS_ImportacionesPendientes_BAL();

        /// <summary>
        /// El usuario con el que se ejecutan los pasos (el Usuario del archivo de configuración del monitor). Empieza vacío
        /// hasta que el monitor lo busca.
        /// </summary>
        public static CLS_USUARIO UserExecute { get; set; } = new CLS_USUARIO();

        /// <summary>
        /// Ejecuta un paso de la solicitud en el motor; al terminar la libera (Procesando) y la quita de la lista de trabajo
        /// cuyo estatus ya dejó (descargas, extracciones, importaciones).
        /// </summary>
        public void ExecuteSmart(CLS_smartEngineBAL smartBAL, CLS_SolicitudInfo solicitud)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(smartBAL.ExecutionPath))
                {
                    smartBAL.ExecutionPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                if (UserExecute != null && !string.IsNullOrWhiteSpace(UserExecute.Login))
                {
                    GLOBAL.gUsuario = UserExecute;
                }
                smartBAL.Processing(solicitud);
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"ExecuteSmart: {EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                if (solicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Descargando)
                {
                    _DescargasPendientes.Remove(solicitud);
                }
                if (solicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Extrayendo)
                {
                    _ExtraccionesPendientes.Remove(solicitud);
                }
                if (solicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Importando)
                {
                    _ImportacionesPendientes.Remove(solicitud);
                }
                solicitud.Procesando = false;
            }
        }
    }
}
