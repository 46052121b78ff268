using System;
using System.IO;
using Ionic.Zip;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    /// <summary>
    /// Extrae los paquetes descargados de una solicitud (DownloadZipPath\IdSolicitud\*.zip, en la misma carpeta) e importa
    /// sus CFDI a la base del proyecto con CLS_ImportarCFDISATv2.
    /// </summary>
    public class CLS_ImportacionCFDI_BAL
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
        /// Extrae e importa los paquetes de la solicitud guardada con ese Id (línea de comandos, -pi). Lanza una excepción
        /// con el motivo si la solicitud no existe o la extracción o la importación fallan.
        /// </summary>
        public void StartProcess(int idSolicitud)
        {
            CLS_SolicitudInfo solicitud = CLS_DescargaCFDI_BAL.GetSolicitudEnviada(idSolicitud, Conexion);
            ExtractionStartProcess(solicitud, Conexion);
            CLS_GeneralConfig_Info config = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo(Conexion);
            string ruta = FixPath(Path.Combine(config.DownloadZipPath, solicitud.IdSolicitud));
            if (ImportacionStartProcess(solicitud, ruta) != CLS_EstatusInfo.valEstatus.Importada)
            {
                throw new Exception(solicitud.Mensaje);
            }
        }

        /// <summary>
        /// Extrae en su carpeta todos los paquetes descargados de la solicitud y devuelve Extraido. Lanza una excepción si no
        /// hay paquetes o uno no se puede extraer.
        /// </summary>
        public CLS_EstatusInfo.valEstatus ExtractionStartProcess(CLS_SolicitudInfo solicitud, string connectionString)
        {
            CLS_GeneralConfig_Info config = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo(connectionString);
            string ruta = FixPath(Path.Combine(config.DownloadZipPath, solicitud.IdSolicitud));
            Log(string.Format("INICIA EXTRACCION    : {0} | {1} | {2}", solicitud.Id, solicitud.IdSolicitud, ruta));
            string[] paquetes = Directory.Exists(ruta) ? Directory.GetFiles(ruta, "*.zip") : new string[0];
            if (paquetes.Length == 0)
            {
                throw new Exception(string.Format("No se encontraron paquetes descargados de la solicitud {0} en {1}", solicitud.IdSolicitud, ruta));
            }
            foreach (string paquete in paquetes)
            {
                using (ZipFile zip = ZipFile.Read(paquete))
                {
                    zip.ExtractAll(ruta, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            Log(string.Format("FINALIZA EXTRACCION  : {0} | {1} | {2} paquete(s)", solicitud.Id, solicitud.IdSolicitud, paquetes.Length));
            return CLS_EstatusInfo.valEstatus.Extraido;
        }

        /// <summary>Una ruta relativa se toma desde la carpeta del programa; una absoluta queda igual.</summary>
        public string FixPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        /// <summary>
        /// Importa los CFDI (*.xml) de la carpeta con las opciones de la solicitud. Devuelve Importada, o ImportacionFallida
        /// con el motivo en el mensaje de la solicitud.
        /// </summary>
        public CLS_EstatusInfo.valEstatus ImportacionStartProcess(CLS_SolicitudInfo solicitud, string importPath)
        {
            Log(string.Format("INICIA IMPORTACION   : {0} | {1} | {2}", solicitud.Id, solicitud.IdSolicitud, importPath));
            if (!Directory.Exists(importPath))
            {
                throw new DirectoryNotFoundException("No existe la carpeta de importación " + importPath);
            }
            CLS_ImportarCFDISATv2 importar = new CLS_ImportarCFDISATv2(ConnectionString);
            importar.Message = new SATProcess.Importacion.CLS_ImportMessage();
            string resultado = importar.StartImport(solicitud, importPath);
            if (string.IsNullOrEmpty(resultado))
            {
                Log(string.Format("FINALIZA IMPORTACION : {0} | {1}", solicitud.Id, solicitud.IdSolicitud));
                return CLS_EstatusInfo.valEstatus.Importada;
            }
            solicitud.Mensaje = resultado;
            Log(string.Format("FALLA IMPORTACION    : {0} | {1} | {2}", solicitud.Id, solicitud.IdSolicitud, resultado));
            return CLS_EstatusInfo.valEstatus.ImportacionFallida;
        }

        /// <summary>Bitácora diaria del proceso: LOGS\IMPORTACION_[LogIdentifier_]yyyy-MM-dd.log junto al ejecutable.</summary>
        private void Log(string msg)
        {
            try
            {
                string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOGS");
                string identificador = string.IsNullOrWhiteSpace(LogIdentifier) ? string.Empty : LogIdentifier + "_";
                Directory.CreateDirectory(carpeta);
                File.AppendAllText(Path.Combine(carpeta, string.Format("IMPORTACION_{0}{1}.log", identificador, DateTime.Now.ToString("yyyy-MM-dd"))),
                    string.Format("{0} - {1}{2}", DateTime.Now.ToString("s fff"), msg, Environment.NewLine));
            }
            catch (Exception ex)
            {
                Console.WriteLine("LOG: " + ex.Message);
            }
        }
    }
}
