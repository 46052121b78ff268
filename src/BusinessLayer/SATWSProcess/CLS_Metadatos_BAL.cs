/*
 * Describes the layout of the "SATWSDescarga" book and stores metadata records through the data
 * layer. GetBookStructure wraps a book description and a versioned template into a
 * CLS_BookStructure. It takes the template's twelve field definitions from GetTemplateFields.
 * Insert passes records straight to the CLS_Metadatos_DAL instance created in the constructor.
 */
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using System;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess
{
	public class CLS_Metadatos_BAL
	{
		/// <summary>
		/// Used as the template's Version in GetBookStructure.
		/// </summary>
		public const string TemplateVersion = "1.0.0.0";
		/// <summary>
		/// Used both as the book's Name and as the template's Description, so changing it renames
		/// both.
		/// </summary>
		public const string BookName = "SATWSDescarga";

		/// <summary>
		/// Created once per instance in the constructor, so Insert never sees it as null.
		/// </summary>
		private CLS_Metadatos_DAL metadatos_DAL;
		public string ConnectionString { get; set; }

		public CLS_Metadatos_BAL()
		{
			metadatos_DAL = new CLS_Metadatos_DAL();
		}

		/// <summary>
		/// AssemblyName is passed through unchanged to the CLS_BookStructure constructor, together
		/// with the literal "Book". The template's fields are rebuilt by GetTemplateFields on every
		/// call.
		/// </summary>
		public CLS_BookStructure GetBookStructure(string AssemblyName)
		{
			try{
				CLS_BookInfo oBook = new CLS_BookInfo();
				oBook.Name = BookName;
				oBook.Description = "Book de WSSAT Descargas";
				// Uses the zero value of CLS_BookInfo.eStatus, whichever member that is.
				oBook.Status = default(CLS_BookInfo.eStatus);
				CLS_Template oTemplate = new CLS_Template();
				oTemplate.Version = TemplateVersion;
				oTemplate.Description = BookName;
				oTemplate.Fields = GetTemplateFields();
				return new CLS_BookStructure(AssemblyName, oBook, "Book", oTemplate);
			}
			catch (Exception ex) {
				// Any failure reaches callers as a plain Exception whose message is prefixed with
				// "GetBookStructure: ". For example, an inner message "x" becomes
				// "GetBookStructure: x".
				throw new Exception(string.Format("GetBookStructure: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Returns the fields in the order they are added, all in section 'E'. Coord_Y grows by 21
		/// per row (5, 26, 47 and so on), and TabIndex grows by 4 (0, 4, 8 and so on).
		/// </summary>
		public CLS_Template_Field_Collection GetTemplateFields()
		{
			CLS_Template_Field_Collection oCollection = new CLS_Template_Field_Collection();

			// A fresh instance is assigned before each field is filled, so every Add receives its
			// own object and later assignments do not alter fields already added.
			CLS_Template_Fields oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "UUID";
			oField.Description = "UUID";
			oField.Coord_X = 5;
			oField.Coord_Y = 5;
			oField.Width = 112;
			oField.TabIndex = 0;
			// Only UUID (100) and FechaCertificacionSat (4000) set Length. Every other field keeps
			// the default Length of CLS_Template_Fields.
			oField.Length = 100;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "NombreEmisor";
			oField.Description = "NombreEmisor";
			oField.Coord_X = 5;
			oField.Coord_Y = 26;
			oField.Width = 112;
			oField.TabIndex = 4;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "RFCEmisor";
			oField.Description = "RFCEmisor";
			oField.Coord_X = 5;
			oField.Coord_Y = 47;
			oField.Width = 112;
			oField.TabIndex = 8;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "NombreReceptor";
			oField.Description = "NombreReceptor";
			oField.Coord_X = 5;
			oField.Coord_Y = 68;
			oField.Width = 112;
			oField.TabIndex = 12;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "RFCReceptor";
			oField.Description = "RFCReceptor";
			oField.Coord_X = 5;
			oField.Coord_Y = 89;
			// From RFCReceptor onward the width is 250, while the first five text fields above it
			// and RFCPac below it use 112.
			oField.Width = 250;
			oField.TabIndex = 16;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "RFCPac";
			oField.Description = "RFCPac";
			oField.Coord_X = 5;
			oField.Coord_Y = 110;
			oField.Width = 112;
			oField.TabIndex = 20;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "FECHA";
			oField.FieldName = "FechaEmision";
			oField.Description = "FechaEmision";
			oField.Coord_X = 5;
			oField.Coord_Y = 131;
			oField.Width = 250;
			oField.TabIndex = 24;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "FECHA";
			oField.FieldName = "FechaCertificacionSat";
			oField.Description = "FechaCertificacionSat";
			oField.Coord_X = 5;
			oField.Coord_Y = 152;
			oField.Width = 250;
			oField.Length = 4000;
			oField.TabIndex = 28;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			// This is the only field of type "NUMERO". The others are "TEXTO" or "FECHA".
			oField.FieldType = "NUMERO";
			oField.FieldName = "Monto";
			oField.Description = "Monto";
			oField.Coord_X = 5;
			oField.Coord_Y = 173;
			oField.Width = 250;
			oField.TabIndex = 32;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "EfectoComprobante";
			oField.Description = "EfectoComprobante";
			oField.Coord_X = 5;
			oField.Coord_Y = 194;
			oField.Width = 250;
			oField.TabIndex = 36;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "TEXTO";
			oField.FieldName = "Estatus";
			oField.Description = "Estatus";
			oField.Coord_X = 5;
			oField.Coord_Y = 215;
			oField.Width = 250;
			oField.TabIndex = 40;
			oCollection.Add(oField);

			oField = new CLS_Template_Fields();
			oField.SectionType = 'E';
			oField.FieldType = "FECHA";
			oField.FieldName = "FechaCancelacion";
			oField.Description = "FechaCancelacion";
			oField.Coord_X = 5;
			oField.Coord_Y = 236;
			oField.Width = 250;
			oField.TabIndex = 44;
			oCollection.Add(oField);

			return oCollection;
		}

		/// <summary>
		/// Returns the data layer's integer result unchanged. Unlike GetBookStructure, it lets
		/// exceptions from the data layer propagate without rewrapping them.
		/// </summary>
		public int Insert(CLS_MetadatosInfo metadatosInfo)
		{
			return metadatos_DAL.Insert(metadatosInfo);
		}
	}
}
