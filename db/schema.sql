-- Tables of the evlatia database. Enum values are stored as their helper's text key (Cve*).

CREATE TABLE Empleados (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(120) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE EmpleadosPermisos (
	IdEmpleado INT UNSIGNED NOT NULL,
	CvePermiso VARCHAR(60) NOT NULL,
	PRIMARY KEY (IdEmpleado, CvePermiso),
	FOREIGN KEY (IdEmpleado) REFERENCES Empleados (Id)
) ENGINE=InnoDB;

CREATE TABLE MetodosPago (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL,
	Clave VARCHAR(5) NULL,
	ClaveSAT VARCHAR(5) NULL,
	CveGeneraSaldo VARCHAR(3) NOT NULL,
	CveAplicaSaldo VARCHAR(3) NOT NULL,
	CveCheque VARCHAR(3) NOT NULL,
	CveComision VARCHAR(3) NOT NULL,
	CveCredito VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

CREATE TABLE FormasCredito (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE FormasCreditoMetodosPago (
	IdFormaCredito INT UNSIGNED NOT NULL,
	IdMetodoPago INT UNSIGNED NOT NULL,
	PRIMARY KEY (IdFormaCredito, IdMetodoPago),
	FOREIGN KEY (IdFormaCredito) REFERENCES FormasCredito (Id),
	FOREIGN KEY (IdMetodoPago) REFERENCES MetodosPago (Id)
) ENGINE=InnoDB;
