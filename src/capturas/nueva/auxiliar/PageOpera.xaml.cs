/*
 * Code-behind for a WPF page that captures one purchase (a name, a base price typed in txtPrecio,
 * a list of line items and a list of taxes) and hands it back as a CompraOpera through ReturnData.
 * Every input path, whether price text, item add or remove, or a grid row edit, ends in
 * CalcularTotal, which rebuilds subtotal and total from precio, the items and the taxes and
 * rebinds the tax grid. The first constructor starts from the supplier's taxes. The second reloads
 * a saved purchase, turns on edit mode and remembers its total, which ValidarFormulario uses as a
 * floor for non-admin users. ReturnData validates before building the object, so an incomplete
 * form yields an exception instead of data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.compras;

namespace Lorleza.capturas.nueva.auxiliar
{
    public partial class PageOpera : Page
    {
        /// <summary>
        /// Bound to dataImpuestos; CalcularTotal writes each percentage tax's _cantidad into these
        /// objects in place.
        /// </summary>
        private List<Impuesto> listaImpuestos = new List<Impuesto>();
        private List<Item> listaItems = new List<Item>();
        /// <summary>
        /// Base price parsed from txtPrecio; 0 whenever the text is not a valid decimal.
        /// </summary>
        private decimal precio;
        /// <summary>
        /// Total of the purchase being edited; stays 0 for a new purchase and is read only by
        /// ValidarFormulario and Page_Loaded.
        /// </summary>
        private decimal totalCompra;
        private decimal subtotal;
        private decimal total;
        private bool modoEditar;
        private bool isAdmin;
        public PageOpera(Proveedor proveedor, bool isAdmin)
        {
            InitializeComponent();

            this.isAdmin = isAdmin;
            // The page keeps the supplier's list object itself, so amounts written by
            // CalcularTotal also show up in proveedor.Impuestos.
            listaImpuestos = proveedor.Impuestos;
            ActualizarImpuestos();
            modoEditar = false;
            cbDolar.IsEnabled = proveedor.Dolar;
        }

        public PageOpera(Proveedor proveedor, CompraOpera compra, bool isAdmin)
        {
            InitializeComponent();

            this.isAdmin = isAdmin;
            ShowsNavigationUI = false;
            listaImpuestos = Lorleza.classes.funciones.ObtenerDatos.obtenerImpuestosCompra(compra.Id);
            ActualizarImpuestos();

            listaItems = compra.ListaItems;
            // ActualizarItems already totals the items here with precio still 0; the real price
            // arrives when txtPrecio is set below.
            ActualizarItems();

            totalCompra = compra.Total;
            cbDolar.IsEnabled = proveedor.Dolar;
            modoEditar = true;

            // The stored subtotal is the price plus the items (CalcularTotal), so the price box
            // gets the subtotal less the items' total. calculoTotal is not read afterwards.
            decimal calculoTotal = compra.Subtotal;
            foreach (Item i in listaItems)
            {
                calculoTotal -= i.Total;
            }
            // Setting the text fires TxtPrecio_TextChanged, so precio is parsed and the totals are
            // recomputed with the items.
            txtPrecio.Text = calculoTotal.ToString();
            foreach (Impuesto i in listaImpuestos)
            {
                if(!i.Agregar)
                {
                    calculoTotal += i.Cantidad;
                }
            }
            CalcularTotal();

        }

        private void ActualizarImpuestos()
        {
            // Clearing ItemsSource first forces the grid to re-read the same List, which raises no
            // change notifications of its own.
            dataImpuestos.ItemsSource = null;
            dataImpuestos.ItemsSource = listaImpuestos;
        }

        private void ActualizarItems()
        {
            dataItems.ItemsSource = null;
            dataItems.ItemsSource = listaItems;
            CalcularTotal();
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
            subtotal = total = 0; 

            subtotal = precio;
            foreach(Item i in listaItems)
            {
                subtotal += i.Total;
            }

            total = subtotal;

            // Percentage taxes are recomputed from the subtotal while fixed ones keep their
            // amount, and only taxes with Agregar set add to total. Example: price 100 plus items
            // totalling 50 gives subtotal 150, so a 16% tax with Agregar becomes 24 and total
            // becomes 174.
            foreach (Impuesto imp in listaImpuestos)
            {
                if(imp.BanderaPorcentaje)
                {
                    imp._cantidad = subtotal * imp.Porcentaje / 100;
                }

                if(imp.Agregar)
                {
                    total += imp._cantidad;
                }
            }

            ActualizarImpuestos();

            txtSubtotal.Text = subtotal.ToString("C");
            txtTotal.Text = total.ToString("C");
        }

        public CompraOpera ReturnData()
        {
            ValidarFormulario();

            var compra = new CompraOpera()
            {
                Nombre = txtNombre.Text,
                Dolar = cbDolar.IsChecked.Value,
                Impuestos = listaImpuestos,
                Subtotal = subtotal,
                Total = total
            };

            // With no items, ListaItems is left at whatever CompraOpera sets by default.
            if (listaItems.Count > 0)
            {
                compra.ListaItems = listaItems;
            }

            return compra;
        }

        private void ValidarFormulario()
        {
            // Each failed check throws a bare Exception, which ReturnData passes straight to its
            // caller.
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

            // Non-admins editing a saved purchase may lower the total by at most 1. With a stored
            // total of 500, a new total of 499.50 passes because 500.50 is not below 500, but
            // 498.50 fails because 499.50 is.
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
            // Shows the stored total when an edited purchase opens, before any change is made.
            if (modoEditar)
            {
                MessageBox.Show("El total debe ser mayor o igual a $" + totalCompra.ToString());
            }
        }

        private void TxtItemNombre_GotFocus(object sender, RoutedEventArgs e)
        {
            // The three item fields use their own labels as placeholder text; focusing clears the
            // placeholder but keeps any real entry.
            if(txtItemNombre.Text == "Nombre")
            {
                txtItemNombre.Text = "";
            }
        }

        private void TxtItemPrecio_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtItemPrecio.Text == "Precio")
            {
                txtItemPrecio.Text = "";
            }
        }

        private void TxtItemCantidad_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtItemCantidad.Text == "Cantidad")
            {
                txtItemCantidad.Text = "";
            }
        }

        private void btnItemAdd_Click(object sender, RoutedEventArgs e)
        {
            decimal precio;
            int cantidad;
            try
            {
                // Both values must parse; on failure nothing is added and the fields keep what the
                // user typed.
                precio = Decimal.Parse(txtItemPrecio.Text);
                cantidad = int.Parse(txtItemCantidad.Text);
            }
            catch
            {
                MessageBox.Show("Cantidades de precio/cantidad no validas, favor de verificar la información.");
                return;
            }
            listaItems.Add(new Item { Nombre = txtItemNombre.Text, Precio = precio, Cantidad = cantidad });
            // Restores the placeholders that the GotFocus handlers clear.
            txtItemNombre.Text = "Nombre";
            txtItemPrecio.Text = "Precio";
            txtItemCantidad.Text = "Cantidad";
            ActualizarItems();
        }

        private void btnItemRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the cast, the removal or the refresh is swallowed.
                listaItems.Remove((Item)dataItems.SelectedItem);
                ActualizarItems();
            }
            catch
            {

            }
        }

        private void DataItems_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // RowEditEnding comes before the edit is committed, so the recalculation waits for it.
            Dispatcher.BeginInvoke(new Action(ActualizarItems), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
