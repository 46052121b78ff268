/*
 * Overrides two members of the inherited data access class: the book name gets a prefix and field
 * names come from a SAT-specific set.
 */
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer
{
    public class CLS_GruposComprobantesSAT_DAL : LORVAVEX.MINETRA.Satelites.Guardata.Core.DataLayer.CLS_GruposComprobantesDAL
    {
        private EntityObjects.CLS_GruposComprobantesSATFieldNames fieldName = new EntityObjects.CLS_GruposComprobantesSATFieldNames();

        public CLS_GruposComprobantesSAT_DAL() : base()
        {
        }

        public override string BookName
        {
            get
            {
                // Prepends "SAT" to the base class's value, so any change to the base name carries
                // through here.
                return "SAT" + base.BookName;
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
