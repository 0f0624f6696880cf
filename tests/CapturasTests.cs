/*
 * Builds and saves new captures through the same calls the capture pages make, then reads them
 * back from the database to check what was stored. The public helpers form a chain: NuevoProveedor
 * and NuevoCliente create the parties, CompraHotel or CompraOpera prices a purchase, and
 * NuevaCaptura adds the payments. Guardar then takes a folio, saves the capture and copies the
 * stored purchase and poliza ids onto it, and GuardarHotel and GuardarOpera run the whole chain
 * with defaults. Every capture shares one seller, created the first time Vendedor is read.
 * CancelacionesTests reuses these helpers, so the 500 paid by GuardarHotel is relied on there too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;
using Xunit;

namespace Lorleza.Tests
{
    /// <summary>
    /// New captures (J16-J23). The public static members build and save captures as the capture
    /// pages do; the modify, cancellation and report tests reuse them.
    /// </summary>
    public class CapturasTests
    {
        /// <summary>
        /// Null until Vendedor is first read; it then keeps one alias for the rest of the process,
        /// so every capture these helpers build has the same seller and the log checks can join on
        /// it.
        /// </summary>
        private static string vendedor;

        /// <summary>The alias of a seller shared by the captures of a run.</summary>
        public static string Vendedor => vendedor ??= LoginTests.CrearUsuario("vende", 200, "Vendedor " + Db.Nuevo());

        /// <summary>A client registered as the client step does, with a credit balance.</summary>
        public static Cliente NuevoCliente(decimal saldoAFavor = 0)
        {
            var c = ClientesTests.CrearCliente("Cliente " + Db.Nuevo(), Vendedor);
            // The assignment inside the call updates the returned object and passes the same value
            // on, so the object matches the stored row without a reread; a zero balance skips the
            // write.
            if (saldoAFavor != 0)
                GuardarDatos.ActualizarSaldoAFavor(c.Matricula, c.SaldoAFavor = saldoAFavor);
            return c;
        }

        /// <summary>A supplier of the given type as the service step loads it; a hotel gets a
        /// "Doble" season at 1000 a night (+100 per adult) every day from yesterday to 60 days ahead.</summary>
        public static Proveedor NuevoProveedor(string tipo)
        {
            int id = ProveedoresTests.Crear(tipo);
            // Only hotels get a season, and it covers every weekday from yesterday to 60 days
            // ahead. A stay starting tomorrow therefore finds a rate for each night, as long as it
            // ends inside that window.
            if (tipo == "Hotel")
                TarifasTests.NuevaTemporada(id, new Temporada
                {
                    TipoHabitacion = "Doble", FechaInicio = DateTime.Today.AddDays(-1), FechaFinal = DateTime.Today.AddDays(60),
                    Lunes = true, Martes = true, Miercoles = true, Jueves = true, Viernes = true, Sabado = true, Domingo = true,
                    Tarifa = 1000, AdultoAdicional = 100, MenorAdicional = 50, Id = -1
                }, 0);
            // The supplier is read back from the database, so callers get the stored fields and
            // its Id.
            return ObtenerDatos.ObtenerProveedorUnico(id);
        }

        /// <summary>
        /// A hotel purchase as PageHotel builds it: one "Doble" line for two adults over `noches`
        /// nights from `llegada`, priced night by night by ObtenerTemporada, one extra (2 x 150) and
        /// IVA 16% on the rooms.
        /// </summary>
        public static CompraHotel CompraHotel(Proveedor hotel, DateTime llegada, int noches = 2)
        {
            // One entry comes back per night, and with the season above each night is 1000 with an
            // adult extra of 100.
            var noche = ObtenerDatos.ObtenerTemporada(hotel.Id, "Doble", llegada, llegada.AddDays(noches));
            // The per-night adult extra is summed and doubled for the two adults: two nights of
            // 100 give 200, times 2 is 400.
            decimal extra = noche.Sum(t => t.ExtraAdultos) * 2;
            // Precio is the mean nightly rate and Total is the nights plus the extras: 1000 + 1000
            // + 400 = 2400 for the default stay. The dates come from the first and last nights.
            var linea = new Tarifa
            {
                Habitacion = "Doble", Llegada = noche[0].Llegada, Salida = noche[noche.Count - 1].Salida, PEX = 2,
                ExtraAdultos = extra, Noches = noches, Precio = noche.Average(t => t.Precio), Total = noche.Sum(t => t.Precio) + extra
            };
            var iva = new Impuesto { Nombre = "IVA", Porcentaje = 16, Agregar = true };
            // The tax amount goes straight into _cantidad: 16% of 2400 is 384.
            iva._cantidad = linea.Total * 16 / 100;
            var extras = new List<ServicioExtra> { new ServicioExtra { Nombre = "Desayuno", Precio = 150, Cantidad = 2 } };
            // The 300 in Total is the breakfast extra, 2 x 150, written as a fixed figure rather
            // than summed from extras, so both must change together: 2400 + 384 + 300 = 3084.
            return new CompraHotel
            {
                Proveedor = hotel, Reservacion = "Reserva " + Db.Nuevo(), Llegada = linea.Llegada, Salida = linea.Salida,
                Tarifas = new List<Tarifa> { linea }, Extras = extras, Impuestos = new List<Impuesto> { iva },
                Subtotal = linea.Total, Total = linea.Total + iva._cantidad + 300, Comentarios = ""
            };
        }

        /// <summary>An Operadora package as PageOpera builds it: price 1000 plus two items, IVA 16%.</summary>
        public static CompraOpera CompraOpera(Proveedor opera)
        {
            var items = new List<Item> { new Item { Nombre = "Tour", Precio = 250, Cantidad = 2 }, new Item { Nombre = "Traslado", Precio = 100, Cantidad = 1 } };
            // The items give 2 x 250 + 100 = 600, so the subtotal is 1600, IVA 256 and Total 1856,
            // the figures J18 reads back.
            decimal subtotal = 1000 + items.Sum(i => i.Total);
            var iva = new Impuesto { Nombre = "IVA", Porcentaje = 16, Agregar = true };
            iva._cantidad = subtotal * 16 / 100;
            return new CompraOpera
            {
                Proveedor = opera, Nombre = "Paquete " + Db.Nuevo(), ListaItems = items, Impuestos = new List<Impuesto> { iva },
                Subtotal = subtotal, Total = subtotal + iva._cantidad, Comentarios = ""
            };
        }

        /// <summary>
        /// What the payment step and NuevaCaptura make of a purchase: the payments (forma,
        /// cantidad) with a deadline when one is given, the client's balance less this capture's
        /// "Saldo a favor" payments, and the seller's alias.
        /// </summary>
        public static Captura NuevaCaptura(Cliente cliente, Compra compra, DateTime? limite, params (string forma, decimal cantidad)[] pagos)
        {
            // Anticipo is true only when a deadline is given; without one the deadline is
            // DateTime.MinValue.
            var poliza = new PolizaPago { Anticipo = limite.HasValue, FechaLimite = limite ?? DateTime.MinValue };
            foreach (var (forma, cantidad) in pagos)
                poliza.ListaPagos.Add(new Pagar { Forma = forma, Cantidad = cantidad, Fecha = DateTime.Now, FechaPago = DateTime.Now });
            // Every payment counts as paid, credit ones included, and the rest is owed: 3084 - 500
            // = 2584 for GuardarHotel.
            poliza.CantidadPagada = pagos.Sum(p => p.cantidad);
            poliza.CantidadRestante = compra.Total - poliza.CantidadPagada;
            // Only the object's balance drops here; the saved capture carries it, as J20 reads
            // back 300 - 100 = 200.
            cliente.SaldoAFavor -= pagos.Where(p => p.forma == "Saldo a favor").Sum(p => p.cantidad);
            return new Captura { Cliente = cliente, Compra = compra, Poliza = poliza, Vendedor = Vendedor, Proveedor = compra.Proveedor };
        }

        /// <summary>
        /// Saves as Validacion's "Confirmar" does (a folio from ObtenerId, then GuardarCaptura) and
        /// puts the folio, purchase id and poliza id on the capture. Returns the folio.
        /// </summary>
        public static string Guardar(Captura captura)
        {
            // ObtenerId hands out consecutive folios (see Folio_ConsecutivoYDevueltoSiNoSeGuardo),
            // and the folio is fixed before saving because GuardarCaptura is given it.
            string folio = ObtenerDatos.ObtenerId();
            captura.Id = folio;
            GuardarDatos.GuardarCaptura(folio, captura, false, null);
            // The purchase and poliza ids are read from the capturas row for the folio; the later
            // lookups of nights, extras, taxes and payments go by these ids.
            captura.Compra.Id = Convert.ToInt32(Db.Scalar("SELECT idcompra FROM capturas WHERE idcaptura = @f", ("@f", folio)));
            captura.Poliza.Id = Convert.ToInt32(Db.Scalar("SELECT idpoliza FROM capturas WHERE idcaptura = @f", ("@f", folio)));
            return folio;
        }

        /// <summary>A saved hotel capture (two nights from tomorrow) paid 500 in cash, with a deadline when given.</summary>
        public static Captura GuardarHotel(Cliente cliente = null, Proveedor hotel = null, DateTime? limite = null)
        {
            // Arrival is always tomorrow for two nights, inside the supplier's season window, and
            // the single payment is 500 in cash.
            var c = NuevaCaptura(cliente ?? NuevoCliente(), CompraHotel(hotel ?? NuevoProveedor("Hotel"), DateTime.Today.AddDays(1)), limite, ("Efectivo", 500m));
            Guardar(c);
            return c;
        }

        /// <summary>A saved Operadora capture with two items, paid in full in cash.</summary>
        public static Captura GuardarOpera(Cliente cliente = null, Proveedor opera = null)
        {
            var compra = CompraOpera(opera ?? NuevoProveedor("Operadora"));
            // Paying exactly the total, 1856 with the default supplier, leaves nothing owed.
            var c = NuevaCaptura(cliente ?? NuevoCliente(), compra, null, ("Efectivo", compra.Total));
            Guardar(c);
            return c;
        }

        /// <summary>The capture as the list (obtenerCapturas) reads it back.</summary>
        public static Captura Leer(string folio) => ObtenerDatos.obtenerCapturas().Single(c => c.Id == folio);

        [Fact]
        public void J16_CapturaDeHotelSeGuardaYSeLeeConSusNochesYExtras()
        {
            var hotel = NuevoProveedor("Hotel");
            var c = GuardarHotel(hotel: hotel);

            var leida = Leer(c.Id);
            Assert.Equal((c.Cliente.Matricula, c.Cliente.Nombre), (leida.Cliente.Matricula, leida.Cliente.Nombre));
            Assert.Equal((hotel.Id, hotel.Nombre, "Hotel"), (leida.Proveedor.Id, leida.Proveedor.Nombre, leida.Proveedor.Tipo));
            // two nights at 1000 + 100 per adult each = 2400, IVA 384, breakfast 300
            Assert.Equal((2400m, 3084m, 500m, 2584m), (leida.Compra.Subtotal, leida.Compra.Total, leida.Poliza.CantidadPagada, leida.Poliza.CantidadRestante));
            Assert.Equal(((CompraHotel)c.Compra).Reservacion, leida.Compra.NombreReservacion);

            // Exactly one room line comes back, with its dates as yyyy-MM-dd text from tomorrow to
            // two days later. It carries the 1000, 2400 and 400 worked out in CompraHotel.
            var t = Assert.Single(ObtenerDatos.obtenerReservacionesId(c.Compra.Id));
            string llegada = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            Assert.Equal(("Doble", llegada, DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), 2, 2, 1000m, 2400m, 400m),
                (t.Habitacion, t.Llegada, t.Salida, t.Noches, t.PEX, t.Precio, t.Total, t.ExtraAdultos));
            var e = Assert.Single(ObtenerDatos.obtenerExtrasCompra(c.Compra.Id));
            Assert.Equal(("Desayuno", 2, 150m), (e.Nombre, e.Cantidad, e.Precio));
            // the voucher's table row: nights, PEX, MNR and JNR under their headings
            Assert.Equal(new[] { "2", "2", "0", "0" }, c.Compra.GetTablaDatos().Split('|')[2].Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(4));
            Assert.StartsWith("Vendedor ", leida.Vendedor);
            // Exactly one 'Capturas' log row joins this folio, the client and the shared seller's
            // user.
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM bitacora b JOIN usuarios u ON u.id = b.idusuario WHERE b.tipo = 'Capturas' AND b.idcaptura = @f AND b.idcliente = @m AND u.usuario = @u",
                ("@f", c.Id), ("@m", c.Cliente.Matricula), ("@u", Vendedor)));
        }

        [Fact]
        public void J17_BoletoRedondoConDosPasajerosUnoConFechaAbierta()
        {
            var aerolinea = NuevoProveedor("Aerolinea");
            // These strings follow the current culture's date format. Each passenger keeps the
            // first ten characters, which is the date part when the short date is ten characters
            // long, as with dd/MM/yyyy.
            string salida = DateTime.Today.AddDays(5).ToString(), regreso = DateTime.Today.AddDays(9).ToString();
            var pasajeros = new List<Pasajero>
            {
                new Pasajero { Nombre = "Ana", Tipo = "Adulto", Asiento = "", Cantidad = 1500, Origen = "MEX", Destino = "CUN",
                    Salida = salida.Substring(0, 10), Regreso = regreso.Substring(0, 10), Redondo = true },
                new Pasajero { Nombre = "Beto", Tipo = "Menor", Asiento = "", Cantidad = 1000, Origen = "MEX", Destino = "CUN",
                    Salida = "Fecha abierta", Regreso = null, Redondo = false }
            };
            // The purchase keeps the full date-time strings, while each passenger keeps only the
            // date.
            var compra = new CompraPasaje
            {
                Proveedor = aerolinea, Pasajeros = pasajeros, Subtotal = 2500, Total = 2500, Origen = "MEX", Destino = "CUN",
                Salida = salida, Regreso = regreso, Redondo = true, Comentarios = ""
            };
            var c = NuevaCaptura(NuevoCliente(), compra, null, ("Efectivo", 2500m));
            Guardar(c);

            Assert.Equal("Aerolinea", Leer(c.Id).Proveedor.Tipo);
            var leidos = ObtenerDatos.obtenerPasajerosId(c.Compra.Id);
            Assert.Equal(2, leidos.Count);
            Assert.Equal(("Ana", "Adulto", 1500m, "MEX", "CUN", salida.Substring(0, 10), regreso.Substring(0, 10), true),
                (leidos[0].Nombre, leidos[0].Tipo, leidos[0].Cantidad, leidos[0].Origen, leidos[0].Destino, leidos[0].Salida, leidos[0].Regreso, leidos[0].Redondo));
            // The open-date passenger's null return comes back as an empty string.
            Assert.Equal(("Beto", "Fecha abierta", "", false), (leidos[1].Nombre, leidos[1].Salida, leidos[1].Regreso, leidos[1].Redondo));
        }

        [Fact]
        public void J18_CapturaDeOperadoraConItemsSeReimprime()
        {
            var c = GuardarOpera();

            var leida = Leer(c.Id);
            Assert.Equal(((CompraOpera)c.Compra).Nombre, leida.Compra.NombreReservacion);
            // Only Id is set, which is enough for LoadItems to fill ListaItems from the stored
            // rows in the order they were saved.
            var o = new CompraOpera { Id = leida.Compra.Id };
            o.LoadItems();
            Assert.Equal(new[] { ("Tour", 250m, 2), ("Traslado", 100m, 1) }, o.ListaItems.Select(i => (i.Nombre, i.Precio, i.Cantidad)));
            Assert.ThrowsAny<Exception>(() => Db.SinServidor(o.LoadItems));
            // the reprint also reads the taxes, the payments and the capture date
            var iva = Assert.Single(ObtenerDatos.obtenerImpuestosCompra(c.Compra.Id));
            // 256 is 16% of the 1600 subtotal, and the single cash payment is the full 1856.
            Assert.Equal(("IVA", 16m, 256m, true), (iva.Nombre, iva.Porcentaje, iva._cantidad, iva.Agregar));
            var pago = Assert.Single(ObtenerDatos.obtenerListaPagos(c.Poliza.Id));
            Assert.Equal(("Efectivo", 1856m, c.Poliza.Id, DateTime.Today), (pago.Forma, pago.Cantidad, pago.IdPoliza, pago.FechaPago.Date));
            Assert.Equal(DateTime.Today, ObtenerDatos.obtenerFechaCaptura(c.Id).Date);
        }

        [Fact]
        public void J19_CargosExtraDeMagnicharterSeLeen()
        {
            var compra = new CompraOpera
            {
                Proveedor = NuevoProveedor("Magnicharter"), Nombre = "Vuelo " + Db.Nuevo(), CargosExtra = 75.5m, Ra = 39.2m,
                Impuestos = new List<Impuesto> { new Impuesto { Nombre = "Q", Cantidad = 20, Agregar = true }, new Impuesto { Nombre = "TUA", Cantidad = 0, Agregar = true } },
                Subtotal = 1000, Total = 1155.5m, Comentarios = ""
            };
            var c = NuevaCaptura(NuevoCliente(), compra, null, ("Efectivo", 1155.5m));
            Guardar(c);

            // CargosExtra is read back by purchase id. The totals above are set by hand and are
            // not checked here.
            Assert.Equal(75.5m, ObtenerDatos.ObtenerCargosExtra(Leer(c.Id).Compra.Id));
        }

        [Fact]
        public void J20_AnticipoConFechaLimiteSinFechaYPagoConSaldoAFavor()
        {
            DateTime limite = DateTime.Today.AddDays(20);
            var anticipo = GuardarHotel(limite: limite);
            var sinLimite = GuardarHotel();

            // CargarListaPagos takes no argument, so it relies on the poliza that CargarInfoPoliza
            // just loaded by folio; the calls must go in this order.
            var poliza = new PolizaPago();
            poliza.CargarInfoPoliza(anticipo.Id);
            poliza.CargarListaPagos();
            Assert.Equal((anticipo.Poliza.Id, limite), (poliza.Id, poliza.FechaLimite));
            Assert.Equal(("Efectivo", 500m), (poliza.ListaPagos.Single().Forma, poliza.ListaPagos.Single().Cantidad));
            // saved on a machine whose short date has a one-digit month and day
            var corta = NuevaCaptura(anticipo.Cliente, CompraHotel(anticipo.Proveedor, DateTime.Today.AddDays(1)), new DateTime(2031, 3, 5), ("Efectivo", 500m));
            // Under en-US the short date of 5 March 2031 is 3/5/2031, with a one-digit month and
            // day. The finally restores es-MX even if saving throws, so the rest of the run keeps
            // that culture.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try { Guardar(corta); } finally { CultureInfo.CurrentCulture = new CultureInfo("es-MX"); }
            poliza.CargarInfoPoliza(corta.Id);
            // Reading back 5 March, not 3 May, shows the deadline survives the en-US format.
            Assert.Equal(new DateTime(2031, 3, 5), poliza.FechaLimite);
            var lista = Captura.Pagina(0, 50);
            Assert.Equal((true, limite), (lista.Single(x => x.Id == anticipo.Id).Poliza.Anticipo, lista.Single(x => x.Id == anticipo.Id).Poliza.FechaLimite));
            Assert.False(lista.Single(x => x.Id == sinLimite.Id).Poliza.Anticipo);
            // A poliza without a deadline reports N/A in its limite column rather than a date.
            Assert.Equal("N/A", Db.Sp("obtenerPolizaPorId", ("_id", sinLimite.Id)).Rows[0]["limite"]);

            var cliente = NuevoCliente(saldoAFavor: 300);
            // The client has 300 credit and pays 100 of it plus 500 in cash. The stored credit is
            // then 200 and the amount paid 600, since the credit payment counts as paid.
            var conSaldo = NuevaCaptura(cliente, CompraOpera(NuevoProveedor("Operadora")), null, ("Saldo a favor", 100m), ("Efectivo", 500m));
            Guardar(conSaldo);
            Assert.Equal((200m, 600m), (Leer(conSaldo.Id).Cliente.SaldoAFavor, Leer(conSaldo.Id).Poliza.CantidadPagada));
        }

        [Fact]
        public void J22_ListaPorPaginasYBusquedaPorTextoYFechas()
        {
            // Only the growth in the count is checked, as captures from other tests may already
            // exist.
            int antes = Captura.GetCount();
            var cliente = NuevoCliente();
            var a = GuardarHotel(cliente);
            var b = GuardarOpera(cliente);

            Assert.Equal(antes + 2, Captura.GetCount());
            // The list runs newest first: b was saved after a, so page 0 of size 2 is b then a,
            // and Pagina(1, 1) gives a.
            Assert.Equal(new[] { b.Id, a.Id }, Captura.Pagina(0, 2).Select(x => x.Id));
            Assert.Equal(a.Id, Captura.Pagina(1, 1).Single().Id);
            // A name search limited to today finds both, newest first. Null dates leave the range
            // open, and a range ending yesterday finds none.
            var porCliente = Captura.Buscar(cliente.Nombre, DateTime.Today, DateTime.Today);
            Assert.Equal(new[] { b.Id, a.Id }, porCliente.Select(x => x.Id));
            Assert.Equal(cliente.Matricula, porCliente[0].Cliente.Matricula);
            Assert.Equal(b.Id, Captura.Buscar(b.Compra.Proveedor.Nombre, null, null).Single().Id);
            // A folio search can match other captures too, so only a's presence is checked.
            Assert.Equal(a.Id, Captura.Buscar(a.Id, null, null).Single(x => x.Id == a.Id).Id);
            Assert.Empty(Captura.Buscar(cliente.Nombre, DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-1)));
            Assert.Equal(3, Db.SinServidor(() => { Captura.GetCount(); Captura.Pagina(0, 20); Captura.Buscar("", null, null); }).Count);
        }

        [Fact]
        public void Folio_ConsecutivoYDevueltoSiNoSeGuardo()
        {
            int primero = int.Parse(ObtenerDatos.ObtenerId());
            Assert.Equal(primero + 1, int.Parse(ObtenerDatos.ObtenerId()));
            // DecrementoId hands back the last folio when nothing was saved under it, so the next
            // ObtenerId repeats primero + 1.
            ObtenerDatos.DecrementoId();
            Assert.Equal(primero + 1, int.Parse(ObtenerDatos.ObtenerId()));

            // a folio a capture was already saved under is not handed back
            var c = GuardarOpera();
            // Once a capture is saved under the latest folio, DecrementoId does not hand it back,
            // and the next folio is c.Id + 1.
            ObtenerDatos.DecrementoId();
            Assert.Equal(int.Parse(c.Id) + 1, int.Parse(ObtenerDatos.ObtenerId()));
        }
    }
}
