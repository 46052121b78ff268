namespace AuditaNETCore.v4._0._1._6
{
    /// <summary>
    /// El nombre con el que la carga de CFDI (003 CLS_LoaderDataSet) lee los recursos del programa: cada miembro es el de
    /// LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.
    /// </summary>
    internal static class Resources
    {
        internal static string MsgImporting => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgImporting;
        internal static string MsgErrLoad => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrLoad;
        internal static string LblImportando => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.LblImportando;
        internal static string MsgErrXmlNoExist => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrXmlNoExist;
        internal static string MsgErrXmlMinErp => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrXmlMinErp;
        internal static string VersionLoader32 => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.VersionLoader32;
        internal static string VersionLoader33 => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.VersionLoader33;
        internal static string VersionLogader40 => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.VersionLogader40;
        internal static string MsgErrVersionNoSoportada => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrVersionNoSoportada;
        internal static string TitleErrors => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.TitleErrors;
        internal static string MsgErrComple => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrComple;
        internal static string MsgErrValidacionXml => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrValidacionXml;
        internal static string NameTableComprobante => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.NameTableComprobante;
        internal static string NameTableComprobanteCFD40 => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.NameTableComprobanteCFD40;
        internal static string MsgErrXmlInvalido => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrXmlInvalido;
        internal static string MsgErrInformacionVacioNuloInvalido => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrInformacionVacioNuloInvalido;
        internal static string MsgErrNodoFirma => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrNodoFirma;
        internal static string MsgErrContenidoXmlVacioOnulo => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrContenidoXmlVacioOnulo;
        internal static string MsgErrConvertirXml => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrConvertirXml;
        internal static string SufixComprobante => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.SufixComprobante;
        internal static string MsgErrSinNodos => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrSinNodos;
        internal static string MsgErrObtenerNodosXml => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrObtenerNodosXml;
        internal static string TableResultados => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.TableResultados;
        internal static string COLSuccesufl => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLSuccesufl;
        internal static string COLIdUsuario => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLIdUsuario;
        internal static string COLFechaUsuario => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLFechaUsuario;
        internal static string COLUsuarioUsuario => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLUsuarioUsuario;
        internal static string COLResultado => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLResultado;
        internal static string COLEstatus => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLEstatus;
        internal static string COLFallos => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLFallos;
        internal static string COLId => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLId;
        internal static string COLRuta => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLRuta;
        internal static string COLXML => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLXML;
        internal static string COLAddenda => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLAddenda;
        internal static string COLDescripcion => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLDescripcion;
        internal static string MsgErrContenerInformacionErrorLog => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.MsgErrContenerInformacionErrorLog;
        internal static string TableTimbreFiscalDigital => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.TableTimbreFiscalDigital;
        internal static string COLIdTimbreEmisor => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLIdTimbreEmisor;
        internal static string COLUUID => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLUUID;
        internal static string COLintIDRegistro => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.COLintIDRegistro;
        internal static string LblErrComprobante => global::LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.LblErrComprobante;
    }
}
