using System.Configuration;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    /// <summary>
    /// The program's settings, read from the start program's .config (section
    /// LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Settings under applicationSettings). Each part adds the
    /// settings it reads in a partial file of its own.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }
    }
}
