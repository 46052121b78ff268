/*
 * Moves each SAT download request through a chain of statuses, one step per call. For each request
 * it converts the stored status, asks rutasolicitudesBAL.getNextStep for the next action and runs
 * the matching Execute method. Nearly every Execute method records the status it started from in
 * statusA and the status it reached in statusN, then in its finally block writes statusN back onto
 * the request, saves it and appends a control row, which makes the next call pick the following
 * action. statusA, statusN and mensaje are instance fields shared by all steps, and some steps
 * leave one of them untouched, so calls on one instance must not overlap. The sending,
 * downloading, extracting and importing themselves are done by other BAL classes, and a demo mode
 * (GralConfigInfo.EsDemo) skips the web service. Progress is also reported to a ServerZero client
 * and appended to a daily log file under ExecutionPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects;
using LORVAVEX.MINETRA.CoreFoundation.CHK_NET.Model;
using LORVAVEX.PROCNASA.BackgroundTask;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.MonitorSAT;
using System.Data;
using LORVAVEX.PROCNASA.DataAccess;
using System.IO;
using System.Windows.Forms;
using LORVAVEX.PROCNASA.BusinessLayer;
using System.Xml.Linq;
using System.Management;
using Requester = AuditaNET.Requester;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Cada milisegundo es igual a 0.001 segundos
    /// Tiempo hasta que alguien solicite reiniciar un proceso = 120,000ms o 2 min
    /// Tiempo hasta que la aplicación deje de responder = 120,000ms o 2 min
    /// El proceso completo puede llegar a tardar lo siguiente:
    /// 120seg  (Consumir consulta solicitud de descarga)
    /// 215seg  (Consumir consulta verificacion de solicitud)
    /// 60,000seg (Consumir verificacion descarga de paquetes)
    /// 115,000seg  (Descargar Paquetes de urls)
    /// 115,000seg  (Importar a base de datos)
    /// 405,430seg o tardar aproximadamente 6 min con 45 segundos
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ProjectId} | {ConnectionString}", Name = "SmartEngineBAL")]
    public class CLS_smartEngineBAL
    {
        /// <summary>
        /// El id de la solicitud de descarga en el servidor de SAT.
        /// </summary>
        public string idSolicitud { get; set; }
        /// <summary>
        /// La fecha inicial de descarga en el servidor de SAT.
        /// </summary>
        public DateTime FechaInicialDateEdit { get; set; }
        /// <summary>
        /// La fecha final de descarga en el servidor de SAT.
        /// </summary>
        public DateTime FechaFinalDateEdit { get; set; }
        /// <summary>
        /// El objeto de la BAL utilizado para trabajar con la info de un error.
        /// </summary>
        CLS_Solicitud_BAL solicitudBAL = new CLS_Solicitud_BAL("");
        /// <summary>
        /// El objeto de la BAL utilizado para trabajar con el control de las solicitudes.
        /// </summary>
        CLS_controlsolicitudBAL controlsolicitudBAL = new CLS_controlsolicitudBAL("");
        /// <summary>
        /// Nuevo objeto de envío de solicitudes.
        /// </summary>
        CLS_EnvioSolicitudUsuario envioSolicitudUsuario = new CLS_EnvioSolicitudUsuario();
        /// <summary>
        /// El objeto de la bal.
        /// </summary>
        CLS_SolicitudUsuario_BAL solicitudUsuarioBAL = new CLS_SolicitudUsuario_BAL("");
        /// <summary>
        /// EL objeto de la BAL utilizado para ver cuales son las acciones disponibles por hacer.
        /// </summary>
        CLS_rutasolicitudesBAL rutasolicitudesBAL = new CLS_rutasolicitudesBAL("");
        /// <summary>
        /// Verificar la comunicacion del verificar
        /// </summary>
        CLS_Verificacion_BAL VerificacionBAL = new CLS_Verificacion_BAL("");
        /// <summary>
        /// El objeto de la BAL utilizado para trabajar con la importación de CFDI.
        /// </summary>
        CLS_ImportacionCFDI_BAL ImportacionCFDIBAL = new CLS_ImportacionCFDI_BAL();
        /// <summary>
        /// Este estatus es tipo trigger y registrará el último numero se estatus de la accion que se estará realizando en ese momento.
        /// </summary>
        CLS_EstatusInfo.valEstatus statusA;
        /// <summary>
        /// Este estatus es tipo trigger y registrará el último numero se estatus de la accion que se realizo.
        /// </summary>
        CLS_EstatusInfo.valEstatus statusN;
        /// <summary>
        /// La accion que se ejecuta actualmente.
        /// </summary>
        public CLS_AccionInfo.Acciones accion;
        /// <summary>
        /// La información de la ruta.
        /// </summary>
        CLS_rutasolicitudesInfo RutaSolicitudInfo = new CLS_rutasolicitudesInfo();
        /// <summary>
        /// El codigo de la accion ejecutada
        /// </summary>
        string codigo = string.Empty;
        /// <summary>
        /// El mensaje de la accion ejecutada.
        /// </summary>
        string mensaje = string.Empty;
        /// <summary>
        /// El valor de los intentos.
        /// </summary>
        int i = 0;
        /// <summary>
        /// La declaración del objeto general del BAL.
        /// </summary>
        CLS_GeneralConfig_BAL GralConfigBAL;
        /// <summary>
        /// La declaración del objeto general del Info.
        /// </summary>
        CLS_GeneralConfig_Info GralConfigInfo;
        /// <summary>
        /// Propiedad solo utilizada para ejecutar en consola sin el Servicio de monitoreo.
        /// </summary>
        public int ProjectId { get; set; }
        /// <summary>
        /// Propiedad solo utilizada para ejecutar en consola sin el Servicio de monitoreo.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Verificacion
        /// </summary>
        CLS_VerificacionInfo iVerificacion;
        /// <summary>
        /// Age limit, in hours, for a request that is still Aceptada or waiting in the download
        /// queue. It starts at 72, and the string constructor replaces it with HorasDeVida from the
        /// monitor configuration. ExecuteVerificar and ExecuteDeterminarFalla compare the hours
        /// elapsed since FechaSolicitud against it: a request made 80 hours ago is over 72 and
        /// becomes Vencida, while one made 70 hours ago is kept.
        /// </summary>
        int hrsVida = 72;
        /// <summary>
        /// Base folder for the log file: Log writes into an AuditaNetTMP subfolder of it. No
        /// constructor sets it, so the caller assigns it. While it is null, Path.Combine throws
        /// inside Log and only the exception message reaches the console, so no entry is written.
        /// </summary>
        public string ExecutionPath { get; set; }
        /// <summary>
        /// Background-task channel, set only by the callback constructor. Its GralCallBack event is
        /// routed through Callback_GralCallBack before anything reaches the caller's handler.
        /// </summary>
        LORVAVEX.PROCNASA.BackgroundTask.CLS_BackgroundCallBack _CallBack;
        /// <summary>
        /// Signature of the handler that receives background-task responses, with this engine
        /// passed as the sender.
        /// </summary>
        public delegate void GralCallBack(object sender, CLS_BackgroundResponseInfo e);
        /// <summary>
        /// Holds the handler passed to the callback constructor. It is assigned with = rather than
        /// +=, so it keeps only that one handler.
        /// </summary>
        event GralCallBack _GralCallBack;

        /// <summary>
        /// Created by ServerZeroConnect and null until then; ServerZeroDisconnect checks for null
        /// before disconnecting.
        /// </summary>
        LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient _SZClient;
        /// <summary>
        /// Latest progress text, returned as the Description of each RequestFedBack reply. The
        /// download, extraction and import steps set it directly, and Log sets it to the trimmed
        /// message whenever IsFeedBack is true.
        /// </summary>
        string _ServerZeroFeedBack;
        /// <summary>
        /// True only when the callback constructor was used; Callback_GralCallBack forwards
        /// responses only while it is set.
        /// </summary>
        bool _ExecuteInForm;
        public string ServerZeroResult;
        /// <summary>
        /// Port handed to the ServerZero client. The string constructor reads it from the monitor
        /// configuration; with the other constructors it stays 0 unless the caller sets it, because
        /// the field is public.
        /// </summary>
        public int Port;

        /// <summary>
        /// Definición de la accion a realizar en el engine
        /// </summary>
        public CLS_smartEngineBAL()
        {
            // With this constructor ConnectionString stays null, hrsVida stays 72 and Port stays 0
            // unless the caller sets them. The BAL fields keep the instances made by their field
            // initializers.
            GralConfigBAL = new CLS_GeneralConfig_BAL();
            // The parameterless GetGeneralConfigInfo is used here, whereas the string constructor
            // passes its connection string to the same call.
            GralConfigInfo = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo();
        }
        /// <summary>
        /// Esta implementación es solamente para Efectividad
        /// </summary>
        /// <param name="id"></param>
        public CLS_smartEngineBAL(int id)
        {
            // This constructor prepares only the import BAL. The other BAL fields keep their
            // initializer instances, and ConnectionString, hrsVida and Port keep their defaults.
            GralConfigBAL = new CLS_GeneralConfig_BAL();
            GralConfigInfo = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo();
            // The project is read through a static data-layer call. The next statement
            // dereferences the result without a check, so a null result would make the constructor
            // throw NullReferenceException.
            CLS_ProjectInfo infoSmartClient = CLS_Solicitud_DAL.GetProjectInfoById(id);
            // The SQL connection string is built from the project's server, user, password and
            // database, in that argument order.
            string connectionString = SqlHelper.BuildSQLConnectionString(infoSmartClient.EbookServer,
            infoSmartClient.EbookUser,
            infoSmartClient.EstuderPassword,
            infoSmartClient.EbookDatabase);
            // The import BAL made by the field initializer is replaced by a new one, which gets
            // the project's connection string through its property.
            ImportacionCFDIBAL = new CLS_ImportacionCFDI_BAL();
            ImportacionCFDIBAL.ConnectionString = connectionString;
        }
        /// <summary>
        /// Definición de la accion a realizar en el engine
        /// </summary>
        /// <param name="ConnectionString">El string de conexion para conectarse a la base de datos de EFECTIVIDAD.</param>
        public CLS_smartEngineBAL(string ConnectionString)
        {
            // This is the constructor the Execute steps depend on. Besides giving each BAL the
            // same connection string, ExecutePreparar, ExecuteEnviar, ExecuteVerificar,
            // ExecuteValidarAvance and ExecuteValidarAvanceExtraccion read this property
            // themselves and pass it straight to the calls they make.
            this.ConnectionString = ConnectionString;
            // Definicion de la capa de logica por solicitud
            this.solicitudBAL = new CLS_Solicitud_BAL(ConnectionString);
            // Definicion de la capa de logica para el control
            this.controlsolicitudBAL = new CLS_controlsolicitudBAL(ConnectionString);
            // Definicion de la capa de logica para la solicitud cliente
            this.solicitudUsuarioBAL = new CLS_SolicitudUsuario_BAL(ConnectionString);
            // Definicion de la capa de logica para la ruta de solicitudes
            this.rutasolicitudesBAL = new CLS_rutasolicitudesBAL(ConnectionString);
            // Definicion de la capa de logica para la configuración general
            this.GralConfigInfo = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo(ConnectionString);
            // Definicion de la capa de logica para la importacion
            this.ImportacionCFDIBAL = new CLS_ImportacionCFDI_BAL();
            // The import BAL receives its connection string through a property, not through its
            // constructor as the other BALs do.
            this.ImportacionCFDIBAL.ConnectionString = ConnectionString;
            // Definicion de la capa de logica para la Verificacion
            this.VerificacionBAL = new CLS_Verificacion_BAL(ConnectionString);
            // CONFIGURACION DINAMICA - LEER EL SERVICIO DE MONITOREO Y APLICARLO
            MonitorSAT configMonitor = MonitorSAT.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources.ConfigMonitorSatFileName));
            // HorasDeVida replaces the 72-hour default used in the age checks, and Puerto becomes
            // the port that ServerZeroConnect uses.
            hrsVida = configMonitor.Configuracion.HorasDeVida;
            Port = configMonitor.Configuracion.Puerto;
        }

        /// <summary>
        /// Definición de la accion a realizar en el engine, para su uso en Procnasa Task Background
        /// </summary>
        /// <param name="callBack">El objeto de comunicacion con la tarea en segundo plano.</param>
        /// <param name="gralCallBack">El metodo que recibe las respuestas de la tarea.</param>
        public CLS_smartEngineBAL(CLS_BackgroundCallBack callBack, GralCallBack gralCallBack)
        {
            // Only the callback plumbing is set up here: GralConfigInfo stays null, and
            // ConnectionString, hrsVida and Port keep their defaults.
            this._CallBack = callBack;
            // Because of this subscription, each response from the background task goes through
            // Callback_GralCallBack, which decides whether to pass it on.
            this._CallBack.GralCallBack += Callback_GralCallBack;
            _ExecuteInForm = true;
            _GralCallBack = gralCallBack;
        }

        /// <summary>
        /// Este evento responde a peticiones externas realizadas a la ejecución de este proceso
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Callback_GralCallBack(object sender, CLS_BackgroundResponse e)
        {
            // A response whose StepCustom is CONTROLARDESDEAQUI stops here and goes no further.
            // Any other response is forwarded with its Response payload.
            switch(e.Response.StepCustom)
            {
                case "CONTROLARDESDEAQUI":
                    break;
                default:
                    // Both conditions hold after the callback constructor has run, so in practice
                    // the check matters only if _CallBack is set some other way. The caller's
                    // handler receives this engine as the sender.
                    if (_CallBack != null && _ExecuteInForm) { _GralCallBack(this, e.Response); }
                    break;
            }
        }

        /// <summary>
        /// Conecta con server zero
        /// </summary>
        public void ServerZeroConnect(string Id, string TipoEjecicion)
        {
            try
            {
                // Describes this process to ServerZero as module AuditaNet. When Id is blank or
                // whitespace a fixed default id is used, but Alias still joins the given Id with
                // the execution type using a pipe: Id "42" with type "Descarga" gives
                // "42|Descarga", and a blank Id gives "|Descarga".
                LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Client_Info cInfo = new LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Client_Info()
                {
                    Name = "Smart",
                    Description = "Proceso para " + TipoEjecicion,
                    Module = "AuditaNet",
                    Id = string.IsNullOrWhiteSpace(Id) ? "b9f2ea22-3cac-44ec-915d-421b6c28981c" : Id,
                    Monitorable = true,
                    Alias = Id + "|" + TipoEjecicion
                };
                // The request handler is attached before Connect, so a request that arrives as
                // soon as the connection opens already has a handler.
                _SZClient = new PROCNASA.BusinessLayer.CLS_ServerZeroClient(cInfo);
                _SZClient.OnResquest += SZCliente_OnResquest;
                // The host comes from the application settings and the port from the Port field,
                // which is 0 unless the string constructor or the caller set it.
                _SZClient.Connect(LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Settings.Default.ServerZeroHostName, Port, 1000);
            }
            catch (Exception ex)
            {
                // A failed connection is only logged, with IsFeedBack false so the feedback text
                // is not overwritten. The engine steps do not depend on ServerZero and keep
                // working without it.
                this.Log("ServerZeroConnect: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Desconecta de server zero
        /// </summary>
        public void ServerZeroDisconnect()
        {
            // Any exception while disconnecting is swallowed. Calling this before
            // ServerZeroConnect does nothing, because _SZClient is still null.
            try
            {
                if (_SZClient != null)
                {
                    _SZClient.Disconnect();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cliente escucha a server zero
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SZCliente_OnResquest(PROCNASA.BusinessLayer.CLS_ServerZeroClient sender, PROCNASA.BusinessLayer.CLS_ServerZeroClient.Request e)
        {
            try
            {
                // The response is built with the Id of the request it answers.
                PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response r = new PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response(e.Id);
                // Only RequestFedBack gets OK set to true and the current feedback text. Any other
                // request type still gets a response, with OK and Description left as the Response
                // constructor set them.
                switch (e.ResquestType)
                {
                    case PROCNASA.BusinessLayer.CLS_ServerZeroClient.eRequestType.RequestFedBack:
                        r.OK = true;
                        r.Description = _ServerZeroFeedBack;
                        break;
                    default:
                        break;
                }
                // Each request is written through the shared Global.Funciones.Log, together with
                // the feedback text current at that moment and the request's Data.
                Global.Funciones.Log("SZCliente_OnResquest   : " + e.Id + " | " + _ServerZeroFeedBack + " | " + e.Data, "Cliente_OnResquest");
                // A response is sent for every request type, including the ones the switch does
                // not recognize.
                sender.SendResponse(r);
            }
            catch (Exception ex)
            {
                // If building or sending the response fails, the error is logged without changing
                // the feedback text, and the server gets no reply for that request.
                Log("SZCliente_OnResquest: " + ex.Message, false);
            }
        }
        /// <summary>
        /// Este método define el recorrido de las actividades para un ciclo.
        /// </summary>
        public void engine()
        {
            // Loads the request list once, at the start of the call, and moves each request
            // forward by a single action. Requests saved during the pass, such as the two halves
            // made by ExecuteDividir, are not in the loaded list and wait for a later call. A
            // request therefore needs one call of engine for each step of its route.
            try
            {
                // Se define la lista de solicitudes a trabajar en el proximo ciclo.
                // Esto tiene que definirse al comenzar un ciclo.
                List<CLS_SolicitudInfo> listasolicitud = new List<CLS_SolicitudInfo>();
                // Se pasan todas las solicitudes al objeto de listaSolicitud.
                listasolicitud = this.solicitudBAL.GetSolicitudInfo();
                // Se recorren todas las solicitudes.
                foreach (CLS_SolicitudInfo solicitud in listasolicitud)
                {
                    try
                    {
                        // Se define la accion que le corresponde a la solicitud en turno
                        this.accion = rutasolicitudesBAL.getNextStep(this.ConvertToEstatusAuditaNet(solicitud.EstatusAuditaNET));
                        // Durante el ciclo se clasifica la accion a realizar.
                        switch (this.accion)
                        {
                            // Preparar corresponde al punto neurálgico para acomodar la fecha inicial y final.
                            case CLS_AccionInfo.Acciones.Preparar:
                                this.ExecutePreparar(solicitud);
                                break;
                            // Enviar es el simple hecho de ejecutar la consulta en la WS del SAT
                            case CLS_AccionInfo.Acciones.Enviar:
                                this.ExecuteEnviar(solicitud);
                                break;
                            // Division le corresponde a la accion que acomodará de forma automática, la division de una solicitud en dos partes.
                            case CLS_AccionInfo.Acciones.Dividir:
                                this.ExecuteDividir(solicitud);
                                break;
                            // El proceso es detenido por falla en el servidor de SAT.
                            case CLS_AccionInfo.Acciones.MarcarDetenido:
                                this.ExecuteMarcarDetenido(solicitud);
                                break;
                            // La accion reintentar simplemente es la que probará si ya es momento de volver a solicitar de nuevo al servidor una misma solicitud con respuesta tipo Aceptada.
                            // Esto es probado con la verificación del número de erroes que ya haya previamente y que no representa ningún error fatal.
                            case CLS_AccionInfo.Acciones.Reintentar:
                                this.ExecuteReintentar(solicitud);
                                break;
                            // La accion verificar, le corresponde la labor de consumir la página con los parámetros de búsqueda acercade una solicitud que esta en proceso o aceptada.
                            case CLS_AccionInfo.Acciones.Verificar:
                                this.ExecuteVerificar(solicitud);
                                break;
                            // La accion a realizar cuando una solicitud vence del lado del cliente.
                            case CLS_AccionInfo.Acciones.IntentarNuevo:
                                this.ExecuteIntentarNuevo(solicitud);
                                break;
                            // La accion determinar error inteta identificar de acuerdo al codigo de error si se debe dividir la solicitud o quedarse en infinito reintentando cada 60 segundos.
                            case CLS_AccionInfo.Acciones.DeterminarError:
                                this.ExecuteDeterminarError(solicitud);
                                break;
                            // La accion PrepararDescarga.
                            case CLS_AccionInfo.Acciones.PrepararDescarga:
                                this.ExecutePrepararDescarga(solicitud);
                                break;
                            // La accion Esperar.
                            case CLS_AccionInfo.Acciones.Esperar:
                                this.ExecuteEsperar(solicitud);
                                break;
                            // La accion Descargar.
                            case CLS_AccionInfo.Acciones.Descargar:
                                this.ExecuteDescargar(solicitud);
                                break;
                            // La accion ValidarAvance.
                            case CLS_AccionInfo.Acciones.ValidarAvance:
                                this.ExecuteValidarAvance(solicitud);
                                break;
                            // La accion DeterminarFalla.
                            case CLS_AccionInfo.Acciones.DeterminarFalla:
                                this.ExecuteDeterminarFalla(solicitud);
                                break;
                            // La accion MarcarDescargada.
                            case CLS_AccionInfo.Acciones.MarcarDescargada:
                                this.ExecuteMarcarDescargada(solicitud);
                                break;
                            // La accion Extraer.
                            case CLS_AccionInfo.Acciones.Extraer:
                                this.ExecuteExtraer(solicitud);
                                break;
                            // La accion ValidarAvanceExtraccion.
                            case CLS_AccionInfo.Acciones.ValidarAvanceExtraccion:
                                this.ExecuteValidarAvanceExtraccion(solicitud);
                                break;
                            // La accion DeterminarFallaExtraccion.
                            case CLS_AccionInfo.Acciones.DeterminarFallaExtraccion:
                                this.ExecuteDeterminarFallaExtraccion(solicitud);
                                break;
                            // La accion ReintentarDescarga.
                            case CLS_AccionInfo.Acciones.ReintentarDescarga:
                                this.ExecuteReintentarDescarga(solicitud);
                                break;
                            // La accion Importar.
                            case CLS_AccionInfo.Acciones.Importar:
                                this.ExecuteImportar(solicitud);
                                break;
                            // La accion MarcarExtraido.
                            case CLS_AccionInfo.Acciones.MarcarExtraido:
                                this.ExecuteMarcarExtraido(solicitud);
                                break;
                            // La accion ValidarImportacion.
                            case CLS_AccionInfo.Acciones.ValidarImportacion:
                                this.ExecuteValidarImportancion(solicitud);
                                break;
                            // La accion DeterminarFallaImportacion.
                            case CLS_AccionInfo.Acciones.DeterminarFallaImportacion:
                                this.ExecuteDeterminarFallaImportacion(solicitud);
                                break;
                            // La accion ReintentarImportacion.
                            case CLS_AccionInfo.Acciones.ReintentarImportacion:
                                this.ExecuteReintentarImportacion(solicitud);
                                break;
                            // La accion MarcarImportado.
                            case CLS_AccionInfo.Acciones.MarcarImportado:
                                this.ExecuteMarcarImportado(solicitud);
                                break;
                            // La accion Terminar.
                            case CLS_AccionInfo.Acciones.Terminar:
                                this.ExecuteTerminar(solicitud);
                                break;
                            // La accion ReintentarExtraccion.
                            case CLS_AccionInfo.Acciones.ReintentarExtraccion:
                                this.ExecuteReintentarExtraccion(solicitud);
                                break;
                            // Actions with no case here fall through, including Detener, which
                            // only Processing handles. The request then keeps its status and no
                            // control row is written for it on this pass.
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing request is logged and the cycle goes on with the next one.
                        this.Log("engine: " + ex.Message, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when loading the list itself fails, because errors for a single
                // request are caught inside the loop.
                this.Log("engine: " + ex.Message, false);
            }
        }
        public void Processing(CLS_SolicitudInfo SolicitudSat)
        {
            try
            {
                // Runs a single step for one request. Unlike engine, it also handles Detener.
                CLS_AccionInfo.Acciones accionSolicitud = rutasolicitudesBAL.getNextStep(this.ConvertToEstatusAuditaNet(SolicitudSat.EstatusAuditaNET));
                // Same dispatch as in engine, applied to the single request passed in. Any failure
                // is written to the console and not to the log file.
                switch (accionSolicitud)
                {
                    case CLS_AccionInfo.Acciones.Preparar:
                        this.ExecutePreparar(SolicitudSat);
                        break;
                    // Enviar es el simple hecho de ejecutar la consulta en la WS del SAT
                    case CLS_AccionInfo.Acciones.Enviar:
                        this.ExecuteEnviar(SolicitudSat);
                        break;
                    // Division le corresponde a la accion que acomodará de forma automática, la division de una solicitud en dos partes.
                    case CLS_AccionInfo.Acciones.Dividir:
                        this.ExecuteDividir(SolicitudSat);
                        break;
                    // El proceso es detenido por falla en el servidor de SAT.
                    case CLS_AccionInfo.Acciones.MarcarDetenido:
                        this.ExecuteMarcarDetenido(SolicitudSat);
                        break;
                    // La accion reintentar simplemente es la que probará si ya es momento de volver a solicitar de nuevo al servidor una misma solicitud con respuesta tipo Aceptada.
                    // Esto es probado con la verificación del número de erroes que ya haya previamente y que no representa ningún error fatal.
                    case CLS_AccionInfo.Acciones.Reintentar:
                        this.ExecuteReintentar(SolicitudSat);
                        break;
                    // La accion verificar, le corresponde la labor de consumir la página con los parámetros de búsqueda acercade una solicitud que esta en proceso o aceptada.
                    case CLS_AccionInfo.Acciones.Verificar:
                        this.ExecuteVerificar(SolicitudSat);
                        break;
                    // La accion a realizar cuando una solicitud vence del lado del cliente.
                    case CLS_AccionInfo.Acciones.IntentarNuevo:
                        this.ExecuteIntentarNuevo(SolicitudSat);
                        break;
                    // La accion determinar error inteta identificar de acuerdo al codigo de error si se debe dividir la solicitud o quedarse en infinito reintentando cada 60 segundos.
                    case CLS_AccionInfo.Acciones.DeterminarError:
                        this.ExecuteDeterminarError(SolicitudSat);
                        break;
                    // La accion PrepararDescarga.
                    case CLS_AccionInfo.Acciones.PrepararDescarga:
                        this.ExecutePrepararDescarga(SolicitudSat);
                        break;
                    // La accion Esperar.
                    case CLS_AccionInfo.Acciones.Esperar:
                        this.ExecuteEsperar(SolicitudSat);
                        break;
                    // La accion Descargar.
                    case CLS_AccionInfo.Acciones.Descargar:
                        this.ExecuteDescargar(SolicitudSat);
                        break;
                    // La accion ValidarAvance.
                    case CLS_AccionInfo.Acciones.ValidarAvance:
                        this.ExecuteValidarAvance(SolicitudSat);
                        break;
                    // La accion DeterminarFalla.
                    case CLS_AccionInfo.Acciones.DeterminarFalla:
                        this.ExecuteDeterminarFalla(SolicitudSat);
                        break;
                    // La accion MarcarDescargada.
                    case CLS_AccionInfo.Acciones.MarcarDescargada:
                        this.ExecuteMarcarDescargada(SolicitudSat);
                        break;
                    // La accion Extraer.
                    case CLS_AccionInfo.Acciones.Extraer:
                        this.ExecuteExtraer(SolicitudSat);
                        break;
                    // La accion ValidarAvanceExtraccion.
                    case CLS_AccionInfo.Acciones.ValidarAvanceExtraccion:
                        this.ExecuteValidarAvanceExtraccion(SolicitudSat);
                        break;
                    // La accion DeterminarFallaExtraccion.
                    case CLS_AccionInfo.Acciones.DeterminarFallaExtraccion:
                        this.ExecuteDeterminarFallaExtraccion(SolicitudSat);
                        break;
                    // La accion ReintentarExtraccion.
                    case CLS_AccionInfo.Acciones.ReintentarExtraccion:
                        this.ExecuteReintentarExtraccion(SolicitudSat);
                        break;
                    // La accion ReintentarDescarga.
                    case CLS_AccionInfo.Acciones.ReintentarDescarga:
                        this.ExecuteReintentarDescarga(SolicitudSat);
                        break;
                    // La accion Detener
                    case CLS_AccionInfo.Acciones.Detener:
                        // Detener is dispatched only here: it marks the SAT request Finalizado and
                        // the user request Detenido.
                        this.ExecuteDetener(SolicitudSat);
                        break;
                    // La accion Importar.
                    case CLS_AccionInfo.Acciones.Importar:
                        this.ExecuteImportar(SolicitudSat);
                        break;
                    // La accion MarcarExtraido.
                    case CLS_AccionInfo.Acciones.MarcarExtraido:
                        this.ExecuteMarcarExtraido(SolicitudSat);
                        break;
                    // La accion ValidarImportacion.
                    case CLS_AccionInfo.Acciones.ValidarImportacion:
                        this.ExecuteValidarImportancion(SolicitudSat);
                        break;
                    // La accion MarcarImportado.
                    case CLS_AccionInfo.Acciones.MarcarImportado:
                        this.ExecuteMarcarImportado(SolicitudSat);
                        break;
                    // La accion DeterminarFallaImportacion.
                    case CLS_AccionInfo.Acciones.DeterminarFallaImportacion:
                        this.ExecuteDeterminarFallaImportacion(SolicitudSat);
                        break;
                    // La accion ReintentarImportacion.
                    case CLS_AccionInfo.Acciones.ReintentarImportacion:
                        this.ExecuteReintentarImportacion(SolicitudSat);
                        break;
                    // La accion Terminar.
                    case CLS_AccionInfo.Acciones.Terminar:
                        this.ExecuteTerminar(SolicitudSat);
                        break;
                    default:
                        break;
                }

                // The 300 ms pause follows every dispatch, including an action that matched no
                // case and did nothing.
                Thread.Sleep(300);
            }
            catch (Exception ex)
            {
                // A caller looping over requests keeps going after a failure; the only trace is
                // the console line.
                Console.WriteLine("Processing: " + ex.Message);
            }
        }
        /// <summary>
        /// Metodo utilizado para ejecutar comando de preparado.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecutePreparar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            // Creates a child request for the range held in FechaInicialDateEdit and
            // FechaFinalDateEdit, so those two properties must be set before the call;
            // ExecuteDividir sets them for each half. The request passed in is not saved or
            // changed here. The control row written in finally is what records the attempt.
            try
            {
                int resultado = 0;
                // statusN is not assigned anywhere in this method, so the control row records
                // whatever statusN the previous step left, which is Finalizado when ExecuteDividir
                // is the caller.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                CLS_SolicitudUsuario_Info info = solicitudUsuarioBAL.getSolicitudUsuarioInfobyId(solicitudInfoSAT.IdSolicitudUsuario);
                if (Global.Funciones.EsMultiEmpresa() == true)
                {
                    // IsValidDate checks the range against the user request loaded just above,
                    // using this engine's ConnectionString. Only a result of 0 leads to saving a
                    // child request.
                    resultado = envioSolicitudUsuario.IsValidDate(FechaInicialDateEdit, FechaFinalDateEdit, info, ConnectionString);
                }
                else
                {
                    resultado = envioSolicitudUsuario.IsValidDate(FechaInicialDateEdit, FechaFinalDateEdit, info, ConnectionString);

                }
                if (resultado == 0)
                {
                    // BuildSolicitudSAT creates a new request with status Nueva, whose Padre
                    // points to this request's IdSolicitud. Saving it is what creates the child,
                    // which a later engine call will send on its own.
                    this.solicitudBAL.Save(BuildSolicitudSAT(solicitudInfoSAT));
                }
            }
            catch (Exception ex)
            {
                // Errors are kept only in mensaje, which the control row then stores. No status
                // changes on failure.
                mensaje = ex.Message;

            }
            finally
            {

                // A control row is written even when the date check returns nonzero or an
                // exception occurs, with resultado Finalizado, intentos 0 and the request's
                // current CodEstatus.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Preparar,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = "Finalizado",
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo utilizado para ejecutar comando de envío.
        /// </summary>
        /// <param name="solicitudInfo"></param>
        public void ExecuteEnviar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // In demo mode the web service is not called: a new GUID becomes the request id
                // and code 5000 stands in for an accepted answer, so the demo follows the same
                // path as a real acceptance.
                if (!this.GralConfigInfo.EsDemo)
                {
                    // Converting to the sortable "s" text and back drops fractional seconds, so
                    // 10:15:30.750 is sent as 10:15:30. The same round trip is used for every
                    // Fecha written to a control row.
                    solicitudInfoSAT.FechaInicial = Convert.ToDateTime(solicitudInfoSAT.FechaInicial.ToString("s"));
                    solicitudInfoSAT.FechaFinal = Convert.ToDateTime(solicitudInfoSAT.FechaFinal.ToString("s"));
                    // Without a connection the method returns early. The finally block still runs
                    // and saves the request with its own status, so it is sent on a later pass.
                    statusA = statusN = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                    if (!VerificarConeccionInternet())
                        return;

                    // CLS_SATWSProcess.ConnectionString is a static member, so it is set again
                    // before each call, in case another instance changed it.
                    CLS_SATWSProcess.ConnectionString = this.ConnectionString;
                    // The request is passed by ref, and the switch below reads the CodEstatus that
                    // the call leaves on it. The returned text becomes the message stored on the
                    // control row.
                    this.mensaje = CLS_SATWSProcess.SendRequestWSSAT(ref solicitudInfoSAT, Requester.TipoDescargaMasivaTerceros.CFDI);
                }
                else
                {
                    solicitudInfoSAT.CodEstatus = "5000";
                    solicitudInfoSAT.IdSolicitud = Guid.NewGuid().ToString();
                }

                // This 1.5 s pause runs after every send that did not return early for lack of a
                // connection, demo mode included.
                System.Threading.Thread.Sleep(1500);
                // 5000 moves the request to Aceptada, while 5002 and 5005 move it to PorDividir so
                // that it is later split into two smaller ranges. Any other code throws, and the
                // catch turns that into Detenido with the message "Solicitud no enviada".
                switch (solicitudInfoSAT.CodEstatus)
                {
                    case "5000":
                        statusN = CLS_EstatusInfo.valEstatus.Aceptada;
                        mensaje = "Solicitud Enviada Correctamente";
                        break;
                    case "5002":
                    case "5005":
                        statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                        mensaje = "Solicitud Dividida";
                        break;
                    default:
                        throw new Exception("Solicitud no enviada");
                }
            }
            catch (Exception ex)
            {
                // Service exceptions end up here as well as unknown codes, and either way the
                // request stops as Detenido.
                this.mensaje = ex.Message;
                this.statusN = CLS_EstatusInfo.valEstatus.Detenido;

            }
            finally
            {

                // resultado and codigo both carry the final CodEstatus, and intentos is 1 for
                // every send.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Enviar,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                // statusN is converted back to the request's own enum before saving. A value with
                // no mapping is stored as Desconocido, so every status set here needs a case in
                // ConvertToEstatusSolicitudInfoSAT.
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }

        }
        /// <summary>
        /// Metodo utilizado para ejecutar comando de división.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDividir(CLS_SolicitudInfo solicitudInfoSAT)
        {
            // Splits the request's range into two child requests through two calls to
            // ExecutePreparar, then marks this request Finalizado with the message "Solicitud
            // Dividida". The children share IdSolicitudUsuario with the parent, so the user
            // request is complete only when they also finish.
            DateTime fechaIni = new DateTime();
            DateTime fechaFin = new DateTime();
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.Finalizado;

                DateTime fromDate = solicitudInfoSAT.FechaInicial;
                DateTime toDate = solicitudInfoSAT.FechaFinal;
                TimeSpan tsDifference = toDate - fromDate;
                // Days counts whole days only. For example, 00:00 to 20:00 on the same date gives
                // 0 and takes the hours branch, while a 10-day span takes the days branch.
                int days = tsDifference.Days;
                if (days > 0)
                {
                    // Si hay dias suficientes se divide en dias la fecha.
                    if (days >= 2)
                    {
                        // Integer division: 10 days give 5 and 7 days give 3. A 1-day span keeps
                        // days at 1, so the first half covers only the hours beyond the whole day
                        // and the second half covers that whole day.
                        days = days / 2;
                    }
                    for (int i = 0; i <= 1; i++)
                    {

                        if (i == 0)
                        {
                            fechaIni = Convert.ToDateTime(fromDate.ToString("s"));
                            // The first half ends days before toDate. For a range from the 1st at
                            // 00:00 to the 11th at 00:00, days becomes 5 and the first half ends
                            // on the 6th at 00:00.
                            fechaFin = toDate.AddDays(-days);
                        }
                        else
                        {

                            // The second half starts one second after the first ends, the 6th at
                            // 00:00:01 in that example, truncated to whole seconds, and it runs to
                            // the original toDate.
                            fechaIni = Convert.ToDateTime(fechaFin.AddSeconds(1).ToString("s"));
                            fechaFin = toDate;
                        }
                        this.FechaInicialDateEdit = fechaIni;
                        this.FechaFinalDateEdit = fechaFin;
                        // Each call saves one child and writes its own control row. It also resets
                        // statusA to this request's status, which is the same value as before, and
                        // leaves statusN as Finalizado.
                        this.ExecutePreparar(solicitudInfoSAT);
                    }
                }
                else
                {
                    // De lo contrario se divide por horas.
                    double hours = tsDifference.TotalHours / 2;

                    for (int i = 0; i <= 1; i++)
                    {

                        if (i == 0)
                        {
                            fechaIni = Convert.ToDateTime(fromDate.ToString("s"));
                            fechaFin = toDate.AddHours(-hours);
                        }
                        else
                        {
                            // In this branch the second start keeps any fractional seconds,
                            // because there is no "s" round trip as in the day branch.
                            fechaIni = fechaFin.AddSeconds(1);
                            fechaFin = toDate;
                        }
                        this.FechaInicialDateEdit = fechaIni;
                        this.FechaFinalDateEdit = fechaFin;
                        this.ExecutePreparar(solicitudInfoSAT);
                    }
                }
                mensaje = "Solicitud Dividida";

            }
            catch (Exception ex)
            {
                // A failure after the first half has been saved leaves that child in place while
                // this request is marked Detenido.
                mensaje = ex.Message;
                this.statusN = CLS_EstatusInfo.valEstatus.Detenido;
            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Dividir,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = "Finalizado",
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = "",
                    mensaje = mensaje
                };
                // Se guarda el mensaje en la solicitud en caso de error
                solicitudInfoSAT.Mensaje = mensaje;
                // The request is saved as Finalizado, so the parent drops out of processing and
                // only its children continue.
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo utilizado para ejecutar comando de Verificado.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteVerificar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Clearing iVerificacion first keeps the result of an earlier request out of the
                // finally block, which saves the verification only when it is not null.
                this.iVerificacion = null;
                if (!GralConfigInfo.EsDemo)
                {
                    // Without a connection the request keeps its status and is verified on a
                    // later pass.
                    statusA = statusN = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                    if (!VerificarConeccionInternet())
                        return;

                    // Same static connection string as in ExecuteEnviar, set before each
                    // verification.
                    CLS_SATWSProcess.ConnectionString = this.ConnectionString;
                    // The call updates the request by ref, and the switch reads the
                    // EstatusAuditaNET it leaves there. The returned object carries the service
                    // message and code that the finally block stores.
                    this.iVerificacion = CLS_SATWSProcess.VerifyRequestWSSAT(ref solicitudInfoSAT);
                    switch (solicitudInfoSAT.EstatusAuditaNET)
                    {
                        // Terminada ends verification. From this status the route leads on to the
                        // download steps.
                        case CLS_SolicitudInfo.Estatus.Terminada:
                            statusN = CLS_EstatusInfo.valEstatus.Terminada;
                            mensaje = "Solicitud Terminada";
                            // Despues llamar al metodo para realizar descargas
                            break;
                        case CLS_SolicitudInfo.Estatus.EnProceso:
                            statusN = CLS_EstatusInfo.valEstatus.EnProceso;
                            mensaje = "La solicitud aun esta en proceso";
                            // A request still in process waits 1 s, then stays EnProceso and is
                            // checked again on a later pass.
                            Thread.Sleep(1000);
                            break;
                        case CLS_SolicitudInfo.Estatus.Rechazada:
                            statusN = CLS_EstatusInfo.valEstatus.Rechazada;
                            // A rejection stores the message from the verification result as the
                            // request message.
                            mensaje = iVerificacion.Mensaje;
                            break;
                        case CLS_SolicitudInfo.Estatus.Aceptada:
                            // Evaluacion del tiempo de vida de la solicitud aceptada
                            if ((DateTime.Now - solicitudInfoSAT.FechaSolicitud).TotalHours > hrsVida)
                            {
                                statusN = CLS_EstatusInfo.valEstatus.Vencida;
                                mensaje = "La solicitud se ha vencido";
                            }
                            else
                            {
                                // Within the age limit the request stays Aceptada. mensaje is not
                                // set in this case, so it keeps the text from the previous step.
                                statusN = CLS_EstatusInfo.valEstatus.Aceptada;
                            }

                            break;
                        default:
                            // Any other status throws with the service message, and the catch
                            // records Error.
                            throw new Exception(iVerificacion.Mensaje);
                    }

                }
                else
                {
                    // The demo switch tests the constant Terminada, so only its first case runs:
                    // the request gets a new GUID id and becomes Terminada.
                    statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);

                    switch (CLS_SolicitudInfo.Estatus.Terminada)
                    {
                        case CLS_SolicitudInfo.Estatus.Terminada:
                            statusN = CLS_EstatusInfo.valEstatus.Terminada;
                            mensaje = "Solicitud Terminada";
                            // Despues llamar al metodo para realizar descargas
                            solicitudInfoSAT.IdSolicitud = Guid.NewGuid().ToString();
                            break;
                        case CLS_SolicitudInfo.Estatus.EnProceso:
                            statusN = CLS_EstatusInfo.valEstatus.EnProceso;
                            mensaje = "La solicitud aun esta en proceso";
                            break;
                        case CLS_SolicitudInfo.Estatus.Rechazada:
                            statusN = CLS_EstatusInfo.valEstatus.Rechazada;
                            mensaje = solicitudInfoSAT.Mensaje;
                            break;
                        case CLS_SolicitudInfo.Estatus.Aceptada:
                            // Evaluacion del tiempo de vida de la solicitud aceptada
                            if ((DateTime.Now - solicitudInfoSAT.FechaSolicitud).TotalHours > hrsVida)
                            {
                                statusN = CLS_EstatusInfo.valEstatus.Vencida;
                                mensaje = solicitudInfoSAT.Mensaje;
                            }

                            break;
                        default:
                            throw new Exception("Solicitud No Contestada");
                    }
                    // The demo path pauses 1.5 s, in line with the pause after a demo send.
                    System.Threading.Thread.Sleep(1500);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unexpected status from the service, is recorded as
                // Error.
                statusN = CLS_EstatusInfo.valEstatus.Error;
                mensaje = ex.Message;
            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = controlsolicitudBAL.GetLastControlSolicitudInfowithEstatus(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud, CLS_EstatusInfo.valEstatus.EnProceso);
                // When the BAL finds a previous control row with EnProceso for this request, that
                // row is reused and only its intentos is raised, so a row holding 2 is saved with
                // 3 and keeps its old statuses and message. Otherwise a new row with intentos 1 is
                // written.
                if (control == null)
                {
                    control = new CLS_controlsolicitudInfo()
                    {
                        idsolicitud = solicitudInfoSAT.IdSolicitud,
                        idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                        accion = CLS_AccionInfo.Acciones.Verificar,
                        estatusA = statusA,
                        estatusN = statusN,
                        resultado = solicitudInfoSAT.CodEstatus,
                        Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                        intentos = 1,
                        encola = 0,
                        codigo = solicitudInfoSAT.CodEstatus,
                        mensaje = mensaje
                    };
                }
                else
                    control.intentos = control.intentos + 1;
                // Se guarda el mensaje en la solicitud en caso de error
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                // The control row is saved before the verification record and the request.
                controlsolicitudBAL.Save(control);
                // iVerificacion is cleared at the start of each call, so it only holds this
                // request's result; it stays null in demo mode and when there is no connection.
                if (iVerificacion != null)
                {
                    // A code other than 5000 from the service is copied onto the request together
                    // with the current message. A 5000 leaves CodEstatus and Mensaje on the
                    // request unchanged.
                    if (iVerificacion.CodEstatus != "5000")
                    {
                        solicitudInfoSAT.CodEstatus = iVerificacion.CodEstatus;
                        solicitudInfoSAT.Mensaje = mensaje;
                    }
                    VerificacionBAL.SaveVerificacionInfo(iVerificacion);
                }
                // The request is saved last, after the status, code and message above have been
                // applied, even when the connection check returned early.
                this.solicitudBAL.Save(solicitudInfoSAT);
            }
        }
        /// <summary>
        /// Metodo utilizado para ejecutar comando de intentar.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteReintentar(CLS_SolicitudInfo solicitudInfoSAT)
        {
        }
        /// <summary>
        /// Metodo para determinar que tipo de error es el que ha dado.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDeterminarError(CLS_SolicitudInfo solicitudInfoSAT)
        {
            // Decides what to do after a send error, using only CodEstatus.
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // 5002 and 5005 lead to PorDividir, the same codes ExecuteEnviar routes to a
                // split. Any other code, 5000 included, throws and ends as Detenido with the
                // message "Solicitud No Lograda".
                switch (solicitudInfoSAT.CodEstatus)
                {
                    case "5002":
                    case "5005":
                        statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                        mensaje = "Se ha dividido la solicitud";

                        break;
                    default:
                        throw new Exception("Solicitud No Lograda");
                }
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.Detenido;

            }
            finally
            {

                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.DeterminarError,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                // Status and message are both copied onto the request, so a user sees why it
                // stopped.
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para volver a enviar solicitudes para su división.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteIntentarNuevo(CLS_SolicitudInfo solicitudInfoSAT)
        {

            // Sends an expired request straight to PorDividir, so its range is split and requested
            // again as new children.
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                mensaje = "La solicitud se ha dividido";

            }
            catch
            {
                // The catch sets the same PorDividir, so the outcome does not depend on whether
                // the status conversion succeeded.
                statusN = CLS_EstatusInfo.valEstatus.PorDividir;
            }
            finally
            {
                // Definicion del registro para la bitácora de control.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.IntentarNuevo,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Pone la solicitud en cola de descarga
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecutePrepararDescarga(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Queues the request for download with no checks; the checks are made by
                // ExecuteEsperar.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.EnColaDescarga;
                mensaje = "Se esta preparando la descarga";

            }
            catch (Exception ex)
            {
                // On an exception statusN is not assigned, so the value left by the previous step
                // is what gets saved.
                mensaje = ex.Message;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.PrepararDescarga,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para evaluar el espacio disponible en disco
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteEsperar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            // Lets the download go ahead only when a network interface is up and the drive that
            // holds the download folder has free space.
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Only the local interface check is made here, not the HTTP probe done by
                // VerificarConeccionInternet.
                System.Boolean connect = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
                // Free space is checked on the drive of the download folder.
                System.IO.DriveInfo space = new System.IO.DriveInfo(Path.GetPathRoot(this.ImportacionCFDIBAL.FixPath(GralConfigInfo.DownloadZipPath)));

                // The DriveInfo is built before this check, so an invalid download path throws
                // even without a network and ends as DescargaFallida.
                if (connect)
                {

                    // AvailableFreeSpace is in bytes, so this threshold is 1000 bytes on that drive.
                    if (space.AvailableFreeSpace > 1000)
                    {
                        // Both checks passed, so the request moves to PorDescargar.
                        statusN = CLS_EstatusInfo.valEstatus.PorDescargar;
                    }
                    else
                    {
                        // Code 1002 marks a lack of disk space and 1001 a missing network.
                        // ExecuteDeterminarFalla and the extraction and import failure steps read
                        // these two codes from the last control row to decide whether the cause
                        // was the environment.
                        solicitudInfoSAT.CodEstatus = "1002";
                        throw new Exception("No hay suficiente espacio disponible en memoria");

                    }
                }
                else
                {
                    solicitudInfoSAT.CodEstatus = "1001";
                    throw new Exception("Conexion a intenet no disponible");

                }

            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                // Both failures end as DescargaFallida, carrying the code set just before the
                // throw.
                statusN = CLS_EstatusInfo.valEstatus.DescargaFallida;
            }

            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Esperar,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                // The message is copied onto the request only when the code is not 5000, so after
                // a clean check the request keeps the message from an earlier step.
                if (solicitudInfoSAT.CodEstatus != "5000")
                {
                    solicitudInfoSAT.Mensaje = mensaje;
                }
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para descargar los archivos 
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDescargar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Only marks the request Descargando; the files are fetched later by
                // ExecuteValidarAvance.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.Descargando;
                mensaje = "En proceso de descarga";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.DescargaFallida;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Descargar,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para Descargar los paquetes ZIP 
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteValidarAvance(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Log with one argument also makes this text the ServerZero feedback, and the next
                // line replaces it with a shorter text.
                this.Log(string.Format("INICIA DESCARGA   : {0} | {1}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud));
                _ServerZeroFeedBack = "Descargando Paquetes de solicitud " + solicitudInfoSAT.IdSolicitud;
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Without a connection the download fails with code 1001, which DeterminarFalla
                // reads to queue the download again.
                if (!VerificarConeccionInternet())
                {
                    // Code 1001 is the code that ExecuteDeterminarFalla reads back from the last
                    // control row to put the download back in the queue.
                    solicitudInfoSAT.CodEstatus = "1001";
                    throw new Exception("Conexion a intenet no disponible");
                }

                if (!this.GralConfigInfo.EsDemo)
                {
                    // The download BAL returns the resulting status directly, and that status
                    // becomes statusN.
                    CLS_DescargaCFDI_BAL DownloadBAL = new CLS_DescargaCFDI_BAL();

                    // In multi-company mode this engine's connection string is used. Otherwise the
                    // global CONN_STRING_BOOK from the PROCNASA configuration is used.
                    if (Global.Funciones.EsMultiEmpresa())
                    {
                        this.statusN = DownloadBAL.StartProcessDowloadAutomatic(solicitudInfoSAT, this.ConnectionString);
                    }
                    else
                    {
                        this.statusN = DownloadBAL.StartProcessDowloadAutomatic(solicitudInfoSAT, PROCNASA.GLOBAL.CONFIG.CONN_STRING_BOOK);
                    }
                    // On Descargada only the request message is updated. mensaje is left as the
                    // previous step set it and goes into the control row as it is.
                    if (statusN == CLS_EstatusInfo.valEstatus.Descargada)
                    {
                        solicitudInfoSAT.Mensaje = "Descargando Paquetes";
                    }
                }
                else
                {
                    string PathDonwload = string.Empty;
                    this.envioSolicitudUsuario.ExecutionPath = System.Windows.Forms.Application.StartupPath;
                    DataTable dtConfig = new DataTable();
                    System.Threading.Thread.Sleep(100);
                    // DownloadConfig runs before LoadFileConfig, and LoadFileConfig returns the
                    // table used to find the URL for this range.
                    this.envioSolicitudUsuario.DownloadConfig();
                    dtConfig = this.envioSolicitudUsuario.LoadFileConfig();
                    DataRow[] rwConf;
                    int intVar;

                    // A DownloadZipPath without ":\" counts as relative and is placed under the
                    // startup folder. "Zips" becomes the startup folder plus
                    // Zips\Metadatos\Importacion xml\FacturasEmitidas\XML\<IdSolicitud>, while
                    // "D:\Zips" is used as it is.
                    intVar = this.GralConfigInfo.DownloadZipPath.IndexOf(":\\");

                    if (dtConfig != null && dtConfig.Rows.Count > 0)
                    {
                        // The filter keeps configuration rows whose range covers the request's
                        // range, with the dates written into the filter text. The first match
                        // supplies UrlXmls. With no match, rwConf[0] throws
                        // IndexOutOfRangeException, which ends as DescargaFallida.
                        rwConf = dtConfig.Select("FechaInicial<='" + solicitudInfoSAT.FechaInicial + "' AND " + "FechaFinal >= '" + solicitudInfoSAT.FechaFinal + "'");

                        if (intVar < 0)
                        {
                            PathDonwload = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, this.GralConfigInfo.DownloadZipPath, "Metadatos\\Importacion xml\\FacturasEmitidas\\XML\\" + solicitudInfoSAT.IdSolicitud);
                        }
                        else
                        {
                            PathDonwload = System.IO.Path.Combine(this.GralConfigInfo.DownloadZipPath, "Metadatos\\Importacion xml\\FacturasEmitidas\\XML\\" + solicitudInfoSAT.IdSolicitud);
                        }
                        // The package is saved as <IdSolicitud>.zip in that folder, which is where
                        // the demo extraction step looks for it.
                        this.envioSolicitudUsuario.DownloadFile(rwConf[0]["UrlXmls"].ToString(), PathDonwload, solicitudInfoSAT.IdSolicitud + ".zip");

                        this.statusN = CLS_EstatusInfo.valEstatus.Descargada;
                        if (statusN == CLS_EstatusInfo.valEstatus.Descargada)
                        {
                            solicitudInfoSAT.Mensaje = "Descargando Paquetes";
                        }
                    }
                    else
                    {
                        // An empty or missing configuration table ends the demo download as
                        // DescargaFallida.
                        throw new Exception("No se encontro la ruta de descarga");
                    }


                }
                this.Log(string.Format("FINALIZA DESCARGA : {0} | {1}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud));
            }
            catch (Exception ex)
            {
                // Failures are logged with feedback on, so the failure line becomes the ServerZero
                // feedback. CodEstatus keeps 1001 only when the connection check was what failed.
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.DescargaFallida;
                this.Log(string.Format("FALLA DESCARGA    : {0} | {1} | {2}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud, ex.Message));

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.ValidarAvance,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                // The download status is saved even when the download failed, so the route can
                // send the request to ExecuteDeterminarFalla next.
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para determinar la falla de una descarga
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDeterminarFalla(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Chooses the outcome of a failed download from the estatusA of the last control
                // row. EnColaDescarga goes to the age check, Descargando goes to the attempt count
                // and code check, and any other value leaves statusN as the previous step set it.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                CLS_controlsolicitudInfo control = controlsolicitudBAL.GetLastControlSolicitudInfo(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud);
                if (control.estatusA == CLS_EstatusInfo.valEstatus.EnColaDescarga)
                {
                    // Evaluacion del tiempo de vida de la solicitud aceptada
                    if ((DateTime.Now - solicitudInfoSAT.FechaSolicitud).TotalHours > hrsVida)
                    {
                        statusN = CLS_EstatusInfo.valEstatus.Vencida;
                        mensaje = "La solicitud se ha vencido";
                    }
                    else
                    {
                        statusN = CLS_EstatusInfo.valEstatus.EnColaDescarga;
                        mensaje = "Reintentando descargar";
                    }
                }
                else if (control.estatusA == CLS_EstatusInfo.valEstatus.Descargando)
                {
                    // Se evalua cuantas veces se ha intentado la descarga
                    if (controlsolicitudBAL.GetCantidadDeIntentos(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud, control.estatusA) <= 2)
                    {
                        //Si regreso algun error en descarga, entonces reintenta, si no marca que la solicitud no se logro
                        if (control.codigo == "1001" || control.codigo == "1002")
                        {
                            statusN = CLS_EstatusInfo.valEstatus.EnColaDescarga;
                            mensaje = "Reintentando descargar";
                        }
                        else
                        // Se codigo de estatus es 5007, 5004 o 5008 se debe marcar como no logrado e intentar de nuevo
                        if (control.codigo == "5007" || control.codigo == "5004" || control.codigo == "5008")
                        {
                            statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                            mensaje = "La solicitud se ha dividido";
                        }
                    }
                    else
                    {
                        statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                        mensaje = "La solicitud se ha dividido";
                    }
                }
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                // Any exception, for example when no last control row is found and the reads above
                // dereference null, ends as DetenidoPorSAT.
                statusN = CLS_EstatusInfo.valEstatus.DetenidoPorSAT;
            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.DeterminarFalla,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }

        }
        /// <summary>
        /// Metodo para reintentar la descarga de los paquetes ZIP 
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteReintentarDescarga(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Puts the download back in the queue. The try and the catch both produce
                // EnColaDescarga.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.EnColaDescarga;
                mensaje = "Reintentando la descarga";
            }
            catch (Exception ex)
            {
                statusN = CLS_EstatusInfo.valEstatus.EnColaDescarga;
                mensaje = ex.Message;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.ReintentarDescarga,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para cancelar la operacion con el estatus precedente.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDetener(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // The SAT request ends as Finalizado with the message "No se pudo completar la
                // solicitud".
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.Finalizado;
                mensaje = "No se pudo completar la solicitud";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_SolicitudUsuario_Info info = solicitudUsuarioBAL.getSolicitudUsuarioInfobyId(solicitudInfoSAT.IdSolicitudUsuario);
                // The user request is marked Detenido in the finally block, so it is updated even
                // if setting the statuses threw. A failed lookup, though, throws out of this
                // method.
                info.EstatusSolicitud = CLS_SolicitudUsuario_Info.Estatus_Solicitud.Detenido;
                this.solicitudUsuarioBAL.Save(info);
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Detener,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para marcar paquetes como listos para extraer 
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteMarcarDescargada(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Marks the packages as downloaded and queues them for extraction as PorExtraer.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.PorExtraer;
                mensaje = "Paquetes descargados";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.ExtraccionFallida;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.MarcarDescargada,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para extraer paquetes ZIP en XMLs
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteExtraer(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Only marks the request Extrayendo; the extraction itself is done by
                // ExecuteValidarAvanceExtraccion.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.Extrayendo;
                mensaje = "En proceso de extraccion";

            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.ExtraccionFallida;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Extraer,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para extraer los paquetes ZIP 
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteValidarAvanceExtraccion(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Log with feedback on; outside demo mode the next lines replace the feedback with
                // the extraction text.
                this.Log(string.Format("INICIA EXTRACCION    : {0} | {1}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud));
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                if (!this.GralConfigInfo.EsDemo)
                {
                    _ServerZeroFeedBack = "Extrayando Paquetes de solicitud " + solicitudInfoSAT.IdSolicitud;
                    // A new import BAL is created here, and the connection string is passed to
                    // ExtractionStartProcess rather than set on its property.
                    CLS_ImportacionCFDI_BAL ImportacionBAL = new CLS_ImportacionCFDI_BAL();
                    // The returned status becomes statusN. The message is set only when it is
                    // Extraido; otherwise mensaje keeps its previous text.
                    statusN = ImportacionBAL.ExtractionStartProcess(solicitudInfoSAT, this.ConnectionString);
                    if (statusN == CLS_EstatusInfo.valEstatus.Extraido)
                    {
                        mensaje = "Extrayendo paquetes";
                        solicitudInfoSAT.Mensaje = mensaje;
                    }
                }
                else
                {

                    string PathDonwload = string.Empty;
                    envioSolicitudUsuario.ExecutionPath = AppDomain.CurrentDomain.BaseDirectory;
                    DataTable dtConfig = new DataTable();
                    System.Threading.Thread.Sleep(100);
                    dtConfig = envioSolicitudUsuario.LoadFileConfig();
                    DataRow[] rwConf;

                    if (dtConfig != null && dtConfig.Rows.Count > 0)
                    {
                        rwConf = dtConfig.Select("FechaInicial<='" + solicitudInfoSAT.FechaInicial + "' AND " + "FechaFinal >= '" + solicitudInfoSAT.FechaFinal + "'");

                        // Same rule for relative and absolute paths as in the demo download step,
                        // so the zip is found in the folder where that step saved it.
                        int intVar = GralConfigInfo.DownloadZipPath.IndexOf(":\\");
                        if (intVar < 0)
                        {
                            PathDonwload = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, GralConfigInfo.DownloadZipPath, "Metadatos\\Importacion xml\\FacturasEmitidas\\XML\\" + solicitudInfoSAT.IdSolicitud);
                        }
                        else
                        {
                            PathDonwload = System.IO.Path.Combine(GralConfigInfo.DownloadZipPath, "Metadatos\\Importacion xml\\FacturasEmitidas\\XML\\" + solicitudInfoSAT.IdSolicitud);
                        }
                        // Extracts <IdSolicitud>.zip from that folder.
                        envioSolicitudUsuario.ExtractFiles(Path.Combine(PathDonwload, solicitudInfoSAT.IdSolicitud + ".zip"), solicitudInfoSAT.IdSolicitud + ".zip");
                        statusN = CLS_EstatusInfo.valEstatus.Extraido;
                        if (statusN == CLS_EstatusInfo.valEstatus.Extraido)
                        {
                            mensaje = "Extrayendo paquetes";
                            solicitudInfoSAT.Mensaje = mensaje;
                        }
                    }
                    else
                    {
                        throw new Exception("No se encontro la ruta de descarga");
                    }
                }
                this.Log(string.Format("FINALIZA EXTRACCION  : {0} | {1}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud));
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                // Code 1003 marks an extraction failure. ExecuteDeterminarFallaExtraccion treats
                // any code other than 1001 and 1002 as an incomplete package.
                solicitudInfoSAT.CodEstatus = "1003";
                statusN = CLS_EstatusInfo.valEstatus.ExtraccionFallida;
                this.Log(string.Format("FALLA EXTRACCION  : {0} | {1} | {2}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud, ex.Message));

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.ValidarAvanceExtraccion,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para determinar que tipo de error es y si es posible volver a intentar extraer
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDeterminarFallaExtraccion(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Counts attempts with status Extrayendo: a count of 0 to 2 is examined by code,
                // and 3 or more splits the request as PorDividir.
                if (controlsolicitudBAL.GetCantidadDeIntentos(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud, CLS_EstatusInfo.valEstatus.Extrayendo) <= 2)
                {
                    CLS_controlsolicitudInfo control = controlsolicitudBAL.GetLastControlSolicitudInfo(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud);
                    // 1001 or 1002 on the last control row mean an environment problem (network or
                    // space). Any other code, such as 1003, is treated as an incomplete package.
                    if (control.codigo == "1001" || control.codigo == "1002")
                    {
                        statusN = CLS_EstatusInfo.valEstatus.ExtraccionDetenidaPorEntorno;
                        mensaje = "Detenido por Falta de Espacio o Conexion de Red";
                    }
                    else
                    {
                        statusN = CLS_EstatusInfo.valEstatus.PaqueteIcompleto;
                        mensaje = "Paquete incompleto";
                    }
                }
                else
                {
                    statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                    mensaje = "Diviendo solicitud";
                }
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.DetenidoPorSAT;
            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.DeterminarFallaExtraccion,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para reintentar de nuevo una extraccion
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteReintentarExtraccion(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Sends the request back to PorExtraer so extraction runs again.
                statusN = CLS_EstatusInfo.valEstatus.PorExtraer;
                mensaje = "Reintentando descarga";
            }
            catch (Exception ex)
            {
                statusN = CLS_EstatusInfo.valEstatus.Detenido;
                mensaje = ex.Message;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.ReintentarExtraccion,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para marcar que los paquetes ya han sido extraidos
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteMarcarExtraido(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Marks the packages as extracted and queues them for import as PorImportar.
                statusN = CLS_EstatusInfo.valEstatus.PorImportar;
                mensaje = "Paquete extraido";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.ExtraccionFallida;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.MarcarExtraido,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para marcar la solicitud en proceso de importacion
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteImportar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Only marks the request Importando; the import itself is done by
                // ExecuteValidarImportancion.
                statusN = CLS_EstatusInfo.valEstatus.Importando;
                mensaje = "Por importar paquetes en AuditaNET";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.ImportacionFallida;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Importar,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para importar los comprobantes de los paquetes
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteValidarImportancion(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                this.Log(string.Format("INICIA IMPORTACION   : {0} | {1}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud));
                _ServerZeroFeedBack = "Importando comprobantes de solicitud " + solicitudInfoSAT.IdSolicitud;
                string ImportPath = string.Empty;
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                if (!this.GralConfigInfo.EsDemo)
                {
                    // The import folder is DownloadZipPath joined with the SAT request id and
                    // passed through FixPath, so D:\Zips with id abc gives D:\Zips\abc before
                    // FixPath.
                    ImportPath = this.ImportacionCFDIBAL.FixPath(Path.Combine(GralConfigInfo.DownloadZipPath, solicitudInfoSAT.IdSolicitud));
                    // The returned status becomes statusN. Only Importada sets the message; any
                    // other status keeps the previous mensaje.
                    this.statusN = this.ImportacionCFDIBAL.ImportacionStartProcess(solicitudInfoSAT, ImportPath);
                    if (statusN == CLS_EstatusInfo.valEstatus.Importada)
                    {
                        mensaje = "Importando paquetes en AuditaNET";
                        solicitudInfoSAT.Mensaje = mensaje;
                    }
                }
                else
                {
                    string PathDonwload = string.Empty;

                    int intVar = GralConfigInfo.DownloadZipPath.IndexOf(":\\");
                    if (intVar < 0)
                    {
                        PathDonwload = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, GralConfigInfo.DownloadZipPath, "Metadatos\\Importacion xml\\FacturasEmitidas\\XML\\" + solicitudInfoSAT.IdSolicitud);
                    }
                    else
                    {
                        PathDonwload = System.IO.Path.Combine(GralConfigInfo.DownloadZipPath, "Metadatos\\Importacion xml\\FacturasEmitidas\\XML\\" + solicitudInfoSAT.IdSolicitud);
                    }
                    System.Threading.Thread.Sleep(100);
                    // The demo import reads from the same folder where the demo steps saved and
                    // extracted the zip.
                    this.statusN = this.ImportacionCFDIBAL.ImportacionStartProcess(solicitudInfoSAT, PathDonwload);
                    if (statusN == CLS_EstatusInfo.valEstatus.Importada)
                    {
                        mensaje = "Importando paquetes en AuditaNET";
                        solicitudInfoSAT.Mensaje = mensaje;
                    }
                }
                // Code 5000 is set after any import that did not throw, even when the returned
                // status is not Importada. On failure CodEstatus is left as it was.
                solicitudInfoSAT.CodEstatus = "5000";
                this.Log(string.Format("FINALIZA IMPORTACION : {0} | {1}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud));
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                // A thrown import ends as ImportacionFallida, and the failure text becomes the
                // ServerZero feedback through Log.
                statusN = CLS_EstatusInfo.valEstatus.ImportacionFallida;
                this.Log(string.Format("FALLA IMPORTACION : {0} | {1} | {2}", solicitudInfoSAT.Id, solicitudInfoSAT.IdSolicitud, ex.Message));

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.ValidarImportacion,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 1,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para determinar que tipo de error es y si es posible volver a intentar importar
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteDeterminarFallaImportacion(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Counts attempts with status Importando: a count of 0 to 2 is examined by code,
                // and 3 or more splits the request.
                if (controlsolicitudBAL.GetCantidadDeIntentos(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud, CLS_EstatusInfo.valEstatus.Importando) <= 2)
                {
                    CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo();
                    control = controlsolicitudBAL.GetLastControlSolicitudInfo(solicitudInfoSAT.IdSolicitudUsuario, solicitudInfoSAT.IdSolicitud);
                    // 1001 or 1002 on the last control row mean an environment problem. Otherwise
                    // the request becomes PaqueteIcompleto with code 1005.
                    if (control.codigo == "1001" || control.codigo == "1002")
                    {
                        statusN = CLS_EstatusInfo.valEstatus.ImportacionDetenidaPorEntorno;
                        mensaje = "Detenido por Falta de Espacio o Conexion de Red";
                    }
                    else
                    {
                        statusN = CLS_EstatusInfo.valEstatus.PaqueteIcompleto;
                        solicitudInfoSAT.CodEstatus = "1005";
                        mensaje = "Paquete Incompleto";
                    }
                }
                else
                {
                    statusN = CLS_EstatusInfo.valEstatus.PorDividir;
                    // Code 1006 marks a request that is split after too many failed imports.
                    solicitudInfoSAT.CodEstatus = "1006";
                    mensaje = "Solicitud Nueva";
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a missing control row, stops the request with the message
                // prefixed by "Detenido por".
                statusN = CLS_EstatusInfo.valEstatus.Detenido;
                mensaje = "Detenido por " + ex.Message;
            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.DeterminarFallaImportacion,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para reintentar de nuevo una importacion
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteReintentarImportacion(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // Sends the request back to PorImportar so the import runs again.
                statusN = CLS_EstatusInfo.valEstatus.PorImportar;
                mensaje = "Reintentando importacion";
            }
            catch (Exception ex)
            {
                statusN = CLS_EstatusInfo.valEstatus.Detenido;
                mensaje = ex.Message;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.ReintentarImportacion,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para marcar que los paquetes ya han sido importados
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteMarcarImportado(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                // aFinalizar is the status that ExecuteTerminar looks for to report a successful
                // finish.
                statusN = CLS_EstatusInfo.valEstatus.aFinalizar;
                mensaje = "Paquetes importados";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.ImportacionFallida;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.MarcarImportado,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                solicitudBAL.Save(solicitudInfoSAT);
                controlsolicitudBAL.Save(control);
            }
        }
        /// <summary>
        /// Metodo para Terminar y marcar como finalizada la solicitud 
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteTerminar(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // Every path ends as Finalizado, and only the message depends on how the request
                // got here.
                statusA = ConvertToEstatusAuditaNet(solicitudInfoSAT.EstatusAuditaNET);
                statusN = CLS_EstatusInfo.valEstatus.Finalizado;
                // This reads the request's stored status before the finally block overwrites it.
                // Anything other than aFinalizar, for example a Vencida request routed here, is
                // reported as finished by an error.
                if (solicitudInfoSAT.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.aFinalizar)
                {
                    mensaje = "Solicitud finalizada por un error";
                }
                else
                {
                    mensaje = "Solicitud finalizada correctamente";
                }
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
                statusN = CLS_EstatusInfo.valEstatus.Finalizado;

            }
            finally
            {
                //Verificacion del estatus de todas las solicitudes para ver si terminar con el codigo
                CLS_SolicitudUsuario_Info info = solicitudUsuarioBAL.getSolicitudUsuarioInfobyId(solicitudInfoSAT.IdSolicitudUsuario);
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo()
                {
                    idsolicitud = solicitudInfoSAT.IdSolicitud,
                    idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    accion = CLS_AccionInfo.Acciones.Terminar,
                    estatusA = statusA,
                    estatusN = statusN,
                    resultado = solicitudInfoSAT.CodEstatus,
                    Fecha = Convert.ToDateTime(DateTime.Now.ToString("s")),
                    intentos = 0,
                    encola = 0,
                    codigo = solicitudInfoSAT.CodEstatus,
                    mensaje = mensaje
                };
                solicitudInfoSAT.EstatusAuditaNET = ConvertToEstatusSolicitudInfoSAT(statusN);
                solicitudInfoSAT.Mensaje = mensaje;
                // Set only on the local copy, which is saved only when no other request of this
                // user request is left unfinished.
                info.EstatusSolicitud = CLS_SolicitudUsuario_Info.Estatus_Solicitud.Completado;
                controlsolicitudBAL.Save(control);
                // The count below runs after this save, so it is taken with this request already
                // stored as Finalizado.
                solicitudBAL.Save(solicitudInfoSAT);
                // Reaching 0 means every request of the user request has finished. If a split made
                // two children, the user request completes only when the second of them
                // terminates.
                if (this.solicitudBAL.GetSolicitudesNoFinalizadas(solicitudInfoSAT.IdSolicitudUsuario)==0)
                {
                    // The user request's control rows are removed before it is saved as
                    // Completado.
                    controlsolicitudBAL.EliminarRegistro(solicitudInfoSAT.IdSolicitudUsuario);
                    this.solicitudUsuarioBAL.Save(info);
                }
            }
        }
        /// <summary>
        /// Metodo para cancelar la operacion con el estatus precedente.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        public void ExecuteMarcarDetenido(CLS_SolicitudInfo solicitudInfoSAT)
        {
            // Marks the SAT request Finalizado and its user request Detenido. statusA and statusN
            // are not assigned here, so they still hold the values left by the previous step.
            CLS_SolicitudUsuario_Info info = new CLS_SolicitudUsuario_Info();

            try
            {
                //Verificacion del estatus de todas las solicitudes para ver si terminar con el codigo
                info = solicitudUsuarioBAL.getSolicitudUsuarioInfobyId(solicitudInfoSAT.IdSolicitudUsuario);
                info.EstatusSolicitud = CLS_SolicitudUsuario_Info.Estatus_Solicitud.Detenido;

                // The status is set on the request directly, with no conversion of statusN as the
                // other steps do.
                solicitudInfoSAT.EstatusAuditaNET = CLS_SolicitudInfo.Estatus.Finalizado;
                mensaje = "No se completo la solicitud";
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;

            }
            finally
            {
                // Definición del registro en bitácora de control de proceso.
                CLS_controlsolicitudInfo control = new CLS_controlsolicitudInfo();
                control.idsolicitud = solicitudInfoSAT.IdSolicitud;
                control.idSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario;
                control.accion = CLS_AccionInfo.Acciones.Terminar;
                control.estatusA = statusA;
                control.estatusN = statusN;
                control.resultado = solicitudInfoSAT.CodEstatus;
                control.Fecha = Convert.ToDateTime(DateTime.Now.ToString("s"));
                control.intentos = 0;
                control.encola = 0;
                control.codigo = solicitudInfoSAT.CodEstatus;
                control.mensaje = mensaje;
                solicitudInfoSAT.Mensaje = mensaje;
                this.solicitudUsuarioBAL.Save(info);
                this.solicitudBAL.Save(solicitudInfoSAT);
            }
        }
        /// <summary>
        /// Este método es solo para clasificar la transformacion del estatus de una actividad a la otra.
        /// </summary>
        /// <param name="estatus"></param>
        /// <returns></returns>
        public CLS_SolicitudInfo.Estatus ConvertToEstatusSolicitudInfoSAT(CLS_EstatusInfo.valEstatus estatusAuditaNet)
        {
            // Maps each value to the member of the same name. A value with no case, such as
            // Recuperacion, hits the default throw and the catch returns Desconocido.
            try
            {
                switch (estatusAuditaNet)
                {
                    case CLS_EstatusInfo.valEstatus.Nueva:
                        return CLS_SolicitudInfo.Estatus.Nueva;

                    case CLS_EstatusInfo.valEstatus.Aceptada:
                        return CLS_SolicitudInfo.Estatus.Aceptada;

                    case CLS_EstatusInfo.valEstatus.EnProceso:
                        return CLS_SolicitudInfo.Estatus.EnProceso;

                    case CLS_EstatusInfo.valEstatus.Terminada:
                        return CLS_SolicitudInfo.Estatus.Terminada;

                    case CLS_EstatusInfo.valEstatus.Error:
                        return CLS_SolicitudInfo.Estatus.Error;

                    case CLS_EstatusInfo.valEstatus.Rechazada:
                        return CLS_SolicitudInfo.Estatus.Rechazada;


                    case CLS_EstatusInfo.valEstatus.Vencida:
                        return CLS_SolicitudInfo.Estatus.Vencida;


                    case CLS_EstatusInfo.valEstatus.Descargando:
                        return CLS_SolicitudInfo.Estatus.Descargando;

                    case CLS_EstatusInfo.valEstatus.Extrayendo:
                        return CLS_SolicitudInfo.Estatus.Extrayendo;

                    case CLS_EstatusInfo.valEstatus.Importando:
                        return CLS_SolicitudInfo.Estatus.Importando;

                    case CLS_EstatusInfo.valEstatus.EsperaDescarga:
                        return CLS_SolicitudInfo.Estatus.EsperaDescarga;

                    case CLS_EstatusInfo.valEstatus.Importada:
                        return CLS_SolicitudInfo.Estatus.Importada;

                    case CLS_EstatusInfo.valEstatus.DescargaFallida:
                        return CLS_SolicitudInfo.Estatus.DescargaFallida;

                    case CLS_EstatusInfo.valEstatus.ExtraccionFallida:
                        return CLS_SolicitudInfo.Estatus.ExtraccionFallida;

                    case CLS_EstatusInfo.valEstatus.ImportacionFallida:
                        return CLS_SolicitudInfo.Estatus.ImportacionFallida;

                    case CLS_EstatusInfo.valEstatus.Descargada:
                        return CLS_SolicitudInfo.Estatus.Descargada;

                    case CLS_EstatusInfo.valEstatus.NoRespondida:
                        return CLS_SolicitudInfo.Estatus.NoRespondida;

                    case CLS_EstatusInfo.valEstatus.Finalizado:
                        return CLS_SolicitudInfo.Estatus.Finalizado;

                    case CLS_EstatusInfo.valEstatus.PorExtraer:
                        return CLS_SolicitudInfo.Estatus.PorExtraer;

                    case CLS_EstatusInfo.valEstatus.PorImportar:
                        return CLS_SolicitudInfo.Estatus.PorImportar;

                    case CLS_EstatusInfo.valEstatus.DetenidoPorEntorno:
                        return CLS_SolicitudInfo.Estatus.DetenidoPorEntorno;

                    case CLS_EstatusInfo.valEstatus.DetenidoPorSAT:
                        return CLS_SolicitudInfo.Estatus.DetenidoPorSAT;

                    case CLS_EstatusInfo.valEstatus.Detenido:
                        return CLS_SolicitudInfo.Estatus.Detenido;

                    case CLS_EstatusInfo.valEstatus.NoLogrado:
                        return CLS_SolicitudInfo.Estatus.NoLogrado;

                    case CLS_EstatusInfo.valEstatus.PorDividir:
                        return CLS_SolicitudInfo.Estatus.PorDividir;

                    case CLS_EstatusInfo.valEstatus.Desconocido:
                        return CLS_SolicitudInfo.Estatus.Desconocido;

                    case CLS_EstatusInfo.valEstatus.EnColaDescarga:
                        return CLS_SolicitudInfo.Estatus.EnColaDescarga;

                    case CLS_EstatusInfo.valEstatus.PorDescargar:
                        return CLS_SolicitudInfo.Estatus.PorDescargar;

                    case CLS_EstatusInfo.valEstatus.Extraido:
                        return CLS_SolicitudInfo.Estatus.Extraido;

                    case CLS_EstatusInfo.valEstatus.PaqueteIcompleto:
                        return CLS_SolicitudInfo.Estatus.PaqueteIcompleto;

                    case CLS_EstatusInfo.valEstatus.ImportacionDetenidaPorEntorno:
                        return CLS_SolicitudInfo.Estatus.ImportacionDetenidaPorEntorno;

                    case CLS_EstatusInfo.valEstatus.ExtraccionDetenidaPorEntorno:
                        return CLS_SolicitudInfo.Estatus.ExtraccionDetenidaPorEntorno;

                    case CLS_EstatusInfo.valEstatus.aFinalizar:
                        return CLS_SolicitudInfo.Estatus.aFinalizar;

                    default:
                        // The throw only feeds the catch below, so callers never see an exception
                        // from this method.
                        throw new Exception("El estatus no es valido.");
                }
            }
            catch
            {
                return CLS_SolicitudInfo.Estatus.Desconocido;
            }
        }
        /// <summary>
        /// Este método es solo para clasificar la transformacion del estatus de una actividad a la otra.
        /// </summary>
        /// <param name="estatus"></param>
        /// <returns></returns>
        public CLS_EstatusInfo.valEstatus ConvertToEstatusAuditaNet(CLS_SolicitudInfo.Estatus estatus)
        {
            // Inverse of ConvertToEstatusSolicitudInfoSAT, but it also maps Recuperacion. A
            // request read as Recuperacion converts here, yet a step that wrote that status back
            // would store Desconocido.
            try
            {
                switch (estatus)
                {
                    case CLS_SolicitudInfo.Estatus.Nueva:
                        return CLS_EstatusInfo.valEstatus.Nueva;

                    case CLS_SolicitudInfo.Estatus.Aceptada:
                        return CLS_EstatusInfo.valEstatus.Aceptada;

                    case CLS_SolicitudInfo.Estatus.EnProceso:
                        return CLS_EstatusInfo.valEstatus.EnProceso;

                    case CLS_SolicitudInfo.Estatus.Terminada:
                        return CLS_EstatusInfo.valEstatus.Terminada;

                    case CLS_SolicitudInfo.Estatus.Error:
                        return CLS_EstatusInfo.valEstatus.Error;

                    case CLS_SolicitudInfo.Estatus.Rechazada:
                        return CLS_EstatusInfo.valEstatus.Rechazada;


                    case CLS_SolicitudInfo.Estatus.Vencida:
                        return CLS_EstatusInfo.valEstatus.Vencida;


                    case CLS_SolicitudInfo.Estatus.Descargando:
                        return CLS_EstatusInfo.valEstatus.Descargando;

                    case CLS_SolicitudInfo.Estatus.Extrayendo:
                        return CLS_EstatusInfo.valEstatus.Extrayendo;

                    case CLS_SolicitudInfo.Estatus.Importando:
                        return CLS_EstatusInfo.valEstatus.Importando;

                    case CLS_SolicitudInfo.Estatus.EsperaDescarga:
                        return CLS_EstatusInfo.valEstatus.EsperaDescarga;

                    case CLS_SolicitudInfo.Estatus.Importada:
                        return CLS_EstatusInfo.valEstatus.Importada;

                    case CLS_SolicitudInfo.Estatus.DescargaFallida:
                        return CLS_EstatusInfo.valEstatus.DescargaFallida;

                    case CLS_SolicitudInfo.Estatus.ExtraccionFallida:
                        return CLS_EstatusInfo.valEstatus.ExtraccionFallida;

                    case CLS_SolicitudInfo.Estatus.ImportacionFallida:
                        return CLS_EstatusInfo.valEstatus.ImportacionFallida;

                    case CLS_SolicitudInfo.Estatus.Recuperacion:
                        return CLS_EstatusInfo.valEstatus.Recuperacion;

                    case CLS_SolicitudInfo.Estatus.Descargada:
                        return CLS_EstatusInfo.valEstatus.Descargada;

                    case CLS_SolicitudInfo.Estatus.NoRespondida:
                        return CLS_EstatusInfo.valEstatus.NoRespondida;

                    case CLS_SolicitudInfo.Estatus.Finalizado:
                        return CLS_EstatusInfo.valEstatus.Finalizado;

                    case CLS_SolicitudInfo.Estatus.PorExtraer:
                        return CLS_EstatusInfo.valEstatus.PorExtraer;

                    case CLS_SolicitudInfo.Estatus.PorImportar:
                        return CLS_EstatusInfo.valEstatus.PorImportar;

                    case CLS_SolicitudInfo.Estatus.DetenidoPorEntorno:
                        return CLS_EstatusInfo.valEstatus.DetenidoPorEntorno;

                    case CLS_SolicitudInfo.Estatus.DetenidoPorSAT:
                        return CLS_EstatusInfo.valEstatus.DetenidoPorSAT;

                    case CLS_SolicitudInfo.Estatus.Detenido:
                        return CLS_EstatusInfo.valEstatus.Detenido;

                    case CLS_SolicitudInfo.Estatus.NoLogrado:
                        return CLS_EstatusInfo.valEstatus.NoLogrado;

                    case CLS_SolicitudInfo.Estatus.PorDividir:
                        return CLS_EstatusInfo.valEstatus.PorDividir;

                    case CLS_SolicitudInfo.Estatus.Desconocido:
                        return CLS_EstatusInfo.valEstatus.Desconocido;

                    case CLS_SolicitudInfo.Estatus.EnColaDescarga:
                        return CLS_EstatusInfo.valEstatus.EnColaDescarga;

                    case CLS_SolicitudInfo.Estatus.PorDescargar:
                        return CLS_EstatusInfo.valEstatus.PorDescargar;

                    case CLS_SolicitudInfo.Estatus.Extraido:
                        return CLS_EstatusInfo.valEstatus.Extraido;

                    case CLS_SolicitudInfo.Estatus.PaqueteIcompleto:
                        return CLS_EstatusInfo.valEstatus.PaqueteIcompleto;

                    case CLS_SolicitudInfo.Estatus.ImportacionDetenidaPorEntorno:
                        return CLS_EstatusInfo.valEstatus.ImportacionDetenidaPorEntorno;

                    case CLS_SolicitudInfo.Estatus.ExtraccionDetenidaPorEntorno:
                        return CLS_EstatusInfo.valEstatus.ExtraccionDetenidaPorEntorno;

                    case CLS_SolicitudInfo.Estatus.aFinalizar:
                        return CLS_EstatusInfo.valEstatus.aFinalizar;

                    default:
                        throw new Exception("El estatus no es valido.");
                }
            }
            catch
            {
                // Any unmapped value becomes Desconocido, which is also the value getNextStep
                // receives for it.
                return CLS_EstatusInfo.valEstatus.Desconocido;
            }

        }
        /// <summary>
        /// Definicion de la informacion para solicitud del tipo SAT Web Service para la funcionalidad de la descarga automatica.
        /// </summary>
        /// <param name="solicitudInfoSAT"></param>
        /// <returns></returns>
        private CLS_SolicitudInfo BuildSolicitudSAT(CLS_SolicitudInfo solicitudInfoSAT)
        {
            try
            {
                // The child copies the RFCs, the import flags and the user request id from its
                // parent, takes its range from the two DateEdit properties, is stamped with the
                // current time as FechaSolicitud, starts as Nueva of type CFDI and links back
                // through Padre.
                CLS_SolicitudInfo solicitudInfo = new CLS_SolicitudInfo()
                {
                    IdSolicitudUsuario = solicitudInfoSAT.IdSolicitudUsuario,
                    FechaSolicitud = DateTime.Now,
                    FechaInicial = FechaInicialDateEdit,
                    FechaFinal = FechaFinalDateEdit,
                    RFCSolicitante = solicitudInfoSAT.RFCSolicitante,
                    RFCEmisor = solicitudInfoSAT.RFCEmisor,
                    RFCReceptor = solicitudInfoSAT.RFCReceptor,
                    EstatusAuditaNET = CLS_SolicitudInfo.Estatus.Nueva,
                    TipoSolicitud = "CFDI",
                    ImportClients = solicitudInfoSAT.ImportClients,
                    ImportEmployesProduct = solicitudInfoSAT.ImportEmployesProduct,
                    ImportEmployes = solicitudInfoSAT.ImportEmployes,
                    ImportProducts = solicitudInfoSAT.ImportProducts,
                    ImportSuplierProduct = solicitudInfoSAT.ImportSuplierProduct,
                    ImportSuppliers = solicitudInfoSAT.ImportSuppliers,
                    Padre = solicitudInfoSAT.IdSolicitud
                };
                return solicitudInfo;
            }
            catch (Exception ex)
            {

                // Errors are rethrown with the method name as a prefix. ExecutePreparar catches
                // them into mensaje, so no child is saved.
                throw new Exception("BuildSolicitudSAT: " + ex.Message);
            }
        }

        /// <summary>
        /// Log del proceso
        /// </summary>
        /// <param name="msg"></param>
        private void Log(string msg)
        {
            // The one-argument form counts the message as feedback, so it also replaces the
            // ServerZero feedback text.
            this.Log(msg, true);
        }

        /// <summary>
        /// Log del proceso
        /// </summary>
        /// <param name="msg"></param>
        private void Log(string msg, bool IsFeedBack)
        {
            try
            {
                // Feedback is updated before any file work, so it changes even when writing the
                // file fails.
                if (IsFeedBack){ _ServerZeroFeedBack = msg.Trim(); }
                string sEjecucionPath = Path.Combine(ExecutionPath, "AuditaNetTMP");
                if (!Directory.Exists(sEjecucionPath)) { Directory.CreateDirectory(sEjecucionPath); }
                // One file per day, named LOG_ANDG_ followed by the current date in yyyy-MM-dd
                // form.
                string sFile = Path.Combine(sEjecucionPath, string.Format("LOG_ANDG_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd")));
                // In the custom format "s fff", s is the seconds without a leading zero and fff
                // the milliseconds, so an entry written at 10:15:07.250 starts with "7 250".
                string sLog = string.Format("{0} - {1}{2}", DateTime.Now.ToString("s fff"), msg, Environment.NewLine);
                File.AppendAllText(sFile, sLog);
            }
            catch (Exception ex)
            {
                // Errors while logging do not propagate; only their message goes to the console.
                Console.WriteLine("LOG: " + ex.Message);
            }
        }

        /// <summary>
        /// Verifica la conexion a internet
        /// </summary>
        /// <returns></returns>
        private bool VerificarConeccionInternet()
        {
            // Two checks: a local interface must be up, and an HTTP request to the site of the
            // ConnectivityProbeUrl setting must get a response. Any exception, including timeouts,
            // counts as offline.
            bool connect = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            // The setting must hold a valid absolute URI. The Uri is built before the interface
            // check and outside any try, so a bad value throws to the calling step's catch even
            // when offline.
            Uri someSite = new Uri(LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Settings.Default.ConnectivityProbeUrl);

            if (!connect)
            {
                return false;
            }

            // WebRequest.Create also runs outside the try, so an unsupported scheme in the setting
            // throws to the caller instead of returning false.
            System.Net.WebRequest myReq = System.Net.WebRequest.Create(someSite);
            try
            {
                // Only whether a response arrives matters, not its content, and the response is
                // closed at once to release the connection.
                myReq.GetResponse().Close();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Registra la solicitud del usuario en el servidor
        /// </summary>
        /// <param name="SATWSSolicitudInfo"></param>
        /// <returns></returns>
        private int SaveRequestOnServer(CLS_SolicitudInfo SATWSSolicitudInfo)
        {
            // Sends the request's range, RFCs and type to the request service as an XML call named
            // Solicitud and returns the id the service reports. Any failure, including a non-empty
            // Comments value or an id that does not parse, returns -1.
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Dates are sent as yyyy-MM-dd H:mm:ss, with the hour unpadded, so 9:05 in the
                // morning is written 9:05:00 and the evening hour as 21:05:00.
                dic.Add("InitialDate", SATWSSolicitudInfo.FechaInicial.ToString("yyyy-MM-dd H:mm:ss"));
                dic.Add("FinalDate", SATWSSolicitudInfo.FechaFinal.ToString("yyyy-MM-dd H:mm:ss"));
                dic.Add("RFCRequest", SATWSSolicitudInfo.RFCSolicitante);
                dic.Add("RFCSender", SATWSSolicitudInfo.RFCEmisor);
                dic.Add("RFCReceiver", SATWSSolicitudInfo.RFCReceptor);
                dic.Add("RequestType", SATWSSolicitudInfo.TipoSolicitud);
                dic.Add("IdRequestSAT", SATWSSolicitudInfo.IdSolicitud); //No existe en este punto
                dic.Add("StatusSAT", "Aceptada"); //No existe en este punto
                dic.Add("Id", "0");

                CLS_RequestService requServ = new CLS_RequestService();
                XDocument query = requServ.CreateXML_Call("Solicitud", dic);
                XDocument response = requServ.SaveRequestSAT(query);

                // The id, message and comments are read from attributes of the Result element
                // under Response and Answer.
                string idSolicitud = requServ.GetValueAttrib(response, "Response", "Answer", "Result", "Value");
                string mensaje = requServ.GetValueAttrib(response, "Response", "Answer", "Result", "Message");
                string comments = requServ.GetValueAttrib(response, "Response", "Answer", "Result", "Comments");

                // A non-empty Comments value counts as an error and is thrown, so the catch
                // returns -1.
                if (!string.IsNullOrEmpty(comments))
                {
                    throw new Exception(comments);
                }

                // Convert.ToInt32 throws on text that is not a number, which the catch turns into
                // -1, while a null Value converts to 0.
                return Convert.ToInt32(idSolicitud);
            }
            catch (Exception)
            {
                return -1;
            }
        }

    }
}
