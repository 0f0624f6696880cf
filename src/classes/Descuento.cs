/*
 * Data holder pairing a discount's id and name with its percentage.
 */
namespace Lorleza.classes
{
    class Descuento
    {

        public int Id { get; set; }
        public string Nombre { get; set; }
        public decimal Porcentaje { get; set; }
    }
}
