/*
 * Checks client registration, lookup, editing, credit balance and matricula changes against the
 * database. Datos builds a fully filled client without saving it, and CrearCliente registers one
 * through GuardarNuevoCliente and asserts it succeeded; CapturasTests builds its clients this way
 * too. Each test then reads the row back through Cliente's own lookups, the client list or direct
 * SQL. It also checks the messages the calls raise and counts 'Cliente' log rows with Bitacoras.
 */
using System;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.funciones;
using MySql.Data.MySqlClient;
using Xunit;

namespace Lorleza.Tests
{
    public class ClientesTests
    {
        /// <summary>A client with every field filled, as the step Cliente form builds it (not saved).</summary>
        public static Cliente Datos(string nombre, string matricula = null) => new Cliente
        {
            Matricula = matricula ?? Db.Nuevo().ToString(),
            Adscripcion = "Adscripción 1",
            Nombre = nombre,
            Direccion = "Calle 5 #10",
            Telefono = "5551234567",
            Celular = "5559876543",
            CodigoPostal = "06000",
            Estado = "CDMX",
            Ciudad = "Ciudad de México",
            Correo = "cliente@ejemplo.mx",
            CorreoExtra = "otro@ejemplo.mx",
            Comentarios = "Sin comentarios"
        };

        /// <summary>Registers a client as the step Cliente "Guardar" does and returns it.</summary>
        public static Cliente CrearCliente(string nombre, string usuario = null)
        {
            var cliente = Datos(nombre);
            // Fails the test at once if registration is refused; with no user given, a new one is
            // created to own the registration.
            Assert.True(cliente.GuardarNuevoCliente(usuario ?? LoginTests.CrearUsuario("clave")));
            return cliente;
        }

        /// <summary>
        /// Counts every 'Cliente' log row for the matricula, whatever the user.
        /// </summary>
        private static long Bitacoras(string matricula) =>
            Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bitacora WHERE tipo = 'Cliente' AND idcliente = @m", ("@m", matricula)));

        [Fact]
        public void J8_BuscarClientePorMatriculaYPorNombre()
        {
            string n = "Prueba" + Db.Nuevo() + "x";
            var ana = CrearCliente("Ana " + n);
            CrearCliente("Luis " + n);
            // The balance is set after registration, since a new client starts at 0 (see J9).
            GuardarDatos.ActualizarSaldoAFavor(ana.Matricula, 120.50m);

            var porMatricula = new Cliente();
            porMatricula.BuscarClientePorMatricula(int.Parse(ana.Matricula));
            Assert.Equivalent(new { ana.Matricula, ana.Adscripcion, ana.Nombre, ana.Direccion, ana.Telefono, ana.Celular, ana.CodigoPostal,
                                    ana.Estado, ana.Ciudad, ana.Correo, ana.CorreoExtra, ana.Comentarios, SaldoAFavor = 120.50m }, porMatricula);

            // Name search matches part of the name, so the shared suffix n finds both clients. The
            // order is not relied on, hence the sort.
            var varios = new Cliente().BuscarClientePorNombre(n);
            Assert.Equal(new[] { "Ana " + n, "Luis " + n }, varios.Select(c => c.Nombre).OrderBy(x => x));

            var uno = new Cliente();
            // With exactly one match, the calling object is filled too, matricula and balance
            // included.
            Assert.Single(uno.BuscarClientePorNombre("Ana " + n));
            Assert.Equal((ana.Matricula, 120.50m), (uno.Matricula, uno.SaldoAFavor));
            Assert.Empty(new Cliente().BuscarClientePorNombre("Nadie " + n));

            var mensajes = Db.Mensajes();
            // A negated number matches no client and raises only the 'no client' message.
            new Cliente().BuscarClientePorMatricula(-Db.Nuevo());
            Assert.Equal(new[] { "No se encontro ningún cliente." }, mensajes);
        }

        [Fact]
        public void ActualizarSaldoAFavor_FijaElSaldoNoLoSuma()
        {
            var cliente = CrearCliente("Saldo " + Db.Nuevo());
            GuardarDatos.ActualizarSaldoAFavor(cliente.Matricula, 300m);
            // The second call replaces the first, so 75.25 is read back, not 375.25.
            GuardarDatos.ActualizarSaldoAFavor(cliente.Matricula, 75.25m);

            var leido = new Cliente();
            leido.BuscarClientePorMatricula(int.Parse(cliente.Matricula));
            Assert.Equal(75.25m, leido.SaldoAFavor);
        }

        [Fact]
        public void J9_GuardarNuevoClienteLoRegistraYRechazaDuplicadoOInvalido()
        {
            string usuario = LoginTests.CrearUsuario("clave");
            var cliente = Datos("Nuevo " + Db.Nuevo());
            var mensajes = Db.Mensajes();
            Assert.True(cliente.GuardarNuevoCliente(usuario));
            Assert.Equal(new[] { "Cliente guardado con exito" }, mensajes);

            var leido = new Cliente();
            leido.BuscarClientePorMatricula(int.Parse(cliente.Matricula));
            // A new client starts with 0 credit, and the registration log row records the
            // registering user.
            Assert.Equal((cliente.Nombre, 0m), (leido.Nombre, leido.SaldoAFavor));
            Assert.Equal(usuario, Db.Scalar("SELECT u.usuario FROM bitacora b JOIN usuarios u ON u.id = b.idusuario " +
                                            "WHERE b.tipo = 'Cliente' AND b.idcliente = @m", ("@m", cliente.Matricula)));

            const string error = "Error al guardar cliente, verifica que los datos sean correctos y no estén duplicados";
            var duplicado = Datos("Otro " + Db.Nuevo(), cliente.Matricula);
            mensajes.Clear();
            // A second client under an existing matricula is refused with the generic error,
            // leaving the stored name and the single log row as they were.
            Assert.False(duplicado.GuardarNuevoCliente(usuario));
            Assert.Equal(new[] { error }, mensajes);
            Assert.Equal(cliente.Nombre, Db.Scalar("SELECT nombre FROM clientes WHERE matricula = @m", ("@m", cliente.Matricula)));
            Assert.Equal(1L, Bitacoras(cliente.Matricula));

            // A matricula that is not a number is refused with the same message, and no row is
            // written.
            var invalido = Datos("Invalido " + Db.Nuevo(), "12a");
            mensajes.Clear();
            Assert.False(invalido.GuardarNuevoCliente(usuario));
            Assert.Equal(new[] { error }, mensajes);
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM clientes WHERE nombre = @n", ("@n", invalido.Nombre))));
        }

        [Fact]
        public void J10_EditarClienteGuardaLosCamposAunSinUsuario()
        {
            var cliente = CrearCliente("Editar " + Db.Nuevo());
            var editado = Datos("Editado " + Db.Nuevo(), cliente.Matricula);
            editado.Adscripcion = "Otra";
            editado.Direccion = "Av. Nueva 1";
            editado.Telefono = "5550000000";
            editado.Celular = "5551111111";
            // The blanked fields make the edit prove it clears values rather than skipping empty
            // ones.
            editado.CodigoPostal = "";
            editado.Estado = "Jalisco";
            editado.Ciudad = "Guadalajara";
            editado.Correo = "nuevo@ejemplo.mx";
            editado.CorreoExtra = "";
            editado.Comentarios = "Cambió de domicilio";

            string usuario = LoginTests.CrearUsuario("clave");
            var mensajes = Db.Mensajes();
            editado.EditarCliente(usuario);
            Assert.Equal(new[] { "Cliente editado con exito" }, mensajes);
            var leido = new Cliente();
            leido.BuscarClientePorMatricula(int.Parse(cliente.Matricula));
            // Equivalent compares every public member, the 0 balance included, so nothing from the
            // original may survive the edit.
            Assert.Equivalent(editado, leido);

            editado.Nombre = "Sin usuario " + Db.Nuevo();
            mensajes.Clear();
            // A null user still saves the edit and writes its log row with no user.
            editado.EditarCliente(null);
            Assert.Equal(new[] { "Cliente editado con exito" }, mensajes);
            Assert.Equal(editado.Nombre, Db.Scalar("SELECT nombre FROM clientes WHERE matricula = @m", ("@m", cliente.Matricula)));
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bitacora WHERE tipo = 'Cliente' AND idcliente = @m " +
                                                       "AND idusuario IS NULL", ("@m", cliente.Matricula))));
        }

        [Fact]
        public void J11_ListaClientesYCambiaSuMatricula()
        {
            var cliente = CrearCliente("Lista " + Db.Nuevo());
            var listado = ObtenerDatos.obtenerClientes().Single(c => c.Matricula == cliente.Matricula);
            // The list returns the client with the same fields as registered.
            Assert.Equivalent(cliente, listado);

            int actual = int.Parse(cliente.Matricula), nuevo = Db.Nuevo();
            // The stored procedure moves the client from actual to nuevo. Afterwards no row is
            // left under the old number, and one 'Cliente' log row is filed under the new one.
            Db.Sp("cliente_update_matricula", ("_actual", actual), ("_nuevo", nuevo));

            var movido = new Cliente();
            movido.BuscarClientePorMatricula(nuevo);
            Assert.Equal(cliente.Nombre, movido.Nombre);
            Assert.Null(Db.Scalar("SELECT nombre FROM clientes WHERE matricula = @m", ("@m", actual)));
            Assert.Equal(1L, Bitacoras(nuevo.ToString()));
        }
    }
}
