// Stand-in for the maker's Guardata library (LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer / .EntityObjects),
// whose catalogs the CFDI loader reads: the SAT voucher groupings (CLS_AgrupacionesSAT_BAL), the complement catalog
// (CLS_ComConBAL), both read from their tables (db/20_import.sql) on GLOBAL.CONFIG.SystemConnectionString, and the
// descriptors of the client, supplier, employee and product catalogs (ASM*) the loader's filters point at.
using System;
using System.Collections.Generic;
using System.Data;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects
{
    public class CLS_AgrupacionesInfo
    {
        public string Clave { get; set; }
        public string Descripcion { get; set; }
    }

    public class CLS_CompConInfo
    {
        public string Clave { get; set; }
        public string Descripcion { get; set; }
    }
}

namespace LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer
{
    /// <summary>Agrupaciones de comprobantes del SAT (tabla gdAgrupacionesSAT).</summary>
    public class CLS_AgrupacionesSAT_BAL
    {
        public List<CLS_AgrupacionesInfo> GetAgreupacionesDefault()
        {
            var lista = new List<CLS_AgrupacionesInfo>();
            foreach (DataRow dr in SqlHelper.ExecuteDatatable("SELECT Clave, Descripcion FROM gdAgrupacionesSAT ORDER BY Id", GLOBAL.CONFIG.SystemConnectionString).Rows)
            {
                lista.Add(new CLS_AgrupacionesInfo { Clave = dr["Clave"].ToString(), Descripcion = dr["Descripcion"].ToString() });
            }
            return lista;
        }
    }

    /// <summary>Catálogo de complementos de comprobantes y conceptos (tabla gdComplementosConceptos).</summary>
    public class CLS_ComConBAL
    {
        public List<CLS_CompConInfo> GetEntityObjects()
        {
            var lista = new List<CLS_CompConInfo>();
            foreach (DataRow dr in SqlHelper.ExecuteDatatable("SELECT Clave, Descripcion FROM gdComplementosConceptos ORDER BY Id", GLOBAL.CONFIG.SystemConnectionString).Rows)
            {
                lista.Add(new CLS_CompConInfo { Clave = dr["Clave"].ToString(), Descripcion = dr["Descripcion"].ToString() });
            }
            return lista;
        }
    }

    // Descriptors of the catalogs: the table and key field that hold each catalog, in the system database.
    public static class ASMClientes
    {
        public static string ConnString { get { return GLOBAL.CONFIG.SystemConnectionString; } }
        public const string TableName = "gdClientes";
        public const string FieldCode = "Rfc";
    }

    public static class ASMProveedores
    {
        public static string ConnString { get { return GLOBAL.CONFIG.SystemConnectionString; } }
        public const string TableName = "gdProveedores";
        public const string FieldCode = "Rfc";
    }

    public static class ASMEmpleados
    {
        public static string ConnString { get { return GLOBAL.CONFIG.SystemConnectionString; } }
        public const string TableName = "gdEmpleados";
        public const string FieldWC = "Curp";
    }

    public static class ASMProductos
    {
        public static string ConnString { get { return GLOBAL.CONFIG.SystemConnectionString; } }
        public const string TableName = "gdProductos";
        public const string FieldCode = "Clave";
    }

    public static class ASMProductosComprados
    {
        public static string ConnString { get { return GLOBAL.CONFIG.SystemConnectionString; } }
        public const string TableName = "gdProductosComprados";
        public const string FieldCode = "Clave";
    }

    public static class ASMProductosUsados
    {
        public static string ConnString { get { return GLOBAL.CONFIG.SystemConnectionString; } }
        public const string TableName = "gdProductosUsados";
        public const string FieldCode = "Clave";
    }
}
