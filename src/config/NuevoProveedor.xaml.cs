/*
 * Page used both to register a new supplier and to edit an existing one, chosen by which
 * constructor runs; the edit constructor fills the fields and takes over the supplier's bank,
 * contact and tax lists. Contacts, banks and taxes are collected in in-memory lists shown in
 * grids, and rows removed during an edit are kept in separate lists. On save the page builds a
 * Proveedor from the fields and lists and creates or updates it with the user's Id. It then
 * deletes the removed rows that have a non-zero Id, resets the parent PopUp and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using Lorleza.Properties;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para NuevoProveedor.xaml
    /// </summary>
    public partial class NuevoProveedor : Page
    {
        /// <summary>
        /// PDF bytes chosen through btnAgregarContrato; this stays null unless a file is loaded,
        /// and that button is hidden on the new-supplier path.
        /// </summary>
        private byte[] contrato;
        private List<Contacto> contactos = new List<Contacto>();
        private List<Banco> bancos = new List<Banco>();
        private List<Impuesto> impuestos = new List<Impuesto>();

        /// <summary>
        /// Rows the user removed from the grids; these are only read on save in edit mode, where
        /// entries with a non-zero Id are deleted from the database.
        /// </summary>
        private List<Contacto> borrarContactos = new List<Contacto>();
        private List<Banco> borrarBancos = new List<Banco>();
        private List<Impuesto> borrarImpuestos = new List<Impuesto>();



        private Usuario usuario;
        /// <summary>
        /// True in edit mode, where saving updates supplier idProveedor; false for a new supplier,
        /// where idProveedor stays 0.
        /// </summary>
        private bool banderaEditar;
        private int idProveedor;

        public NuevoProveedor(string usuario)
        {
            InitializeComponent();
            banderaEditar = false;
            this.usuario = ObtenerDatos.Usuario(usuario);

            // Setting SelectedItem below fires cbTipo_SelectionChanged, which loads the Hotel
            // default taxes and shows the category picker.
            List<string> tipos = new List<string>
            {
                "Hotel",
                "Aerolinea",
                "Autobuses",
                "Operadora",
                "Magnicharter"
            };
            cbTipo.ItemsSource = tipos;
            cbTipo.SelectedItem = "Hotel";

            List<string> categorias = new List<string>()
            {
                "1 Estrella",
                "2 Estrellas",
                "3 Estrellas",
                "4 Estrellas",
                "5 Estrellas",
                "Villa",
                "Gran Turismo",
                "Boutique",
            };
            cbCategoria.ItemsSource = categorias;
            cbCategoria.SelectedIndex = 0;
            btnAgregarContrato.Visibility = Visibility.Collapsed;
            

        }
        public NuevoProveedor(Proveedor proveedor, string usuario)
        {
            InitializeComponent();
            this.usuario = ObtenerDatos.Usuario(usuario);
            banderaEditar = true;
            idProveedor = proveedor.Id;
            lbTitulo.Content = "Editar proveedor";

            // The only item is the saved type, so SelectedIndex is 0 whatever that type is, and
            // the handler treats it as Hotel: it shows the category controls and loads the hotel
            // default taxes until they are replaced further down.
            List<string> tipos = new List<string>
            {
                proveedor.Tipo
            };
            cbTipo.ItemsSource = tipos;
            // This fires cbTipo_SelectionChanged while cbCategoria still exists, and the handler
            // loads the default taxes. The assignment of proveedor.Impuestos below must run after it
            // so the saved taxes replace those defaults.
            cbTipo.SelectedIndex = 0;
            cbTipo.IsEnabled = false;
            if(proveedor.Tipo == "Hotel")
            {
                List<string> categorias = new List<string>()
                {
                    "1 Estrella",
                    "2 Estrellas",
                    "3 Estrellas",
                    "4 Estrellas",
                    "5 Estrellas",
                    "Villa",
                    "Gran Turismo",
                    "Boutique",
                };
                cbCategoria.ItemsSource = categorias;
                cbCategoria.SelectedItem = proveedor.Categoria;
            }
            else
            {
                cbCategoria.Visibility = Visibility.Collapsed;
                lbCategoria.Visibility = Visibility.Collapsed;
                // With cbCategoria null, reading its selection on save throws and is swallowed, so
                // non-hotel suppliers are saved with a null Categoria.
                cbCategoria = null;

            }
            txtNombre.Text = proveedor.Nombre;
            txtDireccion.Text = proveedor.Direccion;
            txtRFC.Text = proveedor.Rfc;
            txtCP.Text = proveedor.CodigoPostal;
            txtCiudad.Text = proveedor.Ciudad;
            txtEstado.Text = proveedor.Estado;
            txtObservaciones.Text = proveedor.Observaciones;
            checkDolar.IsChecked = proveedor.Dolar;

            
            // These assignments share the supplier's own list objects, so adding or removing rows
            // here changes proveedor's lists too.
            bancos = proveedor.Bancos;
            ActualizarTablaBanco();
            contactos = proveedor.Contactos;
            ActualizarContactos();
            impuestos = proveedor.Impuestos;
            actualizarImpuestos();

            btnAgregarProveedor.Content = "Guardar cambios";


        }

        private void AgregarClick(object sender, RoutedEventArgs e)
        {
            // A contact is added when at least one of the five fields has text; all-empty input is
            // ignored.
            if (txtNombreContacto.Text.Length > 0 || txtPuesto.Text.Length > 0 || txtCorreo.Text.Length > 0 || txtTel1.Text.Length > 0 || txtTel2.Text.Length > 0)
            {

                Contacto nuevo = new Contacto()
                {
                    Nombre = txtNombreContacto.Text,
                    Puesto = txtPuesto.Text,
                    Correo = txtCorreo.Text,
                    Telefono1 = txtTel1.Text,
                    Telefono2 = txtTel2.Text,
                };
                contactos.Add(nuevo);
                txtNombreContacto.Text = "";
                txtPuesto.Text = "";
                txtCorreo.Text = "";
                txtTel1.Text = "";
                txtTel2.Text = "";
                // Resetting ItemsSource forces the grid to re-read the List, which raises no
                // change notifications of its own.
                dataContacto.ItemsSource = null;
                dataContacto.ItemsSource = contactos;
            }
        }

        private void NuevoProveedorClick(object sender, RoutedEventArgs e)
        {
            // Stays null if no category is selected or if cbCategoria was removed for a non-hotel
            // edit; the exception from either case is discarded.
            string categoria = null;
            try
            {
                categoria = cbCategoria.SelectedItem.ToString();
            }
            catch
            {

            }
            
            // Nombre, Dirección and RFC are the required fields; the other text fields may be
            // empty.
            if (txtNombre.Text == "" || txtDireccion.Text == "" || txtRFC.Text == "" )
            {
                MessageBox.Show("Verifique los campos obligatorios");
                return;
            }
            else
            {
                Proveedor nuevoProveedor = new Proveedor()
                {
                    Id = idProveedor,
                    Nombre = txtNombre.Text,
                    Direccion = txtDireccion.Text,
                    CodigoPostal = txtCP.Text,
                    Estado = txtEstado.Text,
                    Ciudad = txtCiudad.Text,
                    Rfc = txtRFC.Text,
                    Observaciones = txtObservaciones.Text,
                    Tipo = cbTipo.SelectedItem.ToString(),
                    Dolar = (bool)checkDolar.IsChecked,
                    Contactos = contactos,
                    Bancos = bancos,
                    Impuestos = impuestos,
                    Contrato = contrato,
                    Categoria = categoria
                };
                if (banderaEditar)
                {
                    try
                    {
                        // The supplier is updated first and only then are removed rows deleted; if
                        // any step throws, the remaining deletions are skipped and the window
                        // stays open with an error.
                        nuevoProveedor.ActualizarProveedor(usuario.Id);
                        foreach(Banco b in borrarBancos)
                        {
                            // A bank added on this page has Id 0 and, once removed, is not in the
                            // list saved above, so there is no row to delete.
                            if (b.Id != 0)
                            {
                                b.Borrar();
                            }
                        }
                        foreach (Contacto c in borrarContactos)
                        {
                            if (c.Id != 0)
                            {
                                c.Borrar();
                            }
                        }
                        foreach (Impuesto i in borrarImpuestos)
                        {
                            if (i.Id != 0)
                            {
                                i.Borrar();
                            }
                        }
                        // Resets the hosting PopUp to its first page before closing the window
                        // that contains this page.
                        GetParents.GetParent<PopUp>(this).SetInitPage();
                        GetParents.GetParent<Window>(this).Close();
                    }
                    catch
                    {
                        MessageBox.Show("No fue posible editar el proveedor");
                    }
                }
                else
                {
                    // Its bool result decides whether the page closes or shows an error and keeps
                    // the form open.
                    if(nuevoProveedor.CrearProveedor(usuario.Id))
                    {
                        GetParents.GetParent<PopUp>(this).SetInitPage();
                        GetParents.GetParent<Window>(this).Close();
                    }
                    else
                    {
                        MessageBox.Show("Error al registrar proveedor");
                    }


                }
            }
            
        }

        /// <summary>
        /// Any selection change, including a cleared selection, enables the delete button.
        /// </summary>
        private void DataContacto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnBorrar.IsEnabled = true;
        }

        private void BtnBorrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataContacto.SelectedItem != null)
                {
                    // Queues the row for deletion on save before taking it off the grid's list.
                    borrarContactos.Add((Contacto)dataContacto.SelectedItem);
                }
                contactos.Remove((Contacto)dataContacto.SelectedItem);
                
            }
            catch (Exception)
            {
                btnBorrar.IsEnabled = false;
            }
            // The grid is redrawn and the button disabled even when nothing was selected, until a
            // new selection enables it again.
            ActualizarContactos();
            btnBorrar.IsEnabled = false;

            

        }
        private void ActualizarContactos()
        {
            dataContacto.ItemsSource = null;
            dataContacto.ItemsSource = contactos;
        }

        private void BtnAgregarBanco_Click(object sender, RoutedEventArgs e)
        {
            // At least one of the four bank fields must have text.
            if (txtRazonSocial.Text.Length > 0 || txtBanco.Text.Length > 0 || txtCuenta.Text.Length > 0 || txtClabe.Text.Length > 0)
            {

                Banco banco = new Banco()
                {
                    RazonSocial = txtRazonSocial.Text,
                    Nombre = txtBanco.Text,
                    Cuenta = txtCuenta.Text,
                    Clabe = txtClabe.Text,
                };


                bancos.Add(banco);
                LimpiarFormularioBanco();
                ActualizarTablaBanco();




            }
        }

        private void BtnBorrarBanco_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataBancos.SelectedItem != null)
                {
                    borrarBancos.Add((Banco)dataBancos.SelectedItem);
                }
                bancos.Remove((Banco)dataBancos.SelectedItem);
                
            }
            catch
            {
                btnBorrarBanco.IsEnabled = false;           
            }
            ActualizarTablaBanco();
            btnBorrarBanco.IsEnabled = false;

        }
        private void DataBancos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            btnBorrarBanco.IsEnabled = true;
        }


        /// <summary>
        /// txtRazonSocial is left as it is, so several accounts can be entered under the same razón
        /// social.
        /// </summary>
        private void LimpiarFormularioBanco()
        {
            txtBanco.Text = "";
            txtCuenta.Text = "";
            txtClabe.Text = "";
        }
        /// <summary>
        /// Detaches the grid, clears any leftover items and rebinds the same list, so newly added
        /// or removed banks appear.
        /// </summary>
        private void ActualizarTablaBanco()
        {
            dataBancos.ItemsSource = null;
            dataBancos.Items.Clear();
            dataBancos.ItemsSource = bancos;
        }

        private void btnAgregarImpuesto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parsed with the current culture; text such as "16%" or an empty box fails and
                // shows Datos Incorrectos with nothing added.
                decimal p = decimal.Parse(txtPorcentaje.Text);
                Impuesto i = new Impuesto()
                {
                    Nombre = txtImpuesto.Text,
                    Porcentaje = p,
                    Agregar = (bool)checkImpuesto.IsChecked
                };
                impuestos.Add(i);
                actualizarImpuestos();
                txtImpuesto.Text = "";
                txtPorcentaje.Text = "";
                checkImpuesto.IsChecked = false;

            }
            catch
            {
                MessageBox.Show("Datos Incorrectos");
            }
        }

        private void txtPorcentaje_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the "0%" placeholder on focus so the number can be typed without it, since a
            // value containing % wouldn't parse.
            if (txtPorcentaje.Text == "0%")
            {
                txtPorcentaje.Text = "";
            }
        }

        private void btnBorrarImpuesto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataImpuestos.SelectedItem != null)
                {
                    borrarImpuestos.Add((Impuesto)dataImpuestos.SelectedItem);
                }
                // Unlike the contact and bank handlers, the grid refresh and button reset happen
                // here only when no exception occurs.
                impuestos.Remove((Impuesto)dataImpuestos.SelectedItem);
                actualizarImpuestos();
                btnBorrarImpuesto.IsEnabled = false;
            }
            catch
            {
                btnBorrarImpuesto.IsEnabled = false;
            }
        }

        private void dataImpuestos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnBorrarImpuesto.IsEnabled = true;
        }

        public void actualizarImpuestos()
        {
            dataImpuestos.ItemsSource = null;
            dataImpuestos.Items.Clear();
            dataImpuestos.ItemsSource = impuestos;
        }

        private void btnAgregarContrato_Click(object sender, RoutedEventArgs e)
        {
            // Only existing .pdf files can be chosen; the whole file is read into memory and kept
            // until save.
            var openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Filter = "Archivo PDF (*.pdf) | *.pdf";
            openFileDialog.DefaultExt = "pdf";
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // A read failure leaves contrato as it was and shows a message.
                    contrato = File.ReadAllBytes(openFileDialog.FileName);
                }
                catch
                {
                    MessageBox.Show("Selecciona un archivo válido");
                }
            }
        }

        private void cbTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Every type starts with IVA 16 and RA 0. Index 0 then adds hospedaje 3, index 1 adds
            // TUA 3 and index 2 adds Descuento -10, so Aerolinea ends with IVA 16, RA 0 and TUA 3.
            // Other types get just the first two.
            List<Impuesto> listaImpuestos = new List<Impuesto>();
            listaImpuestos.Add(NuevoImpuesto("IVA", 16));
            listaImpuestos.Add(NuevoImpuesto("RA", 0));
            switch (cbTipo.SelectedIndex)
            {
                case 0:
                    cbCategoria.Visibility = Visibility.Visible;
                    lbCategoria.Visibility = Visibility.Visible;
                    listaImpuestos.Add(NuevoImpuesto("Impuesto de hospedaje", 3));


                    break;
                case 1:
                    listaImpuestos.Add(NuevoImpuesto("TUA", 3));
                    break;
                case 2:
                    listaImpuestos.Add(NuevoImpuesto("Descuento", -10));
                    break;
            }
            // The defaults replace the whole tax list, so taxes entered before changing the type
            // are dropped.
            impuestos = listaImpuestos;
            actualizarImpuestos();
            // Non-hotel types hide the category picker; this relies on cbCategoria still existing
            // when the handler runs.
            if (cbTipo.SelectedIndex != 0)
            {
                cbCategoria.Visibility = Visibility.Collapsed;
                lbCategoria.Visibility = Visibility.Collapsed;
            }
            

        }
        /// <summary>
        /// Default taxes are created with Agregar false; only manually added taxes can set it,
        /// through checkImpuesto.
        /// </summary>
        private Impuesto NuevoImpuesto(string nombre, decimal porcentaje)
        {
            return new Impuesto()
            {
                Nombre = nombre,
                Porcentaje = porcentaje,
                Agregar = false,
            };
        }
    }
}
