using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core
{
    public static partial class Global
    {
        /// <summary>
        /// Propiedades generales de la aplicación.
        /// </summary>
        public static class GeneralProperties
        {
            /// <summary>
            /// Servidor de sockets local de la aplicación (el canal al que se conecta la bandeja). El monitor le asigna el
            /// puerto de su archivo de configuración y lo reinicia cuando el puerto cambia.
            /// </summary>
            public static class SocketServer
            {
                private static readonly object _lock = new object();
                private static TcpListener _listener;
                private static readonly List<TcpClient> _clientes = new List<TcpClient>();

                /// <summary>
                /// El puerto en el que escucha el servidor (0: sin servidor).
                /// </summary>
                public static int Port { get; set; }

                /// <summary>
                /// Indica si el servidor está escuchando.
                /// </summary>
                public static bool IsListening
                {
                    get { lock (_lock) { return _listener != null; } }
                }

                /// <summary>
                /// Cierra el servidor y sus clientes y vuelve a escuchar en el puerto actual.
                /// </summary>
                public static void Restart()
                {
                    lock (_lock)
                    {
                        Stop();
                        if (Port <= 0)
                        {
                            return;
                        }
                        var listener = new TcpListener(IPAddress.Loopback, Port);
                        listener.Start();
                        _listener = listener;
                        new Thread(() => Aceptar(listener)) { IsBackground = true, Name = "SocketServer" }.Start();
                    }
                }

                /// <summary>
                /// Cierra el servidor y sus clientes.
                /// </summary>
                public static void Stop()
                {
                    lock (_lock)
                    {
                        if (_listener != null)
                        {
                            _listener.Stop();
                            _listener = null;
                        }
                        foreach (var cliente in _clientes)
                        {
                            cliente.Close();
                        }
                        _clientes.Clear();
                    }
                }

                private static void Aceptar(TcpListener listener)
                {
                    try
                    {
                        while (true)
                        {
                            var cliente = listener.AcceptTcpClient();
                            lock (_lock)
                            {
                                _clientes.Add(cliente);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Al detenerse el servidor la espera termina con una excepción; si el servidor sigue asignado, se
                        // cayó solo y se marca como detenido.
                        lock (_lock)
                        {
                            if (_listener == listener)
                            {
                                _listener = null;
                                Funciones.Log($"SocketServer: {ex.Message}", System.Diagnostics.EventLogEntryType.Error);
                            }
                        }
                    }
                }
            }
        }
    }
}
