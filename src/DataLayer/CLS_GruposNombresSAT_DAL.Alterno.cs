/*
 * Redirects the inherited data access class to a SAT variant: BookName returns a fixed table name
 * instead of building one, and FieldName returns a SAT field-name set that is created once with
 * each instance.
 */
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer
{
	using System.Data.SqlClient;

	public class CLS_GruposNombresSAT_DAL : Guardata.Core.DataLayer.CLS_GruposNombresDAL
	{
		private LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CLS_GruposNombresSATFieldNames fieldName = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CLS_GruposNombresSATFieldNames();

		public CLS_GruposNombresSAT_DAL():base()
		{
		}

		/// <summary>
		/// Contiene el nombre de la tabla que utilizara esta clase
		/// </summary>
		public override string BookName
		{
			get
			{
				// This is a fixed literal that never calls the base, so a change to the base
				// BookName does not reach this table name.
				return "CLS_GruposNombres_SAT";
			}
		}

		public override Guardata.Core.EntityObjects.CLS_GruposNombresInfo.FieldNames FieldName
		{
			get
			{
				return this.fieldName;
			}
		}
	}
}
