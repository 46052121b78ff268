using System;
using System.Collections;
using System.Collections.Generic;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.DefaultBooks
{
    /// <summary>
    /// Libro de CFDI por día (tabla SatCfdiDiario): un renglón por día y sentido (emitidos o recibidos).
    /// </summary>
    public class CLS_SatCfdiDiario_BAL
    {
        private string _connectionString;

        public CLS_SatCfdiDiario_BAL()
        {
        }

        /// <summary>
        /// Cadena de conexión; si no se asigna se usa la base del sistema de la configuración global.
        /// </summary>
        public string ConnectionString
        {
            get { return string.IsNullOrEmpty(_connectionString) ? LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString : _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Un elemento por cada día del rango (con la fecha a las 00:00), del día inicial al final inclusive.
        /// </summary>
        public static List<CLS_SatCfdiDiarioInfo> GetDaysFromRank(DateTime FechaInicial, DateTime FechaFinal)
        {
            List<CLS_SatCfdiDiarioInfo> dias = new List<CLS_SatCfdiDiarioInfo>();
            for (DateTime dia = FechaInicial.Date; dia <= FechaFinal.Date; dia = dia.AddDays(1))
            {
                dias.Add(new CLS_SatCfdiDiarioInfo() { Fecha = dia });
            }
            return dias;
        }

        /// <summary>
        /// Guarda la cantidad del día y sentido: actualiza el renglón si ya existe, si no lo inserta.
        /// </summary>
        public void Save(CLS_SatCfdiDiarioInfo info)
        {
            Hashtable parametros = new Hashtable()
            {
                { "@Fecha", info.Fecha.Date },
                { "@TipoComprobante", (int)info.TipoComprobante },
                { "@Cantidad", info.Cantidad },
                { "@MasQuinientos", info.MasQuinientos }
            };
            int actualizados = SqlHelper.ExecuteNonQuery(
                "UPDATE SatCfdiDiario SET Cantidad = @Cantidad, MasQuinientos = @MasQuinientos WHERE Fecha = @Fecha AND TipoComprobante = @TipoComprobante",
                parametros, ConnectionString);
            if (actualizados == 0)
            {
                SqlHelper.ExecuteNonQuery(
                    "INSERT INTO SatCfdiDiario (Fecha, TipoComprobante, Cantidad, MasQuinientos) VALUES (@Fecha, @TipoComprobante, @Cantidad, @MasQuinientos)",
                    parametros, ConnectionString);
            }
        }
    }
}
