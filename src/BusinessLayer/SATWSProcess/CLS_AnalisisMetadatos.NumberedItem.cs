using System.Collections.Generic;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
    public partial class CLS_AnalisisMetadatos
    {
        /// <summary>
        /// Acomodo de las columnas del archivo de metadatos del SAT (campos separados por '~'):
        /// Uuid~RfcEmisor~NombreEmisor~RfcReceptor~NombreReceptor~RfcPac~FechaEmision~FechaCertificacionSat~Monto~
        /// EfectoComprobante~Estatus~FechaCancelacion, y en los archivos recientes RfcACuentaTerceros~NombreACuentaTerceros,
        /// que no se guardan. El campo i va a la columna i+1 de la tabla de metadatos.
        /// </summary>
        sealed partial class NumberedItem
        {
            public enum eType
            {
                Uuid,
                EmitterRFC,
                EmitterName,
                ReceiverRFC,
                ReceiverName,
                PacRFC,
                FechaEmision,
                FechaCertificacion,
                Monto,
                EfectoComprobante,
                Estatus,
                FechaCancelacion,
                NonApplicable
            }

            /// <summary>
            /// El acomodo por omisión, con objetos nuevos en cada llamada. Los campos que siguen a un nombre
            /// (los que se recorren cuando un nombre trae el separador) son "multi".
            /// </summary>
            public static List<NumberedItem> GetAll()
            {
                return new List<NumberedItem>()
                {
                    new NumberedItem(0, eType.Uuid, "Uuid"),
                    new NumberedItem(1, eType.EmitterRFC, "RfcEmisor"),
                    new NumberedItem(2, eType.EmitterName, "NombreEmisor"),
                    new NumberedItem(3, eType.ReceiverRFC, "RfcReceptor"),
                    new NumberedItem(4, eType.ReceiverName, "NombreReceptor", true),
                    new NumberedItem(5, eType.PacRFC, "RfcPac", true),
                    new NumberedItem(6, eType.FechaEmision, "FechaEmision", true),
                    new NumberedItem(7, eType.FechaCertificacion, "FechaCertificacionSat", true),
                    new NumberedItem(8, eType.Monto, "Monto", true),
                    new NumberedItem(9, eType.EfectoComprobante, "EfectoComprobante", true),
                    new NumberedItem(10, eType.Estatus, "Estatus", true),
                    new NumberedItem(11, eType.FechaCancelacion, "FechaCancelacion", true),
                    new NumberedItem(12, eType.NonApplicable, "RfcACuentaTerceros", true),
                    new NumberedItem(13, eType.NonApplicable, "NombreACuentaTerceros", true)
                };
            }

            public int Column() { return _column; }
            public void Column(int value) { _column = value; }

            public int Display() { return _display; }
            public void Display(int value) { _display = value; }

            public eType ItemType() { return _type; }
            public void Type(eType value) { _type = value; }

            public void Value(string value) { _value = value; }

            /// <summary>Marca temporal de la fila en curso.</summary>
            public void Multi(bool value) { _multitemporal = value; }

            /// <summary>Si la columna se recorre cuando un nombre anterior trae el separador.</summary>
            public void DoMulti(bool value) { _doMulti = value; }
            public bool IsMulti() { return _doMulti; }
        }
    }
}
