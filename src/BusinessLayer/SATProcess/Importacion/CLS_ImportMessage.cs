namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Avance de la importación que comparten el importador, la carga y la pantalla que la muestra.
    /// </summary>
    public class CLS_ImportMessage
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public int Counter { get; set; }
        public int Total { get; set; }

        /// <summary>Fracción importada (Counter / Total).</summary>
        public double Progress
        {
            get { return Total > 0 ? (double)Counter / Total : 0; }
        }
    }
}
