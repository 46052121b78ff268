/*
 * Specializes the general foreign-trade business class for the SAT variant. The constructor plugs
 * in the SAT data-access object, and the overridden properties hand the base class fixed book
 * names and SAT-specific field-name objects. No method logic lives here: the class only supplies
 * configuration through overrides, so its behavior comes from what the base class does with these
 * values.
 */
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.Complementos.ComercioExterior;
using System.Windows.Forms;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.Complementos.ComercioExterior;


namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Complementos.ComercioExterior
{
    /// <summary>
    /// Summary description for CLS_ComercioExteriorSAT_BAL.
    /// </summary>
    public class CLS_ComercioExteriorSAT_BAL : CLS_gComercioExteriorBAL
    {
        //Constructor
        public CLS_ComercioExteriorSAT_BAL()
        {
            // Replaces the inherited data-access object with the SAT implementation. Every
            // instance built through this constructor has it set before any inherited member can
            // use it.
            _ComercioExteriorDAO = new CLS_gComercioExteriorSAT_DAL();           
        }

        #region <<< Referencias >>>

        /// <summary>
        /// Each field-name object is created once per instance, when the instance is created. The
        /// matching FieldName property returns that same object on every read, so callers share one
        /// object rather than getting a fresh copy.
        /// </summary>
        private CLS_ComercioExteriorSATFieldNames oComercioExteriorSATFN = new CLS_ComercioExteriorSATFieldNames();
        private CLS_MercanciaSATFieldNames oMercanciaSATFN = new CLS_MercanciaSATFieldNames();
        private CLS_DescripcionEspecificaSATFieldNames oDescripcionEspecificaSATFN = new CLS_DescripcionEspecificaSATFieldNames();
        private CLS_EmisorSATFieldNames oEmisorSATFN = new CLS_EmisorSATFieldNames();
        private CLS_PropietarioSATFieldNames oPropietarioSATFN = new CLS_PropietarioSATFieldNames();
        private CLS_ReceptorSATFieldNames oReceptorSATFN = new CLS_ReceptorSATFieldNames();
        private CLS_DestinatarioSATFieldNames oDestinatarioSATFN = new CLS_DestinatarioSATFieldNames();
        private CLS_DomicilioEmisorSATFieldNames oDomicilioEmisorSATFN = new CLS_DomicilioEmisorSATFieldNames();
        private CLS_DomicilioReceptorSATFieldNames oDomicilioReceptorSATFN = new CLS_DomicilioReceptorSATFieldNames();
        private CLS_DomicilioDestinatarioSATFieldNames oDomicilioDestinatarioSATFN = new CLS_DomicilioDestinatarioSATFieldNames();

        #endregion
        #region <<< Propiedades >>>

        /// <summary>
        /// BookName, BookName2 and BookName3 return constant strings for the foreign-trade,
        /// merchandise and specific-description entities. They match the first three field-name
        /// objects, in the same order.
        /// </summary>
        public override string BookName
        {
            get { return "ComercioExteriorSAT"; } 
        }

        public override string BookName2
        {
            get { return "MercanciaSAT"; }
        }

        public override string BookName3
        {
            get { return "DescripcionEspecificaSAT"; }
        }

        /// <summary>
        /// The SAT field-name object is returned through the general base type. This compiles only
        /// because the SAT class converts implicitly to CLS_ComercioExteriorInfo.FieldNames, and
        /// the same holds for FieldName2 through FieldName10.
        /// </summary>
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_ComercioExteriorInfo.FieldNames FieldName
        {
            get { return this.oComercioExteriorSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_Mercancia.FieldNames FieldName2
        {
            get { return this.oMercanciaSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_DescripcionEspecifica.FieldNames FieldName3
        {
            get { return this.oDescripcionEspecificaSATFN; }
        }
        /// <summary>
        /// FieldName4 through FieldName10 cover the parties (emisor, propietario, receptor,
        /// destinatario) and then the three domicilio entities, each returning its own field above.
        /// </summary>
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_Emisor.FieldNames FieldName4
        {
            get { return this.oEmisorSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_Propietario.FieldNames FieldName5
        {
            get { return this.oPropietarioSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_Receptor.FieldNames FieldName6
        {
            get { return this.oReceptorSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_Destinatario.FieldNames FieldName7
        {
            get { return this.oDestinatarioSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_DomicilioEmisor.FieldNames FieldName8
        {
            get { return this.oDomicilioEmisorSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_DomicilioReceptor.FieldNames FieldName9
        {
            get { return this.oDomicilioReceptorSATFN; }
        }
        public override LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects.Complementos.CLS_DomicilioDestinatario .FieldNames FieldName10
        {
            get { return this.oDomicilioDestinatarioSATFN; }
        }
        /// <summary>
        /// Modulo is read from the project's resource string ProgramName, not hard-coded, so
        /// changing that resource changes the value this class reports.
        /// </summary>
        public override string Modulo
        {
            get { return Properties.Resources.ProgramName; }
        }

        #endregion
    }
}
