/*
 * Collects the passengers and taxes of a ticket purchase and turns them into a CompraPasaje for
 * the caller through ReturnData. Each add, delete or grid edit changes listaPasajeros or
 * listaImpuestos, rebinds the matching grid and calls CalcularTotal, which keeps the subtotal and
 * total fields and the two total boxes up to date. The provider's Tipo decides which controls are
 * hidden. The second constructor loads an existing purchase, and in that edit mode a non-admin
 * user cannot return a total more than $1 below the stored one. The two date pickers limit each
 * other's selectable range, and open-date passengers skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.nueva.auxiliar
{
    //Page utilizada para tomar los datos de pasajeros e impuestos de las compras de tipo pasaje
    public partial class PagePasajero : Page
    {
        /// <summary>
        /// Bound to dataPasajeros. In edit mode this is the purchase's own list, so changes go
        /// straight into compra.Pasajeros.
        /// </summary>
        private List<Pasajero> listaPasajeros = new List<Pasajero>();
        /// <summary>
        /// Bound to dataImpuestos. The first constructor points it at proveedor.Impuestos itself,
        /// so adding or removing taxes here also changes the provider's list.
        /// </summary>
        private List<Impuesto> listaImpuestos = new List<Impuesto>();
        /// <summary>
        /// subtotal and total are written only by CalcularTotal, and ReturnData and
        /// ValidarFormulario read whatever it last stored.
        /// </summary>
        private decimal subtotal;
        private decimal total;
        /// <summary>
        /// Stored total of the purchase being edited. It stays 0 in the first constructor, where
        /// modoEditar is false.
        /// </summary>
        private decimal totalCompra;
        private bool modoEditar;
        /// <summary>
        /// When true, passengers can be neither added nor deleted: the add button is disabled and
        /// selecting a row never enables the delete button.
        /// </summary>
        private bool nuevoPago;
        /// <summary>
        /// Set by ValidarPasajero on each add, and read right after it by BtnAgregarPasajero_Click
        /// to choose how dates are stored.
        /// </summary>
        private bool tienefecha=true;
        private bool isAdmin;
        private Proveedor proveedor;

        #region Constructores

        public PagePasajero(Proveedor proveedor,bool isAdmin)
        {
            InitializeComponent();

            List<string> tiposUsuarios = new List<string> { "Adulto", "Menor", "INAPAM","Estudiante","Maestro","Discapacitado" };
            this.proveedor = proveedor;
            cbTipo.ItemsSource = tiposUsuarios;
            cbTipo.SelectedItem = "Adulto";

            // Airlines hide the seat, type and open-date controls. Bus lines hide the tax entry
            // controls and lock the tax grid, so only the provider's taxes apply.
            if (proveedor.Tipo == "Aerolinea")
            {
                cbTipo.Visibility = txtAsiento.Visibility = columnAsiento.Visibility = columnTipo.Visibility = cbFechaAbierta.Visibility = Visibility.Hidden;
                
            }
            else if (proveedor.Tipo == "Autobuses")
            {
                cbImpuesto.Visibility = txtPorcentaje.Visibility = btnAgregarImpuesto.Visibility = btnBorrarImpuesto.Visibility = Visibility.Hidden;
                dataImpuestos.IsReadOnly = true;
            }
            listaImpuestos = proveedor.Impuestos;

            // The combo gets its own copy, so later changes to listaImpuestos do not change its
            // items.
            cbImpuesto.ItemsSource = new List<Impuesto>(proveedor.Impuestos);
            cbImpuesto.SelectedIndex = 0;
            ActualizarImpuestos();

            cbDolar.IsEnabled = proveedor.Dolar;

            rbSencillo.IsChecked = true;

            // Blocks every day up to seven days before today, so the earliest selectable day is
            // six days ago.
            dpSalida.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));
            dpRegreso.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));

            modoEditar = false;
            this.isAdmin = isAdmin;
        }

        //Constructor para vista desde deatlle de compra
        public PagePasajero(Proveedor proveedor, CompraPasaje compra, bool _nuevoPago, bool isAdmin)
        {
            InitializeComponent();

            ShowsNavigationUI = false;

            List<string> tiposUsuarios = new List<string> { "Adulto", "Menor", "INAPAM", "Estudiante", "Maestro", "Discapacitado" };
            nuevoPago = _nuevoPago;
            cbTipo.ItemsSource = tiposUsuarios;
            cbTipo.SelectedItem = "Adulto";
            this.proveedor = proveedor;
            if (proveedor.Tipo == "Aerolinea")
            {
                cbTipo.Visibility = txtAsiento.Visibility = columnAsiento.Visibility = columnTipo.Visibility = cbFechaAbierta.Visibility = Visibility.Hidden;
               
            }
           
            // A new payment on an existing purchase keeps the passenger list fixed.
            if (nuevoPago)
            {
                btnAgregarPasajero.IsEnabled = false;
            }
            cbImpuesto.ItemsSource = proveedor.Impuestos;
            cbImpuesto.SelectedIndex = 0;
            ActualizarImpuestos();

            cbDolar.IsEnabled = proveedor.Dolar;

            rbSencillo.IsChecked = true;

            dpSalida.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));
            dpRegreso.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));

            modoEditar = true;
            totalCompra = compra.Total;

            listaPasajeros = compra.Pasajeros;
            ActualizarPasajeros();

            // Taxes come from the saved purchase, not from the provider, so the computed total
            // matches what was recorded.
            listaImpuestos = ObtenerDatos.obtenerImpuestosCompra(compra.Id);
            ActualizarImpuestos();
            
            // Runs after both lists are loaded, so the subtotal and total boxes show the loaded
            // purchase before the page appears.
            CalcularTotal();

            this.isAdmin = isAdmin;
        }
        #endregion

        #region Funciones cuadro texto campos
        /// <summary>
        /// This handler and the other focus handlers clear the placeholder text only while it is
        /// still there, so typed values are kept.
        /// </summary>
        private void TxtNombre_OnFocus(object sender, EventArgs e)
        {
            if (txtNombre.Text == "Nombre")
            {
                txtNombre.Text = "";
            }
        }

        private void TxtCantidad_OnFocus(object sender, EventArgs e)
        {
            if (txtCantidad.Text == "Precio")
            {
                txtCantidad.Text = "";
            }
        }
        private void TxtAsiento_OnFocus(object sender, EventArgs e)
        {
            if (txtAsiento.Text == "Asiento")
            {
                txtAsiento.Text = "";
            }
        }
        #endregion

        #region Agregar borrar y limpiar lista de pasajeros
        private void BtnAgregarPasajero_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must run before the branch below, because it sets tienefecha. Any exception it
                // throws, or a price that decimal.Parse rejects (such as the "Precio"
                // placeholder), ends in the outer catch.
                ValidarPasajero();
                decimal _cantidad = decimal.Parse(txtCantidad.Text);
                Pasajero _pasajero;
                if (tienefecha)
                {
                    
                    // With no return date, the nullable's ToString gives an empty string and
                    // Substring(0, 10) throws, so the catch builds the same passenger with Regreso
                    // null. Substring keeps the first ten characters of the culture-formatted date
                    // and time.
                    try
                    {
                        _pasajero = new Pasajero
                        {
                            Nombre = txtNombre.Text,
                            Tipo = cbTipo.SelectedItem.ToString(),
                            Asiento = txtAsiento.Text,
                            Cantidad = _cantidad,
                            Origen = txtOrigen.Text,
                            Destino = txtDestino.Text,
                            Salida = dpSalida.SelectedDate.ToString().Substring(0,10),
                            Regreso = dpRegreso.SelectedDate.ToString().Substring(0, 10),
                            Redondo = rbRedondo.IsChecked.Value
                        };
                    }
                    catch
                    {
                        _pasajero = new Pasajero
                        {
                            Nombre = txtNombre.Text,
                            Tipo = cbTipo.SelectedItem.ToString(),
                            Asiento = txtAsiento.Text,
                            Cantidad = _cantidad,
                            Origen = txtOrigen.Text,
                            Destino = txtDestino.Text,
                            Salida = dpSalida.SelectedDate.ToString().Substring(0, 10),
                            Regreso = null,
                            Redondo = rbRedondo.IsChecked.Value
                        };
                    }

                }
                else
                {
                    // An open-date passenger has no return, and Redondo is forced to false
                    // whatever radio button is checked.
                    _pasajero = new Pasajero
                    {
                        Nombre = txtNombre.Text,
                        Tipo = cbTipo.SelectedItem.ToString(),
                        Asiento = txtAsiento.Text,
                        Cantidad = _cantidad,
                        Origen = txtOrigen.Text,
                        Destino = txtDestino.Text,
                        Salida = "Fecha abierta",
                        Regreso = null,
                        Redondo = false
                    };
                }
                
                listaPasajeros.Add(_pasajero);
                ActualizarPasajeros();
                // Order matters: the grid is rebound first, then the form is reset to its
                // placeholders, then the totals are recalculated with the new price included.
                LimpiarFormularioPasajeros();
                CalcularTotal();
            }
            catch
            {
                MessageBox.Show("Datos incorrectos, por favor verificar los datos.");
            }
        }

        private void ValidarPasajero()
        {
            // Each failure throws a bare Exception, which the caller only turns into a generic
            // message box.
            if (txtNombre.Text == "" || txtNombre.Text == "Nombre" || txtCantidad.Text == "" || txtCantidad.Text == "Total")
            {
                throw new Exception();
            }
            if (txtOrigen.Text == "" || txtOrigen.Text=="Origen" || txtDestino.Text == "" || txtDestino.Text=="Destino")
            {
                throw new Exception();
            }

            //Si la fecha es abierta, omite validar las fechas seleccionadas
            if (cbFechaAbierta.IsChecked == false)
            {
                // A return date is required only for round trips, and a departure date is always
                // required unless the date is open.
                if (rbRedondo.IsChecked == true)
                {
                    if (dpRegreso.SelectedDate == null)
                    {
                        throw new Exception();
                    }
                }
                if (dpSalida.SelectedDate == null)
                {
                    throw new Exception();
                }
                tienefecha = true;
            }
            else
            {
                tienefecha = false;
            }
            
            // An untouched seat placeholder becomes an empty string, so "Asiento" is never stored
            // as a seat.
            if (txtAsiento.Text=="Asiento")
            {
                txtAsiento.Text = "";
            }
        }

        private void ActualizarPasajeros()
        {
            // A List does not notify the grid of changes, so the source is cleared and set again
            // to make the grid re-read it.
            dataPasajeros.ItemsSource = null;
            dataPasajeros.ItemsSource = listaPasajeros;
        }

        private void DataPasajeros_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Recalculating here also picks up values edited in the grid.
            if (!nuevoPago)
            {
                btnBorrarPasajero.IsEnabled = true;
                CalcularTotal();
            }
        }

        private void BtnBorrarPasajero_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected the cast yields null and Remove just returns false. The
                // button is disabled afterwards in every case.
                listaPasajeros.Remove((Pasajero)dataPasajeros.SelectedItem);
            }
            catch
            {
                btnBorrarPasajero.IsEnabled = false;
            }
            ActualizarPasajeros();
            btnBorrarPasajero.IsEnabled = false;

            CalcularTotal();
        }

        private void LimpiarFormularioPasajeros()
        {
            txtNombre.Text = "Nombre";
            cbTipo.SelectedItem = "Adulto";
            txtAsiento.Text = "Asiento";
            txtCantidad.Text = "Precio";
        }
        #endregion

        #region Calculo de total
        private void CalcularTotal()
        {
            // Taxes are figured on the passenger sum. Example: passengers at 500 and 300 give a
            // subtotal of 800. A 16% tax with BanderaPorcentaje gets 128, and with Agregar the
            // total is 928. Without Agregar it still shows 128 while the total stays 800.
            subtotal = total = SumarPasajero();

            //Recorre la lista de impuestos para saber el monto que aplica de cada uno, se divide entre 100 para poder convertirlo en decimal
            foreach (var impuesto in listaImpuestos)
            {
                // Taxes without the percentage flag keep whatever _cantidad they already have, a
                // fixed amount taken as is.
                if (impuesto.BanderaPorcentaje)
                {
                    impuesto._cantidad = subtotal * impuesto.Porcentaje / 100;
                }
                
                //si el impuesto se suma a el total, se suma; de lo contrario se omite
                if (impuesto.Agregar)
                {
                    total += impuesto._cantidad;
                }
                    
            }
            // The grid is rebound so the newly computed _cantidad values are shown.
            ActualizarImpuestos();

            // The "C" format uses the current culture's currency symbol and decimals.
            txtSubtotal.Text = subtotal.ToString("C");
            txtTotal.Text = total.ToString("C");
        }

        private decimal SumarPasajero()
        {
            decimal suma = 0;
            foreach (var pasajero in listaPasajeros)
            {
                suma += pasajero.Cantidad;
            }
            return suma;
        }
        #endregion

        #region Agregar y borrar impuestos
        private void TxtPorcentaje_OnFocus(object sender, EventArgs e)
        {
            if (txtPorcentaje.Text == "0%")
            {
                txtPorcentaje.Text = "";
            }
        }
        private void BtnAgregarImpuesto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidarImpuesto();
                // The text must be a plain number such as "16". Typing a percent sign makes
                // decimal.Parse throw, which also ends in the catch.
                decimal _porcentaje = decimal.Parse(txtPorcentaje.Text);
                // Only Nombre and Porcentaje are set here. The percentage flag and the
                // add-to-total flag keep whatever Impuesto gives them by default.
                Impuesto _impuesto = new Impuesto
                {
                    Nombre = cbImpuesto.SelectedItem.ToString(),
                    Porcentaje = _porcentaje

                };

                listaImpuestos.Add(_impuesto);
                ActualizarImpuestos();
                LimpiarFormularioImpuestos();
                CalcularTotal();
            }
            catch 
            {
                MessageBox.Show("Datos incorrectos, por favor verificar los datos.");
            }
        }

        private void ValidarImpuesto()
        {
            if (txtPorcentaje.Text == "0%" || txtPorcentaje.Text=="")
            {
                throw new Exception();
            }
        }

        private void ActualizarImpuestos()
        {
            dataImpuestos.ItemsSource = null;
            dataImpuestos.ItemsSource = listaImpuestos;
        }
        private void LimpiarFormularioImpuestos()
        {
            txtPorcentaje.Text = "0%";
        }

        private void BtnBorrarImpuesto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                listaImpuestos.Remove((Impuesto)dataImpuestos.SelectedItem);
            }
            catch
            {
                btnBorrarImpuesto.IsEnabled = false;
            }
            ActualizarImpuestos();
            btnBorrarImpuesto.IsEnabled = false;
            CalcularTotal();
        }

        private void DataImpuestos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnBorrarImpuesto.IsEnabled = true;
        }
        #endregion

        public CompraPasaje ReturnData()
        {
            // Throws if the data is not acceptable, so the caller must catch it before using any
            // result.
            ValidarFormulario();

            bool isAutobus;
            
            if (proveedor.Tipo == "Autobuses")
            {
                isAutobus = true;
            }
            else
            {
                isAutobus = false;
            }
            // The totals are the last values CalcularTotal stored. Salida and Regreso are the full
            // date-time strings, and they are empty when no date is selected.
            return new CompraPasaje
            {
                Pasajeros = listaPasajeros,
                Impuestos = listaImpuestos,
                Subtotal = subtotal,
                Total = total,
                Origen = txtOrigen.Text,
                Destino = txtDestino.Text,
                Salida = dpSalida.SelectedDate.ToString(),
                Regreso = dpRegreso.SelectedDate.ToString(),
                Dolar = cbDolar.IsChecked.Value,
                Redondo = rbRedondo.IsChecked.Value,
                IsAutobus = isAutobus
            };
        }

        #region Radio buttons
        private void RbSencillo_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to one way clears the return date and resets departure to the seven-day
            // limit alone, dropping any upper bound set by a previous return date.
            if (!cbFechaAbierta.IsChecked.Value)
            {
                dpRegreso.IsEnabled = false;
                dpRegreso.SelectedDate = null;
                dpSalida.BlackoutDates.Clear();
                dpSalida.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));
            }
        }

        private void RbRedondo_Checked(object sender, RoutedEventArgs e)
        {
            if (!cbFechaAbierta.IsChecked.Value)
            {
                dpRegreso.IsEnabled = true;
            }
        }
        #endregion

        private void ValidarFormulario()
        {
            //Si no hay pasajeros, marca una no se puede continar
            if (!listaPasajeros.Any())
            {
                // An empty passenger list throws NullReferenceException, so a caller can tell it
                // apart from the other failures, which throw plain Exception.
                throw new NullReferenceException();
            }
            else if (subtotal<=0 || total<=0)
            {
                throw new Exception();
            }
            // Both totals are rounded to cents first. Example: with 1000 stored, a new total of
            // 998.99 fails (999.99 < 1000), while 999.00 passes.
            var _total = Math.Round(total, 2);
            var _totalCompra = Math.Round(totalCompra, 2);

            //Si se está modificando y el total es menor por más de $1, no puede continuar
            if (!isAdmin)
            {
                if (modoEditar && _total + 1 < _totalCompra)
                {
                    throw new Exception();
                }
            }
        }

        private void DataImpuestos_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // RowEditEnding comes before the edit is committed, so the recalculation waits for it.
            Dispatcher.BeginInvoke(new Action(CalcularTotal), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void txtDestino_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtDestino.Text == "Destino")
            {
                txtDestino.Text = "";
            }
        }

        private void txtOrigen_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtOrigen.Text == "Origen")
            {
                txtOrigen.Text = "";
            }
        }

        private void DataPasajeros_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // RowEditEnding comes before the edit is committed, so the recalculation waits for it.
            Dispatcher.BeginInvoke(new Action(CalcularTotal), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Checking open date disables and clears both pickers. Unchecking re-enables departure,
        /// and return only for round trips.
        /// </summary>
        private void cbFechaAbierta_Click(object sender, RoutedEventArgs e)
        {
            if (cbFechaAbierta.IsChecked.Value)
            {
                dpSalida.IsEnabled = false;
                dpSalida.SelectedDate = null;
                dpRegreso.IsEnabled = false;
                dpRegreso.SelectedDate = null;
            }
            else if ((cbFechaAbierta.IsChecked == false))
            {
                dpSalida.IsEnabled = true;
                if (rbRedondo.IsChecked.Value)
                {
                    dpRegreso.IsEnabled = true;
                }
                else
                {
                    dpRegreso.IsEnabled = false;
                }
            }
        }

        private void dpSalida_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Return days before departure are blocked unless departure is today. Example:
            // departure chosen on day D blocks return days up to D-1. Clearing first drops the
            // bound from any earlier departure.
            if (dpSalida.SelectedDate != null)
            {
                dpRegreso.BlackoutDates.Clear();
                dpRegreso.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));
                if (DateTime.Today != dpSalida.SelectedDate.Value)
                {
                    dpRegreso.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, dpSalida.SelectedDate.Value.AddDays(-1)));
                }
            }
        }

        private void dpRegreso_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dpRegreso.SelectedDate != null)
            {
                // Departure days after the chosen return are blocked, from the return day plus one
                // up to DateTime.MaxValue, on top of the seven-day limit.
                dpSalida.BlackoutDates.Clear();
                dpSalida.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-7)));
                dpSalida.BlackoutDates.Add(new CalendarDateRange(dpRegreso.SelectedDate.Value.AddDays(1), DateTime.MaxValue));
            }
        }
        /// <summary>
        /// Lets other code fill the name box, replacing the placeholder or any typed text.
        /// </summary>
        public void cambioNombre(string nombre)
        {
            txtNombre.Text = nombre;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // In edit mode, tells the user the minimum total before any changes. ValidarFormulario
            // still allows up to $1 less for non-admins.
            if (modoEditar)
            {
                MessageBox.Show("El total debe ser mayor o igual a $" + totalCompra.ToString());
            }
        }
    }
}
