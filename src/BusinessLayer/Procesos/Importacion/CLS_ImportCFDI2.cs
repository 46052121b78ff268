using System;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Procesos.Importacion
{
    /// <summary>
    /// Importación manual de una carpeta de CFDI (comando -pxm) en la base del proyecto activo
    /// (GLOBAL.CONFIG.SystemConnectionString), con CLS_ImportarCFDISATv2.
    /// </summary>
    public class CLS_ImportCFDI2
    {
        /// <param name="id">Identificador del cliente que pidió la importación.</param>
        public CLS_ImportCFDI2(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        /// <summary>Importa los *.xml de la carpeta; un error de la importación se lanza como excepción.</summary>
        public void Start(CLS_SolicitudInfo solicitud, string folder)
        {
            string mensaje = new CLS_ImportarCFDISATv2().StartImport(solicitud, folder);
            if (!string.IsNullOrEmpty(mensaje))
            {
                throw new Exception(mensaje);
            }
        }
    }
}
