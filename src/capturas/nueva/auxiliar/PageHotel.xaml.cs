/*
 * A WPF page that builds a hotel purchase from room rates, extra services and provider taxes, and
 * keeps a running subtotal and total. The first constructor starts an empty purchase. The second
 * loads an existing CompraHotel's rates, extras and stored tax percentages, and when nuevoPago is
 * set it locks adding. Each add or delete of a rate or extra, and each committed grid edit, calls
 * CalcularTotal, which rewrites the subtotal and total fields and their text boxes. ReturnData
 * validates those fields and packs the lists into a CompraHotel. The date-picker handlers and
 * BloquearFechas keep departure later than arrival.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.nueva.auxiliar
{
    /// <summary>
    /// Lógica de interacción para PageHotel.xaml
    /// </summary>
    public partial class PageHotel : Page
    {
        /// <summary>
        /// Catalog of the provider's services, used as cbExtras.ItemsSource;
        /// cbExtras_SelectionChanged reads its price by the combo's selected index.
        /// </summary>
        List<ServicioExtra> serviciosExtras = new List<ServicioExtra>();

        /// <summary>
        /// Set only by CalcularTotal; ReturnData and ValidarFormulario read whatever the last call
        /// left here.
        /// </summary>
        decimal subtotal;
        decimal total;

        /// <summary>
        /// Taxes shown in dataImpuestos; both constructors take them from proveedor.Impuestos, and
        /// CalcularTotal writes each percentage tax's _cantidad back onto these objects.
        /// </summary>
        List<Impuesto> listaImpuestos = new List<Impuesto>();
        /// <summary>
        /// Extras added by the user; empty for a new purchase, loaded from the purchase when
        /// editing.
        /// </summary>
        List<ServicioExtra> listaExtras = new List<ServicioExtra>();
        /// <summary>
        /// One summarized Tarifa per click of the add-rate button, or the purchase's saved rates
        /// when editing.
        /// </summary>
        List<Tarifa> listaTarifas = new List<Tarifa>();

        Proveedor proveedor;
        /// <summary>
        /// Total of the purchase being edited; ValidarFormulario uses it as a lower limit for
        /// non-admin users.
        /// </summary>
        decimal totalCompra;
        /// <summary>
        /// True only when the editing constructor built the page.
        /// </summary>
        bool modoEditar;
        /// <summary>
        /// When true, adding rates and extras stays disabled, and the selection handlers never
        /// enable the delete buttons.
        /// </summary>
        bool nuevoPago;
        bool isAdmin;

        /// <summary>
        /// New purchase: no rates or extras yet, and subtotal and total stay at zero until the
        /// first change triggers CalcularTotal.
        /// </summary>
        public PageHotel(Proveedor proveedor, bool isAdmin)
        {
            InitializeComponent();

            this.isAdmin = isAdmin;

            btnTarifaBorrar.IsEnabled = btnExtraBorrar.IsEnabled = false;
            this.proveedor = proveedor;
            List<string> habitaciones = ObtenerDatos.HabitacionesDisponibles(proveedor.Id);
            serviciosExtras = ObtenerDatos.obtenerServiciosExtra(proveedor.Id);
            cbHabitacion.ItemsSource = habitaciones;
            dpSalida.BlackoutDates.AddDatesInPast();
            dpLlegada.BlackoutDates.AddDatesInPast();
            // Any exception from preselecting the first room is swallowed so construction goes on.
            try
            {
                cbHabitacion.SelectedIndex = 0;
            }
            catch { }

            // The dollar checkbox can only be ticked for providers flagged for dollars.
            cbDolar.IsEnabled = proveedor.Dolar;
            listaImpuestos = proveedor.Impuestos;
            cbExtras.ItemsSource = serviciosExtras;

            ActualizarImpuestos();
            modoEditar = false;
        }

        /// <summary>
        /// Edit mode: the order here loads extras and taxes first, then rates, and only then
        /// computes totals from all three.
        /// </summary>
        public PageHotel(Proveedor proveedor, CompraHotel compra, bool _nuevoPago, bool isAdmin)
        {
            InitializeComponent();

            this.isAdmin = isAdmin;

            nuevoPago = _nuevoPago;

            ShowsNavigationUI = false;
            btnTarifaBorrar.IsEnabled = btnExtraBorrar.IsEnabled = false;
            this.proveedor = proveedor;

            List<string> habitaciones = ObtenerDatos.HabitacionesDisponibles(proveedor.Id);

            serviciosExtras = ObtenerDatos.obtenerServiciosExtra(proveedor.Id);
            cbExtras.ItemsSource = serviciosExtras;
            cbHabitacion.ItemsSource = habitaciones;
            dpSalida.BlackoutDates.AddDatesInPast();
            dpLlegada.BlackoutDates.AddDatesInPast();
            // New payment on an existing purchase: only the rate-delete button's own handler can
            // still change the data, and it is never enabled here.
            if (nuevoPago)
            {
                btnTarifaAgregar.IsEnabled = false;
                btnExtraAgregar.IsEnabled = false;
                btnExtraBorrar.IsEnabled = false;
            }

            try
            {
                cbHabitacion.SelectedIndex = 0;
            }
            catch { }

            cbDolar.IsEnabled = proveedor.Dolar;

            // Percentages stored with the purchase replace the provider's, matched by Nombre; a
            // provider tax missing from the purchase keeps its own percentage, and with duplicate
            // names the last match wins.
            List<Impuesto> impuestos = ObtenerDatos.obtenerImpuestosCompra(compra.Id);
            foreach (Impuesto local in proveedor.Impuestos)
            {
                foreach (Impuesto fromBase in impuestos)
                {
                    if (local.Nombre.Equals(fromBase.Nombre))
                    {
                        local.Porcentaje = fromBase.Porcentaje;
                    }
                }
            }

            listaExtras = ObtenerDatos.obtenerExtrasCompra(compra.Id);
            listaImpuestos = proveedor.Impuestos;

            totalCompra = compra.Total;

            modoEditar = true;
            ActualizarExtras();
            ActualizarImpuestos();

            // Rebuild the _cantidadExtra sum on each loaded rate from its three extra charges, the
            // same way BtnTarifaAgregar_Click fills it for new rates.
            foreach(Tarifa x in compra.Tarifas)
            {
                x._cantidadExtra =  x.ExtraAdultos +x.ExtraMenor+x.ExtraJunior;
            }

            listaTarifas = compra.Tarifas;
            
            ActualizarTarifas();
            // Without this call the loaded purchase would show zero totals and ValidarFormulario
            // would reject it.
            CalcularTotal();
        }



        #region Texto Predeterminados

        /// <summary>
        /// Clears the "Precio" placeholder so the user types over an empty box.
        /// </summary>
        private void TxtExtraPrecio_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtExtraPrecio.Text == "Precio")
            {
                txtExtraPrecio.Text = "";
            }
        }

        private void TxtCantidad_GotFocus(object s, System.Windows.RoutedEventArgs e)
        {
            if (txtCantidad.Text == "Cantidad")
            {
                txtCantidad.Text = "";
            }
        }

        #endregion

        #region Impuestos

        /// <summary>
        /// Clearing ItemsSource before reassigning the same list forces the grid to re-read items
        /// it would not otherwise notice were changed.
        /// </summary>
        private void ActualizarImpuestos()
        {
            dataImpuestos.ItemsSource = null;
            dataImpuestos.ItemsSource = listaImpuestos;
        }

        #endregion

        #region Extras

        /// <summary>
        /// Any parse failure in price or quantity lands in the catch, and nothing is added. For
        /// example, price "150" and quantity "2" add one ServicioExtra with those values.
        /// </summary>
        private void BtnExtraAgregar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                decimal importe = decimal.Parse(txtExtraPrecio.Text);
                int cantidad = int.Parse(txtCantidad.Text);
                ServicioExtra extra = new ServicioExtra()
                {
                    Nombre = cbExtras.Text,
                    Precio = importe,
                    Cantidad = cantidad
                };
                listaExtras.Add(extra);
                ActualizarExtras();
                // Only the quantity goes back to its placeholder; the price box keeps the catalog
                // price.
                LimpiarExtras();
                CalcularTotal();
            }
            catch
            {
                System.Windows.MessageBox.Show("Error al registrar servicio extra, verifique los datos.");
            }
        }





        private void ActualizarExtras()
        {
            dataExtras.ItemsSource = null;
            dataExtras.ItemsSource = listaExtras;
        }

        private void LimpiarExtras()
        {
            txtCantidad.Text = "Cantidad";
        }

        /// <summary>
        /// Selecting an extra also recalculates, which picks up values already changed in the grid.
        /// </summary>
        private void DataExtras_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (nuevoPago)
            {
                btnExtraBorrar.IsEnabled = false;
            }
            else {   btnExtraBorrar.IsEnabled = true; }
        
            CalcularTotal();
        }

        private void BtnExtraBorrar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                listaExtras.Remove((ServicioExtra)dataExtras.SelectedItem);
                ActualizarExtras();
                CalcularTotal();
            }
            catch { }
            btnExtraBorrar.IsEnabled = false;
        }

        #endregion

        #region Tarifas

        /// <summary>
        /// Builds one summarized rate row from the season entries that
        /// ObtenerDatos.ObtenerTemporada returns for the chosen room and dates. Any failure,
        /// including empty dates, bad numbers or no entries, ends in the error message.
        /// </summary>
        private void BtnTarifaAgregar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
              
                // Throws a plain Exception when either date is empty, so the message shown has no
                // detail.
                ValidarTarifa();
                int noches = int.Parse(txtNoches.Text);
                int adultos = int.Parse(txtAdultos.Text);
                int menores = int.Parse(txtMenores.Text);
                int junior = int.Parse(txtJunior.Text);

                string nombreH = cbHabitacion.SelectedItem.ToString();
                

                List<Tarifa> tarifas = ObtenerDatos.ObtenerTemporada(proveedor.Id,
                    nombreH,
                    dpLlegada.SelectedDate.Value,
                    dpSalida.SelectedDate.Value
                    );
           
                
                // An empty result makes this index throw, which also guarantees veces is at least
                // 1 at the division below.
                DateTime llegada = System.Convert.ToDateTime(tarifas[0].Llegada);
                DateTime salida = System.Convert.ToDateTime(tarifas[0].Salida);

                // Turns per-person extra charges into totals on the fetched entries. For example,
                // ExtraAdultos 200 with 2 adults becomes 400.
                foreach (Tarifa x in tarifas)
                {
                    x.PEX = adultos;
                    x.MNR = menores;
                    x.JNR = junior;

                    x.ExtraAdultos = adultos * x.ExtraAdultos;
                    x.ExtraMenor = menores * x.ExtraMenor;
                    x.ExtraJunior = junior * x.ExtraJunior;
                    x._cantidadExtra = x.ExtraAdultos + x.ExtraMenor + x.ExtraJunior;

                    if (Convert.ToDateTime(x.Llegada) < llegada) { llegada = Convert.ToDateTime(x.Llegada); }
                    if (Convert.ToDateTime(x.Salida) > salida) { salida = Convert.ToDateTime(x.Salida); }

                }
       
                // Precio becomes the average entry price, and Total the sum of entry prices plus
                // all extras. For example, two entries priced 1000 and 1200, each with 400 in
                // adult extras, give Precio 1100, extraA 800 and Total 3000.
                decimal sumaTarifaMayores = 0;
                decimal sumaTarifaTotales = 0;
                int veces = 0;

                decimal promedioTarifaMayores = 0;

                decimal extraA = 0;
                decimal extraM = 0;
                decimal extraJ = 0;

                foreach (var x in tarifas)
                {
                    extraA += x.ExtraAdultos;
                    extraM += x.ExtraMenor;
                    extraJ += x.ExtraJunior;

                    sumaTarifaMayores += x.Precio;
                    sumaTarifaTotales += x.Precio ;
                    
                    veces++;
                }

                promedioTarifaMayores = sumaTarifaMayores / veces;

                // Llegada comes from the first entry and Salida from the last, so the result
                // depends on the order ObtenerTemporada returns them in.
                Tarifa ptarifa = new Tarifa()
                {
                    Habitacion = cbHabitacion.SelectedItem.ToString(),
                    Llegada = tarifas[0].Llegada,
                    Salida = tarifas[tarifas.Count - 1].Salida,

                    ExtraAdultos = extraA,
                    ExtraMenor = extraM,
                    ExtraJunior = extraJ,
                    PEX = int.Parse(txtAdultos.Text),
                    MNR = int.Parse(txtMenores.Text),
                    JNR = int.Parse(txtJunior.Text),
                    Noches = int.Parse(txtNoches.Text),

                    Precio = promedioTarifaMayores,
                    _cantidadExtra = extraA + extraM + extraJ,
                    Total = sumaTarifaTotales +extraA+extraM+extraJ
                };
                listaTarifas.Add(ptarifa);
                ActualizarTarifas();
                // Resets the guest counts to "0" only; the dates and nights stay for another rate.
                LimpiarTarifas(tarifas);
                CalcularTotal();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error al registrar la tarifa. Favor de verificar los datos.\n\n" + ex.Message);
            }
        }

        private void ValidarTarifa()
        {
            if (dpLlegada.Text == "" || dpSalida.Text == "")
            {
                throw new Exception();
            }
        }

        private void ActualizarTarifas()
        {
            dataTarifas.ItemsSource = null;
            dataTarifas.ItemsSource = listaTarifas;
        }

        private void LimpiarTarifas(List<Tarifa> nuevasTarifas)
        {
            txtAdultos.Text = "0";
            txtMenores.Text = "0";
            txtJunior.Text = "0";
        }

        /// <summary>
        /// Enables deletion unless this is a new payment on an existing purchase.
        /// </summary>
        private void DataTarifas_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
           if(nuevoPago) { }
                 else { btnTarifaBorrar.IsEnabled = true; }
        }

        /// <summary>
        /// A failed removal is ignored; the button is disabled again in every case until the next
        /// selection.
        /// </summary>
        private void BtnTarifaBorrar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Tarifa t = (Tarifa)dataTarifas.SelectedItem;

                listaTarifas.Remove(t);
                ActualizarTarifas();
                CalcularTotal();
            }
            catch { }
            btnTarifaBorrar.IsEnabled = false;
        }
        #endregion

        #region Totales

        /// <summary>
        /// Taxes apply to the rate subtotal only; extras are added after them untaxed. Percentage
        /// taxes recompute _cantidad, others keep their stored amount, and only taxes flagged
        /// Agregar raise the total. For example, subtotal 3000 with a 16% tax flagged Agregar gives
        /// 480, total 3480, and 300 in extras makes 3780.
        /// </summary>
        private void CalcularTotal()
        {
            subtotal = total = 0m;
            for (int i = 0; i < listaTarifas.Count; i++)
            {
                subtotal += listaTarifas[i].Total;
            }

            total = subtotal;
            foreach (Impuesto i in listaImpuestos)
            {
                if (i.BanderaPorcentaje)
                {
                    i._cantidad = (subtotal * i.Porcentaje) / 100;
                }
                if (i.Agregar)
                {
                    total += i._cantidad;
                }
            }
            ActualizarImpuestos();

            decimal totalExtras = 0m;
            for (int i = 0; i < listaExtras.Count; i++)
            {
                totalExtras += listaExtras[i].Total;
            }
            total += totalExtras;
            // The "C" format uses the current culture's currency symbol and separators.
            txtSubtotal.Text = subtotal.ToString("C");
            txtTotal.Text = total.ToString("C");
        }

        /// <summary>
        /// Throws a plain Exception when validation fails, so the caller must catch it. Llegada and
        /// Salida come from the first and last rates in list order, and the lists are handed over
        /// as they are.
        /// </summary>
        public CompraHotel ReturnData()
        {
            ValidarFormulario();
            int noches = 0;
            for (int i = 0; i < listaTarifas.Count; i++)
            {
                noches += listaTarifas[i].Noches;
            }
            CompraHotel hotel = new CompraHotel()
            {
                Llegada = listaTarifas[0].Llegada,
                Salida = listaTarifas[listaTarifas.Count - 1].Salida,
                Reservacion = txtNombre.Text,
                Dolar = cbDolar.IsChecked.Value,
                Tarifas = listaTarifas,
                Impuestos = listaImpuestos,
                Extras = listaExtras,
                Subtotal = subtotal,
                Total = total
            };
            return hotel;
        }

        /// <summary>
        /// Requires a name, at least one rate and a non-zero total. A non-admin editing a purchase
        /// may not bring the rounded total more than 1 below the original: 3780.00 allows 3779.50
        /// but rejects 3778.00.
        /// </summary>
        private void ValidarFormulario()
        {
            if (txtNombre.Text == "")
            {
                throw new Exception();
            }
            if (listaTarifas.Count == 0)
            {
                throw new Exception();
            }
            if (total == 0m)
            {
                throw new Exception();
            }
            decimal redTotal = Math.Round(total, 2);
            decimal redTotalCompra = Math.Round(totalCompra, 2);
            if (!isAdmin && modoEditar && redTotal + 1 < redTotalCompra)
            {
                throw new Exception();
            }
        }

        #endregion

        #region DatePickers


        /// <summary>
        /// When the departure changes, nights are recomputed, and arrival dates from the departure
        /// onward get blocked.
        /// </summary>
        private void DpSalida_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            txtNoches.Text = CalcularNoches();

            try
            {
                BloquearFechas(2);
            }
            catch { }


        }



        /// <summary>
        /// Departure blackouts are cleared first because WPF rejects selecting a blacked-out date.
        /// Setting departure to the day after arrival also raises DpSalida_SelectedDateChanged.
        /// </summary>
        private void DpLlegada_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            txtNoches.Text = CalcularNoches();

            try
            {
                DateTime fechaI = dpLlegada.SelectedDate.Value;

                dpSalida.BlackoutDates.Clear();
                dpSalida.SelectedDate = fechaI.AddDays(1);
                BloquearFechas(1);
                BloquearFechas(2);

            }
            catch { }


        }

        /// <summary>
        /// Whole days between the two pickers as text, such as "3" for arrival on the 10th and
        /// departure on the 13th, or "" when either date is missing.
        /// </summary>
        private string CalcularNoches()
        {

            try
            {
                DateTime llegada = dpLlegada.SelectedDate.Value;
                DateTime salida = dpSalida.SelectedDate.Value;
                TimeSpan tiempo = salida.Subtract(llegada);
                double noches = tiempo.TotalDays;
                return noches.ToString();
            }
            catch
            {
                return "";
            }
        }



        #endregion



        private void DataImpuestos_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            // RowEditEnding comes before the edit is committed, so the recalculation waits for it.
            Dispatcher.BeginInvoke(new Action(CalcularTotal), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void DataExtras_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // RowEditEnding comes before the edit is committed, so the recalculation waits for it.
            Dispatcher.BeginInvoke(new Action(() => { ActualizarExtras(); CalcularTotal(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The price box takes the catalog price of the service at the same position as the combo's
        /// selection.
        /// </summary>
        private void cbExtras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int indice = cbExtras.SelectedIndex;
            txtExtraPrecio.Text = serviciosExtras[indice].Precio.ToString();
        }

        /// <summary>
        /// Lets the host set the reservation name that ReturnData reads.
        /// </summary>
        public void cambioNombre(string nombre)
        {
            txtNombre.Text = nombre;
        }

        /// <summary>
        /// Bloquea en cada selector las fechas que no concuerdan con la fecha elegida en el otro.
        /// </summary>
        /// <param name="opcion"> 1 = según la llegada, 2 = según la salida, 0 = ambas
        /// </param>
        public void BloquearFechas(int opcion)
        {
            // Blocks departure from today through the arrival date inclusive, so only later days
            // stay selectable.
            if ((opcion == 1 || opcion == 0) && dpLlegada.SelectedDate.HasValue == true)
            {
                dpSalida.BlackoutDates.Clear();
                dpSalida.BlackoutDates.AddDatesInPast();

                dpSalida.BlackoutDates.Add(new CalendarDateRange(DateTime.Today, dpLlegada.SelectedDate.Value));
            }

            // Blocks arrival from the departure date onward, so arrival stays earlier.
            if ((opcion == 2 || opcion == 0) && dpSalida.SelectedDate.HasValue == true)
            {
                dpLlegada.BlackoutDates.Clear();
                dpLlegada.BlackoutDates.AddDatesInPast();

                dpLlegada.BlackoutDates.Add(new CalendarDateRange(dpSalida.SelectedDate.Value, DateTime.MaxValue));
            }

            // With neither date chosen, both pickers block past dates only.
            if (dpLlegada.SelectedDate.HasValue == false)
            {
                if (dpSalida.SelectedDate.HasValue == false)
                {
                    dpLlegada.BlackoutDates.Clear();
                    dpLlegada.BlackoutDates.AddDatesInPast();

                    dpSalida.BlackoutDates.Clear();
                    dpSalida.BlackoutDates.AddDatesInPast();
                }
            }
        }

        /// <summary>
        /// Shared focus handler that clears a "0" count so the user types over an empty box.
        /// </summary>
        private void Extra_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == "0")
            {
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// Opens the provider's rate window without blocking this page.
        /// </summary>
        private void btnConsultar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowTarifas tarifas = new WindowTarifas(proveedor);
            tarifas.Show();
        }
    }
}
