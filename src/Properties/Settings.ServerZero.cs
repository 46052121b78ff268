/*
 * Adds two read-only, application-scoped settings for the ServerZero address; each getter looks
 * its value up by name through the settings indexer, and the declared default applies when the
 * .config sets none.
 */
using System.Configuration;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>Servidor de monitoreo ServerZero al que se registran los procesos.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string ServerZeroHostName
        {
            get { return (string)this["ServerZeroHostName"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("9000")]
        public int ServerZeroPort
        {
            get { return (int)this["ServerZeroPort"]; }
        }
    }
}
