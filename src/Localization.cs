namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core
{
    /// <summary>Títulos del avance de la importación.</summary>
    public static class Localization
    {
        public const string ImportacionEnCurso = "Importación en curso";
        public const string imp_Guardandoinformacion = "Guardando información";
    }
}
