/*
 * Keeps one process-wide list of pending CLS_SolicitudInfo entries that every instance shares,
 * because the backing field is static. Every method locks that list object, so calls from
 * different threads run one at a time and callers need no locking of their own. Entries are
 * removed by object, by IdSolicitud, or by Id together with ProjectId. Lookups return the first
 * match or null, and Add does not reject duplicates.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;


namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    internal class CLS_DescargasPendientes_BAL
    {
        /// <summary>
        /// This field is static and also serves as the lock object, so creating several instances
        /// does not give them separate lists.
        /// </summary>
        public static List<CLS_SolicitudInfo> _SolicitudesSat = new List<CLS_SolicitudInfo>();
        public void Add(CLS_SolicitudInfo solicitudSat)
        {
            lock (_SolicitudesSat)
            {
                _SolicitudesSat.Add(solicitudSat);
            }
        }

        /// <summary>
        /// Removes only the first entry that is equal by the element type's Equals; an absent entry
        /// or an empty list leaves the list unchanged.
        /// </summary>
        public void Remove(CLS_SolicitudInfo solicitudSat)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    if (_SolicitudesSat.Contains(solicitudSat))
                    {
                        _SolicitudesSat.Remove(solicitudSat);
                    }
                }
            }
        }

        public void Remove(string idSolicitudSat)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    // Entries with a null or whitespace IdSolicitud never match, so Remove(null)
                    // removes nothing; if two entries share an IdSolicitud, only the earlier one
                    // is removed.
                    CLS_SolicitudInfo solSat = _SolicitudesSat.Find(x => !string.IsNullOrWhiteSpace(x.IdSolicitud) && x.IdSolicitud == idSolicitudSat);
                    if (solSat != null)
                    {
                        _SolicitudesSat.Remove(solSat);
                    }
                }
            }

        }

        public void Remove(int Id, int ProjectId)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    // Both stored values must be positive, so Remove(0, 7) never matches, even for
                    // an entry whose Id is 0 and ProjectId is 7.
                    CLS_SolicitudInfo solSat = _SolicitudesSat.Find(x => x.Id > 0 && x.Id == Id && x.ProjectId > 0 && x.ProjectId == ProjectId);
                    if (solSat != null)
                    {
                        _SolicitudesSat.Remove(solSat);
                    }
                }
            }
        }

        public CLS_SolicitudInfo Find(string idSolicitudSat)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    // There is no whitespace filter here, so Find(null) returns the first entry
                    // whose IdSolicitud is null.
                    return _SolicitudesSat.Find(x => x.IdSolicitud == idSolicitudSat);
                }
            }
            return null;
        }

        public CLS_SolicitudInfo FindById(int Id)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    return _SolicitudesSat.Find(x => x.Id == Id);
                }
            }
            return null;
        }

        public CLS_SolicitudInfo FindByIdAndIdProject(int Id, int IdProject)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    // Unlike Remove(int, int) there is no positive check, so
                    // FindByIdAndIdProject(0, 7) can match an entry with Id 0.
                    return _SolicitudesSat.Find(x => x.Id == Id && x.ProjectId == IdProject);
                }
            }
            return null;
        }

        public int Count()
        {
            lock (_SolicitudesSat)
            {
                return _SolicitudesSat.Count;
            }
        }

        /// <summary>
        /// Returns a copy of the shared list, taken under the lock, so callers can enumerate it
        /// while other threads add or remove entries.
        /// </summary>
        public List<CLS_SolicitudInfo> GetAll()
        {
            lock (_SolicitudesSat)
            {
                // The new list holds the same entry objects, so changing an entry's fields is
                // still seen through the shared list.
                return new List<CLS_SolicitudInfo>(_SolicitudesSat);
            }
        }
    }
}
