namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    internal static partial class Resources
    {
        /// <summary>Nombre del archivo de configuración del monitor de solicitudes SAT (junto al ejecutable).</summary>
        internal static string ConfigMonitorSatFileName
        {
            get { return "ConfigMonitorSAT.xml"; }
        }
    }
}
