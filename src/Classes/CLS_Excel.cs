/*
 * Exports query results to .xlsx files one day at a time, across a date range read from the
 * config's parameters. Each ExportReportToExcel overload loops over the days, resolves a
 * connection once through ObtenerProjectId and GetConnectionString (which also repoint the global
 * CONFIG), queries the day, and passes the table to the writer chosen by ExportTypeToExcel: sheets
 * of one workbook, one workbook per day, or files cut to a fixed row count. The writers share
 * static state, namely the pending chunk _DtParaExcel, the part counter _contador, the open
 * DevExpress workbook and the summary table _dt, so every entry point resets that state and tells
 * the writer which day is last, so it can save or flush. The payroll path instead builds a UNION
 * ALL over the projects listed in an XML file and runs it through SQL temp tables.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ClosedXML.Excel;
using DevExpress.Spreadsheet;
using DevExpress.Spreadsheet.Export;
using LORVAVEX.PROCNASA.DataAccess;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.GLOBAL;
using LORVAVEX.PROCNASA.BackgroundTask;
using LORVAVEX.MINETRA.CoreFoundation;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBOOK.DataLayer;
using LORVAVEX.MINETRA.CoreFoundation.Chk_Net.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Classes
{
    /// <summary>
    /// Every field and method is static, so all callers in the process share one set of export
    /// state: the same pending chunk, counter, workbook and summary table.
    /// </summary>
    public class CLS_Excel
    {
        #region Atributos
        /// <summary>
        /// Holds the rows of the chunk being written. In the row-limit writers it also keeps the
        /// rows carried from one day to the next. Null or empty means nothing is pending.
        /// </summary>
        private static DataTable _DtParaExcel;
        /// <summary>
        /// Running number appended to sheet names, table names and "_Part_n" file names. Each
        /// ExportReportToExcel overload and ExportReportToExcelToTable set it back to 1, so
        /// numbering continues across all the days of one run.
        /// </summary>
        private static int _contador = 1;

        private static XLWorkbook _MyWkSForExcel;
        /// <summary>
        /// Workbook that collects sheets across calls. bknueva or ExportarDatosHojas creates it,
        /// and GuardarDevexpress saves it, disposes it and sets it to null.
        /// </summary>
        private static DevExpress.Spreadsheet.Workbook _MyWkSForDevExpress;

        /// <summary>
        /// Fallback row limits, applied when the config's RowLimit is 0. The sheet writers use A,
        /// the per-day file writers use B and the chunk-file writers use C. The writer stores the
        /// value back into the config, so later calls in the same run see a non-zero limit.
        /// </summary>
        private static readonly int DefaultRowLimitA = 50000;
        private static readonly int DefaultRowLimitB = 500000;
        private static readonly int DefaultRowLimitC = 300000;

        /// <summary>
        /// Summary table named "Resumen", with one row per written chunk file. CrearTablaResumen
        /// creates it and the AddAfterTable overloads fill it. The overload of
        /// ExportarDatosArchivosSeparadosPorRowLimit that takes a path and two day numbers writes
        /// it to the summary workbook and then clears it.
        /// </summary>
        private static DataTable _dt;
        /// <summary>
        /// Project code that was active before the payroll loop starts switching projects. It is
        /// kept so VerifySelectProject can return to it afterwards.
        /// </summary>
        private static string _strConexionFisecal;
        /// <summary>
        /// Company data loaded by GetNominaSATFhaPago, whose Rfc filters the payroll projects file.
        /// The four-argument ObtenerProjectId declares locals with the same names, and inside that
        /// method they hide these fields.
        /// </summary>
        private static CLS_CompaniaBAL CompaniaBAL;
        private static CLS_CompaniaInfo CompaniaInfo;
        #endregion
        #region Métodos
        /// <summary>
        /// Runs the stored procedure once for each day from the start date to the end date and
        /// exports each day's table with the chosen writer, reporting progress through CallBack.
        /// This overload never creates the summary table, so the three-argument row-limit writer it
        /// uses adds no summary rows. Any failure, including a directory that cannot be created, is
        /// rethrown as a new Exception that carries only the inner message text.
        /// </summary>
        public static void ExportReportToExcel(CLS_BackgroundCallBack CallBack, CLS_ConfigExportExcel ConfigExportExcel)
        {
            try
            {
                // The directory is created before any query, so a bad path fails the run before
                // the database is touched.
                if (!Directory.Exists(ConfigExportExcel.DirectoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(ConfigExportExcel.DirectoryName);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                // Both ends are read from the same Parameters table that the loop later
                // overwrites. When the end date is before the start date, the loop body never
                // runs, nothing is written, and only the final "RESULTADOS EXPORTADOS" message is
                // sent.
                DateTime fechInicial = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);
                DateTime fechFinal = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate]);
                // These statics carry state between days. They are reset so a run never continues
                // a previous run's chunks or workbook.
                _DtParaExcel = null;
                _contador = 1;

                _MyWkSForExcel = null;
                _MyWkSForDevExpress = null;

                // Assigned only on a day where the connection string still has to be resolved.
                int ProjectId;

                TimeSpan ts = fechFinal - fechInicial;
                int i = 1;


                // The range includes both ends. For example, 1 to 31 January is 31 days, matching
                // ts.Days + 1.
                for (DateTime date = fechInicial; date <= fechFinal; date = date.AddDays(1), i++)
                {
                    // Each day begins with a progress message that shows its position i out of
                    // ts.Days + 1, along with the filter text. The StepCustom strings are read by
                    // whatever handles the callback.
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "RECALCULATE_PERCENTAGE",
                        MssgGral = string.Format("Procesando la factura: No.[{0}] de [{1}] {2} Fecha[{3}] de [{4}] ", i, (ts.Days + 1), Environment.NewLine, date.ToString("yyyy-MM-dd"), ConfigExportExcel.TextFilter)
                    });

                    // Each query runs for a single day. When the loop ends, the shared parameters
                    // hold the last date.
                    ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate] = date;
                    ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate] = date;

                    // The connection string is resolved only while it is empty. The first day's
                    // month and year pick the project, and every later day in the range reuses
                    // that same connection.
                    if (string.IsNullOrWhiteSpace(ConfigExportExcel.ConnectionString))
                    {
                        // Verifica que el proyecto se encuentre en la configuración del SISTEMA_SOFIS
                        ProjectId = ObtenerProjectId(date.Month, date.Year, ConfigExportExcel.RFCCompany);
                        ConfigExportExcel.ConnectionString = GetConnectionString(ProjectId);
                    }
                    // The next two messages announce the query for this day. They carry only the
                    // date and the filter text, no data.
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "CLOSE_FORM",
                        MssgGral = "Obteniendo información de la factura con Fecha " + Environment.NewLine + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                    });

                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                        MssgGral = "Obteniendo información del post-procedimiento seleccionado de la factura con Fecha " + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                    });

                    // The stored procedure receives the whole Parameters table, whose two date
                    // entries now hold this single day. A failure here is not caught per day, so
                    // it ends the run through the outer catch.
                    DataTable dtQuery = SqlHelper.GetTableFromStoredProcedure(ConfigExportExcel.NameStoreProcedure, ConfigExportExcel.Parameters, ConfigExportExcel.ConnectionString, 0);

                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "RECALCULATE_PERCENTAGE",
                        MssgGral = "Llenando tabla con resultados de la factura con Fecha " + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                    });
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                        MssgGral = string.Format("Se obtuvieron [{2}] registros de la factura con Fecha {0} - {1}", date.ToString("yyyy-MM-dd"), ConfigExportExcel.TextFilter, dtQuery.Rows.Count)
                    });

                    // Writers A and C are told whether this is the last day, so they know when to
                    // save or flush. Writer B writes each day on its own. An ExportType value that
                    // is not listed here exports nothing for the day, but the progress messages
                    // are still sent.
                    switch (ConfigExportExcel.ExportTypeToExcel)
                    {
                        case CLS_ConfigExportExcel.ExportType.A_SheetsByDate:
                            ExportarDatosHojasSeparadas(dtQuery, ConfigExportExcel, (date == fechFinal));
                            break;
                        case CLS_ConfigExportExcel.ExportType.B_FilesByDate:
                            ExportarDatosArchivosSeparados(dtQuery, ConfigExportExcel);
                            break;
                        case CLS_ConfigExportExcel.ExportType.C_FilesWithRowLimit:
                            ExportarDatosArchivosSeparadosPorRowLimit(dtQuery, ConfigExportExcel, (date == fechFinal));
                            break;

                    }
                }
                // Sent after the loop even when no day returned rows.
                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                    MssgGral = "RESULTADOS EXPORTADOS"
                });
            }
            catch (Exception ex)
            {
                // Only the inner message text is carried into the new exception.
                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs the same day-by-day export as the first overload, with these additions. It prepares
        /// the summary table, and can build payroll data instead of calling the stored procedure.
        /// It stops after one pass when a UUID list is given. It passes addNameFile to the
        /// row-limit writers, which then add one summary row for each file. After the loop,
        /// non-payroll runs also write a summary workbook from _dt.
        /// </summary>
        public static void ExportReportToExcel(CLS_BackgroundCallBack CallBack, CLS_ConfigExportExcel ConfigExportExcel, string addNameFile)
        {
            try
            {
                if (!Directory.Exists(ConfigExportExcel.DirectoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(ConfigExportExcel.DirectoryName);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                DateTime fechInicial = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);
                DateTime fechFinal = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate]);
                // Unlike the other statics, _dt is not cleared here. The summary writer clears it
                // after it saves.
                _DtParaExcel = null;
                _contador = 1;

                _MyWkSForExcel = null;
                _MyWkSForDevExpress = null;
                // The summary table must exist before any chunk adds rows to it.
                CrearTablaResumen();
                int ProjectId;

                TimeSpan ts = fechFinal - fechInicial;
                int i = 1;
                // Declared outside the loop, so the payroll branch and the stored procedure branch
                // both assign the variable that the messages and writers below read.
                DataTable dtQuery = new DataTable();
                // Unlike the first overload, i is advanced inside the body, after the export
                // switch.
                for (DateTime date = fechInicial; date <= fechFinal; date = date.AddDays(1))
                {
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "RECALCULATE_PERCENTAGE",
                        MssgGral = string.Format("Procesando la factura: No.[{0}] de [{1}] {2} Fecha[{3}] de [{4}] ", i, (ts.Days + 1), Environment.NewLine, date.ToString("yyyy-MM-dd"), ConfigExportExcel.TextFilter)
                    });

                    ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate] = date;
                    ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate] = date;

                    // As in the other overload, the project is chosen once, from the first day's
                    // month and year.
                    if (string.IsNullOrWhiteSpace(ConfigExportExcel.ConnectionString))
                    {
                        // Verifica que el proyecto se encuentre en la configuración del SISTEMA_SOFIS
                        ProjectId = ObtenerProjectId(date.Month, date.Year, ConfigExportExcel.RFCCompany);
                        ConfigExportExcel.ConnectionString = GetConnectionString(ProjectId);
                    }
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "CLOSE_FORM",
                        MssgGral = "Obteniendo información de la factura con Fecha " + Environment.NewLine + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                    });

                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                        MssgGral = "Obteniendo información del post-procedimiento seleccionado de la factura con Fecha " + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                    });

                    // Payroll reports use the built SQL unless FechaEmision is set. In every other
                    // case the stored procedure is used.
                    if (ConfigExportExcel.TypeReport.Contains("Nomina") && !ConfigExportExcel.FechaEmision)
                    {
                        // Start and end are both the current day. The RFC list, the UUID list and
                        // EntidadFederativa become filters in the generated SQL. Because start and
                        // end are in the same year, the cross-year rejection in
                        // GetNominaSATFhaPago cannot trigger from here.
                        dtQuery = GetNominaSATFhaPago(date, date, ConfigExportExcel.EntidadFederativa.ToString(), "FechaPago", ConfigExportExcel.RFCS, ConfigExportExcel.LISTUUIDS, ConfigExportExcel);

                        // A UUID list that returns no rows is treated as an error rather than as
                        // an empty export.
                        if (!string.IsNullOrWhiteSpace(ConfigExportExcel.LISTUUIDS) && (dtQuery == null || dtQuery.Rows.Count <= 0))
                        {
                            throw new Exception("El listado de UUIDS no actualizó el contenido del Excel.");
                        }
                    }
                    else
                    {
                        try
                        {
                            dtQuery = SqlHelper.GetTableFromStoredProcedure(ConfigExportExcel.NameStoreProcedure, ConfigExportExcel.Parameters, ConfigExportExcel.ConnectionString, 0);
                        }
                        catch (Exception)
                        {
                            // Any stored procedure failure is reported as no results for that
                            // date.
                            throw new Exception(String.Format("El reporte no obtuvo resultados para la fecha {0}", date));
                        }
                    }

                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "RECALCULATE_PERCENTAGE",
                        MssgGral = "Llenando tabla con resultados de la factura con Fecha " + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                    });
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                        MssgGral = string.Format("Se obtuvieron [{2}] registros de la factura con Fecha {0} - {1}", date.ToString("yyyy-MM-dd"), ConfigExportExcel.TextFilter, dtQuery.Rows.Count)
                    });

                    //SI VIENE UUID RESETEO LA FECHA DATE PARA QUE SOLO REALIZE UNA VEZ LA EXTRACCION
                    if (!string.IsNullOrWhiteSpace(ConfigExportExcel.LISTUUIDS))
                    {
                        // Setting date to fechFinal makes the date == fechFinal checks below true.
                        // The single UUID extraction is therefore flushed as the final chunk. The
                        // break after the export then ends the loop.
                        date = fechFinal;
                    }

                    // Same dispatch as the first overload, except that C chooses between the
                    // filtered and the plain four-argument row-limit writers.
                    switch (ConfigExportExcel.ExportTypeToExcel)
                    {
                        case CLS_ConfigExportExcel.ExportType.A_SheetsByDate:
                            ExportarDatosHojasSeparadas(dtQuery, ConfigExportExcel, (date == fechFinal));
                            break;
                        case CLS_ConfigExportExcel.ExportType.B_FilesByDate:
                            ExportarDatosArchivosSeparados(dtQuery, ConfigExportExcel);
                            break;
                        case CLS_ConfigExportExcel.ExportType.C_FilesWithRowLimit:
                            // A UUID or RFC filter switches to the naming used for filtered
                            // exports.
                            if (!string.IsNullOrWhiteSpace(ConfigExportExcel.LISTUUIDS) || !string.IsNullOrWhiteSpace(ConfigExportExcel.RFCS))
                            {
                                ExportarDatosArchivosSeparadosPorRowLimitFiltro(dtQuery, ConfigExportExcel, (date == fechFinal), addNameFile);
                            }
                            else
                            {
                                ExportarDatosArchivosSeparadosPorRowLimit(dtQuery, ConfigExportExcel, (date == fechFinal), addNameFile);
                            }

                            break;

                    }
                    // The counter is advanced here rather than in the for header, so the UUID
                    // break above still leaves it consistent.
                    i++;
                    // With a UUID list the query does not depend on the day, so one pass is
                    // enough.
                    if (!string.IsNullOrWhiteSpace(ConfigExportExcel.LISTUUIDS))
                    {
                        break;
                    }
                }
                // fechaInicioServer is the start date as yyyyMMdd, so the summary path depends
                // only on the start date and the output directory.
                string fechaInicioServer = fechInicial.ToString("yyyyMMdd");
                var newPathServer = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, "ExtraccionReportesMasivos_" + fechaInicioServer + "_" + fechInicial.ToString("yyyyMMdd") + ".xlsx");
                // The day of the month is passed as dayStar, and the whole yyyyMMdd value as an
                // int is passed as dayEnd. GetTableWithCount hands both on unchanged to
                // ObtenerProjectId as its month and year arguments.
                if (!ConfigExportExcel.TypeReport.Contains("Nomina"))
                {
                    // Payroll runs do not produce this summary file. The file name repeats the
                    // start date in both positions. For example, 2024-03-01 gives
                    // "ExtraccionReportesMasivos_20240301_20240301.xlsx".
                    ExportarDatosArchivosSeparadosPorRowLimit(_dt, newPathServer, Convert.ToInt32(fechInicial.ToString("dd")), Convert.ToInt32(fechInicial.ToString("yyyyMMdd")));
                }

                // Sent whether or not the summary workbook was written.
                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                    MssgGral = "RESULTADOS EXPORTADOS"
                });

            }
            catch (Exception ex)
            {
                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Moves fileName into the export directory under a name built from UUIDorRFC,
        /// ConfigExportExcel.FileName and type. When fileName does not exist, nothing happens. No
        /// failure reaches the caller, because errors are only written to the console, so only the
        /// file system shows whether the rename took place.
        /// </summary>
        public static void ChangeFilename(string fileName, CLS_ConfigExportExcel ConfigExportExcel, string UUIDorRFC, string type)
        {
            if (System.IO.File.Exists(fileName))
            {

                try
                {
                    // The target is "<UUIDorRFC>_<FileName>_<type>.xlsx" in the export directory.
                    // An existing file with that name is deleted first.
                    var newName = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, UUIDorRFC + "_" + ConfigExportExcel.FileName + "_" + type + ".xlsx");

                    if (System.IO.File.Exists(newName))
                    {
                        try
                        {
                            System.IO.File.Delete(newName);
                        }
                        catch (Exception ex)
                        {
                            // Failures are only written to the console. The move below may then
                            // fail too, and that failure is also only logged.
                            Console.WriteLine("Error al intentar eliminar archivo: " + ex.Message);
                        }
                    }

                    System.IO.File.Move(fileName, newName);
                    Console.WriteLine("Cambio de nombre realizado exitosamente");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error al cambiar nombre del archivo: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Exports a table the caller already has, for the start date only, with no database query
        /// and no connection lookup. The parameter _dt hides the static summary table of the same
        /// name, so everything below works on the caller's table, and the progress counts show its
        /// row count.
        /// </summary>
        public static void ExportReportToExcelToTable(CLS_BackgroundCallBack CallBack, CLS_ConfigExportExcel ConfigExportExcel, DataTable _dt)
        {
            try
            {
                if (!Directory.Exists(ConfigExportExcel.DirectoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(ConfigExportExcel.DirectoryName);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                DateTime fechInicial = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);
                DateTime fechFinal = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate]);
                _DtParaExcel = null;
                _contador = 1;

                _MyWkSForExcel = null;
                _MyWkSForDevExpress = null;

                // The provided table is exported as a single date, the start date.
                DateTime date = fechInicial;

                // The same progress messages as the looping overloads, sent once.
                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "CLOSE_FORM",
                    MssgGral = "Obteniendo información de la factura con Fecha " + Environment.NewLine + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                });

                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                    MssgGral = "Obteniendo información del post-procedimiento seleccionado de la factura con Fecha " + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                });

                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "RECALCULATE_PERCENTAGE",
                    MssgGral = "Llenando tabla con resultados de la factura con Fecha " + date.ToString("yyyy-MM-dd") + " - " + ConfigExportExcel.TextFilter
                });
                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                    MssgGral = string.Format("Se obtuvieron [{2}] registros de la factura con Fecha {0} - {1}", date.ToString("yyyy-MM-dd"), ConfigExportExcel.TextFilter, _dt.Rows.Count)
                });

                // Each writer that takes a last-day flag gets true, so its output is saved within
                // this single call.
                switch (ConfigExportExcel.ExportTypeToExcel)
                {
                    case CLS_ConfigExportExcel.ExportType.A_SheetsByDate:
                        ExportarDatosHojasSeparadas(_dt, ConfigExportExcel, true);
                        break;
                    case CLS_ConfigExportExcel.ExportType.B_FilesByDate:
                        ExportarDatosArchivosSeparados(_dt, ConfigExportExcel);
                        break;
                    case CLS_ConfigExportExcel.ExportType.C_FilesWithRowLimit:
                        // Passes true so any rows held over from an earlier run are flushed.
                        ExportarDatosArchivosSeparadosPorRowLimit(_dt, ConfigExportExcel, true);
                        break;
                }
                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "AUTO_CLOSING_CALLBACKMSG",
                    MssgGral = "RESULTADOS EXPORTADOS"
                });
            }
            catch (Exception ex)
            {
                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// This variant sends no progress events.
        /// </summary>
        public static void ExportReportToExcel(CLS_ConfigExportExcel ConfigExportExcel)
        {
            try
            {
                // Apart from the missing callback, this follows the first overload: it creates the
                // directory, resets the statics, queries each day and dispatches to the writer.
                if (!Directory.Exists(ConfigExportExcel.DirectoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(ConfigExportExcel.DirectoryName);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                DateTime fechInicial = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);
                DateTime fechFinal = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate]);
                _DtParaExcel = null;
                _contador = 1;

                _MyWkSForExcel = null;
                _MyWkSForDevExpress = null;

                // No closing message is sent either, so a caller learns of success only because no
                // exception was thrown.
                for (DateTime date = fechInicial; date <= fechFinal; date = date.AddDays(1))
                {
                    ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate] = date;
                    ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate] = date;


                    // Resolved once, from the first day of the range. Later days keep this
                    // connection.
                    if (string.IsNullOrWhiteSpace(ConfigExportExcel.ConnectionString))
                    {
                        // Verifica que el proyecto se encuentre en la configuración del SISTEMA_SOFIS
                        int ProjectId = ObtenerProjectId(date.Month, date.Year, ConfigExportExcel.RFCCompany);
                        ConfigExportExcel.ConnectionString = GetConnectionString(ProjectId);
                    }

                    DataTable dtQuery = SqlHelper.GetTableFromStoredProcedure(ConfigExportExcel.NameStoreProcedure, ConfigExportExcel.Parameters, ConfigExportExcel.ConnectionString, 0);

                    switch (ConfigExportExcel.ExportTypeToExcel)
                    {
                        case CLS_ConfigExportExcel.ExportType.A_SheetsByDate:
                            ExportarDatosHojasSeparadas(dtQuery, ConfigExportExcel, (date == fechFinal));
                            break;
                        case CLS_ConfigExportExcel.ExportType.B_FilesByDate:
                            ExportarDatosArchivosSeparados(dtQuery, ConfigExportExcel);
                            break;
                        case CLS_ConfigExportExcel.ExportType.C_FilesWithRowLimit:
                            ExportarDatosArchivosSeparadosPorRowLimit(dtQuery, ConfigExportExcel, (date == fechFinal));
                            break;
                    }



                }
            }
            catch (Exception ex)
            {

                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Adds one or more sheets for the current day to the shared workbook, and on the last day
        /// saves that workbook. The date comes from the Parameters start entry, which the day loops
        /// set to the current day, so the saved file is named after the last day of the range. For
        /// example, a three-day run produces one file named after the third day that holds the
        /// sheets of all three days.
        /// </summary>
        private static void ExportarDatosHojasSeparadas(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel, bool esFinTablaPost)
        {
            try
            {
                DateTime fechPost = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                // A RowLimit of 0 is replaced once and stays changed on the shared config for
                // later calls.
                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitA;
                }

                // The same date appears twice, once as yyyy-MM-dd and once as yyyyMMdd. Under the
                // es-MX culture both are plain Gregorian digits. For a day D, the path is "<D as
                // yyyy-MM-dd> - <D as yyyyMMdd>_<FileName>.xlsx" in the export directory.
                var ExportName = fechPost.ToString("yyyy-MM-dd") + " - " + fechPost.ToString("yyyyMMdd", System.Globalization.CultureInfo.CreateSpecificCulture("es-Mx"));
                var DirectorioNombreArchivo = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, ExportName + "_" + ConfigExportExcel.FileName + ".xlsx");
                // A null or empty day adds no sheet and leaves _contador unchanged, but the save
                // below still runs on the last day.
                if (dtQuery != null && dtQuery.Rows.Count > 0)
                {
                    // Column filtering changes the table that was passed in, before any row is
                    // copied into a sheet.
                    dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);

                    // In sheets-by-date mode a single workbook collects every day's sheets. It is
                    // saved only on the final day, as below.
                    if (_MyWkSForDevExpress == null)
                    {
                        bknueva();
                    }
                    if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                    {
                        // Splits the day into sheets of RowLimit rows. For example, 120000 rows
                        // with the default 50000 give sheets _1, _2 and _3 of 50000, 50000 and
                        // 20000 rows.
                        for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                        {
                            // Skip and Take copy at most RowLimit rows starting at i. Because i is
                            // always below the row count, each slice has at least one row, which
                            // CopyToDataTable requires.
                            _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                            _DtParaExcel.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                            // This check repeats the condition of the enclosing if, so every slice
                            // in this loop gets the _contador suffix.
                            if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                            {
                                // _contador runs through the whole export, not per day. For
                                // example, if the first day is written as one sheet it leaves the
                                // counter at 2, so a second day of 120000 rows becomes sheets _2,
                                // _3 and _4.
                                _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                            }
                            ExportarDatosHojas(_DtParaExcel);
                            _contador++;
                        }
                    }
                    else
                    {
                        // A day that fits on one sheet keeps the bare name without a counter, but
                        // _contador still advances.
                        dtQuery.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                        ExportarDatosHojas(dtQuery);
                        _contador++;
                    }

                }
                // The save happens on the last day even if that day had no rows, so earlier days'
                // sheets are still written.
                if (esFinTablaPost)
                {
                    GuardarDevexpress(DirectorioNombreArchivo);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Builds sheets the same way as ExportarDatosHojasSeparadas and differs only in the save
        /// step at the end. Because any call that is not final, or has no rows, throws, this
        /// variant completes only as a single call with esFinTablaPost true. In a multi-day loop it
        /// would stop on the first day.
        /// </summary>
        private static void ExportarDatosHojasSeparadasValidando(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel, bool esFinTablaPost)
        {
            try
            {
                DateTime fechPost = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitA;
                }

                var ExportName = fechPost.ToString("yyyy-MM-dd") + " - " + fechPost.ToString("yyyyMMdd", System.Globalization.CultureInfo.CreateSpecificCulture("es-Mx"));
                var DirectorioNombreArchivo = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, ExportName + "_" + ConfigExportExcel.FileName + ".xlsx");
                if (dtQuery != null && dtQuery.Rows.Count > 0)
                {
                    dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);

                    if (_MyWkSForDevExpress == null)
                    {
                        bknueva();
                    }
                    if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                    {
                        for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                        {
                            _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                            _DtParaExcel.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                            if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                            {
                                _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                            }
                            ExportarDatosHojas(_DtParaExcel);
                            _contador++;
                        }
                    }
                    else
                    {
                        dtQuery.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                        ExportarDatosHojas(dtQuery);
                        _contador++;
                    }

                }
                // Only a final call that has rows saves the file. Every other call ends in the
                // exception below.
                if (esFinTablaPost && dtQuery != null && dtQuery.Rows.Count > 0)
                {
                    GuardarDevexpress(DirectorioNombreArchivo);
                }
                else
                {
                    throw new Exception(string.Format("No se obtuvieron resultados para el periodo {0} - {1}", ConfigExportExcel.ParameterNameStartDate, ConfigExportExcel.ParameterNameEndDate));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes the current day to a workbook of its own and saves it within the same call, so
        /// nothing carries between days except _contador. A null or empty day writes no file.
        /// </summary>
        private static void ExportarDatosArchivosSeparados(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel)
        {
            try
            {
                // fechPost supplies both the date part and the time part of the file name.
                DateTime fechPost = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                // The default for files by date is DefaultRowLimitB. It applies only when no limit
                // is set.
                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitB;
                }

                if (dtQuery != null && dtQuery.Rows.Count > 0)
                {
                    dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);
                    // Every day gets its own workbook, saved at the end of this call.
                    bknueva();
                    // "hh" is a 12-hour clock.
                    var strnombre_hoja = fechPost.ToString("yyyy-MM-dd") + " - " + fechPost.ToString("yyyyMMdd", System.Globalization.CultureInfo.CreateSpecificCulture("es-Mx")) + "_" + fechPost.ToString("hh-mm-ss") + "hrs";

                    // For a day D at midnight the path is "<D yyyy-MM-dd> - <D
                    // yyyyMMdd>_12-00-00hrs_<FileName>.xlsx". The time comes from the date
                    // parameter, not from the clock, and hh shows hour 0 as 12.
                    var DirectorioNombreArchivo = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, strnombre_hoja + "_" + ConfigExportExcel.FileName + ".xlsx");

                    // Above RowLimit, the day is split into numbered sheets of one workbook, as in
                    // sheets mode. A day that fits keeps one unnumbered sheet and, unlike sheets
                    // mode, does not advance _contador.
                    if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                    {
                        for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                        {
                            _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                            _DtParaExcel.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                            if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                            {
                                _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                            }
                            ExportarDatosHojas(_DtParaExcel);
                            _contador++;
                        }
                    }
                    else
                    {
                        dtQuery.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                        ExportarDatosHojas(dtQuery);
                    }

                    // Saving disposes the workbook and clears the field, so the next day's bknueva
                    // starts from an empty workbook.
                    GuardarDevexpress(DirectorioNombreArchivo);


                }


            }
            catch (Exception ex)
            {

                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Performs the same steps as the two-argument overload.
        /// </summary>
        private static void ExportarDatosArchivosSeparados(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel, string NombreArchivo)
        {
            try
            {
                DateTime fechPost = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitB;
                }

                if (dtQuery != null && dtQuery.Rows.Count > 0)
                {
                    dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);
                    bknueva();
                    var strnombre_hoja = fechPost.ToString("yyyy-MM-dd") + " - " + fechPost.ToString("yyyyMMdd", System.Globalization.CultureInfo.CreateSpecificCulture("es-Mx")) + "_" + fechPost.ToString("hh-mm-ss") + "hrs";

                    var DirectorioNombreArchivo = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, strnombre_hoja + "_" + ConfigExportExcel.FileName + ".xlsx");

                    if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                    {
                        for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                        {
                            _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                            _DtParaExcel.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                            if (dtQuery.Rows.Count > ConfigExportExcel.RowLimit)
                            {
                                _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                            }
                            ExportarDatosHojas(_DtParaExcel);
                            _contador++;
                        }
                    }
                    else
                    {
                        dtQuery.TableName = "Tabla_" + fechPost.ToString("yyyy-MM-dd");
                        ExportarDatosHojas(dtQuery);
                    }

                    GuardarDevexpress(DirectorioNombreArchivo);
                }
            }
            catch (Exception ex)
            {

                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes the day's rows into separate files and carries a short remainder into the next
        /// call through _DtParaExcel, so file boundaries do not follow day boundaries. Every file
        /// except the final one holds exactly RowLimit rows, and only the final call writes a
        /// shorter file. Each file is built and saved by ExportDataTableToExcel, and this overload
        /// records no summary rows.
        /// </summary>
        private static void ExportarDatosArchivosSeparadosPorRowLimit(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel, bool esFinTablaPost)
        {
            try
            {
                // FechaDefault is the current day. Rows carried from earlier days end up in files
                // named after the day on which they are written.
                DateTime FechaDefault = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitC;
                }

                // Filtering runs before the merge, so carried rows and today's rows share the same
                // reduced column set.
                dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);
                // Rows held over from the previous day go ahead of today's rows, so chunks stay
                // full across day boundaries. The holder is cleared right after, so the same rows
                // cannot be merged twice.
                if (_DtParaExcel != null && _DtParaExcel.Rows.Count > 0)
                {
                    _DtParaExcel.Merge(dtQuery);
                    dtQuery = _DtParaExcel;
                    _DtParaExcel = null;
                }
                // The plain name is used only when neither naming condition below holds, which is
                // a non-final day whose merged table has exactly RowLimit rows. Any other
                // non-final day either carries its remainder or exceeds RowLimit and gets
                // "_Part_n" names.
                string XLWFileName = "Tabla_" + FechaDefault.ToString("yyyyMMdd");
                var XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, XLWFileName + "_" + ConfigExportExcel.FileName + ".xlsx");

                // A merged table with 0 rows skips the loop, so a final day with nothing pending
                // writes no file.
                for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                {
                    // When this is not the last day and the remaining rows do not fill a whole
                    // chunk, they are held in _DtParaExcel and the loop stops. The next call
                    // merges them in first. For example, with RowLimit 300000 and 700000 rows, two
                    // files of 300000 are written and 100000 rows are carried over.
                    if (((i + ConfigExportExcel.RowLimit) > dtQuery.Rows.Count) & (esFinTablaPost == false))
                    {
                        _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                        break;
                    }

                    // The slice is copied into a new table, so disposing it after the write leaves
                    // dtQuery intact for the next slice.
                    _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                    _DtParaExcel.TableName = "Tabla_" + FechaDefault.ToString("yyyyMMdd");

                    // A file gets a "_Part_n" name when the day exceeds RowLimit or this is the
                    // final flush. The name carries the start and end date parameters and the
                    // running _contador.
                    if ((dtQuery.Rows.Count > ConfigExportExcel.RowLimit) | esFinTablaPost)
                    {
                        _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                        // In the day loops both entries hold the current day, so the two dates in
                        // the name match. ExportReportToExcelToTable leaves the original range in
                        // place, so there they show the start and end dates.
                        DateTime fechaInicio = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate].ToString());
                        DateTime fechaFin = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameEndDate].ToString());
                        // For example, FileName "Rep", 2024-03-05 and _contador 2 give
                        // "Tabla_20240305_Rep_2024-03-05_2024-03-05_Part_2.xlsx".
                        XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, string.Format("{0}_{1}_{2}_{3}_Part_{4}.xlsx", XLWFileName, ConfigExportExcel.FileName, fechaInicio.ToString("yyyy-MM-dd"), fechaFin.ToString("yyyy-MM-dd"), _contador));
                    }
                    // Every chunk is a separate workbook that is saved at once. The shared
                    // DevExpress workbook is not used here.
                    ExportDataTableToExcel(_DtParaExcel, XLWFileNamePath);
                    _DtParaExcel.Dispose();
                    _DtParaExcel = null;
                    // The counter advances only after a file is written, so carried rows do not
                    // use up a number.
                    _contador++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error en ExportarDatosArchivosSeparadosPorRowLimit: " + ex.Message);
            }
        }

        /// <summary>
        /// Chunks and carries rows like the three-argument overload. It names files from the
        /// FileName argument instead of the date, and adds a summary row to _dt for every file
        /// written. CrearTablaResumen creates _dt only while it is still null.
        /// </summary>
        private static void ExportarDatosArchivosSeparadosPorRowLimit(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel, bool esFinTablaPost, string FileName)
        {
            try
            {
                DateTime FechaDefault = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitC;
                }

                dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);
                CrearTablaResumen();
                if (_DtParaExcel != null && _DtParaExcel.Rows.Count > 0)
                {
                    _DtParaExcel.Merge(dtQuery);
                    dtQuery = _DtParaExcel;
                    _DtParaExcel = null;
                }
                // FileName here is the addNameFile value given to ExportReportToExcel.
                string XLWFileName = "Tabla_" + FileName;
                var XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, XLWFileName + "_" + ConfigExportExcel.FileName + ".xlsx");

                for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                {
                    // Same carry-over rule as the three-argument overload. An incomplete last
                    // chunk waits for the next day unless esFinTablaPost is true.
                    if (((i + ConfigExportExcel.RowLimit) > dtQuery.Rows.Count) & (esFinTablaPost == false))
                    {
                        _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                        break;
                    }

                    _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                    _DtParaExcel.TableName = "Tabla_" + FechaDefault.ToString("yyyyMMdd");

                    if ((dtQuery.Rows.Count > ConfigExportExcel.RowLimit) | esFinTablaPost)
                    {
                        _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                        // For example, FileName "Rep", addNameFile "X" and _contador 3 give
                        // "Tabla_X_Rep_Part_3.xlsx".
                        XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, string.Format("{0}_{1}_Part_{2}.xlsx", XLWFileName, ConfigExportExcel.FileName, _contador));
                    }
                    // The file is written before the summary row is added, so a failed save adds
                    // no row.
                    ExportDataTableToExcel(_DtParaExcel, XLWFileNamePath);
                    // Each written chunk adds one summary row to _dt, with its row count and file
                    // name.
                    AddAfterTable(_DtParaExcel.Rows.Count, string.Format("{0}_{1}_Part_{2}.xlsx", XLWFileName, ConfigExportExcel.FileName, _contador), ConfigExportExcel);
                    _DtParaExcel.Dispose();
                    _DtParaExcel = null;
                    _contador++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error en ExportarDatosArchivosSeparadosPorRowLimit: " + ex.Message);
            }
        }

        /// <summary>
        /// Variant of the writer above, used when a UUID or RFC list is set. It chunks and carries
        /// rows the same way, and only the naming of numbered files changes. UUID lists get a
        /// time-stamped name, RFC lists add "_RFC" to the part name, and anything else falls back
        /// to the usual "_Part_n".
        /// </summary>
        private static void ExportarDatosArchivosSeparadosPorRowLimitFiltro(DataTable dtQuery, CLS_ConfigExportExcel ConfigExportExcel, bool esFinTablaPost, string FileName)
        {
            try
            {
                DateTime FechaDefault = Convert.ToDateTime(ConfigExportExcel.Parameters[ConfigExportExcel.ParameterNameStartDate]);

                if (ConfigExportExcel.RowLimit == 0)
                {
                    ConfigExportExcel.RowLimit = DefaultRowLimitC;
                }

                dtQuery = ValidarColumnasExportar(ConfigExportExcel.ColumnsToExclude, dtQuery);
                CrearTablaResumen();
                if (_DtParaExcel != null && _DtParaExcel.Rows.Count > 0)
                {
                    _DtParaExcel.Merge(dtQuery);
                    dtQuery = _DtParaExcel;
                    _DtParaExcel = null;
                }
                string XLWFileName = "Tabla_" + FileName;
                var XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, XLWFileName + "_" + ConfigExportExcel.FileName + ".xlsx");

                for (int i = 0; i < dtQuery.Rows.Count; i += ConfigExportExcel.RowLimit)
                {
                    // Same carry-over rule. Only the final day flushes a chunk smaller than
                    // RowLimit.
                    if (((i + ConfigExportExcel.RowLimit) > dtQuery.Rows.Count) & (esFinTablaPost == false))
                    {
                        _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                        break;
                    }

                    _DtParaExcel = dtQuery.Select().Skip(i).Take(ConfigExportExcel.RowLimit).CopyToDataTable();
                    _DtParaExcel.TableName = "Tabla_" + FechaDefault.ToString("yyyyMMdd");

                    if ((dtQuery.Rows.Count > ConfigExportExcel.RowLimit) | esFinTablaPost)
                    {
                        // The UUID list is checked before the RFC list, so when both are set the
                        // UUID naming applies.
                        if (!string.IsNullOrWhiteSpace(ConfigExportExcel.LISTUUIDS))
                        {
                            // UUID exports are named by the current time, so runs made in
                            // different seconds do not overwrite each other.
                            _DtParaExcel.TableName = DateTime.Now.ToString("yyyyMMdd") + "_UUIDS";
                            // For example, TypeReport "NominaConceptos" gives
                            // "<yyyyMMdd_HHmmss>_NominaConceptos.xlsx", where HH is the 24-hour
                            // clock.
                            XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + ConfigExportExcel.TypeReport + ".xlsx");
                        }
                        else if (!string.IsNullOrWhiteSpace(ConfigExportExcel.RFCS))
                        {
                            _DtParaExcel.TableName = string.Format("{0}_RFC_{1}", _DtParaExcel.TableName, _contador);
                            // For example, addNameFile "X", FileName "Rep" and _contador 2 give
                            // "Tabla_X_Rep_RFC_Part_2.xlsx".
                            XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, string.Format("{0}_{1}_RFC_Part_{2}.xlsx", XLWFileName, ConfigExportExcel.FileName, _contador));
                        }
                        else
                        {
                            _DtParaExcel.TableName = string.Format("{0}_{1}", _DtParaExcel.TableName, _contador);
                            XLWFileNamePath = System.IO.Path.Combine(ConfigExportExcel.DirectoryName, string.Format("{0}_{1}_Part_{2}.xlsx", XLWFileName, ConfigExportExcel.FileName, _contador));
                        }
                    }
                    ExportDataTableToExcel(_DtParaExcel, XLWFileNamePath);
                    AddAfterTable(_DtParaExcel.Rows.Count, string.Format("{0}_{1}_Part_{2}.xlsx", XLWFileName, ConfigExportExcel.FileName, _contador), ConfigExportExcel);
                    _DtParaExcel.Dispose();
                    _DtParaExcel = null;
                    _contador++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error en ExportarDatosArchivosSeparadosPorRowLimit: " + ex.Message);
            }
        }

        /// <summary>
        /// This writes the static _DtParaExcel, not dtQuery.
        /// </summary>
        private static void ExportDataTableToExcelClosedXML(DataTable dtQuery, string _path)
        {
            try
            {
                // Turning off ClosedXML's event tracking reduces its overhead for a workbook that
                // is only written. The sheet and its name come from _DtParaExcel.
                using (XLWorkbook wbClosedXML = new XLWorkbook(XLEventTracking.Disabled))
                {
                    wbClosedXML.Worksheets.Add(_DtParaExcel);
                    wbClosedXML.SaveAs(_path);
                    // Collect, wait for pending finalizers, then collect again. The second pass
                    // reclaims objects released by the finalizers.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    System.GC.Collect();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al escribir el archivo de Excel : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the procedure only to learn its column names.
        /// </summary>
        public static List<string> GetColumnsStoreProcedure(string spName, Hashtable parameters, string ConnectionString)
        {
            try
            {
                // A result with no rows still carries its columns, so the list is filled even when
                // the procedure returns nothing.
                DataTable dt = SqlHelper.GetTableFromStoredProcedure(spName, parameters, ConnectionString, 0);
                List<string> columns = new List<string>();
                // add columns to list of strings
                foreach (DataColumn column in dt.Columns)
                {
                    columns.Add(column.ColumnName);
                }
                return columns;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener columnas: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the given table's column names. spName, parameters and ConnectionString are not
        /// used.
        /// </summary>
        public static List<string> GetColumnsStoreProcedure2(string spName, Hashtable parameters, string ConnectionString, DataTable dt)
        {
            try
            {
                // A null dt makes the loop throw, and the error is reported as "Error al obtener
                // columnas".
                List<string> columns = new List<string>();
                // add columns to list of strings
                foreach (DataColumn column in dt.Columns)
                {
                    columns.Add(column.ColumnName);
                }
                return columns;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener columnas: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the given table and names the sheet after it.
        /// </summary>
        private static void ExportDataTableToExcel(DataTable dtQuery, string _path)
        {
            try
            {
                // Each call creates a new workbook with one sheet, and the using block disposes it
                // after the file is saved.
                using (DevExpress.Spreadsheet.Workbook IWBGeneralPeriodoDevExpress = new DevExpress.Spreadsheet.Workbook())
                {
                    Worksheet WkSInformacionFacDevExpress = IWBGeneralPeriodoDevExpress.Worksheets[0];
                    // The sheet is named after TableName. The chunk writers set names such as
                    // "Tabla_yyyyMMdd_n" before calling.
                    WkSInformacionFacDevExpress.Name = dtQuery.TableName;
                    // Import writes the column captions in row 0 and the data from row 1 onward,
                    // starting at column 0.
                    WkSInformacionFacDevExpress.Import(dtQuery, true, 0, 0);
                    CellRange CRRWkSInformacionFacDevExpress = WkSInformacionFacDevExpress.GetUsedRange();

                    // The used range becomes an Excel table whose first row is treated as the
                    // header.
                    IWBGeneralPeriodoDevExpress.Worksheets[0].Tables.Add(CRRWkSInformacionFacDevExpress, true);

                    Table TableWkSInformacionFacDevExpress = WkSInformacionFacDevExpress.Tables[0];
                    // Uses light table style 10, with row and column banding both turned off.
                    TableStyle SelectTableStyle = IWBGeneralPeriodoDevExpress.TableStyles[BuiltInTableStyleId.TableStyleLight10];
                    TableWkSInformacionFacDevExpress.Style = SelectTableStyle;
                    TableWkSInformacionFacDevExpress.ShowTableStyleRowStripes = false;
                    TableWkSInformacionFacDevExpress.ShowTableStyleColumnStripes = false;
                    IWBGeneralPeriodoDevExpress.SaveDocument(_path, DocumentFormat.Xlsx);
                }

                // The same full collection as the other writers, run after the workbook is
                // disposed.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al escribir el archivo de Excel : " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the summary workbook, with the data rows from dtQuery at the top and, below them,
        /// a count for each TipoComprobante and VersionTimbrado pair from GetTableWithCount. Rows
        /// from an existing file at Path are loaded first, so the file grows across runs. dayStar
        /// and dayEnd are used only by the project lookup stored in the count table.
        /// </summary>
        private static void ExportarDatosArchivosSeparadosPorRowLimit(DataTable dtQuery, string Path, int dayStar, int dayEnd)
        {
            try
            {
                // If the summary file already exists, its rows are first loaded into _dt and the
                // file is deleted. They are then merged with this run's rows, so one file
                // accumulates across runs.
                if (File.Exists(Path))
                {
                    LoadExcelToTable(Path);
                    File.Delete(Path);
                    dtQuery.Merge(_dt);
                }

                // The counts are computed after the merge, so they cover the loaded rows and this
                // run's rows together.
                DataTable dtConteo = GetTableWithCount(dtQuery, dayStar, dayEnd);

                using (DevExpress.Spreadsheet.Workbook IWBGeneralPeriodoDevExpress = new DevExpress.Spreadsheet.Workbook())
                {
                    Worksheet WkSInformacionFacDevExpress = IWBGeneralPeriodoDevExpress.Worksheets[0];
                    // When called from ExportReportToExcel, dtQuery is the static _dt, so the
                    // sheet is named "Resumen".
                    WkSInformacionFacDevExpress.Name = dtQuery.TableName;
                    WkSInformacionFacDevExpress.Import(dtQuery, true, 0, 0);
                    CellRange CRRWkSInformacionFacDevExpress = WkSInformacionFacDevExpress.GetUsedRange();

                    // Only the data block becomes a styled table. The count block below it is
                    // imported as plain cells.
                    IWBGeneralPeriodoDevExpress.Worksheets[0].Tables.Add(CRRWkSInformacionFacDevExpress, true);
                    // The count table is placed below the data table. With N data rows (header at
                    // row 0, data in rows 1 to N), starting at N + 4 leaves three empty rows. For
                    // example, N = 10 puts the count header at row index 14.
                    WkSInformacionFacDevExpress.Import(dtConteo, true, dtQuery.Rows.Count + 4, 0);

                    Table TableWkSInformacionFacDevExpress = WkSInformacionFacDevExpress.Tables[0];
                    TableStyle SelectTableStyle = IWBGeneralPeriodoDevExpress.TableStyles[BuiltInTableStyleId.TableStyleLight10];
                    TableWkSInformacionFacDevExpress.Style = SelectTableStyle;
                    TableWkSInformacionFacDevExpress.ShowTableStyleRowStripes = false;
                    TableWkSInformacionFacDevExpress.ShowTableStyleColumnStripes = false;
                    IWBGeneralPeriodoDevExpress.SaveDocument(Path, DocumentFormat.Xlsx);
                }

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                // _dt is static and outlives the call. Clearing it stops the next run from writing
                // these rows again.
                _dt.Clear();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al escribir el archivo de Excel : " + ex.Message);
            }
        }

        /// <summary>
        /// CrearTablaResumen must run first, because LoadExcelToTable adds rows through
        /// AddAfterTable, which needs _dt. The rewritten file holds only the rows above the count
        /// block, so the count block is not written back, and _dt is not cleared afterward.
        /// </summary>
        public static void ExceltoTable(string FileName)
        {
            CrearTablaResumen();
            // Loads the existing summary rows into _dt, then rewrites the file with them.
            LoadExcelToTable(FileName);
            ExportDataTableToExcel(_dt, FileName);

        }

        /// <summary>
        /// Reads the first sheet of an .xlsx file into a DataTable, taking its first row as column
        /// names, then appends each row to _dt until it reaches the count block's header. The sheet
        /// must contain the four summary columns. If one is missing, the row lookups throw and the
        /// call fails with "Error al exportar Archivo a Excel".
        /// </summary>
        private static void LoadExcelToTable(string _path)
        {
            try
            {
                DataTable dataTable;
                // FileMode.Open throws when the file does not exist. The stream is closed when the
                // using block ends.
                using (FileStream FSSource = new FileStream(_path, FileMode.Open))
                {
                    DevExpress.Spreadsheet.Workbook Wk = new DevExpress.Spreadsheet.Workbook();
                    Wk.LoadDocument(FSSource, DocumentFormat.Xlsx);
                    Worksheet wks = Wk.Worksheets[0];
                    CellRange source = wks.GetDataRange();
                    dataTable = wks.CreateDataTable(source, true);
                    DataTableExporter exporter = wks.CreateDataTableExporter(source, dataTable, true);
                    // Cells that cannot be converted to their column type are passed to
                    // OnConversionError.
                    exporter.CellValueConversionError += new CellValueConversionErrorEventHandler(OnConversionError);
                    // Empty rows are skipped. The blank gap before the count block is therefore
                    // not read as data.
                    exporter.Options.SkipEmptyRows = true;
                    exporter.Options.DefaultCellValueToColumnTypeConverter.SkipErrorValues = true;
                    exporter.Options.DefaultCellValueToColumnTypeConverter.EmptyCellValue = true;

                    // Export fills dataTable from the used range. The workbook is disposed before
                    // the rows are read.
                    exporter.Export();
                    Wk.Dispose();
                }
                // Only the first row whose VersionTimbrado cell holds the literal header text
                // stops the loop. Rows with an empty VersionTimbrado are still added.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // When the summary file is read back, the count block's header row carries
                        // the literal text "VersionTimbrado" in that column. Reading stops there,
                        // so only the upper summary rows are added to _dt.
                        if (!string.IsNullOrEmpty(dr["VersionTimbrado"].ToString()))
                        {
                            if (dr["VersionTimbrado"].ToString() == "VersionTimbrado")
                            {
                                break;
                            }
                        }
                        AddAfterTable(dr);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error al exportar Archivo a Excel : " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// A cell that cannot be converted becomes null, and the export goes on instead of
        /// stopping.
        /// </summary>
        private static void OnConversionError(Object obj, CellValueConversionErrorEventArgs e)
        {
            e.DataTableValue = null;
            e.Action = DataTableExporterAction.Continue;
        }

        /// <summary>
        /// Places a new, empty DevExpress workbook in the shared field, replacing the previous
        /// reference without saving it. Callers use it when the field is null or, in per-day mode,
        /// at the start of each day's file.
        /// </summary>
        private static void bknueva()
        {
            try
            {
                _MyWkSForDevExpress = new Workbook();
            }
            catch (Exception e)
            {

                // The library's message is appended to a fixed text.
                throw new Exception("Ah occurido un error al crear en el control de la hoja de calculo. " + e.Message);
            }
        }
        /// <summary>
        /// Adds one sheet, named after dtQuery.TableName, to the shared workbook and fills it with
        /// the table. The workbook is only built in memory here, and GuardarDevexpress writes it to
        /// disk.
        /// </summary>
        private static void ExportarDatosHojas(DataTable dtQuery)
        {
            try
            {
                if (_MyWkSForDevExpress == null)
                {
                    _MyWkSForDevExpress = new Workbook();
                }
                try
                {
                    // A new DevExpress workbook starts with a "Sheet1" sheet. The first table
                    // takes it over by renaming it, and later tables add sheets.
                    var hoja = _MyWkSForDevExpress.Worksheets.ToList().Find(x => x.Name == "Sheet1");
                    if (hoja != null)
                    {
                        _MyWkSForDevExpress.Worksheets[0].Name = dtQuery.TableName;
                    }
                    else
                    {
                        _MyWkSForDevExpress.Worksheets.Add(dtQuery.TableName);
                    }
                }
                catch (Exception EX)
                {
                    Console.WriteLine(EX.Message);
                }

                // The sheet is found by table name. The renaming above must therefore have
                // produced exactly this name.
                Worksheet MyWkSForDevExpress = _MyWkSForDevExpress.Worksheets[dtQuery.TableName];
                // Same layout as the other writers: the header goes in row 0 and the data starts
                // at row 1.
                MyWkSForDevExpress.Import(dtQuery, true, 0, 0);
                CellRange CR = MyWkSForDevExpress.GetUsedRange();
                MyWkSForDevExpress.Tables.Add(CR, true);

                //Estilo a Tebla
                Table CreateFormatTableTestBooks = MyWkSForDevExpress.Tables[0];
                TableStyle SelectTableStyle = _MyWkSForDevExpress.TableStyles[BuiltInTableStyleId.TableStyleLight10];
                CreateFormatTableTestBooks.Style = SelectTableStyle;
                CreateFormatTableTestBooks.ShowTableStyleRowStripes = false;
                CreateFormatTableTestBooks.ShowTableStyleColumnStripes = false;

                // A full collection after each sheet, as the other writers do after each save.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception ex)
            {

                throw new Exception("Error al exportar reporte a Excel : " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Saves the shared workbook and releases it. If nothing created it, for example in a
        /// sheets-by-date run where every day came back empty, no file is written and no error is
        /// raised.
        /// </summary>
        private static void GuardarDevexpress(string _DirectorioNombreArchivo)
        {
            try
            {
                // After saving, the workbook is disposed and the field is set to null. The next
                // export then starts a fresh workbook through bknueva or ExportarDatosHojas.
                if (_MyWkSForDevExpress != null && _MyWkSForDevExpress.Worksheets.Count > 0)
                {
                    _MyWkSForDevExpress.SaveDocument(_DirectorioNombreArchivo, DocumentFormat.Xlsx);
                    _MyWkSForDevExpress.Dispose();
                    _MyWkSForDevExpress = null;
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    System.GC.Collect();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al guardar el archivo : " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Returns the same DataTable object it was given, after removing columns, so the caller's
        /// reference and the result are one table. Matching is case-sensitive and trims only the
        /// column name, not the list entries. For example, the list {"UUID","Folio"} applied to a
        /// table with UUID, Folio and Serie leaves UUID and Folio.
        /// </summary>
        private static DataTable ValidarColumnasExportar(string[] ColumnsToExclude, DataTable dtQuery)
        {
            try
            {
                // A null or empty list leaves every column in place.
                if (ColumnsToExclude != null && ColumnsToExclude.Length > 0)
                {
                    // The loop walks a clone's columns, because removing columns from the
                    // collection being enumerated throws.
                    foreach (DataColumn Column in (dtQuery.Clone()).Columns)
                    {
                        // Only columns whose trimmed name appears in ColumnsToExclude remain. All
                        // others are removed from the table passed in.
                        if (!((ColumnsToExclude.ToList()).Contains(Column.ColumnName.Trim())))
                        {
                            dtQuery.Columns.Remove(Column.ColumnName);
                        }
                    }
                }
                return dtQuery;
            }
            catch (Exception ex)
            {
                // The original message comes first, followed by the fixed text.
                throw new Exception(ex.Message + ": Error al Validar Columnas a Exportar.");
            }
        }

        /// <summary>
        /// Repeated calls leave an existing table and its rows untouched.
        /// </summary>
        private static void CrearTablaResumen()
        {
            try
            {
                // The summary table is created once and reused while it is not null.
                if (_dt == null)
                {
                    _dt = new DataTable();
                    _dt.TableName = "Resumen";
                    // These column names match the ones read back by LoadExcelToTable and grouped
                    // by GetTableWithCount.
                    _dt.Columns.Add("VersionTimbrado");
                    _dt.Columns.Add("TipoComprobante");
                    // The count column is typed int, so AddAfterTable converts to int before
                    // storing.
                    _dt.Columns.Add("TotalCantidadesExportadas", typeof(int));
                    // This column is untyped, so it holds text. AddAfterTable stores the chunk's
                    // file name in it.
                    _dt.Columns.Add("TotalCantidadesFilas");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error al crear la tabla de resumen: " + e.Message);
            }
        }

        /// <summary>
        /// Copies a row read back from a summary file into _dt, matching columns by name.
        /// TotalCantidadesExportadas goes through Convert.ToInt32, so a blank or non-numeric count,
        /// or a missing column, fails. That failure is raised as an Exception with no message,
        /// which LoadExcelToTable then wraps.
        /// </summary>
        private static void AddAfterTable(DataRow dr)
        {
            try
            {
                // _dt must already exist, which means CrearTablaResumen was called first.
                DataRow _dr = _dt.NewRow();
                _dr["VersionTimbrado"] = dr["VersionTimbrado"].ToString();
                _dr["TipoComprobante"] = dr["TipoComprobante"].ToString();
                _dr["TotalCantidadesExportadas"] = Convert.ToInt32(dr["TotalCantidadesExportadas"].ToString());
                _dr["TotalCantidadesFilas"] = dr["TotalCantidadesFilas"].ToString();
                _dt.Rows.Add(_dr);
            }
            catch (Exception)
            {

                throw new Exception();
            }
        }

        /// <summary>
        /// Adds one summary row for a chunk that was just written. exportados is its row count and
        /// text_rows is its "_Part_n" file name. The other two columns are looked up by key in
        /// Parameters.
        /// </summary>
        private static void AddAfterTable(int exportados, string text_rows, CLS_ConfigExportExcel ConfigExportExcel)
        {
            try
            {
                DataRow _dr = _dt.NewRow();
                // The summary columns are filled from the "@TipoComprobante" and
                // "@ConceptoGenerico" stored procedure parameters, not from the data.
                _dr["VersionTimbrado"] = ConfigExportExcel.Parameters["@TipoComprobante"];
                _dr["TipoComprobante"] = ConfigExportExcel.Parameters["@ConceptoGenerico"];
                _dr["TotalCantidadesExportadas"] = exportados;
                _dr["TotalCantidadesFilas"] = text_rows;
                _dt.Rows.Add(_dr);
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Builds the count block shown under the summary data, with one row for each distinct
        /// TipoComprobante and VersionTimbrado pair and the number of summary rows that share it.
        /// For example, rows (V1, A), (V1, A) and (V1, B) give two rows, with counts 2 and 1.
        /// </summary>
        private static DataTable GetTableWithCount(DataTable dtQuery, int dayStar, int dayEnd)
        {
            try
            {
                // TotalCantidadesFilas is typed int here, unlike in _dt, and receives a project
                // id.
                DataTable dtGenerator = new DataTable();
                dtGenerator.Columns.Add("VersionTimbrado");
                dtGenerator.Columns.Add("TipoComprobante");
                dtGenerator.Columns.Add("TotalCantidadesExportadas", typeof(int));
                dtGenerator.Columns.Add("TotalCantidadesFilas", typeof(int));

                dtQuery.AsEnumerable().Select(r => r.Field<object>("TipoComprobante")).Distinct().ToList();
                // A row with an empty VersionTimbrado or TipoComprobante produces a null key. The
                // ToString calls below then throw, and the error appears as "Error al Obtener
                // ExportadosCantidad".
                var query = from row in dtQuery.AsEnumerable()
                            group row by new
                            {
                                // One count row is produced per distinct TipoComprobante and
                                // VersionTimbrado pair.
                                Serie = row.Field<object>("TipoComprobante"),
                                Version = row.Field<object>("VersionTimbrado")
                            } into grp
                            select new
                            {
                                Version = grp.Key.Version,
                                Serie = grp.Key.Serie,
                                CantidadExportados = grp.Count()
                            };
                foreach (var row in query)
                {
                    DataRow newRow = dtGenerator.NewRow();
                    newRow["VersionTimbrado"] = row.Version.ToString();
                    newRow["TipoComprobante"] = row.Serie.ToString();
                    // The count is written as text, and the DataRow converts it into the int
                    // column.
                    newRow["TotalCantidadesExportadas"] = row.CantidadExportados.ToString();
                    // Stores the project id returned for these arguments. The lookup gives 0 when
                    // it finds nothing or fails.
                    newRow["TotalCantidadesFilas"] = ObtenerProjectId(dayStar, dayEnd, row.Serie.ToString(), row.Version.ToString());
                    dtGenerator.Rows.Add(newRow);
                }
                return dtGenerator;
            }
            catch (Exception ex)
            {

                throw new Exception("Error al Obtener ExportadosCantidad: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks the project for a company RFC and a half-year from Config\ProyectosEjercicios.xml
        /// under the current working directory, which is not necessarily the program's folder. The
        /// lookup reads an Rfc column and the half-year columns of the Proyectos table.
        /// </summary>
        private static int ObtenerProjectId(int mesInicio, int anioInicio, string RFCCompany)
        {
            DataSet dsProyectos;
            string strRutaConfiguracion = System.IO.Path.Combine(Environment.CurrentDirectory, "Config");
            strRutaConfiguracion = System.IO.Path.Combine(strRutaConfiguracion, "ProyectosEjercicios.xml");
            dsProyectos = null;
            if (File.Exists(strRutaConfiguracion))
            {
                dsProyectos = new DataSet();
                // ReadXml infers the tables and columns from the file. "Proyectos" must be one of
                // those tables for any lookup to happen.
                dsProyectos.ReadXml(strRutaConfiguracion);
            }
            if (dsProyectos != null && dsProyectos.Tables.Count > 0)
            {
                int ProjectId = 0;
                if (dsProyectos.Tables.Contains("Proyectos"))
                {
                    // The RFC is inserted into a DataTable.Select filter. Only the first matching
                    // row is used.
                    DataRow[] rowsProyecto = dsProyectos.Tables["Proyectos"].Select(string.Format("Rfc = '{0}'", RFCCompany));
                    if (rowsProyecto != null && rowsProyecto.Count() > 0)
                    {
                        string strColumna = string.Empty;
                        // January to June use the "_1" column and July to December use "_2". For
                        // example, March 2023 reads "Ejercicio2023_1". A month outside 1 to 12
                        // gives an empty column name, which is never present, so ProjectId stays
                        // 0.
                        if (mesInicio >= 1 && mesInicio <= 6)
                        {
                            strColumna = string.Format("Ejercicio{0}_1", anioInicio);
                        }
                        else if (mesInicio >= 7 && mesInicio <= 12)
                        {
                            strColumna = string.Format("Ejercicio{0}_2", anioInicio);
                        }
                        if (rowsProyecto[0].Table.Columns.Contains(strColumna))
                        {
                            // The cell is converted with Convert.ToInt32, so it must hold a whole
                            // number.
                            ProjectId = Convert.ToInt32(rowsProyecto[0][strColumna]);
                        }
                    }
                }
                // Returns 0 when the RFC row or the half-year column is missing.
                // GetConnectionString is then asked for project 0.
                return ProjectId;
            }
            // Without the XML file this falls back to CONFIG.ProjectCode. GetConnectionString and
            // VerifySelectProject overwrite that value, so it is whichever project was set up most
            // recently.
            return Convert.ToInt32(CONFIG.ProjectCode);
        }

        /// <summary>
        /// Finds a project's connection settings, first in the local system and then through the
        /// license service. It copies them into the global CONFIG, builds the three connection
        /// strings and checks that the system database answers. It returns
        /// CONFIG.SystemConnectionString, which the exports store in ConnectionString. It throws if
        /// neither source knows the project or if the database cannot be reached.
        /// </summary>
        public static string GetConnectionString(int ProjectId)
        {
            // Verifica que el proyecto se encuentre en la configuración del SISTEMA_SOFIS
            CLS_ProjectInfo _Project = new CLS_Project().GetProjectFromSys(ProjectId);
            if (_Project == null)
            {
                // When the local system does not know the project, the licensing service supplies
                // its settings.
                using (MinetraLicenseService.Service oLicenceServices = new MinetraLicenseService.Service())
                {
                    // The SOAP header credentials come from the embedded resources and pass
                    // through CLS_Encryption before they are set.
                    oLicenceServices.AuthSoapHdValue = new MinetraLicenseService.AuthSoapHd();
                    oLicenceServices.AuthSoapHdValue.UserName = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.UserLicencia));
                    oLicenceServices.AuthSoapHdValue.Password = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.PassLicencia));
                    MinetraLicenseService.CLS_ProjectInfo sysProjectInfo = oLicenceServices.GetProject(Convert.ToInt32(ProjectId));
                    if (sysProjectInfo == null)
                    {
                        throw new Exception($"El Id: {ProjectId} Proyecto no fue encontrado en el sistema Licencia_NET.");
                    }
                    _Project = new CLS_ProjectInfo();
                    _Project.EstuderDatabase = sysProjectInfo.EstuderDatabsase;

                    _Project.PasswordDatabase = sysProjectInfo.PasswordDatabase;
                    _Project.EbookDatabase = sysProjectInfo.EbookDatabase;

                    _Project.PasswordPassword = sysProjectInfo.PasswordPassword;
                    _Project.ConfigurationName = sysProjectInfo.ConfigurationName;
                    _Project.PasswordServer = sysProjectInfo.PasswordServer;
                    _Project.PasswordUser = sysProjectInfo.PasswordUser;

                    // Projects obtained from the service get IdSerial 0 and an empty
                    // LicenseSerial, and CONFIG.LicenseCode and CONFIG.LicenseSerial then carry
                    // those values.
                    _Project.IdSerial = 0;
                    _Project.Id = sysProjectInfo.Id;
                    _Project.LicenseObjectId = sysProjectInfo.LicenseObjectId;
                    _Project.LicenseSerial = string.Empty;
                }
            }




            // From here on, the global CONFIG points at this project, which affects every later
            // query in the process.
            CONFIG.DbEstuder = _Project.EstuderDatabase;

            CONFIG.DbPass = _Project.PasswordDatabase;
            CONFIG.DbSystem = _Project.EbookDatabase;


            CONFIG.Password = _Project.PasswordPassword;
            CONFIG.ProjectName = _Project.ConfigurationName;
            CONFIG.Server = _Project.PasswordServer;


            CONFIG.Username = _Project.PasswordUser;
            CONFIG.LicenseCode = _Project.IdSerial.ToString();
            CONFIG.ProjectCode = _Project.Id.ToString();
            CONFIG.LicenseObjectId = _Project.LicenseObjectId;
            CONFIG.LicenseSerial = _Project.LicenseSerial;


            //cadenas de conexion
            if (!string.IsNullOrEmpty(CONFIG.Username))
            {
                CONFIG.SystemConnectionString = string.Format("Data Source = {0}; User ID = {1}; Password = {2}; Initial Catalog = {3}", CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbSystem.ToString().Trim());
                CONFIG.PassConnectionString = string.Format("Data Source = {0}; User ID = {1}; Password = {2}; Initial Catalog = {3}", CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbPass.ToString().Trim());
                CONFIG.EstuderConnectionString = string.Format("Data Source = {0}; User ID = {1}; Password = {2}; Initial Catalog = {3}", CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbEstuder.ToString().Trim());
            }
            else //sin usuario
            {
                CONFIG.SystemConnectionString = string.Format(@"Data Source={1};Initial Catalog={0};Integrated Security=true", CONFIG.DbSystem.ToString().Trim(), CONFIG.Server.ToString().Trim());
                CONFIG.PassConnectionString = string.Format(@"Data Source={1};Initial Catalog={0};Integrated Security=true", CONFIG.DbPass.ToString().Trim(), CONFIG.Server.ToString().Trim());
                CONFIG.EstuderConnectionString = string.Format(@"Data Source={1};Initial Catalog={0};Integrated Security=true", CONFIG.DbEstuder.ToString().Trim(), CONFIG.Server.ToString().Trim());
            }

            // These global aliases are what other code reads.
            CONFIG.CONN_STRING_SIST = CONFIG.EstuderConnectionString;
            CONFIG.CONN_STRING_PASS = CONFIG.PassConnectionString;
            CONFIG.CONN_STRING_BOOK = CONFIG.SystemConnectionString;

            // ESTABLECER EL CÓDIGO DEL SISTEMA
            CONFIG.CLAVE_SISTEMA = Resources.ProgramName;

            // Comprueba que se pueda conectarse al ProjectId de la empresa proporcionada.
            if (!SqlHelper.VerifyDatabaseConnection(CONFIG.SystemConnectionString))
            {
                throw new Exception(string.Format("No se puede establecer conexión con el proyecto para el ejercicio {0}", ProjectId));
            }

            return CONFIG.SystemConnectionString;
        }
        /// <summary>
        /// Looks up a ProjectId in the ConfigurationParam table of the database in
        /// CONFIG.SystemConnectionString, by period type, month, year and company RFC. From
        /// GetTableWithCount it receives the day of the month, the yyyyMMdd number, a
        /// TipoComprobante and a VersionTimbrado as those four arguments. It returns 0 when no row
        /// matches.
        /// </summary>
        private static int ObtenerProjectId(int mesInicio, int anioInicio, string PeriodoCalculo, string TipoRFC)
        {
            int ProjectId = 0;
            try
            {
                // "RECIBIDOS" is matched case-insensitively and selects
                // ProyectoEmitidoFechaRecibida. Any other value selects ProyectoFechaPago.
                PeriodoCalculo = PeriodoCalculo.ToUpper() == "RECIBIDOS" ? "ProyectoEmitidoFechaRecibida" : "ProyectoFechaPago";
                // These locals hide the static fields of the same names.
                CLS_CompaniaBAL CompaniaBAL = new CLS_CompaniaBAL();
                CLS_CompaniaInfo CompaniaInfo = CompaniaBAL.GetCompaniaInfo();
                DataTable dtProjectQuery;
                // Only the exact value "RFCRecibidos" filters on RFCEmisor. Anything else filters
                // on RFC.
                string WhereRFC = TipoRFC == "RFCRecibidos" ? " AND et.RFCEmisor = '" + CompaniaInfo.Rfc + "'" : " AND et.RFC = '" + CompaniaInfo.Rfc + "'";

                // Month and year are inserted as quoted text literals and compared with the
                // Monthly and Year columns.
                dtProjectQuery = SqlHelper.ExecuteDatatable("SELECT et.ProjectId FROM ConfigurationParam et " + string.Format("WHERE et.PeriodApply = '{0}' AND et.Monthly = '{1}' AND et.Year = '{2}'{3}", PeriodoCalculo, mesInicio, anioInicio, WhereRFC), CONFIG.SystemConnectionString, 999);

                if (dtProjectQuery.Rows.Count > 0)
                {
                    foreach (DataRow Row in dtProjectQuery.Rows)
                    {
                        // Convert.ToInt32 parses the cell's text. A non-numeric value lands in the
                        // catch and gives 0.
                        ProjectId = Convert.ToInt32(Row["ProjectId"].ToString());
                        // Only the first returned ProjectId is used.
                        break;
                    }
                }

            }
            catch (Exception)
            {
                // Any failure, including a missing connection or a bad value, is reported as
                // project 0 instead of being thrown.
                ProjectId = 0;
            }
            return ProjectId;
        }
        /// <summary>
        /// Builds and runs the payroll query for a date range. For each row of the projects file
        /// whose NumeroRegistroPatronalIMSS equals the company RFC and whose IdProyecto is
        /// accepted, it switches CONFIG to that row's project and builds one SELECT against that
        /// project's database with CreateNominaSAT. The pieces are joined with UNION ALL, and the
        /// combined text runs once through EjecutarConsultaNomina on the restored connection. If no
        /// row matches, the result is an empty table with no columns.
        /// </summary>
        public static DataTable GetNominaSATFhaPago(DateTime fecha_inicial, DateTime fecha_final, string endFed, string fhaPago, string RFCRecibidos, string LISTUUIDS, CLS_ConfigExportExcel ConfigExportExcel)
        {
            DataTable dtFinal = null;
            try
            {
                // The current project code is saved because VerifySelectProject below repoints the
                // global CONFIG for each matching row.
                _strConexionFisecal = CONFIG.ProjectCode;

                int anioInicio = fecha_inicial.Year;

                // A range that spans two years is rejected with a message, and null is returned.
                if (fecha_inicial.Year != fecha_final.Year)
                {
                    MessageBox.Show("El Registro Patronal del reporte de Conceptos Nomina deberá contener una fecha que contenga el mismo año.");
                    return null;
                }

                DataSet dtBD = new DataSet("Empresas");
                // The file is read from the current working directory.
                var dtBDPath = System.IO.Path.Combine(Environment.CurrentDirectory, "ProyectosRepSATNominaLH.xml");
                if (System.IO.File.Exists((dtBDPath)))
                {
                    dtBD.ReadXml(dtBDPath);
                }
                else
                {
                    // When the file is missing, the message box is shown and dtBD has no tables.
                    // The Tables[0] access below then throws, and the call fails with "Error al
                    // obtener Nomina SAT".
                    MessageBox.Show("Cree el archivo ProyectosRepSATNomina.xml");
                }
                // Only the first table of the XML file is read.
                DataTable dtTableFicheros = dtBD.Tables[0].Copy();

                string consultaTexto = string.Empty;
                CompaniaBAL = new CLS_CompaniaBAL();
                CompaniaInfo = CompaniaBAL.GetCompaniaInfo();
                // The filter compares NumeroRegistroPatronalIMSS with the company Rfc from the
                // project that was active on entry.
                foreach (DataRow dr in dtTableFicheros.Select($"NumeroRegistroPatronalIMSS = '{CompaniaInfo.Rfc}'"))
                {
                    // AnioMes is passed to VerifySelectProject as a project id, so it must parse
                    // as an integer.
                    var _Fecha = dr["AnioMes"].ToString();
                    var _Projecto = dr["IdProyecto"].ToString();
                    int anioaa = anioInicio + 1;
                    int idpro = 0;
                    // A row is used when its IdProyecto is the literal "ProjectId", the start
                    // year, or the following year.
                    if (_Projecto == "ProjectId" || ((_Projecto == anioInicio.ToString()) || (_Projecto == anioaa.ToString())))
                    {
                        // VerifySelectProject repoints CONFIG, including DbSystem and
                        // SystemConnectionString, so the ProjectName checks and CreateNominaSAT
                        // below all see this row's project. A project it cannot reach throws and
                        // ends the whole call, and CONFIG then stays on the last project switched
                        // to.
                        VerifySelectProject(_Fecha);
                        // 3 is the default type. A project name containing "LIAL" gives 1 and
                        // "LGEN" gives 2, with LGEN checked last. CreateNominaSAT maps 1 to Tipo
                        // 'NO', 2 to 'ASI', and any other value to both.
                        idpro = 3;

                        if (CONFIG.ProjectName.Contains("LIAL"))
                        { idpro = 1; }

                        if (CONFIG.ProjectName.Contains("LGEN"))
                        { idpro = 2; }

                        CLS_CompaniaBAL CompaniaBALProyecto = new CLS_CompaniaBAL();
                        // Company info is read again after the project switch, so each branch uses
                        // that project's company.
                        CLS_CompaniaInfo CompaniaInfoProyecto = CompaniaBALProyecto.GetCompaniaInfo();
                        // The dates are formatted as yyyyMMdd for the SQL literals.
                        string consultaProyecto = CreateNominaSAT(fecha_inicial.ToString("yyyyMMdd"), fecha_final.ToString("yyyyMMdd"), CompaniaInfoProyecto, idpro, endFed, RFCRecibidos, LISTUUIDS, ConfigExportExcel);
                        if (!string.IsNullOrEmpty(consultaTexto))
                        {
                            // Every branch is built by CreateNominaSAT with the same
                            // ConfigExportExcel, so the column lists match, as UNION ALL requires.
                            consultaTexto = consultaTexto + " UNION ALL" + Environment.NewLine + " " + consultaProyecto + " " + Environment.NewLine + " ";
                        }
                        else
                        {
                            // The first branch starts the text, and later branches are appended to
                            // it.
                            consultaTexto = consultaProyecto;
                        }
                    }
                }
                // Restores the project that was active before the loop, so later queries do not
                // run against the last project visited.
                VerifySelectProject(_strConexionFisecal);
                // An empty result table has no columns. With a UUID list, the caller then raises
                // its "listado de UUIDS" error.
                dtFinal = string.IsNullOrEmpty(consultaTexto) ? new DataTable() : EjecutarConsultaNomina(consultaTexto, ConfigExportExcel);
            }
            catch (Exception ex)
            {
                // Only the inner message text is kept in the new exception.
                throw new Exception(string.Format("Error al obtener Nomina SAT : {0}", ex.Message.ToString()));
            }

            return dtFinal;
        }

        public static void VerifySelectProject(string ProjectId)
        {
            // Same setup as GetConnectionString, taking the id as text. Here ProjectId must parse
            // as an int.
            CLS_ProjectInfo _Project = new CLS_Project().GetProjectFromSys(Convert.ToInt32(ProjectId));
            if (_Project == null)
            {
                using (MinetraLicenseService.Service oLicenceServices = new MinetraLicenseService.Service())
                {
                    oLicenceServices.AuthSoapHdValue = new MinetraLicenseService.AuthSoapHd();
                    oLicenceServices.AuthSoapHdValue.UserName = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.UserLicencia));
                    oLicenceServices.AuthSoapHdValue.Password = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.PassLicencia));
                    MinetraLicenseService.CLS_ProjectInfo sysProjectInfo = oLicenceServices.GetProject(Convert.ToInt32(ProjectId));
                    if (sysProjectInfo == null)
                    {
                        throw new Exception($"El Id: {ProjectId} Proyecto no fue encontrado en el sistema Licencia_NET.");
                    }
                    _Project = new CLS_ProjectInfo();
                    _Project.EstuderDatabase = sysProjectInfo.EstuderDatabsase;

                    _Project.PasswordDatabase = sysProjectInfo.PasswordDatabase;
                    _Project.EbookDatabase = sysProjectInfo.EbookDatabase;

                    _Project.PasswordPassword = sysProjectInfo.PasswordPassword;
                    _Project.ConfigurationName = sysProjectInfo.ConfigurationName;
                    _Project.PasswordServer = sysProjectInfo.PasswordServer;
                    _Project.PasswordUser = sysProjectInfo.PasswordUser;

                    _Project.IdSerial = 0;
                    _Project.Id = sysProjectInfo.Id;
                    _Project.LicenseObjectId = sysProjectInfo.LicenseObjectId;
                    _Project.LicenseSerial = string.Empty;
                }
            }

            // Updating ProjectCode here is what lets GetNominaSATFhaPago return to its saved code
            // afterward.
            CONFIG.DbEstuder = _Project.EstuderDatabase;
            CONFIG.DbPass = _Project.PasswordDatabase;
            CONFIG.DbSystem = _Project.EbookDatabase;
            CONFIG.Password = _Project.PasswordPassword;
            CONFIG.ProjectName = _Project.ConfigurationName;
            CONFIG.Server = _Project.PasswordServer;
            CONFIG.Username = _Project.PasswordUser;
            CONFIG.LicenseCode = _Project.IdSerial.ToString();
            CONFIG.ProjectCode = _Project.Id.ToString();
            CONFIG.LicenseObjectId = _Project.LicenseObjectId;
            CONFIG.LicenseSerial = _Project.LicenseSerial;


            //cadenas de conexion
            if (!string.IsNullOrEmpty(CONFIG.Username))
            {
                CONFIG.SystemConnectionString = string.Format("Data Source = {0}; User ID = {1}; Password = {2}; Initial Catalog = {3}", CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbSystem.ToString().Trim());
                CONFIG.PassConnectionString = string.Format("Data Source = {0}; User ID = {1}; Password = {2}; Initial Catalog = {3}", CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbPass.ToString().Trim());
                CONFIG.EstuderConnectionString = string.Format("Data Source = {0}; User ID = {1}; Password = {2}; Initial Catalog = {3}", CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbEstuder.ToString().Trim());
            }
            else //sin usuario
            {
                CONFIG.SystemConnectionString = string.Format(@"Data Source={1};Initial Catalog={0};Integrated Security=true", CONFIG.DbSystem.ToString().Trim(), CONFIG.Server.ToString().Trim());
                CONFIG.PassConnectionString = string.Format(@"Data Source={1};Initial Catalog={0};Integrated Security=true", CONFIG.DbPass.ToString().Trim(), CONFIG.Server.ToString().Trim());
                CONFIG.EstuderConnectionString = string.Format(@"Data Source={1};Initial Catalog={0};Integrated Security=true", CONFIG.DbEstuder.ToString().Trim(), CONFIG.Server.ToString().Trim());
            }

            CONFIG.CONN_STRING_SIST = CONFIG.EstuderConnectionString;
            CONFIG.CONN_STRING_PASS = CONFIG.PassConnectionString;
            CONFIG.CONN_STRING_BOOK = CONFIG.SystemConnectionString;


            CONFIG.CLAVE_SISTEMA = Resources.ProgramName;

            // The check follows the CONFIG update, so on failure CONFIG already names this
            // project.
            if (!SqlHelper.VerifyDatabaseConnection(CONFIG.SystemConnectionString))
            {
                throw new Exception(string.Format("No se puede establecer conexión con el proyecto para el ejercicio {0}", ProjectId));
            }
        }

        /// <summary>
        /// Returns the text of one SELECT over the payroll tables of the database in
        /// CONFIG.DbSystem, without running it. The column list, joins and filters depend on the
        /// report type, the payroll type code, endFed, and whichever of the RFC list, the UUID list
        /// or the date range applies.
        /// </summary>
        private static string CreateNominaSAT(string fecha_inicial, string fecha_final, CLS_CompaniaInfo _CompaniaInfo,
            int TipoCFDIReporteNomina, string endFed, string RFCRecibidos, string LISTUUIDS, CLS_ConfigExportExcel ConfigExportExcel)
        {
            try
            {
                CLS_MAESTRA _Maestra = new CLS_MAESTRA();
                string strQuery, strBaseDatos, css;
                string strTablaEmpleados = string.Empty;
                string strTablaExistencia = string.Empty;
                // The two table names are resolved by CLS_MAESTRA.GetHeaderTableName from the
                // given keys.
                strTablaEmpleados = _Maestra.GetHeaderTableName("TBL_1_EmpLect");
                strTablaExistencia = _Maestra.GetHeaderTableName("1_EmpLect");
                // Tables are qualified with the current CONFIG.DbSystem, so each UNION branch
                // reads its own project's database.
                strBaseDatos = "[" + CONFIG.DbSystem + "].dbo.";
                css = string.Empty;
                if (!string.IsNullOrEmpty(endFed))
                {
                    // endFed is compared with cp.c_Pais, with single quotes doubled.
                    css = " AND cp.c_Pais = '" + endFed.Replace("'", "''") + "' ";
                }
                // Types other than 1 and 2 accept both 'NO' and 'ASI'.
                if (TipoCFDIReporteNomina != 1 && TipoCFDIReporteNomina != 2)
                {
                    css += " AND cp.Tipo IN ('NO','ASI') ";
                }
                if (TipoCFDIReporteNomina == 1)
                {
                    css += " AND cp.Tipo = 'NO'";
                }
                if (TipoCFDIReporteNomina == 2)
                {
                    css += " AND cp.Tipo = 'ASI' ";
                }

                // The gravado and exento totals and the percepciones join are added only for
                // NominaConceptos.
                bool esNominaConceptos = ConfigExportExcel.TypeReport == "NominaConceptos";

                // Column order in every branch: for NominaConceptos, TotalGravado and TotalExento
                // sit between Importe and FormaPago.
                strQuery = " SELECT cp.Version AS VersionTimbrado, cp.UUID, cp.Serie, cp.Folio," + Environment.NewLine;
                strQuery = strQuery + " cp.EmisorNombreRfc, cp.ReceptorNombreRfc, cp.FechaEmision, cp.FechaPago," + Environment.NewLine;
                strQuery = strQuery + " cn.NumEmpleado, cn.Curp, cn.TipoNomina, cn.FechaInicialPago, cn.FechaFinalPago," + Environment.NewLine;
                strQuery = strQuery + " cp.TotalPercepciones, cp.TotalDeducciones, cp.ValorAjuste AS TotalOtrosPagos, cp.Importe," + Environment.NewLine;
                if (esNominaConceptos)
                {
                    strQuery = strQuery + " ISNULL(pc.TotalGravado, 0) AS TotalGravado, ISNULL(pc.TotalExento, 0) AS TotalExento," + Environment.NewLine;
                }
                strQuery = strQuery + " cp.c_FormaPago AS FormaPago, cp.UsoCFDI AS UsoCFDINomina" + Environment.NewLine;
                // The FROM clause and the inner join keep only payments that have a payroll record
                // with the same UUID.
                strQuery = strQuery + " FROM " + strBaseDatos + "CfdiPago cp" + Environment.NewLine;
                strQuery = strQuery + " INNER JOIN " + strBaseDatos + "CfdiNomina cn ON cn.UUID = cp.UUID" + Environment.NewLine;
                if (esNominaConceptos)
                {
                    // Percepciones are summed per payment UUID inside the subquery, so the left
                    // join adds at most one row per payment, and ISNULL above turns missing totals
                    // into 0.
                    strQuery = strQuery + " LEFT JOIN (SELECT cnp.CfdiPagoUUID, SUM(cnp.TotalGravado) AS TotalGravado, SUM(cnp.TotalExcento) AS TotalExento" + Environment.NewLine;
                    strQuery = strQuery + "  FROM " + strBaseDatos + "CfdiNominaPercepciones cnp GROUP BY cnp.CfdiPagoUUID) pc ON pc.CfdiPagoUUID = cp.UUID" + Environment.NewLine;
                    strQuery = strQuery + " LEFT JOIN " + strBaseDatos + strTablaExistencia + " ex ON ex.CfdiPagoUUID = cp.UUID" + Environment.NewLine;
                    strQuery = strQuery + " LEFT JOIN " + strBaseDatos + strTablaEmpleados + " te ON te.NumEmpleado = cn.NumEmpleado" + Environment.NewLine;
                }
                else
                {
                    strQuery = strQuery + " LEFT JOIN " + strBaseDatos + strTablaExistencia + " ex ON ex.CfdiPagoUUID = cp.UUID" + Environment.NewLine;
                    strQuery = strQuery + " LEFT JOIN " + strBaseDatos + strTablaEmpleados + " te ON te.NumEmpleado = cn.NumEmpleado" + Environment.NewLine;
                }
                // The RFC list takes priority over the UUID list when both are given. Only the RFC
                // branch and the default branch keep the date range.
                if (!string.IsNullOrEmpty(RFCRecibidos))
                {
                    // A semicolon-separated list becomes an IN list. Quotes are doubled first. For
                    // example, "A;B" becomes ('A','B').
                    strQuery = strQuery + " WHERE cp.ReceptorNombreRfc IN ('" + RFCRecibidos.Replace("'", "''").Replace(";", "','") + "')" + Environment.NewLine;
                    // SQL Server reads yyyyMMdd literals the same way under any language setting,
                    // and BETWEEN includes both ends.
                    strQuery = strQuery + " AND cp.FechaPago BETWEEN '" + fecha_inicial + "' AND '" + fecha_final + "'" + Environment.NewLine;
                }
                else if (!string.IsNullOrEmpty(LISTUUIDS))
                {
                    // The date arguments are not used here. The line ends without a newline, but
                    // the AND clause that follows starts with a space.
                    strQuery = strQuery + " WHERE cp.UUID IN ('" + LISTUUIDS.Replace("'", "''").Replace(";", "','") + "')";
                }
                else
                {
                    strQuery = strQuery + " WHERE cp.FechaPago BETWEEN '" + fecha_inicial + "' AND '" + fecha_final + "'" + Environment.NewLine;
                }
                // Every branch above opens a WHERE clause, so this AND and the css conditions
                // always follow one.
                strQuery = strQuery + " AND cp.ChkCancelarUUID = 0" + Environment.NewLine;
                strQuery = strQuery + " " + css + " " + Environment.NewLine;
                return strQuery;
            }
            catch (Exception)
            {

                // Rethrows with the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Runs the combined payroll query as one batch. Its rows go into #Nomina, and the optional
        /// #Compania and #Sat tables copy selected columns keyed by UUID. #Final joins them back
        /// onto every #Nomina row, then the batch returns #Final in order and drops the temp
        /// tables. Which extra columns appear depends on the report type and the config flags.
        /// </summary>
        private static DataTable EjecutarConsultaNomina(string consultaTexto, CLS_ConfigExportExcel ConfigExportExcel)
        {
            try
            {
                // A random suffix gives the temp tables names that differ between runs. #Sat and
                // #Final use the next two integers, and #Compania shares the #Nomina suffix.
                int idNomina = new Random().Next();
                int idSat = idNomina + 1;
                int idFinal = idSat + 1;

                bool esNominaConceptos = ConfigExportExcel.TypeReport == "NominaConceptos";
                // Report types other than NominaConceptos always include both the company and the
                // SAT column sets. For NominaConceptos, the CamposCompania and CamposSat flags
                // decide.
                bool incluirCompania = !esNominaConceptos || ConfigExportExcel.CamposCompania;
                bool incluirSat = !esNominaConceptos || ConfigExportExcel.CamposSat;

                // NOCOUNT stops a row-count message from being sent for each statement in the
                // batch.
                string strScript = "SET NOCOUNT ON;" + Environment.NewLine;
                // Existing temp tables with the same name are dropped first, so SELECT INTO cannot
                // fail on a name already in use within the session.
                strScript += string.Format("IF OBJECT_ID('tempdb..#Nomina{0}') IS NOT NULL DROP TABLE #Nomina{0};{1}", idNomina, Environment.NewLine);
                // The UNION ALL text becomes the derived table T, so every branch lands in one
                // temp table.
                strScript = strScript + "SELECT T.* INTO #Nomina" + idNomina + " FROM (" + Environment.NewLine;
                strScript = strScript + " " + consultaTexto + " " + Environment.NewLine;
                strScript = strScript + ") T;" + Environment.NewLine;
                strScript += string.Format("IF OBJECT_ID('tempdb..#Sat{0}') IS NOT NULL DROP TABLE #Sat{0};{1}", idSat, Environment.NewLine);
                strScript += string.Format("IF OBJECT_ID('tempdb..#Compania{0}') IS NOT NULL DROP TABLE #Compania{0};{1}", idNomina, Environment.NewLine);

                if (incluirCompania)
                {
                    // The company columns are copies under Compania names:
                    // CompaniaTotalPercepciones and CompaniaTotalDeducciones mirror
                    // TotalPercepciones and TotalDeducciones of the same row.
                    strScript = strScript + "SELECT n.UUID, n.TotalPercepciones AS CompaniaTotalPercepciones, n.TotalDeducciones AS CompaniaTotalDeducciones" + Environment.NewLine;
                    // TotalGravado and TotalExento exist in #Nomina only for NominaConceptos,
                    // because CreateNominaSAT adds them under the same condition.
                    if (esNominaConceptos && ConfigExportExcel.ImpuestoGravados)
                    {
                        strScript = strScript + " , n.TotalGravado AS CompaniaTotalGravado" + Environment.NewLine;
                    }
                    if (esNominaConceptos && ConfigExportExcel.ImpuestoExentos)
                    {
                        strScript = strScript + " , n.TotalExento AS CompaniaTotalExento" + Environment.NewLine;
                    }
                    strScript += string.Format("INTO #Compania{0} FROM #Nomina{0} n;{1}", idNomina, Environment.NewLine);
                }
                if (incluirSat)
                {
                    // The SAT columns copy NumEmpleado, Curp and TipoNomina under Sat names, keyed
                    // by UUID.
                    strScript += string.Format("SELECT n.UUID, n.NumEmpleado AS SatNumEmpleado, n.Curp AS SatCurp, n.TipoNomina AS SatTipoNomina INTO #Sat{0}{1}", idSat, Environment.NewLine);
                    strScript += string.Format("FROM #Nomina{0} n;{1}", idNomina, Environment.NewLine);
                }

                strScript += string.Format("IF OBJECT_ID('tempdb..#Final{0}') IS NOT NULL DROP TABLE #Final{0};{1}", idFinal, Environment.NewLine);
                // SELECT n.* keeps every payroll column. The extra column lists must match what
                // #Compania and #Sat were created with above, which is why the same flags are
                // tested again.
                strScript = strScript + "SELECT n.*" + Environment.NewLine;
                if (incluirCompania)
                {
                    strScript = strScript + " , c.CompaniaTotalPercepciones, c.CompaniaTotalDeducciones" + Environment.NewLine;
                    if (esNominaConceptos && ConfigExportExcel.ImpuestoGravados)
                    {
                        strScript = strScript + " , c.CompaniaTotalGravado" + Environment.NewLine;
                    }
                    if (esNominaConceptos && ConfigExportExcel.ImpuestoExentos)
                    {
                        strScript = strScript + " , c.CompaniaTotalExento" + Environment.NewLine;
                    }
                }
                if (incluirSat)
                {
                    strScript = strScript + " , s.SatNumEmpleado, s.SatCurp, s.SatTipoNomina" + Environment.NewLine;
                }
                // The left joins keep every #Nomina row even when it has no match.
                strScript += string.Format("INTO #Final{0} FROM #Nomina{1} n{2}", idFinal, idNomina, Environment.NewLine);
                if (incluirCompania)
                {
                    strScript += string.Format(" LEFT JOIN #Compania{0} c ON c.UUID = n.UUID{1}", idNomina, Environment.NewLine);
                }
                if (incluirSat)
                {
                    strScript += string.Format(" LEFT JOIN #Sat{0} s ON s.UUID = n.UUID{1}", idSat, Environment.NewLine);
                }
                strScript = strScript + ";" + Environment.NewLine;
                // Rows come back ordered by receiver RFC.
                strScript += string.Format("SELECT * FROM #Final{0} ORDER BY ReceptorNombreRfc;{1}", idFinal, Environment.NewLine);
                // Cleanup drops each temp table created above. The conditional drops cover
                // #Compania and #Sat, which exist only when their flags were set.
                strScript += string.Format("DROP TABLE #Final{0};{1}", idFinal, Environment.NewLine);
                strScript += string.Format("IF OBJECT_ID('tempdb..#Compania{0}') IS NOT NULL DROP TABLE #Compania{0};{1}", idNomina, Environment.NewLine);
                strScript += string.Format("IF OBJECT_ID('tempdb..#Sat{0}') IS NOT NULL DROP TABLE #Sat{0};{1}", idSat, Environment.NewLine);
                strScript += string.Format("DROP TABLE #Nomina{0};{1}", idNomina, Environment.NewLine);

                // The batch runs on the connection restored by GetNominaSATFhaPago, while the
                // table names inside each branch already point at their own databases.
                return SqlHelper.ExecuteDatatable(strScript, CONFIG.SystemConnectionString, 999);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al ejecutar la consulta de Nomina: " + ex.Message);
            }
        }

        #endregion
    }
}
