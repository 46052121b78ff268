/*
 * Pairs an RFC with one day on which the SAT and local received counts differ; these days are the
 * input for grouping into request ranges.
 */
using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public class DiarioRecibidos
    {
        public DiarioRecibidos(string RFC, DateTime FechaRecibido)
        {
            RFCRecibido = RFC;
            this.FechaRecibido = FechaRecibido;
        }

        public string RFCRecibido { get; set; }
        public DateTime FechaRecibido { get; set; }
    }
}
