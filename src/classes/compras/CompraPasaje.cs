/*
 * Formats a ticket purchase, with one line per passenger in the concept and matching header and
 * row strings for a table. Pasajeros is not created by the constructor and must be set first;
 * IsAutobus adds a seat column to the header.
 */
using System.Collections.Generic;

namespace Lorleza.classes.compras
{
    public class CompraPasaje : Compra
    {
        public List<Pasajero> Pasajeros { get; set; }
        public string Origen { get; set; }
        public string Salida { get; set; }
        public string Regreso { get; set; }
        public bool Redondo { get; set; }
        public override string Concepto { get { return GetConcepto(); } }
        public bool IsAutobus { get; set; }

        public CompraPasaje() : base()
        {
            IsAutobus = false;
        }

        public override string GetConcepto()
        {
            
            string texto =
                       this.Proveedor.Nombre + '\n';

            for (int i = 0; i < Pasajeros.Count; i++)
            {
                texto += Pasajeros[i].Nombre + " | ";
                texto += Pasajeros[i].Tipo + " " + Pasajeros[i].Asiento + " | ";
                texto += Pasajeros[i].Origen + " - " + Pasajeros[i].Destino;

                // A departure of exactly Fecha abierta prints that phrase instead of dates;
                // otherwise the return date appears only for round trips.
                if (Pasajeros[i].Salida != "Fecha abierta")
                {
                    texto += " | Salida: " + Pasajeros[i].Salida;
                    if (Redondo)
                    {
                        texto += " Regreso: " + Pasajeros[i].Regreso;
                    }
                }else
                {
                    texto += " Fecha abierta";
                }
                texto += "\n";
            }
            texto += Comentarios;
            return texto;
        }

        public override string GetTablasDetalles()
        {
            string texto = "";
            texto += "Pasajero";
            texto += "                                                                           ";
            // The first passenger alone decides whether the Tipo column appears, so an empty
            // Pasajeros list throws here.
            if (Pasajeros[0].Tipo != "")
            {
                texto += "Tipo";
                texto += "               ";
            }
            texto += "Origen       ";
            texto += "Destino     ";
            texto += "Salida                ";
            texto += "Regreso           ";
            if (IsAutobus)
            {
                texto += "Asiento    ";
            }
            
            texto += "Total";
            return texto;
        }

        public override string GetTablaDatos()
        {
            string texto = "";
            string salto = "\n";

            foreach (Pasajero p in Pasajeros)
            {
                texto += p.Nombre;
                // Pads with two spaces per character short of 45, so a 20-character name gets 50
                // spaces; names of 45 characters or more get none.
                for (int i = 0; i < 45-p.Nombre.Length; i++)
                {
                    texto += "  ";
                }
                texto += p.Tipo + "    ";
                texto += p.Origen + "      ";
                texto += p.Destino + "      ";
                texto += p.Salida + "    ";
                texto += p.Regreso + "    ";
                // A seat equal to the literal Asiento is left out of the row.
                if (p.Asiento != "Asiento")
                {
                    texto += p.Asiento + "     ";
                }
                
                // Each row ends with that passenger's Cantidad formatted as currency.
                texto += p.Cantidad.ToString("C");
                texto += salto;
              
            }
            return texto;
        }


    }
}
