using System;

namespace Lorleza.classes
{
    /// <summary>
    /// Room rate line; the stay dates are kept as text and converted between display and database
    /// formats.
    /// </summary>
    public class Tarifa
    {
        public string Habitacion { get; set; }
        public string Llegada { get; set; }
        public string Salida { get; set; }
        public string Fecha { get { return GetFecha(); } }
        public decimal ExtraAdultos { get; set; }
        public decimal ExtraMenor { get; set; }
        public decimal ExtraJunior { get; set; }
        public int PEX { get; set; }
        public int MNR { get; set; }
        public int JNR { get; set; }
        public int Noches { get; set; }
        public decimal Precio { get; set; }
        public decimal _cantidadExtra { get; set; }
        public decimal Total { get; set; }
        public int Id { get; set; }
        //funcion que da formato a la fecha
        private string GetFecha()
        {
            // Example: "2024-03-01" and "2024-03-05" give "01/03/2024 a 05/03/2024".
            return FormatoFecha(Llegada) + " a " + FormatoFecha(Salida);
        }

        //funcion que da formato a una fecha
        //de yyyy-mm-dd a dd/mm/yyyy
        private string FormatoFecha(string fecha)
        {
            string[] par1 = fecha.Split('-');
            // A value without a dash, like one already shown as dd/mm/yyyy, is returned unchanged;
            // a value with only one dash would fail on the third part.
            if (par1[0] == fecha)
            {
                return fecha;
            }
            return par1[2] + "/" + par1[1] + "/" + par1[0];
        }

        //funcion que obtiene la fecha de llegada en formato
        //yyyy-mm-dd
        public string GetFechaLlegada()
        {
            string[] par = Llegada.Split('/');
            // A value without a slash is taken to be in yyyy-mm-dd already and returned as is.
            if (par[0] == Llegada)
            {
                return Llegada;
            }
            return par[2] + "-" + par[1] + "-" + par[0];
        }

        //funcion que obtiene la fecha de lsalida en formato
        //yyyy-mm-dd
        public string GetFechaSalida()
        {
            string[] par = Salida.Split('/');
            // A value without a slash is taken to be in yyyy-mm-dd already and returned as is.
            if (par[0] == Salida)
            {
                return Salida;
            }
            return par[2] + "-" + par[1] + "-" + par[0];
        }
    }
}
