/*
 * Base purchase record that CompraHotel, CompraOpera and CompraPasaje extend. Its virtual text
 * methods are overridden to build the concept and table strings shown for each purchase.
 */
using System.Collections.Generic;

namespace Lorleza.classes.compras
{
    public class Compra
    {
        public Proveedor Proveedor { get; set; }
        public int Id { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Total { get; set; }
        public string Destino { get; set; }
        public string NombreReservacion { get; set; }
        public string Comentarios { get; set; }
        public bool Dolar { get; set; }
        public List<Impuesto> Impuestos { get; set; }
        public decimal CargosExtra { get; set; }
        /// <summary>
        /// Concepto calls the virtual GetConcepto, so it returns the subclass text; the base class
        /// only returns placeholders.
        /// </summary>
        public virtual string Concepto { get { return GetConcepto(); } }
        public Compra()
        {
            Impuestos = new List<Impuesto>();
        }

        public virtual string GetConcepto()
        {
            return "NO";
        }
        public virtual string GetTablasDetalles()
        {
            return "Get Tablas Detalles";
        }

        public virtual string GetTablaDatos()
        {
            return "Get tablas datos";
        }
    }
}
