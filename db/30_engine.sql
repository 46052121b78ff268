-- Request engine (CLS_smartEngineBAL) and the classes it calls: the SAT requests, the user requests, the control log of
-- every step, the route table (which action follows each status), the demo packages, and, in the system database, the
-- project catalogue and the projects each user may work on (multi-company mode).

-- SAT download requests (CLS_Solicitud_BAL / CLS_Solicitud_DAL). EstatusAuditaNET holds CLS_SolicitudInfo.Estatus.
DROP TABLE IF EXISTS SATWSSolicitud;
CREATE TABLE SATWSSolicitud (
    Id SERIAL PRIMARY KEY,
    IdSolicitud varchar(50),          -- the SAT's request id; empty until sent
    IdSolicitudUsuario int,
    FechaSolicitud timestamp,
    FechaInicial timestamp,
    FechaFinal timestamp,
    RFCSolicitante varchar(13),
    RFCEmisor varchar(13),
    RFCReceptor varchar(13),
    TipoSolicitud varchar(20),
    EstatusAuditaNET int NOT NULL,
    DescEstatusAuditaNET varchar(50),
    CodEstatus varchar(10),
    Mensaje varchar(4000),
    Padre varchar(50),                -- IdSolicitud of the request split to create this one
    ImportClients boolean NOT NULL,
    ImportSuppliers boolean NOT NULL,
    ImportSuplierProduct boolean NOT NULL,
    ImportProducts boolean NOT NULL,
    ImportEmployes boolean NOT NULL,
    ImportEmployesProduct boolean NOT NULL,
    Overwrite boolean NOT NULL,
    KeepFiles boolean NOT NULL,
    VerReporte boolean NOT NULL
);

-- User download requests (CLS_SolicitudUsuario_BAL). EstatusSolicitud: 0 EnProceso, 1 Completado, 2 Detenido;
-- TipoComprobante: 0 Emitidos, 1 Recibidos; ModoEnvio: 0 Usuario, 1 Automatico.
DROP TABLE IF EXISTS SATWSSolicitudUsuario;
CREATE TABLE SATWSSolicitudUsuario (
    Id SERIAL PRIMARY KEY,
    Fecha timestamp,
    FechaInicial timestamp,
    FechaFinal timestamp,
    IdInterno varchar(50),
    TipoSolicitud varchar(20),
    TipoComprobante int NOT NULL,
    ModoEnvio int NOT NULL,
    EstatusSolicitud int NOT NULL,
    Overwrite boolean NOT NULL,
    KeepFiles boolean NOT NULL,
    ImportClients boolean NOT NULL,
    ImportSuppliers boolean NOT NULL,
    ImportSuplierProduct boolean NOT NULL,
    ImportProducts boolean NOT NULL,
    ImportEmployes boolean NOT NULL,
    ImportEmployesProduct boolean NOT NULL
);

-- Control log (CLS_controlsolicitudBAL): one row per step. Accion holds CLS_AccionInfo.Acciones, EstatusA/EstatusN
-- CLS_EstatusInfo.valEstatus (status before and after the step).
DROP TABLE IF EXISTS SATWSControlSolicitud;
CREATE TABLE SATWSControlSolicitud (
    Id SERIAL PRIMARY KEY,
    IdSolicitud varchar(50),
    IdSolicitudUsuario int NOT NULL,
    Accion int NOT NULL,
    EstatusA int NOT NULL,
    EstatusN int NOT NULL,
    Resultado varchar(4000),
    Fecha timestamp,
    Intentos int NOT NULL,
    EnCola int NOT NULL,
    Codigo varchar(10),
    Mensaje varchar(4000)
);

-- Routes (CLS_rutasolicitudesBAL.getNextStep): the action that follows each status (names of CLS_EstatusInfo.valEstatus
-- and CLS_AccionInfo.Acciones). A status without a row (Finalizado) has no next step.
DROP TABLE IF EXISTS SATWSRutaSolicitud;
CREATE TABLE SATWSRutaSolicitud (
    Id SERIAL PRIMARY KEY,
    Estatus varchar(50) NOT NULL,
    Accion varchar(50) NOT NULL
);
INSERT INTO SATWSRutaSolicitud (Estatus, Accion) VALUES
    ('Nueva', 'Enviar'),
    ('Aceptada', 'Verificar'),
    ('EnProceso', 'Verificar'),
    ('Terminada', 'PrepararDescarga'),
    ('Rechazada', 'DeterminarError'),
    ('Error', 'DeterminarError'),
    ('Vencida', 'IntentarNuevo'),
    ('PorDividir', 'Dividir'),
    ('EnColaDescarga', 'Esperar'),
    ('PorDescargar', 'Descargar'),
    ('Descargando', 'ValidarAvance'),
    ('DescargaFallida', 'DeterminarFalla'),
    ('Descargada', 'MarcarDescargada'),
    ('PorExtraer', 'Extraer'),
    ('Extrayendo', 'ValidarAvanceExtraccion'),
    ('ExtraccionFallida', 'DeterminarFallaExtraccion'),
    ('ExtraccionDetenidaPorEntorno', 'ReintentarExtraccion'),
    ('PaqueteIcompleto', 'ReintentarDescarga'),
    ('Extraido', 'MarcarExtraido'),
    ('PorImportar', 'Importar'),
    ('Importando', 'ValidarImportacion'),
    ('ImportacionFallida', 'DeterminarFallaImportacion'),
    ('ImportacionDetenidaPorEntorno', 'ReintentarImportacion'),
    ('Importada', 'MarcarImportado'),
    ('aFinalizar', 'Terminar'),
    ('Detenido', 'Detener'),
    ('DetenidoPorSAT', 'Detener');

-- Demo mode (CLS_EnvioSolicitudUsuario.DownloadConfig): the address of the demo package for each date range.
-- Empty here; a demo run adds a row whose UrlXmls points at a server on this machine.
DROP TABLE IF EXISTS SATWSDemoConfig;
CREATE TABLE SATWSDemoConfig (
    Id SERIAL PRIMARY KEY,
    FechaInicial timestamp NOT NULL,
    FechaFinal timestamp NOT NULL,
    UrlXmls varchar(500) NOT NULL
);

-- Project catalogue of the system database (CLS_Solicitud_DAL.getProject / GetProjectInfoById): each project's database.
DROP TABLE IF EXISTS CNF_PROYECTO;
CREATE TABLE CNF_PROYECTO (
    Id SERIAL PRIMARY KEY,
    Nombre varchar(150),
    EbookServer varchar(100),
    EbookUser varchar(100),
    EbookPassword varchar(100),
    EbookDatabase varchar(100),
    EstuderPassword varchar(100),
    Activo boolean NOT NULL
);
INSERT INTO CNF_PROYECTO (Nombre, EbookServer, EbookUser, EbookPassword, EbookDatabase, EstuderPassword, Activo)
VALUES ('EMPRESA DE PRUEBA', '127.0.0.1', 'auditanet', 'auditanet', 'auditanet', 'auditanet', true);

-- Projects each user (by initials, CNF_USUARIO.cINICIALES) may work on (CLS_Solicitud_DAL.GetProjectsIdPermitByUserInitials).
DROP TABLE IF EXISTS CNF_PROYECTO_USUARIO;
CREATE TABLE CNF_PROYECTO_USUARIO (
    Id SERIAL PRIMARY KEY,
    IdProyecto int NOT NULL,
    cINICIALES varchar(10) NOT NULL
);
INSERT INTO CNF_PROYECTO_USUARIO (IdProyecto, cINICIALES) VALUES (1, 'ADM');
