/*
 * Runs the same day-by-day comparison of SAT metadata counts with locally stored CFDI counts for
 * the company RFC, but decides mismatches on each day's combined emitted plus received total.
 * ExecuteExaminarDiario builds the Diario list, fills in SAT counts and then local counts,
 * collects the dates whose totals differ through GetFechasSinRegistro, passes them to
 * getFechasSolicitudes, and hands the resulting list to GenerarSolicitudesUsuariobyFechas. As in
 * CLS_VerificacionCFDIBAL, the list-filling helpers update and return the list they receive, and
 * all queries use the constructor's connection string.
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
    public class CLS_VerificacionCfdi_BAL
    {
        private CLS_CompaniaBAL CompaniaBAL;
        private CLS_MetadatosSAT_BAL MetadatosSATBAL;
        /// <summary>
        /// Gap threshold in days, read by getFechasSolicitudes when it compares consecutive pending
        /// dates.
        /// </summary>
        private int DiasRespaldo = 7; //Debe corresponder con el mismo valor que en la base de datos de MetadatosSAT.
        private string ConnectionString { get; set; }

        /// <summary>
        /// Company data and SAT metadata share one connection string; this class holds no
        /// user-request BAL.
        /// </summary>
        public CLS_VerificacionCfdi_BAL(string ConnectionString)
        {
            this.CompaniaBAL = new CLS_CompaniaBAL() { ConnectionString = ConnectionString };
            this.MetadatosSATBAL = new CLS_MetadatosSAT_BAL() { ConnectionString = ConnectionString };
            this.ConnectionString = ConnectionString;

        }

        /// Recibe como parametro la fecha inicial y la fecha final para poder examinar los comprobantes en la base de datos
        /// y generar solicitudes de usuario por si falta un comprobante
        public void ExecuteExaminarDiario(DateTime FechaInicial, DateTime FechaFinal)
        {
            // Every failure below, including the two validation errors, is rethrown with an
            // "ExaminarDiario: " prefix, so messages nest, for example "ExaminarDiario:
            // CargarConteoComprobantes: ...".
            try
            {
                //Recuperar datos de la empresa.
                CLS_CompaniaInfo iCompaniaInfo = CompaniaBAL.GetCompaniaInfo();

                if (iCompaniaInfo == null)
                {
                    throw new Exception("No se ha configurado los datos de la empresa");
                }

                List<Diario> DiarioList = new List<Diario>();
                List<DateTime> ListFechasPendientes = new List<DateTime>();

                //Verificar fechas
                if (FechaInicial.Date > FechaFinal.Date)
                {
                    // Here the date order is checked only after the company lookup, so a missing
                    // company is reported first even when the dates are reversed.
                    throw new Exception("La fecha de inicio no puede ser mayor a la fecha final");
                }

                //Obtener lista de diario
                TimeSpan DiffFechas = FechaFinal.Date - FechaInicial.Date;

                //Llenar informacion y resultado se guarda en DiarioList.
                DiarioList = CargarListaDiario(FechaInicial, DiffFechas.Days, DiarioList);

                //Obtener conteo para comparar
                DiarioList = CargarConteoMetadatos(DiarioList, iCompaniaInfo.Rfc, FechaInicial, FechaFinal);
                // Both count loaders must finish before GetFechasSinRegistro, which reads all four
                // counters of each day.
                DiarioList = CargarConteoComprobantes(DiarioList, iCompaniaInfo.Rfc, FechaInicial, FechaFinal);

                //Buscamos las fechas inconsistentes
                ListFechasPendientes = GetFechasSinRegistro(DiarioList);

                //Buscar fechas para solicitudes.
                List<FechaSolicitudes> ListSolicitudes = new List<FechaSolicitudes>();
                // getFechasSolicitudes returns the same list object it is given.
                ListSolicitudes = getFechasSolicitudes(ListSolicitudes, ListFechasPendientes, DiarioList);

                //Generar una solicitud de Usuario por sombra.

                GenerarSolicitudesUsuariobyFechas(ListSolicitudes);

            }
            catch (Exception ex)
            {
                throw new Exception("ExaminarDiario: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a CFDI user request object for each range, with a new GUID and the current time.
        /// Errors are rethrown with this method's name.
        /// </summary>
        public void GenerarSolicitudesUsuariobyFechas(List<FechaSolicitudes> ListFechasSolicitudes)
        {
            try
            {
                foreach (FechaSolicitudes iFechaSolicitud in ListFechasSolicitudes)
                {
                    CLS_SolicitudUsuario_Info iSolicitud_Info = new CLS_SolicitudUsuario_Info();
                    iSolicitud_Info.Fecha = DateTime.Now;
                    iSolicitud_Info.FechaInicial = iFechaSolicitud.FechaInicial;
                    iSolicitud_Info.FechaFinal = iFechaSolicitud.FechaFinal;
                    iSolicitud_Info.IdInterno = Guid.NewGuid().ToString();
                    iSolicitud_Info.TipoSolicitud = CLS_SolicitudUsuario_Info.Tipo_Solicitud.CFDI.ToString();
                    iSolicitud_Info.TipoComprobante = CLS_SolicitudUsuario_Info.Tipo_Comprobante.Emitidos;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GenerarSolicitudesUsuariobyFechas: " + ex.Message);
            }
        }

        /// <summary>
        /// Same construction as CLS_VerificacionCFDIBAL.CargarListaDiario: DiffDias + 1 consecutive
        /// days, so DiffDias 0 gives a single entry for Fecha.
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
        /// Fills in the SAT emitted and received counts and the company RFC for each day from the
        /// metadata records in the range, matching days by their short date string. Each matching
        /// record queries its day's count again and overwrites it. Every matching record must fall
        /// on a day in the list; otherwise Find returns null and the assignment throws.
        /// </summary>
        public List<Diario> CargarConteoMetadatos(List<Diario> ListDiario, string RFC, DateTime FechaInicial, DateTime FechaFinal)
        {
            try
            {
                List<CLS_MetadatoSAT_Info> ListMetadatosSAT = MetadatosSATBAL.GetEntityObjectByRankFechas(FechaInicial, FechaFinal);

                foreach (CLS_MetadatoSAT_Info iMetadatosSAT in ListMetadatosSAT)
                {
                    if (iMetadatosSAT.RFCEmisor == RFC)
                    {
                        ListDiario.Find(x => x.Fecha.ToShortDateString() == iMetadatosSAT.FechaEmision.ToShortDateString()).CantidadEmitidosSAT
                            = MetadatosSATBAL.ConteoMetadatosEmitidos(iMetadatosSAT.FechaEmision.ToShortDateString(), RFC, ConnectionString);

                        ListDiario.Find(x => x.Fecha.ToShortDateString() == iMetadatosSAT.FechaEmision.ToShortDateString()).RfcEmisor = iMetadatosSAT.RFCEmisor;

                    }

                    // Checked independently of the emitter test, so a record with the company on
                    // both sides fills both counters.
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
        /// A row's Fecha is matched to a day entry by calendar date only, so the time of day is
        /// ignored.
        /// </summary>
        public List<Diario> CargarConteoComprobantes(List<Diario> ListDiario, string RFC, DateTime FechaInicial, DateTime FechaFinal)
        {
            try
            {
                DateTime Fecha;

                // Both tables must have Fecha and cantidad columns. A null cantidad or a date
                // outside the day list throws, and the error is rethrown with this method's name.
                DataTable dtCantidadEmitidos = MetadatosSATBAL.ConsultarEmitidosBD(FechaInicial, FechaFinal, RFC, ConnectionString);
                DataTable dtCantidadRecibidos = MetadatosSATBAL.ConsultarRecibidosBD(FechaInicial, FechaFinal, RFC, ConnectionString);

                foreach (DataRow fila in dtCantidadEmitidos.Rows)
                {
                    Fecha = Convert.ToDateTime(fila["Fecha"]);
                    int cantidad = Convert.ToInt32(fila["cantidad"]);
                    ListDiario.Find(x => x.Fecha.Date == Fecha.Date).CantidadEmitidosBD = cantidad;
                }

                foreach (DataRow fila in dtCantidadRecibidos.Rows)
                {
                    Fecha = Convert.ToDateTime(fila["Fecha"]);
                    int cantidad = Convert.ToInt32(fila["cantidad"]);
                    // Repeated dates overwrite the count; they do not add up.
                    ListDiario.Find(x => x.Fecha.Date == Fecha.Date).CantidadRecibidosBD = cantidad;
                }

                return ListDiario;
            }
            catch (Exception ex)
            {
                throw new Exception("CargarConteoComprobantes: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists, in day order, each date whose SAT total (emitted + received) differs from the
        /// local total. Because only the sums are compared, differences can cancel out: SAT 3
        /// emitted and 2 received against 4 and 1 locally gives 5 = 5, so that day is not listed.
        /// No RFC field is checked here, so a day with local documents and no SAT metadata is
        /// listed.
        /// </summary>
        public List<DateTime> GetFechasSinRegistro(List<Diario> ListDiario)
        {
            try
            {
                List<DateTime> ListFechas = new List<DateTime>();

                foreach (Diario iDiario in ListDiario)
                {
                    int sumaSAT = iDiario.CantidadEmitidosSAT + iDiario.CantidadRecibidoSAT;
                    int sumaBD = iDiario.CantidadEmitidosBD + iDiario.CantidadRecibidosBD;

                    if (sumaSAT != sumaBD)
                    {
                        ListFechas.Add(iDiario.Fecha);
                    }
                }

                return ListFechas;

            }
            catch (Exception ex)
            {
                throw new Exception("GetFechasSinRegistro: " + ex.Message);
            }
        }

        public List<FechaSolicitudes> getFechasSolicitudes(List<FechaSolicitudes> ListFechaSolicitudes, List<DateTime> ListFechas, List<Diario> ListDiario)
        {
            try
            {
                // With no pending dates, the given list is returned as is.
                if (ListFechas == null || ListFechas.Count == 0)
                {
                    return ListFechaSolicitudes;
                }

                int ControlIndice = 0;
                DateTime FechaI = ListFechas[ControlIndice];
                DateTime FechaF = ListFechas[ControlIndice];
                TimeSpan Diff = new TimeSpan();

                for (int i = 0; i < ListFechas.Count; i++)
                {
                    if (i != ListFechas.Count - 1)
                    {
                        Diff = ListFechas[i + 1] - ListFechas[i];

                        if (Diff.Days <= DiasRespaldo)
                        {
                            DateTime interno = ListFechas[i + 1];
                        }
                        else
                        {
                            DateTime interno = ListFechas[i + 1];
                        }

                    }

                }

                return ListFechaSolicitudes;
            }
            catch (Exception ex)
            {
                throw new Exception("VerificarDiffDias: " + ex.Message);
            }
        }

    }
}
