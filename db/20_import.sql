-- Tables of the CFDI import (CLS_ImportarCFDISATv2, CLS_LoaderDataSet) and the general configuration, with seed rows.
SET client_min_messages = warning;

-- General configuration of AuditaNET (CLS_GeneralConfig_BAL): one row. Folders without a drive are relative to the
-- program folder (DownloadZipPath, ImportErrorPath) or to the current folder (Folder*; the import errors go to
-- <FolderFacturasEmitidas>\Errores). TipoFecha: date a voucher is registered with, 0 issue date, 1 stamp date.
DROP TABLE IF EXISTS ConfiguracionGeneral;
CREATE TABLE ConfiguracionGeneral (
    Id SERIAL PRIMARY KEY,
    EsDemo boolean NOT NULL,
    DownloadZipPath varchar(500) NOT NULL,
    ImportErrorPath varchar(500) NOT NULL,
    FolderFacturasEmitidas varchar(500) NOT NULL,
    FolderFacturasRecibidas varchar(500) NOT NULL,
    FolderRetencionesEmitidas varchar(500) NOT NULL,
    FolderRetencionesRecibidas varchar(500) NOT NULL,
    TipoFecha int NOT NULL,
    EstadoDeCuentaCombustible boolean NOT NULL,
    AutoImmportClient boolean NOT NULL,
    AutoImmportSupplier boolean NOT NULL,
    AutoImportSupplierProduct boolean NOT NULL,
    AutoImmportProduct boolean NOT NULL,
    AutoImmportTrabajador boolean NOT NULL,
    AutoImportTrabajadorProduct boolean NOT NULL
);
INSERT INTO ConfiguracionGeneral (EsDemo, DownloadZipPath, ImportErrorPath, FolderFacturasEmitidas, FolderFacturasRecibidas,
    FolderRetencionesEmitidas, FolderRetencionesRecibidas, TipoFecha, EstadoDeCuentaCombustible, AutoImmportClient, AutoImmportSupplier,
    AutoImportSupplierProduct, AutoImmportProduct, AutoImmportTrabajador, AutoImportTrabajadorProduct)
VALUES (false, 'Descargas', 'ImportacionXML', 'Comprobantes Fiscales Emitidas Descargados', 'Comprobantes Fiscales Recibidas Descargados',
    'Retenciones Emitidas Descargadas', 'Retenciones Recibidas Descargadas', 0, false, true, true, false, false, true, false);

-- Catalogs the loader reads when it starts (Guardata stand-ins): the SAT voucher groupings and the complements.
DROP TABLE IF EXISTS gdAgrupacionesSAT;
CREATE TABLE gdAgrupacionesSAT (Id SERIAL PRIMARY KEY, Clave varchar(10) NOT NULL, Descripcion varchar(100) NOT NULL);
INSERT INTO gdAgrupacionesSAT (Clave, Descripcion) VALUES ('I', 'Ingreso'), ('E', 'Egreso'), ('T', 'Traslado'), ('N', 'Nómina'), ('P', 'Pago');
DROP TABLE IF EXISTS gdComplementosConceptos;
CREATE TABLE gdComplementosConceptos (Id SERIAL PRIMARY KEY, Clave varchar(30) NOT NULL, Descripcion varchar(100) NOT NULL);
INSERT INTO gdComplementosConceptos (Clave, Descripcion) VALUES ('TimbreFiscalDigital', 'Timbre fiscal digital'), ('Nomina', 'Nómina 1.2'),
    ('ImpuestosLocales', 'Impuestos locales'), ('Pagos', 'Recepción de pagos'), ('CartaPorte', 'Carta Porte');

-- eBook books (CLS_Book, CLS_MAESTRA): key, tables, template and the next free folio, which the save reserves and advances.
DROP TABLE IF EXISTS ebLibros;
CREATE TABLE ebLibros (Id SERIAL PRIMARY KEY, Clave varchar(100) NOT NULL, TablaEncabezado varchar(100) NOT NULL, TablaDetalle varchar(100) NOT NULL,
    TemplateId int, Folio int NOT NULL);
INSERT INTO ebLibros (Clave, TablaEncabezado, TablaDetalle, TemplateId, Folio) VALUES
    ('CFDIMAESTRA', 'impCfdiMaestra', 'impCfdiMaestra', NULL, 1),
    ('CFDIMAESTRADETALLE', 'impCfdiMaestraDetalle', 'impCfdiMaestraDetalle', NULL, 1),
    ('CFDIMAESTRACUENTAPREDIAL', 'impCfdiMaestraCuentaPredial', 'impCfdiMaestraCuentaPredial', NULL, 1),
    ('CFDIMAESTRARELACIONADOS', 'impCfdiMaestraRelacionados', 'impCfdiMaestraRelacionados', NULL, 1),
    ('GDCLIENTES', 'gdClientes', 'gdClientes', NULL, 1),
    ('GDPROVEEDORES', 'gdProveedores', 'gdProveedores', NULL, 1),
    ('GDEMPLEADOS', 'gdEmpleados', 'gdEmpleados', NULL, 1),
    ('GDPRODUCTOS', 'gdProductos', 'gdProductos', NULL, 1),
    ('GDPRODUCTOSCOMPRADOS', 'gdProductosComprados', 'gdProductosComprados', NULL, 1),
    ('GDPRODUCTOSUSADOS', 'gdProductosUsados', 'gdProductosUsados', NULL, 1),
    ('impcfdiMaestraCuentaPredialAduana', 'impCuentaPredialAduana', 'impCuentaPredialAduana', 1, 1);
-- Fields of the book templates (CLS_Template): the additional book of property-tax accounts and customs numbers.
DROP TABLE IF EXISTS ebPlantillaCampos;
CREATE TABLE ebPlantillaCampos (Id SERIAL PRIMARY KEY, TemplateId int NOT NULL, FieldName varchar(100) NOT NULL, FieldType varchar(20) NOT NULL,
    Length int, SectionType varchar(1) NOT NULL);
INSERT INTO ebPlantillaCampos (TemplateId, FieldName, FieldType, Length, SectionType) VALUES (1, 'UUID', 'TEXTO', 40, 'E'), (1, 'Tipo', 'TEXTO', 10, 'E'),
    (1, 'Numero', 'TEXTO', 150, 'E');

-- Field mapping of the import (CLS_FieldsImport_BAL), in the order the save processes the tables: each table the loader
-- fills goes to a book (folios) and a destination table, column by column (the loader columns, then the control
-- columns the importer adds). SqlBulkCopy matches the destination names case-sensitively with the names the database
-- reports, which PostgreSQL gives in lower case: ColumnDestino is stored that way.
DROP TABLE IF EXISTS impCamposImportacionDetalle;
DROP TABLE IF EXISTS impCamposImportacion;
CREATE TABLE impCamposImportacion (Id SERIAL PRIMARY KEY, Producto varchar(50) NOT NULL, Orden int NOT NULL, BookOrigen varchar(100) NOT NULL,
    BookDestino varchar(100) NOT NULL, BookDestinoInterno varchar(100) NOT NULL);
CREATE TABLE impCamposImportacionDetalle (Id SERIAL PRIMARY KEY, IdCampo int NOT NULL REFERENCES impCamposImportacion (Id),
    ColumnOrigen varchar(100) NOT NULL, ColumnDestino varchar(100) NOT NULL);
INSERT INTO impCamposImportacion (Producto, Orden, BookOrigen, BookDestino, BookDestinoInterno) VALUES
    ('Contabilidad', 1, 'cfdiMaestra', 'CFDIMAESTRA', 'impCfdiMaestra'),
    ('Contabilidad', 2, 'cfdiMaestraDetalle', 'CFDIMAESTRADETALLE', 'impCfdiMaestraDetalle'),
    ('Contabilidad', 3, 'cfdiMaestraCuentaPredial', 'CFDIMAESTRACUENTAPREDIAL', 'impCfdiMaestraCuentaPredial'),
    ('Contabilidad', 4, 'cfdiMaestraRelacionados', 'CFDIMAESTRARELACIONADOS', 'impCfdiMaestraRelacionados'),
    ('Contabilidad', 5, 'catClientes', 'GDCLIENTES', 'gdClientes'),
    ('Contabilidad', 6, 'catProveedores', 'GDPROVEEDORES', 'gdProveedores'),
    ('Contabilidad', 7, 'catEmpleados', 'GDEMPLEADOS', 'gdEmpleados'),
    ('Contabilidad', 8, 'catProductosVenta', 'GDPRODUCTOS', 'gdProductos'),
    ('Contabilidad', 9, 'catProductosCompra', 'GDPRODUCTOSCOMPRADOS', 'gdProductosComprados'),
    ('Contabilidad', 10, 'catConceptosNomina', 'GDPRODUCTOSUSADOS', 'gdProductosUsados');
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('_pos'), ('_stt'), ('id'), ('UUID'), ('Version'), ('Serie'), ('Folio'), ('Fecha'), ('FechaTimbrado'),
        ('FechaRegistro'), ('TipoDeComprobante'), ('FormaPago'), ('MetodoPago'), ('Moneda'), ('TipoCambio'),
        ('SubTotal'), ('Descuento'), ('Total'), ('LugarExpedicion'), ('Exportacion'), ('RfcEmisor'), ('NombreEmisor'),
        ('RegimenFiscalEmisor'), ('RfcReceptor'), ('NombreReceptor'), ('UsoCFDI'), ('DomicilioFiscalReceptor'),
        ('RegimenFiscalReceptor'), ('TotalImpuestosTrasladados'), ('TotalImpuestosRetenidos'), ('IVATrasladado'),
        ('IEPSTrasladado'), ('IVARetenido'), ('ISRRetenido'), ('TotalTrasladosLocales'), ('TotalRetencionesLocales'),
        ('NoCertificadoSAT'), ('RfcProvCertif'), ('Complementos'), ('Emitido'), ('IdSolicitud'), ('SolicitudId'),
        ('RutaXML'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'cfdiMaestra';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('_pos'), ('_stt'), ('id'), ('idMaestra'), ('ClaveProdServ'), ('NoIdentificacion'), ('Cantidad'),
        ('ClaveUnidad'), ('Unidad'), ('Descripcion'), ('ValorUnitario'), ('Importe'), ('Descuento'), ('ObjetoImp'),
        ('IVATrasladado'), ('IEPSTrasladado'), ('IVARetenido'), ('ISRRetenido'), ('NumeroPedimento'),
        ('ComplementoConcepto'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'cfdiMaestraDetalle';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('_pos'), ('_stt'), ('id'), ('Numero'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'cfdiMaestraCuentaPredial';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('_pos'), ('_stt'), ('id'), ('idMaestra'), ('UUID'), ('TipoRelacion'), ('UUIDRelacionado'), ('_ETbBookID'),
        ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'cfdiMaestraRelacionados';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('ClaveRegistro'), ('Rfc'), ('Nombre'), ('UsoCFDI'), ('RegimenFiscal'), ('DomicilioFiscal'), ('_ETbBookID'),
        ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'catClientes';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('ClaveRegistro'), ('Rfc'), ('Nombre'), ('RegimenFiscal'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'catProveedores';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('ClaveRegistro'), ('NumEmpleado'), ('Rfc'), ('Nombre'), ('Curp'), ('NumSeguridadSocial'), ('Puesto'),
        ('Departamento'), ('FechaInicioRelLaboral'), ('PeriodicidadPago'), ('SalarioDiarioIntegrado'), ('_ETbBookID'),
        ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'catEmpleados';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('ClaveRegistro'), ('ClaveProdServ'), ('NoIdentificacion'), ('Descripcion'), ('ClaveUnidad'), ('Unidad'),
        ('ValorUnitario'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'catProductosVenta';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('ClaveRegistro'), ('ClaveProdServ'), ('NoIdentificacion'), ('Descripcion'), ('ClaveUnidad'), ('Unidad'),
        ('ValorUnitario'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'catProductosCompra';
INSERT INTO impCamposImportacionDetalle (IdCampo, ColumnOrigen, ColumnDestino) SELECT c.Id, v.o, lower(v.o) FROM impCamposImportacion c,
    (VALUES ('ClaveRegistro'), ('Tipo'), ('TipoSAT'), ('Clave'), ('Concepto'), ('Importe'), ('_ETbBookID'), ('_EFechaReg')) AS v (o) WHERE c.BookOrigen = 'catConceptosNomina';

-- Destination tables of the save (SqlBulkCopy, through the SQL Server stand-in). Id is the folio the save gives each row; impCfdiMaestra
-- is also where the loader looks a UUID up (already stored or not), and where cancellations are marked.
DROP TABLE IF EXISTS impCfdiMaestra;
CREATE TABLE impCfdiMaestra (
    _pos int,
    _stt int,
    Id int PRIMARY KEY,
    UUID varchar(40),
    Version varchar(5),
    Serie varchar(25),
    Folio varchar(40),
    Fecha timestamp,
    FechaTimbrado timestamp,
    FechaRegistro timestamp,
    TipoDeComprobante varchar(2),
    FormaPago varchar(3),
    MetodoPago varchar(3),
    Moneda varchar(3),
    TipoCambio numeric(18,6),
    SubTotal numeric(18,6),
    Descuento numeric(18,6),
    Total numeric(18,6),
    LugarExpedicion varchar(5),
    Exportacion varchar(2),
    RfcEmisor varchar(13),
    NombreEmisor varchar(250),
    RegimenFiscalEmisor varchar(50),
    RfcReceptor varchar(13),
    NombreReceptor varchar(250),
    UsoCFDI varchar(4),
    DomicilioFiscalReceptor varchar(5),
    RegimenFiscalReceptor varchar(3),
    TotalImpuestosTrasladados numeric(18,6),
    TotalImpuestosRetenidos numeric(18,6),
    IVATrasladado numeric(18,6),
    IEPSTrasladado numeric(18,6),
    IVARetenido numeric(18,6),
    ISRRetenido numeric(18,6),
    TotalTrasladosLocales numeric(18,6),
    TotalRetencionesLocales numeric(18,6),
    NoCertificadoSAT varchar(20),
    RfcProvCertif varchar(13),
    Complementos varchar(250),
    Emitido boolean,
    IdSolicitud varchar(40),
    SolicitudId int,
    RutaXML varchar(500),
    _ETbBookID int,
    _EFechaReg timestamp,
    Cancelado boolean,
    MensajeCancelacion varchar(500),
    FechaCancelacion timestamp
);
DROP TABLE IF EXISTS impCfdiMaestraDetalle;
CREATE TABLE impCfdiMaestraDetalle (
    _pos int,
    _stt int,
    Id int PRIMARY KEY,
    idMaestra int,
    ClaveProdServ varchar(8),
    NoIdentificacion varchar(100),
    Cantidad numeric(18,6),
    ClaveUnidad varchar(3),
    Unidad varchar(20),
    Descripcion varchar(1000),
    ValorUnitario numeric(18,6),
    Importe numeric(18,6),
    Descuento numeric(18,6),
    ObjetoImp varchar(2),
    IVATrasladado numeric(18,6),
    IEPSTrasladado numeric(18,6),
    IVARetenido numeric(18,6),
    ISRRetenido numeric(18,6),
    NumeroPedimento varchar(250),
    ComplementoConcepto varchar(250),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS impCfdiMaestraCuentaPredial;
CREATE TABLE impCfdiMaestraCuentaPredial (
    _pos int,
    _stt int,
    Id int,
    Numero varchar(150),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS impCfdiMaestraRelacionados;
CREATE TABLE impCfdiMaestraRelacionados (
    _pos int,
    _stt int,
    Id int PRIMARY KEY,
    idMaestra int,
    UUID varchar(40),
    TipoRelacion varchar(2),
    UUIDRelacionado varchar(40),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS gdClientes;
CREATE TABLE gdClientes (
    Id SERIAL PRIMARY KEY,
    ClaveRegistro varchar(20),
    Rfc varchar(13),
    Nombre varchar(250),
    UsoCFDI varchar(4),
    RegimenFiscal varchar(3),
    DomicilioFiscal varchar(5),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS gdProveedores;
CREATE TABLE gdProveedores (
    Id SERIAL PRIMARY KEY,
    ClaveRegistro varchar(20),
    Rfc varchar(13),
    Nombre varchar(250),
    RegimenFiscal varchar(50),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS gdEmpleados;
CREATE TABLE gdEmpleados (
    Id SERIAL PRIMARY KEY,
    ClaveRegistro varchar(20),
    NumEmpleado varchar(15),
    Rfc varchar(13),
    Nombre varchar(250),
    Curp varchar(18),
    NumSeguridadSocial varchar(15),
    Puesto varchar(100),
    Departamento varchar(100),
    FechaInicioRelLaboral timestamp,
    PeriodicidadPago varchar(2),
    SalarioDiarioIntegrado numeric(18,6),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS gdProductos;
CREATE TABLE gdProductos (
    Id SERIAL PRIMARY KEY,
    ClaveRegistro varchar(20),
    ClaveProdServ varchar(8),
    NoIdentificacion varchar(100),
    Descripcion varchar(1000),
    ClaveUnidad varchar(3),
    Unidad varchar(20),
    ValorUnitario numeric(18,6),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS gdProductosComprados;
CREATE TABLE gdProductosComprados (
    Id SERIAL PRIMARY KEY,
    ClaveRegistro varchar(20),
    ClaveProdServ varchar(8),
    NoIdentificacion varchar(100),
    Descripcion varchar(1000),
    ClaveUnidad varchar(3),
    Unidad varchar(20),
    ValorUnitario numeric(18,6),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS gdProductosUsados;
CREATE TABLE gdProductosUsados (
    Id SERIAL PRIMARY KEY,
    ClaveRegistro varchar(20),
    Tipo varchar(1),
    TipoSAT varchar(3),
    Clave varchar(15),
    Concepto varchar(250),
    Importe numeric(18,6),
    _ETbBookID int,
    _EFechaReg timestamp
);
DROP TABLE IF EXISTS impCuentaPredialAduana;
CREATE TABLE impCuentaPredialAduana (Id SERIAL PRIMARY KEY, UUID varchar(40), Tipo varchar(10), Numero varchar(150), IdCfdiMaestra int,
    UsuarioAsocia varchar(10));

-- Download sessions of the web-service import (CLS_ImportarCFDISATv2.ImportWeb, CLS_SATProcess_DAL): the session flags,
-- its downloaded CFDI (TipoCFDI 0 issued, 1 received), its messages, and the cancelled vouchers registered.
DROP TABLE IF EXISTS satProceso;
CREATE TABLE satProceso (
    Id SERIAL PRIMARY KEY,
    CompleteCancel boolean NOT NULL,
    CompleteDownload boolean NOT NULL,
    KeepFiles boolean NOT NULL,
    ImportClients boolean NOT NULL,
    ImportProducts boolean NOT NULL,
    ImportSuppliers boolean NOT NULL,
    ImportSupplierProduct boolean NOT NULL,
    ImportEmployes boolean NOT NULL,
    ImportEmployeProduct boolean NOT NULL,
    CompleteImportEmitidas boolean,
    FallasImportEmitidas varchar(4000),
    CompleteImportRecibidas boolean,
    FallasImportRecibidas varchar(4000)
);
DROP TABLE IF EXISTS satProcesoCFDI;
CREATE TABLE satProcesoCFDI (Id SERIAL PRIMARY KEY, SesionId int NOT NULL, TipoCFDI int NOT NULL, UUID varchar(40) NOT NULL,
    Descargado boolean NOT NULL, Importado boolean NOT NULL, IsCanceled boolean NOT NULL, ErrorCancel varchar(500), MensajeImportacion varchar(4000));
DROP TABLE IF EXISTS satProcesoMensajes;
CREATE TABLE satProcesoMensajes (Id SERIAL PRIMARY KEY, SesionId int NOT NULL, Fecha timestamp NOT NULL, Mensaje varchar(4000));
DROP TABLE IF EXISTS impCfdiCancelados;
CREATE TABLE impCfdiCancelados (Id SERIAL PRIMARY KEY, SesionId int NOT NULL, UUID varchar(40) NOT NULL, Mensaje varchar(500), FechaRegistro timestamp NOT NULL);
