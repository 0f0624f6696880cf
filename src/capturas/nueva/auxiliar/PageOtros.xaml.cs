/*
 * Code-behind for a WPF page that captures a purchase from a typed base amount, extra charges, two
 * editable taxes (Q and TUA) and three fixed ones built in CrearImpuestos: IVA at 16%, DESCUENTO
 * at -10% and RA. CalcularTotal re-reads both text boxes on every change and fills each fixed
 * tax's amount from the base amount. It then adds the base, the charges and every tax amount
 * except RA into total. RA gets its own formula and is kept apart in ra, which ReturnData returns
 * separately from Impuestos. Loading a saved purchase turns on edit mode, and ValidarFormulario
 * then refuses non-admin totals more than 1 below the stored one.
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
    public partial class PageOtros : Page
    {
        private List<Impuesto> listaImpuestos = new List<Impuesto>();
        /// <summary>
        /// Holds IVA, DESCUENTO and RA; their amounts are rebuilt on each CalcularTotal, and the
        /// edit constructor keeps this list.
        /// </summary>
        private List<Impuesto> listaFijaImpuestos = new List<Impuesto>();
        private decimal precio;
        private decimal cargosExtra;
        private decimal totalCompra;
        /// <summary>
        /// Last RA amount from CalcularTotal; returned as Ra but never added to total.
        /// </summary>
        private decimal ra;
        private decimal subtotal;
        private decimal total;
        private bool modoEditar;
        private bool isAdmin;
        public PageOtros(Proveedor proveedor, bool isAdmin)
        {
            InitializeComponent();

            this.isAdmin = isAdmin;
            CrearImpuestos();
            modoEditar = false;
            cbDolar.IsEnabled = proveedor.Dolar;
        }

        public PageOtros(Proveedor proveedor, CompraOpera compra, bool isAdmin)
        {
            InitializeComponent();

            this.isAdmin = isAdmin;
            ShowsNavigationUI = false;
            CrearImpuestos();

            // Replaces the default Q and TUA entries with the purchase's stored taxes; the fixed
            // list from CrearImpuestos stays.
            listaImpuestos = ObtenerDatos.obtenerImpuestosCompra(compra.Id);
            ActualizarImpuestos();

            cargosExtra = compra.CargosExtra;
            // Setting the text fires txtCargos_TextChanged, which recalculates; CalcularTotal
            // reads the charges back from this box every time.
            txtCargos.Text = compra.CargosExtra.ToString();

            totalCompra = compra.Total;
            cbDolar.IsEnabled = proveedor.Dolar;
            modoEditar = true;
            // The stored subtotal goes straight into the price box, since on this page the
            // subtotal is just the parsed price.
            txtPrecio.Text = compra.Subtotal.ToString();

            CalcularTotal();
        }

        private void ActualizarImpuestos()
        {
            dataImpuestos.ItemsSource = null;
            dataImpuestos.ItemsSource = listaImpuestos;
        }

        private void ActualizarFijos()
        {
            dataFijo.ItemsSource = null;
            dataFijo.ItemsSource = listaFijaImpuestos;
        }

        private void TxtPrecio_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                precio = Decimal.Parse(txtPrecio.Text);
            }
            catch
            {
                precio = 0;
            }
            CalcularTotal();
        }

        private void CalcularTotal()
        {
            try
            {
                cargosExtra = Decimal.Parse(txtCargos.Text);
            }
            catch
            {
                cargosExtra = 0;
            }

            // This local shadows the field and is parsed from txtPrecio rather than taken from
            // precio; it is copied to the field further down.
            decimal subtotal;
            try
            {
                subtotal = decimal.Parse(txtPrecio.Text);
            }
            catch
            {
                subtotal = 0;
            }
            foreach (Impuesto i in listaFijaImpuestos.ToList())
            {
                // A negative percentage yields a negative amount: -10 on 100 gives (10 / 100) *
                // 100 * -1 = -10.
                if (i.Porcentaje < 0)
                {
                    //Restar
                    i._cantidad = ((i.Porcentaje * -1) / 100) * subtotal * -1;
                }
                else
                {
                    //Sumar
                    i._cantidad = (i.Porcentaje / 100) * subtotal;
                }

                switch (i.Nombre)
                {
                    case "RA":
                        // RA's own 2% is overwritten by this formula. With subtotal 100: (100 +
                        // 16) * 0.12 + 100 * -0.1 = 13.92 - 10 = 3.92.
                        decimal cantidad = (subtotal + (subtotal * 0.16m)) * 0.12m + subtotal * -0.1m;
                        i._cantidad = cantidad;
                        ra = cantidad;
                        break;
                }
            }

            ActualizarFijos();

            List<Impuesto> todosImpuestos = new List<Impuesto>();           //Concatenar para calcular el total correcto, cant + desc + iva 
            todosImpuestos.AddRange(listaImpuestos);
            todosImpuestos.AddRange(listaFijaImpuestos);

            this.subtotal = subtotal;
            total = 0;
            // Every tax except RA counts, whatever its Agregar flag. With base 100, no charges and
            // Q and TUA amounts of 0, IVA adds 16 and DESCUENTO adds -10, giving total 106.
            foreach (Impuesto i in todosImpuestos)
            {
                if (i.Nombre != "RA")
                {
                    total += (i._cantidad);
                }
            }

            total += subtotal + cargosExtra;

            txtSubtotal.Text = this.subtotal.ToString("C");
            txtTotal.Text = total.ToString("C");
        }

        public CompraOpera ReturnData()
        {
            ValidarFormulario();

            // Only listaImpuestos goes out as Impuestos; the fixed taxes reach the caller only
            // through Ra and the totals.
            return new CompraOpera()
            {
                Nombre = txtNombre.Text,
                Dolar = cbDolar.IsChecked.Value,
                Impuestos = listaImpuestos,
                CargosExtra = cargosExtra,
                Ra = ra,
                Subtotal = subtotal,
                Total = total,
            };
        }

        private void ValidarFormulario()
        {
            if (txtNombre.Text == "")
            {
                throw new Exception();
            }

            if (total <= 0)
            {
                throw new Exception();
            }

            decimal validarTotal = Math.Round(total, 2);
            decimal validarCompra = Math.Round(totalCompra, 2);

            if (!isAdmin && modoEditar && ((validarTotal + 1) < validarCompra))
            {
                throw new Exception();
            }
        }

        private void DataImpuestos_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // RowEditEnding comes before the edit is committed, so the recalculation waits for it.
            Dispatcher.BeginInvoke(new Action(CalcularTotal), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void cambioNombre(string nombre)
        {
            txtNombre.Text = nombre;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (modoEditar)
            {
                MessageBox.Show("El total debe ser mayor o igual a $" + totalCompra.ToString());
            }
        }

        private void CrearImpuestos()
        {
            // Q and TUA are edited in dataImpuestos, and DataImpuestos_RowEditEnding recalculates
            // after each row edit.
            Impuesto qImpuesto = new Impuesto { Nombre = "Q", Cantidad = 0, Agregar = true};
            Impuesto tuaImpuesto = new Impuesto { Nombre = "TUA", Cantidad = 0, Agregar = true };
            listaImpuestos.Add(qImpuesto);
            listaImpuestos.Add(tuaImpuesto);


            Impuesto ivaImpuesto = new Impuesto { Nombre = "IVA", Porcentaje = 16, Agregar = true };
            Impuesto descuentoImpuesto = new Impuesto { Nombre = "DESCUENTO", Porcentaje = -10, Agregar = true };
            Impuesto raImpuesto = new Impuesto { Nombre = "RA", Porcentaje = 2, Agregar = true };

            listaFijaImpuestos.Add(ivaImpuesto);
            listaFijaImpuestos.Add(descuentoImpuesto);
            listaFijaImpuestos.Add(raImpuesto);

            ActualizarImpuestos();
            ActualizarFijos();
        }

        private void txtCargos_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Any exception from CalcularTotal is swallowed here, so typing in the box never
                // stops.
                CalcularTotal();
            }
            catch
            {

            }
        }

        private void txtCargos_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtCargos.Text == "0.00")
            {
                // Clears the 0.00 placeholder for typing; an empty or unparsable box counts as 0
                // charges in CalcularTotal.
                txtCargos.Text = "";
            }
        }
    }
}
