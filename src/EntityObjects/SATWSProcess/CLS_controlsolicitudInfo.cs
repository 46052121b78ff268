using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess
{
    /// <summary>
    /// Un renglón de la bitácora de control: la acción ejecutada sobre una solicitud, el estatus antes (estatusA) y
    /// después (estatusN), el código y el número de intentos.
    /// </summary>
    public class CLS_controlsolicitudInfo
    {
        /// <summary>Identificador del renglón; 0 mientras no se ha guardado.</summary>
        public int Id { get; set; }
        public string idsolicitud { get; set; }
        public int idSolicitudUsuario { get; set; }
        public CLS_AccionInfo.Acciones accion { get; set; }
        public CLS_EstatusInfo.valEstatus estatusA { get; set; }
        public CLS_EstatusInfo.valEstatus estatusN { get; set; }
        public string resultado { get; set; }
        public DateTime Fecha { get; set; }
        public int intentos { get; set; }
        public int encola { get; set; }
        public string codigo { get; set; }
        public string mensaje { get; set; }
    }
}
