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

CREATE PROCEDURE obtenerUsuario(IN _usuario VARCHAR(45))
BEGIN
  SELECT id, nombre, usuario FROM usuarios WHERE usuario = _usuario;
END$$

CREATE PROCEDURE obtenerNombreUsuario(IN _usuario VARCHAR(45))
BEGIN
  SELECT nombre FROM usuarios WHERE usuario = _usuario;
END$$

-- active users only: a removed user leaves the list
CREATE PROCEDURE obtenerListaUsuarios()
BEGIN
  SELECT id, usuario, nombre, permiso_nivel FROM usuarios WHERE activo = 1 ORDER BY id;
END$$

CREATE PROCEDURE actualizarNombreUsuario(IN _uid INT, IN _nombre VARCHAR(255), IN _sendid INT)
BEGIN
  UPDATE usuarios SET nombre = _nombre WHERE id = _uid;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idusuario_ref)
  VALUES (_sendid, 'Usuarios', CONCAT('Cambio de nombre a ', _nombre), _uid);
END$$

CREATE PROCEDURE actualizarContrasenaUsuario(IN _uid INT, IN _pass VARCHAR(64), IN _sendid INT)
BEGIN
  UPDATE usuarios SET pass = _pass WHERE id = _uid;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idusuario_ref)
  VALUES (_sendid, 'Usuarios', 'Cambio de contraseña', _uid);
END$$

CREATE PROCEDURE actualizarAliasUsuario(IN _id INT, IN _alias VARCHAR(45), IN _send INT)
BEGIN
  UPDATE usuarios SET usuario = _alias WHERE id = _id;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idusuario_ref)
  VALUES (_send, 'Usuarios', CONCAT('Cambio de alias a ', _alias), _id);
END$$

CREATE PROCEDURE actualizarPermisoUsuario(IN _id INT, IN _permiso INT, IN _send INT)
BEGIN
  UPDATE usuarios SET permiso_nivel = _permiso WHERE id = _id;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idusuario_ref)
  VALUES (_send, 'Usuarios', CONCAT('Cambio de permiso a ', _permiso), _id);
END$$

-- a soft delete: captures keep their seller
CREATE PROCEDURE borrarUsuairo(IN _id INT, IN _send INT)
BEGIN
  UPDATE usuarios SET activo = 0 WHERE id = _id;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idusuario_ref)
  VALUES (_send, 'Usuarios', 'Baja de usuario', _id);
END$$

-- ==================================================================== formats

CREATE PROCEDURE obtenerTitulos()
BEGIN
  SELECT valor FROM configuracion WHERE grupo = 'titulo' ORDER BY id;
END$$

CREATE PROCEDURE actualizarTitulos(IN _empresa VARCHAR(255), IN _subtitulo VARCHAR(255), IN _direccion VARCHAR(255),
                                   IN _delegacion VARCHAR(255), IN _zona VARCHAR(255), IN _telefono VARCHAR(255))
BEGIN
  UPDATE configuracion
  SET valor = CASE clave WHEN 'empresa' THEN _empresa WHEN 'subtitulo' THEN _subtitulo
                         WHEN 'direccion' THEN _direccion WHEN 'delegacion' THEN _delegacion
                         WHEN 'zona' THEN _zona ELSE _telefono END
  WHERE grupo = 'titulo';
END$$

CREATE PROCEDURE obtenerComisiones()
BEGIN
  SELECT valor FROM configuracion WHERE grupo = 'comision' ORDER BY id;
END$$

CREATE PROCEDURE actualizarComisiones(IN _debito VARCHAR(255), IN _credito VARCHAR(255),
                                      IN _3meses VARCHAR(255), IN _6meses VARCHAR(255))
BEGIN
  UPDATE configuracion
  SET valor = CASE clave WHEN 'debito' THEN _debito WHEN 'credito' THEN _credito
                         WHEN '3meses' THEN _3meses ELSE _6meses END
  WHERE grupo = 'comision';
END$$

-- ==================================================================== activity log

CREATE PROCEDURE count_bitacoras()
BEGIN
  SELECT COUNT(*) AS num FROM bitacora;
END$$

-- one row per log entry as the log page reads it: usuario is the acting user's name (alias kept for
-- the search); referencia is the folio (Capturas), the client's name (Cliente), else the
-- referenced user, the room type of a season or the supplier's name
CREATE VIEW vista_bitacoras AS
  SELECT IFNULL(u.nombre, '') AS usuario, u.usuario AS alias, b.descripcion, b.tipo,
         CASE b.tipo WHEN 'Capturas' THEN IFNULL(b.idcaptura, '') WHEN 'Cliente' THEN IFNULL(c.nombre, '')
              ELSE COALESCE(r.nombre, NULLIF(b.habitacion, ''), p.nombre, '') END AS referencia,
         b.fecha, b.idbitacora
  FROM bitacora b
  LEFT JOIN usuarios u ON u.id = b.idusuario
  LEFT JOIN usuarios r ON r.id = b.idusuario_ref
  LEFT JOIN proveedores p ON p.idproveedor = b.idproveedor
  LEFT JOIN clientes c ON c.matricula = b.idcliente$$

CREATE PROCEDURE pagina_bitacoras(IN _limit INT, IN _offset INT)
BEGIN
  SELECT usuario, descripcion, tipo, referencia, fecha FROM vista_bitacoras
  ORDER BY fecha DESC, idbitacora DESC
  LIMIT _limit OFFSET _offset;
END$$

-- _final is exclusive; _busqueda matches the user's name or alias
CREATE PROCEDURE busqueda_bitacoras(IN _busqueda VARCHAR(255), IN _inicio DATETIME, IN _final DATETIME)
BEGIN
  SELECT usuario, descripcion, tipo, referencia, fecha FROM vista_bitacoras
  WHERE fecha >= _inicio AND fecha < _final
    AND (usuario LIKE CONCAT('%', _busqueda, '%') OR alias LIKE CONCAT('%', _busqueda, '%'))
  ORDER BY fecha DESC, idbitacora DESC;
END$$

-- for the old page, which picks the reference itself
CREATE PROCEDURE obtenerBitacoras()
BEGIN
  SELECT IFNULL(u.nombre, '') AS usuario, b.descripcion, b.tipo,
         IFNULL(p.nombre, '') AS proveedor, IFNULL(b.habitacion, '') AS habitacion,
         IFNULL(r.nombre, '') AS usref, IFNULL(b.idcaptura, '') AS referencia,
         IFNULL(c.nombre, '') AS nombreCliente, b.fecha
  FROM bitacora b
  LEFT JOIN usuarios u ON u.id = b.idusuario
  LEFT JOIN usuarios r ON r.id = b.idusuario_ref
  LEFT JOIN proveedores p ON p.idproveedor = b.idproveedor
  LEFT JOIN clientes c ON c.matricula = b.idcliente
  ORDER BY b.fecha DESC, b.idbitacora DESC;
END$$

-- ==================================================================== clients

-- the client columns every search returns; the balance comes back as cantidad (never NULL)
CREATE PROCEDURE buscarClientePorMatricula(IN _matricula INT)
BEGIN
  SELECT matricula, adscripcion, nombre, direccion, telefono, celular, codigo, estado, ciudad,
         correo, correo_extra, comentarios, saldo_a_favor AS cantidad
  FROM clientes
  WHERE matricula = _matricula;
END$$

CREATE PROCEDURE buscarClientePorNombre(IN _nombre VARCHAR(100))
BEGIN
  SELECT matricula, adscripcion, nombre, direccion, telefono, celular, codigo, estado, ciudad,
         correo, correo_extra, comentarios, saldo_a_favor AS cantidad
  FROM clientes
  WHERE nombre LIKE CONCAT('%', _nombre, '%')
  ORDER BY nombre, matricula;
END$$

CREATE PROCEDURE buscarClientes()
BEGIN
  SELECT matricula, adscripcion, nombre, direccion, telefono, celular, codigo, estado, ciudad,
         correo, correo_extra, comentarios
  FROM clientes
  ORDER BY nombre, matricula;
END$$

-- a duplicate matricula fails on the primary key; the log entry is written by agregarClienteBitacora
CREATE PROCEDURE nuevoCliente(IN _matricula INT, IN _adscripcion VARCHAR(45), IN _nombre VARCHAR(100),
                              IN _direccion VARCHAR(250), IN _telefono VARCHAR(14), IN _celular VARCHAR(45),
                              IN _codigo VARCHAR(5), IN _estado VARCHAR(45), IN _ciudad VARCHAR(45),
                              IN _correo VARCHAR(100), IN _correo_extra VARCHAR(100), IN _comentarios TEXT)
BEGIN
  INSERT INTO clientes (matricula, adscripcion, nombre, direccion, telefono, celular, codigo, estado,
                        ciudad, correo, correo_extra, comentarios, saldo_a_favor)
  VALUES (_matricula, _adscripcion, _nombre, _direccion, _telefono, _celular, _codigo, _estado,
          _ciudad, _correo, _correo_extra, _comentarios, 0);
END$$

-- the actor comes as an alias
CREATE PROCEDURE agregarClienteBitacora(IN _usuario VARCHAR(45), IN _matricula INT)
BEGIN
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcliente)
  VALUES ((SELECT id FROM usuarios WHERE usuario = _usuario), 'Cliente', 'Nuevo cliente', _matricula);
END$$

-- every field but the balance is overwritten
CREATE PROCEDURE editarCliente(IN _matricula INT, IN _adscripcion VARCHAR(45), IN _nombre VARCHAR(100),
                               IN _direccion VARCHAR(250), IN _telefono VARCHAR(14), IN _celular VARCHAR(45),
                               IN _codigo VARCHAR(5), IN _estado VARCHAR(45), IN _ciudad VARCHAR(45),
                               IN _correo VARCHAR(100), IN _correo_extra VARCHAR(100), IN _comentarios TEXT)
BEGIN
  UPDATE clientes
  SET adscripcion = _adscripcion, nombre = _nombre, direccion = _direccion, telefono = _telefono,
      celular = _celular, codigo = _codigo, estado = _estado, ciudad = _ciudad, correo = _correo,
      correo_extra = _correo_extra, comentarios = _comentarios
  WHERE matricula = _matricula;
END$$

-- the alias is NULL when the client is edited from inside a capture: the actor is then NULL
CREATE PROCEDURE editarClienteBitacora(IN _usuario VARCHAR(45), IN _matricula INT)
BEGIN
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcliente)
  VALUES ((SELECT id FROM usuarios WHERE usuario = _usuario), 'Cliente', 'Cliente editado', _matricula);
END$$

-- captures and log entries follow through their ON UPDATE CASCADE keys; a taken matricula fails
CREATE PROCEDURE cliente_update_matricula(IN _actual INT, IN _nuevo INT)
BEGIN
  UPDATE clientes SET matricula = _nuevo WHERE matricula = _actual;
END$$

-- sets the balance to _cantidad (the balance left after a capture's "Saldo a favor" payments)
CREATE PROCEDURE actualizarSaldoAFavor(IN _idcliente INT, IN _cantidad DECIMAL(12,2))
BEGIN
  UPDATE clientes SET saldo_a_favor = _cantidad WHERE matricula = _idcliente;
END$$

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

-- all seasons of a hotel; the reader casts the columns straight to DateTime, decimal and int
CREATE PROCEDURE obtenerTemporadaPorProveedor(IN _idp INT)
BEGIN
  SELECT id, fechaInicio, fechaFinal, lunes, martes, miercoles, jueves, viernes, sabado, domingo,
         tipoHabitacion, adultoAdicional, menorAdicional, juniorAdicional, tarifa
  FROM temporadas
  WHERE idproveedor = _idp
  ORDER BY tipoHabitacion, fechaInicio, id;
END$$

-- room types of a hotel (all of its seasons, so a capture being modified still finds its room)
CREATE PROCEDURE obtenerTiposDisponibles(IN _idp INT)
BEGIN
  SELECT DISTINCT tipoHabitacion FROM temporadas WHERE idproveedor = _idp ORDER BY tipoHabitacion;
END$$

-- one row per day from _inicio to _final inclusive: selected_date as 'yyyy-mm-dd' text and dia,
-- the weekday name obtenerTarifasDia takes
CREATE PROCEDURE intervalo_dias(IN _inicio DATE, IN _final DATE)
BEGIN
  WITH RECURSIVE dias (d) AS (
    SELECT _inicio
    UNION ALL
    SELECT d + INTERVAL 1 DAY FROM dias WHERE d < _final
  )
  SELECT DATE_FORMAT(d, '%Y-%m-%d') AS selected_date,
         ELT(DAYOFWEEK(d), 'domingo', 'lunes', 'martes', 'miercoles', 'jueves', 'viernes', 'sabado') AS dia
  FROM dias
  ORDER BY d;
END$$

-- the rate of the hotel's season for that room type that covers _fecha and has weekday _dia ticked
CREATE PROCEDURE obtenerTarifasDia(IN _idp INT, IN _dia VARCHAR(10), IN _fecha DATE, IN _habitacion VARCHAR(100))
BEGIN
  SELECT tarifa, adultoAdicional, menorAdicional, juniorAdicional
  FROM temporadas
  WHERE idproveedor = _idp AND tipoHabitacion = _habitacion
    AND _fecha BETWEEN fechaInicio AND fechaFinal
    AND CASE _dia WHEN 'lunes' THEN lunes WHEN 'martes' THEN martes WHEN 'miercoles' THEN miercoles
                  WHEN 'jueves' THEN jueves WHEN 'viernes' THEN viernes WHEN 'sabado' THEN sabado
                  WHEN 'domingo' THEN domingo ELSE 0 END = 1
  ORDER BY id
  LIMIT 1;
END$$

CREATE PROCEDURE obtenerServicioPorProveedor(IN _idp INT)
BEGIN
  SELECT id, nombre, precio, cantidad FROM servicios WHERE idproveedor = _idp ORDER BY id;
END$$

CREATE PROCEDURE nuevaTemporada(IN _fechaInicio DATE, IN _fechaFinal DATE,
                                IN _lunes BOOLEAN, IN _martes BOOLEAN, IN _miercoles BOOLEAN, IN _jueves BOOLEAN,
                                IN _viernes BOOLEAN, IN _sabado BOOLEAN, IN _domingo BOOLEAN,
                                IN _tipoHabitacion VARCHAR(100), IN _adultoAdicional DECIMAL(12,2),
                                IN _menorAdicional DECIMAL(12,2), IN _juniorAdicional DECIMAL(12,2),
                                IN _tarifa DECIMAL(12,2), IN _idProveedor INT, IN _send INT)
BEGIN
  INSERT INTO temporadas (idproveedor, tipoHabitacion, fechaInicio, fechaFinal, lunes, martes, miercoles,
                          jueves, viernes, sabado, domingo, adultoAdicional, menorAdicional, juniorAdicional, tarifa)
  VALUES (_idProveedor, _tipoHabitacion, _fechaInicio, _fechaFinal, _lunes, _martes, _miercoles,
          _jueves, _viernes, _sabado, _domingo, _adultoAdicional, _menorAdicional, _juniorAdicional, _tarifa);
  SELECT LAST_INSERT_ID() AS id;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor, habitacion)
  VALUES (_send, 'Tarifas', CONCAT('Nueva temporada del ', DATE_FORMAT(_fechaInicio, '%d/%m/%Y'), ' al ',
          DATE_FORMAT(_fechaFinal, '%d/%m/%Y')), _idProveedor, _tipoHabitacion);
END$$

CREATE PROCEDURE editarTemporada(IN _id INT, IN _fechaInicio DATE, IN _fechaFinal DATE,
                                 IN _lunes BOOLEAN, IN _martes BOOLEAN, IN _miercoles BOOLEAN, IN _jueves BOOLEAN,
                                 IN _viernes BOOLEAN, IN _sabado BOOLEAN, IN _domingo BOOLEAN,
                                 IN _tipoHabitacion VARCHAR(100), IN _adultoAdicional DECIMAL(12,2),
                                 IN _menorAdicional DECIMAL(12,2), IN _juniorAdicional DECIMAL(12,2),
                                 IN _tarifa DECIMAL(12,2), IN _send INT)
BEGIN
  UPDATE temporadas
  SET fechaInicio = _fechaInicio, fechaFinal = _fechaFinal, lunes = _lunes, martes = _martes,
      miercoles = _miercoles, jueves = _jueves, viernes = _viernes, sabado = _sabado, domingo = _domingo,
      tipoHabitacion = _tipoHabitacion, adultoAdicional = _adultoAdicional, menorAdicional = _menorAdicional,
      juniorAdicional = _juniorAdicional, tarifa = _tarifa
  WHERE id = _id;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor, habitacion)
  SELECT _send, 'Tarifas', CONCAT('Temporada editada: del ', DATE_FORMAT(_fechaInicio, '%d/%m/%Y'), ' al ',
         DATE_FORMAT(_fechaFinal, '%d/%m/%Y')), idproveedor, _tipoHabitacion
  FROM temporadas WHERE id = _id;
END$$

CREATE PROCEDURE borrarTemporada(IN _idTemp INT, IN _send INT, IN _idHotel INT, IN _nombreTemp VARCHAR(100))
BEGIN
  DELETE FROM temporadas WHERE id = _idTemp;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor, habitacion)
  VALUES (_send, 'Tarifas', 'Temporada eliminada', _idHotel, _nombreTemp);
END$$

CREATE PROCEDURE nuevoServicioExtra(IN _nombre VARCHAR(100), IN _precio DECIMAL(12,2), IN _cantidad INT,
                                    IN _total DECIMAL(12,2), IN _idProveedor INT)
BEGIN
  INSERT INTO servicios (idproveedor, nombre, precio, cantidad, total)
  VALUES (_idProveedor, _nombre, _precio, _cantidad, _total);
  SELECT LAST_INSERT_ID() AS id;
END$$

CREATE PROCEDURE editarServicio(IN _id INT, IN _nombre VARCHAR(100), IN _precio DECIMAL(12,2))
BEGIN
  UPDATE servicios SET nombre = _nombre, precio = _precio, total = _precio * cantidad WHERE id = _id;
END$$

CREATE PROCEDURE borrarServicio(IN _id INT)
BEGIN
  DELETE FROM servicios WHERE id = _id;
END$$

-- ==================================================================== captures

CREATE PROCEDURE _asignarId()
BEGIN
  UPDATE folio SET ultimo = LAST_INSERT_ID(ultimo + 1) WHERE id = 1;
  SELECT LAST_INSERT_ID() AS id;
END$$

-- hands the last folio back, unless a capture was already saved under it
CREATE PROCEDURE _decrementoId()
BEGIN
  UPDATE folio SET ultimo = ultimo - 1
  WHERE id = 1 AND NOT EXISTS (SELECT 1 FROM capturas WHERE idcaptura = CAST(folio.ultimo AS CHAR));
END$$

-- _salida and _regreso arrive as dd/MM/yyyy text and are kept as text
CREATE PROCEDURE _nuevaCompra(IN _idcaptura VARCHAR(20), IN _reservacion VARCHAR(150), IN _subtotal DECIMAL(12,2),
                              IN _total DECIMAL(12,2), IN _cargos_extra DECIMAL(12,2), IN _comentarios TEXT,
                              IN _dolar INT, IN _origen VARCHAR(100), IN _destino VARCHAR(100),
                              IN _salida VARCHAR(10), IN _regreso VARCHAR(10))
BEGIN
  INSERT INTO compras (idcaptura, reservacion, subtotal, total, cargos_extra, comentarios, dolar, origen, destino, salida, regreso)
  VALUES (_idcaptura, IFNULL(_reservacion, ''), _subtotal, _total, _cargos_extra, _comentarios, _dolar, IFNULL(_origen, ''),
          _destino, _salida, _regreso);
  SELECT LAST_INSERT_ID() AS id;
END$$

-- _limite arrives as dd/MM/yyyy text, or NULL when there is no deadline
CREATE PROCEDURE _nuevaPoliza(IN _id VARCHAR(20), IN _limite VARCHAR(10))
BEGIN
  INSERT INTO polizas (idcaptura, limite) VALUES (_id, STR_TO_DATE(_limite, '%d/%m/%Y'));
  SELECT LAST_INSERT_ID() AS id;
END$$

CREATE PROCEDURE _nuevoPago(IN _forma VARCHAR(45), IN _cantidad DECIMAL(12,2), IN _idPoli INT)
BEGIN
  INSERT INTO pagos (idpoliza, forma, cantidad) VALUES (_idPoli, _forma, _cantidad);
END$$

CREATE PROCEDURE _nuevoImpuesto(IN _nombre VARCHAR(100), IN _porcentaje DECIMAL(10,2), IN _cantidad DECIMAL(12,2),
                                IN _idcompra INT, IN _agregar INT)
BEGIN
  INSERT INTO impuestos_compra (idcompra, nombre, porcentaje, cantidad, agregar)
  VALUES (_idcompra, _nombre, _porcentaje, _cantidad, _agregar);
END$$

-- passenger dates are kept as sent: dd/MM/yyyy text, "Fecha abierta", empty or NULL
CREATE PROCEDURE _nuevoPasaje(IN _nombre VARCHAR(150), IN _tipo VARCHAR(20), IN _asiento VARCHAR(10),
                              IN _cantidad DECIMAL(12,2), IN _origen VARCHAR(100), IN _destino VARCHAR(100),
                              IN _fechaSalida VARCHAR(20), IN _fechaRegreso VARCHAR(20), IN _redondo INT, IN _idcompra INT)
BEGIN
  INSERT INTO pasajeros (idcompra, nombre, tipo, asiento, cantidad, origen, destino, fechasalida, fecharegreso, redondo)
  VALUES (_idcompra, _nombre, _tipo, IFNULL(_asiento, ''), _cantidad, _origen, _destino, IFNULL(_fechaSalida, ''),
          _fechaRegreso, _redondo);
END$$

-- _llegada and _salida arrive as yyyy-MM-dd text
CREATE PROCEDURE _nuevaReservacion(IN _habitacion VARCHAR(100), IN _extra_adultos DECIMAL(12,2), IN _extra_menores DECIMAL(12,2),
                                   IN _extra_junior DECIMAL(12,2), IN _pex INT, IN _mnr INT, IN _jnr INT,
                                   IN _llegada VARCHAR(10), IN _salida VARCHAR(10), IN _noches INT,
                                   IN _precio DECIMAL(12,2), IN _total DECIMAL(12,2), IN _idcompra INT)
BEGIN
  INSERT INTO reservaciones (idcompra, habitacion, extra_adultos, extra_menores, extra_junior, pex, mnr, jnr,
                             llegada, salida, noches, precio, total)
  VALUES (_idcompra, _habitacion, _extra_adultos, _extra_menores, _extra_junior, _pex, _mnr, _jnr,
          _llegada, _salida, _noches, _precio, _total);
END$$

CREATE PROCEDURE _nuevoExtra(IN _nombre VARCHAR(100), IN _cantidad INT, IN _total DECIMAL(12,2), IN _idcompra INT)
BEGIN
  INSERT INTO extras (idcompra, nombre, cantidad, total) VALUES (_idcompra, _nombre, _cantidad, _total);
END$$

CREATE PROCEDURE insert_item(IN _idcompra INT, IN _nombre VARCHAR(150), IN _precio DECIMAL(12,2), IN _cantidad INT)
BEGIN
  INSERT INTO items (idcompra, nombre, precio, cantidad) VALUES (_idcompra, _nombre, _precio, _cantidad);
END$$

-- the seller comes as an alias; an unknown alias fails (idusuario is NOT NULL)
CREATE PROCEDURE _nuevaCaptura(IN _idcaptura VARCHAR(20), IN _idcliente INT, IN _idproveedor INT, IN _idpoliza INT,
                               IN _idcompra INT, IN _vendedor VARCHAR(45))
BEGIN
  DECLARE _idusuario INT DEFAULT (SELECT id FROM usuarios WHERE usuario = _vendedor);
  INSERT INTO capturas (idcaptura, idcliente, idproveedor, idpoliza, idcompra, idusuario)
  VALUES (_idcaptura, _idcliente, _idproveedor, _idpoliza, _idcompra, _idusuario);
  INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor, idcaptura, idcliente)
  VALUES (_idusuario, 'Capturas', CONCAT('Nueva captura ', _idcaptura), _idproveedor, _idcaptura, _idcliente);
END$$

-- one row per capture as the capture lists and the analytic report read it; limite is 'N/A' when there is no deadline
CREATE VIEW vista_capturas AS
  SELECT IFNULL(DATE_FORMAT(po.limite, '%Y-%m-%d'), 'N/A') AS limite, c.idpoliza,
         IFNULL((SELECT SUM(pa.cantidad) FROM pagos pa WHERE pa.idpoliza = c.idpoliza), 0) AS cantidadPagada,
         c.idcaptura, u.nombre AS nombreVendedor, c.cancelada, co.subtotal, co.total, co.comentarios, co.dolar,
         c.idcompra, co.reservacion, cl.matricula, cl.adscripcion, cl.nombre, cl.direccion, cl.telefono, cl.celular,
         cl.codigo, cl.estado, cl.ciudad, cl.correo, cl.correo_extra, cl.saldo_a_favor AS saldoAFavor,
         c.idproveedor, pr.nombre AS nombreProveedor, pr.tipo, c.fecha, co.cargos_extra
  FROM capturas c
  JOIN polizas po ON po.idpoliza = c.idpoliza
  JOIN compras co ON co.idcompra = c.idcompra
  JOIN clientes cl ON cl.matricula = c.idcliente
  JOIN proveedores pr ON pr.idproveedor = c.idproveedor
  JOIN usuarios u ON u.id = c.idusuario$$

CREATE PROCEDURE count_capturas()
BEGIN
  SELECT COUNT(*) AS num FROM capturas;
END$$

CREATE PROCEDURE pagina_capturas(IN _limit INT, IN _offset INT)
BEGIN
  SELECT * FROM vista_capturas ORDER BY fecha DESC, idcompra DESC LIMIT _limit OFFSET _offset;
END$$

-- the text is looked for in the folio, the client (name or matrícula) and the supplier; _final is exclusive
CREATE PROCEDURE busqueda_capturas(IN _busqueda VARCHAR(255), IN _inicio DATETIME, IN _final DATETIME)
BEGIN
  SELECT * FROM vista_capturas
  WHERE fecha >= _inicio AND fecha < _final
    AND (idcaptura LIKE CONCAT('%', _busqueda, '%') OR nombre LIKE CONCAT('%', _busqueda, '%')
         OR matricula LIKE CONCAT('%', _busqueda, '%') OR nombreProveedor LIKE CONCAT('%', _busqueda, '%'))
  ORDER BY fecha DESC, idcompra DESC;
END$$

CREATE PROCEDURE buscarCaptura()
BEGIN
  SELECT * FROM vista_capturas ORDER BY fecha DESC, idcompra DESC;
END$$

-- _id is the capture folio
CREATE PROCEDURE obtenerPolizaPorId(IN _id VARCHAR(20))
BEGIN
  SELECT po.idpoliza, IFNULL(DATE_FORMAT(po.limite, '%Y-%m-%d'), 'N/A') AS limite
  FROM capturas c JOIN polizas po ON po.idpoliza = c.idpoliza
  WHERE c.idcaptura = _id;
END$$

-- _id is the poliza id
CREATE PROCEDURE obtenerListaPagosPorId(IN _id INT)
BEGIN
  SELECT idpago, forma, cantidad, fecha, idpoliza FROM pagos WHERE idpoliza = _id ORDER BY fecha, idpago;
END$$

CREATE PROCEDURE obtenerImpuestosCompra(IN _idcompra INT)
BEGIN
  SELECT idimpuesto, nombre, porcentaje, cantidad, agregar FROM impuestos_compra WHERE idcompra = _idcompra ORDER BY idimpuesto;
END$$

CREATE PROCEDURE obtenerExtrasCompras(IN _idcompra INT)
BEGIN
  SELECT idextra, nombre, cantidad, total FROM extras WHERE idcompra = _idcompra ORDER BY idextra;
END$$

CREATE PROCEDURE obtenerPasajerosID(IN _idcompra INT)
BEGIN
  SELECT idpasajero, nombre, tipo, asiento, cantidad, origen, destino, fechasalida, fecharegreso, redondo
  FROM pasajeros WHERE idcompra = _idcompra ORDER BY idpasajero;
END$$

CREATE PROCEDURE obtenerReservacionesId(IN _idcompra INT)
BEGIN
  SELECT idreservacion, habitacion, extra_adultos, extra_menores, extra_junior, pex, mnr, jnr,
         DATE_FORMAT(llegada, '%Y-%m-%d') AS llegada, DATE_FORMAT(salida, '%Y-%m-%d') AS salida, noches, precio, total
  FROM reservaciones WHERE idcompra = _idcompra ORDER BY idreservacion;
END$$

-- _id is the purchase id
CREATE PROCEDURE obtenerCargoExtraMagni(IN _id INT)
BEGIN
  SELECT cargos_extra FROM compras WHERE idcompra = _id;
END$$

CREATE PROCEDURE obtenerFechaCaptura(IN _id VARCHAR(20))
BEGIN
  SELECT fecha FROM capturas WHERE idcaptura = _id;
END$$

CREATE PROCEDURE select_items(IN _idcompra INT)
BEGIN
  SELECT idItem, nombre, precio, cantidad FROM items WHERE idcompra = _idcompra ORDER BY idItem;
END$$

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

-- cancels a capture; the cash handed back (_efectivo, negative) goes out of its poliza
CREATE PROCEDURE cancelarCapturaDevolucion(IN _idcaptura VARCHAR(20), IN _usuario INT, IN _idcliente INT,
                                           IN _comentarios TEXT, IN _efectivo DECIMAL(12,2))
BEGIN
  UPDATE capturas SET cancelada = 1, motivo_cancelacion = _comentarios WHERE idcaptura = _idcaptura;
  INSERT INTO pagos (idpoliza, forma, cantidad, comentarios)
  SELECT idpoliza, 'Efectivo', _efectivo, _comentarios FROM capturas WHERE idcaptura = _idcaptura AND _efectivo <> 0;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcaptura, idcliente)
  VALUES (_usuario, 'Capturas', LEFT(CONCAT('Captura cancelada, devolución en efectivo de ', -_efectivo, ': ', _comentarios), 500),
          _idcaptura, _idcliente);
END$$

-- cancels a capture; the amount goes out of its poliza into the client's credit balance
CREATE PROCEDURE cancelarCapturaSaldoFavor(IN _idcaptura VARCHAR(20), IN _usuario INT, IN _idcliente INT,
                                           IN _cantidadAFavor DECIMAL(12,2), IN _comentarios TEXT)
BEGIN
  UPDATE capturas SET cancelada = 1, motivo_cancelacion = _comentarios WHERE idcaptura = _idcaptura;
  INSERT INTO pagos (idpoliza, forma, cantidad, comentarios)
  SELECT idpoliza, 'Saldo a favor', -_cantidadAFavor, _comentarios FROM capturas
  WHERE idcaptura = _idcaptura AND _cantidadAFavor <> 0;
  UPDATE clientes SET saldo_a_favor = saldo_a_favor + _cantidadAFavor WHERE matricula = _idcliente;
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcaptura, idcliente)
  VALUES (_usuario, 'Capturas', LEFT(CONCAT('Captura cancelada, saldo a favor de ', _cantidadAFavor, ': ', _comentarios), 500),
          _idcaptura, _idcliente);
END$$

CREATE PROCEDURE guardarDevolucion(IN _cantidadProveedor DECIMAL(12,2), IN _cantidadRA DECIMAL(12,2), IN _idcaptura VARCHAR(20))
BEGIN
  INSERT INTO devoluciones (idcaptura, cantidad_proveedor, cantidad_ra) VALUES (_idcaptura, _cantidadProveedor, _cantidadRA);
END$$

-- a partial refund (_cantidad negative) goes out of the capture's poliza with its method as forma;
-- the caller updates the client's balance for "Saldo a favor"
CREATE PROCEDURE guardarDevolucionParcial(IN _cantidad DECIMAL(12,2), IN _comentarios TEXT, IN _metodoDev VARCHAR(45),
                                          IN _usuario INT, IN _idPoliza INT, IN _idCaptura VARCHAR(20))
BEGIN
  INSERT INTO pagos (idpoliza, forma, cantidad, comentarios) VALUES (_idPoliza, _metodoDev, _cantidad, _comentarios);
  INSERT INTO bitacora (idusuario, tipo, descripcion, idcaptura, idcliente)
  SELECT _usuario, 'Capturas', LEFT(CONCAT('Devolución parcial (', _metodoDev, ') de ', -_cantidad, ': ', _comentarios), 500),
         _idCaptura, idcliente
  FROM capturas WHERE idcaptura = _idCaptura;
END$$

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
  SELECT idcaptura, cancelada, idcompra, idpoliza, fecha, nombre, subtotal, cargos_extra, total,
         cantidadPagada AS cantidad_pagada, total - cantidadPagada AS cantidad_pendiente
  FROM vista_capturas
  WHERE (_idproveedor = 0 OR idproveedor = _idproveedor) AND fecha >= _desde AND fecha < _hasta
  ORDER BY fecha, idcompra;
END$$

DELIMITER ;
