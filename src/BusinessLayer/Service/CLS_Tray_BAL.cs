namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service
{
    /// <summary>
    /// La bandeja (aplicación del usuario) se comunica con el servicio por el servidor de sockets local.
    /// </summary>
    internal class CLS_Tray_BAL
    {
        /// <summary>
        /// Verifica que el servidor de sockets de la bandeja esté escuchando en su puerto; si se cayó, lo levanta de nuevo.
        /// </summary>
        public static void VerifyTray()
        {
            if (Global.GeneralProperties.SocketServer.Port > 0 && !Global.GeneralProperties.SocketServer.IsListening)
            {
                Global.GeneralProperties.SocketServer.Restart();
            }
        }
    }
}
