/*
 * Holds the timing and position of one imported invoice and formats them into a progress line,
 * treating DateTime.MinValue as an end time not yet set.
 */
using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    public class CLS_ImportInformation
    {
        public string UUID { get; set; }
        public DateTime ImportStartDate { get; set; }
        public DateTime ImportEndDate { get; set; } 
        /// <summary>
        /// Secuencial del archivo que se importó
        /// </summary>
        public int No { get; set; }
        /// <summary>
        /// Total count shown with No as the [No/TotalXML] progress prefix.
        /// </summary>
        public int TotalXML { get; set; }

        public string ExecuteTime()
        {
            // MinValue marks an import still running, so placeholder text is returned instead of a
            // duration.
            if(ImportEndDate != DateTime.MinValue)
            {
                TimeSpan ts = ImportStartDate - ImportEndDate;
                return ts.ToString(@"hh\:mm\:ss");
            }
            return "En proceso de Importación";
            
        }
        
        public string MessageImportation()
        {
            string message = "[{0}/{1}] Factura: {2}| Inicio: {3} | Fin: {4} | Tiempo de Ejecución: {5}";

            // The end-time field stays empty while the import is unfinished.
            return string.Format(message, No, TotalXML, UUID, ImportStartDate,
                ImportEndDate != DateTime.MinValue ? ImportEndDate.ToString() : string.Empty,
                ExecuteTime());
        }
    }
}
