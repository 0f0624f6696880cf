/*
 * Shows saved captures in a paged grid and lets the user search them, or cancel, edit, print or
 * record a return on the selected one. Pages are counted from zero internally and shown from one.
 * The constructor counts the records once and derives the last page index, which the navigation
 * handlers and the page label share. Cancel, edit, print and return each read the selected row and
 * rebuild its Compra as a hotel, fare or operator purchase, chosen by the supplier's Tipo, with
 * its details loaded before it goes to a dialog or the document builder. After a change the
 * current page is reloaded, which also replaces any search results in the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorleza.capturas.nueva;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.modificar
{
    public partial class ListaCapturas : Page
    {
        /// <summary>
        /// Total number of captures, read once in the constructor; records added or cancelled later
        /// do not change it or the page count.
        /// </summary>
        private int count;
        /// <summary>
        /// Zero-based index of the page on screen; starts at 0 and is kept within 0..maxPaginas by
        /// the navigation handlers.
        /// </summary>
        private int paginaActual;
        /// <summary>
        /// Zero-based index of the last page, not the number of pages; the label adds one when
        /// showing it.
        /// </summary>
        private int maxPaginas;
        private List<Captura> listaCapturas = new List<Captura>();
        /// <summary>
        /// Ids of rows edited in the grid; an Id is added again on each edit of the same row.
        /// </summary>
        private List<string> dsModificados = new List<string>();
        /// <summary>
        /// Page size used both for the page count and for each Captura.Pagina request.
        /// </summary>
        private int elementosPagina = 20;
        /// <summary>
        /// Loaded from the alias passed to the constructor; its Id goes to the cancel and return
        /// dialogs and its Alias to the edit form.
        /// </summary>
        private Usuario usuario;
        private bool isAdmin;
        // Opened from Pendientes: "Modificar" records the final payment instead of a full edit.
        private bool pendientes;
        /// <summary>
        /// The user argument is an alias string that is resolved to a Usuario; isAdmin and
        /// pendientes are only passed on to the edit form.
        /// </summary>
        public ListaCapturas(string _usuario, bool isAdmin, bool pendientes = false)
        {
            InitializeComponent();
            this.usuario = ObtenerDatos.Usuario(_usuario);
            this.isAdmin = isAdmin;
            this.pendientes = pendientes;
            count = Captura.GetCount();
            // Integer division gives the last page index when the count is not a multiple of the
            // page size, e.g. 45 records: 45/20 = 2 with remainder 5, so pages 0..2, shown as "de
            // 3".
            maxPaginas = count / elementosPagina;
            // An exact multiple would otherwise leave an empty last page: 40 records give 40/20 =
            // 2, then 1, so pages 0..1. With 0 records the result is -1, so Siguiente never
            // advances and the label reads "de 0".
            if (count % elementosPagina == 0)
            {
                maxPaginas--;
            }
            // paginaActual is still 0 here, so the first page is loaded.
            ActualizarLabelPagina(paginaActual);
            CargarPagina(paginaActual);
        }

        private void BtnAtras_Click(object sender, RoutedEventArgs e)
        {
            // On the first page the click does nothing, with no reload.
            if (paginaActual > 0)
            {
                paginaActual--;
            }
            else
            {
                return;
            }
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);
        }

        private void BtnSiguiente_Click(object sender, RoutedEventArgs e)
        {
            // Stops at maxPaginas, the last zero-based index, so the grid is never asked for a
            // page past the end.
            if (paginaActual < maxPaginas)
            {
                paginaActual++;
            }
            else
            {
                return;
            }
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);
        }
        private void TbPagina_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the box on focus so the user can type a page number without deleting the
            // label text first.
            tbPagina.Text = "";
        }
        private void TbPagina_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter acts like the Ir button; KeyEventArgs is a RoutedEventArgs, so it can be
                // passed straight through.
                BtnIr_Click(sender, e);
            }
        }
        private void BtnIr_Click(object sender, RoutedEventArgs e)
        {
            int req;
            try
            {
                req = int.Parse(tbPagina.Text);
                // The typed number is one-based; for example "3" becomes index 2, which is
                // accepted only if maxPaginas is at least 2.
                req--;
                if (req < 0 || req > maxPaginas)
                {
                    // Throwing here routes out-of-range numbers to the same catch and message as
                    // text that fails to parse.
                    throw new Exception("Página fuera de rango");
                }
            }
            catch
            {
                MessageBox.Show("¡Error!\nSeleccione una pagina valida.");
                return;
            }
            paginaActual = req;
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);
        }
        private void ActualizarLabelPagina(int pag)
        {
            // Converts the zero-based index to the one-based number shown; the total is maxPaginas
            // + 1 for the same reason.
            pag++;
            lbPagina.Content = "Página " + pag.ToString() + " de " + (maxPaginas + 1).ToString();
        }
        private void CargarPagina(int pag) 
        {
            // A new list is built for each page, so the previous page's list is not changed.
            listaCapturas = new List<Captura>();
            listaCapturas.AddRange(Captura.Pagina(pag, elementosPagina));
            // Clearing ItemsSource first makes the grid drop its current rows before the new list
            // is bound.
            dataCapturas.ItemsSource = null;
            dataCapturas.ItemsSource = listaCapturas;
        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            if (dpInicio.SelectedDate != null && dpFinal != null)
            {
                // Rejects a start date later than the end date before running the search.
                if (dpInicio.SelectedDate > dpFinal.SelectedDate)
                {
                    MessageBox.Show("Error. Fechas no validas para la busqueda.\n¿No estan las fechas alreves?");
                    return;
                }
            }
            // Either date may be null and is passed as is. Results replace the grid contents; the
            // page label is swapped for a search-mode marker, and paging or any refresh goes back
            // to normal pages.
            listaCapturas = Captura.Buscar(txtBusqueda.Text, dpInicio.SelectedDate, dpFinal.SelectedDate);
            dataCapturas.ItemsSource = null;
            dataCapturas.ItemsSource = listaCapturas;
            lbPagina.Content = "MODO BUSQUEDA";
        }
        private void ActualizarCapturas(List<Captura> nuevaLista)
        {
            dataCapturas.ItemsSource = null;
            // WPF does not allow Items.Clear while ItemsSource is set, so the source must be
            // nulled before this call.
            dataCapturas.Items.Clear();
            dataCapturas.ItemsSource = nuevaLista;
        }

        /// <summary>
        /// Enables the action buttons on any selection change, even when the selection is cleared;
        /// each handler then reaches its catch on a null row and shows a message.
        /// </summary>
        private void DataCapturas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnBorrar.IsEnabled = true;
            btnModificar.IsEnabled = true;
            btnDevolucion.IsEnabled = true;
        }

        private void BtnBorrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected this is null and the next line throws, which the catch
                // below reports.
                Captura aux = (Captura)dataCapturas.SelectedItem;
                if (aux.Cancelada)
                {
                    MessageBox.Show("No se puede cancelar una captura ya cancelada");
                    return;
                }
                // The loaded Compra is rebuilt as the subclass for its supplier type, with its
                // details loaded, before it goes to the cancel dialog. Tipo is compared exactly,
                // and other types keep the Compra as loaded.
                if (aux.Proveedor.Tipo == "Hotel")
                {
                    CompraHotel h = new CompraHotel();
                    h.Total = aux.Compra.Total;
                    h.Subtotal = aux.Compra.Subtotal;
                    h.Comentarios = aux.Compra.Comentarios;
                    h.Dolar = aux.Compra.Dolar;
                    h.Id = aux.Compra.Id;
                    h.Tarifas = ObtenerDatos.obtenerReservacionesId(aux.Compra.Id);
                    h.NombreReservacion = aux.Compra.NombreReservacion;
                    aux.Compra = h;
                }
                if (aux.Proveedor.Tipo == "Aerolinea" || aux.Proveedor.Tipo == "Autobuses")
                {
                    CompraPasaje p = new CompraPasaje();
                    p.Total = aux.Compra.Total;
                    p.Subtotal = aux.Compra.Subtotal;
                    p.Comentarios = aux.Compra.Comentarios;
                    p.Dolar = aux.Compra.Dolar;
                    p.Id = aux.Compra.Id;
                    p.Pasajeros = ObtenerDatos.obtenerPasajerosId(aux.Compra.Id);
                    aux.Compra = p;
                }
                if (aux.Proveedor.Tipo == "Magnicharter" || aux.Proveedor.Tipo == "Operadora")
                {
                    CompraOpera m = new CompraOpera();
                    m.Total = aux.Compra.Total;
                    m.Subtotal = aux.Compra.Subtotal;
                    m.Comentarios = aux.Compra.Comentarios;
                    m.Dolar = aux.Compra.Dolar;
                    m.Id = aux.Compra.Id;
                    m.NombreReservacion = aux.Compra.NombreReservacion;
                    aux.Compra = m;
                }
                // The dialog receives the capture and the user's Id.
                Cancelacion dlg = new Cancelacion(aux, usuario.Id);
                if (dlg.ShowDialog() == true)
                {
                    // On a confirmed cancel, the current page is then reloaded, which also leaves
                    // search mode.
                    listaCapturas.Remove(aux);
                    ActualizarPantalla();
                }
                else
                {
                    // When the dialog is closed without confirming, the button is disabled until
                    // the selection changes again.
                    btnBorrar.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Favor de informar de este error, informacion adicional:\n" + ex.ToString());
                btnBorrar.IsEnabled = false;
            }
        }

        private void BtnModificar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Captura c = (Captura)dataCapturas.SelectedItem;
                if (c.Cancelada)
                {
                    MessageBox.Show("No se pueden editar las capturas canceladas.");
                    return;
                }
                // The prompt quotes the current total, which the user is told the changed capture
                // must reach or exceed.
                if (MessageBox.Show("¿Quieres modificar esta captura? El precio total de la modificación debe ser igual o mayor a $" + c.Compra.Total, "Confirmación", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (c.Proveedor.Tipo == "Hotel")
                    {
                        CompraHotel h = new CompraHotel();
                        h.Total = c.Compra.Total;
                        h.Subtotal = c.Compra.Subtotal;
                        h.Comentarios = c.Compra.Comentarios;
                        h.Dolar = c.Compra.Dolar;
                        h.Id = c.Compra.Id;
                        h.Tarifas = ObtenerDatos.obtenerReservacionesId(c.Compra.Id);
                        // Hotel edits also fill Reservacion from NombreReservacion, which the
                        // cancel path leaves unset.
                        h.Reservacion = c.Compra.NombreReservacion;
                        h.NombreReservacion = c.Compra.NombreReservacion;
                        c.Compra = h;
                    }                    
                    if (c.Proveedor.Tipo == "Aerolinea" || c.Proveedor.Tipo == "Autobuses")
                    {
                        CompraPasaje p = new CompraPasaje();
                        p.Total = c.Compra.Total;
                        p.Subtotal = c.Compra.Subtotal;
                        p.Comentarios = c.Compra.Comentarios;
                        p.Dolar = c.Compra.Dolar;
                        p.Id = c.Compra.Id;
                        p.Pasajeros = ObtenerDatos.obtenerPasajerosId(c.Compra.Id);
                        c.Compra = p;
                    }
                    if (c.Proveedor.Tipo == "Magnicharter" || c.Proveedor.Tipo == "Operadora")
                    {
                        CompraOpera o = new CompraOpera();
                        o.Total = c.Compra.Total;
                        o.Subtotal = c.Compra.Subtotal;
                        o.Comentarios = c.Compra.Comentarios;
                        o.Dolar = c.Compra.Dolar;
                        o.Id = c.Compra.Id;
                        // Operator purchases carry the reservation name in Nombre as well as in
                        // NombreReservacion.
                        o.Nombre = c.Compra.NombreReservacion;
                        o.NombreReservacion = c.Compra.NombreReservacion;
                        c.Compra = o;

                        // c.Compra is already the new object here, so c.Compra.Id is the Id just
                        // copied. Magnicharter loads extra charges, while Operadora loads its
                        // items through LoadItems.
                        if (c.Proveedor.Tipo == "Magnicharter")
                        {
                            o.CargosExtra = ObtenerDatos.ObtenerCargosExtra(c.Compra.Id);
                        }
                        else if(c.Proveedor.Tipo == "Operadora")
                        {
                            o.LoadItems();
                        }
                    }
                    // Payments are loaded into ListaPagos, emptied first so that payments left by an
                    // earlier print that failed are not counted twice. Unlike the print path, this
                    // list is not cleared afterwards.
                    c.Poliza.ListaPagos.Clear();
                    c.Poliza.ListaPagos.AddRange(ObtenerDatos.obtenerListaPagos(c.Poliza.Id));
                    // Opens the edit form in a popup with the loaded capture, the pendientes flag
                    // and admin status.
                    PopUp dg = new PopUp(new nueva.NuevaCaptura(usuario.Alias, c, pendientes, isAdmin));
                    bool? resultado = dg.ShowDialog();
                    // The page is reloaded when the dialog returns true or false; only a null
                    // result skips the refresh.
                    if (resultado == true || resultado == false)
                    {
                        ActualizarPantalla();
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Selecciona una captura para modificar\n" + ex.ToString());
                btnModificar.IsEnabled = false;
            }
        }

        private void DataCapturas_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Records the edited row's capture Id when a row edit ends.
            Captura c = (Captura)e.Row.Item;
            dsModificados.Add(c.Id);
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Captura aux = (Captura)dataCapturas.SelectedItem;
                // Unlike the cancel and edit paths, the print path also copies the Proveedor onto
                // the rebuilt purchase and loads hotel extras, because the document is built from
                // this object.
                if (aux.Proveedor.Tipo == "Hotel")
                {
                    CompraHotel h = new CompraHotel();
                    h.Proveedor = aux.Proveedor;
                    h.Reservacion = aux.Compra.NombreReservacion;
                    h.Total = aux.Compra.Total;
                    h.Subtotal = aux.Compra.Subtotal;
                    h.Comentarios = aux.Compra.Comentarios;
                    h.Dolar = aux.Compra.Dolar;
                    h.Id = aux.Compra.Id;
                    h.Tarifas = ObtenerDatos.obtenerReservacionesId(aux.Compra.Id);
                    h.Extras = ObtenerDatos.obtenerExtrasCompra(h.Id);
                    h.NombreReservacion = aux.Compra.NombreReservacion;
                    aux.Compra = h;
                }
                if(aux.Proveedor.Tipo == "Aerolinea" || aux.Proveedor.Tipo == "Autobuses") 
                {
                    CompraPasaje p = new CompraPasaje();
                    p.Proveedor = aux.Proveedor;
                    p.Total = aux.Compra.Total;
                    p.Subtotal = aux.Compra.Subtotal;
                    p.Comentarios = aux.Compra.Comentarios;
                    p.Dolar = aux.Compra.Dolar;
                    p.Id = aux.Compra.Id;
                    p.Pasajeros = ObtenerDatos.obtenerPasajerosId(aux.Compra.Id);
                    aux.Compra = p;
                }
                if (aux.Proveedor.Tipo == "Magnicharter" || aux.Proveedor.Tipo == "Operadora")
                {
                    CompraOpera o = new CompraOpera();
                    o.Proveedor = aux.Proveedor;
                    o.Nombre = aux.Compra.NombreReservacion;
                    o.Total = aux.Compra.Total;
                    o.Subtotal = aux.Compra.Subtotal;
                    o.Comentarios = aux.Compra.Comentarios;
                    o.Dolar = aux.Compra.Dolar;
                    o.Id = aux.Compra.Id;
                    o.NombreReservacion = aux.Compra.NombreReservacion;
                    aux.Compra = o;
                    if (aux.Proveedor.Tipo == "Magnicharter")
                    {
                        o.CargosExtra = ObtenerDatos.ObtenerCargosExtra(aux.Compra.Id);
                    }

                    if (aux.Proveedor.Tipo == "Operadora")
                    {
                        o.LoadItems();
                    }
                }
                // Taxes, payments and the capture date are loaded for every supplier type,
                // including types that keep their original Compra.
                aux.Compra.Impuestos = ObtenerDatos.obtenerImpuestosCompra(aux.Compra.Id);
                aux.Poliza.ListaPagos.Clear();
                aux.Poliza.ListaPagos.AddRange(ObtenerDatos.obtenerListaPagos(aux.Poliza.Id));
                aux.Fecha = ObtenerDatos.obtenerFechaCaptura(aux.Id);
                capturas.nueva.Validacion v = new capturas.nueva.Validacion();
                // The capture is passed to Validacion with true, and the document is then created
                // from it.
                v.ActualizarCaptura(aux, true);
                v.CrearDocumento();
                // Starts the file named temp.pdf in the current working directory.
                System.Diagnostics.Process.Start(Directory.GetCurrentDirectory() + "/temp.pdf");
                // Emptying the payment list after printing keeps a later load on the same
                // in-memory capture from adding the same payments twice.
                aux.Poliza.ListaPagos.Clear();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Selecciona una captura\n" + ex.ToString());
            }
        }
        private void ActualizarPantalla()
        {
            // Reloads the page at paginaActual, discarding in-memory changes to the row objects
            // and any search results, and resets the label.
            listaCapturas = Captura.Pagina(paginaActual, elementosPagina);
            ActualizarCapturas(listaCapturas);
            ActualizarLabelPagina(paginaActual);
        }


        private void BtnDevolucion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Captura aux = (Captura)dataCapturas.SelectedItem;
                // The return dialog gets the capture and the user's Id, and on confirmation
                // exposes the amount and comments through ObtenerDevolucion.
                Devolucion dev = new Devolucion(aux, usuario.Id);
                if (dev.ShowDialog() == true)
                {
                    Devolver devolucion = dev.ObtenerDevolucion();
                    // The returned amount is added to CantidadPagada and subtracted from
                    // CantidadRestante on the in-memory policy only, before printing, so the
                    // document shows the adjusted amounts.
                    aux.Poliza.CantidadPagada += devolucion.Cantidad;
                    aux.Poliza.CantidadRestante -= devolucion.Cantidad;
                    if (aux.Proveedor.Tipo == "Hotel")
                    {
                        CompraHotel h = new CompraHotel();
                        h.Proveedor = aux.Proveedor;
                        // In this path the hotel reservation and the operator name come from the
                        // client's name rather than from NombreReservacion.
                        h.Reservacion = aux.Cliente.Nombre;
                        h.Total = aux.Compra.Total;
                        h.Subtotal = aux.Compra.Subtotal;
                        h.Comentarios = aux.Compra.Comentarios;
                        h.Dolar = aux.Compra.Dolar;
                        h.Id = aux.Compra.Id;
                        h.Tarifas = ObtenerDatos.obtenerReservacionesId(aux.Compra.Id);
                        h.Extras = ObtenerDatos.obtenerExtrasCompra(h.Id);
                        aux.Compra = h;
                    }
                    if(aux.Proveedor.Tipo == "Aerolinea" || aux.Proveedor.Tipo == "Autobuses") 
                    {
                        CompraPasaje p = new CompraPasaje();
                        p.Proveedor = aux.Proveedor;
                        p.Total = aux.Compra.Total;
                        p.Subtotal = aux.Compra.Subtotal;
                        // The return's comments are appended directly to the purchase comments for
                        // fare purchases only; the other types keep their comments unchanged.
                        p.Comentarios = aux.Compra.Comentarios + devolucion.Comentarios;
                        p.Dolar = aux.Compra.Dolar;
                        p.Id = aux.Compra.Id;
                        p.Pasajeros = ObtenerDatos.obtenerPasajerosId(aux.Compra.Id);
                        aux.Compra = p;
                    }
                    if (aux.Proveedor.Tipo == "Magnicharter" || aux.Proveedor.Tipo == "Operadora")
                    {
                        CompraOpera o = new CompraOpera();
                        o.Proveedor = aux.Proveedor;
                        o.Nombre = aux.Cliente.Nombre;
                        o.Total = aux.Compra.Total;
                        o.Subtotal = aux.Compra.Subtotal;
                        o.Comentarios = aux.Compra.Comentarios;
                        o.Dolar = aux.Compra.Dolar;
                        o.Id = aux.Compra.Id;
                        aux.Compra = o;
                        if (aux.Proveedor.Tipo == "Magnicharter")
                        {
                            o.CargosExtra = ObtenerDatos.ObtenerCargosExtra(aux.Compra.Id);
                        }

                        if (aux.Proveedor.Tipo == "Operadora")
                        {
                            o.LoadItems();
                        }
                    }

                    // From here the steps match the print path: taxes, payments and date are
                    // loaded, the document is built and opened, and the payment list is emptied.
                    aux.Compra.Impuestos = ObtenerDatos.obtenerImpuestosCompra(aux.Compra.Id);
                    aux.Poliza.ListaPagos.Clear();
                    aux.Poliza.ListaPagos.AddRange(ObtenerDatos.obtenerListaPagos(aux.Poliza.Id));
                    aux.Fecha = ObtenerDatos.obtenerFechaCaptura(aux.Id);
                    capturas.nueva.Validacion v = new capturas.nueva.Validacion();
                    v.ActualizarCaptura(aux, true);
                    v.CrearDocumento();
                    System.Diagnostics.Process.Start(Directory.GetCurrentDirectory() + "/temp.pdf");
                    aux.Poliza.ListaPagos.Clear();
                    // Reloading replaces the adjusted in-memory capture with the page data loaded
                    // again.
                    ActualizarPantalla();
                }
                else
                {
                    // A cancelled return dialog disables the button until the selection changes.
                    btnDevolucion.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Favor de informar de este error, informacion adicional:\n" + ex.ToString());
            }
        }
    }
}
