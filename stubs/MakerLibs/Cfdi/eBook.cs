// Stand-in for the book catalogue of the maker's CoreFoundation eBook library, as the CFDI import uses it:
// LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.CLS_Book (a book by its key: id and template),
// ...eBOOK.DataLayer.CLS_MAESTRA (a book's header and detail tables) and ...eBook.BusinessLayer.CLS_Template /
// CLS_Template_Fields (a book template's fields), read from tables ebLibros and ebPlantillaCampos (db/20_import.sql)
// on ConnectionString or, when none is set, on GLOBAL.CONFIG.SystemConnectionString. CLS_BookDataset is only declared
// by the importer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;

namespace LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer
{
    public class CLS_BookInfo
    {
        public int Id { get; set; }
        public string Clave { get; set; }
        public int TemplateId { get; set; }
    }

    public class CLS_Book
    {
        public string ConnectionString { get; set; }

        /// <summary>El libro con esa clave, o null si no existe.</summary>
        public CLS_BookInfo GetBook(string bookKey)
        {
            string conn = string.IsNullOrEmpty(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString;
            DataTable dt = SqlHelper.ExecuteDatatable("SELECT Id, Clave, TemplateId FROM ebLibros WHERE Clave = @Clave",
                new Hashtable { { "@Clave", bookKey } }, conn);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return new CLS_BookInfo
            {
                Id = Convert.ToInt32(dt.Rows[0]["Id"]),
                Clave = dt.Rows[0]["Clave"].ToString(),
                TemplateId = dt.Rows[0]["TemplateId"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[0]["TemplateId"])
            };
        }
    }
}

namespace LORVAVEX.MINETRA.CoreFoundation.eBOOK.DataLayer
{
    public class CLS_MAESTRA
    {
        public string ConnectionString { get; set; }

        /// <summary>La tabla de detalle del libro.</summary>
        public string GetDetailTableName(string book)
        {
            string conn = string.IsNullOrEmpty(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString;
            object value = SqlHelper.ExecuteScalar("SELECT TablaDetalle FROM ebLibros WHERE Clave = @Clave", new Hashtable { { "@Clave", book } }, conn);
            return value == null ? string.Empty : value.ToString();
        }
    }
}

namespace LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer
{
    /// <summary>Declarado por el importador; no usa ningún miembro.</summary>
    public class CLS_BookDataset
    {
    }

    public class CLS_Template_Fields
    {
        public char SectionType { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public int Length { get; set; }
    }

    public class CLS_Template_Field_Collection : IEnumerable<CLS_Template_Fields>
    {
        private readonly List<CLS_Template_Fields> fields = new List<CLS_Template_Fields>();

        public void Add(CLS_Template_Fields field)
        {
            fields.Add(field);
        }

        public bool Contains(string fieldName)
        {
            return fields.Exists(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>El campo de ese nombre en la sección dada ('E' encabezado), o null.</summary>
        public CLS_Template_Fields GetField(string fieldName, char sectionType)
        {
            return fields.Find(f => f.SectionType == sectionType && string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<CLS_Template_Fields> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return fields.GetEnumerator();
        }
    }

    public class CLS_Template
    {
        public CLS_Template()
        {
            Fields = new CLS_Template_Field_Collection();
        }

        /// <summary>Carga los campos de la plantilla del sistema (tabla ebPlantillaCampos).</summary>
        public CLS_Template(int templateId) : this()
        {
            DataTable dt = SqlHelper.ExecuteDatatable("SELECT FieldName, FieldType, Length, SectionType FROM ebPlantillaCampos WHERE TemplateId = @TemplateId ORDER BY Id",
                new Hashtable { { "@TemplateId", templateId } }, GLOBAL.CONFIG.SystemConnectionString);
            foreach (DataRow dr in dt.Rows)
            {
                Fields.Add(new CLS_Template_Fields
                {
                    FieldName = dr["FieldName"].ToString(),
                    FieldType = dr["FieldType"].ToString(),
                    Length = dr["Length"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Length"]),
                    SectionType = dr["SectionType"].ToString()[0]
                });
            }
        }

        public CLS_Template_Field_Collection Fields { get; private set; }
    }
}
