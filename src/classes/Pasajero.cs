/*
 * Data holder for one passenger's booking: name, type, seat, amount, origin, destination,
 * departure and return text, a round-trip flag and an id.
 */
namespace Lorleza.classes
{
    public class Pasajero
    {
        public string Nombre { get; set; }
        public string Tipo { get; set; }
        public string Asiento { get; set; }
        public decimal Cantidad { get; set; }
        public string Origen { get; set; }
        public string Destino { get; set; }
        public string Salida { get; set; }
        public string Regreso { get; set; }
        public bool Redondo { get; set; }
        public int Id { get; set; }

    }
}
