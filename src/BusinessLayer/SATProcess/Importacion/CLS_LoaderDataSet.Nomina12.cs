/*
 * Builds a Nomina12 NominaEntity for a 3.3 Comprobante from two sources. The first is a DataSet
 * laid out the way DataSet.ReadXml infers tables from the complement's XML. It supplies the base
 * attributes, Deducciones, Incapacidades and OtrosPagos. The second is the nomina12:Nomina
 * XmlElement in the Comprobante's Complemento.Any, which supplies Emisor, Receptor and
 * Percepciones. The 3.2 method turns the complement's XML string into a DataSet and hands it, with
 * its Comprobante, to the DataSet overload of the same name. In both methods any failure is
 * rethrown as a plain Exception whose message joins the original message, BusinessTrace and the
 * stack trace.
 */
using CFDLib.Entities.Complementos.Nomina12;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Representa el la lógica de negocios del cargador de datos DataSet a las diversas estructuras necesarías para la conexión y proceso de cliente
    /// </summary>
    public partial class CLS_LoaderDataSet
    {

        #region Interfaz de usuario

        /// <summary>
        /// Crea un objeto Nomina12.NominaEntity de acuerdo a los datos que viene en el DataSet y el CFDLib.Entities.Comprobante33 misma que se crea en el XMLSerializer
        /// </summary>
        /// <param name="Ds">DataSet en cuestión</param>
        /// <param name="Comprobante">Objeto Comprobante33 proveniente del XmlSerializer</param>
        /// <returns>Entidad de Complemento Nomina12</returns>
        public CFDLib.Entities.Complementos.Nomina12.NominaEntity CreateNomina12Object3_3(DataSet Ds, CFDlibSerializer.Entities.Cfd33.Comprobante Comprobante)
        {
            // The method returns null when Ds is null, or when it has no Nomina table with at
            // least one row. Otherwise it returns the filled entity. The DataSet part is read
            // first and Comprobante is only touched afterwards. So a null Comprobante does not
            // give null: it fails during the XML part and comes out of the catch at the end as an
            // exception.
            try
            { 
                
                // The entity is built before the checks but only returned when the Nomina table
                // has rows. Each section below sets its property only when its source table or
                // element is present; otherwise that property keeps the entity's default.
                CFDLib.Entities.Complementos.Nomina12.NominaEntity oEntity = new CFDLib.Entities.Complementos.Nomina12.NominaEntity();
                if (Ds != null)
                {
                    // Only Rows[0] of Nomina is read, so any further Nomina rows are ignored. Each
                    // field is also guarded by a column check, because ReadXml creates a column
                    // only for attributes that appear in the XML.
                    if (Ds.Tables.Contains("Nomina") && Ds.Tables["Nomina"].Rows.Count > 0)
                    {
                        //CARGA LOS DATOS BASE DEL COMPLEMENTO
                        if (Ds.Tables["Nomina"].Columns.Contains("Version"))
                            oEntity.Version = Ds.Tables["Nomina"].Rows[0]["Version"].ToString();
                        // Text fields are copied with ToString(), so a DBNull cell becomes an
                        // empty string instead of failing.
                        if (Ds.Tables["Nomina"].Columns.Contains("TipoNomina"))
                            oEntity.TipoNomina = Ds.Tables["Nomina"].Rows[0]["TipoNomina"].ToString();
                        // The three totals treat DBNull as 0. For example, if the column exists
                        // but this row has no value, TotalPercepciones becomes 0 rather than
                        // causing a parse error. A present value is parsed with Decimal.Parse in
                        // the current culture.
                        if (Ds.Tables["Nomina"].Columns.Contains("TotalPercepciones"))
                            oEntity.TotalPercepciones = ((Ds.Tables["Nomina"].Rows[0]["TotalPercepciones"] != DBNull.Value) ? Decimal.Parse(Ds.Tables["Nomina"].Rows[0]["TotalPercepciones"].ToString()) : 0);
                        if (Ds.Tables["Nomina"].Columns.Contains("TotalDeducciones"))
                            oEntity.TotalDeducciones = ((Ds.Tables["Nomina"].Rows[0]["TotalDeducciones"] != DBNull.Value) ? Decimal.Parse(Ds.Tables["Nomina"].Rows[0]["TotalDeducciones"].ToString()) : 0);
                        if (Ds.Tables["Nomina"].Columns.Contains("TotalOtrosPagos"))
                            oEntity.TotalOtrosPagos = ((Ds.Tables["Nomina"].Rows[0]["TotalOtrosPagos"] != DBNull.Value) ? Decimal.Parse(Ds.Tables["Nomina"].Rows[0]["TotalOtrosPagos"].ToString()) : 0);
                        // NumDiasPagados and the three dates have no DBNull test. An empty cell
                        // turns into an empty string, which Decimal.Parse or DateTime.Parse reject
                        // with a FormatException that ends in the catch below.
                        if (Ds.Tables["Nomina"].Columns.Contains("NumDiasPagados"))
                            oEntity.NumDiasPagados = Decimal.Parse(Ds.Tables["Nomina"].Rows[0]["NumDiasPagados"].ToString());
                        // DateTime.Parse is called with no format or culture, so the text is read
                        // by the current culture's rules.
                        if (Ds.Tables["Nomina"].Columns.Contains("FechaInicialPago"))
                            oEntity.FechaInicialPago = DateTime.Parse(Ds.Tables["Nomina"].Rows[0]["FechaInicialPago"].ToString());
                        if (Ds.Tables["Nomina"].Columns.Contains("FechaFinalPago"))
                            oEntity.FechaFinalPago = DateTime.Parse(Ds.Tables["Nomina"].Rows[0]["FechaFinalPago"].ToString());
                        if (Ds.Tables["Nomina"].Columns.Contains("FechaPago"))
                            oEntity.FechaPago = DateTime.Parse(Ds.Tables["Nomina"].Rows[0]["FechaPago"].ToString());

                        //CARGA DATOS DE DEDUCCIONES
                        if (Ds.Tables.Contains("Deducciones") && Ds.Tables["Deducciones"].Rows.Count > 0)
                        {
                            // Both Deducciones totals come from the first row of the Deducciones
                            // table only.
                            oEntity.Deducciones = new DeduccionesEntity();
                            // Like NumDiasPagados, this value has no DBNull test, so an empty cell
                            // throws during the parse.
                            if (Ds.Tables["Deducciones"].Columns.Contains("TotalImpuestosRetenidos"))
                                oEntity.Deducciones.TotalImpuestosRetenidos = Decimal.Parse(Ds.Tables["Deducciones"].Rows[0]["TotalImpuestosRetenidos"].ToString());
                            if (Ds.Tables["Deducciones"].Columns.Contains("TotalOtrasDeducciones"))
                                oEntity.Deducciones.TotalOtrasDeducciones = Decimal.Parse(Ds.Tables["Deducciones"].Rows[0]["TotalOtrasDeducciones"].ToString());


                            // Every row of the Deduccion table is taken, with no filter by parent
                            // row. Because ReadXml puts all elements of one name into one table,
                            // this means every Deduccion in the DataSet. A Deducciones node
                            // without any Deduccion row is treated as an error. The throw below is
                            // caught by the outer catch and rewrapped.
                            if (Ds.Tables.Contains("Deduccion") && Ds.Tables["Deduccion"].Rows.Count > 0)
                            {
                                oEntity.Deducciones.Deducciones = new List<DeduccionEntity>();
                                foreach (DataRow drDeduccion in Ds.Tables["Deduccion"].Rows)
                                {
                                    DeduccionEntity oDeduccion = new DeduccionEntity();

                                    // Each field is guarded by the table's column check, so a
                                    // Deduccion missing an attribute that other Deduccion rows
                                    // have gets an empty string or, for Importe, a parse failure.
                                    if (Ds.Tables["Deduccion"].Columns.Contains("Clave"))
                                        oDeduccion.Clave = drDeduccion["Clave"].ToString();
                                    if (Ds.Tables["Deduccion"].Columns.Contains("Concepto"))
                                        oDeduccion.Concepto = drDeduccion["Concepto"].ToString();
                                    if (Ds.Tables["Deduccion"].Columns.Contains("Importe"))
                                        oDeduccion.Importe = Decimal.Parse(drDeduccion["Importe"].ToString());
                                    if (Ds.Tables["Deduccion"].Columns.Contains("TipoDeduccion"))
                                        oDeduccion.TipoDeduccion = drDeduccion["TipoDeduccion"].ToString();

                                    oEntity.Deducciones.Deducciones.Add(oDeduccion);
                                }
                            }
                            else throw new Exception("El DataSet contiene el nodo Deducciones de nómina, pero no contiene la tabla Deduccion.");
                        }

                        //CARGA LOS DATOS DE INCAPCIDADES
                        if (Ds.Tables.Contains("Incapacidades") && Ds.Tables.Contains("Incapacidad") && Ds.Tables["Incapacidad"].Rows.Count > 0)
                        {
                            // This block runs only when both the Incapacidades table and a
                            // non-empty Incapacidad table exist. Otherwise Incapacidades stays
                            // unset, and, unlike Deducciones, nothing is thrown.
                            oEntity.Incapacidades = new List<IncapacidadEntity>();
                            foreach (DataRow drIncapacidades in Ds.Tables["Incapacidad"].Rows)
                            {
                                IncapacidadEntity oIncapacidad = new IncapacidadEntity();

                                if (Ds.Tables["Incapacidad"].Columns.Contains("ImporteMonetario"))
                                    oIncapacidad.ImporteMonetario = Decimal.Parse(drIncapacidades["ImporteMonetario"].ToString());
                                // DiasIncapacidad is trimmed, parsed as a decimal and then
                                // truncated toward zero by Decimal.ToInt32. So " 3 " gives 3,
                                // "3.0" gives 3 and "2.9" gives 2.
                                if (Ds.Tables["Incapacidad"].Columns.Contains("DiasIncapacidad"))
                                    oIncapacidad.DiasIncapacidad = Decimal.ToInt32(Decimal.Parse(drIncapacidades["DiasIncapacidad"].ToString().Trim()));
                                if (Ds.Tables["Incapacidad"].Columns.Contains("TipoIncapacidad"))
                                    oIncapacidad.TipoIncapacidad = drIncapacidades["TipoIncapacidad"].ToString();

                                // One list entry is added per Incapacidad row, in table order.
                                oEntity.Incapacidades.Add(oIncapacidad);
                            }
                        }

                        //CARGA LOS DATOS DE OTROS PAGOS
                        if (Ds.Tables.Contains("OtrosPagos") && Ds.Tables.Contains("OtroPago") && Ds.Tables["OtroPago"].Rows.Count > 0)
                        {
                            // This uses the same pairing rule as Incapacidades: both the
                            // OtrosPagos and OtroPago tables are needed. Each OtroPago row becomes
                            // one entity, and its nested subsidy and compensation are looked up
                            // through that row's own child rows.
                            oEntity.OtrosPagos = new List<OtroPagoEntity>();
                            foreach (DataRow drOtroPago in Ds.Tables["OtroPago"].Rows)
                            {
                                OtroPagoEntity oOtroPago = new OtroPagoEntity();
                                // These fields are guarded by column checks of the OtroPago table,
                                // so a column present in any OtroPago row is read for every row.
                                if (Ds.Tables["OtroPago"].Columns.Contains("TipoOtroPago"))
                                    oOtroPago.TipoOtroPago = drOtroPago["TipoOtroPago"].ToString();
                                if (Ds.Tables["OtroPago"].Columns.Contains("Clave"))
                                    oOtroPago.Clave = drOtroPago["Clave"].ToString();
                                if (Ds.Tables["OtroPago"].Columns.Contains("Concepto"))
                                    oOtroPago.Concepto = drOtroPago["Concepto"].ToString();
                                if (Ds.Tables["OtroPago"].Columns.Contains("Importe"))
                                    oOtroPago.Importe = Decimal.Parse(drOtroPago["Importe"].ToString());

                                //CARGA LOS DATOS DE SUBSIDIO AL EMPLEO
                                if (Ds.Tables.Contains("SubsidioAlEmpleo"))
                                {
                                    // Only the subsidy nested in this OtroPago (the relation ReadXml
                                    // infers between the two tables).
                                    foreach (DataRow drSubsidioAlEmpleo in drOtroPago.GetChildRows("OtroPago_SubsidioAlEmpleo"))
                                    {
                                        // GetChildRows looks the relation up by its name and
                                        // throws ArgumentException if the DataSet has no relation
                                        // with that name. With no child rows, the loop does
                                        // nothing and SubsidioAlEmpleo stays unset.
                                        SubsidioAlEmpleoEntity oSubsidioAlEmpleo = new SubsidioAlEmpleoEntity();

                                        if (Ds.Tables["SubsidioAlEmpleo"].Columns.Contains("SubsidioCausado"))
                                            oSubsidioAlEmpleo.SubsidioCausado = Decimal.Parse(drSubsidioAlEmpleo["SubsidioCausado"].ToString());

                                        // This is assigned inside the loop, so if an OtroPago had
                                        // two SubsidioAlEmpleo child rows, the second would
                                        // replace the first.
                                        oOtroPago.SubsidioAlEmpleo = oSubsidioAlEmpleo;
                                    }
                                }

                                //CARGA LOS DATOS DE COMPENSACIÓN DE SALDOS A FAVOR
                                if (Ds.Tables.Contains("CompensacionSaldosAFavor"))
                                {
                                    // As with the subsidy, only the compensation nested in this
                                    // OtroPago.
                                    foreach (DataRow drCompensacionSaldosAFavor in drOtroPago.GetChildRows("OtroPago_CompensacionSaldosAFavor"))
                                    {
                                        CompensacionSaldosAFavorEntity oCompensacionSaldosAFavor = new CompensacionSaldosAFavorEntity();

                                        // SaldoAFavor and RemanenteSalFav are parsed with
                                        // Decimal.Parse, and an empty cell fails the parse.
                                        if (Ds.Tables["CompensacionSaldosAFavor"].Columns.Contains("SaldoAFavor"))
                                            oCompensacionSaldosAFavor.SaldoAFavor = Decimal.Parse(drCompensacionSaldosAFavor["SaldoAFavor"].ToString());
                                        if (Ds.Tables["CompensacionSaldosAFavor"].Columns.Contains("Año"))
                                            oCompensacionSaldosAFavor.Año = Int32.Parse(drCompensacionSaldosAFavor["Año"].ToString());
                                        if (Ds.Tables["CompensacionSaldosAFavor"].Columns.Contains("RemanenteSalFav"))
                                            oCompensacionSaldosAFavor.RemanenteSalFav = Decimal.Parse(drCompensacionSaldosAFavor["RemanenteSalFav"].ToString());

                                        // As with the subsidy, only the last child row's values
                                        // remain on the OtroPago.
                                        oOtroPago.CompensacionSaldosAFavor = oCompensacionSaldosAFavor;
                                    }
                                }

                                // The OtroPago is added only after its subsidy and compensation
                                // have been attached.
                                oEntity.OtrosPagos.Add(oOtroPago);
                            }
                        }

                        // From here on, data comes from the Comprobante's XML rather than from the
                        // DataSet. A null Comprobante fails at this line and is rewrapped by the
                        // catch.
                        if (Comprobante.Complemento.Any != null)
                        {
                            if (Comprobante.Complemento.Any.Count > 0)
                            {
                                // Each entry of Complemento.Any is cast to XmlElement by the
                                // foreach, and only the payroll element is acted on.
                                foreach (XmlElement xelAny in Comprobante.Complemento.Any)
                                {
                                    // XmlElement.Name is the qualified name, prefix included. So
                                    // the element is matched only when it is written with the
                                    // nomina12 prefix. If several such elements exist, each pass
                                    // overwrites Emisor, Receptor and Percepciones, and the last
                                    // one wins.
                                    if (xelAny.Name == "nomina12:Nomina")
                                    {
                                        //CARGA LOS DATOS DEL EMISOR
                                        if (xelAny.GetElementsByTagName("nomina12:Emisor").Count > 0)
                                        {
                                            // GetElementsByTagName searches all descendants by
                                            // qualified name. Only the first Emisor found is used.
                                            oEntity.Emisor = new EmisorEntity();

                                            // The Emisor's OuterXml is read as an element fragment
                                            // into a DataSet of its own. Its attributes become
                                            // columns of a table, and a nested element such as
                                            // EntidadSNCF becomes a further table.
                                            XmlTextReader xmr1 = new XmlTextReader(xelAny.GetElementsByTagName("nomina12:Emisor").Item(0).OuterXml, XmlNodeType.Element, null);
                                            DataSet dsNominaEmisor = new DataSet();
                                            dsNominaEmisor.ReadXml(xmr1);
                                            DataTable dtEmisor = new DataTable();
                                            // If ReadXml yields no table, Emisor stays as an empty
                                            // entity.
                                            if (dsNominaEmisor.Tables.Count > 0)
                                            {
                                                // Tables[0] is taken as the Emisor table, since it
                                                // is the first table ReadXml creates for the
                                                // fragment.
                                                dtEmisor = dsNominaEmisor.Tables[0];
                                                // Each row writes the same three fields, so with
                                                // more than one row the last row's values remain.
                                                foreach (DataRow drEmisor in dtEmisor.Rows)
                                                {
                                                    if (dtEmisor.Columns.Contains("RfcPatronOrigen"))
                                                        oEntity.Emisor.RfcPatronOrigen = drEmisor["RfcPatronOrigen"].ToString();
                                                    if (dtEmisor.Columns.Contains("Curp"))
                                                        oEntity.Emisor.Curp = drEmisor["Curp"].ToString();
                                                    if (dtEmisor.Columns.Contains("RegistroPatronal"))
                                                        oEntity.Emisor.RegistroPatronal = drEmisor["RegistroPatronal"].ToString();
                                                }

                                                //CARGA LOS DATOS DE EntidadSNCF
                                                if (dsNominaEmisor.Tables.Contains("EntidadSNCF"))
                                                {
                                                    // This placeholder is replaced by an entity built
                                                    // per EntidadSNCF row. With rows, the last row's
                                                    // values are kept. With zero rows, the empty
                                                    // placeholder remains.
                                                    oEntity.Emisor.EntidadSNCF = new EntidadSNCFEntity();

                                                    foreach (DataRow drEntidadSNCF in dsNominaEmisor.Tables["EntidadSNCF"].Rows)
                                                    {
                                                        EntidadSNCFEntity oEntidadSNCF = new EntidadSNCFEntity();

                                                        if (dsNominaEmisor.Tables["EntidadSNCF"].Columns.Contains("OrigenRecurso"))
                                                            oEntidadSNCF.OrigenRecurso = drEntidadSNCF["OrigenRecurso"].ToString();
                                                        // MontoRecursoPropio is parsed only when its column
                                                        // exists. ReadXml adds that column only if some
                                                        // EntidadSNCF carries the attribute.
                                                        if (dsNominaEmisor.Tables["EntidadSNCF"].Columns.Contains("MontoRecursoPropio"))
                                                            oEntidadSNCF.MontoRecursoPropio = decimal.Parse(drEntidadSNCF["MontoRecursoPropio"].ToString());

                                                        oEntity.Emisor.EntidadSNCF = oEntidadSNCF;
                                                    }
                                                }
                                            }
                                        }

                                        //CARGA LOS DATOS DEL RECEPTOR
                                        if (xelAny.GetElementsByTagName("nomina12:Receptor").Count > 0)
                                        {
                                            // Receptor is created as soon as the element exists,
                                            // even if its DataSet later yields no table.
                                            oEntity.Receptor = new ReceptorEntity();

                                            // The Receptor is read the same way as Emisor: the
                                            // first Receptor's XML goes into a separate DataSet,
                                            // whose first table holds its attributes.
                                            XmlTextReader xmr2 = new XmlTextReader(xelAny.GetElementsByTagName("nomina12:Receptor").Item(0).OuterXml, XmlNodeType.Element, null);
                                            DataSet dsNominaReceptor = new DataSet();
                                            dsNominaReceptor.ReadXml(xmr2);
                                            DataTable dtReceptor = new DataTable();
                                            if (dsNominaReceptor.Tables.Count > 0)
                                            {
                                                dtReceptor = dsNominaReceptor.Tables[0];
                                                // As with Emisor, each row overwrites every field,
                                                // so the last row wins.
                                                foreach (DataRow drReceptor in dtReceptor.Rows)
                                                {
                                                    if (dtReceptor.Columns.Contains("ClaveEntFed"))
                                                        oEntity.Receptor.ClaveEntFed = drReceptor["ClaveEntFed"].ToString();
                                                    // SalarioDiarioIntegrado and SalarioBaseCotApor are
                                                    // parsed with decimal.Parse in the current culture.
                                                    if (dtReceptor.Columns.Contains("SalarioDiarioIntegrado"))
                                                        oEntity.Receptor.SalarioDiarioIntegrado = decimal.Parse(drReceptor["SalarioDiarioIntegrado"].ToString());
                                                    if (dtReceptor.Columns.Contains("SalarioBaseCotApor"))
                                                        oEntity.Receptor.SalarioBaseCotApor = decimal.Parse(drReceptor["SalarioBaseCotApor"].ToString());
                                                    if (dtReceptor.Columns.Contains("Banco"))
                                                        oEntity.Receptor.Banco = drReceptor["Banco"].ToString();
                                                    if (dtReceptor.Columns.Contains("PeriodicidadPago"))
                                                        oEntity.Receptor.PeriodicidadPago = drReceptor["PeriodicidadPago"].ToString();
                                                    if (dtReceptor.Columns.Contains("RiesgoPuesto"))
                                                        oEntity.Receptor.RiesgoPuesto = drReceptor["RiesgoPuesto"].ToString();
                                                    if (dtReceptor.Columns.Contains("Puesto"))
                                                        oEntity.Receptor.Puesto = drReceptor["Puesto"].ToString();
                                                    if (dtReceptor.Columns.Contains("Departamento"))
                                                        oEntity.Receptor.Departamento = drReceptor["Departamento"].ToString();
                                                    if (dtReceptor.Columns.Contains("NumEmpleado"))
                                                        oEntity.Receptor.NumEmpleado = drReceptor["NumEmpleado"].ToString();
                                                    if (dtReceptor.Columns.Contains("TipoRegimen"))
                                                        oEntity.Receptor.TipoRegimen = drReceptor["TipoRegimen"].ToString();
                                                    if (dtReceptor.Columns.Contains("TipoJornada"))
                                                        oEntity.Receptor.TipoJornada = drReceptor["TipoJornada"].ToString();
                                                    if (dtReceptor.Columns.Contains("Sindicalizado"))
                                                        oEntity.Receptor.Sindicalizado = drReceptor["Sindicalizado"].ToString();
                                                    if (dtReceptor.Columns.Contains("TipoContrato"))
                                                        oEntity.Receptor.TipoContrato = drReceptor["TipoContrato"].ToString();
                                                    if (dtReceptor.Columns.Contains("Antigüedad"))
                                                        oEntity.Receptor.Antigüedad = drReceptor["Antigüedad"].ToString();
                                                    // FechaInicioRelLaboral is parsed by DateTime.Parse
                                                    // with no fixed format.
                                                    if (dtReceptor.Columns.Contains("FechaInicioRelLaboral"))
                                                        oEntity.Receptor.FechaInicioRelLaboral = DateTime.Parse(drReceptor["FechaInicioRelLaboral"].ToString());
                                                    if (dtReceptor.Columns.Contains("NumSeguridadSocial"))
                                                        oEntity.Receptor.NumSeguridadSocial = drReceptor["NumSeguridadSocial"].ToString();
                                                    if (dtReceptor.Columns.Contains("Curp"))
                                                        oEntity.Receptor.Curp = drReceptor["Curp"].ToString();
                                                    if (dtReceptor.Columns.Contains("CuentaBancaria"))
                                                        oEntity.Receptor.CuentaBancaria = drReceptor["CuentaBancaria"].ToString();
                                                }

                                                //CARGA LOS DATOS DE SubContratacion
                                                if (dsNominaReceptor.Tables.Contains("SubContratacion"))
                                                {
                                                    // Unlike EntidadSNCF, every SubContratacion row is
                                                    // kept, in row order, as its own list entry.
                                                    oEntity.Receptor.SubContrataciones = new List<SubContratacionEntity>();

                                                    foreach (DataRow drSubContratacion in dsNominaReceptor.Tables["SubContratacion"].Rows)
                                                    {
                                                        SubContratacionEntity oSubContratacion = new SubContratacionEntity();

                                                        if (dsNominaReceptor.Tables["SubContratacion"].Columns.Contains("RfcLabora"))
                                                            oSubContratacion.RfcLabora = drSubContratacion["RfcLabora"].ToString();
                                                        if (dsNominaReceptor.Tables["SubContratacion"].Columns.Contains("PorcentajeTiempo"))
                                                            oSubContratacion.PorcentajeTiempo = decimal.Parse(drSubContratacion["PorcentajeTiempo"].ToString());

                                                        oEntity.Receptor.SubContrataciones.Add(oSubContratacion);
                                                    }
                                                }
                                            }
                                        }

                                        //CARGA LOS DATOS DE PERCEPCIONES
                                        if (xelAny.GetElementsByTagName("nomina12:Percepciones").Count > 0)
                                        {
                                            // Percepciones is read straight from the XmlElement's
                                            // attributes, with no DataSet in between.
                                            oEntity.Percepciones = new PercepcionesEntity();

                                            // Only the attributes of the first Percepciones
                                            // element are read. Any attribute name not listed in
                                            // the switch falls through unread.
                                            foreach (XmlAttribute xelPercepciones in xelAny.GetElementsByTagName("nomina12:Percepciones").Item(0).Attributes)
                                            {
                                                switch (xelPercepciones.Name)
                                                {
                                                    case "TotalExento":
                                                        // Convert.ToDecimal(string) parses using the current
                                                        // culture. A missing attribute simply leaves the
                                                        // property at its default.
                                                        oEntity.Percepciones.TotalExento = Convert.ToDecimal(xelPercepciones.Value);
                                                        break;
                                                    case "TotalGravado":
                                                        oEntity.Percepciones.TotalGravado = Convert.ToDecimal(xelPercepciones.Value);
                                                        break;
                                                    case "TotalSueldos":
                                                        oEntity.Percepciones.TotalSueldos = Convert.ToDecimal(xelPercepciones.Value);
                                                        break;
                                                }
                                            }

                                            //CARGA LA LISTA DE PERCEPCIONES
                                            oEntity.Percepciones.Percepciones = new List<PercepcionEntity>();

                                            // The list was created just above, so it is empty
                                            // rather than null when there are no Percepcion
                                            // elements. Every nomina12:Percepcion descendant of
                                            // the Nomina element is taken in document order,
                                            // whichever Percepciones element it sits under.
                                            foreach (XmlNode xelPercepcionNodes in xelAny.GetElementsByTagName("nomina12:Percepcion"))
                                            {
                                                PercepcionEntity xelPercepcion = new PercepcionEntity();

                                                // The attributes are matched by exact name; unknown
                                                // names are skipped.
                                                foreach (XmlAttribute xelPercepcionAttr in xelPercepcionNodes.Attributes)
                                                {
                                                    switch (xelPercepcionAttr.Name)
                                                    {
                                                        case "Clave":
                                                            xelPercepcion.Clave = xelPercepcionAttr.Value;
                                                            break;
                                                        case "Concepto":
                                                            xelPercepcion.Concepto = xelPercepcionAttr.Value;
                                                            break;
                                                        case "ImporteExento":
                                                            xelPercepcion.ImporteExento = Convert.ToDecimal(xelPercepcionAttr.Value);
                                                            break;
                                                        case "ImporteGravado":
                                                            xelPercepcion.ImporteGravado = Convert.ToDecimal(xelPercepcionAttr.Value);
                                                            break;
                                                        case "TipoPercepcion":
                                                            xelPercepcion.TipoPercepcion = xelPercepcionAttr.Value;
                                                            break;
                                                    }
                                                }

                                                //CARGA LOS DATOS DE HORAS EXTRA
                                                List<HorasExtraEntity> xelHorasExtra = new List<HorasExtraEntity>();

                                                // HorasExtra are looked for only among the direct
                                                // children of this Percepcion. The list is assigned
                                                // even when it is empty.
                                                foreach (XmlNode xelHorasExtraNode in xelPercepcionNodes.ChildNodes)
                                                {
                                                    if (xelHorasExtraNode.Name.ToString() == "nomina12:HorasExtra")
                                                    {
                                                        HorasExtraEntity xelHorasExtraDet = new HorasExtraEntity();

                                                        foreach (XmlAttribute xelHorasExtraAttr in xelHorasExtraNode.Attributes)
                                                        {
                                                            switch (xelHorasExtraAttr.Name)
                                                            {
                                                                case "TipoHoras":
                                                                    xelHorasExtraDet.TipoHoras = xelHorasExtraAttr.Value;
                                                                    break;
                                                                case "Dias":
                                                                    // Dias and HorasExtra go through Convert.ToInt32, so
                                                                    // text with a decimal part such as "2.5" throws a
                                                                    // FormatException.
                                                                    xelHorasExtraDet.Dias = Convert.ToInt32(xelHorasExtraAttr.Value);
                                                                    break;
                                                                case "HorasExtra":
                                                                    xelHorasExtraDet.HorasExtra = Convert.ToInt32(xelHorasExtraAttr.Value);
                                                                    break;
                                                                case "ImportePagado":
                                                                    xelHorasExtraDet.ImportePagado = Convert.ToDecimal(xelHorasExtraAttr.Value);
                                                                    break;
                                                            }
                                                        }
                                                        xelHorasExtra.Add(xelHorasExtraDet);
                                                    }
                                                }
                                                // Each Percepcion receives its own list, never
                                                // shared with another Percepcion.
                                                xelPercepcion.HorasExtra = xelHorasExtra;

                                                //CARGA LOS DATOS DE ACCIONES O TÍTULOS
                                                foreach (XmlNode xelAccionesOTitulosNodes in xelPercepcionNodes.ChildNodes)
                                                {
                                                    // A second pass over the same direct children picks
                                                    // out AccionesOTitulos. Because it is assigned per
                                                    // match, several matches keep only the last, and
                                                    // none leaves the property unset.
                                                    if (xelAccionesOTitulosNodes.Name.ToString() == "nomina12:AccionesOTitulos")
                                                    {
                                                        AccionesOTitulosEntity xelAccionesOTitulos = new AccionesOTitulosEntity();

                                                        foreach (XmlAttribute xelAccionesOTitulosAttr in xelAccionesOTitulosNodes.Attributes)
                                                        {
                                                            switch (xelAccionesOTitulosAttr.Name)
                                                            {
                                                                case "ValorMercado":
                                                                    xelAccionesOTitulos.ValorMercado = Convert.ToDecimal(xelAccionesOTitulosAttr.Value);
                                                                    break;
                                                                case "PrecioAlOtorgarse":
                                                                    xelAccionesOTitulos.PrecioAlOtorgarse = Convert.ToDecimal(xelAccionesOTitulosAttr.Value);
                                                                    break;
                                                            }
                                                        }
                                                        xelPercepcion.AccionesOTitulos = xelAccionesOTitulos;
                                                    }
                                                }

                                                // Each Percepcion is added after its HorasExtra and
                                                // AccionesOTitulos are attached.
                                                oEntity.Percepciones.Percepciones.Add(xelPercepcion);
                                            }
                                            // JubilacionPensionRetiro is searched across the whole
                                            // Nomina element, not just under Percepciones. Each
                                            // match overwrites the property, so only the last
                                            // match is kept.
                                            foreach (XmlNode xelJubilacionPensiones in xelAny.GetElementsByTagName("nomina12:JubilacionPensionRetiro"))
                                            {
                                                JubilacionPensionRetiroEntity xelJubilacionPension = new JubilacionPensionRetiroEntity();

                                                foreach (XmlAttribute xelJubilacionPensionesAttr in xelJubilacionPensiones.Attributes)
                                                {
                                                    switch (xelJubilacionPensionesAttr.Name)
                                                    {
                                                        case "TotalUnaExhibicion":
                                                            xelJubilacionPension.TotalUnaExhibicion = Convert.ToDecimal(xelJubilacionPensionesAttr.Value);
                                                            break;
                                                        case "TotalParcialidad":
                                                            xelJubilacionPension.TotalParcialidad = Convert.ToDecimal(xelJubilacionPensionesAttr.Value);
                                                            break;
                                                        case "MontoDiario":
                                                            xelJubilacionPension.MontoDiario = Convert.ToDecimal(xelJubilacionPensionesAttr.Value);
                                                            break;
                                                        case "IngresoAcumulable":
                                                            xelJubilacionPension.IngresoAcumulable = Convert.ToDecimal(xelJubilacionPensionesAttr.Value);
                                                            break;
                                                        case "IngresoNoAcumulable":
                                                            xelJubilacionPension.IngresoNoAcumulable = Convert.ToDecimal(xelJubilacionPensionesAttr.Value);
                                                            break;
                                                    }
                                                }
                                                oEntity.Percepciones.JubilacionPensionRetiro = xelJubilacionPension;
                                            }
                                            // SeparacionIndemnizacion follows the same rule: it is
                                            // searched across the whole element, and the last
                                            // match wins.
                                            foreach (XmlNode xelSeparacionIndemnizacion in xelAny.GetElementsByTagName("nomina12:SeparacionIndemnizacion"))
                                            {
                                                SeparacionIndemnizacionEntity xelSeparacionIndemnizacionEntity = new SeparacionIndemnizacionEntity();

                                                foreach (XmlAttribute xelSeparacionIndemnizacionAttr in xelSeparacionIndemnizacion.Attributes)
                                                {
                                                    switch (xelSeparacionIndemnizacionAttr.Name)
                                                    {
                                                        case "NumAñosServicio":
                                                            // NumAñosServicio must be whole-number text for
                                                            // Convert.ToInt32. The other amounts here are
                                                            // decimals.
                                                            xelSeparacionIndemnizacionEntity.NumAñosServicio = Convert.ToInt32(xelSeparacionIndemnizacionAttr.Value);
                                                            break;
                                                        case "TotalPagado":
                                                            xelSeparacionIndemnizacionEntity.TotalPagado = Convert.ToDecimal(xelSeparacionIndemnizacionAttr.Value);
                                                            break;
                                                        case "UltimoSueldoMensOrd":
                                                            xelSeparacionIndemnizacionEntity.UltimoSueldoMensOrd = Convert.ToDecimal(xelSeparacionIndemnizacionAttr.Value);
                                                            break;
                                                        case "IngresoAcumulable":
                                                            xelSeparacionIndemnizacionEntity.IngresoAcumulable = Convert.ToDecimal(xelSeparacionIndemnizacionAttr.Value);
                                                            break;
                                                        case "IngresoNoAcumulable":
                                                            xelSeparacionIndemnizacionEntity.IngresoNoAcumulable = Convert.ToDecimal(xelSeparacionIndemnizacionAttr.Value);
                                                            break;
                                                    }
                                                }
                                                oEntity.Percepciones.SeparacionIndemnizacion = xelSeparacionIndemnizacionEntity;
                                            }
                                        }


                                    }
                                }
                            }
                        }

                        // The entity is returned even when the Comprobante held no nomina12:Nomina
                        // element. In that case Emisor, Receptor and Percepciones stay unset.
                        return oEntity;
                    }
                    else return null;
                }
                else return null;
            }
            catch (Exception ex)
            {
                // Every failure above ends here, including the Deduccion error, parse errors and a
                // null Comprobante. It becomes a new plain Exception whose message joins the
                // original message, BusinessTrace and the stack trace. The original is not
                // attached as InnerException, so callers only get this combined text.
                throw new Exception(ex.Message + BusinessTrace + ex.StackTrace);
            }
        }
        #endregion

        #region Interfaz Múltiple

        /// <summary>
        /// Crea el objeto Nomina12.NominaEntity a partir del XML que se le pasa y el CFDLib.Entities.Comprobante32 creado en el XMLSerializer
        /// </summary>
        /// <param name="NominaXml">String del valor XML del complemento</param>
        /// <param name="Comprobante">Objeto Comprobante32 proveniente del XmlSerializer</param>
        /// <returns>Entidad de Complemento Nomina12</returns>
        private CFDLib.Entities.Complementos.Nomina12.NominaEntity CreateNomina12Object3_2(string NominaXml, CFDlibSerializer.Entities.Cfd32.Comprobante Comprobante)
        {
            // This handles 3.2 receipts, where the complement arrives as an XML string instead of
            // a prepared DataSet.
            try
            {
                // A null or empty string throws at once. Since that throw is inside the try, the
                // catch below also rewraps it, adding BusinessTrace and a stack trace to its
                // message.
                if (!string.IsNullOrEmpty(NominaXml))
                {
                    // The DataSet starts empty, so its tables and relations are inferred from
                    // NominaXml alone.
                    DataSet ds = new DataSet();
                    // The complement's XML text is read through a StringReader, since
                    // DataSet.ReadXml(string) would take it as a file path or URL.
                    ds.ReadXml(new System.IO.StringReader(NominaXml));
                    // The DataSet and the 3.2 Comprobante are handed to the overload of the same
                    // name that takes a DataSet. Any exception from it is wrapped once more by the
                    // catch below.
                    return CreateNomina12Object3_2(ds, Comprobante);
                }
                else throw new Exception("El XML no contiene el valor SELLO");
            }
            catch (Exception ex)
            {
                // This uses the same wrapping as the 3.3 method: a plain Exception with the
                // message, BusinessTrace and the stack trace joined together.
                throw new Exception(ex.Message + BusinessTrace + ex.StackTrace);
            }
        }
    }
        #endregion
}
