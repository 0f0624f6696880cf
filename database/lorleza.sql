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

-- a supplier removed with bajaProveedor (activo = 0) leaves the light, hotel and name lists;
-- obtenerProveedores and obtenerProveedorPorID still return it, so its captures can be edited
CREATE PROCEDURE nuevoProveedor(IN _nombre VARCHAR(150), IN _rfc VARCHAR(20), IN _domicilio VARCHAR(250),
                                IN _cp VARCHAR(10), IN _estado VARCHAR(45), IN _ciudad VARCHAR(45),
                                IN _observaciones TEXT, IN _tipo VARCHAR(20), IN _dolar INT,
                                IN _categoria VARCHAR(45), IN _send INT)
BEGIN
  DECLARE _id INT;
  INSERT INTO proveedores (nombre, rfc, domicilio, cp, estado, ciudad, observaciones, tipo, dolar, categoria)
  VALUES (_nombre, _rfc, _domicilio, _cp, _estado, _ciudad, _observaciones, _tipo, _dolar, _categoria);
  SET _id = LAST_INSERT_ID();
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor)
  VALUES (_send, 'Proveedores', 'Nuevo proveedor', _id);
  -- obtUltimoProveedor, called next on the same connection, reads the supplier's id
  DO LAST_INSERT_ID(_id);
END$$

CREATE PROCEDURE obtUltimoProveedor()
BEGIN
  SELECT LAST_INSERT_ID() AS idproveedor;
END$$

CREATE PROCEDURE actualizarProveedor(IN _idp INT, IN _nombre VARCHAR(150), IN _rfc VARCHAR(20),
                                     IN _domicilio VARCHAR(250), IN _cp VARCHAR(10), IN _estado VARCHAR(45),
                                     IN _ciudad VARCHAR(45), IN _observaciones TEXT, IN _tipo VARCHAR(20),
                                     IN _dolar INT, IN _categoria VARCHAR(45), IN _send INT)
BEGIN
  UPDATE proveedores
  SET nombre = _nombre, rfc = _rfc, domicilio = _domicilio, cp = _cp, estado = _estado, ciudad = _ciudad,
      observaciones = _observaciones, tipo = _tipo, dolar = _dolar, categoria = _categoria
  WHERE idproveedor = _idp;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor)
  VALUES (_send, 'Proveedores', 'Proveedor editado', _idp);
END$$

CREATE PROCEDURE bajaProveedor(IN _idProveedor INT, IN _idUsuario INT, IN _nombreProveedor VARCHAR(150))
BEGIN
  UPDATE proveedores SET activo = 0 WHERE idproveedor = _idProveedor;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor)
  VALUES (_idUsuario, 'Proveedores', CONCAT('Baja del proveedor ', _nombreProveedor), _idProveedor);
END$$

CREATE PROCEDURE obtenerProveedores()
BEGIN
  SELECT idproveedor, nombre, rfc, domicilio, cp, estado, ciudad, observaciones, tipo, dolar, categoria
  FROM proveedores ORDER BY nombre;
END$$

CREATE PROCEDURE obtenerProveedorPorID(IN _idProveedor INT)
BEGIN
  SELECT idproveedor, nombre, rfc, domicilio, cp, estado, ciudad, observaciones, tipo, dolar, categoria
  FROM proveedores WHERE idproveedor = _idProveedor;
END$$

CREATE PROCEDURE obtenerProveedoresLight()
BEGIN
  SELECT idproveedor, nombre, estado, ciudad, tipo FROM proveedores WHERE activo = 1 ORDER BY nombre;
END$$

CREATE PROCEDURE obtenerHoteles()
BEGIN
  SELECT idproveedor, nombre, rfc, domicilio, cp, estado, ciudad, observaciones, tipo, dolar
  FROM proveedores WHERE activo = 1 AND tipo = 'Hotel' ORDER BY nombre;
END$$

CREATE PROCEDURE nombresProveedores()
BEGIN
  SELECT idproveedor, nombre FROM proveedores WHERE activo = 1 ORDER BY nombre;
END$$

CREATE PROCEDURE nuevoContacto(IN _nombre VARCHAR(100), IN _puesto VARCHAR(100), IN _correo VARCHAR(100),
                               IN _tel1 VARCHAR(20), IN _tel2 VARCHAR(20), IN _idp INT)
BEGIN
  INSERT INTO contactos (idproveedor, nombre, puesto, correo, telefono_fijo, telefono_movil)
  VALUES (_idp, _nombre, _puesto, _correo, _tel1, _tel2);
END$$

CREATE PROCEDURE actualizarContacto(IN _idcontacto INT, IN _nombre VARCHAR(100), IN _puesto VARCHAR(100),
                                    IN _correo VARCHAR(100), IN _telefono_fijo VARCHAR(20),
                                    IN _telefono_movil VARCHAR(20))
BEGIN
  UPDATE contactos
  SET nombre = _nombre, puesto = _puesto, correo = _correo, telefono_fijo = _telefono_fijo,
      telefono_movil = _telefono_movil
  WHERE idcontacto = _idcontacto;
END$$

CREATE PROCEDURE borrarContacto(IN _id INT)
BEGIN
  DELETE FROM contactos WHERE idcontacto = _id;
END$$

CREATE PROCEDURE obtenerContactosPorId(IN _idp INT)
BEGIN
  SELECT idcontacto, nombre, puesto, correo, telefono_fijo, telefono_movil
  FROM contactos WHERE idproveedor = _idp ORDER BY idcontacto;
END$$

CREATE PROCEDURE nuevoBanco(IN _razon_social VARCHAR(150), IN _banco VARCHAR(100), IN _cuenta VARCHAR(30),
                            IN _clabe VARCHAR(30), IN _idp INT)
BEGIN
  INSERT INTO bancos (idproveedor, razon_social, banco, cuenta, clabe)
  VALUES (_idp, _razon_social, _banco, _cuenta, _clabe);
END$$

CREATE PROCEDURE actualizarBanco(IN _idbanco INT, IN _razon_social VARCHAR(150), IN _banco VARCHAR(100),
                                 IN _cuenta VARCHAR(30), IN _clabe VARCHAR(30))
BEGIN
  UPDATE bancos SET razon_social = _razon_social, banco = _banco, cuenta = _cuenta, clabe = _clabe
  WHERE idbanco = _idbanco;
END$$

CREATE PROCEDURE borrarBanco(IN _id INT)
BEGIN
  DELETE FROM bancos WHERE idbanco = _id;
END$$

CREATE PROCEDURE obtenerBancosPorId(IN _id INT)
BEGIN
  SELECT idbanco, razon_social, banco, cuenta, clabe FROM bancos WHERE idproveedor = _id ORDER BY idbanco;
END$$

CREATE PROCEDURE nuevoImpuesto(IN _impuesto VARCHAR(100), IN _porcentaje DECIMAL(10,2), IN _incluido TINYINT(1),
                               IN _idproveedor INT)
BEGIN
  INSERT INTO impuestos (idproveedor, impuesto, porcentaje, incluido)
  VALUES (_idproveedor, _impuesto, _porcentaje, _incluido);
END$$

CREATE PROCEDURE actualizarImpuesto(IN _idimpuesto INT, IN _impuesto VARCHAR(100), IN _porcentaje DECIMAL(10,2),
                                    IN _incluido TINYINT(1))
BEGIN
  UPDATE impuestos SET impuesto = _impuesto, porcentaje = _porcentaje, incluido = _incluido
  WHERE idimpuesto = _idimpuesto;
END$$

CREATE PROCEDURE borrarImpuesto(IN _id INT)
BEGIN
  DELETE FROM impuestos WHERE idimpuesto = _id;
END$$

CREATE PROCEDURE obtenerImpuestosPorId(IN _idp INT)
BEGIN
  SELECT idimpuesto, impuesto, porcentaje, incluido FROM impuestos WHERE idproveedor = _idp ORDER BY idimpuesto;
END$$

-- ==================================================================== rates

-- ==================================================================== captures

-- ==================================================================== modify and final payment

-- ==================================================================== cancellation and refunds

-- ==================================================================== reports

DELIMITER ;
