-- Stand-in for the application server's data: the tables the stand-in reads and writes, with sample rows.
CREATE TABLE usuarios (usuario TEXT PRIMARY KEY, clave TEXT NOT NULL);
CREATE TABLE programas (codigo TEXT PRIMARY KEY, ruta TEXT);
CREATE TABLE salidas (programa TEXT, usuario TEXT, empresa TEXT, fecha TEXT);
INSERT INTO usuarios VALUES ('admin', 'admin123');
INSERT INTO programas VALUES ('NOMINA', 'C:\Programas\Nomina.exe');
INSERT INTO programas VALUES ('CONTAB', 'C:\Programas\Contabilidad.exe');
