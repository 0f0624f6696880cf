/*
 * Tests hotel seasons, their rates by room type and day, and extra services, calling the same
 * stored procedures and readers as the rate pages. Campos and Temp build the parameter list and
 * season objects; NuevaTemporada saves a season and checks the procedure returns the new id. The
 * first test adds, edits and deletes seasons and a service, then checks the log and the messages
 * shown with the server down; the second prices a stay night by night across two seasons of one
 * room type.
 */
using System;
using System.Linq;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Xunit;

namespace Lorleza.Tests
{
    public class TarifasTests
    {
        /// <summary>The season fields NuevaTarifa passes to nuevaTemporada and editarTemporada, with their C# types.</summary>
        private static (string, object)[] Campos(Temporada t) => new (string, object)[]
        {
            ("_fechaInicio", t.FechaInicio), ("_fechaFinal", t.FechaFinal),
            ("_lunes", t.Lunes), ("_martes", t.Martes), ("_miercoles", t.Miercoles), ("_jueves", t.Jueves),
            ("_viernes", t.Viernes), ("_sabado", t.Sabado), ("_domingo", t.Domingo),
            ("_tipoHabitacion", t.TipoHabitacion), ("_adultoAdicional", t.AdultoAdicional),
            ("_menorAdicional", t.MenorAdicional), ("_juniorAdicional", t.JuniorAdicional), ("_tarifa", t.Tarifa)
        };

        /// <summary>Saves a new season for a hotel as NuevaTarifa.registrarTemporada does (send = acting user id); returns its id.</summary>
        public static int NuevaTemporada(int idProveedor, Temporada temporada, int send)
        {
            // The page's field list is extended with the hotel id and the acting user, in the
            // order the procedure receives them.
            var alta = Db.Sp("nuevaTemporada", Campos(temporada).Append(("_idProveedor", idProveedor)).Append(("_send", send)).ToArray());
            // The highest id for the hotel is the season just inserted, since each test uses its
            // own newly created hotel.
            int id = (int)Db.Scalar("SELECT MAX(id) FROM temporadas WHERE idproveedor = @h", ("@h", idProveedor));
            // the page keeps the id the procedure returns, so a save tried again does not insert the season twice
            Assert.Equal(id, Convert.ToInt32(alta.Rows[0]["id"]));
            return id;
        }

        /// <summary>
        /// dias lists weekdays by letter: L, M, X, J, V, S and D for Monday through Sunday, so
        /// "LXS" gives Monday, Wednesday and Saturday.
        /// </summary>
        private static Temporada Temp(string habitacion, string inicio, string final, string dias, decimal tarifa,
                                      decimal adulto = 0, decimal menor = 0, decimal junior = 0) => new Temporada
        {
            TipoHabitacion = habitacion, FechaInicio = DateTime.Parse(inicio), FechaFinal = DateTime.Parse(final),
            Lunes = dias.Contains('L'), Martes = dias.Contains('M'), Miercoles = dias.Contains('X'), Jueves = dias.Contains('J'),
            Viernes = dias.Contains('V'), Sabado = dias.Contains('S'), Domingo = dias.Contains('D'),
            Tarifa = tarifa, AdultoAdicional = adulto, MenorAdicional = menor, JuniorAdicional = junior, Id = -1
        };

        /// <summary>
        /// A fresh user each time keeps the log count below limited to this test.
        /// </summary>
        private static int IdUsuario() => ObtenerDatos.Usuario(LoginTests.CrearUsuario("x")).Id;

        [Fact]
        public void J14_TemporadasYServiciosSeAgreganEditanYBorran()
        {
            int hotel = ProveedoresTests.Crear("Hotel"), usuario = IdUsuario();
            // Doble runs Monday, Wednesday and Saturday at 1200.50, with extras of 300 per adult,
            // 150 per child and 200 per junior.
            NuevaTemporada(hotel, Temp("Doble", "2030-01-01", "2030-01-31", "LXS", 1200.50m, 300, 150, 200), usuario);
            NuevaTemporada(hotel, Temp("Suite", "2030-01-01", "2030-01-31", "LMXJVSD", 2500), usuario);
            // A service is created with quantity 0 and total 0, just its name and unit price.
            var alta = Db.Sp("nuevoServicioExtra", ("_nombre", "Desayuno"), ("_precio", 180.25m), ("_cantidad", 0), ("_total", 0m), ("_idProveedor", hotel));

            var t = ObtenerDatos.obtenerTemporadasPorProveedor(hotel).Single(x => x.TipoHabitacion == "Doble");
            Assert.True(t.Id > 0);
            Assert.Equal((new DateTime(2030, 1, 1), new DateTime(2030, 1, 31)), (t.FechaInicio, t.FechaFinal));
            Assert.Equal(new[] { true, false, true, false, false, true, false },
                         new[] { t.Lunes, t.Martes, t.Miercoles, t.Jueves, t.Viernes, t.Sabado, t.Domingo });
            Assert.Equal((1200.50m, 300m, 150m, 200m), (t.Tarifa, t.AdultoAdicional, t.MenorAdicional, t.JuniorAdicional));
            var s = ObtenerDatos.obtenerServiciosExtra(hotel).Single();
            Assert.Equal(("Desayuno", 180.25m, 0), (s.Nombre, s.Precio, s.Cantidad));
            Assert.Equal(s.Id, Convert.ToInt32(alta.Rows[0]["id"]));
            // Both room types with seasons are listed, in the order they were added.
            Assert.Equal(new[] { "Doble", "Suite" }, ObtenerDatos.HabitacionesDisponibles(hotel));

            // The edit adds Tuesday, drops Saturday, raises the rate and extends the end date; the
            // expected results check each field was stored.
            t.Martes = true; t.Sabado = false; t.Tarifa = 1300; t.FechaFinal = new DateTime(2030, 2, 15);
            Db.Sp("editarTemporada", Campos(t).Append(("_id", t.Id)).Append(("_send", usuario)).ToArray());
            Db.Sp("editarServicio", ("_id", s.Id), ("_nombre", "Desayuno buffet"), ("_precio", 200m));
            var e = ObtenerDatos.obtenerTemporadasPorProveedor(hotel).Single(x => x.Id == t.Id);
            Assert.Equal((true, false, 1300m, new DateTime(2030, 2, 15)), (e.Martes, e.Sabado, e.Tarifa, e.FechaFinal));
            var se = ObtenerDatos.obtenerServiciosExtra(hotel).Single();
            Assert.Equal(("Desayuno buffet", 200m), (se.Nombre, se.Precio));

            // The room name is passed so the delete is logged against that room.
            Db.Sp("borrarTemporada", ("_idTemp", t.Id), ("_send", usuario), ("_idHotel", hotel), ("_nombreTemp", t.TipoHabitacion));
            Db.Sp("borrarServicio", ("_id", s.Id));
            Assert.Equal("Suite", ObtenerDatos.obtenerTemporadasPorProveedor(hotel).Single().TipoHabitacion);
            Assert.Empty(ObtenerDatos.obtenerServiciosExtra(hotel));
            // With the server unreachable, each of the three readers shows one message, so exactly
            // three are expected.
            Assert.Equal(3, Db.SinServidor(() => { ObtenerDatos.obtenerTemporadasPorProveedor(hotel); ObtenerDatos.obtenerServiciosExtra(hotel); ObtenerDatos.HabitacionesDisponibles(hotel); }).Count);

            // new, edit and delete of the Doble season are each logged under the hotel and room
            Assert.Equal(3L, Db.Scalar("SELECT COUNT(*) FROM bitacora WHERE tipo = 'Tarifas' AND idusuario = @u AND idproveedor = @h AND habitacion = 'Doble'",
                                      ("@u", usuario), ("@h", hotel)));
        }

        [Fact]
        public void J16_EstanciaSeTarificaNocheANocheSegunTemporadaYDia()
        {
            int hotel = ProveedoresTests.Crear("Hotel"), usuario = IdUsuario();
            // The first Doble season covers March 1 to 15 on every day; the second covers 16 to 31
            // on weekends only.
            NuevaTemporada(hotel, Temp("Doble", "2030-03-01", "2030-03-15", "LMXJVSD", 1000, 100, 50, 75), usuario);
            NuevaTemporada(hotel, Temp("Doble", "2030-03-16", "2030-03-31", "SD", 1500, 200, 80, 90), usuario);
            // A Suite season over the same dates must not affect Doble prices.
            NuevaTemporada(hotel, Temp("Suite", "2030-03-01", "2030-03-31", "LMXJVSD", 9999), usuario);

            // Friday 15 (last day of the first season), then Saturday 16 and Sunday 17 in the weekend-only one
            var noches = ObtenerDatos.ObtenerTemporada(hotel, "Doble", new DateTime(2030, 3, 15), new DateTime(2030, 3, 18));
            // Leaving on the 18th gives three nights, 15, 16 and 17; the departure day itself is
            // not charged.
            Assert.Equal(new[] { ("2030-03-15", "2030-03-16", 1000m, 100m, 50m, 75m),
                                 ("2030-03-16", "2030-03-17", 1500m, 200m, 80m, 90m),
                                 ("2030-03-17", "2030-03-18", 1500m, 200m, 80m, 90m) },
                         noches.Select(n => (n.Llegada, n.Salida, n.Precio, n.ExtraAdultos, n.ExtraMenor, n.ExtraJunior)));
            // Every night is its own line with one night in it.
            Assert.All(noches, n => Assert.Equal(1, n.Noches));

            // Monday 18 lies in the weekend-only season, which has no rate for it
            var error = Assert.Throws<Exception>(() => ObtenerDatos.ObtenerTemporada(hotel, "Doble", new DateTime(2030, 3, 17), new DateTime(2030, 3, 19)));
            // The day in the error text is written day-month-year.
            Assert.Equal("No hay tarifas disponibles para el día 18-03-2030", error.Message);
        }
    }
}
