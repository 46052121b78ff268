/*
 * Keeps a step-by-step log for each download request in SATWSControlSolicitud, one row per
 * executed step, keyed by the user request number and the SAT request identifier. Save appends a
 * new row or rewrites an existing one. The lookup methods build their filter from the same two
 * helpers, Parametros and Condicion, so the bound parameters always match the placeholders. A
 * request with no SAT identifier yet is found by a null or empty IdSolicitud, and "last" always
 * means the row with the highest Id, not the latest Fecha.
 */
using System;
using System.Collections;
using System.Data;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Bitácora de control de las solicitudes (tabla SATWSControlSolicitud): un renglón por paso ejecutado.
    /// Los renglones de una solicitud se buscan por la solicitud de usuario y el identificador del SAT (vacío antes del envío).
    /// </summary>
    public class CLS_controlsolicitudBAL
    {
        /// <summary>
        /// Maximum stored length for Resultado and Mensaje; Recortar cuts longer text to this many
        /// characters before saving.
        /// </summary>
        private const int LargoTexto = 4000;

        /// <summary>
        /// Ends with a space so a WHERE clause can be appended directly, as Ultimo does.
        /// </summary>
        private const string sqlColumnas =
            "SELECT Id, IdSolicitud, IdSolicitudUsuario, Accion, EstatusA, EstatusN, Resultado, Fecha, Intentos, EnCola, Codigo, Mensaje " +
            "FROM SATWSControlSolicitud ";

        private const string sqlInsert =
            "INSERT INTO SATWSControlSolicitud (IdSolicitud, IdSolicitudUsuario, Accion, EstatusA, EstatusN, Resultado, Fecha, Intentos, " +
            "EnCola, Codigo, Mensaje) VALUES (@IdSolicitud, @IdSolicitudUsuario, @Accion, @EstatusA, @EstatusN, @Resultado, @Fecha, " +
            "@Intentos, @EnCola, @Codigo, @Mensaje)";

        /// <summary>
        /// Rewrites every column, including both identifiers, so an entity returned by Ultimo can
        /// be changed and saved back as a whole.
        /// </summary>
        private const string sqlUpdate =
            "UPDATE SATWSControlSolicitud SET IdSolicitud = @IdSolicitud, IdSolicitudUsuario = @IdSolicitudUsuario, Accion = @Accion, " +
            "EstatusA = @EstatusA, EstatusN = @EstatusN, Resultado = @Resultado, Fecha = @Fecha, Intentos = @Intentos, EnCola = @EnCola, " +
            "Codigo = @Codigo, Mensaje = @Mensaje WHERE Id = @Id";

        /// <param name="ConnectionString">Cadena de conexión de la base del proyecto; vacía toma la del sistema.</param>
        public CLS_controlsolicitudBAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; set; }

        private string Conexion
        {
            // An empty or whitespace ConnectionString sends every query in this class to the
            // system database.
            get { return string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>Guarda el renglón: lo inserta si es nuevo (Id 0) o actualiza el que se leyó. Devuelve su Id.</summary>
        public int Save(CLS_controlsolicitudInfo control)
        {
            // Enums are stored as integers, and the two free-text fields are cut to LargoTexto. A
            // 5000-character message is saved as its first 4000 characters, while the entity keeps
            // the full text.
            Hashtable parametros = new Hashtable
            {
                { "@IdSolicitud", control.idsolicitud },
                { "@IdSolicitudUsuario", control.idSolicitudUsuario },
                { "@Accion", (int)control.accion },
                { "@EstatusA", (int)control.estatusA },
                { "@EstatusN", (int)control.estatusN },
                { "@Resultado", Recortar(control.resultado) },
                { "@Fecha", control.Fecha },
                { "@Intentos", control.intentos },
                { "@EnCola", control.encola },
                { "@Codigo", control.codigo },
                { "@Mensaje", Recortar(control.mensaje) }
            };
            // Id 0 means a new log row. The new Id is written back, so a later Save on the same
            // object updates that row.
            if (control.Id == 0)
            {
                control.Id = SqlHelper.ExecuteInsert(sqlInsert, parametros, Conexion);
            }
            else
            {
                parametros.Add("@Id", control.Id);
                SqlHelper.ExecuteNonQuery(sqlUpdate, parametros, Conexion);
            }
            return control.Id;
        }

        /// <summary>El último renglón de la solicitud, o null.</summary>
        public CLS_controlsolicitudInfo GetLastControlSolicitudInfo(int idSolicitudUsuario, string idsolicitud)
        {
            // Parametros and Condicion both branch on string.IsNullOrEmpty(idsolicitud), so
            // @IdSolicitud is bound exactly when the condition uses it.
            Hashtable parametros = Parametros(idSolicitudUsuario, idsolicitud);
            return Ultimo(Condicion(idsolicitud), parametros);
        }

        /// <summary>El último renglón de la solicitud que se ejecutó estando en ese estatus (estatusA), o null.</summary>
        public CLS_controlsolicitudInfo GetLastControlSolicitudInfowithEstatus(int idSolicitudUsuario, string idsolicitud, CLS_EstatusInfo.valEstatus estatus)
        {
            Hashtable parametros = Parametros(idSolicitudUsuario, idsolicitud);
            // Filters on estatusA, the status the request had when the step ran, not on the
            // resulting estatusN.
            parametros.Add("@EstatusA", (int)estatus);
            return Ultimo(Condicion(idsolicitud) + " AND EstatusA = @EstatusA", parametros);
        }

        /// <summary>Cuántos pasos de la solicitud se ejecutaron estando en ese estatus (renglones con ese estatusA).</summary>
        public int GetCantidadDeIntentos(int idSolicitudUsuario, string idsolicitud, CLS_EstatusInfo.valEstatus estatus)
        {
            Hashtable parametros = Parametros(idSolicitudUsuario, idsolicitud);
            parametros.Add("@EstatusA", (int)estatus);
            // Counts rows rather than summing the Intentos column; with no matching rows, COUNT
            // returns 0.
            object cantidad = SqlHelper.ExecuteScalar("SELECT COUNT(*) FROM SATWSControlSolicitud WHERE " + Condicion(idsolicitud) + " AND EstatusA = @EstatusA",
                parametros, Conexion);
            return Convert.ToInt32(cantidad);
        }

        /// <summary>Borra todos los renglones de la solicitud de usuario.</summary>
        public int EliminarRegistro(int idSolicitudUsuario)
        {
            // Deletes regardless of IdSolicitud, so the rows of every SAT request under that user
            // request are removed. Returns whatever SqlHelper.ExecuteNonQuery reports.
            return SqlHelper.ExecuteNonQuery("DELETE FROM SATWSControlSolicitud WHERE IdSolicitudUsuario = @IdSolicitudUsuario",
                new Hashtable { { "@IdSolicitudUsuario", idSolicitudUsuario } }, Conexion);
        }

        private static Hashtable Parametros(int idSolicitudUsuario, string idsolicitud)
        {
            Hashtable parametros = new Hashtable { { "@IdSolicitudUsuario", idSolicitudUsuario } };
            // For a null or empty identifier, @IdSolicitud is left out because Condicion then
            // tests for NULL or empty text instead of using the parameter.
            if (!string.IsNullOrEmpty(idsolicitud))
            {
                parametros.Add("@IdSolicitud", idsolicitud);
            }
            return parametros;
        }

        /// <summary>Filtro por solicitud; la que aún no tiene identificador del SAT se busca por vacío.</summary>
        private static string Condicion(string idsolicitud)
        {
            // A null or "" idsolicitud matches rows whose IdSolicitud is NULL or empty; "ABC"
            // matches only rows with IdSolicitud 'ABC'. The result is reused inside a subquery and
            // a COUNT, so it must remain a plain boolean expression.
            return string.IsNullOrEmpty(idsolicitud)
                ? "IdSolicitudUsuario = @IdSolicitudUsuario AND (IdSolicitud IS NULL OR IdSolicitud = '')"
                : "IdSolicitudUsuario = @IdSolicitudUsuario AND IdSolicitud = @IdSolicitud";
        }

        private CLS_controlsolicitudInfo Ultimo(string condicion, Hashtable parametros)
        {
            // The subquery finds the highest Id under the condition, and the outer query reads
            // that single row. If nothing matches, MAX yields NULL, Id = NULL matches no row, and
            // the method returns null.
            DataTable dt = SqlHelper.ExecuteDatatable(sqlColumnas + "WHERE Id = (SELECT MAX(Id) FROM SATWSControlSolicitud WHERE " + condicion + ")",
                parametros, Conexion);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            // Nullable text columns map DBNull to null. Fecha, Intentos, EnCola and the three enum
            // columns are converted directly, so a NULL in any of them throws.
            return new CLS_controlsolicitudInfo()
            {
                Id = Convert.ToInt32(dr["Id"]),
                idsolicitud = dr["IdSolicitud"] == DBNull.Value ? null : Convert.ToString(dr["IdSolicitud"]),
                idSolicitudUsuario = Convert.ToInt32(dr["IdSolicitudUsuario"]),
                accion = (CLS_AccionInfo.Acciones)Convert.ToInt32(dr["Accion"]),
                estatusA = (CLS_EstatusInfo.valEstatus)Convert.ToInt32(dr["EstatusA"]),
                estatusN = (CLS_EstatusInfo.valEstatus)Convert.ToInt32(dr["EstatusN"]),
                resultado = dr["Resultado"] == DBNull.Value ? null : Convert.ToString(dr["Resultado"]),
                Fecha = Convert.ToDateTime(dr["Fecha"]),
                intentos = Convert.ToInt32(dr["Intentos"]),
                encola = Convert.ToInt32(dr["EnCola"]),
                codigo = dr["Codigo"] == DBNull.Value ? null : Convert.ToString(dr["Codigo"]),
                mensaje = dr["Mensaje"] == DBNull.Value ? null : Convert.ToString(dr["Mensaje"])
            };
        }

        private static string Recortar(string texto)
        {
            // Null passes through unchanged, and text at or under LargoTexto is returned as is.
            return texto != null && texto.Length > LargoTexto ? texto.Substring(0, LargoTexto) : texto;
        }
    }
}
