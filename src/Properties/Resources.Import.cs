/*
 * Serves the load's fixed Spanish texts and names as static read-only properties whose getters
 * each return a literal, so every read yields the same text with no resource file or culture
 * lookup, and a change here reaches every caller on rebuild.
 */
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    /// <summary>
    /// Textos y nombres de la carga de CFDI (CLS_LoaderDataSet): mensajes, versiones, la tabla de resultados de la carga y
    /// sus columnas, y la tabla y columna del timbre de donde se toma el UUID.
    /// </summary>
    internal static partial class Resources
    {
        internal static string MsgImporting => "Importando comprobantes";
        /// <summary>
        /// Texts that end in a colon and a space, like this one, read as a prefix: the detail
        /// appended after them completes the sentence.
        /// </summary>
        internal static string MsgErrLoad => "Error en la carga de los comprobantes: ";
        internal static string LblImportando => "Importando";
        internal static string MsgErrXmlNoExist => "El archivo XML no existe.";
        internal static string MsgErrXmlMinErp => "El archivo no es un CFDI: no contiene el nodo Comprobante.";
        /// <summary>
        /// Versions are kept as text, not numbers, so "4.0" and "4.00" are different values to an
        /// exact string match.
        /// </summary>
        internal static string VersionLoader32 => "3.2";
        internal static string VersionLoader33 => "3.3";
        internal static string VersionLogader40 => "4.0";
        internal static string MsgErrVersionNoSoportada => "Versión de CFDI no soportada.";
        internal static string TitleErrors => "Errores";
        internal static string MsgErrComple => "El comprobante ya existe en la base de datos.";
        internal static string MsgErrValidacionXml => "Error al cargar el CFDI: ";
        /// <summary>
        /// This and NameTableComprobanteCFD40 both return "Comprobante", so they name one table
        /// until one of them is given another value.
        /// </summary>
        internal static string NameTableComprobante => "Comprobante";
        internal static string NameTableComprobanteCFD40 => "Comprobante";
        internal static string MsgErrXmlInvalido => "XML inválido: ";
        internal static string MsgErrInformacionVacioNuloInvalido => "El contenido del XML está vacío.";
        internal static string MsgErrNodoFirma => "Error al revisar los nodos del XML: ";
        internal static string MsgErrContenidoXmlVacioOnulo => "El contenido del XML está vacío o es nulo.";
        internal static string MsgErrConvertirXml => "No se pudo leer el XML: ";
        internal static string SufixComprobante => "Firma";
        internal static string MsgErrSinNodos => "El XML no contiene nodos.";
        internal static string MsgErrObtenerNodosXml => "Error al obtener los nodos del XML: ";
        internal static string TableResultados => "tblEncComprobante";
        internal static string COLSuccesufl => "Exitoso";
        internal static string COLIdUsuario => "IdUsuario";
        internal static string COLFechaUsuario => "FechaUsuario";
        internal static string COLUsuarioUsuario => "UsuarioUsuario";
        internal static string COLResultado => "Resultado";
        internal static string COLEstatus => "Estatus";
        internal static string COLFallos => "Fallos";
        /// <summary>
        /// COLId and COLintIDRegistro both return "id", just as COLIdTimbreEmisor and COLUUID both
        /// return "UUID"; each pair is interchangeable only while its values agree.
        /// </summary>
        internal static string COLId => "id";
        internal static string COLRuta => "Ruta";
        internal static string COLXML => "XML";
        internal static string COLAddenda => "Addenda";
        internal static string COLDescripcion => "Descripcion";
        internal static string MsgErrContenerInformacionErrorLog => "Error al registrar el resultado del archivo: ";
        internal static string TableTimbreFiscalDigital => "TimbreFiscalDigital";
        internal static string COLIdTimbreEmisor => "UUID";
        internal static string COLUUID => "UUID";
        internal static string COLintIDRegistro => "id";
        internal static string LblErrComprobante => "Error al mapear el comprobante: ";
    }
}
