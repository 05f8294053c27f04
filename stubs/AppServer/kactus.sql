-- Stand-in data of the application server: a few rows in each table the calls use.
CREATE TABLE USUARIOS (usuario TEXT PRIMARY KEY, clave TEXT, empresa TEXT);
CREATE TABLE PROGRAMAS (codigo TEXT PRIMARY KEY, ruta TEXT);
CREATE TABLE SALIDAS (usuario TEXT, programa TEXT, fecha TEXT);
CREATE TABLE EMPLEADOS (codigo INTEGER PRIMARY KEY, nombre TEXT, cargo TEXT);

INSERT INTO USUARIOS VALUES ('admin', 'kactus', '001'), ('nomina', 'clave2', '002');
INSERT INTO PROGRAMAS VALUES ('NM001', 'C:\Kactus\Nomina\NM001.exe'), ('RH010', 'C:\Kactus\Personal\RH010.exe');
INSERT INTO EMPLEADOS VALUES (1, 'Ana Gómez', 'Analista'), (2, 'Luis Pérez', 'Contador'), (3, 'Marta Ruiz', NULL);
