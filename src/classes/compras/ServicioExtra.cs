/*
 * Extra hotel service with a price and a quantity; Total is Precio times Cantidad, computed on
 * each read.
 */
namespace Lorleza.classes.compras
{
    public class ServicioExtra
    {
        public string Nombre { get; set; }
        public decimal Precio { get; set; }
        public int Cantidad { get; set; }
        public decimal Total { get { return Precio * Cantidad; } }
        public int Id { get; set; }
    }
}
