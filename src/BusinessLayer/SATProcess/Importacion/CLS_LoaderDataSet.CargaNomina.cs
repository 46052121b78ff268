/*
 * Reads a payroll XML file from disk into a DataSet, with DTD processing prohibited and no XML
 * resolver, and maps the inferred tables onto payroll entity objects. CargarNomina reads the first
 * row of one main table into scalar fields of NominaEntity, then builds the deduction, overtime,
 * disability and perception collections from further tables when those tables are present.
 * CargarNomina12 only loads the DataSet and passes it, with the already parsed comprobante, to
 * CreateNomina12Object3_3. Both methods rethrow any failure as a new Exception whose message
 * carries the original message and stack trace.
 */
using System;
using System.Xml;
using System.IO;
using System.Data;
using System.Globalization;
using CFDLib.Entities;
using LORVAVEX.MINETRA.Utils;
using CFD.Seguridad;
using CORE.Data.Entities.Procesos.Timbrado.TimbradoMaster;
using System.Collections.Generic;
using LORVAVEX.MINETRA.Logic;
using LORVAVEX.MINETRA.Core;
using CFD.Emailer.UTILLs;
using CFDlibSerializer.Entities.Cfd33;
using NominaEntity12 = CFDLib.Entities.Complementos.Nomina12.NominaEntity;


namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
	public partial class CLS_LoaderDataSet
	{
		#region "Cargar DataSet Nominas"


		/// <summary>
		/// Returns a populated NominaEntity or throws. It never returns null: an empty path, or a
		/// file without rows in the main table, ends in an exception.
		/// </summary>
		private NominaEntity CargarNomina(string path)
		{
			try
			{
				// Created up front so that every column absent from the file leaves its property
				// at the entity's default value instead of failing.
				NominaEntity nominaEntity = new NominaEntity();
				if (!string.IsNullOrEmpty(path))
				{
					DataSet ds = new DataSet();
					// Prohibiting DTDs and clearing the resolver stops the reader from expanding
					// entities or fetching external resources that the file names.
					XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
					using (XmlReader reader = XmlReader.Create(path, settings))
					{
						// With no schema set, ReadXml infers one from the file, making a table per
						// complex element and string columns for values. That is why every value
						// below goes through ToString and then a Parse call.
						ds.ReadXml(reader);
					}
					// Only the first row of this main table is read; any further rows are ignored.
					if (ds != null && ds.Tables.Contains(an.wi(405219680)) && ds.Tables[an.wi(405219680)].Rows.Count > 0)
					{
						// Each scalar field is guarded by Columns.Contains, so an attribute
						// missing from the file is simply skipped, but a column that exists with a
						// bad value throws.
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156642)))
						{
							// int.Parse and the DateTime.Parse and decimal.Parse calls below use
							// the invariant culture, so the same file parses the same on machines
							// set to different cultures. An empty cell gives an empty string and
							// throws.
							nominaEntity.Antiguedad = int.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156642)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156412)))
						{
							nominaEntity.Banco = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156412)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405148608)))
						{
							nominaEntity.Clabe = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405148608)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156634)))
						{
							nominaEntity.Curp = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156634)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405227031)))
						{
							nominaEntity.Departamento = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405227031)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405219339)))
						{
							// DateTime.Parse with the invariant culture accepts ISO text such as
							// "2017-01-15" or "2017-01-15T00:00:00"; text it cannot read throws
							// FormatException.
							nominaEntity.FechaFinalPago = DateTime.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405219339)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405219793)))
						{
							nominaEntity.FechaInicialPago = DateTime.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405219793)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156794)))
						{
							nominaEntity.FechaInicioRelLaboral = DateTime.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156794)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405265708)))
						{
							nominaEntity.FechaPago = DateTime.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405265708)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405151436)))
						{
							// decimal.Parse uses NumberStyles.Number by default, so "15.5" gives
							// 15.5 and "1,234.50" gives 1234.50, while "15,5" is read with the
							// comma as a thousands separator.
							nominaEntity.NumDiasPagados = decimal.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405151436)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405219769)))
						{
							nominaEntity.NumEmpleado = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405219769)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156659)))
						{
							nominaEntity.NumSeguridadSocial = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156659)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156830)))
						{
							nominaEntity.PeriodicidadPago = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156830)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156625)))
						{
							nominaEntity.Puesto = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156625)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405151406)))
						{
							nominaEntity.RegistroPatronal = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405151406)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156696)))
						{
							nominaEntity.RiesgoPuesto = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156696)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405148628)))
						{
							nominaEntity.SalarioBaseCotApoor = decimal.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405148628)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156366)))
						{
							nominaEntity.SalarioDiarioIntegrado = decimal.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156366)].ToString(), CultureInfo.InvariantCulture);
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156739)))
						{
							nominaEntity.TipoContrato = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156739)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156725)))
						{
							nominaEntity.TipoJornada = ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156725)].ToString();
						}
						if (ds.Tables[an.wi(405219680)].Columns.Contains(an.wi(405156711)))
						{
							// int.Parse with the default integer style rejects a decimal point, so
							// a value of "2.0" throws here even though it parses in the decimal
							// fields.
							nominaEntity.TipoRegimen = int.Parse(ds.Tables[an.wi(405219680)].Rows[0][an.wi(405156711)].ToString(), CultureInfo.InvariantCulture);
						}
						// Deductions are built only when their summary table exists and has a row.
						// Their totals come from that first row.
						if (ds.Tables.Contains(an.wi(405148666)) && ds.Tables[an.wi(405148666)].Rows.Count > 0)
						{
							nominaEntity.DeduccionesEntity = new DeduccionesEntity();
							if (ds.Tables[an.wi(405148666)].Columns.Contains(an.wi(405148168)))
							{
								nominaEntity.DeduccionesEntity.TotalExento = decimal.Parse(ds.Tables[an.wi(405148666)].Rows[0][an.wi(405148168)].ToString(), CultureInfo.InvariantCulture);
							}
							if (ds.Tables[an.wi(405148666)].Columns.Contains(an.wi(405148182)))
							{
								nominaEntity.DeduccionesEntity.TotalGravado = decimal.Parse(ds.Tables[an.wi(405148666)].Rows[0][an.wi(405148182)].ToString(), CultureInfo.InvariantCulture);
							}
							// Once the deduction summary is present, its detail table is required.
							// Without it, the exception at the else branch is thrown and caught
							// below.
							if (ds.Tables.Contains(an.wi(405148197)) && ds.Tables[an.wi(405148197)].Rows.Count > 0)
							{
								nominaEntity.DeduccionesEntity.DeduccionEntity = new List<DeduccionEntity>();
								// Iterates every row of the detail table, not only the rows
								// related to the first summary row, so all deduction elements in
								// the file end up in one list.
								foreach (DataRow dataRow in ds.Tables[an.wi(405148197)].Rows)
								{
									DeduccionEntity deduccionEntity = new DeduccionEntity();
									if (ds.Tables[an.wi(405148197)].Columns.Contains(an.wi(405248785)))
									{
										deduccionEntity.Clave = dataRow[an.wi(405248785)].ToString();
									}
									if (ds.Tables[an.wi(405148197)].Columns.Contains(an.wi(405270988)))
									{
										deduccionEntity.Concepto = dataRow[an.wi(405270988)].ToString();
									}
									if (ds.Tables[an.wi(405148197)].Columns.Contains(an.wi(405151591)))
									{
										deduccionEntity.ImporteExento = decimal.Parse(dataRow[an.wi(405151591)].ToString(), CultureInfo.InvariantCulture);
									}
									if (ds.Tables[an.wi(405148197)].Columns.Contains(an.wi(405151603)))
									{
										deduccionEntity.ImporteGravado = decimal.Parse(dataRow[an.wi(405151603)].ToString(), CultureInfo.InvariantCulture);
									}
									if (ds.Tables[an.wi(405148197)].Columns.Contains(an.wi(405148213)))
									{
										deduccionEntity.TipoDeduccion = dataRow[an.wi(405148213)].ToString();
									}
									nominaEntity.DeduccionesEntity.DeduccionEntity.Add(deduccionEntity);
								}
							}
							else
							{
								// This failure is rewrapped by the catch at the end of the method,
								// so callers see its message followed by the stack trace text.
								throw new Exception(an.wi(405148225));
							}
						}
						// Overtime needs both the container table and the detail table, but the
						// row count is checked only on the detail table. Unlike deductions, a
						// missing detail table throws nothing and leaves HorasExtraEntity unset.
						if (ds.Tables.Contains(an.wi(405148277)) && ds.Tables.Contains(an.wi(405151657)) && ds.Tables[an.wi(405151657)].Rows.Count > 0)
						{
							nominaEntity.HorasExtraEntity = new List<HoraExtraEntity>();
							foreach (DataRow dataRow2 in ds.Tables[an.wi(405151657)].Rows)
							{
								HoraExtraEntity horaExtraEntity = new HoraExtraEntity();
								if (ds.Tables[an.wi(405151657)].Columns.Contains(an.wi(405148291)))
								{
									// Dias and HorasExtra use int.Parse, so fractional values in
									// these attributes throw.
									horaExtraEntity.Dias = int.Parse(dataRow2[an.wi(405148291)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405151657)].Columns.Contains(an.wi(405151657)))
								{
									horaExtraEntity.HorasExtra = int.Parse(dataRow2[an.wi(405151657)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405151657)].Columns.Contains(an.wi(405227150)))
								{
									horaExtraEntity.ImportePagado = decimal.Parse(dataRow2[an.wi(405227150)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405151657)].Columns.Contains(an.wi(405148310)))
								{
									horaExtraEntity.TipoHoras = dataRow2[an.wi(405148310)].ToString();
								}
								nominaEntity.HorasExtraEntity.Add(horaExtraEntity);
							}
						}
						// Disability entries follow the same rule as overtime: both tables must
						// exist and the detail table must have rows, otherwise IncapacidadEntity
						// is left unset without an error.
						if (ds.Tables.Contains(an.wi(405148326)) && ds.Tables.Contains(an.wi(405148338)) && ds.Tables[an.wi(405148338)].Rows.Count > 0)
						{
							nominaEntity.IncapacidadEntity = new List<IncapacidadEntity>();
							foreach (DataRow dataRow3 in ds.Tables[an.wi(405148338)].Rows)
							{
								IncapacidadEntity incapacidadEntity = new IncapacidadEntity();
								if (ds.Tables[an.wi(405148338)].Columns.Contains(an.wi(405252926)))
								{
									incapacidadEntity.Descuento = decimal.Parse(dataRow3[an.wi(405252926)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405148338)].Columns.Contains(an.wi(405151240)))
								{
									// DiasIncapacidad is read as decimal, unlike the integer
									// TipoIncapacidad below, so a value such as "1.5" is accepted
									// here.
									incapacidadEntity.DiasIncapacidad = decimal.Parse(dataRow3[an.wi(405151240)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405148338)].Columns.Contains(an.wi(405151250)))
								{
									incapacidadEntity.TipoIncapacidad = int.Parse(dataRow3[an.wi(405151250)].ToString(), CultureInfo.InvariantCulture);
								}
								nominaEntity.IncapacidadEntity.Add(incapacidadEntity);
							}
						}
						// Perceptions require both the summary table and a non-empty detail table.
						// A summary without details is skipped silently here, whereas the
						// deduction branch throws.
						if (ds.Tables.Contains(an.wi(405148352)) && ds.Tables.Contains(an.wi(405148399)) && ds.Tables[an.wi(405148399)].Rows.Count > 0)
						{
							nominaEntity.PercepcionesEntity = new PercepcionesEntity();
							// The totals use the same column keys as the deduction totals, read
							// from the first row of the perception summary table.
							if (ds.Tables[an.wi(405148352)].Columns.Contains(an.wi(405148168)))
							{
								nominaEntity.PercepcionesEntity.TotalExento = decimal.Parse(ds.Tables[an.wi(405148352)].Rows[0][an.wi(405148168)].ToString(), CultureInfo.InvariantCulture);
							}
							if (ds.Tables[an.wi(405148352)].Columns.Contains(an.wi(405148182)))
							{
								nominaEntity.PercepcionesEntity.TotalGravado = decimal.Parse(ds.Tables[an.wi(405148352)].Rows[0][an.wi(405148182)].ToString(), CultureInfo.InvariantCulture);
							}
							// As with deductions, every detail row in the table is added,
							// regardless of which summary row it belongs to.
							foreach (DataRow dataRow4 in ds.Tables[an.wi(405148399)].Rows)
							{
								PercepcionEntity percepcionEntity = new PercepcionEntity();
								if (ds.Tables[an.wi(405148399)].Columns.Contains(an.wi(405248785)))
								{
									percepcionEntity.Clave = dataRow4[an.wi(405248785)].ToString();
								}
								if (ds.Tables[an.wi(405148399)].Columns.Contains(an.wi(405270988)))
								{
									percepcionEntity.Concepto = dataRow4[an.wi(405270988)].ToString();
								}
								if (ds.Tables[an.wi(405148399)].Columns.Contains(an.wi(405151591)))
								{
									percepcionEntity.ImporteExento = decimal.Parse(dataRow4[an.wi(405151591)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405148399)].Columns.Contains(an.wi(405151603)))
								{
									percepcionEntity.ImporteGravado = decimal.Parse(dataRow4[an.wi(405151603)].ToString(), CultureInfo.InvariantCulture);
								}
								if (ds.Tables[an.wi(405148399)].Columns.Contains(an.wi(405148412)))
								{
									percepcionEntity.TipoPercepcion = dataRow4[an.wi(405148412)].ToString();
								}
								nominaEntity.PercepcionesEntity.PersepcionEntity.Add(percepcionEntity);
							}
						}
						// Reached only after the main table was found with at least one row. The
						// optional collections may still be unset.
						return nominaEntity;
					}
					else
					{
						// Thrown when the main table is missing or empty. The catch below adds the
						// stack trace to its message.
						throw new Exception(an.wi(405147913));
					}
				}
				else
				{
					// An empty or null path is rejected before any file access is tried.
					throw new Exception(an.wi(405147994));
				}
			}
			catch (Exception ex)
			{
				// Every exception from the try block, including the ones thrown above, becomes a
				// plain Exception. The original is not attached as InnerException, so its type is
				// lost and only its message and stack trace text remain.
				throw new Exception(ex.Message + an.wi(405208409) + ex.StackTrace);
			}
		}


		/// <summary>
		/// Crear objeto para Nomina 12
		/// </summary>
		/// <param name="path"></param>
		/// <param name="comprobante"></param>
		private NominaEntity12 CargarNomina12(string path, Comprobante comprobante)
		{
			// Unlike CargarNomina, this method does no mapping itself. The DataSet and the
			// caller's comprobante go straight to CreateNomina12Object3_3.
			try
			{
				if (!string.IsNullOrEmpty(path))
				{
					DataSet ds = new DataSet();
					XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
					// Uses the same reader settings as CargarNomina, so DTDs and external
					// resources are refused here as well.
					using (XmlReader reader = XmlReader.Create(path, settings))
					{
						ds.ReadXml(reader);
					}
					// The comprobante is passed through unchanged, so whatever
					// CreateNomina12Object3_3 needs from it must already be filled in by the
					// caller.
					return CreateNomina12Object3_3(ds, comprobante);

				}
				else
				{
					throw new Exception(an.wi(405147994));
				}
			}
			catch (Exception ex)
			{
				// Exceptions from reading the file and from CreateNomina12Object3_3 are flattened
				// the same way as in CargarNomina.
				throw new Exception(ex.Message + an.wi(405208409) + ex.StackTrace);
			}
		}

		#endregion
	}
}
