using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    /// <summary>
    /// Descarga del SAT los paquetes de una solicitud ya verificada (los que lista su verificación guardada) a la carpeta
    /// de descarga de la configuración general: DownloadZipPath\IdSolicitud\IdPaquete.zip.
    /// </summary>
    public class CLS_DescargaCFDI_BAL
    {
        /// <summary>Identificador que distingue la bitácora de este proceso (p. ej. el proyecto).</summary>
        public string LogIdentifier { get; set; }

        /// <summary>Cadena de conexión de la base del proyecto; vacía toma la del sistema.</summary>
        public string ConnectionString { get; set; }

        private string Conexion
        {
            get { return string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>
        /// Descarga los paquetes de la solicitud guardada con ese Id (línea de comandos, -x). Lanza una excepción con el
        /// motivo si la solicitud no existe, no ha sido enviada o la descarga falla.
        /// </summary>
        public void StartProcess(int idSolicitud)
        {
            CLS_SolicitudInfo solicitud = GetSolicitudEnviada(idSolicitud, Conexion);
            if (StartProcessDowloadAutomatic(solicitud, Conexion) != CLS_EstatusInfo.valEstatus.Descargada)
            {
                throw new Exception(solicitud.Mensaje);
            }
        }

        /// <summary>
        /// La solicitud guardada con ese Id, ya enviada al SAT (-x, -pi). Lanza una excepción con el motivo si no existe o
        /// no ha sido enviada.
        /// </summary>
        internal static CLS_SolicitudInfo GetSolicitudEnviada(int idSolicitud, string conexion)
        {
            CLS_SolicitudInfo solicitud = new CLS_Solicitud_BAL(conexion).GetSolicitudById(idSolicitud);
            if (solicitud == null)
            {
                throw new Exception(string.Format("No existe la solicitud {0}.", idSolicitud));
            }
            if (string.IsNullOrWhiteSpace(solicitud.IdSolicitud))
            {
                throw new Exception(string.Format("La solicitud {0} no ha sido enviada al SAT.", idSolicitud));
            }
            return solicitud;
        }

        /// <summary>
        /// Descarga todos los paquetes de la solicitud. Devuelve Descargada si se descargaron todos; si no, DescargaFallida,
        /// con el motivo en el mensaje de la solicitud y, si el SAT lo dio, su código en CodEstatus.
        /// </summary>
        public CLS_EstatusInfo.valEstatus StartProcessDowloadAutomatic(CLS_SolicitudInfo solicitud, string connectionString)
        {
            CLS_GeneralConfig_Info config = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo(connectionString);
            string ruta = new CLS_ImportacionCFDI_BAL().FixPath(config.DownloadZipPath);
            Log(string.Format("INICIA DESCARGA   : {0} | {1} | {2}", solicitud.Id, solicitud.IdSolicitud, ruta));

            CLS_SATWSProcess.ConnectionString = connectionString;
            string errores = string.Empty;
            List<CLS_DescargaInfo> descargas = CLS_SATWSProcess.DownloadFromSWSAT(ref solicitud, ruta, ref errores);

            if (string.IsNullOrEmpty(errores) && descargas.Count > 0)
            {
                solicitud.CodEstatus = "5000";
                Log(string.Format("FINALIZA DESCARGA : {0} | {1} | {2} paquete(s)", solicitud.Id, solicitud.IdSolicitud, descargas.Count));
                return CLS_EstatusInfo.valEstatus.Descargada;
            }

            solicitud.Mensaje = string.IsNullOrEmpty(errores) ? "No se descargó ningún paquete" : errores.Trim();
            // El SAT rechaza un paquete con su código (p. ej. 5007, 5008): DeterminarFalla decide con él.
            Match codigo = Regex.Match(errores ?? string.Empty, @"CodEstatus: (\d+)");
            if (codigo.Success)
            {
                solicitud.CodEstatus = codigo.Groups[1].Value;
            }
            Log(string.Format("FALLA DESCARGA    : {0} | {1} | {2}", solicitud.Id, solicitud.IdSolicitud, solicitud.Mensaje));
            return CLS_EstatusInfo.valEstatus.DescargaFallida;
        }

        /// <summary>Bitácora diaria del proceso: LOGS\DESCARGA_[LogIdentifier_]yyyy-MM-dd.log junto al ejecutable.</summary>
        private void Log(string msg)
        {
            try
            {
                string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOGS");
                string identificador = string.IsNullOrWhiteSpace(LogIdentifier) ? string.Empty : LogIdentifier + "_";
                Directory.CreateDirectory(carpeta);
                File.AppendAllText(Path.Combine(carpeta, string.Format("DESCARGA_{0}{1}.log", identificador, DateTime.Now.ToString("yyyy-MM-dd"))),
                    string.Format("{0} - {1}{2}", DateTime.Now.ToString("s fff"), msg, Environment.NewLine));
            }
            catch (Exception ex)
            {
                Console.WriteLine("LOG: " + ex.Message);
            }
        }
    }
}
