/*
 * Loads the AuditaNET general configuration into a CLS_GeneralConfig_Info. The query returns every
 * row ordered by Id and only the first is used. Nullable flag columns go through ToBool, so a
 * database NULL reads as false. Callers such as the CFDI importer create one with their connection
 * string and call GetGeneralConfigInfo, which throws when the table is empty.
 */
using System;
using System.Data;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer
{
    /// <summary>
    /// Lee la configuración general de AuditaNET (tabla ConfiguracionGeneral, un renglón).
    /// </summary>
    public class CLS_GeneralConfig_BAL
    {
        /// <summary>
        /// Column names here must match the ones read below. ORDER BY Id makes the row with the
        /// lowest Id the one returned when several exist.
        /// </summary>
        private const string sqlGetGeneralConfig =
            "SELECT Id, EsDemo, DownloadZipPath, ImportErrorPath, FolderFacturasEmitidas, FolderFacturasRecibidas, " +
            "FolderRetencionesEmitidas, FolderRetencionesRecibidas, TipoFecha, EstadoDeCuentaCombustible, " +
            "AutoImmportClient, AutoImmportSupplier, AutoImportSupplierProduct, AutoImmportProduct, " +
            "AutoImmportTrabajador, AutoImportTrabajadorProduct FROM ConfiguracionGeneral ORDER BY Id";

        public CLS_GeneralConfig_BAL()
        {
            ConnectionString = string.Empty;
        }

        /// <summary>Cadena de conexión; vacía toma la del sistema (GLOBAL.CONFIG.SystemConnectionString).</summary>
        public string ConnectionString { get; set; }

        public CLS_GeneralConfig_Info GetGeneralConfigInfo()
        {
            return GetGeneralConfigInfo(ConnectionString);
        }

        public CLS_GeneralConfig_Info GetGeneralConfigInfo(string connectionString)
        {
            // Null and empty both fall back to the system connection, so the parameterless
            // overload works with the empty ConnectionString the constructor sets.
            if (string.IsNullOrEmpty(connectionString))
                connectionString = LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString;

            DataTable dt = SqlHelper.ExecuteDatatable(sqlGetGeneralConfig, connectionString);
            // An empty table is treated as a setup error and aborts the caller; the importer's
            // constructor, for one, fails here.
            if (dt.Rows.Count == 0)
                throw new Exception("No existe la configuración general de AuditaNET (tabla ConfiguracionGeneral).");

            DataRow dr = dt.Rows[0];
            // Text columns use Convert.ToString, which turns DBNull into an empty string. A NULL
            // TipoFecha becomes 0 and every NULL flag becomes false.
            return new CLS_GeneralConfig_Info
            {
                Id = Convert.ToInt32(dr["Id"]),
                EsDemo = ToBool(dr["EsDemo"]),
                DownloadZipPath = Convert.ToString(dr["DownloadZipPath"]),
                ImportErrorPath = Convert.ToString(dr["ImportErrorPath"]),
                FolderFacturasEmitidas = Convert.ToString(dr["FolderFacturasEmitidas"]),
                FolderFacturasRecibidas = Convert.ToString(dr["FolderFacturasRecibidas"]),
                FolderRetencionesEmitidas = Convert.ToString(dr["FolderRetencionesEmitidas"]),
                FolderRetencionesRecibidas = Convert.ToString(dr["FolderRetencionesRecibidas"]),
                TipoFecha = dr["TipoFecha"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TipoFecha"]),
                EstadoDeCuentaCombustible = ToBool(dr["EstadoDeCuentaCombustible"]),
                AutoImmportClient = ToBool(dr["AutoImmportClient"]),
                AutoImmportSupplier = ToBool(dr["AutoImmportSupplier"]),
                AutoImportSupplierProduct = ToBool(dr["AutoImportSupplierProduct"]),
                AutoImmportProduct = ToBool(dr["AutoImmportProduct"]),
                AutoImmportTrabajador = ToBool(dr["AutoImmportTrabajador"]),
                AutoImportTrabajadorProduct = ToBool(dr["AutoImportTrabajadorProduct"])
            };
        }

        /// <summary>
        /// DBNull maps to false and anything else goes through Convert.ToBoolean, so a bit value of
        /// 1 gives true and a value Convert cannot read throws.
        /// </summary>
        private static bool ToBool(object value)
        {
            return value != DBNull.Value && Convert.ToBoolean(value);
        }
    }
}
