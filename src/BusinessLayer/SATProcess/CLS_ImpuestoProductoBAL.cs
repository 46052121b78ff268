using System.Data.SqlClient;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess
{
    /// <summary>
    /// Impuestos por producto de las notas de venta, dentro de la transacción del guardado de la importación (SQL Server).
    /// </summary>
    public class CLS_ImpuestoProductoBAL
    {
        /// <summary>Liga los impuestos de la tabla de notas de venta con su renglón de detalle.</summary>
        public void UpdateIdDetalle(string table, ref SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE " + table + " SET IdDetalle = Id WHERE IdDetalle IS NULL", transaction.Connection, transaction))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
