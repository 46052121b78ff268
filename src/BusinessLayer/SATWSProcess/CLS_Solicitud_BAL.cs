using System;
using System.Collections.Generic;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Capa de negocio de las solicitudes al SAT (tabla SATWSSolicitud de la base del proyecto).
    /// </summary>
    public class CLS_Solicitud_BAL
    {
        public CLS_Solicitud_BAL() : this(string.Empty)
        {
        }

        /// <param name="ConnectionString">Cadena de conexión de la base del proyecto; vacía toma la del sistema.</param>
        public CLS_Solicitud_BAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; set; }

        private CLS_Solicitud_DAL DAL(string connectionString)
        {
            return new CLS_Solicitud_DAL(connectionString);
        }

        /// <summary>
        /// Las solicitudes del proyecto (modo de una empresa): el proyecto es el de la configuración (GLOBAL.CONFIG.ProjectCode).
        /// </summary>
        public List<CLS_SolicitudInfo> GetSolicitudes()
        {
            int projectId = Convert.ToInt32(GLOBAL.CONFIG.ProjectCode);
            return GetSolicitudesByProject(projectId, this.ConnectionString);
        }

        /// <summary>Las solicitudes de la base de un proyecto, marcadas con ese proyecto.</summary>
        public List<CLS_SolicitudInfo> GetSolicitudesByProject(int projectId, string connectionString)
        {
            List<CLS_SolicitudInfo> solicitudes = DAL(connectionString).GetEntityObjects();
            foreach (CLS_SolicitudInfo solicitud in solicitudes)
            {
                solicitud.ProjectId = projectId;
            }
            return solicitudes;
        }

        /// <summary>La solicitud con ese identificador del SAT, o null.</summary>
        public CLS_SolicitudInfo GetEntityObjectId(string idSolicitud)
        {
            return DAL(this.ConnectionString).GetEntityObjectByIdSolicitud(idSolicitud);
        }

        /// <summary>La solicitud con ese Id, o null.</summary>
        public CLS_SolicitudInfo GetSolicitudById(int id)
        {
            return DAL(this.ConnectionString).GetEntityObject(id);
        }

        /// <summary>Todas las solicitudes, para un ciclo del motor.</summary>
        public List<CLS_SolicitudInfo> GetSolicitudInfo()
        {
            return DAL(this.ConnectionString).GetEntityObjects();
        }

        /// <summary>Guarda la solicitud: la inserta si es nueva (Id 0) o la actualiza. Devuelve su Id.</summary>
        public int Save(CLS_SolicitudInfo solicitud)
        {
            solicitud.DescEstatusAuditaNET = solicitud.EstatusAuditaNET.ToString();
            CLS_Solicitud_DAL dal = DAL(this.ConnectionString);
            if (solicitud.Id == 0)
            {
                solicitud.Id = dal.Insert(solicitud);
            }
            else
            {
                dal.Update(solicitud);
            }
            return solicitud.Id;
        }

        /// <summary>Cuántas solicitudes de la solicitud de usuario faltan por terminar (no están en Finalizado).</summary>
        public int GetSolicitudesNoFinalizadas(int idSolicitudUsuario)
        {
            return DAL(this.ConnectionString).GetCountNoFinalizadas(idSolicitudUsuario);
        }
    }
}
