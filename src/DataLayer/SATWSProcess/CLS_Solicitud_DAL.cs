/*
 * Maps SATWSSolicitud rows of a project database to CLS_SolicitudInfo and back, and offers static
 * lookups in the project catalog of the system database. Instance methods send all reads through
 * Consultar and all writes through Parametros, so column names, null handling and the Mensaje
 * length limit are each kept in one place. The static region always uses
 * GLOBAL.CONFIG.SystemConnectionString. One query lists a user's active projects; another reads a
 * project's database settings, from which getProject builds a connection string of the kind the
 * constructor takes. Texto, Fecha and Logico turn DBNull into null, DateTime.MinValue and false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATWSProcess
{
    /// <summary>
    /// Acceso a la tabla de solicitudes al SAT (SATWSSolicitud) de la base del proyecto y, con los métodos estáticos,
    /// al catálogo de proyectos y sus permisos (CNF_PROYECTO, CNF_PROYECTO_USUARIO) de la base del sistema.
    /// </summary>
    public class CLS_Solicitud_DAL
    {
        /// <summary>
        /// Messages longer than this are cut in Parametros before an insert or update; reading
        /// never cuts.
        /// </summary>
        private const int LargoMensaje = 4000;

        /// <summary>
        /// The trailing space lets Consultar append a WHERE or ORDER BY clause directly.
        /// </summary>
        private const string sqlColumnas =
            "SELECT Id, IdSolicitud, IdSolicitudUsuario, FechaSolicitud, FechaInicial, FechaFinal, RFCSolicitante, RFCEmisor, " +
            "RFCReceptor, TipoSolicitud, EstatusAuditaNET, DescEstatusAuditaNET, CodEstatus, Mensaje, Padre, ImportClients, " +
            "ImportSuppliers, ImportSuplierProduct, ImportProducts, ImportEmployes, ImportEmployesProduct, Overwrite, KeepFiles, " +
            "VerReporte FROM SATWSSolicitud ";

        /// <summary>
        /// Id is left to the database. DescEstatusAuditaNET is filled in Parametros from the enum's
        /// name rather than taken from the entity.
        /// </summary>
        private const string sqlInsert =
            "INSERT INTO SATWSSolicitud (IdSolicitud, IdSolicitudUsuario, FechaSolicitud, FechaInicial, FechaFinal, RFCSolicitante, " +
            "RFCEmisor, RFCReceptor, TipoSolicitud, EstatusAuditaNET, DescEstatusAuditaNET, CodEstatus, Mensaje, Padre, ImportClients, " +
            "ImportSuppliers, ImportSuplierProduct, ImportProducts, ImportEmployes, ImportEmployesProduct, Overwrite, KeepFiles, VerReporte) " +
            "VALUES (@IdSolicitud, @IdSolicitudUsuario, @FechaSolicitud, @FechaInicial, @FechaFinal, @RFCSolicitante, @RFCEmisor, " +
            "@RFCReceptor, @TipoSolicitud, @EstatusAuditaNET, @DescEstatusAuditaNET, @CodEstatus, @Mensaje, @Padre, @ImportClients, " +
            "@ImportSuppliers, @ImportSuplierProduct, @ImportProducts, @ImportEmployes, @ImportEmployesProduct, @Overwrite, @KeepFiles, @VerReporte)";

        /// <summary>
        /// Rewrites all columns, so every field of the entity replaces the stored value, whether it
        /// was loaded or left at its default.
        /// </summary>
        private const string sqlUpdate =
            "UPDATE SATWSSolicitud SET IdSolicitud = @IdSolicitud, IdSolicitudUsuario = @IdSolicitudUsuario, FechaSolicitud = @FechaSolicitud, " +
            "FechaInicial = @FechaInicial, FechaFinal = @FechaFinal, RFCSolicitante = @RFCSolicitante, RFCEmisor = @RFCEmisor, " +
            "RFCReceptor = @RFCReceptor, TipoSolicitud = @TipoSolicitud, EstatusAuditaNET = @EstatusAuditaNET, " +
            "DescEstatusAuditaNET = @DescEstatusAuditaNET, CodEstatus = @CodEstatus, Mensaje = @Mensaje, Padre = @Padre, " +
            "ImportClients = @ImportClients, ImportSuppliers = @ImportSuppliers, ImportSuplierProduct = @ImportSuplierProduct, " +
            "ImportProducts = @ImportProducts, ImportEmployes = @ImportEmployes, ImportEmployesProduct = @ImportEmployesProduct, " +
            "Overwrite = @Overwrite, KeepFiles = @KeepFiles, VerReporte = @VerReporte WHERE Id = @Id";

        public CLS_Solicitud_DAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        /// <summary>Cadena de conexión de la base del proyecto; vacía toma la del sistema (GLOBAL.CONFIG).</summary>
        public string ConnectionString { get; set; }

        private string Conexion
        {
            // Evaluated on each call, so changing ConnectionString redirects later queries.
            get { return string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>La solicitud con ese Id, o null.</summary>
        public CLS_SolicitudInfo GetEntityObject(long id)
        {
            // Consultar always returns a list; only its first element is returned here.
            List<CLS_SolicitudInfo> lista = Consultar("WHERE Id = @Id", new Hashtable { { "@Id", (int)id } });
            return lista.Count > 0 ? lista[0] : null;
        }

        /// <summary>La solicitud con ese identificador del SAT, o null.</summary>
        public CLS_SolicitudInfo GetEntityObjectByIdSolicitud(string idSolicitud)
        {
            // ORDER BY Id makes the earliest-registered row win when several share the SAT
            // identifier.
            List<CLS_SolicitudInfo> lista = Consultar("WHERE IdSolicitud = @IdSolicitud ORDER BY Id", new Hashtable { { "@IdSolicitud", idSolicitud } });
            return lista.Count > 0 ? lista[0] : null;
        }

        /// <summary>Todas las solicitudes, en el orden en que se registraron.</summary>
        public List<CLS_SolicitudInfo> GetEntityObjects()
        {
            // A null parameter table is passed because this clause has no placeholders.
            return Consultar("ORDER BY Id", null);
        }

        /// <summary>Cuántas solicitudes de la solicitud de usuario no están en Finalizado.</summary>
        public int GetCountNoFinalizadas(int idSolicitudUsuario)
        {
            // Compares by the enum's integer value, so rows in any other status are counted. For
            // example, three rows with Finalizado, Finalizado and some other status give 1.
            object cantidad = SqlHelper.ExecuteScalar(
                "SELECT COUNT(*) FROM SATWSSolicitud WHERE IdSolicitudUsuario = @IdSolicitudUsuario AND EstatusAuditaNET <> @Finalizado",
                new Hashtable { { "@IdSolicitudUsuario", idSolicitudUsuario }, { "@Finalizado", (int)CLS_SolicitudInfo.Estatus.Finalizado } },
                Conexion);
            return Convert.ToInt32(cantidad);
        }

        /// <summary>Inserta la solicitud y devuelve su nuevo Id.</summary>
        public int Insert(CLS_SolicitudInfo info)
        {
            // Returns the Id reported by SqlHelper.ExecuteInsert. Unlike Save in the other
            // classes, it does not write that Id back into info.
            return SqlHelper.ExecuteInsert(sqlInsert, Parametros(info), Conexion);
        }

        public int Update(CLS_SolicitudInfo info)
        {
            Hashtable parametros = Parametros(info);
            parametros.Add("@Id", info.Id);
            return SqlHelper.ExecuteNonQuery(sqlUpdate, parametros, Conexion);
        }

        private List<CLS_SolicitudInfo> Consultar(string condicion, Hashtable parametros)
        {
            List<CLS_SolicitudInfo> lista = new List<CLS_SolicitudInfo>();
            // Each row becomes one entity, in the order the SQL returns them, which follows any
            // ORDER BY in condicion. An empty result gives an empty list, never null.
            DataTable dt = SqlHelper.ExecuteDatatable(sqlColumnas + condicion, parametros, Conexion);
            foreach (DataRow dr in dt.Rows)
            {
                // Id and EstatusAuditaNET are converted directly and throw on NULL. The other
                // columns go through Texto, Fecha or Logico, except IdSolicitudUsuario, which maps
                // NULL to 0. DescEstatusAuditaNET is read as stored, not rebuilt from the enum.
                lista.Add(new CLS_SolicitudInfo()
                {
                    Id = Convert.ToInt32(dr["Id"]),
                    IdSolicitud = Texto(dr["IdSolicitud"]),
                    IdSolicitudUsuario = dr["IdSolicitudUsuario"] == DBNull.Value ? 0 : Convert.ToInt32(dr["IdSolicitudUsuario"]),
                    FechaSolicitud = Fecha(dr["FechaSolicitud"]),
                    FechaInicial = Fecha(dr["FechaInicial"]),
                    FechaFinal = Fecha(dr["FechaFinal"]),
                    RFCSolicitante = Texto(dr["RFCSolicitante"]),
                    RFCEmisor = Texto(dr["RFCEmisor"]),
                    RFCReceptor = Texto(dr["RFCReceptor"]),
                    TipoSolicitud = Texto(dr["TipoSolicitud"]),
                    EstatusAuditaNET = (CLS_SolicitudInfo.Estatus)Convert.ToInt32(dr["EstatusAuditaNET"]),
                    DescEstatusAuditaNET = Texto(dr["DescEstatusAuditaNET"]),
                    CodEstatus = Texto(dr["CodEstatus"]),
                    Mensaje = Texto(dr["Mensaje"]),
                    Padre = Texto(dr["Padre"]),
                    ImportClients = Logico(dr["ImportClients"]),
                    ImportSuppliers = Logico(dr["ImportSuppliers"]),
                    ImportSuplierProduct = Logico(dr["ImportSuplierProduct"]),
                    ImportProducts = Logico(dr["ImportProducts"]),
                    ImportEmployes = Logico(dr["ImportEmployes"]),
                    ImportEmployesProduct = Logico(dr["ImportEmployesProduct"]),
                    Overwrite = Logico(dr["Overwrite"]),
                    KeepFiles = Logico(dr["KeepFiles"]),
                    VerReporte = Logico(dr["VerReporte"])
                });
            }
            return lista;
        }

        private static Hashtable Parametros(CLS_SolicitudInfo info)
        {
            // Copied to a local so the shortened text goes to the database while info.Mensaje
            // keeps its full length.
            string mensaje = info.Mensaje;
            if (mensaje != null && mensaje.Length > LargoMensaje)
            {
                mensaje = mensaje.Substring(0, LargoMensaje);
            }
            // DescEstatusAuditaNET stores the enum's name via ToString; if the value is not a
            // defined member, ToString yields the number as text.
            return new Hashtable
            {
                { "@IdSolicitud", info.IdSolicitud },
                { "@IdSolicitudUsuario", info.IdSolicitudUsuario },
                { "@FechaSolicitud", info.FechaSolicitud },
                { "@FechaInicial", info.FechaInicial },
                { "@FechaFinal", info.FechaFinal },
                { "@RFCSolicitante", info.RFCSolicitante },
                { "@RFCEmisor", info.RFCEmisor },
                { "@RFCReceptor", info.RFCReceptor },
                { "@TipoSolicitud", info.TipoSolicitud },
                { "@EstatusAuditaNET", (int)info.EstatusAuditaNET },
                { "@DescEstatusAuditaNET", info.EstatusAuditaNET.ToString() },
                { "@CodEstatus", info.CodEstatus },
                { "@Mensaje", mensaje },
                { "@Padre", info.Padre },
                { "@ImportClients", info.ImportClients },
                { "@ImportSuppliers", info.ImportSuppliers },
                { "@ImportSuplierProduct", info.ImportSuplierProduct },
                { "@ImportProducts", info.ImportProducts },
                { "@ImportEmployes", info.ImportEmployes },
                { "@ImportEmployesProduct", info.ImportEmployesProduct },
                { "@Overwrite", info.Overwrite },
                { "@KeepFiles", info.KeepFiles },
                { "@VerReporte", info.VerReporte }
            };
        }

        #region Catálogo de proyectos (base del sistema)

        /// <summary>Los proyectos en los que puede trabajar el usuario con esas iniciales (o ese login).</summary>
        public static List<int> GetProjectsIdPermitByUserInitials(string userInitials)
        {
            // The query uses DISTINCT and orders by Id, so the list is ascending with no repeats.
            // No matches give an empty list.
            List<int> proyectos = new List<int>();
            // Initials are compared without regard to case because UPPER is applied on both sides.
            // A null argument is sent as an empty string, and only projects with Activo true are
            // listed.
            DataTable dt = SqlHelper.ExecuteDatatable(
                "SELECT DISTINCT p.Id FROM CNF_PROYECTO p INNER JOIN CNF_PROYECTO_USUARIO pu ON pu.IdProyecto = p.Id " +
                "WHERE UPPER(pu.cINICIALES) = UPPER(@Iniciales) AND p.Activo = @Activo ORDER BY p.Id",
                new Hashtable { { "@Iniciales", userInitials ?? string.Empty }, { "@Activo", true } },
                GLOBAL.CONFIG.SystemConnectionString);
            foreach (DataRow dr in dt.Rows)
            {
                proyectos.Add(Convert.ToInt32(dr["Id"]));
            }
            return proyectos;
        }

        /// <summary>La cadena de conexión de la base del proyecto, o vacía si el proyecto no existe.</summary>
        public static string getProject(int projectId)
        {
            DataTable dt = ConsultarProyecto(projectId);
            if (dt.Rows.Count == 0)
            {
                return string.Empty;
            }
            DataRow dr = dt.Rows[0];
            // Builds the connection from the four Ebook columns; any NULL column reaches
            // SqlHelper.BuildSQLConnectionString as null.
            return SqlHelper.BuildSQLConnectionString(Texto(dr["EbookServer"]), Texto(dr["EbookUser"]), Texto(dr["EbookPassword"]), Texto(dr["EbookDatabase"]));
        }

        /// <summary>Los datos de la base del proyecto, o null si el proyecto no existe.</summary>
        public static CLS_ProjectInfo GetProjectInfoById(int id)
        {
            DataTable dt = ConsultarProyecto(id);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            // EstuderPassword is filled from its own column. EbookPassword, which getProject uses,
            // is not copied into this object.
            return new CLS_ProjectInfo()
            {
                EbookServer = Texto(dr["EbookServer"]),
                EbookUser = Texto(dr["EbookUser"]),
                EstuderPassword = Texto(dr["EstuderPassword"]),
                EbookDatabase = Texto(dr["EbookDatabase"])
            };
        }

        /// <summary>
        /// Shared by getProject and GetProjectInfoById, so both read the same row from the system
        /// database.
        /// </summary>
        private static DataTable ConsultarProyecto(int projectId)
        {
            return SqlHelper.ExecuteDatatable(
                "SELECT Id, EbookServer, EbookUser, EbookPassword, EbookDatabase, EstuderPassword FROM CNF_PROYECTO WHERE Id = @Id",
                new Hashtable { { "@Id", projectId } },
                GLOBAL.CONFIG.SystemConnectionString);
        }

        #endregion

        private static string Texto(object valor)
        {
            // Keeps NULL as null instead of the empty string that Convert.ToString would return
            // for DBNull.
            return valor == DBNull.Value ? null : Convert.ToString(valor);
        }

        private static DateTime Fecha(object valor)
        {
            // DateTime cannot hold null, so a NULL date becomes DateTime.MinValue.
            return valor == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(valor);
        }

        private static bool Logico(object valor)
        {
            // Short-circuits so Convert.ToBoolean is never called with DBNull; NULL reads as
            // false.
            return valor != DBNull.Value && Convert.ToBoolean(valor);
        }
    }
}
