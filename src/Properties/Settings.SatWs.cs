using System.Configuration;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>Dirección del servicio SolicitaDescargaService del SAT al que se envía la solicitud armada a mano.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("https://cfdidescargamasiva.clouda.sat.gob.mx/SolicitaDescargaService.svc")]
        public string SolicitaDescargaServiceUrl
        {
            get { return (string)this["SolicitaDescargaServiceUrl"]; }
        }

        /// <summary>Dirección que se consulta para saber si hay conexión antes de llamar al SAT.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("http://www.provider.example/")]
        public string ConnectivityProbeUrl
        {
            get { return (string)this["ConnectivityProbeUrl"]; }
        }
    }
}
