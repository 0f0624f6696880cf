/*
 * Cancels a capture (a recorded purchase) and prints a PDF receipt for it. The constructor seeds
 * two running remainders from the capture: what was paid goes back to the client, and what is
 * still owed is split with the supplier. Three text-change handlers parse inputs into decimal
 * fields and recompute those remainders. btnCancelar_Click checks the reason and both remainders,
 * then CancelarCaptura saves through GuardarDatos along the cash or credit path. It then calls
 * GenerarRecibo, which draws a Letter page with the static helpers below, writes cancelacion.pdf
 * to the working directory and opens it.
 */
using MySql.Data.MySqlClient;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.modificar
{
    /// <summary>
    /// Interaction logic for Cancelacion.xaml
    /// </summary>
    public partial class Cancelacion : Window
    {
        private string idCaptura;
        private int usuario;
        private int idcliente;

        /// <summary>
        /// Amount fields shared by the handlers and the save: saldoAFavorPrevio is what the client
        /// already paid, and totalCaptura is the purchase total; the two cantidadRestante fields
        /// are recomputed from these on every edit.
        /// </summary>
        private decimal saldoAFavorPrevio;
        private decimal totalCaptura;
        private decimal cantidadRestanteCliente;
        private decimal efectivo;
        private decimal saldoAFavor;
        /// <summary>
        /// Assigned only inside CancelarCaptura, then printed by GenerarRecibo, so the receipt
        /// shows the value parsed at save time.
        /// </summary>
        private decimal cantidadRegresar;
        private decimal cantidadRestanteProveedor;
        private decimal saldoRA;
        private decimal saldoProveedor;
        private bool devolverEfectivo;

        /// <summary>
        /// The constructor replaces this default instance with the capture passed in.
        /// </summary>
        private Captura captura = new Captura();

        public Cancelacion(Captura _captura, int _usuario)
        {
            InitializeComponent();
            this.SizeToContent = SizeToContent.Height;
            captura = _captura;
            idCaptura = captura.Id;
            usuario = _usuario;

            // int.Parse throws if the client's Matricula is not numeric, so the window cannot be
            // built for such a client.
            idcliente = int.Parse(captura.Cliente.Matricula);
            saldoAFavorPrevio = captura.Poliza.CantidadPagada;
            totalCaptura = captura.Compra.Total;

            //Colocar los textos iniciales
            cantidadRestanteCliente = saldoAFavorPrevio;
            // Example: total 5000 with 2000 already paid gives a client remainder of 2000 and a
            // supplier remainder of 3000.
            cantidadRestanteProveedor = totalCaptura - saldoAFavorPrevio;

            lblRestante.Content = cantidadRestanteCliente.ToString("C");
            lblRestanteProveedor.Content = cantidadRestanteProveedor.ToString("C");

            string texto = "El saldo a cancelar es de " + totalCaptura.ToString("C") + " a nombre de " + captura.Cliente.Nombre;

            // efectivo and saldoAFavor keep their default of 0, so both remainders start at their
            // full values.
            saldoRA = saldoProveedor = 0;
            // Checked by default, so CancelarCaptura takes the cash-refund path unless the user
            // switches.
            rbEfectivo.IsChecked = true;

            lblTextoCancelacion.Content = texto;
        }

        private void txtObservaciones_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the placeholder is cleared; typed text survives refocusing. GenerarRecibo
            // treats the same placeholder as empty.
            if (txtObservaciones.Text == "Observaciones")
            {
                txtObservaciones.Text = "";
            }
        }

        private void btnVolver_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and hands false to the ShowDialog
            // caller.
            this.DialogResult = false;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only the exact empty string is rejected; a reason made of spaces passes.
            string razon = txtRazon.Text;

            //Hacer las validaciones
            if (razon == "")
            {
                MessageBox.Show("Ingresa una razón para cancelar");
                return;
            }

            // The tolerance is 1, not 0, so a leftover of up to 1 still passes. A negative leftover
            // (returning more than was paid) is blocked.
            if (cantidadRestanteCliente > 1 || cantidadRestanteCliente < 0)
            {
                MessageBox.Show("Verifica que la cantidad restante a devolver sea 0" );
                return;
            }

            // Same 0 to 1 window as the client check, applied after CalcularRestanteProveedor has
            // rounded to cents.
            if (cantidadRestanteProveedor > 1 || cantidadRestanteProveedor < 0)
            {
                MessageBox.Show("Verifica que la cantidad restande del proveedor sea 0");
                return;
            }

            // Any result closes the window, including false after a failed save, so a failure is
            // not retried here.
            this.DialogResult = CancelarCaptura(razon);
        }
        
        private void txtEfectivo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that cannot be parsed, including an empty box, becomes 0, so the client
                // remainder falls back to the full paid amount. Example: 2000 paid with 1500 typed
                // leaves 500.
                efectivo = decimal.Parse(txtCantidadRegresar.Text);
            }
            catch
            {
                efectivo = 0;
            }
            CalcularRestanteCliente();
        }

        private void txtProveedor_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same fallback to 0; both supplier fields feed one shared recalculation.
                saldoProveedor = decimal.Parse(txtProveedor.Text);
            }
            catch
            {
                saldoProveedor = 0;
            }
            CalcularRestanteProveedor();
        }

        private void txtRA_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same fallback to 0 as the supplier amount.
                saldoRA = decimal.Parse(txtRA.Text);
            }
            catch
            {
                saldoRA = 0;
            }

            CalcularRestanteProveedor();
        }

        private void CalcularRestanteProveedor()
        {
            // Recomputed from the constants each time instead of adjusted incrementally, so
            // editing the two boxes in any order gives the same result. Example: 5000 - 2000 -
            // 1000 (RA) - 2000 (supplier) = 0.
            cantidadRestanteProveedor = totalCaptura - saldoAFavorPrevio;
            cantidadRestanteProveedor = cantidadRestanteProveedor - saldoRA - saldoProveedor;
            // Rounding to cents keeps the label and the range check in btnCancelar_Click
            // consistent.
            cantidadRestanteProveedor = Math.Round(cantidadRestanteProveedor, 2);
            lblRestanteProveedor.Content = cantidadRestanteProveedor.ToString("C");
        }

        private void CalcularRestanteCliente()
        {
            // Example: 2000 paid, 1500 cash and 0 credit gives 500, which btnCancelar_Click
            // rejects because it is above 1.
            cantidadRestanteCliente = saldoAFavorPrevio;
            cantidadRestanteCliente = cantidadRestanteCliente - efectivo - saldoAFavor;
            cantidadRestanteCliente = Math.Round(cantidadRestanteCliente, 2);
            lblRestante.Content = cantidadRestanteCliente.ToString("C");
        }

        public bool CancelarCaptura(string razon)
        {
            try
            {
                // A second parse of the same box; if it fails, the outer catch returns false
                // before anything is saved. The save calls below pass efectivo, not this value.
                cantidadRegresar = decimal.Parse(txtCantidadRegresar.Text);
                devolverEfectivo = rbEfectivo.IsChecked.Value;

                // The cash path passes efectivo negated; the credit path passes it positive, in a
                // different argument position. Both then store the supplier and RA split under the
                // capture id.
                if (rbEfectivo.IsChecked.Value)
                {
                    //Guardar la devolución
                    GuardarDatos.CancelarCapturaDevolucion(idCaptura, usuario, idcliente, razon, -efectivo);
                    GuardarDatos.GuardarDevolucion(saldoProveedor, saldoRA, captura.Id);
                }
                else
                {
                    GuardarDatos.CancelarCapturaSaldoFavor(idCaptura, usuario, idcliente, efectivo, razon);
                    GuardarDatos.GuardarDevolucion(saldoProveedor, saldoRA, captura.Id);
                }

                // Saving comes first, then this message, then the receipt. The cancellation is
                // already stored, so a failed receipt is reported on its own and still returns true.
                MessageBox.Show("Captura cancelada exitosamente");

                try
                {
                    // Runs after cantidadRegresar and the radio state are set, since the receipt
                    // reads both.
                    GenerarRecibo();
                }
                catch
                {
                    MessageBox.Show("La captura se canceló, pero no se pudo generar el recibo");
                }

                return true;
            }
            catch
            {
                // Reached by a parse failure or an exception from any GuardarDatos call.
                MessageBox.Show("No se pudo cancelar la tarifa, verifica los datos");
                return false;
            }
        }

        private void GenerarRecibo()
        {
            //Colocar los textos a ingresar
            List<string> titulos = ObtenerDatos.ObtenerTitulos();

            // Create a new PDF document
            PdfDocument document = new PdfDocument();
            document.Info.Title = captura.Id + " " + captura.Cliente.Nombre;

            // Create an empty page
            PdfPage page = document.AddPage();
            page.Size = PageSize.Letter;

            // Get an XGraphics object for drawing
            XGraphics gfx = XGraphics.FromPdfPage(page);

            InsertarLogo(gfx);

            //Colocar los títulos multiples
            double x = -20;
            double y = 20;
            double aumentoY = 12;

            for (int i = 0; i < titulos.Count; i++)
            {
                InsertarTitulo(x, y, page, gfx, titulos[i]);
                y += aumentoY;
            }

            //Inserta el folio
            InsertarFolio(-20, 22, page, gfx, captura.Id);

            DatosCliente(page, gfx, captura.Cliente);

            // The placeholder counts as no observations, so InsertarTabla skips that block.
            string observacionesTemp = txtObservaciones.Text.Equals("Observaciones")?"":txtObservaciones.Text;

            // InsertarTabla reads the supplier from Compra, so it is copied there first; this
            // changes the shared captura object.
            captura.Compra.Proveedor = captura.Proveedor;
            InsertarTabla(page, gfx, captura, cantidadRegresar, observacionesTemp, rbEfectivo.IsChecked.Value);

            //Linea horizontal separadora
            int linea = 450;

            //Inserta el precio y pagos
            linea = InsertarPrecios(page, gfx, linea, cantidadRegresar);

            InsertarFirma(page, gfx);

            //Guardar el archivo
            try
            {
                // Errors are ignored so that a missing file does not stop the receipt; if the file
                // cannot be replaced, Save throws and CancelarCaptura reports that the receipt
                // failed.
                File.Delete("cancelacion.pdf");
            }
            catch
            { }

            document.Save("cancelacion.pdf");
            // Opens the saved file by its full path in the current directory.
            Process.Start(Directory.GetCurrentDirectory() + "/cancelacion.pdf");
        }

        /// <summary>
        /// Lays out the cancellation block from y 220: a bold header, the supplier type and name 12
        /// below, a 24 gap, then the refund line. The refund line is labelled cash or credit
        /// according to the flag. Observations, if any, are wrapped into a 560 by 140 box.
        /// </summary>
        private static void InsertarTabla(PdfPage page, XGraphics gfx, Captura captura, decimal dineroDevolver, string observaciones, bool devolverEfectivo)
        {
            XFontStyleEx font1Estilo = XFontStyleEx.Regular;
            XFontStyleEx font2Estilo = XFontStyleEx.Bold;
            XFont font1 = new XFont("Arial", 8, font1Estilo);
            XFont font2 = new XFont("Arial", 8, font2Estilo);
            XFont font3 = new XFont("Arial", 10, font2Estilo);
            XFont font4 = new XFont("Arial", 10, font1Estilo);

            int linea = 220, sumaY = 12;

            
            gfx.DrawString("Cancelación del servicio: " , font3, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += sumaY;

            gfx.DrawString("Tipo : " + captura.Compra.Proveedor.Tipo + " - Nombre : " + captura.Compra.Proveedor.Nombre, font4, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += sumaY*2;
            // Step shrinks to 10 after the header lines, so the refund text is packed tighter than
            // the header.
            sumaY = 10;


            gfx.DrawString("Devolución de dinero por la cancelación de la compra", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            if(devolverEfectivo)
            {
                linea += sumaY;
                gfx.DrawString("Efectivo:  " + dineroDevolver.ToString("C"), font1, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            }
            else
            {
                linea += sumaY;
                gfx.DrawString("Saldo a favor:  " + dineroDevolver.ToString("C"), font1, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            }

            linea += sumaY*2;

            if (observaciones != "")
            {
                gfx.DrawString("Observaciones:", font2, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);

                linea += sumaY;

                XTextFormatter tf = new XTextFormatter(gfx);

                XRect rect = new XRect(20, linea, 560, 140);
                // Fills the box white before the wrapped text is drawn into it.
                gfx.DrawRectangle(XBrushes.White, rect);

                tf.DrawString(observaciones, font1, XBrushes.Black, rect, XStringFormats.TopLeft);
            }
        }

        /// <summary>
        /// Draws each string at x 20, stepping 10 down, and returns the next free y. Example: three
        /// strings from 100 are drawn at 100, 110, 120 and the method returns 130.
        /// </summary>
        private static int ImprimirLineas(PdfPage page, XGraphics gfx, int lineaActual, string[] texto)
        {
            int linea = lineaActual;
            int sumadorLineas = 10;
            XFont font1 = new XFont("Arial",8, XFontStyleEx.Regular);

            foreach (string cadena in texto)
            {
                gfx.DrawString(cadena, font1, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);

                linea += sumadorLineas;
            }

            return linea;
        }

        private static void InsertarLogo(XGraphics gfx)
        {
            try
            {
                // The path is relative to the working directory; a missing or unreadable image is
                // ignored and the receipt is drawn without a logo.
                XImage logo = XImage.FromFile("img/logo-OBNEREX.png");
                gfx.DrawImage(logo, 40, 20, 64, 64);
            }
            catch
            { }
        }

        /// <summary>
        /// The page-wide rectangle with TopCenter centres the text horizontally, offset by x.
        /// </summary>
        private static void InsertarTitulo(double x, double y, PdfPage page, XGraphics gfx, string texto)
        {
            XFont font = new XFont("Arial", 12, XFontStyleEx.Bold);
            gfx.DrawString(texto, font, XBrushes.Black,
                new XRect(x, y, page.Width, page.Height),
                XStringFormats.TopCenter);
        }

        /// <summary>
        /// Draws the folio and, 30 points lower, today's date, both right-aligned; the month name
        /// follows the current culture.
        /// </summary>
        private static void InsertarFolio(double x, double y, PdfPage page, XGraphics gfx, string texto)
        {
            XFont font1 = new XFont("Arial", 18, XFontStyleEx.Bold);
            XFont font2 = new XFont("Arial", 12, XFontStyleEx.Regular);
            XFont font3 = new XFont("Arial", 10, XFontStyleEx.Bold);

            gfx.DrawString(texto, font1, XBrushes.Black,
                new XRect(x, y, page.Width, page.Height),
                XStringFormats.TopRight);

            gfx.DrawString("Fecha: " + DateTime.Now.ToString("d MMMM yyyy"), font2,
                XBrushes.Black, new XRect(x, y + 30, page.Width, page.Height), XStringFormats.TopRight);
        }

        /// <summary>
        /// Draws client data at fixed positions: a heading at y 120, matrícula and name at 132,
        /// adscripción at 152, and a wrapped address and contact block at 162. The separador spaces
        /// act as column gaps inside single lines.
        /// </summary>
        private static void DatosCliente(PdfPage page, XGraphics gfx, Cliente cliente)
        {
            double y = 120;
            double separadorY = 12;
            string separador = "                    ";

            XFont font1 = new XFont("Arial", 12, XFontStyleEx.Bold);

            gfx.DrawString("Datos cliente", font1, XBrushes.Black,
                new XRect(20, y, page.Width, page.Height),
                XStringFormats.TopLeft);

            y += separadorY;
            XFont font = new XFont("Arial", 12, XFontStyleEx.Regular);

            gfx.DrawString("Matricula : " + cliente.Matricula + separador +
                "Nombre : " + cliente.Nombre, font, XBrushes.Black,
                new XRect(20, y, page.Width, page.Height),
                XStringFormats.TopLeft);

            y += 20;

            XFont font2 = new XFont("Arial", 10, XFontStyleEx.Regular);

            gfx.DrawString("Adscripción : " + cliente.Adscripcion, font2, XBrushes.Black,
                new XRect(20, y, page.Width, page.Height),
                XStringFormats.TopLeft);

            separadorY = 10;

            y += separadorY;
            string texto = "Dirección : " + cliente.Direccion + "\n";

            texto += "Código postal : " + cliente.CodigoPostal + separador
                + "  Ciudad : " + cliente.Ciudad + separador
                + "Estado : " + cliente.Estado + "\n";

            texto += "Telefono : " + cliente.Telefono + separador +
                "Correo institucional : " + cliente.Correo + separador +
                "Correo : " + cliente.CorreoExtra;

            XTextFormatter tf = new XTextFormatter(gfx);

            XRect rect = new XRect(20, y, 560, 140);
            gfx.DrawRectangle(XBrushes.White, rect);
            tf.DrawString(texto, font2, XBrushes.Black, rect, XStringFormats.TopLeft);
        }

        /// <summary>
        /// Advances the given y by 14 and then 24, draws the refunded amount right-aligned 20
        /// points from the right edge, and returns that same y.
        /// </summary>
        private static int InsertarPrecios(PdfPage page, XGraphics gfx, int linea, decimal cantidad)
        {
            int separadorY = 12;
            XFont font1 = new XFont("Arial", 12, XFontStyleEx.Regular);
            XFont font2 = new XFont("Arial", 10, XFontStyleEx.Italic);
            XFont font3 = new XFont("Arial", 8, XFontStyleEx.Regular);

            linea += separadorY + 2;

            linea += separadorY * 2;

            gfx.DrawString("Cantidad devuelta : " + cantidad.ToString("C"), font1, XBrushes.Black,
                new XRect(-20, linea, page.Width, page.Height),
                XStringFormats.TopRight);

            return linea;
        }

        /// <summary>
        /// Draws four fixed lines of text 10 apart starting at linea, then leaves an extra 10 gap.
        /// The return value is linea + 50.
        /// </summary>
        private static int InsertarNota(PdfPage page, XGraphics gfx, int linea, Captura captura)
        {
            int separadorY = 10;
            XFont font1 = new XFont("Arial", 10, XFontStyleEx.Regular);
            XFont font2 = new XFont("Arial", 12, XFontStyleEx.Regular);

            gfx.DrawString("El servicio prestado por viajes OBDATEC es únicamente con el", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY;

            gfx.DrawString("carácter de intermediario, motivo por el cual la responsabilidad", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY;

            gfx.DrawString("absoluta del cumplimiento de las condiciones de la contratación", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY;

            gfx.DrawString("corre a cargo de la operadora contratada.", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY + 10;

            return linea;
        }

        private static int InsertarPagare(PdfPage page, XGraphics gfx, string proveedor, DateTime date)
        {
            int separadorY = 12;
            XFont font1 = new XFont("Arial", 10, XFontStyleEx.Regular);
            XFont font2 = new XFont("Arial", 12, XFontStyleEx.Bold);

            int linea = 650;

            gfx.DrawString("PAGARÉ", font2, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY;

            separadorY = 10;


            gfx.DrawString("Por este pagaré me comprometo a pagar incondicionalmente a la orden de la ASOCIACIÓN CIVIL VIAJEROS ", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY;

            gfx.DrawString("UNIDOS (viajes obdatec) como intermedario con la operadora " + proveedor + " la cantidad restante sujeta a cambio", font1, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += separadorY;

            gfx.DrawString("hasta pago total del servicio adquirido. El día " + date.Day.ToString() + " del mes de " + date.ToString("MMMM") + " del año " + date.Year.ToString(), font1, XBrushes.Black,
               new XRect(20, linea, page.Width, page.Height),
               XStringFormats.TopLeft);

            linea += separadorY;

            gfx.DrawString("Firma: ________________________________________", font2, XBrushes.Black,
                new XRect(-20, linea + 50, page.Width, page.Height),
                XStringFormats.TopRight);

            return linea;
        }

        private static void InsertarFirma(PdfPage page, XGraphics gfx)
        {
            XFont font1 = new XFont("Arial", 12, XFontStyleEx.Regular);

            gfx.DrawString("Recibo documento correcto quedando en total acuerdo con la cancelación", font1, XBrushes.Black,
                new XRect(-20, -100, page.Width, page.Height),
                XStringFormats.BottomRight);

            gfx.DrawString("Firma: ________________________________________", font1, XBrushes.Black,
                new XRect(-20, -30, page.Width, page.Height),
                XStringFormats.BottomRight);
        }

        /// <summary>
        /// Bottom-left, 40 points in from the left edge and 40 above the bottom, naming the capture
        /// passed in.
        /// </summary>
        private static void InsertarModificacion(PdfPage page, XGraphics gfx, string dsViejo)
        {
            XFont font1 = new XFont("Arial", 10, XFontStyleEx.Regular);

            gfx.DrawString("Modificación de la captura " + dsViejo, font1, XBrushes.Black,
                new XRect(40, -40, page.Width, page.Height),
                XStringFormats.BottomLeft);
        }
    }
}
