/*
 * Runs the AuditaNET monitor as a Windows service. OnStart copies the login, password, alias, host
 * and port from appSettings into static members of CLS_Service_BAL, so those statics are set
 * before the instance is created and started. OnStop stops the instance only if OnStart got far
 * enough to create it.
 */
using System.Configuration;
using System.ServiceProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service;

namespace AuditaNETService
{
    /// <summary>
    /// Servicio de AuditaNet para el monitoreo de solicitudes: toma su configuración del .config y arranca el monitor.
    /// </summary>
    public class AuditaNETService : ServiceBase
    {
        private CLS_Service_BAL _Service;

        public AuditaNETService()
        {
            ServiceName = "AuditaNetService";
        }

        protected override void OnStart(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            CLS_Service_BAL.UserLogin = settings["UserLogin"];
            CLS_Service_BAL.UserPassword = settings["UserPassword"];
            CLS_Service_BAL.ServiceAlias = settings["ServiceAlias"];
            CLS_Service_BAL.ServerZeroHostName = settings["ServerZeroHostName"];
            // A missing or non-numeric ServerZeroPort setting becomes 0 instead of failing the
            // service start.
            CLS_Service_BAL.ServerZeroPort = int.TryParse(settings["ServerZeroPort"], out var port) ? port : 0;
            _Service = new CLS_Service_BAL();
            _Service.Start();
        }

        protected override void OnStop()
        {
            _Service?.Stop();
        }
    }
}
