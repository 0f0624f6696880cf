/*
 * Holds a user's id, name, alias and numeric level, and turns that level into a role label through
 * the read-only Permisos property, which is computed on each read.
 */
namespace Lorleza.classes
{
    public class Usuario
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Alias { get; set; }
        public int Nivel { get; set; }

        public string Permisos
        {
            get
            {
                return GetPermiso();
            }
        }

        private string GetPermiso()
        {
            switch (this.Nivel)
            {
                case 1:
                    return "Administrador";

                case 100:
                    return "Master";

                case 200:
                    return "Ventas";

                // Any level other than 1, 100 or 200, including the 0 of a freshly constructed
                // Usuario, yields "Error".
                default:
                    return "Error";
            }
        }
    }
}
