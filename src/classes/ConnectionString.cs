using System.IO;

namespace Lorleza.classes
{
    static class ConnectionString
    {

        static string path = "conexion.txt";
        /// <summary>
        /// The reader opens when the class is first used and is closed once the five lines are
        /// read; a missing conexion.txt throws TypeInitializationException on every later use.
        /// </summary>
        static StreamReader lector = new StreamReader(path);

        /// <summary>
        /// Static fields initialize in textual order, so the file must list server, port, database,
        /// user and password one per line in that order.
        /// </summary>
        public static string server = lector.ReadLine();
        public static string port = lector.ReadLine();
        public static string database = lector.ReadLine();
        public static string user = lector.ReadLine();
        public static string password = lector.ReadLine();

        static ConnectionString()
        {
            lector.Close();
        }

        public static string GetString()
        {
            return "server="+server+";port="+port+";database="+database+";user id="+user+"; Pwd="+password+";";
        }

        public static string GetServer()
        {
            string respuesta = "";

            try {

                // Any other server returns an empty string.
                if (server == "localhost")
                {
                    respuesta = "Servidor local";
                }
                else if(server == "203.0.113.10")
                {
                    respuesta = "Servidor de pruebas";
                }
            }catch { }

            return respuesta;
        }

    }
}
