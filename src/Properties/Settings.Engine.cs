using System.Configuration;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// True cuando el programa atiende varios proyectos (empresas): el catálogo de proyectos y los permisos por
        /// usuario están en la base del sistema y cada proyecto tiene su base.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool MultiEmpresa
        {
            get { return (bool)this["MultiEmpresa"]; }
        }
    }
}
