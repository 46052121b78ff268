/*
 * Loads payroll receipt XML files into the shared audit DataSet held in aud. The Fill methods
 * complete the newest gMaestra row with the first concept description, a reference built by
 * GetFolioReferencia, the payment periodicity and the payment date; the version-12 methods also
 * store earnings and deduction totals. Each Fill method comes in two forms, one for the unaliased
 * Comprobante type and one for the Cfd33 type. SetSheetDataSet_NominaObject reads the same file as
 * a plain DataSet, checks the stamp version, gets a list of tables from one of two helpers and
 * appends all their rows to gDesgNom. Every method reads the last gMaestra row, so that row must
 * already exist, with its Folio set, before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CFDlibSerializer.Entities.Cfd32;
using LORVAVEX.PROCNASA.GLOBAL;
using CFDLib.Entities;
using NomV12 = CFDLib.Entities.Complementos.Nomina12;
using Cfd33 = CFDlibSerializer.Entities.Cfd33;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    public partial class CLS_LoaderDataSet
    {

        #region Loader DataSet 

        /// <summary>
        /// Copies the payroll detail of one XML file into gDesgNom, one gDesgNom row per source
        /// row, and links every row to the newest gMaestra record through a reference string. Which
        /// helper builds the source tables depends on the version attribute of the timbre element.
        /// SatFile must be the already parsed form of the same file.
        /// </summary>
        private void SetSheetDataSet_NominaObject(string FileName, Comprobante SatFile)
        { 
            //Modificación para considerar en nomina el xml del timbrado
            DataRow drAux;

            //Cargar el Xml del archivo
            DataSet dsTimbrado = new DataSet();

            // ReadXml infers a schema from the document, turning elements into tables and
            // attributes into columns. That is how a TimbreFiscalDigital table with a version
            // column appears, and the check below relies on it.
            dsTimbrado.ReadXml(FileName);

            //Buscar el último folio recibido en el dataset
            int iFolio = aud.Tables["gMaestra"].Rows.Count;

            //Obtener la cantidad de registro del recibo de nomina
            List<DataTable> dtNominaRow2 = new List<DataTable>();
            //Si se cargó el timnbrado en el DataSet y tiene al menos un registro, realizar la busqueda de nomina
            if (dsTimbrado != null && dsTimbrado.Tables.Contains("TimbreFiscalDigital") && dsTimbrado.Tables["TimbreFiscalDigital"].Rows.Count > 0 && dsTimbrado.Tables["TimbreFiscalDigital"].Columns.Contains("version"))
            {
                //Validar la versión del comprobante
                if (dsTimbrado.Tables["TimbreFiscalDigital"].Rows[0]["version"].ToString() == "1.2")
                {
                    // iFolio - 1 indexes the most recently added gMaestra row, and its Folio is
                    // handed to the helper. With an empty gMaestra the index is -1 and the lookup
                    // throws. Only the 1.2 helper also gets the file name.
                    dtNominaRow2 = GetNomina12BookDataSet_List(FileName, SatFile, aud.Tables["gMaestra"].Rows[iFolio - 1]["Folio"].ToString());

                }
                else
                {
                    // Any other stamp version string goes to this helper, which works only from
                    // the parsed comprobante and the folio.
                    dtNominaRow2 = GetNominaBookDataSet_List(SatFile, aud.Tables["gMaestra"].Rows[iFolio - 1]["Folio"].ToString());
                }

                
            }


            // If the stamp table is missing, has no rows or has no version column, no helper runs,
            // the list stays empty and nothing is written to gDesgNom.
            if (dtNominaRow2.Count > 0)
            {
                string sReferencia;
                DateTime dFecha;
                // Counts the tables already handled. It decides whether, and with which number,
                // the reference gets a suffix.
                int iIntentos = 0;
                // Each table is one group of rows, and every row in it shares the reference read
                // from the table's first row.
                foreach (DataTable oDR in dtNominaRow2)
                {
                    // Only the first row's Key is read. A table with no rows, or with no Key
                    // column, throws here. A null Key gives an empty reference.
                    sReferencia = oDR.Rows[0]["Key"] != System.DBNull.Value ? oDR.Rows[0]["Key"].ToString() : string.Empty;

                    if (iIntentos > 0)
                    {
                        // On every pass after the first, the master folio (without the "NOME-"
                        // prefix) inside the reference gets a "-n" suffix. The counter is
                        // incremented after each table, so the second table turns folio 123 into
                        // "123-1".
                        sReferencia = sReferencia.Replace(aud.Tables["gMaestra"].Rows[iFolio - 1]["Folio"].ToString().Replace("NOME-",string.Empty) , string.Format("{0}-{1}", aud.Tables["gMaestra"].Rows[iFolio - 1]["Folio"].ToString().Replace("NOME-", string.Empty), iIntentos.ToString()));
                    }


                    if (oDR.Rows[0]["FechaPago"] == System.DBNull.Value)
                    { }
                    else
                    {
                        dFecha = Convert.ToDateTime(oDR.Rows[0]["FechaPago"]);

                        dFecha.ToString("yyyyMMdd");
                    }


                    if (oDR.Rows[0]["Periodicidad"] == System.DBNull.Value)
                    { }
                    else
                        oDR.Rows[0]["Periodicidad"].ToString();



                    double dObservaciones;
                    if (oDR.Rows[0]["Version"] == System.DBNull.Value)
                        dObservaciones =  0;
                    else
                        dObservaciones = Convert.ToDouble(oDR.Rows[0]["Version"].ToString());


                    double dSerie;
                    if (oDR.Rows[0]["SerieSAT"] == System.DBNull.Value)
                        dSerie= 0;
                    else
                        dSerie= Convert.ToDouble(oDR.Rows[0]["SerieSAT"].ToString());

                    // Every row of the current table becomes a new gDesgNom row. Rows from all
                    // tables of the file are appended to the same gDesgNom table in list order.
                    foreach (DataRow oDR2 in oDR.Rows)
                    {
                        // The count is read again before each row is added, so ids keep climbing.
                        // With 5 rows already in gDesgNom, the first new row gets 6 and the next
                        // gets 7, across all tables of the file.
                        int iFilas = aud.Tables["gDesgNom"].Rows.Count;
                        drAux = aud.Tables["gDesgNom"].NewRow();

                        drAux["gMaestraId"] = iFilas + 1;
                        // FechaAlta is the import day as eight-digit year-month-day text, not the
                        // receipt's own date.
                        drAux["FechaAlta"] = DateTime.Now.ToString("yyyyMMdd");
                        drAux["UsuarioAlta"] = gUsuario.Iniciales;
                        drAux["Estatus"] = 0;
                        drAux["Asiento"] = 0;
                        drAux["Sistema"] = 1;
                        // Every row of the same table gets the same reference. Tables after the
                        // first carry the numbered suffix built above.
                        drAux["cNombre1"] = sReferencia;
                        // From here on, each target column takes a source column only when the
                        // source table has it, and DBNull otherwise. This lets tables from either
                        // helper be copied even when their column sets differ. Target and source
                        // names do not correspond, so the pairing is defined by these lines alone
                        // and must be kept in step with any report that reads gDesgNom.
                        drAux["cNombre8"] = oDR2.Table.Columns.Contains("ActivoFijo") ? oDR2["ActivoFijo"] : DBNull.Value;
                        drAux["Materno"] = oDR2.Table.Columns.Contains("PagaPorHora") ? oDR2["PagaPorHora"] : DBNull.Value;
                        drAux["Columna03"] = oDR2.Table.Columns.Contains("AntigPeriodo") ? oDR2["AntigPeriodo"] : DBNull.Value;
                        drAux["cNombre2"] = oDR2.Table.Columns.Contains("AntigTtotal") ? oDR2["AntigTtotal"] : DBNull.Value;
                        drAux["cNombre7"] = oDR2.Table.Columns.Contains("Banco") ? oDR2["Banco"] : DBNull.Value;
                        drAux["cNombre4"] = oDR2.Table.Columns.Contains("Beneficiario") ? oDR2["Beneficiario"] : DBNull.Value;
                        drAux["cNombre5"] = oDR2.Table.Columns.Contains("Categoria") ? oDR2["Categoria"] : DBNull.Value;
                        drAux["version"] = oDR2.Table.Columns.Contains("CategoriaNombre") ? oDR2["CategoriaNombre"] : DBNull.Value;
                        drAux["cNombre11"] = oDR2.Table.Columns.Contains("ContratoTipo") ? oDR2["ContratoTipo"] : DBNull.Value;
                        drAux["nNumero3"] = oDR2.Table.Columns.Contains("OTroPago_SaldoFavor") ? oDR2["OTroPago_SaldoFavor"] : DBNull.Value;
                        drAux["Ingreso"] = oDR2.Table.Columns.Contains("DiasContratados") ? oDR2["DiasContratados"] : DBNull.Value;
                        drAux["cNombre12"] = oDR2.Table.Columns.Contains("DiasIncapacidad") ? oDR2["DiasIncapacidad"] : DBNull.Value;
                        drAux["nNumero4"] = oDR2.Table.Columns.Contains("DiasLaborados") ? oDR2["DiasLaborados"] : DBNull.Value;
                        drAux["cNombre6"] = oDR2.Table.Columns.Contains("DiasPeriodo") ? oDR2["DiasPeriodo"] : DBNull.Value;
                        drAux["cNombre15"] = oDR2.Table.Columns.Contains("DPR") ? oDR2["DPR"] : DBNull.Value;
                        drAux["Sueldo"] = oDR2.Table.Columns.Contains("Campo16") ? oDR2["Campo16"] : DBNull.Value;
                        drAux["Nacimiento"] = oDR2.Table.Columns.Contains("FaltasDocumentadas") ? oDR2["FaltasDocumentadas"] : DBNull.Value;
                        drAux["Registro"] = oDR2.Table.Columns.Contains("FaltasPeriodo") ? oDR2["FaltasPeriodo"] : DBNull.Value;
                        drAux["Vencimiento"] = oDR2.Table.Columns.Contains("FaltasTotal") ? oDR2["FaltasTotal"] : DBNull.Value;
                        drAux["Columna20"] = oDR2.Table.Columns.Contains("FormatoImpresion") ? oDR2["FormatoImpresion"] : DBNull.Value;
                        drAux["nIndicador6"] = oDR2.Table.Columns.Contains("HorasAdicionales") ? oDR2["HorasAdicionales"] : DBNull.Value;
                        drAux["nNumero2"] = oDR2.Table.Columns.Contains("HorasExtrasDobles") ? oDR2["HorasExtrasDobles"] : DBNull.Value;
                        drAux["nNumero6"] = oDR2.Table.Columns.Contains("HorasExtrasTriples") ? oDR2["HorasExtrasTriples"] : DBNull.Value;
                        drAux["nIndicador2"] = oDR2.Table.Columns.Contains("HorasIncapacidad") ? oDR2["HorasIncapacidad"] : DBNull.Value;
                        drAux["nIndicador5"] = oDR2.Table.Columns.Contains("HorasLaborados") ? oDR2["HorasLaborados"] : DBNull.Value;
                        drAux["nNumero5"] = oDR2.Table.Columns.Contains("HorasNormales") ? oDR2["HorasNormales"] : DBNull.Value;
                        drAux["nIndicador3"] = oDR2.Table.Columns.Contains("HorasPeriodo") ? oDR2["HorasPeriodo"] : DBNull.Value;
                        drAux["nIndicador7"] = oDR2.Table.Columns.Contains("HorasPeriodoPago") ? oDR2["HorasPeriodoPago"] : DBNull.Value;
                        drAux["HorasTotal"] = oDR2.Table.Columns.Contains("HorasTotalManual") ? oDR2["HorasTotalManual"] : DBNull.Value;
                        drAux["cNombre16"] = oDR2.Table.Columns.Contains("IDDepartamento") ? oDR2["IDDepartamento"] : DBNull.Value;
                        drAux["HorasTotal2"] = oDR2.Table.Columns.Contains("IDDepartamentoManual") ? oDR2["IDDepartamentoManual"] : DBNull.Value;
                        drAux["nDinero1"] = oDR2.Table.Columns.Contains("IDEmpleado") ? oDR2["IDEmpleado"] : DBNull.Value;
                        // Periodicidad is copied for every row, not just the first.
                        drAux["cIdentificador4"] = oDR2.Table.Columns.Contains("Periodicidad") ? oDR2["Periodicidad"] : DBNull.Value;
                        drAux["RowPointer"] = oDR2.Table.Columns.Contains("IDPuesto") ? oDR2["IDPuesto"] : DBNull.Value;
                        drAux["cNombre13"] = oDR2.Table.Columns.Contains("IDTurno") ? oDR2["IDTurno"] : DBNull.Value;
                        drAux["nNumero1"] = oDR2.Table.Columns.Contains("IPHExtraSimple") ? oDR2["IPHExtraSimple"] : DBNull.Value;
                        drAux["SueldoVariable"] = oDR2.Table.Columns.Contains("IPHNormal") ? oDR2["IPHNormal"] : DBNull.Value;
                        drAux["LX"] = oDR2.Table.Columns.Contains("JornadaNoExcedente") ? oDR2["JornadaNoExcedente"] : DBNull.Value;
                        drAux["LY"] = oDR2.Table.Columns.Contains("JornadaTipo") ? oDR2["JornadaTipo"] : DBNull.Value;
                        drAux["cNombre3"] = oDR2.Table.Columns.Contains("Moneda") ? oDR2["Moneda"] : DBNull.Value;
                        drAux["Observaciones"] = oDR2.Table.Columns.Contains("Campo41") ? oDR2["Campo41"] : DBNull.Value;
                        drAux["LZ"] = oDR2.Table.Columns.Contains("OTPago_PTU") ? oDR2["OTPago_PTU"] : DBNull.Value;
                        drAux["p_Nombre"] = oDR2.Table.Columns.Contains("Paterno") ? oDR2["Paterno"] : DBNull.Value;
                        drAux["p_Direccion"] = oDR2.Table.Columns.Contains("Percep_AlimentacionExe") ? oDR2["Percep_AlimentacionExe"] : DBNull.Value;
                        drAux["p_RFC"] = oDR2.Table.Columns.Contains("Percep_AlimentacionGrav") ? oDR2["Percep_AlimentacionGrav"] : DBNull.Value;
                        drAux["nNumero7"] = oDR2.Table.Columns.Contains("Percep_AguinaldoExenet") ? oDR2["Percep_AguinaldoExenet"] : DBNull.Value;
                        drAux["p_Contacto"] = oDR2.Table.Columns.Contains("Percep_AguinaldoGravado") ? oDR2["Percep_AguinaldoGravado"] : DBNull.Value;
                        drAux["p_Telefono"] = oDR2.Table.Columns.Contains("Percep_AjusteSubsidio") ? oDR2["Percep_AjusteSubsidio"] : DBNull.Value;
                        drAux["p_Telefono2"] = oDR2.Table.Columns.Contains("Percep_DescansoTraVExento") ? oDR2["Percep_DescansoTraVExento"] : DBNull.Value;
                        drAux["Dinero17"] = oDR2.Table.Columns.Contains("Percep_DescansoTraVGrav") ? oDR2["Percep_DescansoTraVGrav"] : DBNull.Value;
                        drAux["p_3"] = oDR2.Table.Columns.Contains("Percep_HCDExento") ? oDR2["Percep_HCDExento"] : DBNull.Value;
                        drAux["p_Contacto2"] = oDR2.Table.Columns.Contains("Percep_HCDGrav") ? oDR2["Percep_HCDGrav"] : DBNull.Value;
                        drAux["p_Departamento"] = oDR2.Table.Columns.Contains("Percep_HCTExento") ? oDR2["Percep_HCTExento"] : DBNull.Value;
                        drAux["Asiento2"] = oDR2.Table.Columns.Contains("Percep_HCTGrav") ? oDR2["Percep_HCTGrav"] : DBNull.Value;
                        drAux["p_5"] = oDR2.Table.Columns.Contains("Percep_HESimpleExe") ? oDR2["Percep_HESimpleExe"] : DBNull.Value;
                        drAux["p_Estado"] = oDR2.Table.Columns.Contains("Percep_HESimpleGrav") ? oDR2["Percep_HESimpleGrav"] : DBNull.Value;
                        // The payment date is copied as it is, without reformatting.
                        drAux["FechaProceso2"] = oDR2.Table.Columns.Contains("FechaPago") ? oDR2["FechaPago"] : DBNull.Value;
                        drAux["Columna58"] = oDR2.Table.Columns.Contains("FechaTimbrado") ? oDR2["FechaTimbrado"] : DBNull.Value;

                        // FechaTimbrado is stored twice: raw in Columna58 and, when present and
                        // not null, as eight-digit year-month-day text. Convert.ToDateTime parses
                        // text with the current culture and throws on text it cannot read, which
                        // stops the import.
                        if (drAux["Columna58"] != DBNull.Value)
                            drAux["FechaTimbrado"] = Convert.ToDateTime(oDR2["FechaTimbrado"]).ToString("yyyyMMdd");

                        drAux["Dinero12"] = oDR2.Table.Columns.Contains("Percep_HExtraDobleGrav") ? oDR2["Percep_HExtraDobleGrav"] : DBNull.Value;
                        drAux["p_Estado2"] = oDR2.Table.Columns.Contains("Percep_HExtraTripleExe") ? oDR2["Percep_HExtraTripleExe"] : DBNull.Value;
                        drAux["p_Ciudad2"] = oDR2.Table.Columns.Contains("Percep_HExtraTripleGrav") ? oDR2["Percep_HExtraTripleGrav"] : DBNull.Value;
                        drAux["Dinero10"] = oDR2.Table.Columns.Contains("Percep_HPNormaleXenta") ? oDR2["Percep_HPNormaleXenta"] : DBNull.Value;
                        drAux["Dinero2"] = oDR2.Table.Columns.Contains("Percep_HPNormalGrav") ? oDR2["Percep_HPNormalGrav"] : DBNull.Value;
                        drAux["p_9"] = oDR2.Table.Columns.Contains("Percep_PremioPuntualidadExe") ? oDR2["Percep_PremioPuntualidadExe"] : DBNull.Value;
                        // Version and SerieSAT are copied raw here, separately from the numeric
                        // parse done on the first row above.
                        drAux["dParametro4"] = oDR2.Table.Columns.Contains("Version") ? oDR2["Version"] : DBNull.Value;
                        drAux["Dinero15"] = oDR2.Table.Columns.Contains("Percep_PrimaDominicalExe") ? oDR2["Percep_PrimaDominicalExe"] : DBNull.Value;
                        drAux["Dinero22"] = oDR2.Table.Columns.Contains("Percep_PrimaDominicalGrav") ? oDR2["Percep_PrimaDominicalGrav"] : DBNull.Value;
                        drAux["dParametro1"] = oDR2.Table.Columns.Contains("SerieSAT") ? oDR2["SerieSAT"] : DBNull.Value;
                        drAux["p_Notas_Generales"] = oDR2.Table.Columns.Contains("Percep_PTUGravado") ? oDR2["Percep_PTUGravado"] : DBNull.Value;
                        drAux["p_NombreInstitucion"] = oDR2.Table.Columns.Contains("Percep_PTUSobreExento") ? oDR2["Percep_PTUSobreExento"] : DBNull.Value;
                        drAux["Dinero4"] = oDR2.Table.Columns.Contains("Percep_PTUSobreGravado") ? oDR2["Percep_PTUSobreGravado"] : DBNull.Value;
                        drAux["p_NoCuenta"] = oDR2.Table.Columns.Contains("Percep_PVacacionesExenta") ? oDR2["Percep_PVacacionesExenta"] : DBNull.Value;
                        drAux["Dinero3"] = oDR2.Table.Columns.Contains("Percep_PVacacionesGrav") ? oDR2["Percep_PVacacionesGrav"] : DBNull.Value;
                        drAux["Dinero5"] = oDR2.Table.Columns.Contains("Percep_SeparacionExento") ? oDR2["Percep_SeparacionExento"] : DBNull.Value;
                        drAux["Dinero6"] = oDR2.Table.Columns.Contains("Percep_SeparacionGrav") ? oDR2["Percep_SeparacionGrav"] : DBNull.Value;
                        drAux["Otros"] = oDR2.Table.Columns.Contains("SBC") ? oDR2["SBC"] : DBNull.Value;
                        drAux["Materno2"] = oDR2.Table.Columns.Contains("Sindicalizado") ? oDR2["Sindicalizado"] : DBNull.Value;
                        drAux["nDinero13"] = oDR2.Table.Columns.Contains("Sindicato") ? oDR2["Sindicato"] : DBNull.Value;
                        drAux["p_Fiador"] = oDR2.Table.Columns.Contains("SueldoDiario") ? oDR2["SueldoDiario"] : DBNull.Value;
                        drAux["DiasIncurridos"] = oDR2.Table.Columns.Contains("Ded_AjusteSubsidio") ? oDR2["Ded_AjusteSubsidio"] : DBNull.Value;
                        drAux["nDinero4"] = oDR2.Table.Columns.Contains("Ded_AjusteSubsidioCobrado") ? oDR2["Ded_AjusteSubsidioCobrado"] : DBNull.Value;
                        drAux["p_NoCuenta2"] = oDR2.Table.Columns.Contains("Ded_ISPT") ? oDR2["Ded_ISPT"] : DBNull.Value;
                        drAux["Dinero8"] = oDR2.Table.Columns.Contains("TipoComprobante") ? oDR2["TipoComprobante"] : DBNull.Value;
                        drAux["Dinero9"] = oDR2.Table.Columns.Contains("TipoJornada") ? oDR2["TipoJornada"] : DBNull.Value;
                        drAux["nDinero7"] = oDR2.Table.Columns.Contains("Ded_TotalOtrasDeducciones") ? oDR2["Ded_TotalOtrasDeducciones"] : DBNull.Value;
                        drAux["nDinero9"] = oDR2.Table.Columns.Contains("TipoJornadaNombre") ? oDR2["TipoJornadaNombre"] : DBNull.Value;
                        drAux["chx5"] = oDR2.Table.Columns.Contains("TipoNomina") ? oDR2["TipoNomina"] : DBNull.Value;
                        drAux["FechaAlta2"] = oDR2.Table.Columns.Contains("PeriodoFinal") ? oDR2["PeriodoFinal"] : DBNull.Value;
                        drAux["RowPointer2"] = oDR2.Table.Columns.Contains("ISR") ? oDR2["ISR"] : DBNull.Value;
                        drAux["nDinero10"] = oDR2.Table.Columns.Contains("PTUProporcional") ? oDR2["PTUProporcional"] : DBNull.Value;
                        drAux["Dinero19"] = oDR2.Table.Columns.Contains("PeriodoInicial") ? oDR2["PeriodoInicial"] : DBNull.Value;
                        // Campo92 through Campo100 map one to one onto Columna92 through
                        // Columna100 by their number.
                        drAux["Columna92"] = oDR2.Table.Columns.Contains("Campo92") ? oDR2["Campo92"] : DBNull.Value;
                        drAux["Columna93"] = oDR2.Table.Columns.Contains("Campo93") ? oDR2["Campo93"] : DBNull.Value;
                        drAux["Columna94"] = oDR2.Table.Columns.Contains("Campo94") ? oDR2["Campo94"] : DBNull.Value;
                        drAux["Columna95"] = oDR2.Table.Columns.Contains("Campo95") ? oDR2["Campo95"] : DBNull.Value;
                        drAux["Columna96"] = oDR2.Table.Columns.Contains("Campo96") ? oDR2["Campo96"] : DBNull.Value;
                        drAux["Columna97"] = oDR2.Table.Columns.Contains("Campo97") ? oDR2["Campo97"] : DBNull.Value;
                        drAux["Columna98"] = oDR2.Table.Columns.Contains("Campo98") ? oDR2["Campo98"] : DBNull.Value;
                        drAux["Columna99"] = oDR2.Table.Columns.Contains("Campo99") ? oDR2["Campo99"] : DBNull.Value;
                        drAux["Columna100"] = oDR2.Table.Columns.Contains("Campo100") ? oDR2["Campo100"] : DBNull.Value;

                        // Adding the row raises the gDesgNom count, which the next iteration uses
                        // for its id.
                        aud.Tables["gDesgNom"].Rows.Add(drAux);
                    }
                    // Incremented once per table, after all of its rows, so the first table keeps
                    // the reference exactly as read. The second table gets suffix 1, the third
                    // gets 2, and so on.
                    iIntentos++;

                    


                }

                

            }


        }


        /// <summary>
        /// Completes the newest gMaestra row from a receipt read with GetNominInfo and the
        /// unaliased Comprobante type, whose properties are lower-case. The row must already exist:
        /// with an empty gMaestra, iIndice - 1 is -1 and the first write throws.
        /// </summary>
        public void FillgMaestraObjectWithRecibo(string FileName)
        {
            //Primero antes de agregar, localizar el ultimo registro para guardar el indice en cada columna, especificamente en los parametros
            int iIndice = aud.Tables["gMaestra"].Rows.Count;
             
            // The payroll data comes from the file name alone. The comprobante is loaded
            // separately for the receiver RFC and the concepts.
            NominaEntity xInfo = GetNominInfo(FileName);

            //Cargar el archivo xml
            Comprobante xCfd = Comprobante.LoadFromFile(FileName);

    
            // Only the first concept is used. A receipt without concepts makes this index throw
            // before any column is written.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre8"] = xCfd.Conceptos[0].descripcion;
            // The reference combines receiver RFC, employee number, payment period start and end,
            // concept description and this row's own Folio. It therefore relies on Folio being set
            // before the call.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre1"] = GetFolioReferencia(xCfd.Receptor.rfc, xInfo.NumEmpleado, xInfo.FechaInicialPago, xInfo.FechaFinalPago, xCfd.Conceptos[0].descripcion, aud.Tables["gMaestra"].Rows[iIndice - 1]["Folio"].ToString());            
            // Periodicity and payment date come straight from the payroll entity without
            // conversion.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cIdentificador4"] = xInfo.PeriodicidadPago;
            aud.Tables["gMaestra"].Rows[iIndice - 1]["FechaProceso2"] = xInfo.FechaPago;
        }

        /// <summary>
        /// Same steps as FillgMaestraObjectWithRecibo, but the file is parsed as the Cfd33
        /// comprobante, whose properties are Pascal-case. The payroll data still comes from
        /// GetNominInfo with the file name.
        /// </summary>
        public void FillgMaestraObjectWithRecibo3_3(string FileName)
        {
            //Primero antes de agregar, localizar el ultimo registro para guardar el indice en cada columna, especificamente en los parametros
            int iIndice = aud.Tables["gMaestra"].Rows.Count;

            NominaEntity xInfo = GetNominInfo(FileName);

            //Cargar el archivo xml
            Cfd33.Comprobante xCfd = Cfd33.Comprobante.LoadFromFile(FileName);


            // First concept only, so an empty concept list throws here, as in the other variants.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre8"] = xCfd.Conceptos[0].Descripcion;
            // Builds the same reference as the other variants, from the Cfd33 receiver RFC and
            // description.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre1"] = GetFolioReferencia(xCfd.Receptor.Rfc, xInfo.NumEmpleado, xInfo.FechaInicialPago, xInfo.FechaFinalPago, xCfd.Conceptos[0].Descripcion, aud.Tables["gMaestra"].Rows[iIndice - 1]["Folio"].ToString());
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cIdentificador4"] = xInfo.PeriodicidadPago;
            aud.Tables["gMaestra"].Rows[iIndice - 1]["FechaProceso2"] = xInfo.FechaPago;
        }

        #region  Nomina

        /// <summary>
        /// Variant for version 1.2 payroll data on the unaliased Comprobante type. The comprobante
        /// is parsed first because GetNomina12Info needs it along with the file name. Employee
        /// number and periodicity sit under the payroll Receptor, and three totals are written
        /// besides the fields the other variants fill.
        /// </summary>
        public void FillgMaestraObjectWithRecibo12(string FileName)
        {
            //Primero antes de agregar, localizar el ultimo registro para guardar el indice en cada columna, especificamente en los parametros
            int iIndice = aud.Tables["gMaestra"].Rows.Count;

            //Cargar el archivo xml
            Comprobante xCfd = Comprobante.LoadFromFile(FileName);

            //Bscar informacion del recibo de nomina
            NomV12.NominaEntity xInfo = GetNomina12Info(FileName, xCfd);


            // The description is taken from the comprobante's first concept, not from the payroll
            // entity.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre8"] = xCfd.Conceptos[0].descripcion;
            // Same reference layout as the other variants, with the employee number read from the
            // payroll Receptor.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre1"] = GetFolioReferencia(xCfd.Receptor.rfc, xInfo.Receptor.NumEmpleado, xInfo.FechaInicialPago, xInfo.FechaFinalPago, xCfd.Conceptos[0].descripcion, aud.Tables["gMaestra"].Rows[iIndice - 1]["Folio"].ToString());

            aud.Tables["gMaestra"].Rows[iIndice - 1]["cIdentificador4"] = xInfo.Receptor.PeriodicidadPago;
            aud.Tables["gMaestra"].Rows[iIndice - 1]["FechaProceso2"] = xInfo.FechaPago;

            // Net pay is earnings plus other payments minus deductions. With TotalPercepciones
            // 10000, TotalOtrosPagos 500 and TotalDeducciones 2000, dParametro4 gets 8500,
            // dParametro1 gets 10500 and dParametro2 gets 2000.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["dParametro4"] = xInfo.TotalPercepciones + xInfo.TotalOtrosPagos - xInfo.TotalDeducciones;
            // Gross amount, counting other payments as income.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["dParametro1"] = xInfo.TotalPercepciones + xInfo.TotalOtrosPagos;
            // Deductions are stored on their own, so dParametro1 minus dParametro2 equals
            // dParametro4.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["dParametro2"] = xInfo.TotalDeducciones;

        }

        /// <summary>
        /// Same as FillgMaestraObjectWithRecibo12, but the file is parsed as the Cfd33 comprobante
        /// before GetNomina12Info is called with it.
        /// </summary>
        public void FillgMaestraObjectWithRecibo12_3_3(string FileName)
        {
            //Primero antes de agregar, localizar el ultimo registro para guardar el indice en cada columna, especificamente en los parametros
            int iIndice = aud.Tables["gMaestra"].Rows.Count;

            //Cargar el archivo xml
            Cfd33.Comprobante xCfd = Cfd33.Comprobante.LoadFromFile(FileName);

            //Bscar informacion del recibo de nomina
            NomV12.NominaEntity xInfo = GetNomina12Info(FileName, xCfd);


            // Pascal-case Descripcion on the Cfd33 type. An empty concept list throws here.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre8"] = xCfd.Conceptos[0].Descripcion;
            // Same reference layout, built from the Cfd33 receiver Rfc.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cNombre1"] = GetFolioReferencia(xCfd.Receptor.Rfc, xInfo.Receptor.NumEmpleado, xInfo.FechaInicialPago, xInfo.FechaFinalPago, xCfd.Conceptos[0].Descripcion, aud.Tables["gMaestra"].Rows[iIndice - 1]["Folio"].ToString());

            // Periodicity and payment date come from the payroll data, not from the comprobante.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["cIdentificador4"] = xInfo.Receptor.PeriodicidadPago;
            aud.Tables["gMaestra"].Rows[iIndice - 1]["FechaProceso2"] = xInfo.FechaPago;

            // Same totals formula as the other version-12 variant. A change to the formula has to
            // be made in both places to keep the results equal.
            aud.Tables["gMaestra"].Rows[iIndice - 1]["dParametro4"] = xInfo.TotalPercepciones + xInfo.TotalOtrosPagos - xInfo.TotalDeducciones;
            aud.Tables["gMaestra"].Rows[iIndice - 1]["dParametro1"] = xInfo.TotalPercepciones + xInfo.TotalOtrosPagos;
            aud.Tables["gMaestra"].Rows[iIndice - 1]["dParametro2"] = xInfo.TotalDeducciones;

        }


        #endregion
        #endregion
    }
}
