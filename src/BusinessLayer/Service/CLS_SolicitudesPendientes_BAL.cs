/*
 * Holds a list of pending CLS_SolicitudInfo entries that belongs to one instance, unlike the
 * static lists in the sibling classes. Two objects of this class therefore track separate entries.
 * Every member locks the list first, so one instance can be used from several threads. Beyond the
 * shared set of members, it adds removal by Id alone and a Clear that empties the list.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    internal class CLS_SolicitudesPendientes_BAL
    {
        /// <summary>
        /// This field is a private instance field, so its entries are not shared between objects;
        /// it also serves as the lock for every method.
        /// </summary>
        private List<CLS_SolicitudInfo> _SolicitudesSat = new List<CLS_SolicitudInfo>();
        public void Add(CLS_SolicitudInfo solicitudSat)
        {
            lock (_SolicitudesSat)
            {
                _SolicitudesSat.Add(solicitudSat);
            }
        }

        /// <summary>
        /// Only the first entry that is equal by Equals is removed, and entries that are not
        /// present are ignored.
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
                    // Entries with a null or whitespace IdSolicitud are skipped, so Remove(null)
                    // removes nothing and duplicates lose only their first copy.
                    CLS_SolicitudInfo solSat = _SolicitudesSat.Find(x => !string.IsNullOrWhiteSpace(x.IdSolicitud) && x.IdSolicitud == idSolicitudSat);
                    if (solSat != null)
                    {
                        _SolicitudesSat.Remove(solSat);
                    }
                }
            }

        }

        public void Remove(int Id)
        {
            lock (_SolicitudesSat)
            {
                if (_SolicitudesSat != null && _SolicitudesSat.Count > 0)
                {
                    // ProjectId is not compared here; if projects 1 and 2 both hold Id 5,
                    // Remove(5) deletes whichever was added first. Ids of zero or less never
                    // match.
                    CLS_SolicitudInfo solSat = _SolicitudesSat.Find(x => x.Id > 0 && x.Id == Id);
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
                    // The entry is removed only when both its Id and its ProjectId are positive,
                    // so Remove(5, 0) never removes anything.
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
                    // No blank check is made, so Find(null) returns the first entry whose
                    // IdSolicitud is null.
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
                    // The match ignores ProjectId and has no positive check, so FindById(0) can
                    // return an entry with Id 0.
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
                    // Unlike Remove(int, int), the values are not required to be positive.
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
        /// Returns a copy of the list, taken under the lock, so callers can enumerate it while
        /// other threads add, remove or clear entries.
        /// </summary>
        public List<CLS_SolicitudInfo> GetAll()
        {
            lock (_SolicitudesSat)
            {
                // The returned list is new, but its elements are the same objects that this
                // instance stores.
                return new List<CLS_SolicitudInfo>(_SolicitudesSat);
            }
        }

        public void Clear()
        {
            lock (_SolicitudesSat)
            {
                // Copies returned earlier by GetAll keep their entries after this call, because
                // they are separate lists.
                _SolicitudesSat.Clear();
            }
        }
    }
}
