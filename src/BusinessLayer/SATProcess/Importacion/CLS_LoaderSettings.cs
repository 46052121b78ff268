namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Parámetros de una carga de CFDI (CLS_LoaderDataSet.SetConfigImport).
    /// </summary>
    public class CLS_LoaderSettings
    {
        public CLS_LoaderDataSet.ImportType ImportType { get; set; }
        /// <summary>Un UUID ya guardado se vuelve a cargar y el anterior se marca para borrarse.</summary>
        public bool Overwrite { get; set; }
        public bool Clients { get; set; }
        public bool Suppliers { get; set; }
        public bool Employees { get; set; }
        public bool Products { get; set; }
        public bool ProductSuppliers { get; set; }
        public bool ProductEmployees { get; set; }
        /// <summary>Conserva los archivos cargados (sin esta bandera se borran).</summary>
        public bool KeepFiles { get; set; }
        public string IdSolicitud { get; set; }
        public int SolicitudId { get; set; }
        /// <summary>Carpeta a la que se mueven los archivos que no se pudieron cargar.</summary>
        public string FolderErrorsDefault { get; set; }
        /// <summary>RFC de la empresa: distingue los comprobantes emitidos de los recibidos.</summary>
        public string RFCCompany { get; set; }
        /// <summary>Fecha con la que se registra el comprobante: 0 emisión, 1 timbrado.</summary>
        public int TipoFecha { get; set; }
    }
}
