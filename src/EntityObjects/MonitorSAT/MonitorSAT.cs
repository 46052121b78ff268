using System.IO;
using System.Xml.Serialization;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.MonitorSAT
{
    /// <summary>
    /// El archivo de configuración del monitor de solicitudes (XML junto al ejecutable, nombre en
    /// Resources.ConfigMonitorSatFileName). Uno nuevo trae valores de uso inmediato.
    /// </summary>
    public class MonitorSAT
    {
        public MonitorSAT()
        {
            Configuracion = new ConfiguracionMonitor();
        }

        public ConfiguracionMonitor Configuracion { get; set; }

        public void SaveToFile(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MonitorSAT));
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                serializer.Serialize(writer, this);
            }
        }

        public static MonitorSAT LoadFromFile(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MonitorSAT));
            using (StreamReader reader = new StreamReader(path))
            {
                MonitorSAT monitor = (MonitorSAT)serializer.Deserialize(reader);
                if (monitor.Configuracion == null)
                {
                    monitor.Configuracion = new ConfiguracionMonitor();
                }
                return monitor;
            }
        }
    }

    /// <summary>
    /// Valores del monitor: puerto del servidor de sockets (y de ServerZero para el motor), usuario con el que
    /// trabaja, descargas e importaciones simultáneas y horas de vida de una solicitud aceptada.
    /// </summary>
    public class ConfiguracionMonitor
    {
        public int Puerto { get; set; } = 9095;
        public string Usuario { get; set; } = string.Empty;
        public int DescargasSimultaneas { get; set; } = 3;
        public int ImportacionesSimultaneas { get; set; } = 3;
        public int HorasDeVida { get; set; } = 72;
    }
}
