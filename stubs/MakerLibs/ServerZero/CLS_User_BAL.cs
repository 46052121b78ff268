// Stand-in for the maker's LORVAVEX.MINETRA.CoreFoundation.Corp.BusinessLayer.CLS_User_BAL: GetUserByInitials finds the
// user whose initials are given in table CNF_USUARIO of the Pass database of GLOBAL.CONFIG (the users table of the
// CLS_USUARIO stand-in); null when there is none.
using LORVAVEX.PROCNASA.Classes;

namespace LORVAVEX.MINETRA.CoreFoundation.Corp.BusinessLayer
{
    public static class CLS_User_BAL
    {
        public static CLS_USUARIO GetUserByInitials(string initials)
        {
            return CLS_USUARIO.GetBy("cINICIALES", initials);
        }
    }
}
