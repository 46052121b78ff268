using System;
using System.Data;
using System.IO;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CFDIProcess;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.CFDIProcess
{
    /// <summary>
    /// La e.firma (FIEL) de la empresa, guardada en la tabla Fiel: certificado (.cer), llave privada (.key, cifrada con su
    /// contraseña) y contraseña.
    /// </summary>
    public class CLS_FIEL_BAL
    {
        private const string sqlGetFiel = "SELECT Id, Rfc, Certificado, LlavePrivada, Password FROM Fiel ORDER BY Id DESC";

        /// <summary>
        /// Sin cadena de conexión: usa la que el motor fija en CLS_SATWSProcess.ConnectionString para la empresa en curso o,
        /// si está vacía, la del sistema (GLOBAL.CONFIG.SystemConnectionString).
        /// </summary>
        public CLS_FIEL_BAL() : this(string.Empty)
        {
        }

        public CLS_FIEL_BAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// La e.firma de la empresa como PFX protegido con la contraseña de la llave; null si no hay e.firma guardada.
        /// </summary>
        public CLS_PfxInfo GetPfx()
        {
            DataTable dt = SqlHelper.ExecuteDatatable(sqlGetFiel, CLS_SATWSProcess.GetConnectionString(ConnectionString));
            if (dt.Rows.Count == 0)
            {
                return null;
            }

            DataRow dr = dt.Rows[0];
            string rfc = Convert.ToString(dr["Rfc"]).Trim();
            string password = Convert.ToString(dr["Password"]);
            byte[] pfx = CLS_SATWSProcess.CerKey2Pfx(Convert.FromBase64String(Convert.ToString(dr["Certificado"])),
                Convert.FromBase64String(Convert.ToString(dr["LlavePrivada"])), password);
            if (pfx == null)
            {
                throw new Exception(string.Format("No se pudo generar el PFX de la e.firma de {0}: el certificado, la llave o la contraseña no son válidos.", rfc));
            }

            return new CLS_PfxInfo
            {
                Rfc = rfc,
                Pfx = pfx,
                Password = password,
                PfxFilePath = Path.Combine(Path.GetTempPath(), "AuditaNET", string.Format("FIEL_{0}.pfx", rfc))
            };
        }
    }
}
