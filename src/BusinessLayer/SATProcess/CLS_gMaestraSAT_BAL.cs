using System.Data.SqlClient;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess
{
    /// <summary>
    /// Sobrescritura de comprobantes ya guardados, dentro de la transacción del guardado de la importación (SQL Server):
    /// los Id y UUID que la carga marcó como existentes se copian a UUIDS_TMP y se borran de las tablas destino.
    /// </summary>
    public class CLS_gMaestraSAT_BAL
    {
        private const string sqlCreateTable = "CREATE TABLE UUIDS_TMP (Id INT NOT NULL, UUID VARCHAR(40) NOT NULL)";
        private const string sqlDelete =
            "DELETE FROM impCfdiMaestraCuentaPredial WHERE Id IN (SELECT d.Id FROM impCfdiMaestraDetalle d INNER JOIN UUIDS_TMP u ON u.Id = d.IdMaestra); " +
            "DELETE FROM impCfdiMaestraRelacionados WHERE IdMaestra IN (SELECT Id FROM UUIDS_TMP); " +
            "DELETE FROM impCfdiMaestraDetalle WHERE IdMaestra IN (SELECT Id FROM UUIDS_TMP); " +
            "DELETE FROM impCfdiMaestra WHERE Id IN (SELECT Id FROM UUIDS_TMP);";
        private const string sqlDropTable = "DROP TABLE UUIDS_TMP";

        public void CreateTableUUIDS_TMP(ref SqlTransaction transaction)
        {
            Ejecutar(sqlCreateTable, transaction);
        }

        public void ExecDeleteUUIDs(ref SqlTransaction transaction)
        {
            Ejecutar(sqlDelete, transaction);
        }

        public void DROPTableUUIDS_TMP(ref SqlTransaction transaction)
        {
            Ejecutar(sqlDropTable, transaction);
        }

        private static void Ejecutar(string sql, SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand(sql, transaction.Connection, transaction))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
