/*
 * Builds the import mapping for one product in two queries. The first reads the origin and
 * destination table pairs in processing order; the second reads every column pair of that product.
 * A dictionary keyed by Id attaches each column pair to its parent. The returned list keeps the
 * Orden sequence, which the importer relies on when it renumbers keys table by table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATProcess;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess
{
    /// <summary>
    /// Lee la configuración de campos de importación de un producto (tablas impCamposImportacion y
    /// impCamposImportacionDetalle), en el orden en que se deben procesar las tablas.
    /// </summary>
    public class CLS_FieldsImport_BAL
    {
        /// <summary>
        /// ORDER BY Orden, Id fixes the list order, and ties on Orden fall back to Id.
        /// </summary>
        private const string sqlCampos =
            "SELECT Id, BookOrigen, BookDestino, BookDestinoInterno FROM impCamposImportacion WHERE Producto = @Producto ORDER BY Orden, Id";
        private const string sqlDetalle =
            "SELECT d.IdCampo, d.ColumnOrigen, d.ColumnDestino FROM impCamposImportacionDetalle d " +
            "INNER JOIN impCamposImportacion c ON c.Id = d.IdCampo WHERE c.Producto = @Producto ORDER BY d.Id";

        public string ConnectionString { get; set; }

        public List<CLS_FieldsImport_Info> GetFieldsByProduct(string product)
        {
            Hashtable prms = new Hashtable { { "@Producto", product } };
            List<CLS_FieldsImport_Info> campos = new List<CLS_FieldsImport_Info>();
            Dictionary<int, CLS_FieldsImport_Info> porId = new Dictionary<int, CLS_FieldsImport_Info>();

            foreach (DataRow dr in SqlHelper.ExecuteDatatable(sqlCampos, prms, ConnectionString).Rows)
            {
                CLS_FieldsImport_Info campo = new CLS_FieldsImport_Info
                {
                    Id = Convert.ToInt32(dr["Id"]),
                    BookOrigen = dr["BookOrigen"].ToString(),
                    BookDestino = dr["BookDestino"].ToString(),
                    BookDestinoInterno = dr["BookDestinoInterno"].ToString()
                };
                campos.Add(campo);
                // Indexes each field by Id so the detail pass can find its parent directly.
                porId[campo.Id] = campo;
            }

            foreach (DataRow dr in SqlHelper.ExecuteDatatable(sqlDetalle, prms, ConnectionString).Rows)
            {
                // A detail whose IdCampo is not among the fields read above would throw
                // KeyNotFoundException. The join on the same Producto keeps both queries
                // consistent.
                CLS_FieldsImport_Info campo = porId[Convert.ToInt32(dr["IdCampo"])];
                if (campo.Detalle == null)
                {
                    // Detalle stays null for a field with no column pairs, so consumers such as
                    // BulkCopy check it before use.
                    campo.Detalle = new List<CLS_FieldsImportDetalle_Info>();
                }
                campo.Detalle.Add(new CLS_FieldsImportDetalle_Info { ColumnOrigen = dr["ColumnOrigen"].ToString(), ColumnDestino = dr["ColumnDestino"].ToString() });
            }

            // An unknown product yields an empty list, never null.
            return campos;
        }
    }
}
