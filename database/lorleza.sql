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

-- edit: the capture's taxes, passengers, reservations and extras are written again by the save;
-- the capture, purchase, poliza, payments and Operadora items stay
CREATE PROCEDURE borrarCaptura(IN _idCaptura VARCHAR(20))
BEGIN
  DECLARE vcompra INT;
  SELECT idcompra INTO vcompra FROM capturas WHERE idcaptura = _idCaptura;
  DELETE FROM impuestos_compra WHERE idcompra = vcompra;
  DELETE FROM pasajeros WHERE idcompra = vcompra;
  DELETE FROM reservaciones WHERE idcompra = vcompra;
  DELETE FROM extras WHERE idcompra = vcompra;
END$$

-- dates arrive as culture text cut to ten characters; no date sent keeps the stored one
CREATE PROCEDURE modificarCompra(IN _idcaptura VARCHAR(20), IN _reservacion VARCHAR(150),
                                 IN _subtotal DECIMAL(12,2), IN _total DECIMAL(12,2),
                                 IN _cargos_extra DECIMAL(12,2), IN _comentarios TEXT, IN _dolar INT,
                                 IN _origen VARCHAR(100), IN _destino VARCHAR(100),
                                 IN _salida VARCHAR(10), IN _regreso VARCHAR(10))
BEGIN
  DECLARE vcompra INT;
  SELECT idcompra INTO vcompra FROM capturas WHERE idcaptura = _idcaptura;
  UPDATE compras
  SET reservacion = IFNULL(_reservacion, ''), subtotal = _subtotal, total = _total,
      cargos_extra = _cargos_extra, comentarios = _comentarios, dolar = _dolar,
      origen = IFNULL(_origen, ''), destino = IFNULL(_destino, destino),
      salida = IFNULL(_salida, salida), regreso = IFNULL(_regreso, regreso)
  WHERE idcompra = vcompra;
  SELECT vcompra AS idcompra;
END$$

CREATE PROCEDURE update_item(IN _id INT, IN _nombre VARCHAR(150), IN _precio DECIMAL(12,2), IN _cantidad INT)
BEGIN
  UPDATE items SET nombre = _nombre, precio = _precio, cantidad = _cantidad WHERE idItem = _id;
END$$

-- _usuario is the alias of the user who edits; the capture keeps its seller
CREATE PROCEDURE modificarCaptura(IN _idcaptura VARCHAR(20), IN _usuario VARCHAR(45), IN _limite DATETIME)
BEGIN
  UPDATE polizas SET limite = DATE(_limite)
  WHERE idpoliza = (SELECT idpoliza FROM capturas WHERE idcaptura = _idcaptura);
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcaptura, idcliente)
  SELECT (SELECT id FROM usuarios WHERE usuario = _usuario), 'Capturas', 'Captura modificada', idcaptura, idcliente
  FROM capturas WHERE idcaptura = _idcaptura;
END$$

-- final payment: a tax line is updated by purchase and name; a card commission added with the
-- payment has no line yet and is inserted
CREATE PROCEDURE modificarImpuestoCompra(IN _nombre VARCHAR(100), IN _porcentaje DECIMAL(10,2),
                                         IN _cantidad DECIMAL(12,2), IN _idcompra INT, IN _agregar INT)
BEGIN
  IF EXISTS (SELECT 1 FROM impuestos_compra WHERE idcompra = _idcompra AND nombre = _nombre) THEN
    UPDATE impuestos_compra SET porcentaje = _porcentaje, cantidad = _cantidad, agregar = _agregar
    WHERE idcompra = _idcompra AND nombre = _nombre;
  ELSE
    INSERT INTO impuestos_compra (idcompra, nombre, porcentaje, cantidad, agregar)
    VALUES (_idcompra, _nombre, _porcentaje, _cantidad, _agregar);
  END IF;
END$$

CREATE PROCEDURE modificarPasajeros(IN _nombre VARCHAR(150), IN _tipo VARCHAR(20), IN _cantidad DECIMAL(12,2),
                                    IN _origen VARCHAR(100), IN _destino VARCHAR(100),
                                    IN _fechasalida VARCHAR(20), IN _fecharegreso VARCHAR(20),
                                    IN _redondo INT, IN _idpasajero INT, IN _asiento VARCHAR(10))
BEGIN
  UPDATE pasajeros
  SET nombre = _nombre, tipo = _tipo, cantidad = _cantidad, origen = _origen, destino = _destino,
      fechasalida = _fechasalida, fecharegreso = _fecharegreso, redondo = _redondo, asiento = IFNULL(_asiento, '')
  WHERE idpasajero = _idpasajero;
END$$

CREATE PROCEDURE modificarExtrasCompra(IN _idextra INT, IN _nombre VARCHAR(100), IN _cantidad INT, IN _total DECIMAL(12,2))
BEGIN
  UPDATE extras SET nombre = _nombre, cantidad = _cantidad, total = _total WHERE idextra = _idextra;
END$$

CREATE PROCEDURE modificarTotalCompra(IN _idcaptura VARCHAR(20), IN _subtotal DECIMAL(12,2),
                                      IN _total DECIMAL(12,2), IN _comentarios TEXT)
BEGIN
  UPDATE compras SET subtotal = _subtotal, total = _total, comentarios = _comentarios
  WHERE idcompra = (SELECT idcompra FROM capturas WHERE idcaptura = _idcaptura);
END$$

-- _usuario is the alias of the user who takes the payment
CREATE PROCEDURE bitacoraPago(IN _idcaptura VARCHAR(20), IN _usuario VARCHAR(45))
BEGIN
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcaptura, idcliente)
  SELECT (SELECT id FROM usuarios WHERE usuario = _usuario), 'Capturas', 'Pago final de captura', idcaptura, idcliente
  FROM capturas WHERE idcaptura = _idcaptura;
END$$

-- _usuario is a user id here
CREATE PROCEDURE guardarNuevoPago(IN _idCaptura VARCHAR(20), IN _usuario INT)
BEGIN
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcaptura, idcliente)
  SELECT _usuario, 'Capturas', 'Nuevo pago de captura', idcaptura, idcliente
  FROM capturas WHERE idcaptura = _idCaptura;
END$$

-- ==================================================================== cancellation and refunds

-- ==================================================================== reports

DELIMITER ;
