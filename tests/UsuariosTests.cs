/*
 * Integration tests for user management, settings and the activity log, run against a live MySQL
 * database through the static data classes. Users come from the LoginTests helpers, and Db.Nuevo
 * supplies unique values so that repeated runs do not collide. Each test writes data and then
 * reads it back through another query path: the user list, login, raw SQL, or log paging and
 * search. Titles and commissions are shared settings, so that test restores their earlier values
 * in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.funciones;
using MySql.Data.MySqlClient;
using Xunit;

namespace Lorleza.Tests
{
    public class UsuariosTests
    {
        [Fact]
        public void J4_MiUsuarioCambiaNombreYContrasena()
        {
            // The argument "vieja" is what the Login calls below use as the old password; the
            // returned alias is used to reload the user.
            string alias = LoginTests.CrearUsuario("vieja");
            Usuario yo = ObtenerDatos.Usuario(alias);
            string nombre = "Nombre " + Db.Nuevo();

            // The last argument is the acting user, here the same user editing their own profile.
            GuardarDatos.GuardarNombreUsuario(yo.Id, nombre, yo.Id);
            // The password is stored as a SHA-256 hash; afterwards only the new password returns a
            // login row.
            GuardarDatos.GuardarContrasenaUsuario(yo.Id, Encrypt.GetSHA256("nueva"), yo.Id);

            Assert.Equal(nombre, ObtenerDatos.Usuario(alias).Nombre);
            Assert.Equal(nombre, ObtenerDatos.ObtenerNombreUsuario(alias));
            Assert.Single(LoginTests.Login(alias, "nueva").Rows);
            Assert.Empty(LoginTests.Login(alias, "vieja").Rows);
        }

        [Fact]
        public void J5_ListaUsuariosCreaEditaYBorra()
        {
            // The acting user gets level 1, and its Id is passed as the actor to every change
            // below.
            Usuario admin = ObtenerDatos.Usuario(LoginTests.CrearUsuario("admin", 1));
            string alias = "u" + Db.Nuevo();
            GuardarDatos.NuevoUsuario(new Usuario { Alias = alias, Nombre = "Vendedor " + alias, Nivel = 200 }, Encrypt.GetSHA256("clave"), admin.Id);
            // The new user's Id is only known by finding it in ListaUsuarios by alias.
            Usuario u = ObtenerDatos.ListaUsuarios().Single(x => x.Alias == alias);
            Assert.Equal(200, u.Nivel);
            // a second user with the same alias is refused (the page shows "Datos de usuario incorrectos")
            Assert.ThrowsAny<MySqlException>(() => GuardarDatos.NuevoUsuario(new Usuario { Alias = alias, Nombre = "Otro", Nivel = 200 }, Encrypt.GetSHA256("x"), admin.Id));

            string nuevoAlias = "u" + Db.Nuevo();
            GuardarDatos.CambiarAliasUsuario(u.Id, nuevoAlias, admin.Id);
            GuardarDatos.CambiarPermisoUsuario(u.Id, 100, admin.Id);
            // The user is reloaded by Id because the alias has just changed.
            u = ObtenerDatos.ListaUsuarios().Single(x => x.Id == u.Id);
            Assert.Equal((nuevoAlias, 100), (u.Alias, u.Nivel));
            Assert.Single(LoginTests.Login(nuevoAlias, "clave").Rows);

            // After deletion the user leaves the list and can no longer log in, but the row is
            // still read by direct SQL.
            BorrarDatos.Usuario(u.Id, admin.Id);
            Assert.DoesNotContain(ObtenerDatos.ListaUsuarios(), x => x.Id == u.Id);
            Assert.Empty(LoginTests.Login(nuevoAlias, "clave").Rows);
            // the row stays, so captures keep their seller
            Assert.Equal("Vendedor " + alias, Db.Scalar("SELECT nombre FROM usuarios WHERE id = @id", ("@id", u.Id)));
        }

        [Fact]
        public void J6_FormatosGuardaTitulosYComisionesEnOrden()
        {
            // The current lists are kept so the finally block can put back these shared settings.
            List<string> titulosAntes = ObtenerDatos.ObtenerTitulos(), comisionesAntes = ObtenerDatos.ObtenerComisiones();
            string n = Db.Nuevo().ToString();
            // The save accepts six titles and four commissions; the second round sends seven and
            // five.
            var titulos = new List<string> { "Empresa " + n, "Sub " + n, "Dir " + n, "Del " + n, "Zona " + n, "Tel " + n };
            var comisiones = new List<string> { "1.5", "2.25", "3", "4.75" };
            try
            {
                // Db.Mensajes collects the messages shown to the user from here on; the first,
                // valid round must show none.
                var mensajes = Db.Mensajes();
                ObtenerDatos.ActualizarTitulos(titulos);
                ObtenerDatos.ActualizarComisiones(comisiones);
                Assert.Equal(titulos, ObtenerDatos.ObtenerTitulos());
                Assert.Equal(comisiones, ObtenerDatos.ObtenerComisiones());
                Assert.Empty(mensajes);

                // Each title maps to "otro" and "sobra" is appended, giving 6+1=7 items. Each
                // wrong-length call adds one error message and leaves the stored values unchanged.
                ObtenerDatos.ActualizarTitulos(titulos.Select(t => "otro").Append("sobra").ToList());
                ObtenerDatos.ActualizarComisiones(new List<string> { "9", "9", "9", "9", "9" });
                Assert.Equal(new[] { "Error al guardar los cambios", "Error al guardar los cambios" }, mensajes);
                Assert.Equal(titulos, ObtenerDatos.ObtenerTitulos());
                Assert.Equal(comisiones, ObtenerDatos.ObtenerComisiones());
            }
            finally
            {
                ObtenerDatos.ActualizarTitulos(titulosAntes);
                ObtenerDatos.ActualizarComisiones(comisionesAntes);
            }
        }

        [Fact]
        public void J31_BitacoraMuestraLosCambiosDeUsuarios()
        {
            string nombreActor = "Actor " + Db.Nuevo();
            Usuario actor = ObtenerDatos.Usuario(LoginTests.CrearUsuario("a", 1, nombreActor));
            Usuario otro = ObtenerDatos.Usuario(LoginTests.CrearUsuario("b", 200, "Ref " + Db.Nuevo()));
            // The count is taken first so that only the two new entries are compared, since other
            // tests also write to the log.
            int antes = Bitacora.GetNumeroCount();

            GuardarDatos.CambiarPermisoUsuario(otro.Id, 100, actor.Id);
            BorrarDatos.Usuario(otro.Id, actor.Id);

            Assert.Equal(antes + 2, Bitacora.GetNumeroCount());
            // The same checks run on the two newest entries of the first page and on a search by
            // actor name limited to today.
            foreach (var lista in new[] { Bitacora.Pagina(0, 20).Take(2).ToList(), Bitacora.Buscar(nombreActor, DateTime.Today, DateTime.Today) })
            {
                // newest first
                Assert.Equal(new[] { "Baja de usuario", "Cambio de permiso a 100" }, lista.Select(b => b.Descripcion));
                Assert.All(lista, b =>
                {
                    Assert.Equal((nombreActor, "Usuarios", otro.Nombre), (b.Usuario, b.Tipo, b.Referencia));
                    // Fecha is allowed a five-minute gap from the local clock.
                    Assert.True(Math.Abs((DateTime.Now - b.Fecha).TotalMinutes) < 5);
                });
            }
            // A range ending yesterday excludes the entries written today.
            Assert.Empty(Bitacora.Buscar(nombreActor, DateTime.Today.AddDays(-5), DateTime.Today.AddDays(-1)));
            // With no server, the three log reads are expected to yield three entries in the list
            // that SinServidor returns.
            Assert.Equal(3, Db.SinServidor(() => { Bitacora.GetNumeroCount(); Bitacora.Pagina(0, 20); Bitacora.Buscar("", null, null); }).Count);
        }

        [Fact]
        public void J31_BitacoraResuelveLaReferenciaDeCadaTipo()
        {
            // entries as the supplier, rate, capture and client procedures write them; the
            // client one has no acting user, and the supplier has been removed
            int n = Db.Nuevo();
            string d = "Entrada " + n;
            // The supplier is inserted inactive, as the removed one, and LAST_INSERT_ID gives its
            // Id.
            int idp = Convert.ToInt32(Db.Scalar("INSERT INTO proveedores (nombre, tipo, activo) VALUES (@p, 'Hotel', 0); SELECT LAST_INSERT_ID();", ("@p", "Hotel " + n)));
            // All log rows have a NULL user, and each type fills a different reference column.
            Db.Scalar("INSERT INTO clientes (matricula, nombre) VALUES (@n, @c);" +
                      "INSERT INTO bitacora (idusuario, tipo, descripcion, idproveedor, habitacion, idcaptura, idcliente) VALUES " +
                      "(NULL, 'Proveedores', @d, @p, NULL, NULL, NULL), (NULL, 'Tarifas', @d, @p, 'Suite', NULL, NULL), " +
                      "(NULL, 'Capturas', @d, NULL, NULL, @f, NULL), (NULL, 'Cliente', @d, NULL, NULL, NULL, @n)",
                      ("@n", n), ("@c", "Cliente " + n), ("@d", d), ("@p", idp), ("@f", "F" + n));

            // The order is the reverse of insertion because the log lists newest first. Suppliers
            // resolve to the supplier name, rates to the room, captures to the capture Id, and
            // clients to the name found by matricula.
            var esperado = new[] { ("Cliente", "Cliente " + n), ("Capturas", "F" + n), ("Tarifas", "Suite"), ("Proveedores", "Hotel " + n) };
            // Filtering by the shared description ignores other log entries; the page and an
            // unfiltered search must both agree.
            Assert.Equal(esperado, Bitacora.Pagina(0, 20).Where(b => b.Descripcion == d).Select(b => (b.Tipo, b.Referencia)));
            Assert.Equal(esperado, Bitacora.Buscar("", null, null).Where(b => b.Descripcion == d).Select(b => (b.Tipo, b.Referencia)));
        }
    }
}
