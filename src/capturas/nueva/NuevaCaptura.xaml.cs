/*
 * Runs a sale capture as a sequence of pages in a frame: client, services, payment and validation,
 * with one title label per step that turns white while its step is shown and gray otherwise. Each
 * Siguiente or Anterior click first changes indicePaginaActual. ObtenerInfoPagina then reads the
 * page being left, chosen by the new index, into the shared cliente, compra and poliza fields, and
 * passes them on to the next page. Any exception there undoes the index change and shows a message
 * for that step. A new sale starts with three pages and inserts Servicios once a client is chosen,
 * while editing a saved Captura starts on Servicios with all four pages and reuses the saved ids.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using Lorleza.classes;

namespace Lorleza.capturas.nueva
{
    /// <summary>
    /// Interaction logic for NuevaCaptura.xaml
    /// </summary>
    public partial class NuevaCaptura : Page
    {
        /// <summary>
        /// Index into both listaPaginas and titulos; the two lists line up only once Servicios sits
        /// at index 1.
        /// </summary>
        int indicePaginaActual;
        List<Page> listaPaginas;

        List<Label> titulos;

        public Cliente cliente;
        public classes.compras.Compra compra;
        public PolizaPago poliza;
        String usuario;

        bool modoEditar;

        public Proveedor proveedor;

        bool nuevoPago;

        Captura capturaAntigua;

        bool isAdmin;

        /// <summary>
        /// Customer balance already taken off cliente.SaldoAFavor by the last pass through the
        /// payment step, kept so it can be given back when that step is passed again.
        /// </summary>
        decimal saldoAFavorDescontado;

        /// <summary>
        /// Starts a new sale at index 0. Pago receives compra while that field is still null and
        /// gets its data later through ActualizarInfo; Servicios is absent until the client step is
        /// left, so only three pages are listed here.
        /// </summary>
        public NuevaCaptura(String usuario, bool isAdmin)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.isAdmin = isAdmin;
            listaPaginas = new List<Page>() {
                new InfoCliente(usuario), 
                new Pago(compra), 
                new Validacion()
            };
            
            btnAnterior.IsEnabled = false;
            frame.NavigationService.Navigate(listaPaginas[indicePaginaActual]);
            modoEditar = false;
            titulos = new List<Label>() {
                lbInfo, lbServicios, lbPago, lbValidacion
            };
            
            nuevoPago = false;        
        }

        /// <summary>
        /// Reopens a saved Captura on the Servicios step with Anterior disabled, since
        /// CambiarPagina treats index 1 as the first step in edit mode. The two branches differ
        /// only in the flag given to Pago and Validacion; pagoFinal also sets nuevoPago, which
        /// later carries the old supplier over.
        /// </summary>
        public NuevaCaptura(String usuario, Captura captura,bool pagoFinal,bool isAdmin)
        {
            InitializeComponent();
            ShowsNavigationUI = false;
            this.usuario = usuario;
            cliente = captura.Cliente;
            compra = captura.Compra;
            poliza = captura.Poliza;
            proveedor = captura.Proveedor;
           

            modoEditar = true;

            nuevoPago = pagoFinal;

            capturaAntigua = captura;

            btnAnterior.IsEnabled = false;

            this.isAdmin = isAdmin;

            if (pagoFinal)
            {

                indicePaginaActual = 1;
                listaPaginas = new List<Page>() {
                new InfoCliente(cliente),
                new Servicios(compra.NombreReservacion, proveedor, compra, pagoFinal,isAdmin),
                new Pago(compra, captura.Poliza.ListaPagos, true,captura.Cliente.SaldoAFavor),
                new Validacion(captura.Id, true)
            };
            }
            else
            {
                indicePaginaActual = 1;
                listaPaginas = new List<Page>() {
                new InfoCliente(cliente),
                new Servicios(compra.NombreReservacion, proveedor, compra, pagoFinal,isAdmin),
                new Pago(compra, captura.Poliza.ListaPagos,false,captura.Cliente.SaldoAFavor),
                new Validacion(captura.Id, false)
            };
            }

            

            frame.NavigationService.Navigate(listaPaginas[indicePaginaActual]);

            titulos = new List<Label>() {
                lbInfo, lbServicios, lbPago, lbValidacion
            };

            CambiarColorTitulo();
        }

        /// <summary>
        /// Advances first and lets CambiarPagina read the step just left; on failure CambiarPagina
        /// restores the index, so the recolor then marks the step that stayed.
        /// </summary>
        private void BtnSiguiente_Click(object sender, RoutedEventArgs e)
        {
            indicePaginaActual++;


            CambiarPagina();

            CambiarColorTitulo();
        }

        /// <summary>
        /// Going back also runs ObtenerInfoPagina for the new index, e.g. returning from validation
        /// to payment reads Servicios again and refreshes Pago.
        /// </summary>
        private void BtnAnterior_Click(object sender, RoutedEventArgs e)
        {           
            indicePaginaActual--;
            CambiarPagina();
            CambiarColorTitulo();    
        }

        void CambiarPagina()
        {
            try
            {

                ObtenerInfoPagina();
               
                frame.NavigationService.Navigate(listaPaginas[indicePaginaActual]);

                // Only four steps exist, so index 3 (Validacion) disables Siguiente and the first
                // step disables Anterior: index 0, or index 1 when editing so the saved client stays.
                btnAnterior.IsEnabled = indicePaginaActual == (modoEditar ? 1 : 0) ? false : true;
                btnSiguiente.IsEnabled = indicePaginaActual == 3 ? false : true;
                
            }
            catch
            {
                // The index is already moved here, so case 1 means leaving the client step, case 2
                // the services step and case 3 the payment step.
                switch (indicePaginaActual)
                {
                    case 1:
                        MessageBox.Show("El cliente seleccionado no es valido, favor de revisar la información");
                        break;
                    case 2:
                        if (modoEditar)
                        {
                            MessageBox.Show("Los datos de proveedor no son correctos o se ingreso una cantidad menor de "+ compra.Total.ToString("C")+" , favor de revisar la información");
                        }
                        else
                        {
                            MessageBox.Show("Los datos de proveedor no son correctos, favor de revisar la información");

                        }
                        break;
                    case 3:
                        MessageBox.Show("Los datos del pago no son correctos, favor de revisar la información");
                        break;
                    default:
                        MessageBox.Show("Error no esperado");
                        break;
                }
                // Undoes the move so the frame and titles stay on the page that failed.
                indicePaginaActual--;
            }
           
        }

        void CambiarColorTitulo()
        {
            titulos.ForEach(DesactivarTitulo);
            ActivarTitulo(titulos[indicePaginaActual]);
        }

        void DesactivarTitulo(Label label)
        {
            label.Foreground = Brushes.Gray;
        }

        void ActivarTitulo(Label label)
        {
            label.Foreground = Brushes.White;
        }

        /// <summary>
        /// Picks its case by the index being moved to, reads the page just left and feeds the next
        /// one; any failed cast or ReturnData exception goes to CambiarPagina's handler. Index 0
        /// has no case, so moving back to the client step reads nothing.
        /// </summary>
        void ObtenerInfoPagina()
        {
            switch (indicePaginaActual)
            {
                case 1:
                    cliente = ((InfoCliente)listaPaginas[0]).ObtenerEstado();

                    
                    // The first pass from the client step of a new sale creates Servicios with the
                    // client's name, so the list grows to four and each later pass takes the else
                    // branch.
                    if (listaPaginas.Count == 3)
                        listaPaginas.Insert(1, new Servicios(cliente.Nombre, isAdmin));
                    // Back from the client step of a new sale, the service form takes the name of
                    // the client now chosen. cambioNombre keeps the name even while no supplier is
                    // chosen, so it still reaches the supplier's form made later.
                    else if (!modoEditar)
                    {
                        try { ((Servicios)listaPaginas[1]).cambioNombre(cliente.Nombre); } catch { }
                    }
                    break;
                case 2:
                    // Servicios.ReturnData can throw on bad supplier data, which ends the step
                    // before the balance is touched.
                    compra = ((Servicios)listaPaginas[1]).ReturnData();
                    // Pago drops the payments of an earlier pass, so the balance they took is
                    // given back before it is offered again.
                    cliente.SaldoAFavor += saldoAFavorDescontado;
                    saldoAFavorDescontado = 0;
                    ((Pago)listaPaginas[2]).ActualizarInfo(compra, cliente.SaldoAFavor);
                    break;
                case 3:
                    poliza = ((Pago)listaPaginas[2]).ReturnData();
                    // Only new payments (Id 0) taken from the balance count, e.g. 300 paid from a
                    // 500 balance leaves 200 on the client and stores 300 for the refund in case
                    // 2.
                    decimal saldoAFavorAnterior = 0;
                    for(int i = 0; i < poliza.ListaPagos.Count; i++)
                    {
                        if(poliza.ListaPagos[i].Forma == "Saldo a favor" && poliza.ListaPagos[i].Id == 0)
                        {
                            saldoAFavorAnterior += poliza.ListaPagos[i].Cantidad;
                        }
                    }
                    cliente.SaldoAFavor = cliente.SaldoAFavor - saldoAFavorAnterior;
                    saldoAFavorDescontado = saldoAFavorAnterior;
                    Captura cap = new Captura
                    {
                        Cliente = cliente,
                        Compra = compra,
                        Poliza = poliza,
                        Vendedor = usuario
                    };
                    // Card commissions from the payment step are added to a copy of the purchase
                    // taxes so the saved total includes the surcharge, while the service form's
                    // own list stays without it if the user goes back.
                    cap.Compra.Impuestos = new List<Impuesto>(cap.Compra.Impuestos);
                    foreach (Impuesto i in cap.Poliza.Comisiones)
                    {
                        cap.Compra.Impuestos.Add(i);
                    }
                    // A rebuilt capture keeps the capture, purchase and policy ids of the capture
                    // being edited.
                    if (modoEditar || nuevoPago)
                    {
                        cap.Id = capturaAntigua.Id;
                        cap.Compra.Id = capturaAntigua.Compra.Id;
                        cap.Poliza.Id = capturaAntigua.Poliza.Id;
                    }
                    // For a final payment the old supplier is carried over too; cap.Compra is set
                    // to compra, which is already the same object whose Impuestos list now holds
                    // the commissions.
                    if (nuevoPago)
                    {
                        cap.Poliza.Id = capturaAntigua.Poliza.Id;
                        cap.Proveedor = capturaAntigua.Proveedor;
                        cap.Compra = compra;
                        cap.Compra.Id = capturaAntigua.Compra.Id;
                    }
                    ((Validacion)listaPaginas[3]).ActualizarCaptura(cap,false);
                    break;        

            }
        }

        /// <summary>
        /// Disables only Anterior; the next CambiarPagina call sets it again from the index.
        /// </summary>
        public void DesabilitarAtras()
        {
            btnAnterior.IsEnabled = false;
        }

    }
}
