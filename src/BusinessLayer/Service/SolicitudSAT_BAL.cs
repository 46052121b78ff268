/*
 * Extends CLS_Solicitud_BAL with a ProjectId property and a lookup that loads one request through
 * CLS_Solicitud_DAL and stamps it with a project id.
 */
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    public class SolicitudSAT_BAL : SATWSProcess.CLS_Solicitud_BAL
    {
        private CLS_Solicitud_DAL Solicitud_DAL;

        public int ProjectId { get; set; }

        public SolicitudSAT_BAL() : base("")
        {
            Solicitud_DAL = new CLS_Solicitud_DAL("");
        }

        public SolicitudSAT_BAL(string ConnectionString) : base(ConnectionString)
        {
            // The DAL is built with an empty string and then given the real connection string
            // through its property.
            Solicitud_DAL = new CLS_Solicitud_DAL("") { ConnectionString = ConnectionString };
        }

        public CLS_SolicitudInfo GetSolicitudById(long Id, int ProjectId)
        {
            var resultado = Solicitud_DAL.GetEntityObject(Id);

            // The ProjectId comes from the parameter, and the ProjectId property of this object is
            // not read.
            resultado.ProjectId = ProjectId;

            return resultado;
        }

    }
}
