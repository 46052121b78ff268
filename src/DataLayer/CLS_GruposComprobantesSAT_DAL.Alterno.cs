/*
 * Redirects the inherited data access class to a SAT variant: BookName builds its table name from
 * the base one, and FieldName returns a SAT field-name set that is created once with each
 * instance.
 */
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer
{
	using System.Data.SqlClient;

	public class CLS_GruposComprobantesSAT_DAL : Guardata.Core.DataLayer.CLS_GruposComprobantesDAL
	{
		private LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CLS_GruposComprobantesSATFieldNames fieldName = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CLS_GruposComprobantesSATFieldNames();

		public CLS_GruposComprobantesSAT_DAL():base()
		{
		}

		/// <summary>
		/// Contiene el nombre de la tabla que utilizara esta clase
		/// </summary>
		public override string BookName
		{
			get
			{
				// The suffix is added to whatever the base returns, so a base name "T" becomes
				// "T_SAT".
				return string.Format(@"{0}_SAT",base.BookName);
			}
		}

		public override Guardata.Core.EntityObjects.CLS_GruposComprobantesInfo.FieldNames FieldName
		{
			get
			{
				return this.fieldName;
			}
		}
	}
}
