/*
 * Registers the books, menus, reports, ribbon groups and database objects that this module
 * installs into the host book framework, by overriding the name, icon and book-structure hooks of
 * CLS_AssemblyStructure. GetDefaultBookStruct gathers one or more book structures from each
 * business-layer class. ExecuteAssemblyBookStructure drives the installation: it opens the checked
 * connections and publishes them through SqlHelper.CHKConnections, then runs a long fixed sequence
 * of schema changes, default data, reports, stored procedures, dashboards and permissions. It
 * commits at the end, or rolls back when a step throws. The menu helpers return an existing item
 * with the same caption rather than add another, and progress goes to a daily log file through
 * saveLog and to a wait form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;
using Microsoft.Win32;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.InternalBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.InternalBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBOOK.DataLayer;
using LORVAVEX.MINETRA.CoreFoundation.Estuder.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.Estuder.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Articulo69;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Articulo69.Digitalizador;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.CalculoDiesel;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Complementos.ComercioExterior;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.ContabilidadElectronica;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.ERP;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.ERP.REP_ERROR_LOG;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Paper;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Restricciones;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BussinesLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.Complementos.Pagos;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_AdditionalComponentsBAL;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.Complementos;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.DataAccess;
using LORVAVEX.PROCNASA.GLOBAL;
using Properties = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer
{
    /// <summary>
    /// Clase para <b> Comprobar </b> información del ensamblado.
    /// </summary>
    public partial class ChkAuditaNET : LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_AssemblyStructure
    {
        /// <summary>
        /// Fixed name string kept as a public constant; GetAssemblyName below does not read it and
        /// returns the ProgramName resource instead, so changing this value alters neither that
        /// result nor the registry value name built from it.
        /// </summary>
        public const string m_AssemblyName = "AuditaNET";

        /// <summary>
        /// Constructor por defecto
        /// </summary>
        public ChkAuditaNET()
        {
        }

        /// <summary>
        /// Obtiene el nombre del ensamblado
        /// </summary>
        /// <returns></returns>
        public override string GetAssemblyName()
        {
            // The value comes from the resource table; UpdateExecutingMainAssemblyPath appends
            // ExecutablePath to this result to name its registry value, so a resource value of Abc
            // gives the value name AbcExecutablePath.
            return Properties.Resources.ProgramName;
        }

        /// <summary>
        /// Obtiene la descripción del ensamblado
        /// </summary>
        /// <returns></returns>
        public override string GetAssemblyDescription()
        {
            // Read from resources like the name, so editing the resource changes the description
            // without a code change.
            return Properties.Resources.ProgramDescription;
        }

        /// <summary>
        /// Obtiene el icono del ensamblado
        /// </summary>
        /// <returns></returns>
        public override Image GetAssemblyIcon()
        {
            // The icon comes from the same resources class that supplies the dashboard menu icons
            // and the background image written by UpdateDefaultMenuCFDI.
            return Properties.Resources.auditanetICON;
        }

        /// <summary>
        /// Obtiene la url del ensamblado
        /// </summary>
        /// <returns></returns>
        public override string GetAssemblyUrl()
        {
            // Unlike the other overrides this value is a literal in code rather than a resource,
            // so changing the help location needs a rebuild.
            return "http://www.auditanet.example/help/index.html";
        }

        /// <summary>
        /// Obtiene la estructura de libros por defecto
        /// </summary>
        /// <returns></returns>
        public override List<CLS_BookStructure> GetDefaultBookStruct()
        {
            // Collects book structures in a fixed order, every one requested with the same
            // ProgramName argument; some classes add several entries, such as seven from the
            // payment-complement class and three from the foreign-trade class.
            List<CLS_BookStructure> BookList = new List<CLS_BookStructure>();
            // One try covers every step, so the first exception stops the rest: the catch logs
            // BookStructureError and the method still returns the structures added before the
            // failure, not an empty list.
            try
            {
                // Each step logs an informational entry before building its book, so the last
                // entry written before BookStructureError in the daily log points at the class
                // that threw.
                saveLog(StartBookStructure, LOG_INFO);
                #region Business Layer
                CLS_gComproanteSAT_BAL gComprobanteSAT_BAL = new CLS_gComproanteSAT_BAL();
                // The SAT class and the fully qualified class of the same purpose from the second
                // business layer are added in pairs throughout, one structure from each, for
                // comprobantes, bitácora, maestra, recibos, agrupaciones, grupos and group names.
                BookList.Add(gComprobanteSAT_BAL.GetBookStructure(ProgramName));

                saveLog(gComprobanteCFDI, LOG_INFO);
                Guardata.Core.BusinessLayer.CLS_gComprobanteBAL gComprobanteBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_gComprobanteBAL();
                BookList.Add(gComprobanteBAL.GetBookStructure(ProgramName));

                saveLog(gComprobanteDetalleCFDIDataBaseInformation, LOG_INFO);
                CLS_Bitacora_BAL bitacora_BAL = new CLS_Bitacora_BAL();
                BookList.Add(bitacora_BAL.GetBookStructure(ProgramName));

                saveLog(gComprobanteDetalleCFDI, LOG_INFO);
                Guardata.Core.BusinessLayer.CLS_BitacoraBAL bitacoraBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_BitacoraBAL();
                BookList.Add(bitacoraBAL.GetBookStructure(ProgramName));

                saveLog(contacto, LOG_INFO);
                CLS_gMaestraSAT_BAL gMaestraSAT_BAL = new CLS_gMaestraSAT_BAL();
                BookList.Add(gMaestraSAT_BAL.GetBookStructure(ProgramName));

                saveLog(gMaestraCFDIC, LOG_INFO);
                Guardata.Core.BusinessLayer.CLS_gMaestraBAL gMaestraBAL = new Guardata.Core.BusinessLayer.CLS_gMaestraBAL();
                BookList.Add(gMaestraBAL.GetBookStructure(ProgramName));

                saveLog(gCompaniaCFDI, LOG_INFO);
                saveLog(gCompaniaCFDI, LOG_INFO);

                CLS_CompaniaBAL companiaBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_CompaniaBAL();
                saveLog(gCompaniaCFDI, LOG_INFO);
                // Company, client, employee, branch and series books come through their own method
                // names such as GetCompanyInfoBookStructure instead of GetBookStructure, and all
                // of them still take ProgramName.
                BookList.Add(companiaBAL.GetCompanyInfoBookStructure(ProgramName));

                saveLog(Recibo, LOG_INFO);
                CLS_ReciboSAT_BAL reciboSAT_BAL = new CLS_ReciboSAT_BAL();
                BookList.Add(reciboSAT_BAL.GetBookStructure(ProgramName));

                saveLog(gRecibo, LOG_INFO);
                LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_ReciboBAL reciboBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_ReciboBAL();
                BookList.Add(reciboBAL.GetBookStructure(ProgramName));

                saveLog(gTipoComprobanteCFDI, LOG_INFO);
                LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_gTipoComprobante gTipoComprobanteBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_gTipoComprobante();
                BookList.Add(gTipoComprobanteBAL.GetBookStructure(ProgramName));

                saveLog(gOrigenCFDI, LOG_INFO);
                LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_gOrigen gOrigenBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_gOrigen();
                BookList.Add(gOrigenBAL.GetBookStructure(ProgramName));

                saveLog(generalconfigconfiguration, LOG_INFO);
                CLS_GeneralConfig_BAL generalConfig_BAL = new CLS_GeneralConfig_BAL();
                BookList.Add(generalConfig_BAL.GetBookStructure(ProgramName));

                saveLog(gclientesCAgrupacionesSAT, LOG_INFO);
                CLS_AgrupacionesSAT_BAL agrupacionesSAT_BAL = new CLS_AgrupacionesSAT_BAL();
                BookList.Add(agrupacionesSAT_BAL.GetBookStructure(ProgramName));

                saveLog(gclientesCAgrupaciones, LOG_INFO);
                LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_AgrupacionesBAL agrupacionesBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_AgrupacionesBAL();
                BookList.Add(agrupacionesBAL.GetBookStructure(ProgramName));

                saveLog(tgclientesCGruposComprobantes, LOG_INFO);
                CLS_GruposComprobantesSAT_BAL gruposComprobantesSAT_BAL = new CLS_GruposComprobantesSAT_BAL();
                BookList.Add(gruposComprobantesSAT_BAL.GetBookStructure(ProgramName));

                saveLog(gGruposComprobantes, LOG_INFO);
                LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_GruposComprobantesBAL gruposComprobantesBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_GruposComprobantesBAL();
                BookList.Add(gruposComprobantesBAL.GetBookStructure(ProgramName));

                saveLog(GruposNombresDB, LOG_INFO);
                CLS_GruposNombresSAT_BAL gruposNombresSAT_BAL = new CLS_GruposNombresSAT_BAL();
                BookList.Add(gruposNombresSAT_BAL.GetBookStructure(ProgramName));

                saveLog(GruposNombres, LOG_INFO);
                LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_GruposNombresBAL gruposNombresBAL = new LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer.CLS_GruposNombresBAL();
                BookList.Add(gruposNombresBAL.GetBookStructure(ProgramName));

                saveLog(Client, LOG_INFO);
                LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.DefaultBooks.Client clientBAL = new LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.DefaultBooks.Client();
                BookList.Add(clientBAL.GetClientsBookStructure(ProgramName));

                saveLog(producto, LOG_INFO);
                LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.DefaultBooks.CLS_ProductBAL productBAL = new LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.DefaultBooks.CLS_ProductBAL();
                BookList.Add(productBAL.GetBookStructure(ProgramName));

                saveLog("Proveedores", LOG_INFO);
                LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_SupplierBAL supplierBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_SupplierBAL();
                BookList.Add(supplierBAL.GetBookStructure(ProgramName));

                saveLog(productoProveedor, LOG_INFO);
                LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_ProductSupplier productSupplierBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_ProductSupplier();
                BookList.Add(productSupplierBAL.GetBookStructure(ProgramName));

                //Maestra de Nomina por Emisor
                saveLog(gNominaEmisor, LOG_INFO);
                LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_EmployeeBAL employeeBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_EmployeeBAL();
                // The employee book comes from GetEmployeeBookStructure; the same class is used
                // again by UpdatebBasgBitacora to get or create its default subset.
                BookList.Add(employeeBAL.GetEmployeeBookStructure(ProgramName));

                saveLog(productoTrabajador, LOG_INFO);
                LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_ProductTrabajadorBAL productTrabajadorBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_ProductTrabajadorBAL();
                BookList.Add(productTrabajadorBAL.GetBookStructure(ProgramName));

                saveLog(gRegistroComprobanteDescargados, LOG_INFO);
                CLS_RegistroComprobantesDescargados_BAL registroComprobantesDescargados_BAL = new CLS_RegistroComprobantesDescargados_BAL();
                BookList.Add(registroComprobantesDescargados_BAL.GetBookStructure(ProgramName));

                saveLog(ImpuestosTrasladosDB, LOG_INFO);
                CLS_ImpuestosTrasladosBAL impuestosTrasladosBAL = new CLS_ImpuestosTrasladosBAL();
                BookList.Add(impuestosTrasladosBAL.GetBookStructure(ProgramName));

                saveLog(ImpuestosRetencionesDB, LOG_INFO);
                CLS_ImpuestosRetencionesBAL impuestosRetencionesBAL = new CLS_ImpuestosRetencionesBAL();
                BookList.Add(impuestosRetencionesBAL.GetBookStructure(ProgramName));

                #endregion

                #region Menus
                // The menu region begins with the branch book and writes no log entry for it, so a
                // failure here shows in the log right after the last business-layer entry.
                CLS_SucursalBAL sucursalBAL = new CLS_SucursalBAL();
                BookList.Add(sucursalBAL.GetSucursalesBookStructure(ProgramName));

                saveLog(menuSeries, LOG_INFO);
                CLS_SerieBAL serieBAL = new CLS_SerieBAL();
                BookList.Add(serieBAL.GetSeriesBookStructure(ProgramName));

                saveLog(menuSerieUsuario, LOG_INFO);
                CLS_UserSerieBAL userSerieBAL = new CLS_UserSerieBAL();
                BookList.Add(userSerieBAL.GetBookStructure(ProgramName));

                saveLog(menuSucursalUsuario, LOG_INFO);
                CLS_UserSucursalBAL userSucursalBAL = new CLS_UserSucursalBAL();
                BookList.Add(userSucursalBAL.GetBookStructure(ProgramName));

                saveLog(menuFielTemporal, LOG_INFO);
                CLS_FielTemporal_BAL oCLS_FielTemporal_BAL = new CLS_FielTemporal_BAL();
                BookList.Add(oCLS_FielTemporal_BAL.GetBookStructure(ProgramName));

                saveLog(menuComplementos, LOG_INFO);
                CLS_ComplementosPagosSATBAL bCLS_ComplementosPagosSATBAL = new CLS_ComplementosPagosSATBAL();
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure(ProgramName));
                // All seven structures come from one instance; if any of them throws, the later
                // ones are not added and the shared catch ends the whole list there.
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure2(ProgramName));
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure3(ProgramName));
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure4(ProgramName));
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure5(ProgramName));
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure6(ProgramName));
                BookList.Add(bCLS_ComplementosPagosSATBAL.GetBookStructure7(ProgramName));

                saveLog(menuResultadosProcesoSAT, LOG_INFO);
                CLS_ResultSATProcess_BAL resultSATProcess_BAL = new CLS_ResultSATProcess_BAL();
                BookList.Add(resultSATProcess_BAL.GetBookStructure(ProgramName));

                saveLog(menuQrCode, LOG_INFO);
                Guardata.Core.BusinessLayer.CLS_QRCodeBAL oclsQRCodeBAL = new Guardata.Core.BusinessLayer.CLS_QRCodeBAL();
                BookList.Add(oclsQRCodeBAL.GetBookStructure(ProgramName));

                saveLog(menuComercioExterior, LOG_INFO);
                CLS_ComercioExteriorSAT_BAL oclsComercioExteriorSAT_BAL = new CLS_ComercioExteriorSAT_BAL();
                BookList.Add(oclsComercioExteriorSAT_BAL.GetBookStructure(ProgramName));
                BookList.Add(oclsComercioExteriorSAT_BAL.GetBookStructure2(ProgramName));
                BookList.Add(oclsComercioExteriorSAT_BAL.GetBookStructure3(ProgramName));

                saveLog(menu69B, LOG_INFO);
                CLS_Articulo69BAL inicioArt69BBAL = new CLS_Articulo69BAL();
                BookList.Add(inicioArt69BBAL.GetBookStructure(ProgramName));

                saveLog(menuArticulo69B, LOG_INFO);
                CLS_Articulo69B_BAL inicioArt69BBALOBJ = new CLS_Articulo69B_BAL();
                // The one step here that calls something besides a structure getter:
                // ActualizacionNuevosEstatus runs first, and if it throws, this book and every
                // later one are left out of the list.
                inicioArt69BBALOBJ.ActualizacionNuevosEstatus();
                BookList.Add(inicioArt69BBALOBJ.GetBookStructure(ProgramName));

                saveLog(menuConfigStnda69B, LOG_INFO);
                CLS_EstatusInvestigacionBAL estatusInvestigacionBAL = new CLS_EstatusInvestigacionBAL();
                BookList.Add(estatusInvestigacionBAL.GetBookStructure(ProgramName));

                saveLog(menuHistorialVerific69B, LOG_INFO);
                CLS_HistorialVerificacionArticulo69BAL historialVerificacionArticulo69BAL = new CLS_HistorialVerificacionArticulo69BAL();
                BookList.Add(historialVerificacionArticulo69BAL.GetBookStructure(ProgramName));

                saveLog(menuHistorialEstatus69B, LOG_INFO);
                CLS_HistorialEstatusInvestigacionArticulo69BAL historialEstatusInvestigacionArticulo69BAL = new CLS_HistorialEstatusInvestigacionArticulo69BAL();
                BookList.Add(historialEstatusInvestigacionArticulo69BAL.GetBookStructure(ProgramName));

                saveLog(SATWSProcessMenu, LOG_INFO);
                CLS_Solicitud_BAL solicitud_BAL = new CLS_Solicitud_BAL();
                BookList.Add(solicitud_BAL.GetBookStructure(ProgramName));

                saveLog(SATWSVerificacionMenu, LOG_INFO);
                CLS_Verificacion_BAL verificacion_BAL = new CLS_Verificacion_BAL();
                BookList.Add(verificacion_BAL.GetBookStructure(ProgramName));

                saveLog(SATWSDescargaMenu, LOG_INFO);
                CLS_Descarga_BAL descarga_BAL = new CLS_Descarga_BAL();
                BookList.Add(descarga_BAL.GetBookStructure(ProgramName));

                saveLog(SATWSCfdiDiarioMenu, LOG_INFO);
                CLS_SatCfdiDiario_BAL SatCfdiDiario_BAL = new CLS_SatCfdiDiario_BAL();
                BookList.Add(SatCfdiDiario_BAL.GetBookStructure(ProgramName));

                saveLog(menuConfigurationPaperGPT, LOG_INFO);
                CLS_ConfigERP_BAL configERP_BAL = new CLS_ConfigERP_BAL();
                BookList.Add(configERP_BAL.GetBookStructure(ProgramName));

                // Unlike its neighbours this step writes no log entry of its own, so a failure in
                // this ERP payments book appears after the menuConfigurationPaperGPT entry.
                CLS_PagosERP_BAL pagosERP_BAL = new CLS_PagosERP_BAL();
                BookList.Add(pagosERP_BAL.GetBookStructure(ProgramName));

                saveLog(menuSuppliersRequired, LOG_INFO);
                CLS_SupplierERP_BAL supplierERP_BAL = new CLS_SupplierERP_BAL();
                BookList.Add(supplierERP_BAL.GetBookStructure(ProgramName));

                saveLog(menuSATDigitalizador, LOG_INFO);
                CLS_Digitalizador_BAL Digitalizador_BAL = new CLS_Digitalizador_BAL();
                BookList.Add(Digitalizador_BAL.GetBookStructure(ProgramName));

                saveLog(menuObservaciones, LOG_INFO);
                CLS_gMaestraObservaciones_BAL oCLS_gMaestraObservaciones_BAL = new CLS_gMaestraObservaciones_BAL();
                BookList.Add(oCLS_gMaestraObservaciones_BAL.GetBookStructure(ProgramName));

                saveLog(menuImportConfCGPT, LOG_INFO);
                CLS_Conf_Import_SPBAL conf_Import_SPBAL = new CLS_Conf_Import_SPBAL();
                BookList.Add(conf_Import_SPBAL.GetBookStructure(ProgramName));

                saveLog(tableProductosImpuestosSAT, LOG_INFO);
                CLS_ImpuestoProductoBAL impuestoTable = new CLS_ImpuestoProductoBAL();
                BookList.Add(impuestoTable.GetBookStructure(ProgramName));

                saveLog(REPPagos_ERP_GPRO, LOG_INFO);
                CLS_PagoConciliado_BAL pagereports = new CLS_PagoConciliado_BAL();
                BookList.Add(pagereports.GetBookStructure(ProgramName));

                saveLog(ExclusionesREP_GPRO, LOG_INFO);
                CLS_ExclusionesREP_BAL exclusionesREP = new CLS_ExclusionesREP_BAL();
                BookList.Add(exclusionesREP.GetBookStructure(ProgramName));

                saveLog(ErrorLogREP_GPRO, LOG_INFO);
                CLS_REPErrorLogBAL repErrorLog = new CLS_REPErrorLogBAL();
                BookList.Add(repErrorLog.GetBookStructure(ProgramName));

                saveLog(BalanzaComprobacionCE_GPRO, LOG_INFO);
                CLS_BalanzaComprobacion_BAL comprobacionCE = new CLS_BalanzaComprobacion_BAL();
                BookList.Add(comprobacionCE.GetBookStructure(ProgramName));

                saveLog(CatalogoCuentaCE_GPRO, LOG_INFO);
                CLS_CatalogoCuenta_BAL catalogoCE = new CLS_CatalogoCuenta_BAL();
                BookList.Add(catalogoCE.GetBookStructure(ProgramName));

                saveLog(menuConciliacionManual, LOG_INFO);
                CLS_ConciliacionManualREP_BAL manualconcile = new CLS_ConciliacionManualREP_BAL();
                BookList.Add(manualconcile.GetBookStructure(ProgramName));

                saveLog(menuClavesDiesel, LOG_INFO);
                CLS_ClavesDiesel_BAL claveDiesel_BAL = new CLS_ClavesDiesel_BAL();
                BookList.Add(claveDiesel_BAL.GetBookStructure(ProgramName));

                saveLog(menuCuotaDieselAnual, LOG_INFO);
                CLS_CuotaAnualDiesel_BAL cuotaDieselAnual_BAL = new CLS_CuotaAnualDiesel_BAL();
                BookList.Add(cuotaDieselAnual_BAL.GetBookStructure(ProgramName));

                saveLog(menucuotaDiesel, LOG_INFO);
                CLS_CuotaDiesel_BAL cuotaDiesel_BAL = new CLS_CuotaDiesel_BAL();
                BookList.Add(cuotaDiesel_BAL.GetBookStructure(ProgramName));

                saveLog(menuFormaPagoDiesel, LOG_INFO);
                CLS_FormaDePagoDiesel_BAL formaDePagoDiesel_BAL = new CLS_FormaDePagoDiesel_BAL();
                BookList.Add(formaDePagoDiesel_BAL.GetBookStructure(ProgramName));

                saveLog(menuAddendaNumOrdenDB, LOG_INFO);
                CLS_AddendaNumOrden_BAL AddendaNumOrden_BAL = new CLS_AddendaNumOrden_BAL();
                BookList.Add(AddendaNumOrden_BAL.GetBookStructure(ProgramName));

                saveLog(menuValesDespensa, LOG_INFO);
                CLS_ValesDeDespensa_BAL cLS_ValesDeDespensa_BAL = new CLS_ValesDeDespensa_BAL();
                BookList.Add(cLS_ValesDeDespensa_BAL.GetBookStructure(ProgramName));

                saveLog(menuEstadodeCuentaCombustible, LOG_INFO);
                CLS_EstadoDeCuentaCombustibleBAL estadoDeCuentaCombustibleBAL = new CLS_EstadoDeCuentaCombustibleBAL();
                BookList.Add(estadoDeCuentaCombustibleBAL.GetBookStructure(ProgramName));

                saveLog(tableACuentaTerceros, LOG_INFO);
                CLS_ACuentaTerceros_BAL aCuentaTercerosBAL = new CLS_ACuentaTerceros_BAL();
                BookList.Add(aCuentaTercerosBAL.GetBookStructure(ProgramName));

                saveLog(tableProcesoImportacion, LOG_INFO);
                CLS_FieldsImport_BAL objFieldsImportBAL = new CLS_FieldsImport_BAL();
                BookList.Add(objFieldsImportBAL.GetBookStructure(ProgramName));

                saveLog(menuConfiguracionPapel, LOG_INFO);
                CLS_PaperFieldsConfig_BAL paperFieldsConfig_BAL = new CLS_PaperFieldsConfig_BAL();
                BookList.Add(paperFieldsConfig_BAL.GetBookStructure(ProgramName));

                saveLog(tablePaperImport, LOG_INFO);
                CLS_PaperImportLog_BAL paperImportLog_BAL = new CLS_PaperImportLog_BAL();
                BookList.Add(paperImportLog_BAL.GetBookStructure(ProgramName));

                saveLog(tableProcesoImportacionFallas, LOG_INFO);
                // The failed-import class is the only one here built with a constructor argument,
                // given string.Empty.
                CLS_FailsImport_BAL objFailsImportBAL = new CLS_FailsImport_BAL(string.Empty);
                BookList.Add(objFailsImportBAL.GetBookStructure(ProgramName));
                #endregion
            }
            catch (Exception)
            {
                // The exception is swallowed after logging; callers get no signal besides the
                // shorter list and this log entry.
                saveLog(BookStructureError, LOG_ERROR);
            }

            // Logged whether or not a step failed, so its presence in the log does not mean every
            // book was added.
            saveLog(HELLO_AUDITANET, LOG_INFO);
            return BookList;
        }

        /// <summary>
        /// Guarda logs
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="type"></param>
        public void saveLog(string Message, string type)
        {
            // Any exception while building the path, creating the folder or writing is swallowed,
            // so logging never interrupts the installation steps that call it; a failed write just
            // loses that entry.
            try
            {
                // LOG_FILE is a format string filled with today's date as yyyyMMdd,
                // CONFIG.Username and CONFIG.ProjectCode, so a new file starts whenever the date
                // changes and entries written after midnight go to the next day's file.
                String FilePath = String.Format(LOG_FILE, DateTime.Now.ToString("yyyyMMdd"), CONFIG.Username, CONFIG.ProjectCode);
                // DATA_FOLDER is checked and created on every call, before the log file is opened.
                if (!Directory.Exists(DATA_FOLDER))
                {
                    Directory.CreateDirectory(DATA_FOLDER);
                }

                if (!File.Exists(FilePath))
                {
                    // File.Create returns an open stream; disposing it at once releases the handle
                    // so AppendText below can open the same file.
                    File.Create(FilePath).Dispose();
                }

                // AppendText opens the file for appending, so earlier entries of the same day
                // remain.
                StreamWriter sw = File.AppendText(FilePath);
                // LOG_FORMAT receives the current time, the type and the message as arguments 0, 1
                // and 2.
                sw.Write(String.Format(LOG_FORMAT, DateTime.Now,
                  type, Message));
                sw.WriteLine();
                sw.Flush();
                // Close after Flush releases the file each time, so every call reopens it and no
                // handle stays open between entries.
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ejecuta algunas tareas necesarias por el ensamblado
        /// </summary>
        /// <returns></returns>
        public override int ExecuteAssemblyBookStructure()
        {
            // The connections object is created outside the try, so an exception from its
            // constructor reaches the caller unwrapped and without the rollback path.
            PROCNASA.Clases.CLS_CHKConnections oCLS_CHKConnections = new PROCNASA.Clases.CLS_CHKConnections();
            // Stays 0 unless the install branch reaches the base call, so a caller gets 0 when no
            // connection was opened.
            int returnVal = 0;
            try
            {
                // Opens the connections and transactions that every later step shares; the
                // sequence ends with CloseWithCommit on success or CloseWithRollBack in the catch.
                oCLS_CHKConnections.StartConnectionsAndTransactions();
                var properties = oCLS_CHKConnections.GetType().GetProperties();
                // Reflection reads every public property of the connections object and the install
                // runs only when at least one is non-null. If all are null, or the type has no
                // public properties so All returns true, nothing is installed and the method
                // returns 0 without calling either close method.
                if (!properties.All(property => property.GetValue(oCLS_CHKConnections, null) == null))
                {
                    // Publishing the object through the static SqlHelper.CHKConnections lets the
                    // business classes below reach the same connections; the catch also uses this
                    // field to decide whether to roll back.
                    SqlHelper.CHKConnections = oCLS_CHKConnections;
                    // Shows the DevExpress wait form over a new Form that is never shown itself;
                    // the last argument false keeps ShowForm from throwing when a wait form is
                    // already open, which matters because CreateIndexes calls it again.
                    SplashScreenManager.ShowForm(new Form(), typeof(WaitForm1), true, true, false);
                    SplashScreenManager.Default.SetWaitFormDescription("Instalando CFDI...");
                    saveLog(START, LOG_INFO);
                    #region Acciones
                    // Runs the general-config column script first; an exception here aborts the
                    // whole sequence before the base step and takes the rollback path.
                    AltertGeneralConfigColumns();
                    saveLog(StartUpdateMenu, LOG_INFO);
                    // The base class's own installation runs between the two menu log entries; its
                    // result is what this method returns on success, since nothing later assigns
                    // returnVal.
                    returnVal = base.ExecuteAssemblyBookStructure();
                    saveLog(EndUpdateMenu, LOG_INFO);
                    Guardata.Core.BusinessLayer.CLS_QRCodeBAL.AlterTableFieldQRCode();
                    saveLog(UpdateV3_7, LOG_INFO);
                    UpdateDefaulMenuCFDI();
                    saveLog(StarteTablesV4_4, LOG_INFO);
                    // CreateDefaultReports runs well before CreateDashBoard, so the IVA refund
                    // report that a dashboard option refers to by id has already been requested
                    // once when the menu is built.
                    CreateDefaultReports();
                    saveLog(startgBitacora, LOG_INFO);
                    UpdatebBasgBitacora();
                    saveLog(indexProcessStart, LOG_INFO);
                    UpdatebBasgMaestra();
                    saveLog(indexProcessEnd, LOG_INFO);
                    CreateMenuOptions();
                    saveLog(createdSatProccess, LOG_INFO);
                    CreateDefaultFunctions();
                    saveLog(AltergMaestra, LOG_INFO);
                    CreateSupplierReportButton();
                    saveLog(AltergBitacora, LOG_INFO);
                    CLS_SATProcess_BAL objSatProcess = new CLS_SATProcess_BAL();
                    objSatProcess.CreateTablesSATProcess();
                    saveLog(AltergBitacora2, LOG_INFO);
                    // Both maestra tables and then both bitácora tables are altered, the SAT class
                    // first and the second business layer's class after it in each pair.
                    new CLS_gMaestraSAT_BAL().AltergMaestra();
                    saveLog(AlterGmaestra, LOG_INFO);
                    new Guardata.Core.BusinessLayer.CLS_gMaestraBAL().AltergMaestra();
                    saveLog(resetEstacusInvesReset, LOG_INFO);
                    new CLS_Bitacora_BAL().AltergBitacora();
                    saveLog(estatusInvesReset, LOG_INFO);
                    new Guardata.Core.BusinessLayer.CLS_BitacoraBAL().AltergBitacora();
                    // The wait form may have been closed by this point, so it is shown again
                    // before its text is changed; the visibility check that follows skips the text
                    // if it is still hidden.
                    if (!SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.ShowWaitForm();
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Verificar campos observación ...");
                    saveLog(observacionesChecked, LOG_INFO);
                    CLS_gComproanteSAT_BAL comprobanteSAT = new CLS_gComproanteSAT_BAL();
                    comprobanteSAT.AltergComprobanteENC();
                    saveLog(comprobanteENCAltered, LOG_INFO);
                    // CreateIndexes manages the wait form on its own and closes it in its finally
                    // block, so the description change further down only applies if the form is
                    // visible again by then.
                    CreateIndexes();
                    saveLog(CargaImagenesBase, LOG_INFO);
                    CLS_EstatusInvestigacionBAL estatusBAL = new CLS_EstatusInvestigacionBAL();
                    estatusBAL.InstallDefaultValues();
                    saveLog(creacioCatalogosDefault, LOG_INFO);
                    CLS_HistorialEstatusInvestigacionArticulo69BAL HistoriestatsBAL = new CLS_HistorialEstatusInvestigacionArticulo69BAL();
                    HistoriestatsBAL.InstallDefaultValues();
                    saveLog(Dashboards, LOG_INFO);

                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Verificación levantamiento de cáche");
                    // CreateDashBoard builds the menu tree that CreatePermisse then places on the
                    // ribbon, so these two must stay in this order: the ribbon prompts are
                    // captions of options created here.
                    CreateDashBoard();
                    saveLog(dashboardsCreated, LOG_INFO);
                    CreatePermisse();
                    saveLog(permissionsCreated, LOG_INFO);
                    // Installs the background image; its bool result is not used here.
                    UpdateDefaultMenuCFDI();
                    saveLog(backgroundInstalled, LOG_INFO);
                    new Guardata.Core.BusinessLayer.CLS_PermissionBAL().VerifyAuditaNetPermissions();
                    saveLog(checkComplete, LOG_INFO);
                    // Writes the registry value after the database steps; an exception here still
                    // goes to the catch and rolls back the database work.
                    UpdateExecutingMainAssemblyPath();
                    saveLog(EndUpdate, LOG_INFO);

                    CLS_Verificacion_BAL objVerificacion = new CLS_Verificacion_BAL();
                    objVerificacion.AlterFieldsBySQL();
                    // The wait form is closed here, before update45 and the remaining steps, so
                    // those run with no wait form on screen.
                    if ((SplashScreenManager.Default != null) && SplashScreenManager.Default.IsSplashFormVisible)
                    {
                        SplashScreenManager.CloseForm();
                    }
                    saveLog(endMessage, LOG_INFO);
                    // update45 calls dynamicMenu again; because CreateDashBoard already saved the
                    // task list, that call returns the stored Id without another save when no item
                    // needs adding.
                    update45();
                    saveLog(AltergeneralConfigs, LOG_INFO);
                    CLS_GeneralConfig_BAL generalConfigBAL = new CLS_GeneralConfig_BAL();
                    // Called with true on every run, not only on the first installation.
                    generalConfigBAL.UpdateFieldVisualizarResumen(true);
                    saveLog(resumenUpdated, LOG_INFO);
                    CLS_Articulo69BAL oArt69BAL = new CLS_Articulo69BAL();
                    // Each article class first verifies its mail template and then gets or creates
                    // its template, the 69 class before the 69-B class in both rounds.
                    oArt69BAL.VerifyMailTemplate();
                    saveLog(newReminder2, LOG_INFO);
                    CLS_Articulo69B_BAL oeArt69BBAL = new CLS_Articulo69B_BAL();
                    oeArt69BBAL.VerifyMailTemplate();
                    saveLog(newReminder3, LOG_INFO);
                    oArt69BAL.GetOrCreateTemplateArticulo69();
                    saveLog(newReminder4, LOG_INFO);
                    oeArt69BBAL.GetOrCreateTemplateArticulo69B();
                    saveLog(newReminder5, LOG_INFO);

                    CLS_ExclusionesREP_BAL exclusionesREP_BAL = new CLS_ExclusionesREP_BAL();
                    saveLog(ExclusionesREP_GPROInit, LOG_INFO);
                    exclusionesREP_BAL.AlterColumns();
                    saveLog(ExclusionesREP_GPROEnd, LOG_INFO);

                    // Commit happens only after every step has returned; a throw from any step
                    // before this line leads to CloseWithRollBack instead.
                    oCLS_CHKConnections.CloseWithCommit();
                    saveLog(CloseLogs, LOG_INFO);
                    #endregion
                    // Returns the base step's result only on this path.
                    return returnVal;
                }
            }
            catch (Exception ex)
            {
                // Logging comes first, so the message is recorded even if closing the form or
                // rolling back throws.
                saveLog(string.Concat(ExceptionMessage, ex.Message), ERROR);
                if ((SplashScreenManager.Default != null) && SplashScreenManager.Default.IsSplashFormVisible)
                {
                    SplashScreenManager.CloseForm();
                }
                // Rollback depends on the static field, which this call sets only after the
                // property check passes; an exception from StartConnectionsAndTransactions itself
                // arrives here before that assignment.
                if (SqlHelper.CHKConnections != null)
                {
                    saveLog(RollBackMessage, ERROR);
                    oCLS_CHKConnections.CloseWithRollBack();
                }
                // Rethrows as a new Exception whose text is errorMessage formatted with the
                // original message, so callers see one wrapped message.
                throw new Exception(String.Format(errorMessage, ex.Message));
            }
            // Reached only when every connection property was null; returnVal is still 0 here.
            return returnVal;
        }

        /// <summary>
        /// Runs AlterGeneralConfigColumnsSql against the Estuder connection string, not the book
        /// connection used by some later steps, and wraps any failure in a Spanish message that
        /// includes the original text.
        /// </summary>
        private void AltertGeneralConfigColumns()
        {
            try
            {
                SqlHelper.ExecuteNonQuery(AlterGeneralConfigColumnsSql, CONFIG.EstuderConnectionString);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error al actualizar instrucción SQL preferencias de aplicación: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets up default subsets and their buttons for both bitácoras, products, supplier
        /// products, workers, employees, the two payment-complement subsets, payroll per worker and
        /// diesel. Nothing is caught here, so any failure propagates to
        /// ExecuteAssemblyBookStructure and rolls the transaction back.
        /// </summary>
        private void UpdatebBasgBitacora()
        {
            CLS_Bitacora_BAL dabBitacora = new CLS_Bitacora_BAL();
            // The SAT bitácora uses argument 0 and the second layer's bitácora argument 1; the
            // payment subsets below also pass 1.
            dabBitacora.GetOrCreateBitacoraSubset(0);
            Guardata.Core.BusinessLayer.CLS_BitacoraBAL dabBitacoraComercioExterior = new Guardata.Core.BusinessLayer.CLS_BitacoraBAL();
            dabBitacoraComercioExterior.GetOrCreateBitacoraSubset(1);

            eProductSupplier objeProductSupplier = new eProductSupplier();
            objeProductSupplier.GetOrCreateDefaultSubset();

            eProduct objeProduct = new eProduct();
            objeProduct.GetOrCreateDefaultSubset();

            eProductTrabajador objeProductTrabajador = new eProductTrabajador();
            objeProductTrabajador.GetOrCreateDefaultSubset();

            eTrabajador objTrabajador = new eTrabajador();
            objTrabajador.GetOrCreateDefaultSubset();

            LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_EmployeeBAL objEmployeeBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_EmployeeBAL();
            objEmployeeBAL.GetOrCreateDefaultSubset();

            CLS_RecepcionPagosBAL objRecepcionPagosBAL = new CLS_RecepcionPagosBAL();
            // The two payment subsets differ only by their code, the same two codes
            // CreateDashBoard and CreatePermisse use as menu captions and ribbon prompts; each
            // subset's Id then receives the visual buttons.
            CLS_SubsetInfo SubsetPago = objRecepcionPagosBAL.GetOrCreateSubsetGenericPagosProveedoresClientes(1, "btnComplementoPagos");
            CLS_SubsetInfo SubsetPagoP = objRecepcionPagosBAL.GetOrCreateSubsetGenericPagosProveedoresClientes(1, "btnComplementoPagoP");
            objRecepcionPagosBAL.AddBotonesVisualesToSubsetPagosProveedoresClientes(SubsetPago.Id, 1);
            objRecepcionPagosBAL.AddBotonesVisualesToSubsetPagosProveedoresClientes(SubsetPagoP.Id, 1);

            //Maestra Nomina por Emisor 
            CLS_EmployeeSAT_BAL objEmployeeSATBAL = new CLS_EmployeeSAT_BAL();
            // The subset Id is obtained and used in one expression, so the subset has to be found
            // or created before the button can be attached.
            objEmployeeSATBAL.addButontoSubset(objEmployeeSATBAL.GetOrCreateDefaultSubsetNominaXTrabajador().Id);
            CLS_ResultSATProcess_BAL resultSATProcess = new CLS_ResultSATProcess_BAL();
            resultSATProcess.GetOrCreateDefaultSubset();
            CLS_REPErrorLogBAL objREPErrorLog = new CLS_REPErrorLogBAL();
            objREPErrorLog.GetOrCreateMenuSalidasGPRO();

            //Menu pago diesel
            CLS_ClavesDiesel_BAL objClavesDiesel = new CLS_ClavesDiesel_BAL();
            objClavesDiesel.GetOrCreateDefaultSubset();
            CLS_CuotaAnualDiesel_BAL objCuotaAnualDiesel = new CLS_CuotaAnualDiesel_BAL();
            objCuotaAnualDiesel.GetOrCreateDefaultSubset();
            CLS_CuotaDiesel_BAL objCuotaDiesel = new CLS_CuotaDiesel_BAL();
            objCuotaDiesel.GetOrCreateDefaultSubset();
            CLS_FormaDePagoDiesel_BAL objFormaDePagoDiesel = new CLS_FormaDePagoDiesel_BAL();
            objFormaDePagoDiesel.GetOrCreateDefaultSubset();
        }

        /// <summary>
        /// Sets up views, subsets and integrator buttons for suppliers and clients, then the
        /// payroll buttons and the product-client and product-supplier subsets; like its siblings
        /// it lets any exception propagate to the rollback.
        /// </summary>
        private void UpdatebBasgMaestra()
        {
            CLS_Proveedores_BAL proveedoresBAL = new CLS_Proveedores_BAL();
            proveedoresBAL.getOrCreateDefaultView();
            // createDefaultSubset is called inline and only its Id is kept and handed to
            // addButontoSubset; the client block below follows the same pattern.
            proveedoresBAL.addButontoSubset(proveedoresBAL.createDefaultSubset().Id);

            CLS_Clientes_BAL clientesBAL = new CLS_Clientes_BAL();
            clientesBAL.getOrCreateDefaultView();
            clientesBAL.addButontoSubset(clientesBAL.createDefaultSubset().Id);

            eSupplier objeSupplier = new eSupplier();
            // GetOrCreateDefaultIntegrador is called anew for each of the four button calls per
            // entity rather than held in a local, and each result's Id is passed on.
            proveedoresBAL.addButon2Integrador(objeSupplier.GetOrCreateDefaultIntegrador().Id);
            proveedoresBAL.addButon2IntegradorDetalle(objeSupplier.GetOrCreateDefaultIntegrador().Id);
            proveedoresBAL.addProductsSupplierButon2Integrador(objeSupplier.GetOrCreateDefaultIntegrador().Id);
            proveedoresBAL.addProductsSupplierButon2IntegradorDetalle(objeSupplier.GetOrCreateDefaultIntegrador().Id);

            eClient objeClient = new eClient();
            clientesBAL.addButon2Integrador(objeClient.GetOrCreateDefaultIntegrador().Id);
            clientesBAL.addButon2IntegradorDetalle(objeClient.GetOrCreateDefaultIntegrador().Id);
            clientesBAL.addProductsClientButon2Integrador(objeClient.GetOrCreateDefaultIntegrador().Id);
            clientesBAL.addProductsClientButon2IntegradorDetalle(objeClient.GetOrCreateDefaultIntegrador().Id);

            //Maestra Nomina por Emisor 
            CLS_EmployeeSAT_BAL objEmployeeSATBAL = new CLS_EmployeeSAT_BAL();
            CLS_IntegradorConfigInfo objInfo = objEmployeeSATBAL.GetOrCreateDefaultIntegrador();
            // The payroll buttons are added only when an integrator configuration comes back; with
            // null both calls are skipped.
            if (objInfo != null)
            {
                // The payroll button goes to the subset found by the code gTiposOrigen, not to a
                // subset created in this method.
                objEmployeeSATBAL.AddButtonNominaToSubset(new CLS_SubSet().GetSubSetConfiguration("gTiposOrigen").Id);
                objEmployeeSATBAL.AddButtonEmployeeToIntegrador(objInfo.Id);
            }

            clientesBAL.getOrCreateProductClientSubset();
            proveedoresBAL.getOrCreateProductSupplierSubset();

            //Menu pago diesel
            CLS_ClavesDiesel_BAL objClavesDiesel = new CLS_ClavesDiesel_BAL();
            objClavesDiesel.GetOrCreateDefaultSubset();
            CLS_CuotaAnualDiesel_BAL objCuotaAnualDiesel = new CLS_CuotaAnualDiesel_BAL();
            objCuotaAnualDiesel.GetOrCreateDefaultSubset();
            CLS_CuotaDiesel_BAL objCuotaDiesel = new CLS_CuotaDiesel_BAL();
            objCuotaDiesel.GetOrCreateDefaultSubset();
            CLS_FormaDePagoDiesel_BAL objFormaDePagoDiesel = new CLS_FormaDePagoDiesel_BAL();
            objFormaDePagoDiesel.GetOrCreateDefaultSubset();
        }

        /// <summary>
        /// Fills default rows for origins, comprobante types, both layers' groupings, general,
        /// paper, ERP and diesel configuration, then imports CSV field definitions; log entries are
        /// written between the fill steps, so the last one in the file shows how far the sequence
        /// got.
        /// </summary>
        private void UpdateDefaulMenuCFDI()
        {
            saveLog(companyicon, LOG_INFO);
            new Guardata.Core.BusinessLayer.CLS_gOrigen().FillDefaulDataBase();
            saveLog(origens, LOG_INFO);
            new Guardata.Core.BusinessLayer.CLS_gTipoComprobante().FillDefaulDataBase();
            saveLog(tipocomprobantes, LOG_INFO);
            new CLS_AgrupacionesSAT_BAL().FillDefaulDataBase();
            saveLog(clientegroups, LOG_INFO);
            new Guardata.Core.BusinessLayer.CLS_AgrupacionesBAL().FillDefaulDataBase();
            saveLog(clientegroupsclientgroups, LOG_INFO);
            CLS_GeneralConfig_BAL generalConfigBAL = new CLS_GeneralConfig_BAL();
            generalConfigBAL.FillDefaultDAtabase();
            saveLog(menuerrorleger, LOG_INFO);
            CLS_ConfPaper_BAL configPaperBAL = new CLS_ConfPaper_BAL();
            configPaperBAL.FillDefaultDAtabase();
            saveLog(paperConfigFilled, LOG_INFO);
            CLS_ConfigERP_BAL configERPBAL = new CLS_ConfigERP_BAL();
            configERPBAL.FillDefaultDatabase();
            saveLog(erpConfigFilled, LOG_INFO);
            CLS_ClavesDiesel_BAL oCLS_ClavesDiesel_BAL = new CLS_ClavesDiesel_BAL();
            oCLS_ClavesDiesel_BAL.FillDefaultDatabase();
            saveLog(clavesDieselFilled, LOG_INFO);
            CLS_FormaDePagoDiesel_BAL oCLS_FormaDePagoDiesel_BAL = new CLS_FormaDePagoDiesel_BAL();
            oCLS_FormaDePagoDiesel_BAL.FillDefaultDatabase();
            saveLog(formaPagoDieselFilled, LOG_INFO);
            CLS_FieldsImport_BAL dabFieldsImport = new CLS_FieldsImport_BAL();
            // ImportarCSV is the final step and has no log entry after it.
            dabFieldsImport.ImportarCSV();
        }

        /// <summary>
        /// Builds the module's menu tree: a root item named after ProgramName, then groups for
        /// dashboards, tracking, SAT dashboards and reports, each holding options that point at a
        /// component type, an assembly path and a parameter string. Existing menus are loaded once
        /// and passed to every helper so that an existing caption is reused rather than created
        /// again.
        /// </summary>
        private void CreateDashBoard()
        {
            try
            {
                CLS_MENU menuBAL;
                List<CLS_MenuInfo> menus;
                // The filter asks for ParentId 0 under this ProgramName; the resulting list is the
                // only one the helpers search, and it is not refreshed as new items are created
                // during this call.
                CLS_MenuInfo menuFilter = new CLS_MenuInfo();
                menuFilter.ParentId = 0;
                menuFilter.ProgramCode = ProgramName;
                menuBAL = new CLS_MENU();
                menus = menuBAL.FindBy(menuFilter);

                LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.CLS_Book bookBAL = new LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.CLS_Book();
                CLS_SubSet subsetBAL = new CLS_SubSet();
                // The integrator configuration looked up by IntegradorConfigCode supplies the
                // IdConfiguracion parameter of the 80/20 products option further down.
                CLS_IntegradorConfigInfo integradorConfig = new CLS_IntegradorConfigBAL().GetEntityObject(IntegradorConfigCode);

                // The root is created with parent 0 and caption ProgramName; every later Id
                // derives from it, so if the caption lookup finds an existing item, that Id
                // becomes the parent of all groups.
                int rootParentId = CreateMenuItem(menuBAL, menus, 0, ProgramName, string.Empty, ProgramName);
                int dashBoardsParentId = CreateMenuItem(menuBAL, menus, rootParentId, "DashBoards", string.Empty, ProgramName);
                int paymentsParentId = CreateMenuItem(menuBAL, menus, dashBoardsParentId, "Control de Pagos", string.Empty, ProgramName);
                // Options under the dashboards group use AssemblyPathFormat filled with
                // CFDI_Pólizas as assembly path, while the tracking and SAT groups pass
                // CFDI_Pólizas as it is or CustomAssemblyPath.
                CreateMenuOption(menuBAL, menus, paymentsParentId, "Estado de Pagos Proveedores-Clientes", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsEstadoPagos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Configuration_Wizard, ImageFormat.Png), string.Empty, ProgramName);
                // Two options share this caption, here and under the commissions group. The
                // helpers match by caption only, so when the loaded list already contains it both
                // calls return that one Id and no second option appears; when it is absent both
                // calls create one, since the list is not updated.
                CreateMenuOption(menuBAL, menus, paymentsParentId, "Dashboard Control de pagos multiempresas", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsPagosMultiempresas, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Company_icon2, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, paymentsParentId, "Dashboard Control De Pagos", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsControlPagos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.content_tree_icon, ImageFormat.Png), string.Empty, ProgramName);

                int commissionsParentId = CreateMenuItem(menuBAL, menus, dashBoardsParentId, "Control de Comisiones", string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, commissionsParentId, "Dashboard Control de pagos multiempresas", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsPagosMultiempresas, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Company_icon2, ImageFormat.Png), string.Empty, ProgramName);
                // The captions btnComplementoPagoP and btnComplementoPagos are the payment subset
                // codes used in UpdatebBasgBitacora and CreateDefaultReports, and CreatePermisse
                // lists them as ribbon prompts.
                CreateMenuOption(menuBAL, menus, commissionsParentId, "btnComplementoPagoP", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsComisionesDetallado, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Group, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, commissionsParentId, "btnComplementoPagos", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsComisionesResumido, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Group, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, commissionsParentId, "Control de Pagos Por Clientes", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsPagosClientes, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Order, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, commissionsParentId, "Control de Pagos Por Proveedores", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsPagosProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Order, ImageFormat.Png), string.Empty, ProgramName);
                // The only option of type OptionTypeIntegrador: its path is IntegradorConfigCode
                // and its parameter string is IdConfiguracion= followed by the configuration Id,
                // giving IdConfiguracion=12 when that Id is 12.
                CreateMenuOption(menuBAL, menus, commissionsParentId, "Dashboard 80/20 Productos", string.Empty, OptionTypeIntegrador, IntegradorConfigCode, string.Format("IdConfiguracion={0}", integradorConfig.Id.ToString()), LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Group, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, commissionsParentId, "Estado de Pagos Anual", string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsPagosAnual, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Order, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, commissionsParentId, CaptionComisionesGeneral, string.Empty, "CFDI_Tablita", string.Format(AssemblyPathFormat, "CFDI_Pólizas"), ParamsComisionesGeneral, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Company_icon2, ImageFormat.Png), string.Empty, ProgramName);

                int trackingParentId = CreateMenuItem(menuBAL, menus, rootParentId, "Seguimientos", string.Empty, ProgramName);
                int trackingDetailParentId = CreateMenuItem(menuBAL, menus, trackingParentId, CaptionSeguimientosCFDI, string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Relación entre Documentos Recibidos y Emitidos", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsRelacionDocumentos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.browser, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Cálculo de Impuestos", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCalculoImpuestos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Globe_Download_icon, ImageFormat.Png), string.Empty, ProgramName);
                // Uses CustomAssemblyPath instead of CFDI_Pólizas; the tax report option in the
                // SAT group does the same.
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Cálculo de Impuestos Personalizado", string.Empty, "CFDI_Tablita", CustomAssemblyPath, ParamsCalculoImpuestosPersonalizado, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Globe_Download_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Caídas 8020 Clientes (Productos)", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCaidasClientes, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Cloud, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Caídas 8020 (Productos)", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCaidasProductos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Cloud, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Caídas 8020 Proveedores", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCaidasProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Cloud, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Caídas 8020 (Productos Prov.)", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCaidasProductosProveedor, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.pic_balance, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Caídas 8020 (Productos Global)", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCaidasProductosGlobal, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.pic_balance, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Resumen Mensual Company México Control", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsResumenMensual, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Bitacora, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Resumen Anual Company México", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsResumenAnual, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Bitacora, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, CaptionResumenBitacora, string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsResumenBitacora, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Bitacora, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Resumen Anual Company México CFDIs Pagos", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsResumenAnualPagos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.stamp_up, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Resumen Anual Company México Pagos Recibidos", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsResumenAnualPagosRecibidos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.stamp_up, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Resumen Mensual Company México CFDIs Cancelados", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsResumenCancelados, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Cancelled, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Actualiza Id De Pagos", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsActualizaIdPagos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Globe_Download_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, trackingDetailParentId, "Cambia estatus facturas cancelados y pagos", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCambiaEstatus, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Cancelled, ImageFormat.Png), string.Empty, ProgramName);

                // Proceso ERP is nested under the CFDI tracking item, not the root, so its options
                // sit two levels below Seguimientos.
                int erpProcessParentId = CreateMenuItem(menuBAL, menus, trackingDetailParentId, "Proceso ERP", string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Configuración Alertas Administrativas GP", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsAlertasConfig, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.if_application_get_35652, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Monitor de Alertas Administrativas GP", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsAlertasMonitor, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.monitorSat, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Importación de Documentos desde GP ERP", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsImportacionDocumentos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.ImportacionDescarga, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Extracción de Pagos GPRO", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsExtraccionPagos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.DownloadSmall, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Control De Pagos GPRO", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsControlPagosGPRO, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Globe_Download_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Descargas Masivas CFDi GPRO", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsDescargasMasivas, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.browser, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Diferencias PAID GPRO", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsDiferenciasPaid, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Tablita, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Reporte Descargas CFDI", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsReporteDescargas, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.HistoricalDownload, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "Descargas Consolidado CFDi GPRO", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsDescargasConsolidado, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Globe_Download_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "SAT VS ERP - Reporte Consolidado", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsSatVsErpConsolidado, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Multiempresa3, ImageFormat.Png), string.Empty, ProgramName);
                // The trailing space in this caption appears in the same string in CreatePermisse,
                // so trimming one without the other makes the two texts differ.
                CreateMenuOption(menuBAL, menus, erpProcessParentId, "SAT VS ERP - Reporte Provedores ", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsSatVsErpProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.DownloadSmall, ImageFormat.Png), string.Empty, ProgramName);

                int dashBoardsSatParentId = CreateMenuItem(menuBAL, menus, rootParentId, "DashBoards SAT", string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis General del Régimen Fiscal", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsRegimenFiscal, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Chart, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis Anual del Régimen Fiscal Clientes", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsRegimenAnualClientes, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis Anual del Régimen Fiscal Proveedores", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsRegimenAnualProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis de Conceptos del RF Clientes", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsConceptosClientes, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis de Conceptos del RF Proveedores", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsConceptosProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis de Conceptos del RF Por Cliente", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsConceptosPorCliente, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis de Conceptos del RF Por Proveedor", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsConceptosPorProveedor, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Configuración de SAT", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsConfiguracionSAT, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis por Clientes", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsAnalisisClientes, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Análisis por Proveedores", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsAnalisisProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                // Análisis Anual and Importación de Pólizas are sub-items of the SAT dashboards
                // group; CreatePermisse uses the same two texts as ribbon group names.
                int analysysParentId = CreateMenuItem(menuBAL, menus, dashBoardsSatParentId, "Análisis Anual", string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, analysysParentId, CaptionAnalisisAnualResumen, string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsAnalisisAnualResumen, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Chart, ImageFormat.Png), string.Empty, ProgramName);
                int importExportParentId = CreateMenuItem(menuBAL, menus, dashBoardsSatParentId, "Importación de Pólizas", string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, importExportParentId, "TODO (Cliente-Proveedor)", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsPolizasTodo, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, importExportParentId, "Clientes", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsPolizasClientes, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, importExportParentId, CaptionPolizasProveedores, DescriptionPolizasProveedores, "CFDI_Tablita", "CFDI_Pólizas", ParamsPolizasProveedores, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, CaptionReporteImpuestos, string.Empty, "CFDI_Tablita", CustomAssemblyPath, ParamsReporteImpuestos, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "CFDIs", string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsCFDIs, LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);
                // Uses the integer overload: the option id is the value returned by the static IVA
                // refund report getter, and the type is OptionTypeReport.
                CreateMenuOption(menuBAL, menus, dashBoardsSatParentId, "Facturas Multiempresas", string.Empty, OptionTypeReport, CLS_Reports_BAL.GetOrCreateReportedevoluciónIVASAT(), LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.Reports_icon, ImageFormat.Png), string.Empty, ProgramName);

                int reportsParentId = CreateMenuItem(menuBAL, menus, rootParentId, "Reportes SRMMinetra", string.Empty, ProgramName);
                // Both report options in this group pass null as icon.
                CreateMenuOption(menuBAL, menus, reportsParentId, CaptionReportesGenerales, string.Empty, "CFDI_Tablita", "CFDI_Pólizas", ParamsReportesGenerales, null, string.Empty, ProgramName);
                // dynamicMenu runs here as an argument, so the task list is found or saved before
                // this option is considered and its Id becomes the option id; it runs even when
                // this caption already exists and the helper returns early.
                CreateMenuOption(menuBAL, menus, reportsParentId, "Menu dinámico de Pólizas", string.Empty, "CFDI_SmartTable", dynamicMenu(), null, string.Empty, ProgramName);
                // The SQL menu update script runs last, after every item above has been found or
                // created.
                ExecuteMenuUpdateScript();
            }
            catch (Exception ex)
            {
                // Rethrows with only the message text of the inner exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Appends a line break to MenuUpdateScript and runs it on the Estuder connection; failures
        /// are wrapped with MenuUpdateScriptError, which receives the original message as argument
        /// 0.
        /// </summary>
        private void ExecuteMenuUpdateScript()
        {
            try
            {
                StringBuilder script = new StringBuilder(MenuUpdateScript);
                script.AppendLine();
                SqlHelper.ExecuteNonQuery(script.ToString(), CONFIG.EstuderConnectionString);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(MenuUpdateScriptError, ex.Message));
            }
        }

        /// <summary>
        /// Arranges the ribbon page for this module: the page is added, its groups' program code
        /// fixed, two obsolete groups removed, six groups added at positions 0 to 5 with their item
        /// lists, and empty groups removed at the end.
        /// </summary>
        private void CreatePermisse()
        {
            int pageId, groupId;
            List<string> prompts;
            CLS_RibbonConfiguration ribbonConfiguration = new CLS_RibbonConfiguration();
            try
            {
                // Runs only when CONFIG.LicenseSerial differs from the empty string; a null serial
                // also passes this comparison, while an empty one skips the whole ribbon setup
                // without error.
                if (CONFIG.LicenseSerial != "")
                {
                    pageId = ribbonConfiguration.RibbonAddPage(ProgramName, ProgramName);
                    ribbonConfiguration.RibbonFixGroupProgramCode(pageId, ProgramName);
                    // recently_import and DashBoards are cleaned from this page before the new
                    // groups are added.
                    ribbonConfiguration.RibbonCleanObsoleteGroup(pageId, "recently_import", ProgramName);
                    ribbonConfiguration.RibbonCleanObsoleteGroup(pageId, "DashBoards", ProgramName);

                    // Group positions 0 to 5 are given as literal indexes; groupExport,
                    // FiscalCloudDownLoad and groupView are titles taken from constants, the rest
                    // are literal texts.
                    groupId = ribbonConfiguration.RibbonAddGroup(pageId, 0, groupExport, ProgramName);
                    // These prompts are menu captions created in CreateDashBoard, which runs
                    // earlier in the install sequence; SAT VS ERP - Reporte Provedores keeps its
                    // trailing space to stay identical to that caption.
                    prompts = new List<string>
                                                {
                                                    "Cálculo de Impuestos",
                                                    "Configuración Alertas Administrativas GP",
                                                    "SAT VS ERP - Reporte Provedores "
                                                };
                    ribbonConfiguration.RibbonAddItems(groupId, prompts, ProgramName);
                    // RibbonRemoveMissingItems receives the same list just added, once per group.
                    ribbonConfiguration.RibbonRemoveMissingItems(groupId, prompts);

                    groupId = ribbonConfiguration.RibbonAddGroup(pageId, 1, FiscalCloudDownLoad, ProgramName);
                    prompts = new List<string>
                                                {
                                                    "Caídas 8020 Clientes (Productos)",
                                                    "Reporte Descargas CFDI",
                                                    "Caídas 8020 (Productos Prov.)"
                                                };
                    ribbonConfiguration.RibbonAddItems(groupId, prompts, ProgramName);
                    ribbonConfiguration.RibbonRemoveMissingItems(groupId, prompts);

                    groupId = ribbonConfiguration.RibbonAddGroup(pageId, 2, "DashBoards SAT", ProgramName);
                    prompts = new List<string>
                                                {
                                                  "Análisis General del Régimen Fiscal"
                                                };
                    ribbonConfiguration.RibbonAddItems(groupId, prompts, ProgramName);
                    ribbonConfiguration.RibbonRemoveMissingItems(groupId, prompts);

                    groupId = ribbonConfiguration.RibbonAddGroup(pageId, 3, "Análisis Anual", ProgramName);
                    prompts = new List<string>
                                                {
                                                  "Caídas 8020 Proveedores",
                                                  CaptionAnalisisAnualResumen
                                                };
                    ribbonConfiguration.RibbonAddItems(groupId, prompts, ProgramName);
                    ribbonConfiguration.RibbonRemoveMissingItems(groupId, prompts);

                    groupId = ribbonConfiguration.RibbonAddGroup(pageId, 4, "Importación de Pólizas", ProgramName);
                    prompts = new List<string>
                                                {
                                                  "Caídas 8020 (Productos)"
                                                };
                    ribbonConfiguration.RibbonAddItems(groupId, prompts, ProgramName);
                    ribbonConfiguration.RibbonRemoveMissingItems(groupId, prompts);

                    // This group's prompts are the two payment codes, which are captions of
                    // options under Control de Comisiones, and the 80/20 products integrator
                    // option.
                    groupId = ribbonConfiguration.RibbonAddGroup(pageId, 5, groupView, ProgramName);
                    prompts = new List<string>
                                                {
                                                  "btnComplementoPagoP", "btnComplementoPagos", "Dashboard 80/20 Productos"
                                                };
                    ribbonConfiguration.RibbonAddItems(groupId, prompts, ProgramName);
                    ribbonConfiguration.RibbonRemoveMissingItems(groupId, prompts);

                    // Runs after all six groups are filled, so only groups left without items at
                    // that point are removed.
                    ribbonConfiguration.RibbonRemoveEmptyGroups(pageId);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes the embedded background picture as PNG under a fixed file name in the current
        /// directory when no such file exists, then installs it through the client configuration.
        /// </summary>
        private bool UpdateDefaultMenuCFDI()
        {
            string fileName = "auditanetBackground.png";
            // The path depends on Environment.CurrentDirectory at call time, not on the assembly
            // location, so a different working directory gives a different file.
            string filePath = Path.Combine(Environment.CurrentDirectory, fileName);
            // An existing file is left as is, so replacing the resource does not change a file
            // already written.
            if (!File.Exists(filePath))
            {
                byte[] logoByte = LORVAVEX.PROCNASA.BusinessLayer.CLS_Image.ConvertImageToByteArray(Properties.Resources.auditanetBackground, ImageFormat.Png);
                PROCNASA.BusinessLayer.CLS_FileAccess.WriteFile(filePath, logoByte);
            }
            // Checked again after the write so installation is attempted only when a file is
            // actually present.
            if (File.Exists(filePath))
            {
                CLS_ClientConfiguration config = new CLS_ClientConfiguration();
                config.InstallBackgroundImage(filePath);
            }
            // Returns true on every path that does not throw.
            return true;
        }

        /// <summary>
        /// Creates the default print formats, reports, cubes and generic queries; the field-name
        /// objects made below are shared by most gMaestraBAL calls, and every generic call that
        /// takes a leading number is given 1.
        /// </summary>
        private void CreateDefaultReports()
        {
            // Print formats are created for the SAT comprobante and receipt classes and for their
            // counterparts in the second business layer.
            new CLS_gComproanteSAT_BAL().GetOrCreateDefaultFormatPrint();
            new Guardata.Core.BusinessLayer.CLS_gComprobanteBAL().GetOrCreateDefaultFormatPrint();
            CLS_ReciboSAT_BAL reciboSATBAL = new CLS_ReciboSAT_BAL();
            reciboSATBAL.GetOrCreateDefaultFormatPrint();
            new Guardata.Core.BusinessLayer.CLS_ReciboBAL().GetOrCreateDefaultFormatPrint();

            // One reports instance serves every CLS_Reports_BAL instance call here, including
            // GetOrCreateReporteAuditoria3 placed among the gMaestraBAL calls.
            CLS_Reports_BAL reportsBAL = new CLS_Reports_BAL();
            reportsBAL.getOrCreateReportProducts();
            reportsBAL.CreateProductsCube();
            reportsBAL.GetOrCreateResumenMensual();
            reportsBAL.GetOrCreateResumenAnual();
            reportsBAL.GetOrCreateResumenAnualPagos();
            reportsBAL.GetOrCreateResumenAnualPagos2();
            reportsBAL.GetOrCreateReporteAuditoria();
            reportsBAL.getOrCreateReportComparativoClient();
            reportsBAL.getOrCreateReportComparativoSupplier();
            reportsBAL.GetOrCreateUpdatePaymentId();
            reportsBAL.GetOrCreateReporteAuditoria2();
            reportsBAL.GetOrCreateResumenMensualCancelados();

            Guardata.Core.BusinessLayer.CLS_gMaestraBAL gMaestraBAL = new Guardata.Core.BusinessLayer.CLS_gMaestraBAL();
            gMaestraBAL.GetOrCreateGetGenericPayments(1);
            // These field-name objects are created once and passed to many calls; each call
            // receives only the ones its report needs.
            CLS_gMaestraSATFieldNames maestraFields = new CLS_gMaestraSATFieldNames();
            CLS_gComprobanteSATFieldNames comprobanteFields = new CLS_gComprobanteSATFieldNames();
            CLS_gComprobanteDetalleSATFieldNames detalleFields = new CLS_gComprobanteDetalleSATFieldNames();
            CLS_RecbioSATFieldNames reciboFields = new CLS_RecbioSATFieldNames();
            CLS_PagoSATFieldsName pagoFields = new CLS_PagoSATFieldsName();
            CLS_DoctoRelacionadoSATFieldsName doctoFields = new CLS_DoctoRelacionadoSATFieldsName();

            gMaestraBAL.GetOrCreateGetGenericRecibosDuplicados(1, maestraFields, comprobanteFields, reciboFields);
            gMaestraBAL.GetOrCreateGetGenericGetNominaExcel(1, maestraFields, comprobanteFields, reciboFields);
            // The payment and invoice-payment generic reports are each requested twice, once for
            // each payment subset code.
            gMaestraBAL.GetOrCreateGenericPagosProveedoresClientes(1, "btnComplementoPagos", maestraFields, pagoFields, doctoFields);
            gMaestraBAL.GetOrCreateGenericPagosProveedoresClientes(1, "btnComplementoPagoP", maestraFields, pagoFields, doctoFields);
            gMaestraBAL.GerCreateGenericComprobantes(1, maestraFields, comprobanteFields);
            reportsBAL.GetOrCreateReporteAuditoria3();
            gMaestraBAL.GetOrCreateGetReporteFacturasDetallado(1, maestraFields, comprobanteFields, detalleFields);
            gMaestraBAL.GetOrCreateGetReporteFacturasResumen(1, maestraFields, comprobanteFields);
            gMaestraBAL.GetOrCreateGetReporteGetVentasCliente_100(1, maestraFields, comprobanteFields);
            gMaestraBAL.GetOrCreateGetReporteGetComprasProveedor_100(1, maestraFields, comprobanteFields);
            gMaestraBAL.GetOrCreateGetReporteGetComprasProducto_100(1, maestraFields, comprobanteFields, detalleFields);
            gMaestraBAL.GetOrCreateGetReporteGetVentasProducto_100(1, maestraFields);
            gMaestraBAL.GetOrCreateGetReporteGetFacturasDuplicadas(1, maestraFields);
            gMaestraBAL.GetOrCreateGetReporteVentasAnualGeneric(1, maestraFields, comprobanteFields);
            gMaestraBAL.GetOrCreateGetReporteComprasAnualGeneric(1, maestraFields, comprobanteFields);
            gMaestraBAL.GetOrCreateReportVentasCliente8020Generic(1, maestraFields);
            gMaestraBAL.GetOrCreateReportComprasProveedores8020Generic(1, maestraFields, comprobanteFields);
            gMaestraBAL.GetOrCreateReportComprasProductos8020Generic(1, maestraFields, comprobanteFields, detalleFields);
            gMaestraBAL.GetOrCreateReportIngresosVsEgresosGeneric(1);
            gMaestraBAL.GetOrCreateReportVentasProducto8020Generic(1, maestraFields, detalleFields);
            gMaestraBAL.GetOrCreateReportProductsAnual2Generic(1, maestraFields, comprobanteFields, detalleFields);
            gMaestraBAL.GetCreateClientSupplierCube(1, maestraFields);
            gMaestraBAL.GetOrCreateReportDashBoardEmpresasVsSATAnual();
            gMaestraBAL.GetOrCreateGenericFacturasPagosProveedoresClientes(1, "btnComplementoPagos", maestraFields, pagoFields, doctoFields);
            gMaestraBAL.GetOrCreateGenericFacturasPagosProveedoresClientes(1, "btnComplementoPagoP", maestraFields, pagoFields, doctoFields);

            reportsBAL.GetOrCreateReporteAuditoriaFenreVik();
            reportsBAL.GetOrCreateReporteComprobantesDetalladoSAT();
            reportsBAL.GetOrCreateReporteAuditoriaNomina();
            reportsBAL.GetOrCreateReporteAuditoriaConImpuestos();
            reciboSATBAL.GetOrCreateReportReporteNominasImportadasSAT();

            CLS_PagoConciliado_BAL pagoConciliadoBAL = new CLS_PagoConciliado_BAL();
            pagoConciliadoBAL.GetOrCreateReportPagosERPConciliados();
            pagoConciliadoBAL.GetOrCreateReportPagosERPNoEmitidos();
            pagoConciliadoBAL.GetOrCreateReportPagosERPEstatusRFC();
            pagoConciliadoBAL.GetOrCreateReportFacturasERPNoEmitidosComplementarios();

            CLS_CuotaDiesel_BAL cuotaDieselBAL = new CLS_CuotaDiesel_BAL();
            CLS_CuotaAnualDiesel_BAL cuotaAnualDieselBAL = new CLS_CuotaAnualDiesel_BAL();
            cuotaDieselBAL.GetOrCreateReportCalculoDiesel();
            cuotaAnualDieselBAL.GetOrCreateReportCalculoDieselAnual();
            // Static call that CreateDashBoard repeats to obtain the report id for its Facturas
            // Multiempresas option.
            CLS_Reports_BAL.GetOrCreateReportedevoluciónIVASAT();

            CLS_CatalogoCuenta_BAL catalogoCuentaBAL = new CLS_CatalogoCuenta_BAL();
            catalogoCuentaBAL.GetOrCreateReportCatalogoCuenta();
            CLS_BalanzaComprobacion_BAL balanzaBAL = new CLS_BalanzaComprobacion_BAL();
            balanzaBAL.GetOrCreateReportBalanzaComprobacion();

            // Payroll generic reports come last, after the diesel, account catalogue and trial
            // balance reports.
            gMaestraBAL.GetOrCreateGetGenericGetNomina(1, maestraFields, comprobanteFields, reciboFields);
            gMaestraBAL.GetOrCreateGetGenericGetNominaExcelRFC(1, maestraFields, comprobanteFields, reciboFields);
        }

        private void createDefaulCatalogs()
        {
            CLS_DashboardDefaultBAL objcatalogo = new CLS_DashboardDefaultBAL();
            CLS_CuotaAnualDiesel_BAL cuotaAnual = new CLS_CuotaAnualDiesel_BAL();
        }

        /// <summary>
        /// Verifies the stored procedures that the receipt, report, ERP payment, reconciled payment
        /// and SAT maestra classes depend on; it runs after CreateDefaultReports and before
        /// CreateDefaultFunctions, with no catch of its own.
        /// </summary>
        private void CreateMenuOptions()
        {
            CLS_ReciboSAT_BAL objReciboSAT_BAL = new CLS_ReciboSAT_BAL();
            objReciboSAT_BAL.VerifyDefaultStored();

            Guardata.Core.BusinessLayer.CLS_ReciboBAL objReciboBAL = new Guardata.Core.BusinessLayer.CLS_ReciboBAL();
            objReciboBAL.VerifyDefaultStored();

            CLS_Reports_BAL objReportBAL = new CLS_Reports_BAL();
            objReportBAL.VerifyDefaultProcedures();

            CLS_PagosERP_BAL objPagosERP = new CLS_PagosERP_BAL();
            objPagosERP.VerifyDefaultStored();
            objPagosERP.VerifyStoredProcedureComparativa();
            objPagosERP.VerifyStoredProcedurePagosSAT();
            objPagosERP.VerifyStoredProcedurePagosERPNoEmitidos();
            objPagosERP.VerifyStoredProcedureFacturasNoEmitidosComplementarios();
            objPagosERP.VerifyStoredProcedureResumidoAnualPagos();
            objPagosERP.VerifyStoredProcedureERPPagosEjecutivo();

            CLS_PagoConciliado_BAL objPagoConciliado = new CLS_PagoConciliado_BAL();
            objPagoConciliado.VerifyStoredProcedureConciliacionPagosSAT();
            objPagoConciliado.VerifyStoredProcedureConciliacionPagosParcialidadSAT();
            objPagoConciliado.verifyDefaultStoredProcedures();

            CLS_gMaestraSAT_BAL gMaestraSAT = new CLS_gMaestraSAT_BAL();
            gMaestraSAT.VerifyStoredProcedureComprobantesSAT();
        }

        /// <summary>
        /// Verifies the default database functions of the second layer's receipt and maestra
        /// classes.
        /// </summary>
        private void CreateDefaultFunctions()
        {
            Guardata.Core.BusinessLayer.CLS_ReciboBAL objReciboBAL = new Guardata.Core.BusinessLayer.CLS_ReciboBAL();
            objReciboBAL.VerifyDefaultFunctions();

            Guardata.Core.BusinessLayer.CLS_gMaestraBAL objCLS_gMaestraBAL = new Guardata.Core.BusinessLayer.CLS_gMaestraBAL();
            objCLS_gMaestraBAL.VerifyDefaultFunctions();
        }

        private void update3852()
        {
            try
            {
                SqlHelper.ExecuteDatatable(Properties.Resources.script_gMaestraSAT_NUM_DOCs, PROCNASA.GLOBAL.CONFIG.CONN_STRING_BOOK, 3600);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores MainAssemblyPathValue as a DWORD under the current user's registry key, in a
        /// value named after GetAssemblyName with ExecutablePath appended; returns true, and a
        /// registry error propagates to the caller.
        /// </summary>
        private bool UpdateExecutingMainAssemblyPath()
        {
            // Opened writable, as the second argument true asks, because SetValue follows; null
            // means the key does not exist yet.
            RegistryKey oRegistryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\LORVAVEX\MinetraMenu", true);
            if (oRegistryKey == null)
            {
                // CreateSubKey makes any missing keys along the path and returns the key writable.
                oRegistryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\LORVAVEX\MinetraMenu");
            }

            // RegistryValueKind.DWord needs a value convertible to a 32-bit integer; otherwise
            // SetValue throws.
            oRegistryKey.SetValue(String.Format("{0}ExecutablePath", GetAssemblyName()),
                                  MainAssemblyPathValue, RegistryValueKind.DWord);
            // Close releases the key handle; it is not reached if SetValue throws.
            oRegistryKey.Close();
            return true;
        }

        /// <summary>
        /// Creates database indexes on the SAT comprobante, receipt, maestra and product tables,
        /// updating the wait form text between steps. Every description change is guarded by null
        /// and visibility checks, and the finally block closes the wait form whether or not an
        /// index step throws.
        /// </summary>
        private void CreateIndexes()
        {
            try
            {
                // Called while a wait form from ExecuteAssemblyBookStructure may already be open;
                // with the last argument false ShowForm does not throw in that case.
                SplashScreenManager.ShowForm(new Form(), typeof(WaitForm1), true, true, false);
                if (SplashScreenManager.Default != null)
                {
                    // If the form exists but is hidden it is shown again before the first
                    // description is set.
                    if (!SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.ShowWaitForm();
                    SplashScreenManager.Default.SetWaitFormDescription("Creando   IdgMaestra Index ...");
                }
                CLS_gComproanteSAT_BAL objc = new CLS_gComproanteSAT_BAL();
                objc.CreateIdgMaestraIndex();
                if (SplashScreenManager.Default != null)
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Creando   CFDI Related Index ...");
                }
                // The related-CFDI index is created on the same comprobante instance right after
                // the IdgMaestra index.
                objc.CreateIndexComprobanteCFDIRelacionado();
                CLS_ReciboSAT_BAL objr = new CLS_ReciboSAT_BAL();
                objr.CreateIdComprobanteIndex();
                objr.CreateClaveNominaIndex();
                CLS_gMaestraSAT_BAL objgm = new CLS_gMaestraSAT_BAL();
                LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.DefaultBooks.CLS_ProductBAL objp = new LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.DefaultBooks.CLS_ProductBAL();
                // The two receipt indexes and this one run under the CFDI-related text, since no
                // new description is set for them.
                objgm.CreateAnioMesOrigenIndex();
                if (SplashScreenManager.Default != null)
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Creando  índice de ResumenAnual ...");
                }
                objgm.CreateResumenAnualIndex();
                if (SplashScreenManager.Default != null)
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Creando índice de Comprobantes Importados ...");
                }
                objgm.CreateComprobantesImportadosIndex();
                if (SplashScreenManager.Default != null)
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Creando índice de Comprobantes Con Pago ...");
                }
                objgm.CreateComprobantesConPagoIndex();
                if (SplashScreenManager.Default != null)
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.SetWaitFormDescription("Creando índices en tabla Productos...");
                }
                // The product indexes take CONFIG.CONN_STRING_BOOK as an explicit argument.
                objp.CreateIndexProductosNUM_DOCAndClave(CONFIG.CONN_STRING_BOOK);
            }
            catch (Exception oException)
            {
                throw oException;
            }
            finally
            {
                // Closing in finally means the wait form is gone after this method on success too;
                // later description changes in the caller check IsSplashFormVisible first.
                if (SplashScreenManager.Default != null)
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                        SplashScreenManager.Default.CloseWaitForm();
                }
            }
        }

        /// <summary>
        /// Finds or builds the task list with a fixed code that backs the dynamic menu, makes sure
        /// it holds the client's start option when that qualifies and a default CFDI_Tablita item,
        /// and returns its Id. It saves only when the list is new or an item was added, so repeated
        /// calls with nothing to add return the stored Id.
        /// </summary>
        private int dynamicMenu()
        {
            int menuid;
            try
            {
                CLS_TaskItemInfo CurrentIteminfo = null;
                CLS_TaskList TaskListBAL = new CLS_TaskList();
                CLS_MenuOptionInfo convertMenu = null;
                List<CLS_TaskListInfo> list = null;
                bool isDiferent = false;

                CLS_TaskListInfo oTaskListFoundInfo;
                int startOptionId;

                oTaskListFoundInfo = new CLS_TaskListInfo { Code = "TL_TEMP_MENU_CFDL_GPRO_SAT_CTRL_040" };

                // FindBy is given only the code; when several lists match, the first one is used.
                list = TaskListBAL.FindBy(oTaskListFoundInfo);

                // When none is found the fresh instance is kept and filled below, and the default
                // item added to it forces a save at the end.
                if (list != null && list.Count > 0)
                    TaskListBAL = new CLS_TaskList(list[0].Id);

                // A loaded list can have a null detail list; replacing it with an empty one lets
                // the Find calls below run.
                if (TaskListBAL.ListDetail == null)
                    TaskListBAL.ListDetail = new List<CLS_TaskItemInfo>();

                // Code, name, description and silent mode are reassigned on every call, even for a
                // loaded list; these changes alone do not trigger a save, since only added items
                // set isDiferent.
                TaskListBAL.Code = oTaskListFoundInfo.Code;
                TaskListBAL.Name = "Menu dinámico de Pólizas";
                TaskListBAL.Description = "Agrega de forma dinámica los menús del sistema a la listas de tareas, para que se habiliten como iconos";
                TaskListBAL.IsSilenceMode = true;

                CLS_OptionType objCLS_OptionType;
                int CurrentId;

                isDiferent = false;

                // The client configuration's start option id; zero or less skips the start-option
                // item.
                startOptionId = new CLS_ClientConfiguration().GetOptionType();

                objCLS_OptionType = new CLS_OptionType();
                // Type id of CFDI_Tablita, used both to decide which fields of the start option
                // become parameter and description and as the type of the default item.
                CurrentId = objCLS_OptionType.GetId("CFDI_Tablita");

                if (startOptionId > 0)
                {
                    CurrentIteminfo = new CLS_TaskItemInfo();
                    // The menu option referenced by the start id; its fields fill a new task item.
                    convertMenu = new CLS_MENU_FILE().GetMenuOption(startOptionId);

                    CurrentIteminfo = new CLS_TaskItemInfo();
                    CurrentIteminfo.ItemTypeId = convertMenu.ItemType;
                    // For a CFDI_Tablita option the item takes Parameters and FileFullPath; for
                    // other types it takes LongDescription and ShortDescription. A Tablita option
                    // with parameters X and path P becomes an item with ItemParam X and
                    // ItemDescription P.
                    CurrentIteminfo.ItemParam = CurrentIteminfo.ItemTypeId == CurrentId ? convertMenu.Parameters : convertMenu.LongDescription;
                    CurrentIteminfo.ItemDescription = CurrentIteminfo.ItemTypeId == CurrentId ? convertMenu.FileFullPath : convertMenu.ShortDescription;

                    int SmartTableProgramCode = objCLS_OptionType.GetId("CFDI_SmartTable");

                    // The start item is added only if its description is not this list's name, its
                    // parameter is not this list's Id, its type is not CFDI_SmartTable, and no
                    // item of the same type exists; these tests keep out the dynamic menu option
                    // itself, which CreateDashBoard gives this list's name as caption and
                    // CFDI_SmartTable as type.
                    if (CurrentIteminfo.ItemDescription.Trim() != TaskListBAL.Name.Trim()
                        && CurrentIteminfo.ItemParam.Trim() != TaskListBAL.Id.ToString() &&
                        CurrentIteminfo.ItemTypeId != SmartTableProgramCode
                             && TaskListBAL.ListDetail.Find(c => c.ItemTypeId == CurrentIteminfo.ItemTypeId) == null
                        )
                    {
                        TaskListBAL.ListDetail.Add(CurrentIteminfo);
                        isDiferent = true;
                    }
                }

                // The default item is of type CFDI_Tablita with component parameters and
                // description CFDI_Pólizas.
                CurrentIteminfo = new CLS_TaskItemInfo
                                    {
                                        ItemTypeId = CurrentId,
                                        ItemParam =
                                            "Source=0;Type=0;ProcessType=Component;Parameters=idConfiguration=0",
                                        ItemDescription = "CFDI_Pólizas",
                                    };

                // Items are unique by type, so if the start option was itself a CFDI_Tablita item
                // it occupies that slot and this default item is not added.
                if (TaskListBAL.ListDetail.Find(c => c.ItemTypeId == CurrentIteminfo.ItemTypeId) == null)
                {
                    TaskListBAL.ListDetail.Add(CurrentIteminfo);
                    isDiferent = true;
                }

                // An existing list with no new items returns its stored Id without saving; a new
                // list or any added item triggers SaveTaskList, whose return value becomes the id.
                menuid = TaskListBAL.Id > 0 && !isDiferent ?
                    TaskListBAL.Id : TaskListBAL.SaveTaskList();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error al volver a hacer lista de tareas dinamico: {0}", ex.Message));
            }
            return menuid;
        }

        /// <summary>
        /// Points the client configuration's OptionTypeId at the dynamic menu option: it searches
        /// CFDI_SmartTable options whose short description is the dynamic menu caption and whose
        /// long description is the task list Id from dynamicMenu, and saves only when the first
        /// match's MenuId differs.
        /// </summary>
        private void update45()
        {
            try
            {
                List<CLS_MenuOptionInfo> Options = null;
                CLS_EstuderConfigurationInfo cc;
                CLS_ClientConfiguration config;
                int smartTableTypeId = new CLS_OptionType().GetId("CFDI_SmartTable");
                CLS_MENU_FILE menuFile = new CLS_MENU_FILE();
                CLS_MenuOptionInfo filter = new CLS_MenuOptionInfo()
                {
                    ItemType = smartTableTypeId,
                    ShortDescription = "Menu dinámico de Pólizas",
                    LongDescription = dynamicMenu().ToString()
                };
                Options = new List<CLS_MenuOptionInfo>();
                // FindBy's result replaces the empty list created just above, so Options may be
                // null, which the check below handles.
                Options = menuFile.FindBy(filter, false);
                config = new CLS_ClientConfiguration();
                cc = config.GetConfig();
                // With no matching option nothing changes; with several, only the first is used.
                if (Options != null && Options.Count > 0)
                {
                    // Saving is skipped when the Id already matches, so repeated runs do not
                    // rewrite the configuration.
                    if (cc.OptionTypeId != Options[0].MenuId)
                    {
                        cc.OptionTypeId = Options[0].MenuId;
                        config.Save(cc);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error al modificar id del botón de inicio de acción de menú: {0}", ex.Message));
            }
        }

        #region MenuOption

        /// <summary>
        /// All four helpers follow one rule: if Menus holds any item with the same caption, that
        /// item's Id is returned and nothing is created, whatever its parent; otherwise the call
        /// goes to CLS_MENU. A null Menus list means every call creates.
        /// </summary>
        public int CreateMenuItem(CLS_MENU MenuBAL, List<CLS_MenuInfo> Menus, CLS_MenuInfo MenuConfig, CLS_MenuOptionInfo OptionConfig)
        {
            if (Menus != null)
            {
                // Matching uses MenuConfig.Caption with exact, case-sensitive string equality, so
                // a caption differing by a trailing space or an accent leads to a new item.
                CLS_MenuInfo foundItem = Menus.Find(x => x.Caption == MenuConfig.Caption);
                if (foundItem != null) return foundItem.Id;
            }
            return MenuBAL.CreateMenuItem(MenuConfig, OptionConfig);
        }

        /// <summary>
        /// Used for the group items in CreateDashBoard; the found or created Id becomes the parent
        /// of the next level.
        /// </summary>
        public int CreateMenuItem(CLS_MENU MenuBAL, List<CLS_MenuInfo> Menus, int ParentId, string Caption, string Description, string ProgramCode)
        {
            if (Menus != null)
            {
                CLS_MenuInfo foundItem = Menus.Find(x => x.Caption == Caption);
                if (foundItem != null) return foundItem.Id;
            }
            return MenuBAL.CreateMenuItem(ParentId, Caption, Description, ProgramCode);
        }

        /// <summary>
        /// Integer-option overload used for the report option and the dynamic menu option;
        /// String.Empty fills the last argument of CLS_MENU.CreateMenuOption.
        /// </summary>
        public int CreateMenuOption(CLS_MENU MenuBAL, List<CLS_MenuInfo> Menus, int ParentId, string Caption, string Description, string OptionType, int OptionId, byte[] Icon, string UrlDocumentation, string ProgramCode)
        {
            if (Menus != null)
            {
                CLS_MenuInfo foundItem = Menus.Find(x => x.Caption == Caption);
                if (foundItem != null) return foundItem.Id;
            }
            return MenuBAL.CreateMenuOption(ParentId, Caption, Description, OptionType, OptionId, Icon, UrlDocumentation, ProgramCode, String.Empty);
        }

        /// <summary>
        /// Path-and-parameters overload used by most dashboard options; the caption check runs only
        /// after the caller has evaluated every argument, including the icon conversion.
        /// </summary>
        public int CreateMenuOption(CLS_MENU MenuBAL, List<CLS_MenuInfo> Menus, int ParentId, string Caption, string Description, string OptionType, string AssemblyPath, string Parameters, byte[] Icon, string UrlDocumentacion, string ProgramCode)
        {
            if (Menus != null)
            {
                CLS_MenuInfo foundItem = Menus.Find(x => x.Caption == Caption);
                if (foundItem != null) return foundItem.Id;
            }
            return MenuBAL.CreateMenuOption(ParentId, Caption, Description, OptionType, AssemblyPath, Parameters, Icon, UrlDocumentacion, ProgramCode, String.Empty);
        }
        #endregion

        /// <summary>
        /// Ensures a chain of four linked objects for the supplier report button: a query report
        /// over the header and supplier tables, a read-only subset sourced from that report, a
        /// stored procedure with one parameter, and a button that runs the procedure and shows the
        /// subset. Each step reuses an object found by name or code, builds one only when absent,
        /// and passes its Id to the next step.
        /// </summary>
        private void CreateSupplierReportButton()
        {
            CLS_MAESTRA maestra = new CLS_MAESTRA();
            CLS_SubsetInfo subsetInfo;
            LORVAVEX.MINETRA.CoreFoundation.eBOOK.EntityObjects.InternalBooks.CLS_ButtonInfo buttonInfo;
            CLS_ReportInfo reportInfo;
            CLS_ProceduresDbInfo procedureInfo;
            int procedureId;
            CLS_ProceduresDbBAL proceduresBAL;
            int reportId, subsetId;
            // Physical table names are resolved at run time from the book names and spliced into
            // the report and procedure text below.
            string headerTable = maestra.GetHeaderTableName(HeaderBookName);
            string supplierTable = maestra.GetHeaderTableName("Proveedores");
            reportId = 0;
            string reportName = SupplierReportName;
            CLS_ReportBAL reportBAL = new CLS_ReportBAL();
            reportInfo = new CLS_ReportInfo();
            // The new CLS_ReportInfo above is replaced by this lookup; null means no report with
            // this name exists.
            reportInfo = reportBAL.GetReport(reportName);
            if (reportInfo == null)
            {
                // The query is concatenated from fragments around the two table names; an existing
                // report keeps its stored SQL even if the table names have changed since.
                string reportSql = SupplierReportSelect + headerTable + SupplierReportJoin + supplierTable + SupplierReportWhere;
                reportInfo = new CLS_ReportInfo();
                reportInfo.Name = reportName;
                reportInfo.Description = SupplierReportDescription;
                reportInfo.ReportType = CLS_ReportInfo.eReportType.Query;
                reportInfo.SQLStatement = reportSql;
                reportBAL.Save(reportInfo, null);
                // If Save does not set a positive Id, reportId stays 0 and the subset created next
                // gets SourceId 0.
                if (reportInfo.Id > 0)
                {
                    reportId = reportInfo.Id;
                }
            }
            else
            {
                reportId = reportInfo.Id;
            }

            subsetId = 0;
            string subsetCode = SupplierSubsetCode;
            CLS_SubSet subsetBAL = new CLS_SubSet();
            subsetInfo = subsetBAL.GetSubSetConfiguration(subsetCode);
            if (subsetInfo == null)
            {
                // The subset is read-only with editing and new rows disabled, the e-mail button
                // hidden and the Excel and preview buttons shown.
                subsetInfo = new CLS_SubsetInfo();
                subsetInfo.AllowEdit = false;
                subsetInfo.AllowNew = false;
                subsetInfo.ReadOnly = true;
                subsetInfo.Code = subsetCode;
                subsetInfo.DisplayEmailButton = false;
                subsetInfo.DisplayExcelButton = true;
                subsetInfo.DisplayPreviewButton = true;
                // Links the subset to the report resolved above through SourceId and the Report
                // source type.
                subsetInfo.SourceId = reportId;
                subsetInfo.SourceType = CLS_SubsetInfo.eSubSetSourceType.Report;
                subsetInfo.Title = SupplierSubsetTitle;
                subsetId = subsetBAL.Save(subsetInfo);
            }
            else
            {
                subsetId = subsetInfo.Id;
            }

            procedureId = 0;
            string procedureName = SupplierProcedureName;
            proceduresBAL = new CLS_ProceduresDbBAL();
            // Looked up by procedure name; when found, its Id is reused and no parameter is added.
            procedureInfo = proceduresBAL.GetEntityObjectsByName(procedureName);
            CLS_ProgramParametersBAL parametersBAL = new CLS_ProgramParametersBAL();
            if (procedureInfo == null)
            {
                // The supplier table name appears twice in the procedure text, once after the join
                // fragment and once between the third and fourth body fragments, while the header
                // table appears once.
                string procedureSql = SupplierProcedureHeader + headerTable + SupplierReportJoin + supplierTable + SupplierProcedureBody1
                    + SupplierProcedureBody2
                    + SupplierProcedureBody3 + supplierTable + SupplierProcedureBody4
                    + SupplierProcedureBody5
                    + SupplierProcedureBody6
                    + SupplierProcedureBody7
                    + SupplierProcedureFooter;
                procedureInfo = new CLS_ProceduresDbInfo();
                procedureInfo.Code = SupplierProcedureCode;
                procedureInfo.Description = SupplierProcedureDescription;
                procedureInfo.Name = procedureName;
                procedureInfo.StoredProcedure = procedureSql;
                procedureId = proceduresBAL.Save(procedureInfo);
                // The parameter is saved only when the procedure got a positive Id; otherwise
                // procedureId keeps the value Save returned and the button below stores it as
                // text.
                if (procedureId > 0)
                {
                    int parameterId = 0;
                    // The single parameter is optional, read-only and tied to no environment
                    // variable; its name, type, comparator and default come from constants.
                    parameterId = parametersBAL.Save(new CLS_ProgramParametersInfo()
                    {
                        ProcedureId = procedureId,
                        Name = SupplierParameterName,
                        Description = SupplierParameterDescription,
                        FieldType = SupplierParameterFieldType,
                        Comparator = SupplierParameterComparator,
                        DefaultValue = SupplierParameterDefault,
                        Type = SupplierParameterType,
                        EnvironmentVariable = 0,
                        Mandatory = false,
                        Read_Only = true
                    });
                    // The procedure is reloaded by Id after the parameter is saved, and the
                    // reloaded object is what UpdateBaseStoredProcedure receives.
                    procedureInfo = proceduresBAL.GetEntityObjects(procedureId);
                    parametersBAL.GetEntityObjectsList(parameterId);
                    proceduresBAL.UpdateBaseStoredProcedure(procedureInfo);
                }
            }
            else
            {
                procedureId = procedureInfo.Id;
            }

            // Program and section names are enum member names turned into strings; together with
            // the prompt they identify the button for the lookup.
            string programName = LORVAVEX.MINETRA.CoreFoundation.eBOOK.EntityObjects.InternalBooks.CLS_ButtonInfo.eProgramName.AuditaNET.ToString();
            string sectionName = LORVAVEX.MINETRA.CoreFoundation.eBOOK.EntityObjects.InternalBooks.CLS_ButtonInfo.eSectionProgramName.Proveedores.ToString();
            string prompt = SupplierButtonPrompt;
            CLS_Button buttonBAL = new CLS_Button();
            buttonInfo = buttonBAL.GetEntityObject(programName, sectionName, prompt);
            // Only a missing button is created; an existing one keeps its stored procedure and
            // subset ids, even if those objects were built anew with new Ids above.
            if (buttonInfo == null)
            {
                buttonInfo = new LORVAVEX.MINETRA.CoreFoundation.eBOOK.EntityObjects.InternalBooks.CLS_ButtonInfo();
                buttonInfo.ProgramName = programName;
                buttonInfo.ProgramSectionName = sectionName;
                buttonInfo.Prompt = prompt;
                buttonInfo.Description = SupplierButtonDescription;
                buttonInfo.ProcessType = LORVAVEX.MINETRA.CoreFoundation.eBOOK.EntityObjects.InternalBooks.CLS_ButtonInfo.eType.StoredProcedure;
                buttonInfo.MinetraOptionType = CLS_OptionTypeInfo.eMinetraElement.StoredProcedure;
                buttonInfo.UpdateAfterExecution = true;
                buttonInfo.Enabled = true;
                // OptionTypeId holds the procedure Id as a string and IdConfiguracion holds the
                // subset Id, linking the button to the earlier objects.
                buttonInfo.OptionTypeId = procedureId.ToString();
                buttonInfo.IdConfiguracion = subsetId;
                buttonInfo.Id = buttonBAL.Save(buttonInfo);
            }
        }
    }
}
