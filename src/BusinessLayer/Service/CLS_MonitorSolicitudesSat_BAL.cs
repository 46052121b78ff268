/*
 * Runs a background polling loop that moves SAT requests from a pending list through download,
 * extraction and import lists. Start logs in when the setup is single-company, loads the monitor
 * config and launches Monitoring on a long-running task. Monitoring keeps at most one task of each
 * worker kind going: it sets a busy flag before starting a worker, and the worker clears that flag
 * in its finally block. CheckingRequests reads requests from the database, merges them into the
 * pending list and routes each one by status into a stage list. The stage workers then hand each
 * unprocessed entry to its project's smart engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using LORVAVEX.MINETRA.CoreFoundation.Corp.BusinessLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Classes;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.MonitorSAT;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.Classes;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    /// <summary>
    /// All queues, busy flags and per-project helpers are instance fields, so they belong to this
    /// monitor alone; GLOBAL.CONFIG, the socket server and CLS_PerformAction.UserExecute are static
    /// and shared.
    /// </summary>
    internal class CLS_MonitorSolicitudesSat_BAL
    {
        /// <summary>
        /// Requests read from the database that are not finished and have not yet been moved to a
        /// stage list; lookups and removals use Id plus ProjectId.
        /// </summary>
        private CLS_SolicitudesPendientes_BAL _SolicitudesPendientes = new CLS_SolicitudesPendientes_BAL();
        /// <summary>
        /// Stage lists: AddDescarga, AddExtraccion and AddImportacion move a request from the
        /// pending list into one of these, and CheckingListas or those same methods remove it again
        /// once its status changes.
        /// </summary>
        private CLS_DescargasPendientes_BAL _DescargasPendientes = new CLS_DescargasPendientes_BAL();
        private CLS_ExtraccionesPendientes_BAL _ExtraccionesPendientes = new CLS_ExtraccionesPendientes_BAL();
        private CLS_ImportacionesPendientes_BAL _ImportacionesPendientes = new CLS_ImportacionesPendientes_BAL();
        /// <summary>
        /// Resolved against the application base directory in Start; CheckingServer reads the same
        /// resource name again on every run.
        /// </summary>
        private string ConfigMonitorFileName = Resources.ConfigMonitorSatFileName;
        /// <summary>
        /// Runs the smart engine for one request; every worker shares this one instance.
        /// </summary>
        private CLS_PerformAction _PerformAction = new CLS_PerformAction();

        public CLS_ConnectedClient_BAL ConnectedClientBal = CLS_ConnectedClient_BAL.GetInstance();
        /// <summary>
        /// Busy flags, one per worker kind: only Monitoring sets them and each worker clears its
        /// own, so the loop never starts a second task of a kind while one is still running.
        /// </summary>
        private bool _bCheckingServer;
        private bool _bCheckingRequests;
        private bool _bCheckingDownloads;
        private bool _bCheckingExtractions;
        private bool _bCheckingImportations;
        private bool _bCheckingTray;
        /// <summary>
        /// Created by Start, and cancelled and set to null by Stop; Monitoring checks it on each
        /// pass to decide whether to keep looping.
        /// </summary>
        private CancellationTokenSource MonitoringTokenSource;
        /// <summary>
        /// Copy of the pending requests, rebuilt on each routing pass, so the routing loop can
        /// remove entries from _SolicitudesPendientes while it walks this list.
        /// </summary>
        private List<CLS_SolicitudInfo> TempSolicitudes = new List<CLS_SolicitudInfo>();
        /// <summary>
        /// One smart engine per project id, created the first time the project is seen and then
        /// reused; a request whose project has no engine is skipped by every dispatch loop.
        /// </summary>
        private List<CLS_smartEngineBAL> _SmartsBAL = new List<CLS_smartEngineBAL>();
        /// <summary>
        /// Request services per project id, used by the Add methods to read a queued request's
        /// stored status again.
        /// </summary>
        private List<SolicitudSAT_BAL> _SolicitudesBAL = new List<SolicitudSAT_BAL>();
        /// <summary>
        /// Idle delay in milliseconds (5000 = 5 s): used when there is nothing to process and after
        /// each tray check.
        /// </summary>
        private int TiempoEspera = 5000;
        /// <summary>
        /// Request reader created on the first routing pass and reused; in multi-company mode its
        /// ConnectionString comes from the first project only, and each later call passes its
        /// project's connection string explicitly.
        /// </summary>
        private CLS_Solicitud_BAL solicitud_BAL_Defualt;
        /// <summary>
        /// Requests read during the current pass: cleared before reading in multi-company mode, and
        /// replaced outright in single-company mode.
        /// </summary>
        private List<CLS_SolicitudInfo> SolicitudesSat = new List<CLS_SolicitudInfo>();
        /// <summary>
        /// Set by LoadConfig during Start; it supplies the socket port and the limits on
        /// simultaneous downloads and imports.
        /// </summary>
        private MonitorSAT _ConfigMonitor;
        /// <summary>
        /// In single-company mode the service credentials must log in and Projects.sys must exist
        /// in the base directory before anything else. Any failure, including a config load error,
        /// is written to the event log and Stop is called, so the loop never starts. A leftover
        /// token source is disposed before it is replaced. Monitoring runs as LongRunning because
        /// it loops until cancelled.
        /// </summary>
        public void Start()
        {
            try
            {
                if (!Global.Funciones.EsMultiEmpresa())
                {
                    var Login = new CLS_Execute();
                    var Params = new string[] { CLS_Service_BAL.UserLogin, CLS_Service_BAL.UserPassword, "." };
                    // Login reports problems as returned text instead of throwing; any non-blank
                    // text stops the start.
                    var Errors = Login.Login(Params, AppDomain.CurrentDomain.BaseDirectory);
                    if (!string.IsNullOrWhiteSpace(Errors))
                    {
                        throw new Exception($"Error al tratar de cargar la configuración del proyecto. Corrija y renicie el servicio: {Errors}");
                    }

                    if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Projects.sys")))
                    {
                        throw new Exception("No se encontró el archivo [Projects.sys]. Corrija y reinicie el servicio.");
                    }
                }

                // LoadConfig writes a default file when none exists, so _ConfigMonitor is set
                // whenever this call returns.
                LoadConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigMonitorFileName));

                if (MonitoringTokenSource != null)
                {
                    MonitoringTokenSource.Dispose();
                }

                MonitoringTokenSource = new CancellationTokenSource();
                // Passing the token only keeps the task from starting if it is already cancelled;
                // Monitoring itself checks for cancellation to leave its loop.
                Task.Factory.StartNew(() =>
                {
                    Monitoring();
                }, MonitoringTokenSource.Token,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                CLS_GeneralFunctions_BAL.EventLogWriteEntry($"Start: {ex.Message}", EventLogEntryType.Error);
                Stop();
            }
        }

        /// <summary>
        /// Logs only when a token source existed, so calling it before Start or a second time does
        /// nothing. It does not wait for running worker tasks; they finish their current run on
        /// their own.
        /// </summary>
        public void Stop()
        {
            if (MonitoringTokenSource != null)
            {
                MonitoringTokenSource.Cancel();
                MonitoringTokenSource.Dispose();
                MonitoringTokenSource = null;
                CLS_GeneralFunctions_BAL.EventLogWriteEntry("Monitor de solicitudes detenido", EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Each pass starts every worker whose busy flag is clear and then pauses for 1 ms. The
        /// workers pace themselves with their own sleeps, so most passes only recheck the flags.
        /// Exceptions raised while starting tasks are logged, and the loop goes on.
        /// </summary>
        public void Monitoring()
        {
            while (!MonitoringTokenSource.IsCancellationRequested)
            {
                try
                {
                    if (!_bCheckingServer)
                    {
                        // The flag is set before the task is created, so the next pass one
                        // millisecond later sees it set and does not start a second
                        // CheckingServer.
                        _bCheckingServer = true;
                        Task.Factory.StartNew(() =>
                        {
                            CheckingServer();
                        }, MonitoringTokenSource.Token);
                    }

                    if (!_bCheckingRequests)
                    {
                        _bCheckingRequests = true;
                        Task.Factory.StartNew(() =>
                        {
                            // GLOBAL.CONFIG is read inside the lambda when the task runs, and
                            // CheckingRequests writes the value it was given back into the global.
                            CheckingRequests(_ConfigMonitor, GLOBAL.CONFIG);
                        }, MonitoringTokenSource.Token);
                    }

                    if (!_bCheckingDownloads)
                    {
                        _bCheckingDownloads = true;
                        Task.Factory.StartNew(() =>
                        {
                            CheckingDownloads(_ConfigMonitor, GLOBAL.CONFIG);
                        }, MonitoringTokenSource.Token);
                    }

                    if (!_bCheckingExtractions)
                    {
                        _bCheckingExtractions = true;
                        Task.Factory.StartNew(() =>
                        {
                            CheckingExtracctions(_ConfigMonitor, GLOBAL.CONFIG);
                        }, MonitoringTokenSource.Token);
                    }

                    if (!_bCheckingImportations)
                    {
                        _bCheckingImportations = true;
                        Task.Factory.StartNew(() =>
                        {
                            CheckingImportations(_ConfigMonitor, GLOBAL.CONFIG);
                        }, MonitoringTokenSource.Token);
                    }

                    if (!_bCheckingTray)
                    {
                        _bCheckingTray = true;
                        Task.Factory.StartNew(() =>
                        {
                            CheckingTray();
                        }, MonitoringTokenSource.Token);
                    }
                }
                catch (Exception EX)
                {
                    Global.Funciones.Log($"Monitoring: {EX.Message}", EventLogEntryType.Error);
                }
                finally
                {
                    // The 1 ms pause keeps the loop from spinning at full speed while all workers
                    // are busy.
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Reads the config file again on every run, so changes to the port or the user take effect
        /// without a restart. Example: the service starts on port 9000 and the file is changed to
        /// 9100, so the ports differ and the server restarts on 9100; on later runs the ports match
        /// and nothing happens. If the file cannot be read, the port from startup is used, which
        /// would move a changed server back to 9000. The 1 s sleep before the flag is cleared makes
        /// this run about once per second.
        /// </summary>
        public void CheckingServer()
        {
            try
            {
                MonitorSAT ConfigMonitorTemp;
                var Port = _ConfigMonitor.Configuracion.Puerto;
                try
                {
                    ConfigMonitorTemp = MonitorSAT.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.ConfigMonitorSatFileName));
                    Port = ConfigMonitorTemp.Configuracion.Puerto;
                    // The user is looked up again only when the configured initials differ from
                    // the current login, not on every one-second run.
                    if (CLS_PerformAction.UserExecute.Login != ConfigMonitorTemp.Configuracion.Usuario)
                    {
                        CLS_PerformAction.UserExecute = CLS_User_BAL.GetUserByInitials(ConfigMonitorTemp.Configuracion.Usuario) as CLS_USUARIO;
                    }
                }
                catch
                {
                    // ignored
                }

                if (Global.GeneralProperties.SocketServer.Port != Port)
                {
                    Global.GeneralProperties.SocketServer.Port = Port;
                    Global.GeneralProperties.SocketServer.Restart();
                }
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"CheckingServer: {EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                Thread.Sleep(1000);
                _bCheckingServer = false;
            }
        }

        /// <summary>
        /// Runs one routing pass: reload requests from the database, merge them into the pending
        /// list, then dispatch every pending request by status. When all four lists are empty it
        /// sleeps TiempoEspera before clearing its flag, so idle polling happens about every 5 s;
        /// otherwise the next pass follows after 1 ms.
        /// </summary>
        public void CheckingRequests(MonitorSAT monitor, CLS_Config99 _Config99)
        {
            try
            {
                // The argument was read from GLOBAL.CONFIG when the task started, so this puts
                // that value back in the global.
                GLOBAL.CONFIG = _Config99;

                // Both lists are emptied first so requests from the previous pass are not counted
                // twice.
                if (TempSolicitudes.Count > 0)
                {
                    TempSolicitudes.Clear();
                }

                if (SolicitudesSat.Count > 0)
                {
                    SolicitudesSat.Clear();
                }

                if (Global.Funciones.EsMultiEmpresa())
                {
                    // In multi-company mode every project assigned to the service user is visited;
                    // in single-company mode only the configured ProjectCode is used.
                    var ListIdProjectsAssigned = CLS_Solicitud_DAL.GetProjectsIdPermitByUserInitials(CLS_Service_BAL.UserLogin);
                    foreach (var ProjectId in ListIdProjectsAssigned)
                    {
                        var ProjectConnectionString = CLS_Solicitud_DAL.getProject(ProjectId);
                        var DefaultConnection = GLOBAL.CONFIG.SystemConnectionString;
                        // The shared system connection string is pointed at this project while its
                        // objects are built, then set back to the saved value at the end of the
                        // iteration, also when building them throws.
                        GLOBAL.CONFIG.SystemConnectionString = ProjectConnectionString;
                        try
                        {
                            // The reader is built once, with this project's connection string;
                            // later projects pass their own string on each GetSolicitudesByProject
                            // call.
                            if (solicitud_BAL_Defualt == null)
                            {
                                solicitud_BAL_Defualt = new CLS_Solicitud_BAL("")
                                {
                                    ConnectionString = ProjectConnectionString
                                };
                            }

                            var ListSolicitudesSat_Project = solicitud_BAL_Defualt.GetSolicitudesByProject(ProjectId,ProjectConnectionString);
                            if (ListSolicitudesSat_Project != null)
                            {
                                SolicitudesSat.AddRange(ListSolicitudesSat_Project);
                            }

                            // The engine and request service for a project are created only on the
                            // first pass that sees it and are kept for the monitor's lifetime; the
                            // engine takes the port from the monitor config.
                            if (_SmartsBAL.Find(x=>x.ProjectId == ProjectId) == null)
                            {
                                _SmartsBAL.Add(new CLS_smartEngineBAL(ProjectConnectionString)
                                {
                                    ProjectId = ProjectId,
                                    Port = monitor.Configuracion.Puerto
                                });
                            }

                            if (_SolicitudesBAL.Find(x => x.ProjectId == ProjectId) == null)
                            {
                                _SolicitudesBAL.Add(new SolicitudSAT_BAL(ProjectConnectionString)
                                {
                                    ProjectId = ProjectId
                                });
                            }
                        }
                        finally
                        {
                            GLOBAL.CONFIG.SystemConnectionString = DefaultConnection;
                        }
                    }
                }
                else
                {
                    if (_SmartsBAL.Find(x=>x.ProjectId == Convert.ToInt32(GLOBAL.CONFIG.ProjectCode)) == null)
                    {
                        _SmartsBAL.Add(new CLS_smartEngineBAL(GLOBAL.CONFIG.SystemConnectionString)
                        {
                            ProjectId = Convert.ToInt32(GLOBAL.CONFIG.ProjectCode)
                        });
                    }
                     
                    if (solicitud_BAL_Defualt == null)
                    {
                        solicitud_BAL_Defualt =
                            new CLS_Solicitud_BAL("");
                    }

                    // In single-company mode the request service is added only once GetSolicitudes
                    // returns at least one request.
                    SolicitudesSat = solicitud_BAL_Defualt.GetSolicitudes();
                    if (SolicitudesSat.Count > 0)
                    {
                        if (_SolicitudesBAL.Find(x => x.ProjectId == Convert.ToInt32(GLOBAL.CONFIG.ProjectCode)) == null)
                        {
                            _SolicitudesBAL.Add(new SolicitudSAT_BAL(GLOBAL.CONFIG.SystemConnectionString)
                            {
                                ProjectId = Convert.ToInt32(GLOBAL.CONFIG.ProjectCode)
                            });
                        }
                    }
                }

                // A request that is not yet pending is added unless it is Finalizado. A request
                // that is already pending gets its status and description copied from the database
                // row, or is removed if it has finished. In every case CheckingListas then checks
                // the request against the stage lists.
                foreach (var solicitud in SolicitudesSat)
                {
                    var SolicitudPendiente = _SolicitudesPendientes.FindByIdAndIdProject(solicitud.Id, solicitud.ProjectId);
                    if (SolicitudPendiente == null)
                    {
                        if (solicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Finalizado)
                        {
                            _SolicitudesPendientes.Add(solicitud);
                        }
                        CheckingListas(solicitud);
                        continue;
                    }

                    if (solicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Finalizado)
                    {
                        SolicitudPendiente.EstatusAuditaNET = solicitud.EstatusAuditaNET;
                        SolicitudPendiente.DescEstatusAuditaNET = solicitud.DescEstatusAuditaNET;
                    }
                    else
                    {
                        _SolicitudesPendientes.Remove(SolicitudPendiente.Id, SolicitudPendiente.ProjectId);
                    }
                    CheckingListas(SolicitudPendiente);
                }

                // With nothing in any list there is nothing to route, so the worker idles before
                // its flag is cleared.
                if (ListasVacias())
                {
                    Thread.Sleep(TiempoEspera);
                    return;
                }

                // The copy is de-duplicated by Id and ProjectId so the routing loop visits each
                // pending request once, even though it removes entries from the pending list.
                foreach (var iRequest in _SolicitudesPendientes.GetAll())
                {
                    if (TempSolicitudes.Find(x => x.Id == iRequest.Id && x.ProjectId == iRequest.ProjectId) == null)
                    {
                        TempSolicitudes.Add(iRequest);
                    }
                }

                if (_SolicitudesPendientes != null && _SolicitudesPendientes.Count() > 0)
                {
                    foreach (var SolicitudSAT in TempSolicitudes)
                    {
                        var solicitudSat = _SolicitudesPendientes.FindByIdAndIdProject(SolicitudSAT.Id, SolicitudSAT.ProjectId);
                        if (solicitudSat == null)
                            continue;

                        // Requests in a stage status go to the Add methods; Finalizado ones are
                        // dropped. Any other status starts the smart engine once, guarded by
                        // Procesando. This run happens on this worker rather than on its own task,
                        // so the routing pass waits for it to finish.
                        switch (solicitudSat.EstatusAuditaNET)
                        {
                            case CLS_SolicitudInfo.Estatus.Descargando:
                                AddDescarga(solicitudSat);
                                continue;
                            case CLS_SolicitudInfo.Estatus.Extrayendo:
                                AddExtraccion(solicitudSat);
                                continue;
                            case CLS_SolicitudInfo.Estatus.Importando:
                                AddImportacion(solicitudSat);
                                continue;
                            case CLS_SolicitudInfo.Estatus.Finalizado:
                                _SolicitudesPendientes.Remove(SolicitudSAT.Id, SolicitudSAT.ProjectId);
                                continue;
                            default:
                                {
                                    if (!solicitudSat.Procesando)
                                    {
                                        var smartBAL = _SmartsBAL.Find(x=>x.ProjectId == solicitudSat.ProjectId);
                                        if (smartBAL != null)
                                        {
                                            solicitudSat.Procesando = true;
                                            _PerformAction.ExecuteSmart(smartBAL, solicitudSat);
                                        }
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"CheckingRequests: {EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                Thread.Sleep(1);
                _bCheckingRequests = false;
            }
        }

        /// <summary>
        /// Moves the request from the pending list into the download list while that list's count
        /// is no more than DescargasSimultaneas. Example: with a limit of 2, requests are taken
        /// while the count is 0, 1 or 2, so the list can hold 3. Above the limit nothing happens,
        /// and the request stays pending until a later pass.
        /// </summary>
        public void AddDescarga(
            CLS_SolicitudInfo solicitud)
        {
            if (_DescargasPendientes.Count() <= _ConfigMonitor.Configuracion.DescargasSimultaneas)
            {
                var Descarga = _DescargasPendientes.FindByIdAndIdProject(solicitud.Id, solicitud.ProjectId);
                if (Descarga == null)
                {
                    _DescargasPendientes.Add(solicitud);
                    _SolicitudesPendientes.Remove(solicitud);
                }
                else
                {
                    var _solicitudBAL = _SolicitudesBAL.Find(x => x.ProjectId == solicitud.ProjectId);
                    if (_solicitudBAL != null)
                    {
                        // For an already queued download, the stored status is read again; once it
                        // is no longer Descargando, the entry is dropped from the download list.
                        var newSolicitud = _solicitudBAL.GetEntityObjectId(solicitud.IdSolicitud);
                        if (newSolicitud != null && newSolicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Descargando)
                        {
                            _DescargasPendientes.Remove(solicitud);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddDescarga for the extraction list. Its capacity check also reads the
        /// DescargasSimultaneas setting, and it drops a queued entry once its stored status is no
        /// longer Extrayendo.
        /// </summary>
        public void AddExtraccion(CLS_SolicitudInfo solicitud)
        {
            if (_ExtraccionesPendientes.Count() <= _ConfigMonitor.Configuracion.DescargasSimultaneas)
            {
                var Extraccion = _ExtraccionesPendientes.FindByIdAndIdProject(solicitud.Id, solicitud.ProjectId);
                if (Extraccion == null)
                {
                    _ExtraccionesPendientes.Add(solicitud);
                    _SolicitudesPendientes.Remove(solicitud);
                }
                else
                {
                    var _solicitudBAL = _SolicitudesBAL.Find(x => x.ProjectId == solicitud.ProjectId);
                    if (_solicitudBAL != null)
                    {
                        var newSolicitud = _solicitudBAL.GetEntityObjectId(solicitud.IdSolicitud);
                        if (newSolicitud != null && newSolicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Extrayendo)
                        {
                            _ExtraccionesPendientes.Remove(solicitud);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddDescarga for the import list. Its capacity comes from
        /// ImportacionesSimultaneas, and it drops a queued entry once its stored status is no
        /// longer Importando.
        /// </summary>
        public void AddImportacion(CLS_SolicitudInfo solicitud)
        {
            if (_ImportacionesPendientes.Count() <= _ConfigMonitor.Configuracion.ImportacionesSimultaneas)
            {
                var Importacion = _ImportacionesPendientes.FindByIdAndIdProject(solicitud.Id, solicitud.ProjectId);
                if (Importacion == null)
                {
                    _ImportacionesPendientes.Add(solicitud);
                    _SolicitudesPendientes.Remove(solicitud);
                }
                else
                {
                    var _solicitudBAL = _SolicitudesBAL.Find(x => x.ProjectId == solicitud.ProjectId);
                    if (_solicitudBAL != null)
                    {
                        var newSolicitud = _solicitudBAL.GetEntityObjectId(solicitud.IdSolicitud);
                        if (newSolicitud != null && newSolicitud.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Importando)
                        {
                            _ImportacionesPendientes.Remove(solicitud);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the list is empty it sleeps TiempoEspera and returns. Otherwise it starts one task
        /// for each unprocessed download whose project has an engine and returns without waiting
        /// for them, so the flag clears at once and Monitoring runs it again on the next pass. An
        /// entry whose project has no engine stays unprocessed and is checked again on every pass.
        /// </summary>
        public void CheckingDownloads(
            MonitorSAT monitor, CLS_Config99 _Config99)
        {
            try
            {
                if (_DescargasPendientes.Count() <= 0)
                {
                    Thread.Sleep(TiempoEspera);
                    return;
                }
                GLOBAL.CONFIG = _Config99;

                foreach (var iDescarga in _DescargasPendientes.GetAll())
                {
                    if (!iDescarga.Procesando)
                    {
                        var smartBAL = _SmartsBAL.Find(x=>x.ProjectId == iDescarga.ProjectId);
                        if (smartBAL != null)
                        {
                            // Procesando is set before the task starts, so a pass that follows a
                            // millisecond later does not start a second run for the same entry.
                            iDescarga.Procesando = true;
                            Task.Factory.StartNew(new Action(() => { _PerformAction.ExecuteSmart(smartBAL, iDescarga); }));
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"CheckingDownloads:{EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                _bCheckingDownloads = false;
            }
        }

        /// <summary>
        /// Uses the same scheme as CheckingDownloads for the extraction list: it idles when the
        /// list is empty, and otherwise starts one task for each unprocessed entry and returns at
        /// once.
        /// </summary>
        public void CheckingExtracctions(
            MonitorSAT monitor, CLS_Config99 _Config99)
        {
            try
            {
                if (_ExtraccionesPendientes.Count() <= 0)
                {
                    Thread.Sleep(TiempoEspera);
                    return;
                }
                GLOBAL.CONFIG = _Config99;

                foreach (var iExtraccion in _ExtraccionesPendientes.GetAll())
                {
                    if (!iExtraccion.Procesando)
                    {
                        var smartBAL = _SmartsBAL.Find(x=>x.ProjectId == iExtraccion.ProjectId);
                        if (smartBAL != null)
                        {
                            iExtraccion.Procesando = true;
                            Task.Factory.StartNew(new Action(() => { _PerformAction.ExecuteSmart(smartBAL, iExtraccion); }));
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"CheckingExtracctions: {EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                _bCheckingExtractions = false;
            }
        }

        /// <summary>
        /// Uses the same scheme for the import list. Each entry runs on its own task, so the number
        /// of engine runs at one time is limited only by the list size that AddImportacion allows.
        /// </summary>
        public void CheckingImportations(
            MonitorSAT monitor, CLS_Config99 _Config99)
        {
            try
            {
                if (_ImportacionesPendientes.Count() <= 0)
                {
                    Thread.Sleep(TiempoEspera);
                    return;
                }
                GLOBAL.CONFIG = _Config99;

                foreach (var iImportacion in _ImportacionesPendientes.GetAll())
                {
                    if (!iImportacion.Procesando)
                    {
                        var smartBAL = _SmartsBAL.Find(x=>x.ProjectId == iImportacion.ProjectId);
                        if (smartBAL != null)
                        {
                            iImportacion.Procesando = true;
                            Task.Factory.StartNew(new Action(() =>
                                { _PerformAction.ExecuteSmart(smartBAL, iImportacion); }));
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"CheckingImportations: {EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                _bCheckingImportations = false;
            }
        }

        /// <summary>
        /// The sleep sits in finally, so a failed tray check is logged and the next check still
        /// runs about TiempoEspera later.
        /// </summary>
        public void CheckingTray()
        {
            try
            {
                CLS_Tray_BAL.VerifyTray();
            }
            catch (Exception EX)
            {
                Global.Funciones.Log($"CheckingTray: {EX.Message}", EventLogEntryType.Error);
            }
            finally
            {
                Thread.Sleep(TiempoEspera);
                _bCheckingTray = false;
            }
        }

        /// <summary>
        /// When the file is missing, a default MonitorSAT is saved there first, and the settings
        /// are then always read back from the file. Errors in reading or writing propagate to
        /// Start, which logs them and stops.
        /// </summary>
        private void LoadConfig(string PathFileConfig)
        {
            if (!File.Exists(PathFileConfig))
            {
                _ConfigMonitor = new MonitorSAT();
                _ConfigMonitor.SaveToFile(PathFileConfig);
            }
            _ConfigMonitor = MonitorSAT.LoadFromFile(PathFileConfig);
        }

        /// <summary>
        /// A name without a path root is joined to the application base directory. Example:
        /// "monitor.cfg" becomes BaseDirectory\monitor.cfg, while a rooted path such as
        /// C:\cfg\monitor.cfg is returned unchanged.
        /// </summary>
        private string SearchFilePath(string FileName)
        {
            if (string.IsNullOrWhiteSpace(Path.GetPathRoot(FileName)))
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            }
            return FileName;
        }

        /// <summary>
        /// For each stage list that holds this request: if the statuses differ, the stage entry is
        /// removed so routing can place the request again; if they match, the pending copy is
        /// removed because the stage list owns it. Example: a request sits in the download list as
        /// Descargando and is now read back as Extrayendo. It is re-added as pending, removed from
        /// downloads here, and routed to AddExtraccion in the same pass.
        /// </summary>
        private void CheckingListas(CLS_SolicitudInfo FindSolicitud)
        {
            var Descarga = _DescargasPendientes.FindByIdAndIdProject(FindSolicitud.Id, FindSolicitud.ProjectId);
            if (Descarga != null)
            {
                if (FindSolicitud.EstatusAuditaNET != Descarga.EstatusAuditaNET)
                {
                    _DescargasPendientes.Remove(Descarga.Id, Descarga.ProjectId);
                }
                else
                {
                    _SolicitudesPendientes.Remove(FindSolicitud.Id, FindSolicitud.ProjectId);
                }
            }
            
            var Extraccion = _ExtraccionesPendientes.FindByIdAndIdProject(FindSolicitud.Id, FindSolicitud.ProjectId);
            if (Extraccion != null)
            {
                if (Extraccion.EstatusAuditaNET != FindSolicitud.EstatusAuditaNET)
                {
                    _ExtraccionesPendientes.Remove(FindSolicitud.Id, FindSolicitud.ProjectId);
                }
                else
                {
                    _SolicitudesPendientes.Remove(FindSolicitud.Id, FindSolicitud.ProjectId);
                }
            }

            var Importacion = _ImportacionesPendientes.FindByIdAndIdProject(FindSolicitud.Id, FindSolicitud.ProjectId);
            if (Importacion != null)
            {
                if (Importacion.EstatusAuditaNET != FindSolicitud.EstatusAuditaNET)
                {
                    _ImportacionesPendientes.Remove(FindSolicitud.Id, FindSolicitud.ProjectId);
                }
                else
                {
                    _SolicitudesPendientes.Remove(FindSolicitud.Id, FindSolicitud.ProjectId);
                }
            }
        }

        /// <summary>
        /// True only when the pending list and all three stage lists are empty; a count of zero or
        /// less counts as empty.
        /// </summary>
        private bool ListasVacias()
        {
            return _SolicitudesPendientes.Count() <= 0 && _DescargasPendientes.Count() <= 0 &&
                   _ExtraccionesPendientes.Count() <= 0 && _ImportacionesPendientes.Count() <= 0;
        }
    }
}
