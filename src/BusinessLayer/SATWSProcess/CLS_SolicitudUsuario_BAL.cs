/*
 * Reads and writes rows of the SATWSSolicitudUsuario table through SqlHelper, using three fixed
 * parameterized statements that name the same sixteen data columns. The Conexion property picks
 * the connection on every call, so changing ConnectionString after construction affects later
 * calls. getSolicitudUsuarioInfobyId maps a row into a CLS_SolicitudUsuario_Info and turns the
 * integer columns into its enums. Save sends the same entity back and chooses insert or update
 * from its Id, so a read followed by Save round-trips every column.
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
    /// Solicitudes de descarga del usuario (tabla SATWSSolicitudUsuario de la base del proyecto).
    /// </summary>
    public class CLS_SolicitudUsuario_BAL
    {
        /// <summary>
        /// Selects by Id. The column list must match the names read in getSolicitudUsuarioInfobyId,
        /// which reads each value by column name rather than by position.
        /// </summary>
        private const string sqlSelect =
            "SELECT Id, Fecha, FechaInicial, FechaFinal, IdInterno, TipoSolicitud, TipoComprobante, ModoEnvio, EstatusSolicitud, Overwrite, " +
            "KeepFiles, ImportClients, ImportSuppliers, ImportSuplierProduct, ImportProducts, ImportEmployes, ImportEmployesProduct " +
            "FROM SATWSSolicitudUsuario WHERE Id = @Id";

        /// <summary>
        /// Id is left out because the database assigns it. SqlHelper.ExecuteInsert returns the new
        /// value, and Save stores it back into the entity.
        /// </summary>
        private const string sqlInsert =
            "INSERT INTO SATWSSolicitudUsuario (Fecha, FechaInicial, FechaFinal, IdInterno, TipoSolicitud, TipoComprobante, ModoEnvio, " +
            "EstatusSolicitud, Overwrite, KeepFiles, ImportClients, ImportSuppliers, ImportSuplierProduct, ImportProducts, ImportEmployes, " +
            "ImportEmployesProduct) VALUES (@Fecha, @FechaInicial, @FechaFinal, @IdInterno, @TipoSolicitud, @TipoComprobante, @ModoEnvio, " +
            "@EstatusSolicitud, @Overwrite, @KeepFiles, @ImportClients, @ImportSuppliers, @ImportSuplierProduct, @ImportProducts, " +
            "@ImportEmployes, @ImportEmployesProduct)";

        private const string sqlUpdate =
            "UPDATE SATWSSolicitudUsuario SET Fecha = @Fecha, FechaInicial = @FechaInicial, FechaFinal = @FechaFinal, IdInterno = @IdInterno, " +
            "TipoSolicitud = @TipoSolicitud, TipoComprobante = @TipoComprobante, ModoEnvio = @ModoEnvio, EstatusSolicitud = @EstatusSolicitud, " +
            "Overwrite = @Overwrite, KeepFiles = @KeepFiles, ImportClients = @ImportClients, ImportSuppliers = @ImportSuppliers, " +
            "ImportSuplierProduct = @ImportSuplierProduct, ImportProducts = @ImportProducts, ImportEmployes = @ImportEmployes, " +
            "ImportEmployesProduct = @ImportEmployesProduct WHERE Id = @Id";

        /// <param name="ConnectionString">Cadena de conexión de la base del proyecto; vacía toma la del sistema.</param>
        public CLS_SolicitudUsuario_BAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; set; }

        private string Conexion
        {
            // Whitespace-only text counts as empty, so "  " also falls back to the system
            // connection string. The choice is made on each access and is not cached.
            get { return string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>La solicitud de usuario con ese Id, o null.</summary>
        public CLS_SolicitudUsuario_Info getSolicitudUsuarioInfobyId(int id)
        {
            // The id travels as the @Id parameter and is not concatenated into the SQL text.
            DataTable dt = SqlHelper.ExecuteDatatable(sqlSelect, new Hashtable { { "@Id", id } }, Conexion);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            // IdInterno and TipoSolicitud are the only columns mapped with a DBNull check. A NULL
            // in any date, enum or flag column makes Convert throw. The enum casts do not validate
            // the integer, so a stored number outside the enum still becomes that number as an
            // enum value.
            return new CLS_SolicitudUsuario_Info()
            {
                Id = Convert.ToInt32(dr["Id"]),
                Fecha = Convert.ToDateTime(dr["Fecha"]),
                FechaInicial = Convert.ToDateTime(dr["FechaInicial"]),
                FechaFinal = Convert.ToDateTime(dr["FechaFinal"]),
                IdInterno = dr["IdInterno"] == DBNull.Value ? null : Convert.ToString(dr["IdInterno"]),
                TipoSolicitud = dr["TipoSolicitud"] == DBNull.Value ? null : Convert.ToString(dr["TipoSolicitud"]),
                TipoComprobante = (CLS_SolicitudUsuario_Info.Tipo_Comprobante)Convert.ToInt32(dr["TipoComprobante"]),
                ModoEnvio = (CLS_SolicitudUsuario_Info.Modo_Envio)Convert.ToInt32(dr["ModoEnvio"]),
                EstatusSolicitud = (CLS_SolicitudUsuario_Info.Estatus_Solicitud)Convert.ToInt32(dr["EstatusSolicitud"]),
                Overwrite = Convert.ToBoolean(dr["Overwrite"]),
                KeepFiles = Convert.ToBoolean(dr["KeepFiles"]),
                ImportClients = Convert.ToBoolean(dr["ImportClients"]),
                ImportSuppliers = Convert.ToBoolean(dr["ImportSuppliers"]),
                ImportSuplierProduct = Convert.ToBoolean(dr["ImportSuplierProduct"]),
                ImportProducts = Convert.ToBoolean(dr["ImportProducts"]),
                ImportEmployes = Convert.ToBoolean(dr["ImportEmployes"]),
                ImportEmployesProduct = Convert.ToBoolean(dr["ImportEmployesProduct"])
            };
        }

        /// <summary>Guarda la solicitud de usuario: la inserta si es nueva (Id 0) o la actualiza. Devuelve su Id.</summary>
        public int Save(CLS_SolicitudUsuario_Info info)
        {
            // Enums are sent as their integer values, which matches the Convert.ToInt32 casts used
            // when reading. Null strings are handed to SqlHelper as they are.
            Hashtable parametros = new Hashtable
            {
                { "@Fecha", info.Fecha },
                { "@FechaInicial", info.FechaInicial },
                { "@FechaFinal", info.FechaFinal },
                { "@IdInterno", info.IdInterno },
                { "@TipoSolicitud", info.TipoSolicitud },
                { "@TipoComprobante", (int)info.TipoComprobante },
                { "@ModoEnvio", (int)info.ModoEnvio },
                { "@EstatusSolicitud", (int)info.EstatusSolicitud },
                { "@Overwrite", info.Overwrite },
                { "@KeepFiles", info.KeepFiles },
                { "@ImportClients", info.ImportClients },
                { "@ImportSuppliers", info.ImportSuppliers },
                { "@ImportSuplierProduct", info.ImportSuplierProduct },
                { "@ImportProducts", info.ImportProducts },
                { "@ImportEmployes", info.ImportEmployes },
                { "@ImportEmployesProduct", info.ImportEmployesProduct }
            };
            // Id 0 marks an entity that was never saved. Any other value takes the update path,
            // even one with no matching row, and that update then changes nothing.
            if (info.Id == 0)
            {
                // Writing the new Id into info means a second Save on the same object updates the
                // row instead of inserting a duplicate.
                info.Id = SqlHelper.ExecuteInsert(sqlInsert, parametros, Conexion);
            }
            else
            {
                // @Id is added only here because sqlInsert has no @Id placeholder.
                parametros.Add("@Id", info.Id);
                SqlHelper.ExecuteNonQuery(sqlUpdate, parametros, Conexion);
            }
            return info.Id;
        }
    }
}
