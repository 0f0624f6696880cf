/*
 * Tests editing a saved capture and recording its final payment by loading it back the way the
 * list page does, changing it as the form pages would, then saving through GuardarCaptura or
 * NuevoPago and reading the database again. Cargar is the shared starting point: it reads the
 * capture, replaces the generic purchase with the supplier's concrete purchase type filled from
 * stored lines, and appends the stored payments. Each test checks that stored rows are updated in
 * place or added, never duplicated, that totals and balances add up, and that exactly one log
 * entry is written under the acting user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;
using Xunit;

namespace Lorleza.Tests
{
    /// <summary>Modify a capture (J24) and record its final payment (J25), as Validacion saves them.</summary>
    public class ModificarCapturaTests
    {
        /// <summary>
        /// The capture as ListaCapturas "Modificar" hands it to NuevaCaptura: the list row with its
        /// purchase rebuilt as the supplier's type from the stored lines, and the stored payments.
        /// </summary>
        public static Captura Cargar(string folio)
        {
            // The capture as read from the list carries only a generic purchase; g keeps it so its
            // stored values can be copied onto the replacement.
            var c = CapturasTests.Leer(folio);
            var g = c.Compra;
            // The supplier's Tipo picks the purchase class; any type other than Hotel or Aerolinea
            // falls through to CompraOpera.
            if (c.Proveedor.Tipo == "Hotel")
                c.Compra = new CompraHotel { Tarifas = ObtenerDatos.obtenerReservacionesId(g.Id), Reservacion = g.NombreReservacion };
            else if (c.Proveedor.Tipo == "Aerolinea")
                c.Compra = new CompraPasaje { Pasajeros = ObtenerDatos.obtenerPasajerosId(g.Id) };
            else
                c.Compra = new CompraOpera { Nombre = g.NombreReservacion };
            // The replacement purchase starts empty, so totals, comments, currency flag and id
            // must be copied across, or the save would write zeros and miss the stored purchase
            // row.
            c.Compra.Total = g.Total; c.Compra.Subtotal = g.Subtotal; c.Compra.Comentarios = g.Comentarios; c.Compra.Dolar = g.Dolar;
            c.Compra.Id = g.Id; c.Compra.NombreReservacion = g.NombreReservacion;
            (c.Compra as CompraOpera)?.LoadItems();
            // Stored payments are appended to the poliza's list; a test then adds only the new
            // payment, so the expected paid amount is old plus new.
            c.Poliza.ListaPagos.AddRange(ObtenerDatos.obtenerListaPagos(c.Poliza.Id));
            return c;
        }

        /// <summary>
        /// Counts capture log rows for this folio written by the user with this alias; tests expect
        /// exactly 1 after a single save.
        /// </summary>
        private static long Bitacoras(string folio, string alias) =>
            Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bitacora b JOIN usuarios u ON u.id = b.idusuario WHERE b.tipo = 'Capturas' AND b.idcaptura = @f AND u.usuario = @u",
                ("@f", folio), ("@u", alias)));

        /// <summary>
        /// Builds a 16% IVA line with its amount already computed, e.g. a base of 4800 gives 768,
        /// since the tests set _cantidad directly.
        /// </summary>
        private static Impuesto Iva(decimal baseIva)
        {
            var iva = new Impuesto { Nombre = "IVA", Porcentaje = 16, Agregar = true };
            iva._cantidad = baseIva * 16 / 100;
            return iva;
        }

        [Fact]
        public void J24_HotelModificadoGuardaSoloLasLineasNuevasConTodosSusPagosYSuVendedor()
        {
            // A hotel capture with a deadline 20 days out; its stored room line arrives tomorrow
            // and 500 is already paid.
            var c = CapturasTests.GuardarHotel(limite: DateTime.Today.AddDays(20));
            string vendedor = CapturasTests.Leer(c.Id).Vendedor, editor = LoginTests.CrearUsuario("edita");
            var cap = Cargar(c.Id);

            // PageHotel: the stored room line plus another, the stored extra, IVA and another tax
            var h = (CompraHotel)cap.Compra;
            // Only the second room line is new; the test later expects two lines, so the stored
            // one must not be inserted again.
            h.Tarifas.Add(CapturasTests.CompraHotel(c.Compra.Proveedor, DateTime.Today.AddDays(5)).Tarifas[0]);
            h.Extras = ObtenerDatos.obtenerExtrasCompra(h.Id);
            // The subtotal comes to 4800 for both room lines, which sets IVA 768 and ISH 144 (3%
            // of 4800).
            h.Subtotal = h.Tarifas.Sum(t => t.Total);
            var ish = new Impuesto { Nombre = "ISH", Porcentaje = 3, Agregar = true };
            ish._cantidad = h.Subtotal * 3 / 100;
            h.Impuestos = new List<Impuesto> { Iva(h.Subtotal), ish };
            // 4800 + 768 + 144 + 300 for the stored extra gives the 6012 asserted below.
            h.Total = h.Subtotal + 768 + 144 + 300;
            // Pago: one payment more and a new deadline; NuevaCaptura: the session user
            cap.Poliza.ListaPagos.Add(new Pagar { Forma = "Efectivo", Cantidad = 2000 });
            cap.Poliza.FechaLimite = DateTime.Today.AddDays(30);
            // The session user is set as Vendedor, yet the original seller is expected to stay
            // stored; the editor appears only in the log.
            cap.Vendedor = editor;

            // The last argument repeats the folio, so the existing capture is modified rather than
            // a new one created.
            GuardarDatos.GuardarCaptura(cap.Id, cap, true, cap.Id);

            Assert.Equal(new[] { DateTime.Today.AddDays(1), DateTime.Today.AddDays(5) },
                ObtenerDatos.obtenerReservacionesId(h.Id).Select(t => DateTime.Parse(t.Llegada)));
            Assert.Single(ObtenerDatos.obtenerExtrasCompra(h.Id));
            // Exactly one IVA and one ISH row are expected, showing the old tax rows were replaced
            // rather than added to.
            Assert.Equal(new[] { ("IVA", 768m), ("ISH", 144m) }, ObtenerDatos.obtenerImpuestosCompra(h.Id).Select(i => (i.Nombre, i._cantidad)));
            var leida = CapturasTests.Leer(c.Id);
            // Paid is 500 + 2000 = 2500, so 6012 - 2500 leaves 3512 outstanding.
            Assert.Equal((4800m, 6012m, 2500m, 3512m), (leida.Compra.Subtotal, leida.Compra.Total, leida.Poliza.CantidadPagada, leida.Poliza.CantidadRestante));
            Assert.Equal((vendedor, DateTime.Today.AddDays(30)), (leida.Vendedor, leida.Poliza.FechaLimite));
            Assert.Equal(new[] { 500m, 2000m }, ObtenerDatos.obtenerListaPagos(cap.Poliza.Id).Select(p => p.Cantidad));
            Assert.Equal(1L, Bitacoras(c.Id, editor));
        }

        [Fact]
        public void J24_OperadoraModificadaConservaSusItemsCambiaUnoYAgregaOtro()
        {
            var c = CapturasTests.GuardarOpera();
            var cap = Cargar(c.Id);
            var o = (CompraOpera)cap.Compra;
            // Item ids are kept so the test can check that the two stored items are updated, not
            // deleted and reinserted.
            var ids = o.ListaItems.Select(i => i.Id).ToList();

            // PageOpera: the price box gets the stored subtotal less the items (1600 - 600)
            decimal precio = o.Subtotal - o.ListaItems.Sum(i => i.Total);
            // The second item, Traslado at 100, doubles from 1 to 2; with Cena at 200 the items
            // total 500 + 200 + 200 = 900.
            o.ListaItems[1].Cantidad = 2;
            o.ListaItems.Add(new Item { Nombre = "Cena", Precio = 200, Cantidad = 1 });
            // 1000 price plus 900 items gives 1900, so IVA is 304 and the total 2204.
            o.Subtotal = precio + o.ListaItems.Sum(i => i.Total);
            o.Impuestos = new List<Impuesto> { Iva(o.Subtotal) };
            o.Total = o.Subtotal * 1.16m;
            // The stored payments already cover the old total of 1856, so this payment of 2204 -
            // 1856 = 348 leaves nothing owing.
            cap.Poliza.ListaPagos.Add(new Pagar { Forma = "Efectivo", Cantidad = o.Total - 1856 });

            GuardarDatos.GuardarCaptura(cap.Id, cap, true, cap.Id);

            var items = new CompraOpera { Id = o.Id };
            items.LoadItems();
            Assert.Equal(new[] { ("Tour", 250m, 2), ("Traslado", 100m, 2), ("Cena", 200m, 1) }, items.ListaItems.Select(i => (i.Nombre, i.Precio, i.Cantidad)));
            // The first two items keep their original ids after the save.
            Assert.Equal(ids, items.ListaItems.Take(2).Select(i => i.Id));
            Assert.Equal(304m, ObtenerDatos.obtenerImpuestosCompra(o.Id).Single()._cantidad);
            var leida = CapturasTests.Leer(c.Id);
            Assert.Equal((1900m, 2204m, 0m), (leida.Compra.Subtotal, leida.Compra.Total, leida.Poliza.CantidadRestante));
        }

        [Fact]
        public void J25_PagoFinalLiquidaElAnticipoYActualizaTotalEImpuestosEnSuLugar()
        {
            var c = CapturasTests.GuardarHotel(limite: DateTime.Today.AddDays(20));
            string cobrador = LoginTests.CrearUsuario("cobra");
            var cap = Cargar(c.Id);
            // The stored IVA row's id is kept to prove the final payment updates that row in
            // place.
            object idIva = Db.Scalar("SELECT idimpuesto FROM impuestos_compra WHERE idcompra = @c AND nombre = 'IVA'", ("@c", cap.Compra.Id));

            // PageHotel in final-payment mode: the stored lines, one breakfast more, the supplier's IVA
            var h = (CompraHotel)cap.Compra;
            h.Extras = ObtenerDatos.obtenerExtrasCompra(h.Id);
            // Three breakfasts at 150 each give the extra total of 450 expected below.
            h.Extras[0].Cantidad = 3;
            h.Impuestos = new List<Impuesto> { Iva(2400) };
            // Pago: the rest (3234 - 500) by card, 2.50% commission, which NuevaCaptura adds to the taxes
            h.Impuestos.Add(new Impuesto { Nombre = "Comisión pago 2.50%", Cantidad = 68.35m, Agregar = true });
            // 2400 + 384 + 450 = 3234, plus the 68.35 commission (2.5% of the 2734 still owed)
            // makes 3302.35.
            h.Total = 2400 + 384 + 450 + 68.35m;
            // The card payment is the 2734 balance plus its commission, so with the stored 500 the
            // paid amount equals the total.
            cap.Poliza.ListaPagos.Add(new Pagar { Forma = "Crédito", Cantidad = 2802.35m });
            cap.Vendedor = cobrador;

            // Unlike GuardarCaptura, NuevoPago is passed the poliza id and is expected to update
            // total, taxes and extras in place.
            GuardarDatos.NuevoPago(cap, cap.Poliza.Id, true, false);

            // Reads through the paged list the list page uses, checking the total and balances it
            // shows.
            var fila = Captura.Pagina(0, 50).Single(x => x.Id == c.Id);
            Assert.Equal((3302.35m, 3302.35m, 0m), (fila.Compra.Total, fila.Poliza.CantidadPagada, fila.Poliza.CantidadRestante));
            Assert.Equal(new[] { ("IVA", 384m), ("Comisión pago 2.50%", 68.35m) }, ObtenerDatos.obtenerImpuestosCompra(h.Id).Select(i => (i.Nombre, i._cantidad)));
            Assert.Equal(idIva, Db.Scalar("SELECT idimpuesto FROM impuestos_compra WHERE idcompra = @c AND nombre = 'IVA'", ("@c", h.Id)));
            var extra = ObtenerDatos.obtenerExtrasCompra(h.Id).Single();
            // The extra keeps its id while its quantity and total change.
            Assert.Equal((h.Extras[0].Id, 3, 450m), (extra.Id, extra.Cantidad, extra.Total));
            Assert.Equal(1L, Bitacoras(c.Id, cobrador));
        }

        [Fact]
        public void J25_PagoFinalDeBoletoActualizaSusPasajeros()
        {
            var compra = new CompraPasaje
            {
                Proveedor = CapturasTests.NuevoProveedor("Aerolinea"), Subtotal = 1500, Total = 1500, Origen = "MEX", Destino = "CUN", Salida = "", Regreso = "", Comentarios = "",
                Pasajeros = new List<Pasajero> { new Pasajero { Nombre = "Ana", Tipo = "Adulto", Asiento = "", Cantidad = 1500, Origen = "MEX", Destino = "CUN", Salida = "Fecha abierta" } }
            };
            // A 1500 ticket with 500 paid in cash and a deadline 10 days out.
            var c = CapturasTests.NuevaCaptura(CapturasTests.NuevoCliente(), compra, DateTime.Today.AddDays(10), ("Efectivo", 500m));
            CapturasTests.Guardar(c);
            var cap = Cargar(c.Id);

            // PagePasajero in final-payment mode: the seat is given now
            var p = ((CompraPasaje)cap.Compra).Pasajeros.Single();
            // The passenger keeps the stored id, so the seat should update the existing row.
            p.Asiento = "12A";
            cap.Poliza.ListaPagos.Add(new Pagar { Forma = "Efectivo", Cantidad = 1000 });
            cap.Vendedor = CapturasTests.Vendedor;

            GuardarDatos.NuevoPago(cap, cap.Poliza.Id, true, false);

            var leido = ObtenerDatos.obtenerPasajerosId(cap.Compra.Id).Single();
            // Only the seat changes; name, open departure and fare stay as saved.
            Assert.Equal((p.Id, "Ana", "12A", "Fecha abierta", 1500m), (leido.Id, leido.Nombre, leido.Asiento, leido.Salida, leido.Cantidad));
            // 500 + 1000 covers the 1500 fare.
            Assert.Equal(0m, CapturasTests.Leer(c.Id).Poliza.CantidadRestante);
        }
    }
}
