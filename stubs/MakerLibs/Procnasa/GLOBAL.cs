// Stand-in for LORVAVEX.PROCNASA.GLOBAL (the maker's PROCNASA library): the process-wide configuration of the active
// project (CONFIG, loaded by CLS_Execute.Login and switched by a project change) and the signed-in user (gUsuario).
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.Classes;

namespace LORVAVEX.PROCNASA
{
    public static class GLOBAL
    {
        public static CLS_Config99 CONFIG { get; set; }

        public static CLS_USUARIO gUsuario { get; set; }
    }
}
