-- Tables of the command line (CLS_Execute) and of the per-day metadata counts (CLS_AnalisisMetadatos), with seed rows.

-- Users of the program (CLS_Execute.Login, CLS_USUARIO). cPASS holds the password encoded by PROCNASA.Funciones.Codifica_
-- (here SHA-256, lower-case hex). Seed user: admin / admin.
DROP TABLE IF EXISTS CNF_USUARIO;
CREATE TABLE CNF_USUARIO (
    Id SERIAL PRIMARY KEY,
    cLOGIN varchar(50) NOT NULL,
    cPASS varchar(100) NOT NULL,
    cNOMBRE varchar(150),
    cINICIALES varchar(10)
);
INSERT INTO CNF_USUARIO (cLOGIN, cPASS, cNOMBRE, cINICIALES)
VALUES ('admin', '8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918', 'Administrador', 'ADM');

-- The company of the database (eBook company book, CLS_CompaniaBAL).
DROP TABLE IF EXISTS Compania;
CREATE TABLE Compania (
    Id SERIAL PRIMARY KEY,
    Rfc varchar(13) NOT NULL,
    RazonSocial varchar(250)
);
INSERT INTO Compania (Rfc, RazonSocial) VALUES ('AAA010101AAA', 'EMPRESA DE PRUEBA SA DE CV');

-- CFDI counted per day from the SAT metadata (CLS_SatCfdiDiario_BAL): one row per day and direction
-- (TipoComprobante: 0 Emitidos, 1 Recibidos).
DROP TABLE IF EXISTS SatCfdiDiario;
CREATE TABLE SatCfdiDiario (
    Id SERIAL PRIMARY KEY,
    Fecha timestamp NOT NULL,
    TipoComprobante int NOT NULL,
    Cantidad int NOT NULL,
    MasQuinientos boolean NOT NULL
);
