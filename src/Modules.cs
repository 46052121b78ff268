namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core
{
    /// <summary>Productos a los que pertenece una configuración de campos de importación.</summary>
    public static class Modules
    {
        public const string Accounting = "Contabilidad";
    }
}
