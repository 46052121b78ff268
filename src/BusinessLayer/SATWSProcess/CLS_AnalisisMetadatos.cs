/*
 * Downloads SAT bulk-download metadata for the configured company's RFC over a date range and
 * turns it into per-day record counts. StartProcess drives the sequence: it builds a request, then
 * SendRequest, Verify and Download run in that order, and all three pass the same request object
 * by ref. Download renames the received zip, and ImportFiles extracts it, parses each text file
 * with FileToTable into the shared _tableMetadata, then counts and saves the matching rows for
 * each day. Every step logs through ShowNotification. The one-argument overload also updates
 * _descripcion, which is the text ServerZero Ping requests receive as the process's current
 * status.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using AuditaNET.Requester;
using Ionic.Zip;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.SATParser.BusinessLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;
using LORVAVEX.PROCNASA.BusinessLayer;
using Settings = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Settings;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public partial class CLS_AnalisisMetadatos
    {

        #region [VARIABLES LOCALES]

        /// <summary>
        /// Stays null until ServerZeroConnect runs, which is why ServerZeroDisconnect checks it
        /// first.
        /// </summary>
        CLS_ServerZeroClient _cliente = null;
        /// <summary>
        /// Shared by FileToTable and ImportFiles. Columns are added lazily and rows are never
        /// cleared, so rows from every file this instance reads accumulate and all of them feed the
        /// per-day counts.
        /// </summary>
        DataTable _tableMetadata = new DataTable();
        /// <summary>
        /// The latest status text, set by the one-argument ShowNotification and returned as the
        /// Description of Ping responses.
        /// </summary>
        string _descripcion;
        string _executionPath;
        DateTime _initialDate;
        DateTime _finalDate;
        CLS_SatCfdiDiarioInfo.Tipo _tipo;

        #endregion

        #region [CONSTRUCTOR]

        public CLS_AnalisisMetadatos()
        {

        }

        /// <summary>
        /// Base folder for both the download folder (DescargaMasiva\ZIP) and the LOGS folder, so it
        /// should be set before StartProcess or any logging.
        /// </summary>
        public string ExecutionPath
        {
            get { return _executionPath; }
            set { _executionPath = value; }
        }

        public DateTime InitialDate
        {
            get { return _initialDate; }
            set { _initialDate = value; }
        }

        /// <summary>
        /// Treated as a whole day: StartProcess extends it to the last second of that day for the
        /// SAT request, while ImportFiles passes it unchanged to GetDaysFromRank.
        /// </summary>
        public DateTime FinalDate
        {
            get { return _finalDate; }
            set { _finalDate = value; }
        }

        /// <summary>
        /// Chooses which request RFC field receives the company RFC, the zip name suffix, and which
        /// filter ImportFiles uses when counting.
        /// </summary>
        public CLS_SatCfdiDiarioInfo.Tipo Tipo
        {
            get { return _tipo; }
            set { _tipo = value; }
        }

        #endregion

        #region [MEZZO SERVERZERO]

        /// <summary>
        /// Only Ping sets OK and Description; any other request type still gets a response,
        /// carrying whatever defaults Response(request.Id) gives it. Failures are only logged,
        /// without changing the status text.
        /// </summary>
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
            catch (Exception ex)
            {
                ShowNotification("Error al procesar la respuesta del servidor. " + ex.Message, false);
            }
        }

        /// <summary>
        /// A blank Id falls back to "Service_Desc_Masiva". Connection errors are logged rather than
        /// thrown, so the download can still run without the application server.
        /// </summary>
        public void ServerZeroConnect(string Id)
        {
            try
            {
                /// DATOS DEL CLIENTE.
                var clientCore = new CLS_ServerZeroClient.Client_Info
                {
                    Name = "Descarga Masiva",
                    Description = "Descarga Automatica de Archivos DMC",
                    Module = "ProcLORVAVEXService",
                    Id = string.IsNullOrWhiteSpace(Id) ? "Service_Desc_Masiva" : Id,
                    Monitorable = false
                };

                /// INSTANCIAR CLIENTE
                _cliente = new CLS_ServerZeroClient(clientCore);
                /// SUSCRIBIR A EVENTOS
                _cliente.OnResquest += cliente_OnResquest;
                /// INTENTAR CONEXION
                _cliente.Connect(Settings.Default.ServerZeroHostName, Settings.Default.ServerZeroPort, 1000);
            }
            catch (Exception ex)
            {
                ShowNotification("Error al conectar con el Servidor de Aplicaciones. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Every exception from Disconnect is swallowed, so this call never throws.
        /// </summary>
        public void ServerZeroDisconnect()
        {
            try
            {
                // verificar si hay datos
                if (_cliente != null)
                {
                    _cliente.Disconnect();
                }
            }
            catch { }
        }

        #endregion

        #region Start Process

        /// <summary>
        /// Runs the whole download synchronously, and may block for minutes while Verify polls. Any
        /// failure is logged and then rethrown as a new exception carrying only the message.
        /// </summary>
        public void StartProcess()
        {
            try
            {
                ShowNotification("Iniciando proceso de descarga de Analisis.", false);
                ShowNotification("Obteniendo datos fiscales de la compañia.");
                /// OBTENER EMPRESA.
                CLS_CompaniaBAL _compania = new CLS_CompaniaBAL();
                CLS_CompaniaInfo _companiaInfo = _compania.GetCompaniaInfo();
                // A company is required, with a positive Id and a non-blank RFC. The request built
                // next moves FechaFinal to the end of the day, so a midnight FinalDate D becomes D
                // plus one day minus one second, which is D at 23:59:59. Only one of RFCEmisor or
                // RFCReceptor gets the company RFC, according to Tipo; the other stays empty.
                if (_companiaInfo == null || _companiaInfo.Id <= 0 || string.IsNullOrWhiteSpace(_companiaInfo.Rfc))
                {
                    throw new Exception("No existe compañia configurada.");
                }
                // LLENAR INFORMACION
                var _solicitud = new CLS_SolicitudInfo()
                {
                    FechaSolicitud = DateTime.Now,
                    FechaInicial = InitialDate,
                    FechaFinal = FinalDate.AddDays(1).AddSeconds(-1),
                    RFCSolicitante = _companiaInfo.Rfc,
                    RFCEmisor = Tipo == CLS_SatCfdiDiarioInfo.Tipo.Emitidos ? _companiaInfo.Rfc : string.Empty,
                    RFCReceptor = Tipo == CLS_SatCfdiDiarioInfo.Tipo.Recibidos ? _companiaInfo.Rfc : string.Empty,
                };
                /// ENVIAR A PROCESAR
                ShowNotification(string.Format("Datos de la solicitud: Fecha Inicial: {0}\n\t\tFecha Final: {1}\n\t\tRFC Solicitante: {2}\n\t\tRFC: {3}",
                    _solicitud.FechaInicial.ToString("dd/MM/yyyy"),
                    _solicitud.FechaFinal.ToString("dd/MM/yyyy"),
                    _solicitud.RFCSolicitante,
                    Tipo.ToString()));
                /// PROCESO DE SOLICITUD
                SendRequest(ref _solicitud);
                /// VERIFICAR RESPUESTA.
                if (_solicitud.CodEstatus != "5000")
                {
                    // SendRequest has filled CodEstatus on the same object. Any code other than
                    // "5000" stops the process before polling starts.
                    throw new Exception("No hay datos para generar archivos a descargar.");
                }
                /// PROCESO DE VERIFICACION 
                CLS_VerificacionInfo _verificacion = Verify(ref _solicitud);
                /// PROCESO DE DESCARGA
                if (_solicitud.EstatusAuditaNET == CLS_SolicitudInfo.Estatus.Terminada)
                {
                    // Verify can return with the request still not Terminada, either because it
                    // was rejected or because the attempts ran out. That case falls to the else
                    // branch and stops the process.
                    Download(ref _solicitud, _verificacion);
                }
                else
                {
                    throw new Exception("La solicitud no ha terminado su proceso.");
                }
                ShowNotification("Proceso Terminado.");
                return;
            }
            catch (Exception ex)
            {
                ShowNotification("Error en Descarga Masiva Comprobantes Recibidos. " + ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                // Always runs, on success and on failure. It uses the two-argument overload, so
                // the status reported to Ping keeps the last real step or error.
                ShowNotification("Proceso Descarga Masiva Comprobantes Recibidos. Proceso Terminado." + Environment.NewLine, false);
            }
        }

        #endregion

        #region [METODOS DE ORDEN]

        /// <summary>
        /// Column order matters because FileToTable writes by position through Display(). Column 0
        /// is the integer Id. FechaEmision is typed DateTime so the date comparisons in
        /// ImportFiles' Select compare dates, and the remaining columns are strings.
        /// </summary>
        private void AddColumns()
        {
            _tableMetadata.Columns.Add("Id", typeof(int));
            _tableMetadata.Columns.Add("UUD");
            _tableMetadata.Columns.Add("RFC Emisor");
            _tableMetadata.Columns.Add("Razon Social Emisor");
            _tableMetadata.Columns.Add("RFC Recepetor");
            _tableMetadata.Columns.Add("Razon Social Receptor");
            _tableMetadata.Columns.Add("PACCertificado");
            _tableMetadata.Columns.Add("FechaEmision", typeof(DateTime));
            _tableMetadata.Columns.Add("FechaCertificacion");
            _tableMetadata.Columns.Add("Monto");
            _tableMetadata.Columns.Add("Type");
            _tableMetadata.Columns.Add("Status");
            _tableMetadata.Columns.Add("FechaCance");
        }

        /// <summary>
        /// Parses one '~'-separated metadata file, skipping its header line, and appends the rows
        /// to _tableMetadata. Any error is rethrown with a wrapped message.
        /// </summary>
        public DataTable FileToTable(string path)
        {
            try
            {
                // Columns are created only on the first call. Next, the file on disk is rewritten
                // in place with every literal "URI",URI sequence removed, so the source file
                // itself changes before it is parsed.
                if (_tableMetadata.Columns.Count < 1) AddColumns();
                //// METODO 1 POR COMPATIBILIDAD DE DATOS SE VA REALIZAR EL PRIMER REEMPLAZO DENTRO DEL ARCHIVO.
                File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), @"(""URI"",URI)", string.Empty));
                /// LEER ARCHIVO METADATOS
                string[] lines = File.ReadAllLines(path);
                // LLENAR TABLA
                var Numbers = NumberedItem.GetAll();
                //// RECORRER LINEAS
                for (int index = 1; index < lines.Length; index++)
                {
                    // Counts the fields absorbed into a name column since the last valid RFC in
                    // this row. These are the fields by which later positions must shift.
                    int count = 0;
                    var duplicateRFC = false;
                    var tableRow = _tableMetadata.NewRow();
                    // Ids are line indexes within this file, so they restart at 1 for each file
                    // that is read.
                    tableRow[0] = index;
                    var registro = lines[index].Split('~');
                    for (var iRegistro = 0; iRegistro < registro.Length; iRegistro++)
                    {
                        // First throws when no layout item maps to this position, for example when
                        // a row has more fields than the layout; the outer catch then fails the
                        // whole file.
                        var item = Numbers.First(w => w.Column() == iRegistro);
                        switch (item.ItemType())
                        {
                            case NumberedItem.eType.ReceiverRFC:
                                // A valid RFC at this position means the fields before it are
                                // aligned, so any pending shift can now be applied.
                                if (CLS_RegEx.IsRFCValid(registro[iRegistro]))
                                {
                                    // True once fragments were absorbed (count > 0) in this row,
                                    // so the mapping is restored once the row's remaining fields
                                    // have been placed.
                                    duplicateRFC = duplicateRFC || count > 0;
                                    // Moves every IsMulti item to the right by the absorbed count.
                                    // For example, with count 2, an item mapped to position 5 now
                                    // maps to 7, so the following fields land in their intended
                                    // columns.
                                    Numbers.FindAll(w => w.IsMulti()).ForEach(w => w.Column(w.Column() + count));
                                    count = 0;
                                    if (registro[iRegistro] != null && !string.IsNullOrWhiteSpace(registro[iRegistro]))
                                        tableRow[item.Display()] = registro[iRegistro];
                                }
                                else
                                {
                                    // A non-RFC value here is treated as a fragment of the emitter
                                    // name and appended to that column, and the counter records
                                    // one more position to shift.
                                    var emitterColumn = Numbers.First(w => w.ItemType() == NumberedItem.eType.EmitterName).Display();
                                    tableRow[emitterColumn] = string.Concat(tableRow[emitterColumn], registro[iRegistro]);
                                    count++;
                                }
                                break;
                            case NumberedItem.eType.PacRFC:
                                // Same alignment logic as for ReceiverRFC, but fragments found
                                // here are appended to the receiver name.
                                if (CLS_RegEx.IsRFCValid(registro[iRegistro]))
                                {
                                    duplicateRFC = duplicateRFC || count > 0;
                                    Numbers.FindAll(w => w.IsMulti()).ForEach(w => w.Column(w.Column() + count));
                                    count = 0;
                                    if (registro[iRegistro] != null && !string.IsNullOrWhiteSpace(registro[iRegistro]))
                                        tableRow[item.Display()] = registro[iRegistro];
                                }
                                else
                                {
                                    var receiverColumn = Numbers.First(w => w.ItemType() == NumberedItem.eType.ReceiverName).Display();
                                    tableRow[receiverColumn] = string.Concat(tableRow[receiverColumn], registro[iRegistro]);
                                    count++;
                                }
                                break;
                            case NumberedItem.eType.FechaEmision:
                                // Blank dates stay DBNull. Convert.ToDateTime parses with the
                                // current culture, and an unparsable value aborts the whole file.
                                if (registro[iRegistro] != null && !string.IsNullOrWhiteSpace(registro[iRegistro]))
                                    tableRow[item.Display()] = Convert.ToDateTime(registro[iRegistro].ToString());
                                break;
                            // Fields mapped as NonApplicable are read but never stored.
                            case NumberedItem.eType.NonApplicable:
                                break;
                            default:
                                // Every other mapped field is stored as text when non-blank; blank
                                // fields leave the cell DBNull.
                                if (registro[iRegistro] != null && !string.IsNullOrWhiteSpace(registro[iRegistro]))
                                    tableRow[item.Display()] = registro[iRegistro];
                                break;
                        }
                    }
                    // Reloading the default layout undoes the column shifts made for this row
                    // so the shifts cannot pile up. The reload happens after the row's last
                    // field, so the shift holds for the fields that follow it in the row.
                    if (duplicateRFC)
                    {
                        duplicateRFC = false;
                        Numbers = NumberedItem.GetAll();
                    }
                    // The row is added even if most of its cells are still DBNull.
                    _tableMetadata.Rows.Add(tableRow);
                }
                // Returns the shared table, which includes rows from any files read earlier.
                return _tableMetadata;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error al leer el archivo txt de metadatos.\n\t\t{0}", e.Message));
            }
        }

        //Se encarga de realizar el proceso de envio del request al servicio web
        private void SendRequest(ref CLS_SolicitudInfo solicitudInfo)
        {
            try
            {
                ShowNotification("Preparar y enviar solicitud a SAT.");
                // The request goes by ref, and StartProcess reads its CodEstatus afterwards. A
                // non-empty error string from the service becomes an exception.
                string strError = CLS_SATWSProcess.SendRequestWSSAT(ref solicitudInfo, TipoDescargaMasivaTerceros.Metadata);
                if (!string.IsNullOrEmpty(strError))
                {
                    throw new Exception(strError);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error al enviar la solicitud al SAT.\n\t\t{0}", e.Message));
            }
        }

        /// <summary>
        /// Polls the SAT verification until the request is Terminada with a non-null result, is
        /// Rechazada, or 13 attempts have been made. The last result is returned either way.
        /// </summary>
        private CLS_VerificacionInfo Verify(ref CLS_SolicitudInfo solicitudInfo)
        {
            try
            {
                ShowNotification("Solicitud enviada a procesar por el SAT vamos a obtener la verificacion.");
                CLS_VerificacionInfo verificacionInfo = null;
                int cont = 0;
                do
                {
                    verificacionInfo = CLS_SATWSProcess.VerifyRequestWSSAT(ref solicitudInfo);
                    cont++;
                    if (verificacionInfo == null || solicitudInfo.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Terminada)
                    {
                        // A rejection ends polling at once without waiting; StartProcess then
                        // reports the request as not finished.
                        if (solicitudInfo.EstatusAuditaNET == CLS_SolicitudInfo.Estatus.Rechazada)
                        {
                            break;
                        }
                        int segundos;
                        // Waits 10, 20 and 30 seconds after the first three attempts, then 60
                        // seconds after each later one.
                        switch (cont)
                        {
                            case 1:
                                segundos = 10;
                                break;
                            case 2:
                                segundos = 20;
                                break;
                            case 3:
                                segundos = 30;
                                break;
                            default:
                                segundos = 60;
                                break;
                        }
                        ShowNotification(string.Format("Esperando el termino de la solicitud... intento #{0}. Espera:{1}", cont, segundos));
                        Thread.Sleep(segundos * 1000);
                    }
                } while (cont < 13 && (verificacionInfo == null || verificacionInfo != null && solicitudInfo.EstatusAuditaNET != CLS_SolicitudInfo.Estatus.Terminada));
                // Can be null or unfinished, and the caller checks the status rather than this
                // value.
                return verificacionInfo;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error al verificar la solicitud.\n\t\t{0}", e.Message));
            }
        }

        private void Download(ref CLS_SolicitudInfo solicitudInfo, CLS_VerificacionInfo verificacionInfo)
        {
            try
            {
                // At least one package is required; an empty list throws.
                if (verificacionInfo != null && verificacionInfo.Paquetes.Count> 0)
                {
                    // CONSTRUIR PATH DE DESCARGA.
                    string pathDownload = string.Format(@"{0}\DescargaMasiva\ZIP", ExecutionPath);
                    ShowNotification("Iniciando proceso de descarga.");
                    if (!string.IsNullOrWhiteSpace(verificacionInfo.Paquetes[0].IdPaquete) && verificacionInfo.Paquetes[0].IdPaquete.Length > 0)
                    {
                        // For display only. The id is lowercased and cut to at most 36 characters,
                        // and Math.Min keeps Substring from throwing on shorter ids.
                        ShowNotification(string.Format("Descargando archivo en: \n\t{0}", Path.Combine(pathDownload, verificacionInfo.Paquetes[0].IdPaquete.ToLower().Substring(0, Math.Min(36, verificacionInfo.Paquetes[0].IdPaquete.Length)))));
                    }
                    string errorSAT = string.Empty;
                    // Only the first package is downloaded, even when the verification lists more.
                    CLS_DescargaInfo descargaInfo = CLS_SATWSProcess.DownloadFromSWSATOneByOne(ref solicitudInfo, pathDownload, ref errorSAT, verificacionInfo.Paquetes[0]);
                    if (!string.IsNullOrEmpty(errorSAT))
                    {
                        throw new Exception(errorSAT);
                    }
                    // The zip is renamed before import because ImportFiles derives the extraction
                    // folder from the updated RutaZip and NombreZip.
                    if (descargaInfo != null)
                    {
                        /// ACTUALIZA EL NOMBRE DEL DOCUMENTO A DESCARGAR.
                        ActualizarNombreZip(ref descargaInfo, solicitudInfo);
                        /// IMPORTAR ARCHIVOS A BASE DE DATOS.
                        ImportFiles(descargaInfo.RutaZip, descargaInfo.NombreZip);
                    }
                    else
                    {
                        ShowNotification("No hay datos para descargar.");
                    }
                }
                else
                {
                    throw new Exception("No se ha obtenido ningún paquete para descargar.");
                }

            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error al descargar el archivo del SAT.\n\t\t{0}", e.Message));
            }
        }

        /// <summary>
        /// Extracts the zip next to itself, loads every text file found there, then saves one count
        /// per day of the range for the selected Tipo.
        /// </summary>
        private void ImportFiles(string pathzip, string nombreZip)
        {
            try
            {
                /// DEFINIR PATH DE EXTRACCION DE ARCHIVOS.
                string sDirectory = pathzip.Replace(nombreZip, string.Empty);
                /// VERIFICAR QUE EL FOLDER DE DESTINO EXISTA.
                if (!Directory.Exists(sDirectory))
                {
                    // Removing the zip name from its full path leaves its folder. Replace drops
                    // every occurrence of the name, not only the trailing one.
                    Directory.CreateDirectory(sDirectory);
                }
                /// INDICAR PROCESO DE EXTRACCION.
                ShowNotification("Procesar archivos obtenidos del SAT.");
                /// DESCOMPRIMIR CONTENIDO.
                using (ZipFile zip = ZipFile.Read(pathzip))
                {
                    // Existing files with the same names are overwritten without prompting.
                    zip.ExtractAll(sDirectory, ExtractExistingFileAction.OverwriteSilently);
                    zip.Dispose();
                }
                /// IMPORTAR ARCHIVOS TEMPORAL.
                ShowNotification("Importar archivos metadata del SAT a base de datos.");
                // Loads every .txt file in the folder, including any left from earlier runs, not
                // only those from this archive.
                foreach (string file in Directory.GetFiles(sDirectory, "*.txt"))
                {
                    FileToTable(file);
                }
                /// VERIFICAR QUE EXISTAN DATOS.
                if (_tableMetadata != null && _tableMetadata.Rows.Count > 0)
                {
                    /// OBTENER TODAS LAS FECHAS
                    var _fechas = CLS_SatCfdiDiario_BAL.GetDaysFromRank(InitialDate, FinalDate);
                    /// OBTENER CLASE
                    var _banl = new CLS_SatCfdiDiario_BAL();
                    /// OBTENER EMPRESA.
                    CLS_CompaniaBAL _compania = new CLS_CompaniaBAL();
                    // The company is read again here so its RFC can filter the rows by issuer or
                    // receiver.
                    CLS_CompaniaInfo _companiaInfo = _compania.GetCompaniaInfo();
                    ShowNotification("Obtener reporte de facturas por cada día del periodo.");
                    /// OBTENER REGISTROS POR FACTURA.
                    foreach (CLS_SatCfdiDiarioInfo info in _fechas)
                    {
                        // For issued records, the count covers rows whose Type contains "I", whose
                        // FechaEmision falls within that day (midnight to 23:59:59), and whose
                        // [RFC Emisor] equals the company RFC.
                        if (Tipo == CLS_SatCfdiDiarioInfo.Tipo.Emitidos)
                        {
                            /// ESTABLECER COMO EMITIDOS.
                            info.TipoComprobante = CLS_SatCfdiDiarioInfo.Tipo.Emitidos;
                            /// BUSCAR REGISTROS.
                            DataRow[] _list = _tableMetadata.Select(string.Format("Type like '%I%' and FechaEmision >= '{0}' and FechaEmision <= '{1}' and [RFC Emisor] = '{2}'", info.Fecha, info.Fecha.AddDays(1).AddSeconds(-1), _companiaInfo.Rfc));
                            /// SETEAR CANTIDAD DE FILAS.
                            info.Cantidad = _list != null && _list.Length > 0 ? _list.Length : 0;
                            // Always stored as false; the count alone is what this process
                            // records.
                            info.MasQuinientos = false;
                            /// GUARDAR DATOS.
                            _banl.Save(info);
                            ShowNotification(string.Format("Facturas por día {0}: {1}", info.Fecha.ToString("dd/MM/yyyy"), info.Cantidad));
                        }
                        // For received records, rows must have a Type containing "E" and [RFC
                        // Recepetor] equal to the company RFC, within the same one-day window.
                        if (Tipo == CLS_SatCfdiDiarioInfo.Tipo.Recibidos)
                        {
                            /// ESTABLECER COMO RECIBIDOS.
                            info.TipoComprobante = CLS_SatCfdiDiarioInfo.Tipo.Recibidos;
                            /// BUSCAR REGISTROS.
                            DataRow[] _list = _tableMetadata.Select(string.Format("Type like '%E%' and FechaEmision >= '{0}' and FechaEmision <= '{1}' and [RFC Recepetor] = '{2}'", info.Fecha, info.Fecha.AddDays(1).AddSeconds(-1), _companiaInfo.Rfc));
                            /// SETEAR CANTIDAD DE FILAS.
                            info.Cantidad = _list != null && _list.Length > 0 ? _list.Length : 0;
                            info.MasQuinientos = false;
                            /// GUARDAR DATOS.
                            _banl.Save(info);
                            ShowNotification(string.Format("Facturas por día {0}: {1}", info.Fecha.ToString("dd/MM/yyyy"), info.Cantidad));
                        }
                        // Pauses half a second per day, so a 31-day range adds about 15.5 seconds.
                        Thread.Sleep(500);
                    }
                }
                else
                {
                    // Reached when the text files gave no rows at all; nothing is saved then.
                    ShowNotification("No se han obtenido packetes en el proceso del SAT.");
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error al descomprimir el archivo del SAT y llenar el account.\n\t\t{0}", e.Message));
            }
        }

        /// <summary>
        /// Renames the downloaded zip on disk and updates both RutaZip and NombreZip to match.
        /// Nothing happens if either value is empty.
        /// </summary>
        private void ActualizarNombreZip(ref CLS_DescargaInfo descargaInfo, CLS_SolicitudInfo solicitudInfo)
        {
            try
            {
                if (descargaInfo != null && !string.IsNullOrEmpty(descargaInfo.RutaZip) && !string.IsNullOrEmpty(descargaInfo.NombreZip))
                {
                    // Names the zip after the requesting RFC, the start of the range down to
                    // seconds, and the type, giving for example
                    // Metadata_RSolicitante_<RFC>_Inicial_<dd_MM_yyyy_HH_mm_ss>_Recibidos.zip.
                    string nombre = string.Format("Metadata_RSolicitante_{0}_Inicial_{1}_{2}", solicitudInfo.RFCSolicitante, solicitudInfo.FechaInicial.ToString("dd_MM_yyyy_HH_mm_ss"), Tipo == CLS_SatCfdiDiarioInfo.Tipo.Emitidos ? "Emitidos.zip" : "Recibidos.zip");
                    string _oldRuta = descargaInfo.RutaZip;
                    // Replace swaps every occurrence of the old name within the path, not just the
                    // file-name part.
                    descargaInfo.RutaZip = descargaInfo.RutaZip.Replace(descargaInfo.NombreZip, nombre);
                    descargaInfo.NombreZip = nombre;
                    // File.Move throws when the destination exists, so rerunning with the same
                    // RFC, start date and type fails here while the earlier zip is still there.
                    File.Move(_oldRuta, descargaInfo.RutaZip);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error al actualizar el nombre del archivo Zip.\n\t\t{0}", e.Message));
            }
        }

        #endregion

        #region METODOS VARIOS

        /// <summary>
        /// Logs the message and also makes it the status that Ping requests report.
        /// </summary>
        private void ShowNotification(string _value)
        {
            ShowNotification(_value, true);
        }

        /// <summary>
        /// Appends one timestamped line to a daily log file. A logging failure goes only to the
        /// console, so logging can never stop the process.
        /// </summary>
        private void ShowNotification(string _value, bool updatedescription)
        {
            try
            {
                if (updatedescription)
                {
                    // Stored trimmed; only the log line keeps the original text.
                    _descripcion = _value.Trim();
                }

                // A null ExecutionPath makes Path.Combine throw, and that lands in the
                // console-only catch.
                var _folder = Path.Combine(ExecutionPath, "LOGS");
                if (!Directory.Exists(_folder))
                {
                    Directory.CreateDirectory(_folder);
                }
                // One file per calendar day, named DM-CR_dd-MM-yyyy.log, so runs on the same day
                // share a file.
                var _logfile = Path.Combine(_folder, string.Format("DM-CR_{0}.log", DateTime.Now.ToString("dd-MM-yyyy")));
                var _logstringw = string.Format("{0} - {1}{2}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), _value, Environment.NewLine);
                File.AppendAllText(_logfile, _logstringw);
            }
            catch (Exception ex)
            {
                Console.WriteLine("No se pudo generar el Log de eventos." + ex.Message);
            }
        }

        #endregion

        sealed partial class NumberedItem
        {
            /// <summary>
            /// Position of this field in a split metadata line. FileToTable shifts it at run time
            /// for IsMulti items.
            /// </summary>
            private int _column;
            /// <summary>
            /// Index of the table column that receives the value.
            /// </summary>
            private int _display;
            private eType _type;
            private string _value = string.Empty;
            private bool _multitemporal;
            private bool _doMulti;

            /// <summary>
            /// Display is one more than the file position because table column 0 holds the row Id.
            /// For example, the item at file position 0 writes to table column 1.
            /// </summary>
            public NumberedItem(int id, eType type, string value, bool multiple = false)
            {
                Display(id + 1);
                Column(id);
                Type(type);
                Value(value);
                Multi(false);
                DoMulti(multiple);
            }
        }
    }
}
