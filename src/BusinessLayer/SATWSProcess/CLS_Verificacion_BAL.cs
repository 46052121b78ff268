/*
 * Stores and reloads verification results for SAT download requests in the Verificacion table,
 * keeping one row per IdSolicitud current by updating it. Both public methods resolve the
 * connection through CLS_SATWSProcess.GetConnectionString, passing ConnectionString.
 * SaveVerificacionInfo first looks up the highest Id for the request, then inserts or updates,
 * writing the current time as FechaVerificacion. GetEntityObjectByFilter returns the newest
 * matching row and rebuilds its Paquetes list from the comma-separated IdsPaquete text saved
 * earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Verificaciones de las solicitudes de descarga del SAT (tabla Verificacion): guarda la última de cada solicitud y
    /// la lee de nuevo con sus paquetes.
    /// </summary>
    public class CLS_Verificacion_BAL
    {
        /// <summary>
        /// Has no WHERE clause; GetEntityObjectByFilter appends the caller's condition and the
        /// ordering.
        /// </summary>
        private const string sqlSelect =
            "SELECT Id, IdSolicitud, RFCSolicitante, EstadoSolicitud, CodigoEstadoSolicitud, CodEstatus, Mensaje, NumeroCFDIs, " +
            "IdsPaquete, EstatusAuditaNET FROM Verificacion";

        /// <summary>
        /// MAX picks the newest row when several exist for one request, so repeated saves keep
        /// rewriting that same row.
        /// </summary>
        private const string sqlGetId = "SELECT MAX(Id) FROM Verificacion WHERE IdSolicitud = @IdSolicitud";

        private const string sqlInsert =
            "INSERT INTO Verificacion (IdSolicitud, RFCSolicitante, EstadoSolicitud, CodigoEstadoSolicitud, CodEstatus, Mensaje, " +
            "NumeroCFDIs, IdsPaquete, EstatusAuditaNET, FechaVerificacion) VALUES (@IdSolicitud, @RFCSolicitante, @EstadoSolicitud, " +
            "@CodigoEstadoSolicitud, @CodEstatus, @Mensaje, @NumeroCFDIs, @IdsPaquete, @EstatusAuditaNET, @FechaVerificacion)";

        /// <summary>
        /// IdSolicitud is not in the SET list. The row found by IdSolicitud keeps its key, and only
        /// the other fields and the timestamp change.
        /// </summary>
        private const string sqlUpdate =
            "UPDATE Verificacion SET RFCSolicitante = @RFCSolicitante, EstadoSolicitud = @EstadoSolicitud, " +
            "CodigoEstadoSolicitud = @CodigoEstadoSolicitud, CodEstatus = @CodEstatus, Mensaje = @Mensaje, NumeroCFDIs = @NumeroCFDIs, " +
            "IdsPaquete = @IdsPaquete, EstatusAuditaNET = @EstatusAuditaNET, FechaVerificacion = @FechaVerificacion WHERE Id = @Id";

        /// <summary>
        /// Sin cadena de conexión: usa la que el motor fija en CLS_SATWSProcess.ConnectionString para la empresa en curso o,
        /// si está vacía, la del sistema (GLOBAL.CONFIG.SystemConnectionString).
        /// </summary>
        public CLS_Verificacion_BAL() : this(string.Empty)
        {
        }

        public CLS_Verificacion_BAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Guarda la verificación: actualiza la de la misma solicitud o la inserta. Devuelve su Id.
        /// </summary>
        public int SaveVerificacionInfo(CLS_VerificacionInfo VerificacionInfo)
        {
            string connection = CLS_SATWSProcess.GetConnectionString(ConnectionString);
            // A null IdSolicitud or IdsPaquete is stored as an empty string, so repeated saves
            // with a null key find the same row. The other values are passed as they are.
            Hashtable parameters = new Hashtable
            {
                { "@IdSolicitud", VerificacionInfo.IdSolicitud ?? string.Empty },
                { "@RFCSolicitante", VerificacionInfo.RFCSolicitante },
                { "@EstadoSolicitud", VerificacionInfo.EstadoSolicitud },
                { "@CodigoEstadoSolicitud", VerificacionInfo.CodigoEstadoSolicitud },
                { "@CodEstatus", VerificacionInfo.CodEstatus },
                { "@Mensaje", VerificacionInfo.Mensaje },
                { "@NumeroCFDIs", VerificacionInfo.NumeroCFDIs },
                { "@IdsPaquete", VerificacionInfo.IdsPaquete ?? string.Empty },
                { "@EstatusAuditaNET", VerificacionInfo.EstatusAuditaNET },
                { "@FechaVerificacion", DateTime.Now }
            };

            // Uses the same empty-string substitution as the insert parameters, so the lookup and
            // the stored key agree.
            object id = SqlHelper.ExecuteScalar(sqlGetId, new Hashtable { { "@IdSolicitud", VerificacionInfo.IdSolicitud ?? string.Empty } }, connection);
            // A null scalar takes the insert path; any other value is read as the Id of the row to
            // update.
            if (id == null)
            {
                VerificacionInfo.Id = SqlHelper.ExecuteInsert(sqlInsert, parameters, connection);
            }
            else
            {
                // The Id is copied into the entity before the update, so the caller gets the
                // existing row's Id back.
                VerificacionInfo.Id = Convert.ToInt32(id);
                parameters.Add("@Id", VerificacionInfo.Id);
                SqlHelper.ExecuteNonQuery(sqlUpdate, parameters, connection);
            }
            return VerificacionInfo.Id;
        }

        /// <summary>
        /// La última verificación que cumple el filtro (condición SQL, p. ej. "IdSolicitud = '...'"), con sus paquetes;
        /// null si no hay ninguna.
        /// </summary>
        public CLS_VerificacionInfo GetEntityObjectByFilter(string Filter)
        {
            // Filter is inserted into the SQL text exactly as given, and a blank or whitespace
            // filter yields no WHERE. ORDER BY Id DESC makes row 0 the newest match: if rows 5 and
            // 9 match, row 9 is returned.
            string sql = sqlSelect + (string.IsNullOrWhiteSpace(Filter) ? string.Empty : " WHERE " + Filter) + " ORDER BY Id DESC";
            DataTable dt = SqlHelper.ExecuteDatatable(sql, CLS_SATWSProcess.GetConnectionString(ConnectionString));
            if (dt.Rows.Count == 0)
            {
                return null;
            }

            DataRow dr = dt.Rows[0];
            // Convert.ToString turns DBNull into an empty string, so the Split below never
            // receives null.
            string idsPaquete = Convert.ToString(dr["IdsPaquete"]);
            // Text columns read without a DBNull check come back as empty strings for NULLs, while
            // NumeroCFDIs and EstatusAuditaNET fall back to 0. For Paquetes, "A, B,,C" splits into
            // "A", " B" and "C" once the empty entry is dropped, and Trim then gives packages A, B
            // and C. An entry made only of spaces survives the split and becomes an empty
            // IdPaquete.
            return new CLS_VerificacionInfo
            {
                Id = Convert.ToInt32(dr["Id"]),
                IdSolicitud = Convert.ToString(dr["IdSolicitud"]),
                RFCSolicitante = Convert.ToString(dr["RFCSolicitante"]),
                EstadoSolicitud = Convert.ToString(dr["EstadoSolicitud"]),
                CodigoEstadoSolicitud = Convert.ToString(dr["CodigoEstadoSolicitud"]),
                CodEstatus = Convert.ToString(dr["CodEstatus"]),
                Mensaje = Convert.ToString(dr["Mensaje"]),
                NumeroCFDIs = dr["NumeroCFDIs"] == DBNull.Value ? 0 : Convert.ToInt32(dr["NumeroCFDIs"]),
                IdsPaquete = idsPaquete,
                Paquetes = idsPaquete.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => new CLS_PaqueteInfo { IdPaquete = p.Trim() }).ToList(),
                EstatusAuditaNET = dr["EstatusAuditaNET"] == DBNull.Value ? 0 : Convert.ToInt32(dr["EstatusAuditaNET"])
            };
        }
    }
}
