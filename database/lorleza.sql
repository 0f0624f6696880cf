-- Lorleza: database, user, tables and the stored procedures the program calls.
-- Load it on MySQL or MariaDB as an administrator:  mysql -u root -p < database/lorleza.sql
-- conexion.txt (server, port, database, user, password) must name the database and user below.

CREATE DATABASE lorleza CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'lorleza'@'localhost' IDENTIFIED BY 'lorleza';
CREATE USER IF NOT EXISTS 'lorleza'@'%' IDENTIFIED BY 'lorleza';
GRANT ALL PRIVILEGES ON lorleza.* TO 'lorleza'@'localhost';
GRANT ALL PRIVILEGES ON lorleza.* TO 'lorleza'@'%';
GRANT SELECT ON mysql.proc TO 'lorleza'@'localhost';
GRANT SELECT ON mysql.proc TO 'lorleza'@'%';
FLUSH PRIVILEGES;

USE lorleza;

-- ==================================================================== tables

CREATE TABLE usuarios (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  usuario VARCHAR(45) NOT NULL UNIQUE,
  nombre VARCHAR(255) NOT NULL,
  pass CHAR(64) NOT NULL,
  permiso_nivel INT NOT NULL,
  activo INT NOT NULL DEFAULT 1
);

CREATE TABLE clientes (
  matricula INT NOT NULL PRIMARY KEY,
  adscripcion VARCHAR(45) NOT NULL DEFAULT '',
  nombre VARCHAR(100) NOT NULL DEFAULT '',
  direccion VARCHAR(250) NOT NULL DEFAULT '',
  telefono VARCHAR(14) NOT NULL DEFAULT '',
  celular VARCHAR(45) NOT NULL DEFAULT '',
  codigo VARCHAR(5) NOT NULL DEFAULT '',
  estado VARCHAR(45) NOT NULL DEFAULT '',
  ciudad VARCHAR(45) NOT NULL DEFAULT '',
  correo VARCHAR(100) NOT NULL DEFAULT '',
  correo_extra VARCHAR(100) NOT NULL DEFAULT '',
  comentarios TEXT,
  saldo_a_favor DECIMAL(12,2) NOT NULL DEFAULT 0
);

CREATE TABLE proveedores (
  idproveedor INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(150) NOT NULL,
  rfc VARCHAR(20) NOT NULL DEFAULT '',
  domicilio VARCHAR(250) NOT NULL DEFAULT '',
  cp VARCHAR(10) NOT NULL DEFAULT '',
  estado VARCHAR(45) NOT NULL DEFAULT '',
  ciudad VARCHAR(45) NOT NULL DEFAULT '',
  observaciones TEXT,
  tipo VARCHAR(20) NOT NULL,
  dolar INT NOT NULL DEFAULT 0,
  categoria VARCHAR(45) NULL,
  activo INT NOT NULL DEFAULT 1
);

CREATE TABLE contactos (
  idcontacto INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idproveedor INT NOT NULL,
  nombre VARCHAR(100) NOT NULL DEFAULT '',
  puesto VARCHAR(100) NOT NULL DEFAULT '',
  correo VARCHAR(100) NOT NULL DEFAULT '',
  telefono_fijo VARCHAR(20) NOT NULL DEFAULT '',
  telefono_movil VARCHAR(20) NOT NULL DEFAULT '',
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor)
);

CREATE TABLE bancos (
  idbanco INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idproveedor INT NOT NULL,
  razon_social VARCHAR(150) NOT NULL DEFAULT '',
  banco VARCHAR(100) NOT NULL DEFAULT '',
  cuenta VARCHAR(30) NOT NULL DEFAULT '',
  clabe VARCHAR(30) NOT NULL DEFAULT '',
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor)
);

-- default taxes of a supplier; incluido is TINYINT(1) because its reader compares it with "True"
CREATE TABLE impuestos (
  idimpuesto INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idproveedor INT NOT NULL,
  impuesto VARCHAR(100) NOT NULL,
  porcentaje DECIMAL(10,2) NOT NULL DEFAULT 0,
  incluido TINYINT(1) NOT NULL DEFAULT 0,
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor)
);

CREATE TABLE contratos (
  idcontrato INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idproveedor INT NOT NULL,
  contrato LONGBLOB NOT NULL,
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor)
);

-- hotel rate seasons; fechaInicio and fechaFinal are both inclusive
CREATE TABLE temporadas (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idproveedor INT NOT NULL,
  tipoHabitacion VARCHAR(100) NOT NULL,
  fechaInicio DATE NOT NULL,
  fechaFinal DATE NOT NULL,
  lunes TINYINT(1) NOT NULL DEFAULT 0,
  martes TINYINT(1) NOT NULL DEFAULT 0,
  miercoles TINYINT(1) NOT NULL DEFAULT 0,
  jueves TINYINT(1) NOT NULL DEFAULT 0,
  viernes TINYINT(1) NOT NULL DEFAULT 0,
  sabado TINYINT(1) NOT NULL DEFAULT 0,
  domingo TINYINT(1) NOT NULL DEFAULT 0,
  adultoAdicional DECIMAL(12,2) NOT NULL DEFAULT 0,
  menorAdicional DECIMAL(12,2) NOT NULL DEFAULT 0,
  juniorAdicional DECIMAL(12,2) NOT NULL DEFAULT 0,
  tarifa DECIMAL(12,2) NOT NULL DEFAULT 0,
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor)
);

-- extra-service catalogue of a hotel
CREATE TABLE servicios (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idproveedor INT NOT NULL,
  nombre VARCHAR(100) NOT NULL,
  precio DECIMAL(12,2) NOT NULL DEFAULT 0,
  cantidad INT NOT NULL DEFAULT 0,
  total DECIMAL(12,2) NOT NULL DEFAULT 0,
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor)
);

-- printed headings (grupo 'titulo') and card commissions (grupo 'comision'), read in id order
CREATE TABLE configuracion (
  id INT NOT NULL PRIMARY KEY,
  grupo VARCHAR(10) NOT NULL,
  clave VARCHAR(20) NOT NULL,
  valor VARCHAR(255) NOT NULL
);

INSERT INTO configuracion (id, grupo, clave, valor) VALUES
  (1, 'titulo', 'empresa', 'Agencia de viajes'),
  (2, 'titulo', 'subtitulo', 'Subtitulo'),
  (3, 'titulo', 'direccion', 'Direccion'),
  (4, 'titulo', 'delegacion', 'Delegacion'),
  (5, 'titulo', 'zona', 'Zona'),
  (6, 'titulo', 'telefono', 'Telefono'),
  (7, 'comision', 'debito', '0'),
  (8, 'comision', 'credito', '0'),
  (9, 'comision', '3meses', '0'),
  (10, 'comision', '6meses', '0');

-- capture folio counter
CREATE TABLE folio (
  id INT NOT NULL PRIMARY KEY,
  ultimo INT NOT NULL
);

INSERT INTO folio (id, ultimo) VALUES (1, 0);

CREATE TABLE compras (
  idcompra INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcaptura VARCHAR(20) NULL,
  reservacion VARCHAR(150) NOT NULL DEFAULT '',
  subtotal DECIMAL(12,2) NOT NULL DEFAULT 0,
  total DECIMAL(12,2) NOT NULL DEFAULT 0,
  cargos_extra DECIMAL(12,2) NOT NULL DEFAULT 0,
  comentarios TEXT,
  dolar INT NOT NULL DEFAULT 0,
  origen VARCHAR(100) NOT NULL DEFAULT '',
  destino VARCHAR(100) NULL,
  salida VARCHAR(10) NULL,
  regreso VARCHAR(10) NULL
);

-- payment policy of a capture; limite NULL means no deadline
CREATE TABLE polizas (
  idpoliza INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcaptura VARCHAR(20) NULL,
  limite DATE NULL
);

CREATE TABLE capturas (
  idcaptura VARCHAR(20) NOT NULL PRIMARY KEY,
  idcliente INT NOT NULL,
  idproveedor INT NOT NULL,
  idpoliza INT NOT NULL,
  idcompra INT NOT NULL,
  idusuario INT NOT NULL,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  cancelada INT NOT NULL DEFAULT 0,
  motivo_cancelacion TEXT NULL,
  FOREIGN KEY (idcliente) REFERENCES clientes(matricula) ON UPDATE CASCADE,
  FOREIGN KEY (idproveedor) REFERENCES proveedores(idproveedor),
  FOREIGN KEY (idpoliza) REFERENCES polizas(idpoliza),
  FOREIGN KEY (idcompra) REFERENCES compras(idcompra),
  FOREIGN KEY (idusuario) REFERENCES usuarios(id)
);

-- payments of a policy; a negative cantidad is money handed back
CREATE TABLE pagos (
  idpago INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idpoliza INT NOT NULL,
  forma VARCHAR(45) NOT NULL,
  cantidad DECIMAL(12,2) NOT NULL,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  comentarios TEXT NULL,
  FOREIGN KEY (idpoliza) REFERENCES polizas(idpoliza)
);

-- tax lines of a purchase; agregar is an INT because one reader compares it with "1"
CREATE TABLE impuestos_compra (
  idimpuesto INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcompra INT NOT NULL,
  nombre VARCHAR(100) NOT NULL,
  porcentaje DECIMAL(10,2) NOT NULL DEFAULT 0,
  cantidad DECIMAL(12,2) NOT NULL DEFAULT 0,
  agregar INT NOT NULL DEFAULT 0,
  FOREIGN KEY (idcompra) REFERENCES compras(idcompra)
);

-- passenger dates are kept as the text the program sends (it may be "Fecha abierta")
CREATE TABLE pasajeros (
  idpasajero INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcompra INT NOT NULL,
  nombre VARCHAR(150) NOT NULL DEFAULT '',
  tipo VARCHAR(20) NOT NULL DEFAULT '',
  asiento VARCHAR(10) NOT NULL DEFAULT '',
  cantidad DECIMAL(12,2) NOT NULL DEFAULT 0,
  origen VARCHAR(100) NOT NULL DEFAULT '',
  destino VARCHAR(100) NOT NULL DEFAULT '',
  fechasalida VARCHAR(20) NOT NULL DEFAULT '',
  fecharegreso VARCHAR(20) NULL,
  redondo INT NOT NULL DEFAULT 0,
  FOREIGN KEY (idcompra) REFERENCES compras(idcompra)
);

CREATE TABLE reservaciones (
  idreservacion INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcompra INT NOT NULL,
  habitacion VARCHAR(100) NOT NULL DEFAULT '',
  extra_adultos DECIMAL(12,2) NOT NULL DEFAULT 0,
  extra_menores DECIMAL(12,2) NOT NULL DEFAULT 0,
  extra_junior DECIMAL(12,2) NOT NULL DEFAULT 0,
  pex INT NOT NULL DEFAULT 0,
  mnr INT NOT NULL DEFAULT 0,
  jnr INT NOT NULL DEFAULT 0,
  llegada DATE NOT NULL,
  salida DATE NOT NULL,
  noches INT NOT NULL DEFAULT 0,
  precio DECIMAL(12,2) NOT NULL DEFAULT 0,
  total DECIMAL(12,2) NOT NULL DEFAULT 0,
  FOREIGN KEY (idcompra) REFERENCES compras(idcompra)
);

-- extra services of a hotel purchase
CREATE TABLE extras (
  idextra INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcompra INT NOT NULL,
  nombre VARCHAR(100) NOT NULL DEFAULT '',
  cantidad INT NOT NULL DEFAULT 1,
  total DECIMAL(12,2) NOT NULL DEFAULT 0,
  FOREIGN KEY (idcompra) REFERENCES compras(idcompra)
);

-- items of a tour-operator package
CREATE TABLE items (
  idItem INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcompra INT NOT NULL,
  nombre VARCHAR(150) NOT NULL DEFAULT '',
  precio DECIMAL(12,2) NOT NULL DEFAULT 0,
  cantidad INT NOT NULL DEFAULT 0,
  FOREIGN KEY (idcompra) REFERENCES compras(idcompra)
);

-- how the refund of a cancelled capture splits between the supplier and RA
CREATE TABLE devoluciones (
  iddevolucion INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcaptura VARCHAR(20) NOT NULL,
  cantidad_proveedor DECIMAL(12,2) NOT NULL DEFAULT 0,
  cantidad_ra DECIMAL(12,2) NOT NULL DEFAULT 0,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- activity log; idusuario is the acting user, the other ids are what the entry refers to
CREATE TABLE bitacora (
  idbitacora INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idusuario INT NULL,
  tipo VARCHAR(20) NOT NULL,
  descripcion VARCHAR(500) NOT NULL,
  idproveedor INT NULL,
  habitacion VARCHAR(100) NULL,
  idusuario_ref INT NULL,
  idcaptura VARCHAR(20) NULL,
  idcliente INT NULL,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FOREIGN KEY (idcliente) REFERENCES clientes(matricula) ON UPDATE CASCADE
);

DELIMITER $$

-- ==================================================================== users

CREATE PROCEDURE confirmarUsuario(IN _usuario VARCHAR(45), IN _pass VARCHAR(64))
BEGIN
  SELECT usuario, permiso_nivel,
         CASE permiso_nivel WHEN 1 THEN 'Administrador' WHEN 100 THEN 'Master' WHEN 200 THEN 'Ventas' ELSE '' END AS permiso
  FROM usuarios
  WHERE usuario = _usuario AND pass = _pass AND activo = 1;
END$$

CREATE PROCEDURE nuevoUsuario(IN _nombre VARCHAR(255), IN _user VARCHAR(45), IN _pass VARCHAR(64),
                              IN _permiso INT, IN _send INT)
BEGIN
  INSERT INTO usuarios (usuario, nombre, pass, permiso_nivel) VALUES (_user, _nombre, _pass, _permiso);
  INSERT INTO bitacora (idusuario, tipo, descripcion, idusuario_ref)
  VALUES (_send, 'Usuarios', 'Nuevo usuario', LAST_INSERT_ID());
END$$

-- ==================================================================== formats

-- ==================================================================== activity log

-- ==================================================================== clients

-- ==================================================================== suppliers

-- ==================================================================== rates

-- ==================================================================== captures

-- ==================================================================== modify and final payment

-- ==================================================================== cancellation and refunds

-- ==================================================================== reports

-- sale rows (set V); the report page builds the filter over T1 capturas, T5 clientes, T6 usuarios
-- (the seller) and T7 proveedores, and it may be empty
CREATE PROCEDURE obtenerVentasBuscar(IN _whereClause TEXT)
BEGIN
  SET @ventas = CONCAT('SELECT IFNULL(DATE_FORMAT(T3.limite, ''%Y-%m-%d''), ''N/A'') AS limite, T1.idpoliza,
      (SELECT IFNULL(SUM(i.cantidad), 0) FROM impuestos_compra i WHERE i.idcompra = T2.idcompra AND i.nombre IN (''RA'', ''R/A'')) AS RA,
      T1.fecha AS fechaCaptura, IFNULL(T4.pagado, 0) AS cantidadPagada, T2.total - IFNULL(T4.pagado, 0) AS saldoPendiente,
      (SELECT IFNULL(SUM(e.total), 0) FROM extras e WHERE e.idcompra = T2.idcompra) AS serviciosExtras, T1.cancelada,
      (SELECT IFNULL(SUM(d.cantidad_proveedor), 0) FROM devoluciones d WHERE d.idcaptura = T1.idcaptura) AS cantidadProveedor,
      (SELECT IFNULL(SUM(d.cantidad_ra), 0) FROM devoluciones d WHERE d.idcaptura = T1.idcaptura) AS cantidadRA,
      T1.idcaptura AS referencia, T2.subtotal, T2.total, T2.comentarios, T2.dolar, T2.idcompra,
      T5.matricula, T5.adscripcion, T5.nombre AS nombreCliente, T5.direccion, T5.telefono, T5.celular, T5.codigo,
      T5.estado, T5.ciudad, T5.correo, T5.correo_extra, T6.id AS idusuario, T6.nombre AS nombreVendedor, T6.usuario,
      T7.nombre AS nombreProveedor, T7.tipo
    FROM capturas T1
    JOIN compras T2 ON T2.idcompra = T1.idcompra
    JOIN polizas T3 ON T3.idpoliza = T1.idpoliza
    LEFT JOIN (SELECT idpoliza, SUM(cantidad) AS pagado FROM pagos GROUP BY idpoliza) T4 ON T4.idpoliza = T1.idpoliza
    JOIN clientes T5 ON T5.matricula = T1.idcliente
    JOIN usuarios T6 ON T6.id = T1.idusuario
    JOIN proveedores T7 ON T7.idproveedor = T1.idproveedor',
    IF(_whereClause <> '', CONCAT(' WHERE ', _whereClause), ''), ' ORDER BY T1.fecha, T1.idcompra');
  PREPARE ventas FROM @ventas;
  EXECUTE ventas;
  DEALLOCATE PREPARE ventas;
END$$

CREATE PROCEDURE obtenerVentas()
BEGIN
  CALL obtenerVentasBuscar('');
END$$

CREATE PROCEDURE obtenerPagosTotales()
BEGIN
  SELECT forma, cantidad, idpoliza, fecha FROM pagos ORDER BY idpago;
END$$

CREATE PROCEDURE obtenerTodosImpuestosCompra()
BEGIN
  SELECT idcompra, nombre, cantidad FROM impuestos_compra ORDER BY idimpuesto;
END$$

CREATE PROCEDURE obtenerReportePagos()
BEGIN
  SELECT c.idcaptura, cl.matricula, cl.nombre, p.forma, p.cantidad, p.fecha
  FROM pagos p
  JOIN capturas c ON c.idpoliza = p.idpoliza
  JOIN clientes cl ON cl.matricula = c.idcliente
  ORDER BY p.fecha, p.idpago;
END$$

-- analytic report: captures of a supplier (0 = every supplier) from _desde up to, not including, _hasta
CREATE PROCEDURE select_analitico_view(IN _idproveedor INT, IN _desde DATETIME, IN _hasta DATETIME)
BEGIN
  SELECT c.idcaptura, c.cancelada, c.idcompra, c.idpoliza, c.fecha, cl.nombre, co.subtotal, co.cargos_extra, co.total,
         IFNULL(p.pagado, 0) AS cantidad_pagada, co.total - IFNULL(p.pagado, 0) AS cantidad_pendiente
  FROM capturas c
  JOIN compras co ON co.idcompra = c.idcompra
  JOIN clientes cl ON cl.matricula = c.idcliente
  LEFT JOIN (SELECT idpoliza, SUM(cantidad) AS pagado FROM pagos GROUP BY idpoliza) p ON p.idpoliza = c.idpoliza
  WHERE (_idproveedor = 0 OR c.idproveedor = _idproveedor) AND c.fecha >= _desde AND c.fecha < _hasta
  ORDER BY c.fecha, c.idcompra;
END$$

DELIMITER ;
