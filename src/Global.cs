using System;
using System.Diagnostics;
using System.IO;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core
{
    /// <summary>
    /// Funciones generales del programa.
    /// </summary>
    public static partial class Global
    {
        public static partial class Funciones
        {
            /// <summary>Nombre del origen con el que el programa escribe en el registro de eventos.</summary>
            public const string OrigenEventos = "AuditaNet";

            private static readonly object _LockLog = new object();

            /// <summary>
            /// Indica si el programa trabaja con varios proyectos (empresas), según la configuración MultiEmpresa.
            /// </summary>
            public static bool EsMultiEmpresa()
            {
                return Properties.Settings.Default.MultiEmpresa;
            }

            /// <summary>
            /// Registra un mensaje en la bitácora del programa y en el registro de eventos (donde lo haya).
            /// </summary>
            public static void Log(string msg, EventLogEntryType type)
            {
                Escribir(type.ToString(), msg);
                try
                {
                    EventLog.WriteEntry(OrigenEventos, msg, type);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Registra un mensaje de un origen (método o proceso) en la bitácora del programa.
            /// </summary>
            public static void Log(string msg, string source)
            {
                Escribir(source, msg);
            }

            /// <summary>
            /// Bitácora diaria del programa: carpeta AuditaNetTMP junto al ejecutable, archivo LOG_yyyy-MM-dd.txt.
            /// </summary>
            private static void Escribir(string source, string msg)
            {
                try
                {
                    string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AuditaNetTMP");
                    string archivo = Path.Combine(carpeta, string.Format("LOG_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd")));
                    string linea = string.Format("{0} - {1} - {2}{3}", DateTime.Now.ToString("s fff"), source, msg, Environment.NewLine);
                    lock (_LockLog)
                    {
                        Directory.CreateDirectory(carpeta);
                        File.AppendAllText(archivo, linea);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LOG: " + ex.Message);
                }
            }
        }
    }
}
