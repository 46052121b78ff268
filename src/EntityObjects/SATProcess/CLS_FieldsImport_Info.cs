using System.Collections.Generic;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATProcess
{
    /// <summary>
    /// Configuración de importación de una tabla de la carga (impCamposImportacion): a qué libro y tabla se copia.
    /// </summary>
    public class CLS_FieldsImport_Info
    {
        public int Id { get; set; }
        /// <summary>Tabla del DataSet de la carga.</summary>
        public string BookOrigen { get; set; }
        /// <summary>Libro destino: da el id del libro y sus folios.</summary>
        public string BookDestino { get; set; }
        /// <summary>Tabla física destino.</summary>
        public string BookDestinoInterno { get; set; }
        /// <summary>Columnas origen y destino; sin detalle se copian todas por posición.</summary>
        public List<CLS_FieldsImportDetalle_Info> Detalle { get; set; }
    }

    /// <summary>Una columna de la tabla de la carga y la columna destino (impCamposImportacionDetalle).</summary>
    public class CLS_FieldsImportDetalle_Info
    {
        public string ColumnOrigen { get; set; }
        public string ColumnDestino { get; set; }
    }
}
