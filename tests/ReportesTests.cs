/*
 * Tests the sales search, the export readers and the analytic report against captures made just
 * for each test. Venta saves one sale with 500 in cash for a given client, supplier and seller;
 * Igual and Fechas build where-clause fragments in the text form BuscarVentas receives, and Folios
 * turns a filter into a sorted list of folios. Unique client, seller and supplier names let each
 * filter pick out only this test's rows. The analytic test also moves payment dates directly in
 * the database so one payment falls in each period.
 */
using System;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;
using MySql.Data.MySqlClient;
using Xunit;

namespace Lorleza.Tests
{
    /// <summary>Sales and analytic reports (J28-J30), through ObtenerDatos and RepRow as the report pages call them.</summary>
    public class ReportesTests
    {
        /// <summary>A capture of the supplier (a hotel stay or an Operadora package) sold by `vendedor`,
        /// paid 500 in cash, with the extra tax lines given.</summary>
        private static Captura Venta(Cliente cliente, Proveedor proveedor, string vendedor, DateTime? limite, params Impuesto[] impuestos)
        {
            // A hotel supplier gets a two-night stay from tomorrow; any other type gets the
            // Operadora package of price 1000 plus 600 in items.
            Compra compra = proveedor.Tipo == "Hotel"
                ? CapturasTests.CompraHotel(proveedor, DateTime.Today.AddDays(1)) : CapturasTests.CompraOpera(proveedor);
            compra.Impuestos.AddRange(impuestos);
            // Only one payment of 500 in cash is made, so the pending amount is the total less
            // 500.
            var c = CapturasTests.NuevaCaptura(cliente, compra, limite, ("Efectivo", 500m));
            c.Vendedor = vendedor;
            CapturasTests.Guardar(c);
            return c;
        }

        // The parts of the where clause as btnBuscar_Click writes them: each with a leading space,
        // joined with " AND ", dates not zero-padded.
        private static string Igual(string alias, string nombre) => " " + alias + ".nombre = '" + MySqlHelper.EscapeString(nombre) + "'";

        /// <summary>
        /// Covers the whole of both days: the end date at 23:59:59 and the start at 00:00:00,
        /// written without zero padding, e.g. 2030-3-5.
        /// </summary>
        private static string Fechas(DateTime inicio, DateTime final) =>
            " T1.fecha <= '" + final.Year + "-" + final.Month + "-" + final.Day + " 23:59:59' AND T1.fecha >= '" +
            inicio.Year + "-" + inicio.Month + "-" + inicio.Day + " 00:00:00'";

        /// <summary>
        /// Sorting lets the result be compared with an expected list regardless of the order the
        /// search returns.
        /// </summary>
        private static string[] Folios(params string[] partes) =>
            ObtenerDatos.BuscarVentas(string.Join(" AND ", partes)).Select(v => v.captura.Id).OrderBy(f => f).ToArray();

        [Fact]
        public void J28_BuscarVentasDevuelveLasDelFiltroConSusTotalesYCanceladas()
        {
            var (cli1, cli2) = (CapturasTests.NuevoCliente(), CapturasTests.NuevoCliente());
            string nom1 = "Vendedor " + Db.Nuevo(), nom2 = "Vendedor " + Db.Nuevo();
            string vend1 = LoginTests.CrearUsuario("v", 200, nom1), vend2 = LoginTests.CrearUsuario("v", 200, nom2);
            var (hotel, opera) = (CapturasTests.NuevoProveedor("Hotel"), CapturasTests.NuevoProveedor("Operadora"));
            // Sale a: the hotel to client 1 by seller 1, with an RA line of 40 and a deadline 10
            // days out.
            var a = Venta(cli1, hotel, vend1, DateTime.Today.AddDays(10), new Impuesto { Nombre = "RA", Cantidad = 40 });
            // Sale b uses the "R/A" spelling and no deadline; sale c is the only one for client 2.
            var b = Venta(cli1, opera, vend2, null, new Impuesto { Nombre = "R/A", Cantidad = 25 });
            var c = Venta(cli2, hotel, vend2, null);
            var hoy = DateTime.Today;

            // Client, seller, supplier and date filters together must leave only sale a.
            var v = Assert.Single(ObtenerDatos.BuscarVentas(string.Join(" AND ", Igual("T5", cli1.Nombre), Igual("T6", nom1), Igual("T7", hotel.Nombre), Fechas(hoy, hoy))));
            // two nights 2400 + IVA 384 + breakfast 300, paid 500
            Assert.Equal((a.Id, 3084m, 500m, 2584m, 40m, 300m, false, hoy.AddDays(10)),
                (v.captura.Id, v.captura.Compra.Total, v.cantidadPagada, v.cantidadPendiente, v.captura.Compra.Impuestos[0].Cantidad,
                 v.serviciosExtras, v.cancelada, v.captura.Poliza.FechaLimite));
            Assert.Equal((cli1.Matricula, cli1.Nombre, vend1, nom1, hotel.Nombre, "Hotel"),
                (v.captura.Cliente.Matricula, v.captura.Cliente.Nombre, v.usuario.Alias, v.usuario.Nombre, v.proveedor.Nombre, v.proveedor.Tipo));

            // The LIKE filter matches on part of the supplier name, skipping its first four
            // characters.
            var vb = Assert.Single(ObtenerDatos.BuscarVentas(string.Join(" AND ", Igual("T5", cli1.Nombre), " T7.nombre LIKE '%" + MySqlHelper.EscapeString(opera.Nombre.Substring(4)) + "%'")));
            // With no deadline the search gives DateTime.MinValue.
            Assert.Equal((b.Id, 25m, DateTime.MinValue), (vb.captura.Id, vb.captura.Compra.Impuestos[0].Cantidad, vb.captura.Poliza.FechaLimite));
            Assert.Equal(new[] { a.Id, b.Id }.OrderBy(f => f), Folios(Igual("T5", cli1.Nombre)));
            Assert.Equal(new[] { b.Id, c.Id }.OrderBy(f => f), Folios(Igual("T6", nom2)));
            // A date range ending yesterday excludes sales made today.
            Assert.Empty(Folios(Igual("T5", cli1.Nombre), Fechas(hoy.AddDays(-3), hoy.AddDays(-1))));
            // An empty filter returns every sale, so this test's three must be among them.
            Assert.Subset(Folios("").ToHashSet(), new[] { a.Id, b.Id, c.Id }.ToHashSet());

            // cancelled as Cancelacion does: 300 back in cash, split 250 supplier / 50 RA
            GuardarDatos.CancelarCapturaDevolucion(c.Id, ObtenerDatos.Usuario(vend2).Id, int.Parse(cli2.Matricula), "Viaje cancelado", -300m);
            GuardarDatos.GuardarDevolucion(250m, 50m, c.Id);
            var vc = Assert.Single(ObtenerDatos.BuscarVentas(Igual("T5", cli2.Nombre)));
            // Paid drops from 500 to 200 after the 300 refund, of which 250 comes from the
            // supplier and 50 from RA.
            Assert.Equal((true, 250m, 50m, 200m), (vc.cancelada, vc.cantidadProveedor, vc.cantidadRA, vc.cantidadPagada));
        }

        [Fact]
        public void J29_LaExportacionUneImpuestosYPagosDeCadaVenta()
        {
            var c = Venta(CapturasTests.NuevoCliente(), CapturasTests.NuevoProveedor("Operadora"), CapturasTests.Vendedor, null,
                new Impuesto { Nombre = "RA", Cantidad = 40 });

            // IVA 256 is 16% of the 1600 package; the export is expected to list it before the RA
            // line.
            Assert.Equal(new[] { ("IVA", 256m), ("RA", 40m) },
                ObtenerDatos.obtenerTodosImpuestosCompras().Where(i => i.Id == c.Compra.Id).Select(i => (i.Nombre, i.Cantidad)));
            var pago = Assert.Single(ObtenerDatos.obtenerPagosTotales(), p => p.IdPoliza == c.Poliza.Id);
            Assert.Equal(("Efectivo", 500m, DateTime.Today), (pago.Forma, pago.Cantidad, pago.FechaPago.Date));
        }

        [Fact]
        public void J30_AnaliticoRepartePagosPorPeriodoSumaImpuestosYMarcaCanceladas()
        {
            var opera = CapturasTests.NuevoProveedor("Operadora");
            var compra = CapturasTests.CompraOpera(opera);
            compra.Impuestos.AddRange(new[]
            {
                new Impuesto { Nombre = "RA", Cantidad = 40 }, new Impuesto { Nombre = "Comisión pago 2.50%", Cantidad = 10, Agregar = true },
                new Impuesto { Nombre = "DESCUENTO", Cantidad = -50 }
            });
            var c = CapturasTests.NuevaCaptura(CapturasTests.NuevoCliente(), compra, null, ("Efectivo", 300m), ("Efectivo", 400m), ("Debito", 200m));
            CapturasTests.Guardar(c);
            // The 300 payment moves ten days back, before the period, and the 200 payment three
            // days ahead, after it, leaving 400 inside.
            Db.Scalar("UPDATE pagos SET fecha = fecha - INTERVAL 10 DAY WHERE idpoliza = @p AND cantidad = 300", ("@p", c.Poliza.Id));
            Db.Scalar("UPDATE pagos SET fecha = fecha + INTERVAL 3 DAY WHERE idpoliza = @p AND cantidad = 200", ("@p", c.Poliza.Id));
            var otro = CapturasTests.GuardarHotel();
            // as Btn_buscar_Click: from the first day's midnight to the midnight after the last day
            DateTime desde = DateTime.Today, hasta = DateTime.Today.AddDays(1);

            // Supplier id and period select exactly this capture.
            var fila = Assert.Single(RepRow.ObtenerLista(opera.Id, desde, hasta));
            Assert.Equal((c.Id, c.Cliente.Nombre, false), (fila.Ds, fila.NombreCliente, fila.Cancelada));
            Assert.Equal((300m, 400m, 200m), (fila.GetTotalPagosAnteriores(), fila.GetTotalPagosPeriodo(), fila.ListaPagosFuturos.Sum(p => p.Cantidad)));
            // price 1000 + items 600, IVA 256
            Assert.Equal((256m, -50m, 40m, 10m), (fila.TotalImpuestos, fila.TotalDescuentos, fila.Ra, fila.Comisiones));
            // The total 1856 is 1600 plus IVA 256; paid is 300 + 400 + 200 = 900, leaving 956
            // pending.
            Assert.Equal((1600m, 1856m, 900m, 956m), (fila.Subtotal, fila.Total, fila.CantidadPagada, fila.CantidadPendiente));
            // Although one payment is dated ten days back, the test expects no row for the day
            // before today.
            Assert.Empty(RepRow.ObtenerLista(opera.Id, desde.AddDays(-1), desde));

            // The other capture is cancelled with a 500 balance in the client's favour.
            GuardarDatos.CancelarCapturaSaldoFavor(otro.Id, ObtenerDatos.Usuario(CapturasTests.Vendedor).Id, int.Parse(otro.Cliente.Matricula), 500m, "Cambio de planes");
            // Supplier id 0 is expected to return rows for every supplier, so both captures appear
            // with their cancel flags.
            var todos = RepRow.ObtenerLista(0, desde, hasta);
            Assert.Contains(todos, r => r.Ds == c.Id && !r.Cancelada);
            Assert.Contains(todos, r => r.Ds == otro.Id && r.Cancelada);
        }
    }
}
