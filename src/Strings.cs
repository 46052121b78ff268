namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core
{
    /// <summary>
    /// Textos fijos de la importación de CFDI: nombres de catálogos y tablas, sentencias SQL (SQL Server) del guardado y
    /// mensajes de error.
    /// </summary>
    public static class Strings
    {
        public static class Core
        {
            public static class Global
            {
                /// <summary>Marca, dentro del número de serie de la licencia, de los CFD en dólares.</summary>
                public const string LicenseSerialKey = "USD";

                public static class Catalogs
                {
                    /// <summary>Resumen de la carga: un renglón por archivo (no se copia a un libro).</summary>
                    public const string bookCfdiMaestra = "tblEncComprobante";
                    /// <summary>Tabla de control de los libros adicionales.</summary>
                    public const string bookdsAditionals = "bookdsAditionals";
                    /// <summary>Libro con el que se asocian los renglones de los libros adicionales.</summary>
                    public const string bookaccImpuestos = "impCfdiMaestra";
                    /// <summary>Tabla y campo donde se busca si un UUID ya está guardado.</summary>
                    public const string impFormatoMaestra = "impCfdiMaestra";
                    public const string impClaseConceptosFormatoMaestra = "UUID";
                    public const string impcfdiMaestraCuentaPredialAduana = "impcfdiMaestraCuentaPredialAduana";
                    public const string imppagosCfdiMaestra = "imppagosCfdiMaestra";
                    public const string cartaPorteContenedorMaritimo = "cartaPorteContenedorMaritimo";
                    public const string cartaPorteUbicacion = "cartaPorteUbicacion";
                    public const string cartaPorteMercancia = "cartaPorteMercancia";
                    public const string cartaPorteCantidadTrans = "cartaPorteCantidadTrans";
                    public const string impUUID = "UUID";
                    public const string impIdContenedor = "IdContenedor";
                    public const string impUUIDCartaPorte = "UUID";
                    public const string impClaveTipoCarta = "BienesTransp";
                    public const string impIdCantidadTrans = "IdCantidadTrans";
                }

                public static class SqlQuery
                {
                    public const string ConnectionStringOptions = ";Application Name=AuditaNET";
                    /// <summary>
                    /// Asocia los renglones de un libro adicional con el comprobante guardado: {0} libro de comprobantes,
                    /// {1} iniciales del usuario, {2} tabla destino, {3} tabla origen, {4} campos, {5} columna que recibe el
                    /// id, {6} condición de la asociación. Devuelve un renglón: vacío, o el texto del error.
                    /// </summary>
                    public const string sqlAssociateConceptCoincidencesAditional =
                        "BEGIN TRY UPDATE a SET a.{5} = m.Id, a.UsuarioAsocia = '{1}' FROM {2} a INNER JOIN {0} m ON {6} WHERE a.{5} IS NULL; SELECT '' " +
                        "END TRY BEGIN CATCH SELECT '{3}: ' + ERROR_MESSAGE() END CATCH";
                    /// <summary>Cambia el tipo de las columnas de {0}; {1} es la lista de definiciones (sqlColumnType*).</summary>
                    public const string sqlUpdateDataTypeColumn =
                        "DECLARE @t TABLE (def NVARCHAR(400)); INSERT INTO @t (def) VALUES {1}; DECLARE @d NVARCHAR(400), @s NVARCHAR(MAX); " +
                        "DECLARE c CURSOR LOCAL FOR SELECT def FROM @t; OPEN c; FETCH NEXT FROM c INTO @d; " +
                        "WHILE @@FETCH_STATUS = 0 BEGIN SET @s = N'ALTER TABLE {0} ALTER COLUMN ' + @d; EXEC sp_executesql @s; FETCH NEXT FROM c INTO @d END; " +
                        "CLOSE c; DEALLOCATE c;";
                    public const string sqlColumnType = "(N'{0} NVARCHAR({1})')";
                    public const string MaxCaption = "MAX";
                    public const string sqlColumnTypeDecimal = "(N'{0} DECIMAL(18,6)')";
                    public const string sqlColumnTypeFloat = "(N'{0} FLOAT')";
                    public const string sqlColumnTypeDatetime = "(N'{0} DATETIME')";
                    /// <summary>Filtro de DataTable.Select: {0} columna, {1} valor.</summary>
                    public const string sqlFilterGroupBy = "{0} = '{1}'";
                }

                /// <summary>Tipos de campo de las plantillas de libros, en mayúsculas.</summary>
                public static class ColumnTypes
                {
                    public const string nvarchar = "TEXTO";
                    public const string varchar = "VARCHAR";
                    public const string nChar = "NCHAR";
                    public const string Decimal = "NUMERO";
                    public const string Float = "FLOAT";
                    public const string DateTime = "FECHA";
                }
            }
        }

        public static class Errors
        {
            public const string TimeOut = "Tiempo de espera agotado";
            public const string errorInImportByWebService = "Error en la importación de los CFDI descargados: {0}";
            public const string paramsMissing = "Faltan parámetros para la importación (solicitud o carpeta).";
            public const string processAbortedDueToError = "Proceso cancelado por error: ";
            /// <summary>Carpeta de errores de la importación: {0} carpeta de facturas emitidas.</summary>
            public const string FolderFacturasEmitidasCaption = "{0}\\Errores";
            public const string incompleteImportConfigurarion = "La configuración de campos de importación está incompleta.";
            public const string errorImportAditionalsData = "Error al importar los datos adicionales: {0}. ";
        }
    }
}
