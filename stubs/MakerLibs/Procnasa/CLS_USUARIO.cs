// Stand-in for LORVAVEX.PROCNASA.Classes.CLS_USUARIO (the maker's PROCNASA library): a user of the program, read from
// table CNF_USUARIO (cLOGIN, cPASS, cNOMBRE, cINICIALES) of the Pass database of GLOBAL.CONFIG.
using System.Collections;
using System.Data;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.PROCNASA.Classes
{
    public class CLS_USUARIO
    {
        public string Login { get; set; }
        public string Nombre { get; set; }
        public string Iniciales { get; set; }

        /// <summary>The user with this login, or null when there is none.</summary>
        public static CLS_USUARIO GetUsuaurioByLogin_(string login)
        {
            return GetBy("cLOGIN", login);
        }

        /// <summary>The first user whose column (cLOGIN or cINICIALES) holds the value, or null when there is none.</summary>
        internal static CLS_USUARIO GetBy(string column, string value)
        {
            DataTable dt = SqlHelper.ExecuteDatatable("SELECT cLOGIN, cNOMBRE, cINICIALES FROM CNF_USUARIO WHERE " + column + " = @value",
                new Hashtable { { "@value", value } }, GLOBAL.CONFIG.PassConnectionString);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = dt.Rows[0];
            return new CLS_USUARIO
            {
                Login = row["cLOGIN"].ToString(),
                Nombre = row["cNOMBRE"].ToString(),
                Iniciales = row["cINICIALES"].ToString()
            };
        }
    }
}
