/*
 * Checks cancelling a saved capture and refunding part of it, calling the GuardarDatos methods in
 * the order the cancellation and refund pages do. Each test saves a hotel capture through
 * CapturasTests, paid 500 in cash. It then reads the capture back from the first page of the
 * capture list and counts its log rows to check the payments, the client's credit and the log.
 */
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Xunit;

namespace Lorleza.Tests
{
    /// <summary>Cancelling a capture and partial refunds (J26-J27), called as Cancelacion and Devolucion do.</summary>
    public class CancelacionesTests
    {
        /// <summary>
        /// Single throws unless the folio is on the first page of 50; a capture just saved is there
        /// because the list runs newest first (see J22).
        /// </summary>
        private static Captura Lista(string folio) => Captura.Pagina(0, 50).Single(x => x.Id == folio);

        /// <summary>
        /// The trailing % makes the description a prefix match, so a log text with more after it
        /// still counts.
        /// </summary>
        private static long Bitacora(string folio, int usuario, string descripcion) =>
            (long)Db.Scalar("SELECT COUNT(*) FROM bitacora WHERE tipo = 'Capturas' AND idcaptura = @f AND idusuario = @u AND descripcion LIKE @d",
                ("@f", folio), ("@u", usuario), ("@d", descripcion + "%"));

        [Fact]
        public void J26_CancelarConEfectivoOConSaldoAFavorYGuardarElReparto()
        {
            int usuario = ObtenerDatos.Usuario(CapturasTests.Vendedor).Id;
            var efectivo = CapturasTests.GuardarHotel();

            // The -500 is stored as a cash payment that offsets the 500 paid, so CantidadPagada
            // reads back 0.
            GuardarDatos.CancelarCapturaDevolucion(efectivo.Id, usuario, int.Parse(efectivo.Cliente.Matricula), "Viaje cancelado", -500m);
            GuardarDatos.GuardarDevolucion(2000m, 584m, efectivo.Id);

            var leida = Lista(efectivo.Id);
            Assert.Equal((true, 0m), (leida.Cancelada, leida.Poliza.CantidadPagada));
            Assert.Equal(("Efectivo", -500m), ObtenerDatos.obtenerListaPagos(leida.Poliza.Id).Select(p => (p.Forma, p.Cantidad)).Last());
            Assert.Equal("2000.00/584.00", Db.Scalar("SELECT CONCAT(cantidad_proveedor, '/', cantidad_ra) FROM devoluciones WHERE idcaptura = @f", ("@f", efectivo.Id)));

            var cliente = CapturasTests.NuevoCliente(saldoAFavor: 100);
            var aFavor = CapturasTests.GuardarHotel(cliente);
            // The client starts with 100 credit, and cancelling to credit adds the 500 paid,
            // giving 600.
            GuardarDatos.CancelarCapturaSaldoFavor(aFavor.Id, usuario, int.Parse(cliente.Matricula), 500m, "Cambio de planes");

            leida = Lista(aFavor.Id);
            Assert.Equal((true, 0m, 600m), (leida.Cancelada, leida.Poliza.CantidadPagada, leida.Cliente.SaldoAFavor));
            Assert.Equal((1L, 1L), (Bitacora(efectivo.Id, usuario, "Captura cancelada"), Bitacora(aFavor.Id, usuario, "Captura cancelada")));
        }

        [Fact]
        public void J27_DevolucionParcialBajaLoPagadoYAlSaldoAFavorSeSuma()
        {
            int usuario = ObtenerDatos.Usuario(CapturasTests.Vendedor).Id;
            string folio = CapturasTests.GuardarHotel(CapturasTests.NuevoCliente(saldoAFavor: 100)).Id;

            // A -200 cash refund lowers the 500 paid to 300 and leaves the 100 credit as it was.
            GuardarDatos.GuardarDevolucionParcial(Lista(folio), new Devolver { Cantidad = -200m, Comentarios = "Una noche menos", Metodo = "Efectivo" }, usuario);
            var c = Lista(folio);
            Assert.Equal((300m, 100m), (c.Poliza.CantidadPagada, c.Cliente.SaldoAFavor));

            // as Devolucion.btnGuardar_Click does for "Saldo a favor"
            var devolucion = new Devolver { Cantidad = -150m, Comentarios = "", Metodo = "Saldo a favor" };
            // ActualizarSaldoAFavor sets the balance rather than adding to it, so the new value is
            // worked out first: 100 - (-150) = 250. The refund then drops the 300 paid to 150.
            GuardarDatos.ActualizarSaldoAFavor(c.Cliente.Matricula, c.Cliente.SaldoAFavor - devolucion.Cantidad);
            GuardarDatos.GuardarDevolucionParcial(c, devolucion, usuario);

            c = Lista(folio);
            Assert.Equal((150m, 250m), (c.Poliza.CantidadPagada, c.Cliente.SaldoAFavor));
            Assert.Equal(2L, Bitacora(folio, usuario, "Devolución parcial"));
        }
    }
}
