/*
 * Builds the text for a hotel purchase: a multi-line concept, a header with a one-row rate table,
 * and tables of extra services. Columns are laid out with literal runs of spaces and name-length
 * padding, so header and row strings come in pairs: GetTablasDetalles with GetTablaDatos, and
 * ServiciosTitulos with ServicioDatos. Tarifas and Extras are not created by any constructor here,
 * so they must be assigned before these methods run.
 */
using System;
using System.Collections.Generic;

namespace Lorleza.classes.compras
{
    public class CompraHotel : Compra
    {
        private const string salto = "\n";
        public string Llegada { get; set; }
        public string Salida { get; set; }
        public string Reservacion { get; set; }
        public List<Tarifa> Tarifas { get; set; }
        public List<ServicioExtra> Extras { get; set; }
        public override string Concepto { get { return GetConcepto(); } }

        /// <summary>
        /// Writes the provider name, the reservation name and one line per rate with reformatted
        /// dates. Comentarios follows directly after the last rate line, then, if there are any, a
        /// list of extras with currency prices.
        /// </summary>
        public override string GetConcepto()
        {
            string texto = "";

            texto += this.Proveedor.Nombre + salto;
            texto += "Reservacion a nombre de: " + Reservacion + salto;
            foreach (Tarifa t in Tarifas)
            {
                texto += FormatoFecha(t.Llegada) + " a " + FormatoFecha(t.Salida) + " | ";
                texto += "Noches: " + t.Noches.ToString() + " | " + "Habitación: " + t.Habitacion;
                texto += salto;
            }
            texto += Comentarios;
            if (Extras.Count > 0)
            {
                texto += "\nServicios extra:\n";
                foreach (ServicioExtra se in Extras)
                {
                    texto += se.Nombre + " " + se.Cantidad.ToString() + " - " + se.Precio.ToString("C") + salto;
                }
            }

            return texto;
        }

        public override string GetTablasDetalles()
        {
            string texto = "";

            texto += "Tipo habitación                                                       ";
            texto += "Fechas";
            texto += "                                         ";
            texto += "Noches         ";
            texto += "PEX    ";
            texto += "MNR    ";
            texto += "JNR";
            texto += "                   ";
            texto += "Total";
            return texto;
        }

        /// <summary>
        /// Writes only one row. Room type and the nights, PEX, MNR and JNR counts come from the first rate,
        /// while the dates run from the first arrival to the last departure. An empty Tarifas list
        /// throws.
        /// </summary>
        public override string GetTablaDatos()
        {
            string texto = "";
            texto += Tarifas[0].Habitacion;
            // Pads with two spaces per character short of 16: a five-letter room type gets 22
            // spaces, and types of 16 or 17 characters get none.
            if (Tarifas[0].Habitacion.Length < 18)
            {
                for (int i = 0; i < (16 - Tarifas[0].Habitacion.Length); i++)
                {
                    texto += "  ";
                }
            }
            texto += "   | ";
            texto += FormatoFecha(Tarifas[0].Llegada) + " a " + FormatoFecha(Tarifas[Tarifas.Count - 1].Salida) + " | ";
            texto += "   " + Tarifas[0].Noches.ToString() + "          ";
            texto += "   " + Tarifas[0].PEX.ToString() + "          ";
            texto += Tarifas[0].MNR.ToString() + "          ";
            texto += Tarifas[0].JNR.ToString();
            texto += "        " + Subtotal.ToString("C");
            return texto;
        }

        /// <summary>
        /// Returns a header plus one padded row per extra, or an empty string when there are none;
        /// names under 16 characters get two spaces per missing character, so an eight-letter name
        /// gets 16.
        /// </summary>
        public string ServiciosAdicionales()
        {
            string texto = "";

            if (Extras.Count > 0)
            {
                texto += "Servicios extra:\n";
                texto += "Servicio                        Cantidad        C/U        Total\n";
                foreach (ServicioExtra se in Extras)
                {

                    texto += se.Nombre;

                    if (se.Nombre.Length < 16)
                    {
                        for (int i = 0; i < (16 - se.Nombre.Length); i++)
                        {
                            texto += "  ";
                        }

                    }
                    texto += "  " + se.Cantidad.ToString() + "          ";
                    texto += se.Precio.ToString("C") + "          ";
                    texto += se.Total.ToString("C") + salto;
                }
            }
            return texto;
        }

        /// <summary>
        /// Header paired with ServicioDatos, which writes the rows without any header of its own.
        /// </summary>
        public string ServiciosTitulos()
        {
            return "Servicio                        Cantidad          C/U               Total";
        }

        /// <summary>
        /// Pads names under 16 characters with three spaces per missing character and longer names
        /// with a fixed five spaces; an empty Extras list gives an empty string.
        /// </summary>
        public string ServicioDatos()
        {
            string texto = "";
            foreach(ServicioExtra se in Extras)
            {
                texto += se.Nombre;

                if (se.Nombre.Length < 16)
                {
                    for (int i = 0; i < (16 - se.Nombre.Length); i++)
                    {
                        texto += "   ";
                    }
                }else
                {
                    texto += "     ";
                }
                texto += "    " + se.Cantidad.ToString() + "              ";
                texto += se.Precio.ToString("C") + "          ";
                texto += se.Total.ToString("C") + salto;
            }
            return texto;
        }

        /// <summary>
        /// Turns a dash-separated value a-b-c into c/b/a. A value with no dash comes back
        /// unchanged, and one with a single dash throws because partes[2] does not exist.
        /// </summary>
        private string FormatoFecha(string fecha)
        {
            string[] partes = fecha.Split('-');

            if (partes[0] == fecha)
            {
                return fecha;
            } else { return partes[2] + '/' + partes[1] + '/' + partes[0]; }
        }
    }
}
