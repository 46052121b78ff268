// Stand-in for the maker's LORVAVEX.MINETRA.CoreFoundation.Corp.BusinessLayer.CLS_User_BAL: GetUserByInitials finds the
// user whose initials are given in table CNF_USUARIO of the Pass database of GLOBAL.CONFIG (the users table of the
// CLS_USUARIO stand-in); null when there is none.
using System.Collections;
using System.Data;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.Classes;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.CoreFoundation.Corp.BusinessLayer
{
    public static class CLS_User_BAL
    {
        public static CLS_USUARIO GetUserByInitials(string initials)
        {
            DataTable dt = SqlHelper.ExecuteDatatable("SELECT cLOGIN, cNOMBRE, cINICIALES FROM CNF_USUARIO WHERE cINICIALES = @iniciales",
                new Hashtable { { "@iniciales", initials } }, GLOBAL.CONFIG.PassConnectionString);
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
