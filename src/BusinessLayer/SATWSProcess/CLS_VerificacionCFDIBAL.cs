/*
 * Compares, day by day over a date range, how many CFDI the SAT metadata lists for the company RFC
 * with how many are stored locally, and starts a CFDI user request for each stretch of days where
 * they differ. ExecuteVerificacionComprobantes drives the steps in order: it builds one Diario per
 * calendar day, fills in the SAT counts and then the local counts on those same objects, picks the
 * mismatched days separately for emitted and received documents, groups nearby days into ranges,
 * and passes the ranges to GenerarSolicitudesUsuariobyFechas. Each helper takes the list to fill
 * as a parameter, adds to or updates it, and returns it, so one set of Diario objects is shared
 * through the whole pass. Every database call uses the connection string given to the constructor.
 */
using System;
using System.Collections.Generic;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.BaseDatos;
using System.Data;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public class CLS_VerificacionCFDIBAL
    {
        private CLS_CompaniaBAL CompaniaBAL;
        private CLS_EnvioSolicitudUsuario SolicitudUsuarioBAL;
        private CLS_MetadatosSAT_BAL MetadatosSATBAL;
        /// <summary>
        /// Largest gap, in whole days, between two consecutive mismatched days for them to share
        /// one request range; both grouping methods below read it.
        /// </summary>
        private int DiasRespaldo = 7; //Debe corresponder con el mismo valor que en la base de datos de MetadatosSAT.
        /// <summary>
        /// Kept alongside the copies in the three BAL objects because the count and query methods
        /// of MetadatosSATBAL also take it as an explicit argument.
        /// </summary>
        private string ConnectionString { get; set; }

        public enum TipoEjecucion
        {
            DiasAtras = 0,
            PorAnio = 1,
            PorMesAnio = 2,
        }

        /// <summary>
        /// All three collaborators get the same connection string, so company data, metadata and
        /// user requests all go to one database.
        /// </summary>
        public CLS_VerificacionCFDIBAL(string ConnectionString)
        {
            this.CompaniaBAL = new CLS_CompaniaBAL() { ConnectionString = ConnectionString };
            this.SolicitudUsuarioBAL = new CLS_EnvioSolicitudUsuario() { ConnectionString = ConnectionString };
            this.MetadatosSATBAL = new CLS_MetadatosSAT_BAL() { ConnectionString = ConnectionString };
            this.ConnectionString = ConnectionString;
        }

        /// Recibe como parametro la fecha inicial y la fecha final para poder verificar los comprobantes en la base de datos
        /// y saber si hay registros que estan incompletos o sin registro guardado.
        public string ExecuteVerificacionComprobantes(DateTime FechaInicial, DateTime FechaFinal)
        {
            string result = string.Empty;
            List<Diario> DiarioList = new List<Diario>();
            List<DiarioEmitidos> EmitidosList = new List<DiarioEmitidos>();
            List<DiarioRecibidos> RecibidosList = new List<DiarioRecibidos>();
            List<FechaSolicitudes> ListSolicitudes = new List<FechaSolicitudes>();

            // Only the dates are compared, so the same day with different times passes. A start
            // after the end is rejected before any database access.
            if (FechaInicial.Date > FechaFinal.Date)
            {
                throw new Exception("La fecha de inicio no puede ser mayor a la fecha final");
            }
            //Recuperar datos de la empresa.
            CLS_CompaniaInfo iCompaniaInfo = CompaniaBAL.GetCompaniaInfo();

            // The company RFC is required, because every count and every mismatch test below
            // filters on it.
            if (iCompaniaInfo == null)
            {
                throw new Exception("No se ha configurado los datos de la empresa");
            }

            //Obtener lista de diario
            TimeSpan DiffFechas = FechaFinal.Date - FechaInicial.Date;
            // Gives the whole days between the two dates. CargarListaDiario creates DiffDias + 1
            // entries, so a start and end three days apart give 4 days, with both ends included.
            int DiffDias = DiffFechas.Days;

            //Llenar informacion y resultado se guarda en DiarioList.
            DiarioList = CargarListaDiario(FechaInicial, DiffDias, DiarioList);

            //Obtener conteo para comparar
            DiarioList = CargarConteoMetadatos(DiarioList, iCompaniaInfo.Rfc, FechaInicial, FechaFinal);
            // Runs after CargarConteoMetadatos on the same Diario objects: SAT counts and RFCs are
            // written first, then local counts, and both must be in place before the mismatch
            // selection below.
            DiarioList = CargarConteoComprobantes(DiarioList, iCompaniaInfo.Rfc, FechaInicial, FechaFinal);

            //Obtener listado de comprobantes recibidos.
            RecibidosList = CargarDiarioRecibidos(DiarioList, RecibidosList, iCompaniaInfo.Rfc);

            //Obtener listado de comprobantes emitidos.
            EmitidosList = CargarDiarioEmitidos(DiarioList, EmitidosList, iCompaniaInfo.Rfc);


            //Buscar las fechas de solicitudes
            ListSolicitudes = GetFechaSolicitudesxEmitidos(EmitidosList, ListSolicitudes, "");
            // Emitted ranges are added first with an empty RFC and received ranges after them with
            // the company RFC. GenerarSolicitudesUsuariobyFechas uses that empty or non-empty RFC
            // to type each request as Emitidos or Recibidos.
            ListSolicitudes = GetFechaSolicitudesxRecibidos(RecibidosList, ListSolicitudes, iCompaniaInfo.Rfc);


            // Zero ranges means no day had a mismatch tied to the company RFC, so no request is
            // started.
            if (ListSolicitudes == null || ListSolicitudes.Count <= 0)
            {
                result = "No hay solicitudes por generar";
            }
            else
            {
                result = GenerarSolicitudesUsuariobyFechas(ListSolicitudes);
            }

            return result;

        }

        /// <summary>
        /// Starts one CFDI user request per range, each with a new GUID as IdInterno and the
        /// current time as Fecha, and reports the count of ranges. Any failure is rethrown as a new
        /// Exception that carries only the message, prefixed with this method's name. Requests
        /// started by earlier iterations are not undone here.
        /// </summary>
        public string GenerarSolicitudesUsuariobyFechas(List<FechaSolicitudes> ListFechasSolicitudes)
        {
            try
            {
                foreach (FechaSolicitudes iFechaSolicitud in ListFechasSolicitudes)
                {
                    // An empty or null RfcReceptor marks an emitted range (the caller passes ""
                    // for those); any other value marks a received one.
                    CLS_SolicitudUsuario_Info iSolicitud_Info = new CLS_SolicitudUsuario_Info()
                    {
                        Fecha = DateTime.Now,
                        FechaInicial = iFechaSolicitud.FechaInicial,
                        FechaFinal = iFechaSolicitud.FechaFinal,
                        IdInterno = Guid.NewGuid().ToString(),
                        TipoSolicitud = CLS_SolicitudUsuario_Info.Tipo_Solicitud.CFDI.ToString(),
                        TipoComprobante = string.IsNullOrEmpty(iFechaSolicitud.RfcReceptor) ?
                        CLS_SolicitudUsuario_Info.Tipo_Comprobante.Emitidos : CLS_SolicitudUsuario_Info.Tipo_Comprobante.Recibidos,
                        ModoEnvio = CLS_SolicitudUsuario_Info.Modo_Envio.Usuario
                    };

                    // Gives the request BAL the folder of the running executable, taken from
                    // Windows Forms' Application.StartupPath, before each Start.
                    SolicitudUsuarioBAL.ExecutionPath = System.Windows.Forms.Application.StartupPath;
                    SolicitudUsuarioBAL.Start(iSolicitud_Info);
                }

                return string.Format("Se han generado {0} Solicitud(es) Usuario", ListFechasSolicitudes.Count); ;
            }
            catch (Exception ex)
            {
                throw new Exception("GenerarSolicitudesUsuariobyFechas: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one Diario for each day from Fecha through Fecha + DiffDias to the given list and
        /// returns that same list. Each entry keeps Fecha's time of day. A negative DiffDias adds
        /// nothing.
        /// </summary>
        public List<Diario> CargarListaDiario(DateTime Fecha, int DiffDias, List<Diario> DiarioList)
        {
            try
            {
                for (int i = 0; i <= DiffDias; i++)
                {
                    DiarioList.Add(new Diario(Fecha));
                    Fecha = Fecha.AddDays(1);
                }

                return DiarioList;
            }
            catch (Exception ex)
            {
                throw new Exception("CargarListDiario: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the SAT metadata records for the range. For each record whose emitter or receiver
        /// RFC is the company's, it stores that day's SAT count and the matching RFC in the Diario
        /// with the same date. Days are matched through ToShortDateString on both sides, so the
        /// time of day is ignored. The count is queried again for every record of the same day, and
        /// the last result is kept. Every matching record must fall on a day in the list; otherwise
        /// Find returns null and the assignment throws, which surfaces as "CargarConteoMetadatos:
        /// ...".
        /// </summary>
        public List<Diario> CargarConteoMetadatos(List<Diario> ListDiario, string RFC, DateTime FechaInicial, DateTime FechaFinal)
        {
            try
            {
                List<CLS_MetadatoSAT_Info> ListMetadatosSAT = MetadatosSATBAL.GetEntityObjectByRankFechas(FechaInicial, FechaFinal);

                foreach (CLS_MetadatoSAT_Info iMetadatosSAT in ListMetadatosSAT)
                {
                    // The emitter and receiver tests are independent, so a record where the
                    // company is on both sides updates both the emitted and the received side of
                    // that day.
                    if (iMetadatosSAT.RFCEmisor == RFC)
                    {
                        ListDiario.Find(x => x.Fecha.ToShortDateString() == iMetadatosSAT.FechaEmision.ToShortDateString()).CantidadEmitidosSAT
                            = MetadatosSATBAL.ConteoMetadatosEmitidos(iMetadatosSAT.FechaEmision.ToShortDateString(), RFC, ConnectionString);

                        // Setting RfcEmisor is what later lets CargarDiarioEmitidos consider this
                        // day at all.
                        ListDiario.Find(x => x.Fecha.ToShortDateString() == iMetadatosSAT.FechaEmision.ToShortDateString()).RfcEmisor = iMetadatosSAT.RFCEmisor;

                    }

                    if (iMetadatosSAT.RfcReceptor == RFC)
                    {
                        ListDiario.Find(x => x.Fecha.ToShortDateString() == iMetadatosSAT.FechaEmision.ToShortDateString()).CantidadRecibidoSAT
                            = MetadatosSATBAL.ConteoMetadatosRecibidos(iMetadatosSAT.FechaEmision.ToShortDateString(), RFC, ConnectionString);

                        ListDiario.Find(x => x.Fecha.ToShortDateString() == iMetadatosSAT.FechaEmision.ToShortDateString()).RfcReceptor = iMetadatosSAT.RfcReceptor;
                    }

                }

                return ListDiario;
            }
            catch (Exception ex)
            {
                throw new Exception("CargarConteoMetadatos: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills in the local counts per day. A row's Fecha is matched to a day entry by calendar
        /// date only, so the time of day is ignored.
        /// </summary>
        public List<Diario> CargarConteoComprobantes(List<Diario> ListDiario, string RFC, DateTime FechaInicial, DateTime FechaFinal)
        {
            try
            {
                DateTime Fecha;

                // Each table must have a Fecha and a cantidad column. A row whose date has no
                // Diario, or a null cantidad, throws, and the error is rethrown with this method's
                // name.
                DataTable dtCantidadEmitidos = MetadatosSATBAL.ConsultarEmitidosBD(FechaInicial, FechaFinal, RFC, ConnectionString);
                DataTable dtCantidadRecibidos = MetadatosSATBAL.ConsultarRecibidosBD(FechaInicial, FechaFinal, RFC, ConnectionString);

                foreach (DataRow fila in dtCantidadEmitidos.Rows)
                {
                    Fecha = Convert.ToDateTime(fila["Fecha"]);
                    int cantidad = Convert.ToInt32(fila["cantidad"]);
                    // A later row with the same date overwrites the earlier count instead of
                    // adding to it.
                    ListDiario.Find(x => x.Fecha.Date == Fecha.Date).CantidadEmitidosBD = cantidad;
                }

                foreach (DataRow fila in dtCantidadRecibidos.Rows)
                {
                    Fecha = Convert.ToDateTime(fila["Fecha"]);
                    int cantidad = Convert.ToInt32(fila["cantidad"]);
                    ListDiario.Find(x => x.Fecha.Date == Fecha.Date).CantidadRecibidosBD = cantidad;
                }

                return ListDiario;
            }
            catch (Exception ex)
            {
                throw new Exception("CargarConteoComprobantes: " + ex.Message);
            }
        }

        #region Solicitudes

        /// <summary>
        /// Adds a DiarioRecibidos for each day whose SAT and local received counts differ and whose
        /// RfcReceptor was set to the company RFC by CargarConteoMetadatos. Days that have local
        /// received documents but no SAT metadata keep RfcReceptor empty and are never added. The
        /// output follows the day list's ascending order, which GetFechaSolicitudesxRecibidos
        /// depends on.
        /// </summary>
        public List<DiarioRecibidos> CargarDiarioRecibidos(List<Diario> ListDiario, List<DiarioRecibidos> ListRecibidos, string RFC)
        {

            foreach (Diario iDiario in ListDiario)
            {
                if (iDiario.CantidadRecibidoSAT != iDiario.CantidadRecibidosBD && iDiario.RfcReceptor == RFC)
                {
                    ListRecibidos.Add(new DiarioRecibidos(RFC, iDiario.Fecha));
                }
            }

            return ListRecibidos;
        }

        /// <summary>
        /// Uses the same selection for emitted documents, gated by RfcEmisor. For example, a day
        /// with 5 in SAT and 3 locally is added, but a day with no SAT metadata is not, because its
        /// RfcEmisor stays empty.
        /// </summary>
        public List<DiarioEmitidos> CargarDiarioEmitidos(List<Diario> ListDiario, List<DiarioEmitidos> ListEmitidos, string RFC)
        {
            foreach (Diario iDiario in ListDiario)
            {
                if (iDiario.CantidadEmitidosBD != iDiario.CantidadEmitidosSAT && iDiario.RfcEmisor == RFC)
                {
                    ListEmitidos.Add(new DiarioEmitidos(RFC, iDiario.Fecha));
                }
            }
            return ListEmitidos;
        }
        /// <summary>
        /// Este metodo recibe una lista de Diario, donde solo va a verificar las Emitidas.
        /// </summary>
        public List<FechaSolicitudes> GetFechaSolicitudesxEmitidos(List<DiarioEmitidos> ListEmitidos, List<FechaSolicitudes> ListSolicitudes, string RFC)
        {
            try
            {
                int ControlIndice = 0;

                // With no mismatched days the list comes back unchanged and no range is added.
                if (ListEmitidos == null || ListEmitidos.Count == 0)
                {
                    return ListSolicitudes;
                }


                // The open range starts as the first day on its own. The list must be in ascending
                // date order, which is how CargarDiarioEmitidos produces it.
                DateTime FechaI = ListEmitidos[ControlIndice].FechaEmision;
                DateTime FechaF = ListEmitidos[ControlIndice].FechaEmision;
                TimeSpan DiffEmitidos = new TimeSpan();

                // Walks through adjacent pairs. A gap of at most DiasRespaldo days extends the
                // open range to the next day; a larger gap closes the range and opens a new one at
                // the next day; the last element closes whatever range is open. With DiasRespaldo
                // 7 and mismatched days 1, 5 and 20 of a month: 1→5 is 4 days, so the range grows
                // to 1–5; 5→20 is 15 days, so 1–5 is added and 20–20 is opened; the last element
                // adds 20–20.
                for (int i = 0; i < ListEmitidos.Count; i++)
                {
                    if (i == ListEmitidos.Count - 1)
                    {
                        ListSolicitudes.Add(new FechaSolicitudes(FechaI, FechaF, RFC));
                    }
                    else
                    {
                        DiffEmitidos = ListEmitidos[i + 1].FechaEmision - ListEmitidos[i].FechaEmision;

                        // TimeSpan.Days truncates to whole days. The day entries all share one
                        // time of day, so the gap here is exact.
                        if (DiffEmitidos.Days <= DiasRespaldo)
                        {
                            FechaF = ListEmitidos[i + 1].FechaEmision;
                        }
                        else
                        {
                            ListSolicitudes.Add(new FechaSolicitudes(FechaI, FechaF, RFC));
                            FechaI = ListEmitidos[i + 1].FechaEmision;
                            FechaF = FechaI;
                        }
                    }
                }

                return ListSolicitudes;
            }
            catch (Exception ex)
            {
                throw new Exception("GetFechaSolicitudesxEmitidos: " + ex.Message);
            }
        }

        /// <summary>
        /// Groups received mismatch days into ranges the same way GetFechaSolicitudesxEmitidos
        /// does, using FechaRecibido and the same DiasRespaldo threshold. The RFC passed in is
        /// stored on every range, and because it is non-empty, GenerarSolicitudesUsuariobyFechas
        /// types those requests as Recibidos.
        /// </summary>
        public List<FechaSolicitudes> GetFechaSolicitudesxRecibidos(List<DiarioRecibidos> ListRecibidos, List<FechaSolicitudes> ListSolicitudes, string RFC)
        {
            try
            {
                int ControlIndice = 0;

                if (ListRecibidos == null || ListRecibidos.Count == 0)
                {
                    return ListSolicitudes;
                }

                DateTime FechaI = ListRecibidos[ControlIndice].FechaRecibido;
                DateTime FechaF = ListRecibidos[ControlIndice].FechaRecibido;
                TimeSpan DiffRecibidos = new TimeSpan();

                for (int i = 0; i < ListRecibidos.Count; i++)
                {
                    if (i == ListRecibidos.Count - 1)
                    {
                        ListSolicitudes.Add(new FechaSolicitudes(FechaI, FechaF, RFC));
                    }
                    else
                    {
                        DiffRecibidos = ListRecibidos[i + 1].FechaRecibido - ListRecibidos[i].FechaRecibido;

                        if (DiffRecibidos.Days <= DiasRespaldo)
                        {
                            FechaF = ListRecibidos[i + 1].FechaRecibido;
                        }
                        else
                        {
                            ListSolicitudes.Add(new FechaSolicitudes(FechaI, FechaF, RFC));
                            FechaI = ListRecibidos[i + 1].FechaRecibido;
                            FechaF = FechaI;
                        }
                    }
                }

                return ListSolicitudes;
            }
            catch (Exception ex)
            {
                throw new Exception("GetFechaSolicitudesxEmitidos: " + ex.Message);
            }
        }


        #endregion

    }
}
