/*
 * Runs the payment step: it lists payments against the purchase and keeps the paid and remaining
 * amounts current in pesos. ActualizarInfo loads a purchase and resets the step, converting a
 * dollar purchase with tipoCambio. Each payment added passes the balance and card-commission
 * rules. A card payment raises both compra.Total and the local total by its commission, which is
 * tracked as an Impuesto linked to the payment through a shared counter. ReturnData validates and
 * returns payments, amounts and commissions as a PolizaPago; in edit mode earlier payments are
 * kept and saved ones cannot be deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorleza.classes;
using Lorleza.classes.compras;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.nueva
{
    /// <summary>
    /// Interaction logic for Pago.xaml
    /// </summary>
    public partial class Pago : Page
    {
        /// <summary>
        /// Amount to collect in pesos: compra.Total, times tipoCambio for a dollar purchase, plus
        /// commissions added in pesos.
        /// </summary>
        decimal total;
        
        List<Pagar> listaPagos = new List<Pagar>();
        /// <summary>
        /// Dollar exchange rate; it starts at 20, the same text txtCambio_GotFocus treats as the
        /// default to clear.
        /// </summary>
        decimal tipoCambio = 20;
        Compra compra;

        decimal pagado;
        decimal restante;

        bool dolares;

        decimal saldoAFavor;
        /// <summary>
        /// Payments of the saved policy; ActualizarInfo adds them back after each reset.
        /// </summary>
        List<Pagar> pagosAnteriores = new List<Pagar>();

        bool modoEditar;
        bool nuevoPago;

        List<string> opcionesPago = new List<string>
        {
            "Efectivo","Debito","Crédito","Crédito 3 Meses","Crédito 6 Meses","Transferencia","Depósito","Directo"
        };

        List<Impuesto> comisiones = new List<Impuesto>();
        /// <summary>
        /// Next id, shared by a new payment's ComisionId and, for card payments, its commission's
        /// Impuesto.Id; it only grows, so ids stay unique within this page.
        /// </summary>
        int countComision = 1;

        /// <summary>
        /// Commission percentages per card form, read from ObtenerDatos in a fixed order.
        /// </summary>
        Dictionary<string, decimal> dicBaseComisiones = new Dictionary<string, decimal>();

        /// <summary>
        /// New sale: the purchase argument is not stored, so the page has no purchase until
        /// ActualizarInfo runs.
        /// </summary>
        public Pago(Compra compra)
        {
            InitializeComponent();

            cbForma.ItemsSource = opcionesPago;
            cbForma.SelectedValue = "Efectivo";
            lbCambio.Visibility = Visibility.Hidden;
            txtCambio.Visibility = Visibility.Hidden;
            modoEditar = false;
            CargarDiccionarioComisiones();
        }

        /// <summary>
        /// Edit mode copies the saved payments; for a final payment ActualizarInfo runs at once
        /// with the given balance, otherwise it waits for the wizard to call it.
        /// </summary>
        public Pago(Compra compra, List<Pagar> pagos,bool pagoFinal,decimal saldoAFavor)
        {
            InitializeComponent();
            modoEditar = true;
            nuevoPago = pagoFinal;

            cbForma.ItemsSource = opcionesPago;
            cbForma.SelectedValue = "Efectivo";
            lbCambio.Visibility = Visibility.Hidden;
            txtCambio.Visibility = Visibility.Hidden;

            pagosAnteriores.AddRange(pagos);

            if (nuevoPago)
            {
                ActualizarInfo(compra, saldoAFavor);
            }
            CargarDiccionarioComisiones();
            this.compra = compra;
        }

        /// <summary>
        /// Expects at least four values, in the order debit, credit, 3 months, 6 months; fewer or
        /// non-numeric values throw out of the constructor.
        /// </summary>
        private void CargarDiccionarioComisiones()
        {
            List<string> lComisiones = ObtenerDatos.ObtenerComisiones();

            dicBaseComisiones["Debito"] = decimal.Parse(lComisiones[0]);
            dicBaseComisiones["Crédito"] = decimal.Parse(lComisiones[1]);
            dicBaseComisiones["Crédito 3 Meses"] = decimal.Parse(lComisiones[2]);
            dicBaseComisiones["Crédito 6 Meses"] = decimal.Parse(lComisiones[3]);
        }

        public void ActualizarInfo(Compra compra,decimal saldoFavor)
        {
            try
            {
                // Rebuilt from scratch on each entry to the step, so payments added before leaving
                // are discarded with their commissions and only pagosAnteriores are carried over.
                listaPagos = new List<Pagar>();
                comisiones = new List<Impuesto>();
                ActualizarTablaComisiones();
                this.compra = compra;

                
                
                // The balance option is added once and never removed, so it stays listed even if a
                // later call passes a zero balance.
                if (saldoFavor != 0 && !opcionesPago.Contains("Saldo a favor"))
                {
                    opcionesPago.Add("Saldo a favor");
                }
                // Setting ItemsSource to null first makes the combo show the possibly extended
                // list; SelectedValue is null meanwhile, which cbForma_SelectionChanged checks
                // for.
                cbForma.ItemsSource = null;
                cbForma.ItemsSource = opcionesPago;
                cbForma.SelectedValue = "Efectivo";

                saldoAFavor = saldoFavor;

                lbSubtotal.Inlines.Clear();
                lbImpuestos.Inlines.Clear();
                lbTotal.Inlines.Clear();

                tbDetalles.Text = compra.Concepto;

                lbSubtotal.Inlines.Add(new Run("Subtotal") { FontWeight = FontWeights.Bold });
                lbSubtotal.Inlines.Add(": " + compra.Subtotal.ToString("C"));

                // Taxes are shown as Total minus Subtotal, not summed from a list.
                decimal imp = compra.Total - compra.Subtotal;

                lbImpuestos.Inlines.Add(new Run("Impuestos") { FontWeight = FontWeights.Bold });
                lbImpuestos.Inlines.Add(": " + imp.ToString("C"));

                lbTotal.Inlines.Add(new Run("Total") { FontWeight = FontWeights.Bold });
                lbTotal.Inlines.Add(": " + compra.Total.ToString("C"));

                // A peso purchase is rounded to cents; a dollar purchase is converted at the
                // current rate, e.g. 150.50 at 20 gives 3010.
                total = Math.Round(compra.Total, 2);
                if (compra.Dolar)
                {

                    lbCambio.Visibility = Visibility.Visible;
                    txtCambio.Visibility = Visibility.Visible;

                    total = compra.Total * tipoCambio;
                    dolares = compra.Dolar;
                }
                // Saved payments count against the total, so restante starts as what is still owed
                // and is offered as the default amount.
                listaPagos.AddRange(pagosAnteriores);
                ActualizarPagos();
                txtCambio.Text = tipoCambio.ToString("f2");
                txtCantidad.Text = restante.ToString("f2");
                txtRestante.Text = restante.ToString("C");
            }
            catch
            {
                // Any failure, such as a null purchase, leaves a zero total instead of throwing to
                // the wizard.
                total = 0;
            }
            
            


            
        }

        /// <summary>
        /// ValidarFormulario throws on an incomplete form, which the wizard reports as bad payment
        /// data while staying on this step. The policy holds this page's own payment and commission
        /// lists, not copies.
        /// </summary>
        public PolizaPago ReturnData()
        {
            ValidarFormulario();
            PolizaPago pol = new PolizaPago
            {
                ListaPagos = listaPagos,
                CantidadPagada = pagado,
                CantidadRestante = restante,
                Anticipo = cbAnticipo.IsChecked.Value,
                Comisiones = comisiones
            };
            if (dpFecha.SelectedDate.HasValue)
            {
                pol.FechaLimite = dpFecha.SelectedDate.Value;
            }
            return pol;

        }

        /// <summary>
        /// Shows the local total after a commission is added or removed.
        /// </summary>
        void ActualizarLbTotal()
        {
            lbTotal.Text = total.ToString("C");
        }
        
        void ActualizarTablaComisiones()
        {
            dataComisiones.ItemsSource = null;
            dataComisiones.ItemsSource = comisiones;
        }

        void ActualizarPagos()
        {
            CalcularPago();

            dataPagos.ItemsSource = null;
            dataPagos.ItemsSource = listaPagos;
        }

        /// <summary>
        /// Sums every listed payment with its commission; total grew by the same commissions, so
        /// restante is unaffected, e.g. total 1000, a 500 debit at 3% pays 515, total becomes 1015
        /// and restante stays 500.
        /// </summary>
        void CalcularPago()
        {
            pagado = 0;
            for (int i = 0; i < listaPagos.Count; i++)
                pagado += listaPagos[i].Cantidad;

            restante = total - pagado;
            restante = Math.Round(restante, 2);

            txtRestante.Text = restante.ToString("C");
            txtPagado.Text = pagado.ToString("C");
        }

        private void BtnAgregar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Limits apply to the amount before commission: it must be positive and no more
                // than restante, and a parse failure lands in the same catch.
                decimal cantidad = decimal.Parse(txtCantidad.Text);
                if (cantidad <= 0)
                    throw new Exception();

                if (cantidad > restante)
                    throw new Exception();

                if (dolares)
                {
                    // A changed rate rescales the total, e.g. 2000 at rate 20 becomes 1800 at rate
                    // 18.
                    if (tipoCambio != decimal.Parse(txtCambio.Text))
                    {
                        total = total / tipoCambio;
                        tipoCambio = decimal.Parse(txtCambio.Text);
                        total = total * tipoCambio;
                    }
                    
                }

                // A balance payment must fit in the remaining balance, which drops at once and is
                // given back if the payment is deleted.
                if (cbForma.Text == "Saldo a favor" && cantidad <= saldoAFavor)
                {
                    saldoAFavor -= cantidad;
                    lbSaldoFavor.Content = "Saldo a favor: $" + saldoAFavor.ToString();
                } else if (cbForma.Text == "Saldo a favor" && cantidad > saldoAFavor)
                {
                    throw new Exception();
                }

                // Card forms replace cantidad with the amount plus commission; other forms pay the
                // amount as entered.
                switch (cbForma.Text)
                {
                    case "Debito":
                        cantidad = AgregarComision(dicBaseComisiones[cbForma.Text], cantidad);
                        break;
                    case "Crédito":
                        cantidad = AgregarComision(dicBaseComisiones[cbForma.Text], cantidad);
                        break;
                    case "Crédito 3 Meses":
                        cantidad = AgregarComision(dicBaseComisiones[cbForma.Text], cantidad);
                        break;
                    case "Crédito 6 Meses":
                        cantidad = AgregarComision(dicBaseComisiones[cbForma.Text], cantidad);
                        break;
                }

                // Each payment takes the current counter as ComisionId, even without a commission;
                // BtnBorrar_Click only removes a commission whose Id matches.
                Pagar pago = new Pagar
                {
                    Forma = cbForma.SelectedItem.ToString(),
                    Cantidad = cantidad,
                    Fecha = DateTime.Now,
                    FechaPago = DateTime.Now,
                    ComisionId = countComision
                };
                countComision++;
                listaPagos.Add(pago);

                ActualizarPagos();

            }
            catch
            {
                MessageBox.Show("Los datos son incorrectos, por favor verifique la información.");
            }
        }

        private void BtnBorrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection the payment is null and its first use throws, so the catch
                // just disables Borrar.
                Pagar pago = (Pagar)dataPagos.SelectedItem;

                // When editing, a payment with a nonzero IdPoliza came from the saved policy;
                // deleting it shows a message and the throw stops the removal.
                if (modoEditar)
                {
                    if(pago.IdPoliza != 0)
                    {
                        MessageBox.Show("No se puede borrar lo pagado previamente");
                        throw new Exception();
                    }
                }

                if (pago.Forma == "Saldo a favor")
                {
                    saldoAFavor += pago.Cantidad;
                    lbSaldoFavor.Content = "Saldo a favor: $" + saldoAFavor.ToString();
                }

                if(pago.ComisionId > 0)
                {
                    Impuesto comisionABorrar = null;
                    foreach(Impuesto i in comisiones)
                    {
                        if (i.Id == pago.ComisionId)
                            comisionABorrar = i;

                    }
                    if(comisionABorrar != null)
                    {
                        BorrarComision(comisionABorrar);
                    }
                }

                listaPagos.Remove(pago);
                
                ActualizarPagos();
            }
            catch
            {
                btnBorrar.IsEnabled = false;
            }
        }



        /// <summary>
        /// Clears the amount on focus so a new value can be typed over the suggested one.
        /// </summary>
        private void TxtCantidad_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtCantidad.Text != "")
                txtCantidad.Text = "";
        }

        /// <summary>
        /// Only the untouched default rate is cleared; a rate typed by the user stays.
        /// </summary>
        private void txtCambio_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtCambio.Text == "20.00")
                txtCambio.Text = "";
        }

        /// <summary>
        /// Same rescale as in BtnAgregar_Click; an unparsable rate throws before total or
        /// tipoCambio change and only shows a message.
        /// </summary>
        private void txtCambio_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dolares)
                {
                    if (tipoCambio != decimal.Parse(txtCambio.Text))
                    {
                        total = total / tipoCambio;
                        tipoCambio = decimal.Parse(txtCambio.Text);
                        total = total * tipoCambio;
                    }

                }
                CalcularPago();
            }
            catch
            {
                MessageBox.Show("Ingresa un tipo de cambio válido");
            }
        }

        private void CbAnticipo_Checked(object sender, RoutedEventArgs e)
        {
            dpFecha.IsEnabled = true;
        }

        /// <summary>
        /// Without an advance no date is kept, so ReturnData leaves FechaLimite unset.
        /// </summary>
        private void CbAnticipo_Unchecked(object sender, RoutedEventArgs e)
        {
            dpFecha.IsEnabled = false;
            dpFecha.SelectedDate = null;
        }

        private void DataPagos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnBorrar.IsEnabled = true;
        }

        /// <summary>
        /// The balance label shows only while the balance form is selected; the null check covers
        /// the moment ActualizarInfo resets ItemsSource.
        /// </summary>
        private void cbForma_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if(cbForma.SelectedValue != null)
                {
                    if(cbForma.SelectedValue.ToString() == "Saldo a favor")
                    {
                        lbSaldoFavor.Visibility = Visibility.Visible;
                        lbSaldoFavor.Content = "Saldo a favor: $" + saldoAFavor.ToString();
                    }
                    else
                    {
                        lbSaldoFavor.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch
            {

            }
            
        }


        /// <summary>
        /// Adds porcentaje percent to the amount and raises both the purchase total and the local
        /// total by the commission, e.g. 1000 at 3% pays 1030 and the total grows by 30, so
        /// restante is unchanged by the surcharge.
        /// </summary>
        private decimal AgregarComision(decimal porcentaje, decimal cantidad)
        {
            string porcentajeComision = porcentaje.ToString("n2")+"%";

            decimal comision = cantidad * (porcentaje/100);
            decimal cantidadAPagar = cantidad + comision;


            MessageBox.Show("Se va a agregar una comisión del "+porcentajeComision+".\nNueva cantidad de pago: "+
                cantidadAPagar.ToString("C"));


            // The commission is in pesos; a dollar purchase takes it at the current rate, e.g. 60
            // at rate 20 adds 3 to the purchase and 60 to the peso total.
            decimal comisionCompra = compra.Dolar ? comision / tipoCambio : comision;
            compra.Total = compra.Total + comisionCompra;
            total = total + comision;


            

            // The Impuesto takes the current counter as Id, the same value BtnAgregar_Click then
            // gives the payment's ComisionId, and its Cantidad is in the purchase currency.
            comisiones.Add(new Impuesto
            {
                Id = countComision,
                Nombre = "Comisión pago "+porcentajeComision,
                Cantidad = comisionCompra,
                Agregar = true
        }) ;
            ActualizarLbTotal();
            ActualizarTablaComisiones();
            return cantidadAPagar;

        }

        /// <summary>
        /// Needs at least one payment; an unpaid remainder is allowed only as an advance, and an
        /// advance always needs a date, even when fully paid.
        /// </summary>
        private void ValidarFormulario()
        {
            if(listaPagos.Count < 1)
            {
                throw new Exception();
            }
            if(Math.Round(restante, 2) != 0)
            {
                if (cbAnticipo.IsChecked.Value == false)
                {
                    if (restante != 0)
                    {
                        throw new Exception();
                    }
                }
            }
            if (cbAnticipo.IsChecked.Value == true)
            {
                if (dpFecha.SelectedDate.HasValue == false)
                {
                    throw new Exception();
                }
            }
        }

        private void BorrarComision(Impuesto comisionABorrar)
        {
            // Reverses AgregarComision: _cantidad is in the purchase currency, so for a dollar
            // purchase the local total loses it at the current rate, e.g. 3 at 20 removes 60.
            compra.Total = compra.Total - comisionABorrar._cantidad;
            total = total - (compra.Dolar ? comisionABorrar._cantidad * tipoCambio : comisionABorrar._cantidad);

            comisiones.Remove(comisionABorrar);

            ActualizarLbTotal();
            ActualizarTablaComisiones();
        }
    }
}
