/*
 * Line item of an item purchase; Total is Precio times Cantidad, computed on each read.
 */
namespace Lorleza.classes.compras
{
    public class Item
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public decimal Precio { get; set; }
        public int Cantidad { get; set; }

        public decimal Total { get { return Precio * Cantidad; } }
    }
}
