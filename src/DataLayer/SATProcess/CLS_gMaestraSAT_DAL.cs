using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATProcess
{
    /// <summary>
    /// Folios de los libros (ebLibros.Folio: el siguiente folio libre) dentro de la transacción del guardado de la
    /// importación (SQL Server), y los comprobantes cancelados de una sesión de descarga.
    /// </summary>
    public class CLS_gMaestraSAT_DAL
    {
        public string ConnectionString { get; set; }

        private string Conexion
        {
            get { return string.IsNullOrEmpty(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>El siguiente folio libre del libro, sin apartarlo.</summary>
        public int GetFolioOnly(string book, ref SqlConnection cnn, ref SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT Folio FROM ebLibros WHERE Clave = @Clave", cnn, transaction))
            {
                cmd.Parameters.AddWithValue("@Clave", book);
                object folio = cmd.ExecuteScalar();
                if (folio == null || folio == DBNull.Value)
                {
                    throw new Exception("El libro " + book + " no existe.");
                }
                return Convert.ToInt32(folio);
            }
        }

        /// <summary>Aparta <paramref name="count"/> folios del libro; devuelve el primero.</summary>
        public int GetFolio(string book, int count, ref SqlConnection cnn, ref SqlTransaction transaction)
        {
            int folio = GetFolioOnly(book, ref cnn, ref transaction);
            using (SqlCommand cmd = new SqlCommand("UPDATE ebLibros SET Folio = Folio + @Cantidad WHERE Clave = @Clave", cnn, transaction))
            {
                cmd.Parameters.AddWithValue("@Cantidad", count);
                cmd.Parameters.AddWithValue("@Clave", book);
                cmd.ExecuteNonQuery();
            }
            return folio;
        }

        /// <summary>El siguiente Id de una tabla de detalle.</summary>
        public int GetNextId(string table, ref SqlConnection cnn, ref SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT COALESCE(MAX(Id), 0) + 1 FROM " + table, cnn, transaction))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>Los comprobantes de la sesión que el SAT reporta cancelados y que aún no se registran.</summary>
        public DataTable GetComprobanteCancelado(int sesionId)
        {
            return SqlHelper.ExecuteDatatable(
                "SELECT p.SesionId, p.UUID, p.ErrorCancel FROM satProcesoCFDI p WHERE p.SesionId = @SesionId AND p.IsCanceled = @Cancelado " +
                "AND NOT EXISTS (SELECT 1 FROM impCfdiCancelados c WHERE c.UUID = p.UUID)",
                new Hashtable { { "@SesionId", sesionId }, { "@Cancelado", true } }, Conexion);
        }

        /// <summary>Registra los comprobantes cancelados (impCfdiCancelados).</summary>
        public void Save4(DataTable cancelados)
        {
            foreach (DataRow dr in cancelados.Rows)
            {
                SqlHelper.ExecuteNonQuery(
                    "INSERT INTO impCfdiCancelados (SesionId, UUID, Mensaje, FechaRegistro) VALUES (@SesionId, @UUID, @Mensaje, @Fecha)",
                    new Hashtable { { "@SesionId", dr["SesionId"] }, { "@UUID", dr["UUID"] }, { "@Mensaje", dr["ErrorCancel"] }, { "@Fecha", DateTime.Now } },
                    Conexion);
            }
        }
    }
}
