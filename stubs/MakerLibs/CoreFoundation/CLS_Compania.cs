// Stand-in for the eBook company book of the maker's CoreFoundation library
// (LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_CompaniaBAL and
// ...eBook.EntityObjects.DefaultBooks.CLS_CompaniaInfo): the company of the active database, one row of table Compania
// (db/40_cli.sql), read on ConnectionString or, when none is set, on GLOBAL.CONFIG.SystemConnectionString.
using System;
using System.Data;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks
{
    public class CLS_CompaniaInfo
    {
        public int Id { get; set; }
        public string Rfc { get; set; }
    }
}

namespace LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks
{
    public class CLS_CompaniaBAL
    {
        public string ConnectionString { get; set; }

        /// <summary>The company row (the first one), or null when the table is empty.</summary>
        public CLS_CompaniaInfo GetCompaniaInfo()
        {
            string conn = string.IsNullOrEmpty(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString;
            DataTable dt = SqlHelper.ExecuteDatatable("SELECT Id, Rfc FROM Compania ORDER BY Id", conn);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return new CLS_CompaniaInfo
            {
                Id = Convert.ToInt32(dt.Rows[0]["Id"]),
                Rfc = dt.Rows[0]["Rfc"].ToString().Trim()
            };
        }
    }
}
