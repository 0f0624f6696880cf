/*
 * Hosts the purchase-capture form for one provider: the user picks a provider, and this page shows
 * its details and loads a sub-page for that provider's type into the frame. The selection handler
 * builds that sub-page, passing the existing purchase in edit mode. ReturnData later reads the
 * purchase back from whichever sub-page the current type loaded, attaches the provider and
 * comments, and returns it. The fields proveedorSeleccionado, the four sub-page fields and compra
 * are the state shared between these steps, so a type's sub-page must have been loaded before
 * ReturnData or cambioNombre use it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorleza.capturas.nueva.auxiliar;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.nueva
{
    /// <summary>
    /// Lógica de interacción para Servicios.xaml
    /// </summary>
    public partial class Servicios : Page
    {
        /// <summary>
        /// Starts as an empty provider rather than null, but ActualizarProveedorSeleccionado can
        /// overwrite it with null when the combo box has no selected item.
        /// </summary>
        private Proveedor proveedorSeleccionado = new Proveedor();
        private PagePasajero pagePasajero;
        private PageHotel pageHotel;
        private PageOpera pageOpera;
        private PageOtros pageOtros;
        private string nombreCliente;
        /// <summary>
        /// In edit mode this holds the purchase passed in; after ReturnData it holds the object
        /// returned by the active sub-page.
        /// </summary>
        private Compra compra = new Compra();
        private bool modoEditar;
        private bool nuevoPago;
        private bool isAdmin;

        public Servicios(string _nombreCliente, bool isAdmin)
        {
            InitializeComponent();
            // This constructor fills the list with the light provider query; the full record is
            // fetched by Id once a provider is selected.
            List<Proveedor> proveedores = ObtenerDatos.ObtenerListaProveedoresLight();
            cbProveedor.ItemsSource = proveedores;
            // The chained assignment blanks all six detail boxes.
            lbCiudad.Text = lbDireccion.Text = tbObservaciones.Text = lbCategoria.Text = tbContactos.Text = tbBancos.Text = "";
            txtComentarios.Visibility = Visibility.Hidden;
            nombreCliente = _nombreCliente;
            this.isAdmin = isAdmin;
            modoEditar = false;
        }

        public Servicios(string _nombreCliente, Proveedor proveedor, Compra _compra, bool _nuevoPago, bool isAdmin)
        {
            InitializeComponent();
            // The navigation bar is hidden only in edit mode.
            ShowsNavigationUI = false;
            this.isAdmin = isAdmin;
            var proveedores = ObtenerDatos.ObtenerListaProveedores();
            cbProveedor.ItemsSource = proveedores;
            lbCiudad.Text = lbDireccion.Text = tbObservaciones.Text = lbCategoria.Text = tbContactos.Text = tbBancos.Text = "";
            // compra, modoEditar and nuevoPago are read by CbProveedor_SelectionChanged, so they
            // are assigned before the selection is set.
            compra = _compra;
            txtComentarios.Visibility = Visibility.Hidden;
            nombreCliente = _nombreCliente;
            modoEditar = true;
            nuevoPago = _nuevoPago;
            // If no provider matches the Id, Find returns null, IndexOf gives -1 and the combo box
            // is left with no selection. The combo box is then locked, so the provider cannot be
            // changed while editing.
            cbProveedor.SelectedIndex = proveedores.IndexOf(proveedores.Find(p => p.Id.Equals(proveedor.Id)));
            cbProveedor.IsEnabled = false;
            txtComentarios.Text = compra.Comentarios;
        }

        private void CbProveedor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selected item this sets proveedorSeleccionado to null, and reading its Id
            // throws inside the try, which the catch turns into a reset form.
            ActualizarProveedorSeleccionado();
            try
            {
                // Replaces the combo box item with the full provider record, whose Tipo chooses
                // the sub-page below.
                proveedorSeleccionado = ObtenerDatos.ObtenerProveedorUnico(proveedorSeleccionado.Id);
                // Each branch builds its sub-page, navigates the frame to it, fills the detail
                // boxes and passes on the client name. In edit mode the stored purchase is cast to
                // the type that sub-page takes.
                switch (proveedorSeleccionado.Tipo)
                {
                    case "Autobuses":
                        if (modoEditar)
                        {
                            pagePasajero = new PagePasajero(proveedorSeleccionado, (CompraPasaje)compra, nuevoPago, isAdmin);
                        }
                        else
                        {
                            pagePasajero = new PagePasajero(proveedorSeleccionado, isAdmin);
                        }
                        frame.NavigationService.Navigate(pagePasajero);
                        MostrarInfoProveedor(proveedorSeleccionado);
                        pagePasajero.cambioNombre(nombreCliente);
                        break;
                    case "Aerolinea":
                        if (modoEditar)
                        {
                            pagePasajero = new PagePasajero(proveedorSeleccionado, (CompraPasaje)compra, nuevoPago, isAdmin);
                        }
                        else
                        {
                            pagePasajero = new PagePasajero(proveedorSeleccionado, isAdmin);
                        }
                        frame.NavigationService.Navigate(pagePasajero);
                        MostrarInfoProveedor(proveedorSeleccionado);
                        pagePasajero.cambioNombre(nombreCliente);
                        break;
                    case "Hotel":
                        if (modoEditar)
                        {
                            pageHotel = new PageHotel(proveedorSeleccionado, (CompraHotel)compra, nuevoPago, isAdmin);
                        }
                        else
                        {
                            pageHotel = new PageHotel(proveedorSeleccionado, isAdmin);
                        }
                        frame.NavigationService.Navigate(pageHotel);
                        MostrarInfoProveedor(proveedorSeleccionado);
                        pageHotel.cambioNombre(nombreCliente);
                        break;
                    case "Operadora":
                        if (modoEditar)
                        {
                            pageOpera = new PageOpera(proveedorSeleccionado, (CompraOpera)compra, isAdmin);
                        }
                        else
                        {
                            pageOpera = new PageOpera(proveedorSeleccionado, isAdmin);
                        }
                        frame.NavigationService.Navigate(pageOpera);
                        MostrarInfoProveedor(proveedorSeleccionado);
                        pageOpera.cambioNombre(nombreCliente);
                        break;
                    default:
                        if (modoEditar)
                        {
                            pageOtros = new PageOtros(proveedorSeleccionado, (CompraOpera)compra, isAdmin);
                        }
                        else
                        {
                            pageOtros = new PageOtros(proveedorSeleccionado, isAdmin);
                        }
                        frame.NavigationService.Navigate(pageOtros);
                        MostrarInfoProveedor(proveedorSeleccionado);
                        pageOtros.cambioNombre(nombreCliente);
                        break;
                }
                // The comments box is shown only after a sub-page has loaded.
                txtComentarios.Visibility = Visibility.Visible;
            }
            catch
            {
                // Any exception in the lookup, cast or page setup lands here: the frame navigates
                // to a null URI, and the comments box and detail labels are reset.
                frame.NavigationService.Navigate((Uri)null);
                txtComentarios.Visibility = Visibility.Hidden;
                LimpiarLabels();
            }
        }

        private void LimpiarLabels()
        {
            tbProveedor.Text = "Seleccione un proveedor";
            lbDireccion.Text = lbCiudad.Text = tbObservaciones.Text = lbCategoria.Text = tbContactos.Text = tbBancos.Text = "";
        }

        private void MostrarInfoProveedor(Proveedor proveedor)
        {
            tbProveedor.Text = proveedor.Tipo;
            lbDireccion.Text = proveedor.Direccion;
            lbCiudad.Text = proveedor.Ciudad + " - " + proveedor.Estado;
            tbObservaciones.Text = proveedor.Observaciones;

            // Only hotels get a category line, with "Categoría" in bold followed by the value.
            if (proveedor.Tipo == "Hotel")
            {
                lbCategoria.Inlines.Clear();
                lbCategoria.Inlines.Add(new Run("Categoría") { FontWeight = FontWeights.Bold });
                lbCategoria.Inlines.Add(": " + proveedor.Categoria);
            }
            else
                lbCategoria.Text = "";

            tbContactos.Inlines.Clear();
            // Contacts are joined with line breaks but with none after the last: three contacts
            // give three entries and two breaks, and an empty list leaves the box blank.
            for (int i = 0; i < proveedor.Contactos.Count; i++)
            {
                tbContactos.Inlines.Add(proveedor.Contactos[i].ToString());
                if (i != proveedor.Contactos.Count - 1)
                    tbContactos.Inlines.Add("\n");
            }

            tbBancos.Inlines.Clear();
            // Bank entries are joined the same way as contacts.
            for (int i = 0; i < proveedor.Bancos.Count; i++)
            {
                tbBancos.Inlines.Add(proveedor.Bancos[i].ToString());
                if (i != proveedor.Bancos.Count - 1)
                    tbBancos.Inlines.Add("\n");
            }
        }

        private void LimpiarInfoProveedor()
        {
            tbProveedor.Text = "";
            tbObservaciones.Text = "";
        }

        private void ActualizarProveedorSeleccionado()
        {
            proveedorSeleccionado = (Proveedor)cbProveedor.SelectedItem;
        }

        /// <summary>
        /// Sets the provider from the combo box on the sub-page's purchase and makes that object
        /// the one ReturnData returns.
        /// </summary>
        private void RegistrarCompra(Compra compra)
        {
            compra.Proveedor = (Proveedor)cbProveedor.SelectedItem;
            this.compra = compra;

        }

        public Compra ReturnData()
        {
            // Any type not listed here takes its purchase from PageOtros, as the selection loaded
            // it.
            switch (proveedorSeleccionado.Tipo)
            {
                case "Autobuses":
                    CompraPasaje compraPasaje = pagePasajero.ReturnData();
                    RegistrarCompra(compraPasaje);
                    break;
                case "Aerolinea":
                    CompraPasaje compraAerolinea = pagePasajero.ReturnData();
                    RegistrarCompra(compraAerolinea);
                    break;
                case "Hotel":
                    CompraHotel compraHotel = pageHotel.ReturnData();
                    RegistrarCompra(compraHotel);
                    break;
                case "Operadora":
                    CompraOpera compraOpera = pageOpera.ReturnData();
                    RegistrarCompra(compraOpera);
                    break;
                case "Magnicharter":
                default:
                    CompraOpera compraOtros = pageOtros.ReturnData();
                    RegistrarCompra(compraOtros);
                    break;
            }
            // "Comentarios" is treated as placeholder text and saved as an empty comment, so a box
            // still showing it yields "".
            if (txtComentarios.Text == "Comentarios")
                txtComentarios.Text = "";
            // compra was just replaced by RegistrarCompra, so the comment is written onto the
            // sub-page's purchase.
            compra.Comentarios = txtComentarios.Text;
            return compra;
        }

        /// <summary>
        /// The stored name is what the selection handler passes to sub-pages created later. The
        /// call is also forwarded to the sub-page of the current type.
        /// </summary>
        public void cambioNombre(string nombre)
        {
            nombreCliente = nombre;
            // When nothing has been selected, Tipo is null and the default branch runs. The null
            // check there means the call does nothing until a PageOtros exists.
            switch (proveedorSeleccionado?.Tipo)
            {
                case "Autobuses":
                    pagePasajero.cambioNombre(nombre);
                    break;
                case "Aerolinea":
                    pagePasajero.cambioNombre(nombre);
                    break;
                case "Hotel":
                    pageHotel.cambioNombre(nombre);
                    break;
                case "Operadora":
                    pageOpera.cambioNombre(nombre);
                    break;
                default:
                    pageOtros?.cambioNombre(nombre);
                    break;
            }
        }

        private void TxtComentarios_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the placeholder on focus so the user starts typing in an empty box. The same
            // check appears in ReturnData.
            if (txtComentarios.Text == "Comentarios")
                txtComentarios.Text = "";
        }
    }
}
