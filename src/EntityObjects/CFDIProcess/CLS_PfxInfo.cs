using System.IO;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CFDIProcess
{
    /// <summary>
    /// La e.firma de la empresa como PFX (certificado y llave privada), con la contraseña que lo abre.
    /// </summary>
    public class CLS_PfxInfo
    {
        private static readonly object lockDisk = new object();

        public string Rfc { get; set; }
        public byte[] Pfx { get; set; }
        public string Password { get; set; }
        public string PfxFilePath { get; set; }

        /// <summary>
        /// Escribe el PFX en PfxFilePath. Se escribe a un archivo temporal y se reemplaza el anterior de una vez, para que
        /// otro hilo que esté leyendo el PFX nunca encuentre un archivo a medio escribir.
        /// </summary>
        public void SaveToDisk()
        {
            lock (lockDisk)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PfxFilePath));
                string temporal = PfxFilePath + ".tmp";
                File.WriteAllBytes(temporal, Pfx);
                if (File.Exists(PfxFilePath))
                    File.Replace(temporal, PfxFilePath, null);
                else
                    File.Move(temporal, PfxFilePath);
            }
        }
    }
}
