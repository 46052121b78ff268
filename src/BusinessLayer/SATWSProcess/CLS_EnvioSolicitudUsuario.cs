using System;
using System.Data;
using System.IO;
using System.Net;
using Ionic.Zip;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Registra las solicitudes de descarga del usuario: guarda la solicitud de usuario y su primera solicitud al SAT en
    /// estatus Nueva, que el motor (CLS_smartEngineBAL) lleva después paso a paso. También tiene las piezas del modo
    /// demostración: la configuración de los paquetes de demostración (tabla SATWSDemoConfig), su descarga y extracción.
    /// </summary>
    public class CLS_EnvioSolicitudUsuario
    {
        /// <summary>Nombre del archivo en el que se guarda la configuración de demostración (carpeta AuditaNetTMP).</summary>
        public const string ArchivoConfigDemo = "ConfigDemo.xml";

        /// <summary>Cadena de conexión de la base del proyecto; vacía toma la del sistema.</summary>
        public string ConnectionString { get; set; }

        /// <summary>Carpeta del programa; ahí se guarda la configuración de demostración.</summary>
        public string ExecutionPath { get; set; }

        private string Conexion
        {
            get { return string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>
        /// Revisa si el rango de fechas puede pedirse al SAT: 0 si puede; 1 si la fecha inicial no es anterior a la final.
        /// </summary>
        public int IsValidDate(DateTime FechaInicial, DateTime FechaFinal, CLS_SolicitudUsuario_Info info, string connectionString)
        {
            if (FechaInicial >= FechaFinal)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Guarda la solicitud de usuario y su primera solicitud al SAT (estatus Nueva) con el rango, el tipo de comprobante
        /// (emitidos: la empresa es el emisor; recibidos: el receptor) y las opciones de importación de la solicitud de usuario.
        /// Devuelve el Id de la solicitud de usuario.
        /// </summary>
        public int Start(CLS_SolicitudUsuario_Info info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (IsValidDate(info.FechaInicial, info.FechaFinal, info, ConnectionString) != 0)
            {
                throw new Exception(string.Format("El rango de fechas {0:s} - {1:s} no es válido: la fecha inicial debe ser anterior a la final.", info.FechaInicial, info.FechaFinal));
            }

            CLS_CompaniaInfo compania = new CLS_CompaniaBAL() { ConnectionString = Conexion }.GetCompaniaInfo();
            if (compania == null || string.IsNullOrWhiteSpace(compania.Rfc))
            {
                throw new Exception("No existe la compañía (RFC) de la base de datos.");
            }

            if (string.IsNullOrEmpty(info.TipoSolicitud))
            {
                info.TipoSolicitud = CLS_SolicitudUsuario_Info.Tipo_Solicitud.CFDI.ToString();
            }
            if (info.Fecha == DateTime.MinValue)
            {
                info.Fecha = DateTime.Now;
            }
            info.EstatusSolicitud = CLS_SolicitudUsuario_Info.Estatus_Solicitud.EnProceso;
            new CLS_SolicitudUsuario_BAL(Conexion).Save(info);

            bool emitidos = info.TipoComprobante == CLS_SolicitudUsuario_Info.Tipo_Comprobante.Emitidos;
            CLS_SolicitudInfo solicitud = new CLS_SolicitudInfo()
            {
                IdSolicitudUsuario = info.Id,
                FechaSolicitud = DateTime.Now,
                FechaInicial = info.FechaInicial,
                FechaFinal = info.FechaFinal,
                RFCSolicitante = compania.Rfc,
                RFCEmisor = emitidos ? compania.Rfc : null,
                RFCReceptor = emitidos ? null : compania.Rfc,
                TipoSolicitud = info.TipoSolicitud,
                EstatusAuditaNET = CLS_SolicitudInfo.Estatus.Nueva,
                Mensaje = "Solicitud nueva",
                Overwrite = info.Overwrite,
                KeepFiles = info.KeepFiles,
                ImportClients = info.ImportClients,
                ImportSuppliers = info.ImportSuppliers,
                ImportSuplierProduct = info.ImportSuplierProduct,
                ImportProducts = info.ImportProducts,
                ImportEmployes = info.ImportEmployes,
                ImportEmployesProduct = info.ImportEmployesProduct
            };
            new CLS_Solicitud_BAL(Conexion).Save(solicitud);
            return info.Id;
        }

        #region Modo demostración

        private string RutaConfigDemo
        {
            get { return Path.Combine(ExecutionPath ?? AppDomain.CurrentDomain.BaseDirectory, "AuditaNetTMP", ArchivoConfigDemo); }
        }

        /// <summary>
        /// Trae la configuración de demostración (rangos de fechas y dirección del paquete de cada uno, tabla SATWSDemoConfig)
        /// y la guarda en la carpeta del programa, donde la lee LoadFileConfig.
        /// </summary>
        public void DownloadConfig()
        {
            DataTable dt = SqlHelper.ExecuteDatatable("SELECT FechaInicial, FechaFinal, UrlXmls FROM SATWSDemoConfig ORDER BY Id", Conexion);
            DataTable config = new DataTable("ConfigDemo");
            config.Columns.Add("FechaInicial", typeof(DateTime));
            config.Columns.Add("FechaFinal", typeof(DateTime));
            config.Columns.Add("UrlXmls", typeof(string));
            foreach (DataRow dr in dt.Rows)
            {
                config.Rows.Add(Convert.ToDateTime(dr["FechaInicial"]), Convert.ToDateTime(dr["FechaFinal"]), Convert.ToString(dr["UrlXmls"]));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(RutaConfigDemo));
            config.WriteXml(RutaConfigDemo, XmlWriteMode.WriteSchema);
        }

        /// <summary>La configuración de demostración guardada por DownloadConfig (FechaInicial, FechaFinal, UrlXmls), o null.</summary>
        public DataTable LoadFileConfig()
        {
            if (!File.Exists(RutaConfigDemo))
            {
                return null;
            }
            DataTable config = new DataTable();
            config.ReadXml(RutaConfigDemo);
            return config;
        }

        /// <summary>Descarga el archivo de la dirección a la carpeta (que se crea si no existe) con ese nombre.</summary>
        public void DownloadFile(string url, string folder, string fileName)
        {
            Directory.CreateDirectory(folder);
            using (WebClient cliente = new WebClient())
            {
                cliente.DownloadFile(url, Path.Combine(folder, fileName));
            }
        }

        /// <summary>Extrae el paquete en su misma carpeta.</summary>
        public void ExtractFiles(string zipPath, string zipName)
        {
            if (!File.Exists(zipPath))
            {
                throw new FileNotFoundException("No se encontró el paquete " + zipName, zipPath);
            }
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                zip.ExtractAll(Path.GetDirectoryName(zipPath), ExtractExistingFileAction.OverwriteSilently);
            }
        }

        #endregion
    }
}
