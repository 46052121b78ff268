namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    /// <summary>
    /// The program's resource strings. Each part adds the ones it reads in a partial file of its own.
    /// </summary>
    internal static partial class Resources
    {
    }
}
