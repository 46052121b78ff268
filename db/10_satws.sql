-- SAT web-service client (CLS_SATWSProcess): the company's e.firma (FIEL) read by CLS_FIEL_BAL, and the verifications
-- stored and read back by CLS_Verificacion_BAL.
DROP TABLE IF EXISTS Fiel;
CREATE TABLE Fiel (
    Id SERIAL PRIMARY KEY,
    Rfc varchar(13),
    Certificado varchar(8000),   -- the .cer (DER), base64
    LlavePrivada varchar(8000),  -- the .key (PKCS#8 encrypted with the password, DER), base64
    Password varchar(100),
    FechaRegistro timestamp
);

DROP TABLE IF EXISTS Verificacion;
CREATE TABLE Verificacion (
    Id SERIAL PRIMARY KEY,
    IdSolicitud varchar(50),
    RFCSolicitante varchar(13),
    EstadoSolicitud varchar(10),
    CodigoEstadoSolicitud varchar(10),
    CodEstatus varchar(10),
    Mensaje varchar(500),
    NumeroCFDIs int,
    IdsPaquete varchar(8000),    -- comma-separated package ids
    EstatusAuditaNET int,
    FechaVerificacion timestamp
);
