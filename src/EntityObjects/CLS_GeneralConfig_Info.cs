namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects
{
    /// <summary>
    /// Configuración general de AuditaNET (el renglón de la tabla ConfiguracionGeneral).
    /// </summary>
    public class CLS_GeneralConfig_Info
    {
        public int Id { get; set; }
        /// <summary>Modo demostración: el motor no envía al SAT, descarga el paquete de demostración.</summary>
        public bool EsDemo { get; set; }
        /// <summary>Carpeta de descarga de paquetes; sin ":\" se toma relativa a la carpeta del programa.</summary>
        public string DownloadZipPath { get; set; }
        /// <summary>Carpeta de importación manual ($.$.S en la línea de comandos); relativa a la carpeta del programa.</summary>
        public string ImportErrorPath { get; set; }
        public string FolderFacturasEmitidas { get; set; }
        public string FolderFacturasRecibidas { get; set; }
        public string FolderRetencionesEmitidas { get; set; }
        public string FolderRetencionesRecibidas { get; set; }
        /// <summary>Fecha con la que se registran los comprobantes: 0 fecha de emisión, 1 fecha de timbrado.</summary>
        public int TipoFecha { get; set; }
        public bool EstadoDeCuentaCombustible { get; set; }
        public bool AutoImmportClient { get; set; }
        public bool AutoImmportSupplier { get; set; }
        public bool AutoImportSupplierProduct { get; set; }
        public bool AutoImmportProduct { get; set; }
        public bool AutoImmportTrabajador { get; set; }
        public bool AutoImportTrabajadorProduct { get; set; }
    }
}
