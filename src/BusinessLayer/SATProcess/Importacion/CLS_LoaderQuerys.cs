using System;
using System.Collections;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Consulta de la carga: si un comprobante ya está guardado, buscando su UUID en la tabla y campo configurados.
    /// </summary>
    public class CLS_LoaderQuerys
    {
        private readonly string connectionString;
        private readonly string tableName;
        private readonly string fieldName;

        public CLS_LoaderQuerys(string connectionString, string tableName, string fieldName)
        {
            this.connectionString = connectionString;
            this.tableName = tableName;
            this.fieldName = fieldName;
        }

        /// <summary>El Id del renglón con ese UUID, o 0 si no está guardado.</summary>
        public int GetIdByUUID(string uuid)
        {
            object id = SqlHelper.ExecuteScalar("SELECT Id FROM " + tableName + " WHERE " + fieldName + " = @UUID",
                new Hashtable { { "@UUID", uuid } }, connectionString);
            return id == null ? 0 : Convert.ToInt32(id);
        }
    }
}
