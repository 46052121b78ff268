using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATProcess
{
    /// <summary>
    /// Tablas del proceso de descarga por sesión (satProceso, satProcesoCFDI, satProcesoMensajes) que lee la
    /// importación por servicio web, y la inserción de una tabla en la conexión del guardado (SQL Server).
    /// </summary>
    public class CLS_SATProcess_DAL
    {
        public string ConnectionString { get; set; }

        private string Conexion
        {
            get { return string.IsNullOrEmpty(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>El renglón de la sesión con sus banderas de avance e importación.</summary>
        public DataTable CargarStatusProcesos(int sesionId)
        {
            return SqlHelper.ExecuteDatatable(
                "SELECT Id, CompleteCancel, CompleteDownload, KeepFiles, ImportClients, ImportProducts, ImportSuppliers, ImportSupplierProduct, " +
                "ImportEmployes, ImportEmployeProduct FROM satProceso WHERE Id = @Id",
                new Hashtable { { "@Id", sesionId } }, Conexion);
        }

        /// <summary>Hasta <paramref name="top"/> comprobantes descargados y aún no importados de la sesión y tipo.</summary>
        public DataTable GetDownloadedCFDIs(int sesionId, int cfdiType, int top)
        {
            return SqlHelper.ExecuteDatatable(
                "SELECT UUID, IsCanceled, ErrorCancel FROM satProcesoCFDI WHERE SesionId = @SesionId AND TipoCFDI = @Tipo " +
                "AND Descargado = @Si AND Importado = @No ORDER BY Id OFFSET 0 ROWS FETCH NEXT @Top ROWS ONLY",
                new Hashtable { { "@SesionId", sesionId }, { "@Tipo", cfdiType }, { "@Si", true }, { "@No", false }, { "@Top", top } }, Conexion);
        }

        /// <summary>Marca como importados (o no) los UUID de la lista ('a','b', ya escapados).</summary>
        public void SetCFDIStatusByUUIDs(int sesionId, string uuids, bool importado, string mensaje)
        {
            SqlHelper.ExecuteNonQuery(
                "UPDATE satProcesoCFDI SET Importado = @Importado, MensajeImportacion = @Mensaje WHERE SesionId = @SesionId AND UUID IN (" + uuids + ")",
                new Hashtable { { "@Importado", importado }, { "@Mensaje", mensaje }, { "@SesionId", sesionId } }, Conexion);
        }

        /// <summary>
        /// Marca cancelados los comprobantes guardados: cada elemento es {UUID, error de la cancelación}. La fecha de la
        /// cancelación es la del comprobante según <paramref name="tipoFecha"/> (0 emisión, 1 timbrado).
        /// </summary>
        public void UpdatagMaestraCancelado(int sesionId, List<string[]> cancelados, int tipoFecha)
        {
            string sql = "UPDATE impCfdiMaestra SET Cancelado = @Cancelado, MensajeCancelacion = @Mensaje, FechaCancelacion = " +
                (tipoFecha == 1 ? "FechaTimbrado" : "Fecha") + " WHERE UUID = @UUID";
            foreach (string[] cancelado in cancelados)
            {
                SqlHelper.ExecuteNonQuery(sql, new Hashtable { { "@Cancelado", true }, { "@Mensaje", cancelado[1] }, { "@UUID", cancelado[0] } }, Conexion);
            }
        }

        /// <summary>Registra el fin de la importación de un tipo de la sesión, con sus fallas (vacío si no hubo).</summary>
        public void UpdateImportSATProcess(int sesionId, int cfdiType, string failures)
        {
            string prefijo = cfdiType == 0 ? "Emitidas" : "Recibidas";
            SqlHelper.ExecuteNonQuery(
                "UPDATE satProceso SET CompleteImport" + prefijo + " = @Si, FallasImport" + prefijo + " = @Fallas WHERE Id = @Id",
                new Hashtable { { "@Si", true }, { "@Fallas", failures }, { "@Id", sesionId } }, Conexion);
        }

        public static void AddMssgToProcess(int sesionId, string mensaje)
        {
            SqlHelper.ExecuteNonQuery(
                "INSERT INTO satProcesoMensajes (SesionId, Fecha, Mensaje) VALUES (@SesionId, @Fecha, @Mensaje)",
                new Hashtable { { "@SesionId", sesionId }, { "@Fecha", DateTime.Now }, { "@Mensaje", mensaje } },
                GLOBAL.CONFIG.SystemConnectionString);
        }

        /// <summary>Copia la tabla a <paramref name="destTable"/> por nombre de columna; "" si se insertó, o el error.</summary>
        public static string InsertTable(DataTable table, string destTable, ref SqlConnection conn)
        {
            try
            {
                using (SqlBulkCopy sbc = new SqlBulkCopy(conn))
                {
                    sbc.DestinationTableName = destTable;
                    foreach (DataColumn column in table.Columns)
                    {
                        sbc.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                    }
                    sbc.WriteToServer(table);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
