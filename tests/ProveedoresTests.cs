/*
 * Tests supplier creation, editing, deletion of child rows and deactivation through the Proveedor
 * methods and the data-layer readers the pages use. Datos fills the plain supplier fields with a
 * unique name; Crear adds one contact, one bank account and the default IVA and RA taxes and saves
 * them. Each test reads the supplier back through ObtenerProveedorUnico and the list readers, and
 * where an acting user is given, checks the log text written under that user. Recorded messages
 * are cleared just before the call under test, so each assertion sees only that call's messages.
 */
using System;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Xunit;

namespace Lorleza.Tests
{
    public class ProveedoresTests
    {
        /// <summary>A supplier as the Agregar proveedor form fills it, with no child rows.</summary>
        private static Proveedor Datos(string tipo, string nombre = null) => new Proveedor
        {
            Nombre = nombre ?? "Proveedor " + Db.Nuevo(),
            Rfc = "RFC010101AAA",
            Direccion = "Av. Juárez 10",
            CodigoPostal = "44100",
            Estado = "Jalisco",
            Ciudad = "Guadalajara",
            Observaciones = "",
            Tipo = tipo,
            Categoria = "3 Estrellas"
        };

        /// <summary>
        /// Creates a supplier of this tipo through Proveedor.CrearProveedor, with one contact, one
        /// bank account and the form's default taxes IVA 16 and RA 0, and returns its id.
        /// </summary>
        public static int Crear(string tipo, string nombre = null)
        {
            // Nombre defaults to a unique "Proveedor n", so lookups by name match one supplier
            // only.
            var p = Datos(tipo, nombre);
            p.Contactos.Add(new Contacto { Nombre = "Ana", Puesto = "Ventas", Correo = "ana@hotel.mx", Telefono1 = "331", Telefono2 = "332" });
            p.Bancos.Add(new Banco { RazonSocial = "Hotel SA", Nombre = "Banorte", Cuenta = "123", Clabe = "072" });
            // IVA is added first, so Impuestos[0] on a read-back supplier is IVA and RA is second.
            p.Impuestos.Add(new Impuesto { Nombre = "IVA", Porcentaje = 16 });
            p.Impuestos.Add(new Impuesto { Nombre = "RA", Porcentaje = 0 });
            // CrearProveedor returns false on failure; asserting here stops a test before it uses
            // an id that was never assigned.
            Assert.True(p.CrearProveedor(0));
            return p.Id;
        }

        /// <summary>
        /// A fresh user per test keeps log counts and texts from mixing with other tests.
        /// </summary>
        private static int Actor() => ObtenerDatos.Usuario(LoginTests.CrearUsuario("x")).Id;

        /// <summary>
        /// Joins every matching log description in insertion order with '|', so two entries would
        /// show as "a|b" and a single one as its bare text.
        /// </summary>
        private static string Bitacora(int idproveedor, int actor) =>
            Db.Scalar("SELECT GROUP_CONCAT(descripcion ORDER BY idbitacora SEPARATOR '|') FROM bitacora WHERE tipo = 'Proveedores' AND idproveedor = @p AND idusuario = @u",
                ("@p", idproveedor), ("@u", actor)).ToString();

        [Fact]
        public void J12_CrearProveedorConContactosBancosEImpuestos()
        {
            int actor = Actor();
            var p = Datos("Hotel");
            // Dolar is set to check the flag survives the round trip.
            p.Dolar = true;
            p.Contactos.Add(new Contacto { Nombre = "Ana", Puesto = "Ventas", Correo = "ana@hotel.mx", Telefono1 = "331", Telefono2 = "332" });
            // Empty Correo and Telefono2 read back as empty strings, which is why the expected
            // line has a double space and a trailing one.
            p.Contactos.Add(new Contacto { Nombre = "Luis", Puesto = "Reservas", Correo = "", Telefono1 = "333", Telefono2 = "" });
            p.Bancos.Add(new Banco { RazonSocial = "Hotel SA", Nombre = "Banorte", Cuenta = "123", Clabe = "072" });
            p.Impuestos.Add(new Impuesto { Nombre = "IVA", Porcentaje = 16, Agregar = true });
            // A negative percentage with Agregar left false is expected to be stored as given.
            p.Impuestos.Add(new Impuesto { Nombre = "Descuento", Porcentaje = -10 });
            var mensajes = Db.Mensajes();

            Assert.True(p.CrearProveedor(actor));
            Assert.Equal(new[] { "Proveedor registrado con exito" }, mensajes);

            var leido = ObtenerDatos.ObtenerProveedorUnico(p.Id);
            Assert.Equal((p.Nombre, "RFC010101AAA", "Av. Juárez 10", "44100", "Hotel", true, "3 Estrellas"),
                (leido.Nombre, leido.Rfc, leido.Direccion, leido.CodigoPostal, leido.Tipo, leido.Dolar, leido.Categoria));
            Assert.Equal(new[] { "Ana Ventas ana@hotel.mx 331 332", "Luis Reservas  333 " },
                leido.Contactos.Select(c => $"{c.Nombre} {c.Puesto} {c.Correo} {c.Telefono1} {c.Telefono2}"));
            Assert.Equal("Hotel SA Banorte 123 072", leido.Bancos.Select(b => $"{b.RazonSocial} {b.Nombre} {b.Cuenta} {b.Clabe}").Single());
            // The percentages come back with two decimals, so 16 reads as "16.00".
            Assert.Equal(new[] { "IVA 16.00 True", "Descuento -10.00 False" },
                leido.Impuestos.Select(i => $"{i.Nombre} {i.Porcentaje} {i.Agregar}"));
            Assert.Equal("Nuevo proveedor", Bitacora(p.Id, actor));

            // The full list, the light list, the name list and the hotel list each must include
            // the new supplier; the full and hotel lists also carry its contacts.
            Assert.Equal(2, ObtenerDatos.ObtenerListaProveedores().Single(x => x.Id == p.Id).Contactos.Count);
            Assert.Contains(ObtenerDatos.ObtenerListaProveedoresLight(), x => x.Id == p.Id && x.Tipo == "Hotel");
            Assert.Contains(ObtenerDatos.ObtenerNombresProveedores(), x => x.Id == p.Id && x.Nombre == p.Nombre);
            Assert.Contains(ObtenerDatos.ObtenerHoteles(), x => x.Id == p.Id && x.Contactos.Count == 2);
        }

        [Fact]
        public void J12_ProveedorSinNombreNoSeRegistra()
        {
            // COUNT(*) comes back as a 64-bit value, hence the cast to long.
            long antes = (long)Db.Scalar("SELECT COUNT(*) FROM proveedores");
            var mensajes = Db.Mensajes();

            // An empty name makes CrearProveedor return false with the error message, and the
            // count must be unchanged.
            Assert.False(Datos("Aerolinea", "").CrearProveedor(0));
            Assert.Equal(new[] { "Error al registrar el proveedor, por favor revise los datos" }, mensajes);
            Assert.Equal(antes, (long)Db.Scalar("SELECT COUNT(*) FROM proveedores"));
        }

        [Fact]
        public void J12_ProveedorConContactoQueNoSeGuardaNoQuedaEnLasListas()
        {
            var p = Datos("Hotel");
            // The test expects a phone this long to fail the save, and the supplier must then be
            // missing from the lists too.
            p.Contactos.Add(new Contacto { Nombre = "Ana", Puesto = "", Correo = "", Telefono1 = "33 1234 5678 ext. 1234 a 1240", Telefono2 = "" });

            Assert.False(p.CrearProveedor(0));
            Assert.DoesNotContain(ObtenerDatos.ObtenerListaProveedoresLight(), x => x.Nombre == p.Nombre);
        }

        [Fact]
        public void J13_EditarProveedorConContactoBancoNuevoYContrato()
        {
            int actor = Actor();
            int id = Crear("Aerolinea");
            var p = ObtenerDatos.ObtenerProveedorUnico(id);
            p.Nombre += " editado";
            p.Ciudad = "Zapopan";
            p.Dolar = true;
            // A null Categoria is expected to read back as an empty string.
            p.Categoria = null;
            p.Contactos[0].Puesto = "Gerente";
            p.Bancos.Add(new Banco { RazonSocial = "Aero SA", Nombre = "BBVA", Cuenta = "456", Clabe = "012" });
            // A 100000-byte contract, with bytes cycling 0 to 255, checks that a large blob is
            // stored intact in the contratos table.
            p.Contrato = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            var mensajes = Db.Mensajes();

            p.ActualizarProveedor(actor);

            Assert.Equal(new[] { "Proveedor actualizado con exito" }, mensajes);
            var leido = ObtenerDatos.ObtenerProveedorUnico(id);
            Assert.Equal((p.Nombre, "Zapopan", true, ""), (leido.Nombre, leido.Ciudad, leido.Dolar, leido.Categoria));
            Assert.Equal("Gerente", leido.Contactos.Single().Puesto);
            // The stored bank stays first and the new one is appended, so existing rows are kept
            // and new ones inserted.
            Assert.Equal(new[] { "Banorte", "BBVA" }, leido.Bancos.Select(b => b.Nombre));
            Assert.Equal(p.Contrato, (byte[])Db.Scalar("SELECT contrato FROM contratos WHERE idproveedor = @p", ("@p", id)));
            Assert.Equal("Proveedor editado", Bitacora(id, actor));
        }

        [Fact]
        public void J13_BorrarContactoBancoEImpuesto()
        {
            var p = ObtenerDatos.ObtenerProveedorUnico(Crear("Operadora"));

            // Each Borrar deletes its row at once, with no supplier save needed, as the read-back
            // below shows.
            p.Contactos[0].Borrar();
            p.Bancos[0].Borrar();
            p.Impuestos[0].Borrar();

            var leido = ObtenerDatos.ObtenerProveedorUnico(p.Id);
            Assert.Empty(leido.Contactos);
            Assert.Empty(leido.Bancos);
            // Removing Impuestos[0], the IVA added first by Crear, leaves only RA.
            Assert.Equal("RA", leido.Impuestos.Single().Nombre);
        }

        [Fact]
        public void J13_BajaDeProveedorLoQuitaDeLasListasYNoDeLasCapturas()
        {
            int actor = Actor();
            string nombre = "Hotel baja " + Db.Nuevo();
            int id = Crear("Hotel", nombre);

            // The name is passed so the log text can include it.
            BorrarDatos.Proveedor(id, actor, nombre);

            Assert.DoesNotContain(ObtenerDatos.ObtenerListaProveedoresLight(), x => x.Id == id);
            Assert.DoesNotContain(ObtenerDatos.ObtenerNombresProveedores(), x => x.Id == id);
            Assert.DoesNotContain(ObtenerDatos.ObtenerHoteles(), x => x.Id == id);
            // A deactivated supplier drops out of the light, name and hotel lists but stays in the
            // full list and can still be read by id, so past captures keep their supplier.
            Assert.Contains(ObtenerDatos.ObtenerListaProveedores(), x => x.Id == id);
            Assert.Equal(nombre, ObtenerDatos.ObtenerProveedorUnico(id).Nombre);
            Assert.Equal("Baja del proveedor " + nombre, Bitacora(id, actor));
        }
    }
}
