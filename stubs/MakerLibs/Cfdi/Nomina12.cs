// Stand-in for the maker's CFDI entity library, CFDLib.Entities.Complementos.Nomina12: the plain property bags of the
// SAT payroll complement 1.2 (nomina12), filled by hand by CLS_LoaderDataSet.CreateNomina12Object3_3. Only the members
// the import reads or writes.
using System;
using System.Collections.Generic;

namespace CFDLib.Entities.Complementos.Nomina12
{
    public class NominaEntity
    {
        public string Version { get; set; }
        public string TipoNomina { get; set; }
        public decimal TotalPercepciones { get; set; }
        public decimal TotalDeducciones { get; set; }
        public decimal TotalOtrosPagos { get; set; }
        public decimal NumDiasPagados { get; set; }
        public DateTime FechaInicialPago { get; set; }
        public DateTime FechaFinalPago { get; set; }
        public DateTime FechaPago { get; set; }
        public DeduccionesEntity Deducciones { get; set; }
        public List<IncapacidadEntity> Incapacidades { get; set; }
        public List<OtroPagoEntity> OtrosPagos { get; set; }
        public EmisorEntity Emisor { get; set; }
        public ReceptorEntity Receptor { get; set; }
        public PercepcionesEntity Percepciones { get; set; }
    }

    public class DeduccionesEntity
    {
        public decimal TotalImpuestosRetenidos { get; set; }
        public decimal TotalOtrasDeducciones { get; set; }
        public List<DeduccionEntity> Deducciones { get; set; }
    }

    public class DeduccionEntity
    {
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public string TipoDeduccion { get; set; }
        public decimal Importe { get; set; }
    }

    public class IncapacidadEntity
    {
        public decimal ImporteMonetario { get; set; }
        public int DiasIncapacidad { get; set; }
        public string TipoIncapacidad { get; set; }
    }

    public class OtroPagoEntity
    {
        public string TipoOtroPago { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
        public SubsidioAlEmpleoEntity SubsidioAlEmpleo { get; set; }
        public CompensacionSaldosAFavorEntity CompensacionSaldosAFavor { get; set; }
    }

    public class SubsidioAlEmpleoEntity
    {
        public decimal SubsidioCausado { get; set; }
    }

    public class CompensacionSaldosAFavorEntity
    {
        public decimal SaldoAFavor { get; set; }
        public int Año { get; set; }
        public decimal RemanenteSalFav { get; set; }
    }

    public class EmisorEntity
    {
        public string RfcPatronOrigen { get; set; }
        public string Curp { get; set; }
        public string RegistroPatronal { get; set; }
        public EntidadSNCFEntity EntidadSNCF { get; set; }
    }

    public class EntidadSNCFEntity
    {
        public string OrigenRecurso { get; set; }
        public decimal MontoRecursoPropio { get; set; }
    }

    public class ReceptorEntity
    {
        public string ClaveEntFed { get; set; }
        public decimal SalarioDiarioIntegrado { get; set; }
        public decimal SalarioBaseCotApor { get; set; }
        public string Banco { get; set; }
        public string PeriodicidadPago { get; set; }
        public string RiesgoPuesto { get; set; }
        public string Puesto { get; set; }
        public string Departamento { get; set; }
        public string NumEmpleado { get; set; }
        public string TipoRegimen { get; set; }
        public string TipoJornada { get; set; }
        public string Sindicalizado { get; set; }
        public string TipoContrato { get; set; }
        public string Antigüedad { get; set; }
        public DateTime FechaInicioRelLaboral { get; set; }
        public string NumSeguridadSocial { get; set; }
        public string Curp { get; set; }
        public string CuentaBancaria { get; set; }
        public List<SubContratacionEntity> SubContrataciones { get; set; }
    }

    public class SubContratacionEntity
    {
        public string RfcLabora { get; set; }
        public decimal PorcentajeTiempo { get; set; }
    }

    public class PercepcionesEntity
    {
        public decimal TotalExento { get; set; }
        public decimal TotalGravado { get; set; }
        public decimal TotalSueldos { get; set; }
        public List<PercepcionEntity> Percepciones { get; set; }
        public JubilacionPensionRetiroEntity JubilacionPensionRetiro { get; set; }
        public SeparacionIndemnizacionEntity SeparacionIndemnizacion { get; set; }
    }

    public class PercepcionEntity
    {
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public string TipoPercepcion { get; set; }
        public decimal ImporteExento { get; set; }
        public decimal ImporteGravado { get; set; }
        public List<HorasExtraEntity> HorasExtra { get; set; }
        public AccionesOTitulosEntity AccionesOTitulos { get; set; }
    }

    public class HorasExtraEntity
    {
        public string TipoHoras { get; set; }
        public int Dias { get; set; }
        public int HorasExtra { get; set; }
        public decimal ImportePagado { get; set; }
    }

    public class AccionesOTitulosEntity
    {
        public decimal ValorMercado { get; set; }
        public decimal PrecioAlOtorgarse { get; set; }
    }

    public class JubilacionPensionRetiroEntity
    {
        public decimal TotalUnaExhibicion { get; set; }
        public decimal TotalParcialidad { get; set; }
        public decimal MontoDiario { get; set; }
        public decimal IngresoAcumulable { get; set; }
        public decimal IngresoNoAcumulable { get; set; }
    }

    public class SeparacionIndemnizacionEntity
    {
        public int NumAñosServicio { get; set; }
        public decimal TotalPagado { get; set; }
        public decimal UltimoSueldoMensOrd { get; set; }
        public decimal IngresoAcumulable { get; set; }
        public decimal IngresoNoAcumulable { get; set; }
    }
}
