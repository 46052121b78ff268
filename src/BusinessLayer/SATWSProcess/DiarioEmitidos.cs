/*
 * Pairs an RFC with one day on which the SAT and local emitted counts differ; these days are the
 * input for grouping into request ranges.
 */
using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public class DiarioEmitidos
    {
        public DiarioEmitidos(string RFC, DateTime FechaEmision)
        {
            this.RFCEmitido = RFC;
            this.FechaEmision = FechaEmision;

        }
        public string RFCEmitido { get; set; }
        public DateTime FechaEmision { get; set; }
    }
}
