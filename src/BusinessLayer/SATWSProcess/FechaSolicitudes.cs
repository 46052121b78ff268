/*
 * Holds one request range, stretching its end to the last second of the final day and dropping
 * fractional seconds from both ends.
 */
using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public class FechaSolicitudes
    {
        public FechaSolicitudes(DateTime FechaI, DateTime FechaF, string RfcReceptor)
        {
            // The "s" format round trip keeps date and time to the whole second and drops any
            // fractional part.
            FechaInicial = Convert.ToDateTime(FechaI.ToString("s"));
            // The end becomes FechaF plus one day minus one second: FechaF at 00:00:00 gives
            // 23:59:59 of the same day, while FechaF at 10:30 gives 10:29:59 of the next day.
            DateTime Interno = FechaF.AddDays(1);
            Interno = Interno.AddSeconds(-1);
            FechaFinal = Convert.ToDateTime(Interno.ToString("s"));
            // Empty for emitted ranges in CLS_VerificacionCFDIBAL, which uses this to tell emitted
            // from received requests.
            this.RfcReceptor = RfcReceptor;
        }

        public DateTime FechaInicial { get; set; }
        public DateTime FechaFinal { get; set; }
        public string RfcReceptor { get; set; }
    }
}
