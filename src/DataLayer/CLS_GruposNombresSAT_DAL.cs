/*
 * Overrides the inherited data access class with a fixed book name and a SAT-specific field-name
 * set, and inherits everything else.
 */
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer
{
    public class CLS_GruposNombresSAT_DAL : LORVAVEX.MINETRA.Satelites.Guardata.Core.DataLayer.CLS_GruposNombresDAL
    {
        private EntityObjects.CLS_GruposNombresSATFieldNames fieldName = new EntityObjects.CLS_GruposNombresSATFieldNames();

        public CLS_GruposNombresSAT_DAL() : base()
        {
        }

        public override string BookName
        {
            get
            {
                // Unlike CLS_GruposComprobantesSAT_DAL, this name is a constant and never reads
                // the base BookName.
                return "CatGruposSAT";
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
