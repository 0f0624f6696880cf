/*
 * Lets the user pick a provider (hotel) and edit its seasonal room rates (Temporada) and extra
 * services in memory, then writes every change to MySQL through stored procedures. Choosing a
 * provider loads both lists and clears the change queues. After that, new rows carry Id -1,
 * existing rows removed from a grid go to tBorradas or sBorradas, and edited rows have their list
 * position queued in tEditadas or sEditadas. Saving replays these as inserts, then updates, then
 * deletes. Adding, editing and copying a season all apply one clash rule: same room type, date
 * ranges overlapping with inclusive ends, and at least one shared weekday.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para NuevaTarifa.xaml
    /// </summary>
    public partial class NuevaTarifa : Page
    {
        private bool isEditEnding = false;
        private List<Temporada> listaTemporadas = new List<Temporada>();
        private List<Temporada> copiaTemporadas = new List<Temporada>();
        private List<ServicioExtra> listaServicios = new List<ServicioExtra>();
        private List<Proveedor> listaProveedores = new List<Proveedor>();
        /// <summary>
        /// Loaded from the user name passed to the constructor. Its Id goes to the season
        /// procedures as _send.
        /// </summary>
        private Usuario usuario;

        /// <summary>
        /// Seasons removed from the grid that already had a database Id (Id &gt; 0). They are
        /// deleted at save time; seasons never saved are just dropped.
        /// </summary>
        private List<Temporada> tBorradas = new List<Temporada>();
        /// <summary>
        /// Positions in listaTemporadas, not Ids, of seasons to update on save. Each position
        /// appears at most once, and positions are shifted down when an earlier row is removed, so
        /// they keep pointing at the same objects.
        /// </summary>
        private List<int> tEditadas = new List<int>();
        /// <summary>
        /// Services removed from the grid that already had a database Id. They are deleted on save.
        /// </summary>
        private List<ServicioExtra> sBorradas = new List<ServicioExtra>();
        /// <summary>
        /// Positions in listaServicios of services to update on save, kept in step with removals in
        /// the same way as tEditadas.
        /// </summary>
        private List<int> sEditadas = new List<int>();

        public NuevaTarifa(string usuario)
        {
            InitializeComponent();
            this.usuario = ObtenerDatos.Usuario(usuario);
            // The combo box is bound to this same list, so cbProveedor.SelectedIndex can index
            // listaProveedores directly, as registrarServicio does.
            listaProveedores = ObtenerDatos.ObtenerHoteles();
            cbProveedor.ItemsSource = listaProveedores;
            // Four default meal-plan services at price and quantity 0. They are shown only until a
            // provider is chosen, because cbProveedor_SelectionChanged replaces listaServicios
            // with that provider's stored services.
            ServicioExtra todoincluido = new ServicioExtra
            {
                Nombre = "Todo Incluido",
                Precio = 0,
                Cantidad = 0
            };
            ServicioExtra europeo = new ServicioExtra
            {
                Nombre = "Europeo",
                Precio = 0,
                Cantidad = 0
            };
            ServicioExtra bufette = new ServicioExtra
            {
                Nombre = "Desayuno Bufette",
                Precio = 0,
                Cantidad = 0
            };
            ServicioExtra americano = new ServicioExtra
            {
                Nombre = "Desayuno Americano",
                Precio = 0,
                Cantidad = 0
            };
            listaServicios.Add(todoincluido);
            listaServicios.Add(europeo);
            listaServicios.Add(bufette);
            listaServicios.Add(americano);
            // Binding the list object itself means later Add/Remove calls are not seen by the grid
            // until actualizarServicios rebinds it.
            dataServicios.ItemsSource = listaServicios;
        }

        private void btnAgregarTemp_Click(object sender, RoutedEventArgs e)
        {

            // A provider is required first, since the clash check runs against the seasons loaded
            // for that provider.
            if (cbProveedor.SelectedIndex > -1)
            {
                // Both checks return 0 for success. VerificarFechas gives 1 on a clash and
                // verificarDias gives 1 when no weekday is ticked, so the message in the else
                // branch covers either case.
                if (VerificarFechas() == 0 && verificarDias() == 0)
                {
                    try
                    {
                        decimal tarifa = 0;
                        decimal adicional = 0;
                        decimal menor = 0;
                        decimal junior = 0;

                        // The three optional surcharges default to 0 when left empty. Non-numeric
                        // text makes decimal.Parse throw, and the catch below shows the generic
                        // message. Parsing follows the current culture's decimal separator.
                        adicional = txtAdicional.Text.Equals("") ? 0 : decimal.Parse(txtAdicional.Text);
                        menor = txtMenorAdicional.Text.Equals("") ? 0 : decimal.Parse(txtMenorAdicional.Text);
                        junior = txtJuniorAdicional.Text.Equals("") ? 0 : decimal.Parse(txtJuniorAdicional.Text);
                        // The base rate has no empty default. An empty or invalid txtTarifa throws
                        // and aborts the add.
                        tarifa = decimal.Parse(txtTarifa.Text);
                        // SelectedDate.Value throws when a picker is empty, which also ends in the
                        // catch. Id -1 marks the season as unsaved, so the save loop inserts it.
                        Temporada temporada = new Temporada
                        {
                            Tarifa = tarifa,
                            AdultoAdicional = adicional,
                            TipoHabitacion = txtHabitacion.Text,
                            Lunes = cbLunes.IsChecked.Value,
                            Martes = cbMartes.IsChecked.Value,
                            Miercoles = cbMiercoles.IsChecked.Value,
                            Jueves = cbJueves.IsChecked.Value,
                            Viernes = cbViernes.IsChecked.Value,
                            Sabado = cbSabado.IsChecked.Value,
                            Domingo = cbDomingo.IsChecked.Value,
                            FechaInicio = dpInicio.SelectedDate.Value,
                            FechaFinal = dpFinal.SelectedDate.Value,
                            MenorAdicional = menor,
                            JuniorAdicional = junior,
                            Id = -1
                        };
                        listaTemporadas.Add(temporada);
                        actualizarTemporadas();
                        // The "new room type" hint is hidden because the typed type now exists in
                        // the list.
                        lblNuevaTarifa.Visibility = Visibility.Hidden;
                    }
                    catch
                    {
                        MessageBox.Show("Los datos son incorrectos, por favor verifique la información.");
                    }
                }
                else
                {
                    MessageBox.Show("Las fechas o los dias coinciden con una temporada ya existente");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Seleccione un proveedor");
            }


        }

        private void actualizarTemporadas()
        {
            // List<T> raises no change notifications, so the grid is detached and reattached to
            // make it re-read the list. Items.Clear is only allowed while ItemsSource is null.
            dataTemporadas.ItemsSource = null;
            dataTemporadas.Items.Clear();
            dataTemporadas.ItemsSource = listaTemporadas;
        }

        private void dataTemporadas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Both buttons are enabled on any selection change, including one that leaves nothing
            // selected. The handlers deal with an empty selection themselves.
            btnBorrarTemp.IsEnabled = true;
            btnCopiarTemp.IsEnabled = true;

        }

        private void BtnBorrarTemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection is copied into a separate list first, so the loop works on a fixed
                // set while listaTemporadas is changed.
                List<Temporada> lista = dataTemporadas.SelectedItems.Cast<Temporada>().ToList();
                foreach (Temporada temporada in lista)
                {
                    // Only seasons already stored (positive Id) need a database delete. Rows added
                    // in this session just leave the list.
                    if (temporada.Id > 0)
                        tBorradas.Add(temporada);
                    // Queued edit positions follow the rows after the removed one.
                    int posicion = listaTemporadas.IndexOf(temporada);
                    // Example: queue {1, 3} and removing position 1 gives {3} after Remove, then
                    // {2} after the shift, because List.Remove moves every later element down one
                    // slot.
                    tEditadas.Remove(posicion);
                    tEditadas = tEditadas.Select(p => p > posicion ? p - 1 : p).ToList();
                    listaTemporadas.Remove(temporada);
                }

                actualizarTemporadas();
                btnBorrarTemp.IsEnabled = false;
            }
            catch (Exception ex)
            {
                btnBorrarTemp.IsEnabled = false;
                MessageBox.Show(ex.ToString());
            }
        }

        private void btnAgregarServicio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The price is required; an empty or non-numeric value throws and shows the
                // generic message. Cantidad is left at its default for services added here.
                decimal precio = decimal.Parse(txtPrecio.Text);
                ServicioExtra servicio = new ServicioExtra
                {
                    Nombre = txtServicio.Text,
                    Precio = precio,
                    Id = -1
                };
                // Id -1 marks the service for insertion on save.
                listaServicios.Add(servicio);
                txtServicio.Text = "";
                txtPrecio.Text = "";
                actualizarServicios();
            }
            catch
            {
                MessageBox.Show("Los datos son incorrectos, por favor verifique la información.");
            }
        }

        private void btnBorrarServicio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, servicio is null and reading Id throws. The catch then
                // only disables the button.
                ServicioExtra servicio = (ServicioExtra)dataServicios.SelectedItem;
                if (servicio.Id > 0)
                    sBorradas.Add(servicio);
                // Same position bookkeeping as for seasons: the removed position leaves sEditadas
                // and every later position moves down by one.
                int posicion = listaServicios.IndexOf(servicio);
                sEditadas.Remove(posicion);
                sEditadas = sEditadas.Select(p => p > posicion ? p - 1 : p).ToList();
                listaServicios.Remove(servicio);

                actualizarServicios();
                btnBorrarServicio.IsEnabled = false;
            }
            catch
            {
                btnBorrarServicio.IsEnabled = false;
            }

        }

        private void actualizarServicios()
        {
            dataServicios.ItemsSource = null;
            dataServicios.Items.Clear();
            dataServicios.ItemsSource = listaServicios;
        }

        private void dataServicios_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // The delete button stays enabled until a delete runs, and a delete with no selection
            // is absorbed by btnBorrarServicio_Click's catch.
            btnBorrarServicio.IsEnabled = true;

        }

        /// <summary>
        /// Returns 1 when the dates in the pickers and the ticked weekday boxes clash with a season
        /// of the same room type (txtHabitacion), and 0 otherwise. It compares only against the
        /// in-memory list, which includes unsaved seasons.
        /// </summary>
        public int VerificarFechas()
        {
            // Room types are matched by exact string equality, so "Doble" and "doble " count as
            // different types.
            List<Temporada> temporadasLocal = listaTemporadas.FindAll(item => item.TipoHabitacion == txtHabitacion.Text);
            if (temporadasLocal.Count >= 1)
            {
                foreach (Temporada temporada in temporadasLocal)
                {
                    int f = 0;
                    // An empty picker is left to the caller's try block, where SelectedDate.Value
                    // throws and shows its message.
                    if (dpInicio.SelectedDate == null || dpFinal.SelectedDate == null)
                        return 0;
                    DateTime inicio = dpInicio.SelectedDate.Value;
                    DateTime final = dpFinal.SelectedDate.Value;
                    // Inclusive overlap where an end of the new range falls inside the existing
                    // one. Example: existing 1–10 Jun, new 10–20 Jun → inicio 10 ≤ 10, so they
                    // overlap even though they only share one day.
                    if ((inicio >= temporada.FechaInicio && inicio <= temporada.FechaFinal) || (final >= temporada.FechaInicio && final <= temporada.FechaFinal))
                    {
                        f = 1;
                    }
                    else
                    {
                        // Covers a new range that encloses the existing one. Example: existing
                        // 10–15 Jun, new 1–30 Jun: neither new end lies inside 10–15, but the
                        // existing start 10 lies inside 1–30.
                        if ((temporada.FechaInicio >= inicio && temporada.FechaInicio <= final) ||
                            (temporada.FechaFinal >= inicio && temporada.FechaFinal <= final))
                        {
                            f = 1;
                        }
                        else
                        {
                            // Seasons whose dates do not meet are skipped; only date-overlapping
                            // ones go on to the weekday test.
                            continue;
                        }
                    }

                    if (f == 1)
                    {

                        // Overlapping dates alone are allowed; a clash needs a weekday ticked both
                        // in the form and on the existing season. Example: existing Mon–Fri and
                        // new Sat–Sun on the same dates → no shared day, so the loop continues.
                        if (cbLunes.IsChecked == true && temporada.Lunes == true)
                        {
                            return 1;
                        }
                        else
                        {
                            if (cbMartes.IsChecked == true && temporada.Martes == true)
                            {
                                return 1;
                            }
                            else
                            {
                                if (cbMiercoles.IsChecked == true && temporada.Miercoles == true)
                                {
                                    return 1;
                                }
                                else
                                {
                                    if (cbJueves.IsChecked == true && temporada.Jueves == true)
                                    {
                                        return 1;
                                    }
                                    else
                                    {
                                        if (cbViernes.IsChecked == true && temporada.Viernes == true)
                                        {
                                            return 1;
                                        }
                                        else
                                        {
                                            if (cbSabado.IsChecked == true && temporada.Sabado == true)
                                            {
                                                return 1;
                                            }
                                            else
                                            {
                                                if (cbDomingo.IsChecked == true && temporada.Domingo == true)
                                                {
                                                    return 1;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            // Reached when no season of that room type overlaps in both dates and weekdays, or
            // when there are none at all.
            return 0;
        }

        /// <summary>
        /// Same clash test as VerificarFechas, but for a copy of temporada moved to inicio–final.
        /// Its room type and weekday flags come from the given season rather than the form. The
        /// source season stays in the candidate list with its old dates, so copying onto dates that
        /// overlap the source's own range on shared weekdays is also reported as a clash.
        /// </summary>
        public int VerificarFechasCopiadas(Temporada temporada, DateTime inicio, DateTime final)
        {
            List<Temporada> temporadasLocal = listaTemporadas.FindAll(item => item.TipoHabitacion == temporada.TipoHabitacion);
            int f = 0;
            if (temporadasLocal.Count >= 1)
            {
                foreach (Temporada temporadas in temporadasLocal)
                {
                    if ((inicio >= temporadas.FechaInicio && inicio <= temporadas.FechaFinal) || (final >= temporadas.FechaInicio && final <= temporadas.FechaFinal))
                    {
                        f = 1;
                    }
                    else
                    {
                        if ((temporadas.FechaInicio >= inicio && temporadas.FechaInicio <= final) ||
                            (temporadas.FechaFinal >= inicio && temporadas.FechaFinal <= final))
                        {
                            f = 1;
                        }
                        else
                        {
                            // f is reset for each candidate, so the result never carries over from
                            // an earlier season in the loop.
                            f = 0;
                        }
                    }

                    if (f == 1)
                    {

                        if (temporada.Lunes == true && temporadas.Lunes == true)
                        {
                            f = 1;
                        }
                        else
                        {
                            if (temporada.Martes == true && temporadas.Martes == true)
                            {
                                f = 1;
                            }
                            else
                            {
                                if (temporada.Miercoles == true && temporadas.Miercoles == true)
                                {
                                    f = 1;
                                }
                                else
                                {
                                    if (temporada.Jueves == true && temporadas.Jueves == true)
                                    {
                                        f = 1;
                                    }
                                    else
                                    {
                                        if (temporada.Viernes == true && temporadas.Viernes == true)
                                        {
                                            f = 1;
                                        }
                                        else
                                        {
                                            if (temporada.Sabado == true && temporadas.Sabado == true)
                                            {
                                                f = 1;
                                            }
                                            else
                                            {
                                                if (temporada.Domingo == true && temporadas.Domingo == true)
                                                {
                                                    f = 1;
                                                }
                                                else
                                                {
                                                    f = 0;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        f = 0;
                    }
                    // Stops at the first clashing season and returns 1; otherwise it returns the
                    // last f, which is 0.
                    if (f == 1)
                    {
                        return f;
                    }
                }
            }
            return f;
        }

        /// <summary>
        /// Checks an edited season against the other seasons of its room type in listaTemporadas.
        /// The caller puts the edited object into the list before calling, so removing it here
        /// keeps it from matching itself. The version it replaced is no longer in the list and so
        /// is not compared either.
        /// </summary>
        public int VerificarEditada(Temporada temporadaLocal)
        {
            List<Temporada> temporadasLocal = listaTemporadas.FindAll(item => item.TipoHabitacion == temporadaLocal.TipoHabitacion);
            temporadasLocal.Remove(temporadaLocal);
            int f = 0;
            if (temporadasLocal.Count >= 1)
            {
                foreach (Temporada temporada in temporadasLocal)
                {
                    // The edited season's own dates are read on each pass; the overlap and weekday
                    // rules match VerificarFechasCopiadas.
                    DateTime inicio = temporadaLocal.FechaInicio;
                    DateTime final = temporadaLocal.FechaFinal;
                    if ((inicio >= temporada.FechaInicio && inicio <= temporada.FechaFinal) || (final >= temporada.FechaInicio && final <= temporada.FechaFinal))
                    {
                        f = 1;
                    }
                    else
                    {
                        if ((temporada.FechaInicio >= inicio && temporada.FechaInicio <= final) ||
                            (temporada.FechaFinal >= inicio && temporada.FechaFinal <= final))
                        {
                            f = 1;
                        }
                        else
                        {
                            f = 0;
                        }
                    }

                    if (f == 1)
                    {

                        if (temporadaLocal.Lunes == true && temporada.Lunes == true)
                        {
                            f = 1;
                        }
                        else
                        {
                            if (temporadaLocal.Martes == true && temporada.Martes == true)
                            {
                                f = 1;
                            }
                            else
                            {
                                if (temporadaLocal.Miercoles == true && temporada.Miercoles == true)
                                {
                                    f = 1;
                                }
                                else
                                {
                                    if (temporadaLocal.Jueves == true && temporada.Jueves == true)
                                    {
                                        f = 1;
                                    }
                                    else
                                    {
                                        if (temporadaLocal.Viernes == true && temporada.Viernes == true)
                                        {
                                            f = 1;
                                        }
                                        else
                                        {
                                            if (temporadaLocal.Sabado == true && temporada.Sabado == true)
                                            {
                                                f = 1;
                                            }
                                            else
                                            {
                                                if (temporadaLocal.Domingo == true && temporada.Domingo == true)
                                                {
                                                    f = 1;
                                                }
                                                else
                                                {
                                                    f = 0;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        f = 0;
                    }
                    if (f == 1)
                    {
                        return f;
                    }
                }
            }
            return f;
        }

        /// <summary>
        /// Replays the queued changes in a fixed order: season inserts, updates and deletes, then
        /// the same for services. Each call opens its own connection and no transaction is used, so
        /// if one throws, the writes already done stay in the database and the rest are skipped.
        /// </summary>
        private void btnGuardarTarifas_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < listaTemporadas.Count; i++)
                {
                    if (listaTemporadas[i].Id == -1)
                    {
                        // registrarTemporada writes the new database Id back into the object, so
                        // the update loop below no longer sees it as -1.
                        registrarTemporada(listaTemporadas[i], usuario.Id);
                        // Remove takes the value i here, not the index i, so this drops the queued
                        // position that points at the newly inserted row.
                        tEditadas.Remove(i);
                    }
                }

                // tEditadas holds list positions gathered from row edits and the Editar dialog.
                // New seasons were already inserted by the loop above, which takes their positions
                // off this queue and gives them their new Id, so a later save does not insert them
                // again.
                for (int i = 0; i < tEditadas.Count; i++)
                {
                    if (listaTemporadas[tEditadas[i]].Id != -1)
                    {
                        editarTemporada(listaTemporadas[tEditadas[i]], usuario.Id);
                    }
                }

                // Deleted seasons are no longer in listaTemporadas, so their positions were
                // already taken off tEditadas when they were removed from the grid.
                foreach (Temporada temporada in tBorradas)
                {
                    borrarTemporadas(temporada, usuario.Id);
                }

                // Same insert-then-dequeue step as for seasons; registrarServicio assigns the new
                // Id.
                for (int i = 0; i < listaServicios.Count; i++)
                {
                    if (listaServicios[i].Id == -1)
                    {
                        registrarServicio(listaServicios[i]);
                        sEditadas.Remove(i);
                    }
                }

                // sEditadas also holds list positions. Services created in this session were taken
                // off it when they were inserted above.
                for (int i = 0; i < sEditadas.Count; i++)
                {
                    if (listaServicios[sEditadas[i]].Id != -1)
                    {
                        editarServicio(listaServicios[sEditadas[i]]);
                    }
                }

                // Only services that had a database Id were queued here.
                sBorradas.ForEach(borrarServicio);

                MessageBox.Show("Tarifas registradas exitosamente");
                // Resets the form, the lists and all change queues, so an accidental second save
                // writes nothing.
                borrarCampos();
                // The enclosing PopUp is returned to its initial page, then the enclosing Window
                // is closed.
                GetParents.GetParent<PopUp>(this).SetInitPage();
                GetParents.GetParent<Window>(this).Close();

            }
            catch
            {
                MessageBox.Show("Hubo un error en el registro, intenta de nuevo");
            }

        }

        /// <summary>
        /// Inserts one season for the selected provider through the nuevaTemporada procedure. The
        /// scalar it returns is stored as the season's Id, which later updates and deletes rely on.
        /// send is the current user's Id.
        /// </summary>
        private void registrarTemporada(Temporada temporada, int send)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();
                // Throws if no provider is selected. The save's catch then reports the error, and
                // the seasons already inserted keep their new Ids.
                int id = ((Proveedor)cbProveedor.SelectedItem).Id;

                MySqlCommand cmd = new MySqlCommand("nuevaTemporada", con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("_fechaInicio", temporada.FechaInicio);
                cmd.Parameters.AddWithValue("_fechaFinal", temporada.FechaFinal);
                cmd.Parameters.AddWithValue("_lunes", temporada.Lunes);
                cmd.Parameters.AddWithValue("_martes", temporada.Martes);
                cmd.Parameters.AddWithValue("_miercoles", temporada.Miercoles);
                cmd.Parameters.AddWithValue("_jueves", temporada.Jueves);
                cmd.Parameters.AddWithValue("_viernes", temporada.Viernes);
                cmd.Parameters.AddWithValue("_sabado", temporada.Sabado);
                cmd.Parameters.AddWithValue("_domingo", temporada.Domingo);
                cmd.Parameters.AddWithValue("_tipoHabitacion", temporada.TipoHabitacion);
                cmd.Parameters.AddWithValue("_adultoAdicional", temporada.AdultoAdicional);
                cmd.Parameters.AddWithValue("_menorAdicional", temporada.MenorAdicional);
                cmd.Parameters.AddWithValue("_juniorAdicional", temporada.JuniorAdicional);
                cmd.Parameters.AddWithValue("_tarifa", temporada.Tarifa);
                cmd.Parameters.AddWithValue("_idProveedor", id);
                cmd.Parameters.AddWithValue("_send", send);
                // Convert.ToInt32 throws on a non-numeric result; a DBNull result becomes 0.
                temporada.Id = Convert.ToInt32(cmd.ExecuteScalar());
                con.Close();
            }
        }

        /// <summary>
        /// Inserts one extra service for the selected provider and stores the returned scalar as
        /// the service's Id.
        /// </summary>
        private void registrarServicio(ServicioExtra servicio)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();
                // Indexing the provider list by SelectedIndex gives the same provider as
                // SelectedItem, because the combo box is bound to listaProveedores.
                int id = listaProveedores[cbProveedor.SelectedIndex].Id;

                MySqlCommand cmd = new MySqlCommand("nuevoServicioExtra", con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("_nombre", servicio.Nombre);
                cmd.Parameters.AddWithValue("_precio", servicio.Precio);
                cmd.Parameters.AddWithValue("_cantidad", servicio.Cantidad);
                cmd.Parameters.AddWithValue("_total", servicio.Total);
                cmd.Parameters.AddWithValue("_idProveedor", id);
                servicio.Id = Convert.ToInt32(cmd.ExecuteScalar());
                con.Close();
            }
        }

        /// <summary>
        /// Deletes a stored season by Id. It also passes the user, the selected provider's Id and
        /// the room type name to the borrarTemporada procedure.
        /// </summary>
        private void borrarTemporadas(Temporada temporada, int send)
        {
            Proveedor proveedor = (Proveedor)cbProveedor.SelectedItem;
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();

                MySqlCommand cmd = new MySqlCommand("borrarTemporada", con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("_idTemp", temporada.Id);
                cmd.Parameters.AddWithValue("_send", send);
                cmd.Parameters.AddWithValue("_idHotel", proveedor.Id);
                cmd.Parameters.AddWithValue("_nombreTemp", temporada.TipoHabitacion);
                cmd.ExecuteNonQuery();
                con.Close();
            }
        }

        /// <summary>
        /// Updates every editable column of a stored season by Id. The provider is not sent, so an
        /// update cannot move a season to another provider.
        /// </summary>
        private void editarTemporada(Temporada temporada, int send)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();

                MySqlCommand cmd = new MySqlCommand("editarTemporada", con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("_id", temporada.Id);
                cmd.Parameters.AddWithValue("_fechaInicio", temporada.FechaInicio);
                cmd.Parameters.AddWithValue("_fechaFinal", temporada.FechaFinal);
                cmd.Parameters.AddWithValue("_lunes", temporada.Lunes);
                cmd.Parameters.AddWithValue("_martes", temporada.Martes);
                cmd.Parameters.AddWithValue("_miercoles", temporada.Miercoles);
                cmd.Parameters.AddWithValue("_jueves", temporada.Jueves);
                cmd.Parameters.AddWithValue("_viernes", temporada.Viernes);
                cmd.Parameters.AddWithValue("_sabado", temporada.Sabado);
                cmd.Parameters.AddWithValue("_domingo", temporada.Domingo);
                cmd.Parameters.AddWithValue("_tipoHabitacion", temporada.TipoHabitacion);
                cmd.Parameters.AddWithValue("_adultoAdicional", temporada.AdultoAdicional);
                cmd.Parameters.AddWithValue("_menorAdicional", temporada.MenorAdicional);
                cmd.Parameters.AddWithValue("_juniorAdicional", temporada.JuniorAdicional);
                cmd.Parameters.AddWithValue("_tarifa", temporada.Tarifa);
                cmd.Parameters.AddWithValue("_send", send);
                cmd.ExecuteNonQuery();
                con.Close();
            }
        }

        /// <summary>
        /// Deletes a stored service by Id only.
        /// </summary>
        private void borrarServicio(ServicioExtra servicioExtra)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();

                MySqlCommand cmd = new MySqlCommand("borrarServicio", con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("_id", servicioExtra.Id);

                cmd.ExecuteNonQuery();
                con.Close();
            }
        }

        /// <summary>
        /// Updates only a service's name and price; Cantidad and Total are not sent.
        /// </summary>
        private void editarServicio(ServicioExtra servicioExtra)
        {
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();

                MySqlCommand cmd = new MySqlCommand("editarServicio", con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("_id", servicioExtra.Id);
                cmd.Parameters.AddWithValue("_nombre", servicioExtra.Nombre);
                cmd.Parameters.AddWithValue("_precio", servicioExtra.Precio);
                cmd.ExecuteNonQuery();
                con.Close();
            }
        }

        /// <summary>
        /// Clears the season entry fields, weekday boxes, both lists and all four change queues,
        /// then rebinds the grids so they show empty.
        /// </summary>
        private void borrarCampos()
        {
            txtHabitacion.Text = "";
            txtAdicional.Text = "";
            txtTarifa.Text = "";
            txtMenorAdicional.Text = "";
            cbLunes.IsChecked = false;
            cbMartes.IsChecked = false;
            cbMiercoles.IsChecked = false;
            cbJueves.IsChecked = false;
            cbViernes.IsChecked = false;
            cbSabado.IsChecked = false;
            cbDomingo.IsChecked = false;
            listaServicios.Clear();
            listaTemporadas.Clear();
            actualizarServicios();
            actualizarTemporadas();
            tBorradas.Clear();
            tEditadas.Clear();
            sBorradas.Clear();
            sEditadas.Clear();
        }

        /// <summary>
        /// Loads the chosen provider's seasons and extra services into fresh lists that replace the
        /// current ones, including the four constructor defaults. Unsaved rows and queued changes
        /// for the previous provider are discarded.
        /// </summary>
        private void cbProveedor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection makes proveedor.Id throw. The empty catch swallows it, and the
                // lists keep whatever they held at that point.
                Proveedor proveedor = (Proveedor)cbProveedor.SelectedItem;
                listaTemporadas = ObtenerDatos.obtenerTemporadasPorProveedor(proveedor.Id);
                listaServicios = ObtenerDatos.obtenerServiciosExtra(proveedor.Id);
                // Changes queued for the previous provider's rows do not carry over.
                tBorradas.Clear();
                tEditadas.Clear();
                sBorradas.Clear();
                sEditadas.Clear();
                // A null from either loader is turned into an empty list, so later Add/FindAll
                // calls work.
                if (listaServicios == null)
                {
                    listaServicios = new List<ServicioExtra>();
                }
                if (listaTemporadas == null)
                {
                    listaTemporadas = new List<Temporada>();
                }
                actualizarTemporadas();
                actualizarServicios();
            }
            catch
            {

            }
        }

        /// <summary>
        /// The queued position is looked up with IndexOf on the list, so it does not depend on how
        /// the grid is sorted.
        /// </summary>
        private void dataTemporadas_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // The edited row's position in the list is queued, whatever order the grid shows. The
            // same position is queued only once no matter how often the row is edited.
            if (!tEditadas.Contains(listaTemporadas.IndexOf((Temporada)e.Row.Item)))
                tEditadas.Add(listaTemporadas.IndexOf((Temporada)e.Row.Item));
        }

        private void dataServicios_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Works the same way as the season handler: the service's list position is queued
            // once, and the save turns it into an update only if the service already has a
            // database Id.
            if (!sEditadas.Contains(listaServicios.IndexOf((ServicioExtra)e.Row.Item)))
                sEditadas.Add(listaServicios.IndexOf((ServicioExtra)e.Row.Item));
        }

        /// <summary>
        /// Opens the edit dialog for the clicked row's season and keeps reopening it until the edit
        /// passes the clash check or the user cancels. An edit that clashes is rolled back in the
        /// list before the dialog reappears.
        /// </summary>
        private void btnEditarTemp_Click(object sender, RoutedEventArgs e)
        {
            // The row's bound season comes from the button's DataContext, so no grid selection is
            // needed.
            Temporada temporada = (Temporada)((Button)e.Source).DataContext;
            int index = -1;
            bool flag = false;
            Temporada temp = new Temporada();

            // The position is found by EsIgual rather than by reference. If several entries match,
            // the last one wins.
            for (int i = 0; i < listaTemporadas.Count; i++)
            {
                if (listaTemporadas[i].EsIgual(temporada))
                    index = i;
            }
            while (!flag)
            {
                // Each retry starts again from the original season, not from the edit that was
                // rejected.
                EditarTarifa tarifa = new EditarTarifa(temporada);
                if (tarifa.ShowDialog().Value)
                {
                    temp = tarifa.ObtenerTemporadaEditada();
                    // The edited copy must be in the list before VerificarEditada runs; that
                    // method removes it from the candidates so it is not compared with itself.
                    listaTemporadas[index] = temp;
                    if (VerificarEditada(temp) == 1)
                    {
                        MessageBox.Show("Las fechas o los dias coinciden con una tarifa ya existente");
                        // Putting the original back keeps the list as it was before this attempt.
                        listaTemporadas[index] = temporada;
                    }
                    else
                    {
                        actualizarTemporadas();
                        // Only the position is queued. If the row is still unsaved (Id -1), the
                        // save inserts it and then takes the position off the queue.
                        if (!tEditadas.Contains(index))
                            tEditadas.Add(index);
                        flag = true;
                    }
                }
                else
                {
                    flag = true;
                }
            }
        }

        /// <summary>
        /// Copies the selected seasons to a new date range taken from the CopiarTemporada dialog.
        /// The dialog reopens until every copy passes the clash checks or the user cancels. Copies
        /// are added only after all of them pass, so a rejected attempt adds nothing.
        /// </summary>
        private void btnCopiarTemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Temporada> copiadas = new List<Temporada>();
                foreach (var item in dataTemporadas.SelectedItems)
                {
                    copiadas.Add(item as Temporada);
                }
                bool resExterna = false;
                bool seCopio = false;
                List<DateTime> fechas = new List<DateTime>();
                while (!resExterna)
                {
                    CopiarTemporada copiar = new CopiarTemporada();
                    if (copiar.ShowDialog().Value)
                    {
                        fechas = copiar.ObtenerFechas();
                        // c becomes 1 if any copy clashes. temporadaFallida keeps the last failing
                        // season, which is the one named in the message.
                        int c = 0;
                        Temporada temporadaFallida = new Temporada();
                        foreach (Temporada tempor in copiadas)
                        {


                            // fechas is expected to hold the new start at index 0 and the new end
                            // at index 1, as the copies below also read it.
                            // Copies of the same room type all take the new dates, so two of them
                            // sharing a weekday clash with each other.
                            if (VerificarFechasCopiadas(tempor, fechas[0], fechas[1]) == 1 ||
                                copiadas.Any(otra => otra != tempor && otra.TipoHabitacion == tempor.TipoHabitacion &&
                                    ((otra.Lunes && tempor.Lunes) || (otra.Martes && tempor.Martes) || (otra.Miercoles && tempor.Miercoles) ||
                                     (otra.Jueves && tempor.Jueves) || (otra.Viernes && tempor.Viernes) || (otra.Sabado && tempor.Sabado) ||
                                     (otra.Domingo && tempor.Domingo))))
                            {
                                c = 1;
                                temporadaFallida = tempor;
                            }
                        }
                        if (c == 1)
                        {
                            // Only one failing room type is named even when several copies clash.
                            MessageBox.Show("La tarifa " + temporadaFallida.TipoHabitacion + " coincide en fechas con otra ya agregada, favor de verificar la información");
                        }
                        else
                        {
                            resExterna = true;
                            seCopio = true;
                        }

                    }
                    else
                    {
                        resExterna = true;
                    }
                }
                // seCopio is set only when the dialog was accepted and no copy clashed. Cancelling
                // leaves the list unchanged.
                if (seCopio)
                {
                    foreach (Temporada temp in copiadas)
                    {
                        // Each copy keeps the rate, surcharges, weekdays and room type but takes
                        // the new dates. Id -1 makes the save insert it as a new season.
                        Temporada temporada = new Temporada
                        {
                            AdultoAdicional = temp.AdultoAdicional,
                            Domingo = temp.Domingo,
                            FechaFinal = fechas[1],
                            FechaInicio = fechas[0],
                            Jueves = temp.Jueves,
                            JuniorAdicional = temp.JuniorAdicional,
                            Lunes = temp.Lunes,
                            Martes = temp.Martes,
                            MenorAdicional = temp.MenorAdicional,
                            Miercoles = temp.Miercoles,
                            Sabado = temp.Sabado,
                            Tarifa = temp.Tarifa,
                            TipoHabitacion = temp.TipoHabitacion,
                            Viernes = temp.Viernes,
                            Id = -1
                        };
                        listaTemporadas.Add(temporada);
                    }
                    actualizarTemporadas();
                }
            }
            catch
            {
                // Any exception in the copy, such as a failed cast or missing dates, is reported
                // as "no season selected", and the copy button is disabled.
                MessageBox.Show("No hay una temporada seleccionada");
                btnCopiarTemp.IsEnabled = false;
            }

        }

        private void dpInicio_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The end picker blacks out every day before the chosen start, so the end can equal
            // the start but not come before it. An empty start leaves the end unrestricted.
            dpFinal.BlackoutDates.Clear();
            if (dpInicio.SelectedDate == null) return;
            dpFinal.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, dpInicio.SelectedDate.Value.AddDays(-1)));
        }

        /// <summary>
        /// Mirrors dpInicio_SelectedDateChanged: the start picker blacks out every day after the
        /// chosen end, so the start cannot be later than the end. An empty end lifts the
        /// restriction.
        /// </summary>
        private void dpFinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dpInicio.BlackoutDates.Clear();
            if (dpFinal.SelectedDate == null) return;
            dpInicio.BlackoutDates.Add(new CalendarDateRange(dpFinal.SelectedDate.Value.AddDays(1), DateTime.MaxValue));
        }

        /// <summary>
        /// Returns 0 when at least one weekday box is ticked and 1 when none is, matching
        /// VerificarFechas, where 0 means the check passed.
        /// </summary>
        private int verificarDias()
        {
            int resultado = 1;
            if (cbLunes.IsChecked.Value || cbMartes.IsChecked.Value || cbMiercoles.IsChecked.Value ||
                cbJueves.IsChecked.Value || cbViernes.IsChecked.Value || cbSabado.IsChecked.Value ||
                cbDomingo.IsChecked.Value)
                resultado = 0;

            return resultado;
        }

        /// <summary>
        /// When the box still shows exactly "0.00", it is emptied on focus so the user types a
        /// fresh value instead of appending to it. Any other text is kept.
        /// </summary>
        private void txtAdicional_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtAdicional.Text == "0.00")
                txtAdicional.Text = "";
        }

        /// <summary>
        /// The same "0.00" clearing for the minor surcharge box.
        /// </summary>
        private void txtMenorAdicional_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtMenorAdicional.Text == "0.00")
                txtMenorAdicional.Text = "";
        }

        /// <summary>
        /// The same "0.00" clearing for the junior surcharge box.
        /// </summary>
        private void txtJuniorAdicional_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtJuniorAdicional.Text == "0.00")
                txtJuniorAdicional.Text = "";
        }

        /// <summary>
        /// The same "0.00" clearing for the base rate box.
        /// </summary>
        private void txtTarifa_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtTarifa.Text == "0.00")
                txtTarifa.Text = "";
        }

        /// <summary>
        /// After each key press, shows the "new rate" label when the typed room type matches no
        /// season in the current list, using the same exact, case-sensitive comparison as the clash
        /// checks. An empty box always hides it.
        /// </summary>
        private void txtHabitacion_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (txtHabitacion.Text == "")
            {
                lblNuevaTarifa.Visibility = Visibility.Hidden;
            }
            else
            {
                List<Temporada> temporadasLocal = listaTemporadas.FindAll(t => t.TipoHabitacion == txtHabitacion.Text);
                if (temporadasLocal.Count == 0)
                    lblNuevaTarifa.Visibility = Visibility.Visible;
                else
                    lblNuevaTarifa.Visibility = Visibility.Hidden;
            }
        }
    }
}
