/*
 * Signs in and creates users through the same stored procedure and data-layer call the application
 * uses, hashing each password with SHA-256 first so the stored and compared values match. Other
 * test classes reuse CrearUsuario for a fresh acting user and Login to check credentials.
 */
using System.Data;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Xunit;

namespace Lorleza.Tests
{
    public class LoginTests
    {
        /// <summary>Calls confirmarUsuario exactly as MainWindow.login does.</summary>
        public static DataTable Login(string usuario, string password) =>
            Db.Sp("confirmarUsuario", ("_usuario", usuario), ("_pass", Encrypt.GetSHA256(password)));

        /// <summary>Creates a user the way Configuración > Usuarios does and returns its alias.</summary>
        public static string CrearUsuario(string password, int nivel = 200, string nombre = "Usuario de prueba")
        {
            // Db.Nuevo keeps aliases distinct across tests, so a user created here never collides
            // with one from an earlier run.
            string alias = "u" + Db.Nuevo();
            GuardarDatos.NuevoUsuario(new Usuario { Nombre = nombre, Alias = alias, Nivel = nivel }, Encrypt.GetSHA256(password), 0);
            return alias;
        }

        [Fact]
        public void J1_UsuarioEntraConSuContrasenaYNoConOtra()
        {
            string alias = CrearUsuario("secreta", 100);

            var fila = Login(alias, "secreta").Rows[0];
            Assert.Equal(alias, fila["usuario"].ToString());
            // Level 100 is expected to come back with the permission name "Master".
            Assert.Equal(100, int.Parse(fila["permiso_nivel"].ToString()));
            Assert.Equal("Master", fila["permiso"].ToString());

            // A wrong password yields an empty table rather than an exception.
            Assert.Empty(Login(alias, "otra").Rows);
        }
    }
}
