using System;
using System.Collections;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    /// <summary>
    /// Rutas de las solicitudes (tabla SATWSRutaSolicitud): la acción que sigue a cada estatus.
    /// </summary>
    public class CLS_rutasolicitudesBAL
    {
        /// <param name="ConnectionString">Cadena de conexión de la base del proyecto; vacía toma la del sistema.</param>
        public CLS_rutasolicitudesBAL(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; set; }

        private string Conexion
        {
            get { return string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString; }
        }

        /// <summary>La acción que corresponde al estatus; Ninguna si el estatus no tiene ruta.</summary>
        public CLS_AccionInfo.Acciones getNextStep(CLS_EstatusInfo.valEstatus estatusActual)
        {
            object accion = SqlHelper.ExecuteScalar("SELECT Accion FROM SATWSRutaSolicitud WHERE Estatus = @Estatus",
                new Hashtable { { "@Estatus", estatusActual.ToString() } }, Conexion);
            if (accion == null)
            {
                return CLS_AccionInfo.Acciones.Ninguna;
            }
            return (CLS_AccionInfo.Acciones)Enum.Parse(typeof(CLS_AccionInfo.Acciones), Convert.ToString(accion).Trim());
        }
    }
}
