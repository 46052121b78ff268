using System;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA.BusinessLayer;
using Settings = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Settings;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Descarga automática de días pendientes (línea de comandos, -de): registra la solicitud de usuario del rango y
    /// sentido elegidos con su primera solicitud al SAT, que el servicio de monitoreo lleva después hasta importarla.
    /// </summary>
    public class CLS_EnvioSolicitud
    {
        #region [VARIABLES LOCALES]

        CLS_ServerZeroClient _cliente = null;
        string _descripcion;

        #endregion

        #region [PROPIEDADES]

        public string ExecutionPath { get; set; }

        public DateTime FechaInicial { get; set; }

        public DateTime FechaFinal { get; set; }

        public CLS_SatCfdiDiarioInfo.Tipo Tipo { get; set; }

        /// <summary>Sobreescribir los comprobantes ya importados (Overwrite de la solicitud).</summary>
        public bool Sobreescribir { get; set; }

        /// <summary>Conservar los XML después de importarlos (KeepFiles de la solicitud).</summary>
        public bool MantenerXML { get; set; }

        /// <summary>Si es mayor que cero, el rango va de ayer menos estos días hasta ayer.</summary>
        public int DiasAnterioresAyer { get; set; }

        /// <summary>Pedir solamente el último día del rango.</summary>
        public bool SoloUltimoDia { get; set; }

        /// <summary>Resultado del proceso, que se entrega como descripción de la respuesta.</summary>
        public string ServerZeroResult { get; private set; }

        #endregion

        #region [MEZZO SERVERZERO]

        void cliente_OnResquest(CLS_ServerZeroClient sender, CLS_ServerZeroClient.Request request)
        {
            try
            {
                CLS_ServerZeroClient.Response responseCore = new CLS_ServerZeroClient.Response(request.Id);
                switch (request.ResquestType)
                {
                    case CLS_ServerZeroClient.eRequestType.Ping:
                        responseCore.OK = true;
                        responseCore.Description = _descripcion;
                        break;
                }
                sender.SendResponse(responseCore);
            }
            catch { }
        }

        public void ServerZeroConnect(string Id)
        {
            try
            {
                var clientCore = new CLS_ServerZeroClient.Client_Info
                {
                    Name = "Envio Solicitud",
                    Description = "Descarga automatica de dias pendientes",
                    Module = "ProcLORVAVEXService",
                    Id = string.IsNullOrWhiteSpace(Id) ? "Service_Envio_Solicitud" : Id,
                    Monitorable = false
                };
                _cliente = new CLS_ServerZeroClient(clientCore);
                _cliente.OnResquest += cliente_OnResquest;
                _cliente.Connect(Settings.Default.ServerZeroHostName, Settings.Default.ServerZeroPort, 1000);
            }
            catch
            {
                // Sin servidor de monitoreo el proceso continúa.
                _cliente = null;
            }
        }

        public void ServerZeroDisconnect()
        {
            try
            {
                if (_cliente != null)
                {
                    _cliente.Disconnect();
                }
            }
            catch { }
        }

        #endregion

        #region [PROCESO]

        /// <summary>
        /// Calcula el rango (DiasAnterioresAyer, SoloUltimoDia) y registra la solicitud de usuario con su primera
        /// solicitud al SAT en la base del proyecto activo.
        /// </summary>
        public void EnviarSolicitud()
        {
            if (DiasAnterioresAyer > 0)
            {
                FechaFinal = DateTime.Today.AddDays(-1);
                FechaInicial = FechaFinal.AddDays(DiasAnterioresAyer * -1);
            }
            if (SoloUltimoDia)
            {
                FechaInicial = FechaFinal;
            }

            string conexion = LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString;
            CLS_GeneralConfig_Info gralInfo = new CLS_GeneralConfig_BAL().GetGeneralConfigInfo(conexion);

            CLS_SolicitudUsuario_Info solicitud = new CLS_SolicitudUsuario_Info()
            {
                Fecha = DateTime.Now,
                FechaInicial = FechaInicial.Date,
                FechaFinal = FechaFinal.Date.AddDays(1).AddSeconds(-1),
                IdInterno = Guid.NewGuid().ToString(),
                TipoSolicitud = CLS_SolicitudUsuario_Info.Tipo_Solicitud.CFDI.ToString(),
                TipoComprobante = Tipo == CLS_SatCfdiDiarioInfo.Tipo.Emitidos ?
                    CLS_SolicitudUsuario_Info.Tipo_Comprobante.Emitidos : CLS_SolicitudUsuario_Info.Tipo_Comprobante.Recibidos,
                ModoEnvio = CLS_SolicitudUsuario_Info.Modo_Envio.Automatico,
                Overwrite = Sobreescribir,
                KeepFiles = MantenerXML,
                ImportClients = gralInfo.AutoImmportClient,
                ImportSuppliers = gralInfo.AutoImmportSupplier,
                ImportSuplierProduct = gralInfo.AutoImportSupplierProduct,
                ImportProducts = gralInfo.AutoImmportProduct,
                ImportEmployes = gralInfo.AutoImmportTrabajador,
                ImportEmployesProduct = gralInfo.AutoImportTrabajadorProduct
            };

            _descripcion = string.Format("Registrando solicitud de {0} del {1:dd/MM/yyyy} al {2:dd/MM/yyyy}.", Tipo, solicitud.FechaInicial, solicitud.FechaFinal);
            CLS_EnvioSolicitudUsuario envio = new CLS_EnvioSolicitudUsuario()
            {
                ConnectionString = conexion,
                ExecutionPath = ExecutionPath
            };
            int idSolicitudUsuario = envio.Start(solicitud);

            ServerZeroResult = string.Format("Se registró la solicitud de usuario {0} ({1} del {2:dd/MM/yyyy} al {3:dd/MM/yyyy}).",
                idSolicitudUsuario, Tipo, solicitud.FechaInicial, solicitud.FechaFinal);
            _descripcion = ServerZeroResult;
        }

        #endregion
    }
}
