/*
 * Shows a capture's client, concept and amounts on a WPF page, stores the capture when Confirmar
 * is clicked, and draws a one-page Letter PDF voucher for it with PdfSharp into temp.pdf in the
 * working directory. BtnConfirmar_Click picks one of three paths: store a new capture under a
 * fresh folio, re-save an edited one, or record a new payment. It then fills in the seller name
 * and calls CrearDocumento. CrearDocumento lays out the logo, titles, folio, client data, service
 * table, amounts, notes and a signature or promissory block, mostly at fixed vertical positions.
 * The captura field is the shared state: ActualizarCaptura replaces it, and the labels, the saving
 * calls and the PDF all read it. BtnGuardar_Click copies the last temp.pdf, so Guardar is offered
 * only after a successful Confirmar, and BtnFinalizar_Click closes the enclosing popup.
 */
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

namespace Lorleza.capturas.nueva
{
    /// <summary>
    /// Lógica de interacción para Validacion.xaml
    /// </summary>
    public partial class Validacion : Page
    {
        /// <summary>
        /// The capture shown, saved and printed; BtnConfirmar_Click writes Id, Fecha and Vendedor
        /// into it before the voucher is drawn.
        /// </summary>
        private Captura captura = new Captura();
        /// <summary>
        /// Folio of the last Confirmar: a fresh id for a new capture, otherwise the capture's own
        /// Id; it is shown in lbFolio and named in the error message once the capture is stored.
        /// </summary>
        private string ds;
        /// <summary>
        /// True when editing an existing capture; that branch re-saves it under its own Id.
        /// </summary>
        private bool modoEditar;
        /// <summary>
        /// Folio given to the two-argument constructor; only the new-capture branch passes it on to
        /// GuardarCaptura, and it stays null after the parameterless constructor.
        /// </summary>
        private string dsViejo;
        /// <summary>
        /// True when the page records a further payment on an existing capture instead of saving
        /// the capture itself.
        /// </summary>
        private bool nuevoPago;

        /// <summary>
        /// Used for a brand-new capture: both flags stay false, so Confirmar takes the new-folio
        /// branch.
        /// </summary>
        public Validacion()
        {
            InitializeComponent();
            // Only Confirmar starts visible; Guardar and Finalizar are shown after a successful
            // Confirmar.
            btnGuardar.Visibility = Visibility.Hidden;
            btnFinalizar.Visibility = Visibility.Hidden;
            modoEditar = false;
        }
        /// <summary>
        /// pagoFinal picks the mode: true gives payment mode and false gives edit mode, so the two
        /// flags are never both true here.
        /// </summary>
        public Validacion(string antiguo, bool pagoFinal)
        {
            InitializeComponent();
            btnGuardar.Visibility = Visibility.Hidden;
            btnFinalizar.Visibility = Visibility.Hidden;
            modoEditar = !pagoFinal;
            dsViejo = antiguo;
            nuevoPago = pagoFinal;
        }
        public void ActualizarCaptura(Captura captura, bool isImprimir = false)
        {
            this.captura = captura;

            // When isImprimir is true only the capture is replaced; the labels and buttons keep
            // their current state, so the caller is expected to print.
            if (!isImprimir)
            {
                ActualizarLabels();
                btnGuardar.Visibility = Visibility.Hidden;
                btnFinalizar.Visibility = Visibility.Hidden;
                // A replaced capture has not been stored yet, so Confirmar is offered again and
                // the buttons tied to an earlier voucher are hidden.
                btnConfirmar.Visibility = Visibility.Visible;
            }
        }

        private void ActualizarLabels()
        {
            string nombreCompleto = captura.Cliente.Nombre;
            lbCliente.Content = captura.Cliente.Matricula + " - " + nombreCompleto;
            lbConcepto.Text = captura.Compra.Concepto;
            lbSubtotal.Content = "Subtotal : " + captura.Compra.Subtotal.ToString("C");
            // Taxes are not read from the data but derived as Total minus Subtotal: Subtotal
            // 100.00 and Total 116.00 show 16.00, in the current culture's currency format.
            lbImpuesto.Content = "Impuestos : " + (captura.Compra.Total - captura.Compra.Subtotal).ToString("C");
            lbTotal.Content = "Total : " + captura.Compra.Total.ToString("C");
            lbPagado.Content = "Pagado : " + captura.Poliza.CantidadPagada.ToString("C");
            lbRestante.Content = "Saldo restante : " + captura.Poliza.CantidadRestante.ToString("C");
            // Only a capture with Anticipo shows a payment deadline; otherwise the label is
            // cleared so a deadline from an earlier capture does not stay on screen.
            if(captura.Poliza.Anticipo)
                lbLiquida.Content = "Fecha limite de pago : " + captura.Poliza.FechaLimite.ToString("dd/MM/yyyy");
            else
                lbLiquida.Content = "";
        }
        /// <summary>
        /// Builds the voucher from captura in drawing order and writes it to temp.pdf. Later
        /// drawings paint over earlier ones, which is why the cancelled stamp comes last. Cliente,
        /// Compra, Compra.Proveedor and Poliza are all dereferenced, so each must be set.
        /// </summary>
        public void CrearDocumento()
        {
            List<string> titulos = ObtenerDatos.ObtenerTitulos();
            // Titles are centred in a box shifted 20 points left and start 20 points from the top,
            // one every 12 points: three titles land at y 20, 32 and 44.
            double posX = -20;
            double posY = 20;
            double interlineado = 12;
            int linea;

            // Create a new PDF document
            PdfDocument document = new PdfDocument();
            document.Info.Title = captura.Id + " " + captura.Cliente.Nombre;

            // Create an empty page
            PdfPage page = document.AddPage();
            // Letter size fixes the page box that the positions below are measured in.
            page.Size = PageSize.Letter;

            // Get an XGraphics object for drawing
            XGraphics gfx = XGraphics.FromPdfPage(page);

            //Insertar Logo
            InsertarLogo(gfx);

            //Insertar Titulos
            for (int i = 0; i < titulos.Count; i++)
            {
                InsertarTitulo(posX, posY, page, gfx, titulos[i]);
                posY += interlineado;
            }

            //Insertar Folio derecha
            if (captura.Fecha == DateTime.MinValue)
                InsertarFolio(-20, 22, page, gfx, captura.Id);
            else
                InsertarFolio(-20, 22, page, gfx, captura.Id, captura.Fecha);

            //Datos cliente
            DatosCliente(page, gfx, captura.Cliente);

            //Contenido de compra
            InsertarTabla(page, gfx, captura.Compra);

            //Precios y pagos
            linea = 520;
            InsertarPrecios(page, gfx, linea, captura.Compra, captura.Poliza);

            //Nota de intermediario
            InsertarNota(page, gfx, linea, captura);

            //Firma
            if (captura.Poliza.Anticipo)
                linea = InsertarPagare(page, gfx, captura.Compra.Proveedor.Nombre , captura.Poliza.FechaLimite);
            else
                InsertarFirma(page, gfx);

            //Si se cancela
            if (captura.Cancelada)
                InsertarCancelado(gfx);

            // Save the document...
            try
            {
                // Any earlier temp.pdf is removed first; a failed delete (for example the file
                // held open by a viewer) is ignored and the save below then reports the error and
                // rethrows it, so the caller does not open or copy the earlier voucher.
                File.Delete("temp.pdf");
            }
            catch
            {

            }
        
            try
            {
                document.Save("temp.pdf");
            }
            catch
            {
                MessageBox.Show("Error al guardar el documento.");
                throw;
            }
        }
        /// <summary>
        /// Draws the service details from y 220 down. The concrete purchase class is chosen from
        /// Proveedor.Tipo: Hotel needs a CompraHotel, Autobuses and Aerolinea a CompraPasaje,
        /// Operadora and Magnicharter a CompraOpera. A mismatched object makes the cast throw
        /// InvalidCastException. Any other Tipo gets only the header lines, the column headings and
        /// the comments.
        /// </summary>
        private static void InsertarTabla(PdfPage page, XGraphics gfx, classes.compras.Compra compra)
        {
            XFont fontTitulo = new XFont("Arial", 10, XFontStyleEx.Bold);
            XFont fontPlano = new XFont("Arial", 10, XFontStyleEx.Regular);
            XFont fontSubtitulo = new XFont("Arial", 8, XFontStyleEx.Bold);
            XFont fontNormal = new XFont("Arial", 8, XFontStyleEx.Regular);
            int linea = 220;
            int interlineado = 12;

            //Titulo contenido
            gfx.DrawString("Detalles del servicio: ", fontTitulo, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += interlineado;

            //TipoProveedo
            gfx.DrawString("Tipo : " + compra.Proveedor.Tipo + " - Nombre : " + compra.Proveedor.Nombre, fontPlano, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            // After the provider line one blank row is left and the spacing narrows to 10: the
            // header rows sit at 220 and 232, and the next content starts at 256.
            linea += interlineado * 2;
            interlineado = 10;

            // Hotel purchases add the reservation holder above the column headings, which pushes
            // the headings from 256 to 276.
            if (compra.Proveedor.Tipo == "Hotel")
            {
                //Reservacion a nombre de:
                gfx.DrawString("Reservación a nombre de: ", fontSubtitulo, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);

                linea += interlineado;

                gfx.DrawString(((classes.compras.CompraHotel)compra).Reservacion, fontNormal, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);

                linea += interlineado;
            }

            //Titulos
            gfx.DrawString(compra.GetTablasDetalles(), fontSubtitulo, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += interlineado;

            //Fechas salidas
            if (compra.Proveedor.Tipo == "Autobuses" || compra.Proveedor.Tipo == "Aerolinea")
            {
                // One row per passenger: name, type, origin, destination, departure and return at
                // x 20, 220, 270, 312, 352 and 411.
                foreach (Pasajero item in ((classes.compras.CompraPasaje)compra).Pasajeros)
                {
                    gfx.DrawString(item.Nombre, fontNormal, XBrushes.Black,
                        new XRect(20, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);

                    gfx.DrawString(item.Tipo, fontNormal, XBrushes.Black,
                        new XRect(220, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);

                    gfx.DrawString(item.Origen, fontNormal, XBrushes.Black,
                        new XRect(270, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);

                    gfx.DrawString(item.Destino, fontNormal, XBrushes.Black,
                        new XRect(312, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);

                    gfx.DrawString(item.Salida, fontNormal, XBrushes.Black,
                        new XRect(352, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);
                    // A failure while drawing the return date is swallowed, so the row still gets
                    // its seat and amount and the return column stays empty.
                    try
                    {
                        gfx.DrawString(item.Regreso, fontNormal, XBrushes.Black,
                            new XRect(411, linea, page.Width, page.Height),
                            XStringFormats.TopLeft);
                    }
                    catch
                    {

                    }

                    // Bus tickets have a seat column, so the amount moves right to x 505; other
                    // tickets print it at x 468. A seat still holding the text "Asiento" counts as
                    // unset and is not printed.
                    if (((classes.compras.CompraPasaje)compra).IsAutobus)
                    {
                        if (item.Asiento != "Asiento")
                            gfx.DrawString(item.Asiento, fontNormal, XBrushes.Black,
                               new XRect(473, linea, page.Width, page.Height),
                               XStringFormats.TopLeft);

                        gfx.DrawString(item.Cantidad.ToString("C"), fontNormal, XBrushes.Black,
                          new XRect(505, linea, page.Width, page.Height),
                          XStringFormats.TopLeft);
                    }
                    else
                    {
                        gfx.DrawString(item.Cantidad.ToString("C"), fontNormal, XBrushes.Black,
                          new XRect(468, linea, page.Width, page.Height),
                          XStringFormats.TopLeft);
                    }

                    linea += interlineado;
                }
            }

            if(compra.Proveedor.Tipo == "Hotel")
            {
                // One row per rate: room, date, nights, then the PEX, MNR and JNR counts at x 375,
                // 400 and 425, and the rate total at x 480.
                foreach (Tarifa tarifa in ((classes.compras.CompraHotel)compra).Tarifas)
                {
                    gfx.DrawString(tarifa.Habitacion, fontNormal, XBrushes.Black,
                          new XRect(20, linea, page.Width, page.Height),
                          XStringFormats.TopLeft);

                    gfx.DrawString(tarifa.Fecha, fontNormal, XBrushes.Black,
                      new XRect(200, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);

                    gfx.DrawString(tarifa.Noches.ToString(), fontNormal, XBrushes.Black,
                      new XRect(330, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);

                    gfx.DrawString(tarifa.PEX.ToString(), fontNormal, XBrushes.Black,
                      new XRect(375, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);

                    gfx.DrawString(tarifa.MNR.ToString(), fontNormal, XBrushes.Black,
                      new XRect(400, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);

                    gfx.DrawString(tarifa.JNR.ToString(), fontNormal, XBrushes.Black,
                      new XRect(425, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);

                    gfx.DrawString(tarifa.Total.ToString("c"), fontNormal, XBrushes.Black,
                      new XRect(480, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);

                    linea += interlineado;
                }

                //Servicios extra
                if(((classes.compras.CompraHotel)compra).Extras.Count > 0)
                {
                    linea += interlineado * 2;
                    gfx.DrawString("Servicios extra:", fontSubtitulo, XBrushes.Black,
                      new XRect(20, linea, page.Width, page.Height),
                      XStringFormats.TopLeft);
                    linea += interlineado;

                    gfx.DrawString(((classes.compras.CompraHotel)compra).ServiciosTitulos(), fontSubtitulo, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
                    linea += interlineado;

                    string extras = ((classes.compras.CompraHotel)compra).ServicioDatos();
                    string[] lineas = extras.Split('\n');

                    linea = ImprimirLineas(page, gfx, linea, lineas);
                }
            }

            // Operadora and Magnicharter purchases print their Nombre; only Operadora goes on to
            // the item table.
            if(compra.Proveedor.Tipo == "Operadora" || compra.Proveedor.Tipo == "Magnicharter")
            {
                gfx.DrawString(((classes.compras.CompraOpera)compra).Nombre, fontNormal, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
                linea += interlineado;
            }

            if(compra.Proveedor.Tipo == "Operadora" && ((classes.compras.CompraOpera)compra).HasItems())
            {
                gfx.DrawString(((classes.compras.CompraOpera)compra).GetTablaDetalles(), fontNormal, XBrushes.Black,
                   new XRect(20, linea, page.Width, page.Height),
                   XStringFormats.TopLeft);
                linea += interlineado;

                // Sums the item totals so that the part of Subtotal they do not cover can be shown
                // as a base fare.
                decimal itemsCantidad = 0;
                foreach(var item in ((classes.compras.CompraOpera)compra).ListaItems)
                {
                    gfx.DrawString(item.Nombre, fontNormal, XBrushes.Black,
                        new XRect(20, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);
                    gfx.DrawString(item.Precio.ToString("C"), fontNormal, XBrushes.Black,
                        new XRect(95, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);
                    gfx.DrawString(item.Cantidad.ToString(), fontNormal, XBrushes.Black,
                        new XRect(164, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);
                    gfx.DrawString(item.Total.ToString("C"), fontNormal, XBrushes.Black,
                        new XRect(212, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);

                    linea += interlineado;
                    itemsCantidad += item.Total;
                }

                // The base fare appears only when positive: Subtotal 1,500 with items totalling
                // 1,200 prints 300. The row advance after this block runs either way, so there is
                // a blank row when no base fare is shown.
                if(compra.Subtotal > itemsCantidad)
                {
                    gfx.DrawString("Tarifa base", fontNormal, XBrushes.Black,
                        new XRect(20, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);
                    gfx.DrawString((compra.Subtotal - itemsCantidad).ToString("C"), fontNormal, XBrushes.Black,
                        new XRect(212, linea, page.Width, page.Height),
                        XStringFormats.TopLeft);
                }
                linea += interlineado;
            }

            //Comentarios
            linea += interlineado;
            gfx.DrawString("Observaciones:", fontTitulo, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += interlineado;

            // XTextFormatter wraps the comments inside the 560 by 200 box, which is first filled
            // white; gfx.DrawString would keep them on one line.
            XTextFormatter tf = new XTextFormatter(gfx);
            XRect rect = new XRect(20, linea, 560, 200);
            gfx.DrawRectangle(XBrushes.White, rect);
            tf.DrawString(compra.Comentarios, fontNormal, XBrushes.Black,
                        rect, XStringFormats.TopLeft);
        }
        /// <summary>
        /// Draws each string on its own row at x 20, 10 points apart, and returns the y just below
        /// the last one; an empty array returns lineaActual unchanged.
        /// </summary>
        private static int ImprimirLineas (PdfPage page, XGraphics gfx , int lineaActual, string[] texto)
        {
            int linea = lineaActual;
            int interlineado = 10;
            XFont fontNormal = new XFont("Arial", 8, XFontStyleEx.Regular);

            foreach (string item in texto)
            {
                gfx.DrawString(item, fontNormal, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
                linea += interlineado;
            }

            return linea;
        }
        /// <summary>
        /// Draws one string at the given column and returns the y for the next row, 10 points
        /// lower. InsertarNota uses this to lay out payment details in several columns.
        /// </summary>
        private static int ImprimirLinea(PdfPage page, XGraphics gfx, int linea, int columna, string texto)
        {
            XFont fontNormal = new XFont("Arial", 8, XFontStyleEx.Regular);
            int interlineado = 10;
            gfx.DrawString(texto, fontNormal, XBrushes.Black,
                    new XRect(columna, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            return linea + interlineado;
        }

        /// <summary>
        /// Draws the logo, read from a path relative to the working directory, as a 64-point square
        /// at (40, 20). A missing or unreadable file is ignored, so the voucher is still built
        /// without it.
        /// </summary>
        private static void InsertarLogo(XGraphics gfx)
        {
            XImage image;

            try
            {
                image = XImage.FromFile("img/logo-OBNEREX.png");
                gfx.DrawImage(image, 40, 20, 64, 64);
            }
            catch
            {

            }
            
        }
        /// <summary>
        /// Stamps the cancellation image at (400, 80), sized 200 by 137, over the upper right. It
        /// is drawn after everything else so it covers the content beneath, and a missing image is
        /// ignored.
        /// </summary>
        private static void InsertarCancelado (XGraphics gfx)
        {
            XImage image;

            try
            {
                image = XImage.FromFile("img/cancelado.png");
                gfx.DrawImage(image, 400, 80, 200, 137);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Centres the text in a page-sized box that starts at x, so with x -20 the centre sits 20
        /// points left of the page middle.
        /// </summary>
        private static void InsertarTitulo(double x, double y, PdfPage page, XGraphics gfx, string texto)
        {
            XFont font = new XFont("Arial", 12, XFontStyleEx.Bold);
            gfx.DrawString(texto, font, XBrushes.Black,
                        new XRect(x, y, page.Width, page.Height),
                        XStringFormats.TopCenter);
        }
        /// <summary>
        /// Prints the folio right-aligned 20 points from the right edge, then today's date 30
        /// points lower and a farewell 70 points lower. Used when the capture has no stored date.
        /// </summary>
        private static void InsertarFolio(double x, double y, PdfPage page, XGraphics gfx, string texto)
        {
            XFont fontFolio = new XFont("Arial", 18, XFontStyleEx.Bold);
            XFont fontFecha = new XFont("Arial", 12, XFontStyleEx.Regular);
            XFont fontMensaje = new XFont("Arial", 10, XFontStyleEx.Bold);

            gfx.DrawString(texto, fontFolio, XBrushes.Black,
                        new XRect(x, y, page.Width, page.Height),
                        XStringFormats.TopRight);

            gfx.DrawString("Fecha: " + DateTime.Now.ToString("d MMMM yyyy"), fontFecha, XBrushes.Black,
                        new XRect(x, y + 30, page.Width, page.Height),
                        XStringFormats.TopRight);
            gfx.DrawString("¡Le deseamos un feliz viaje!", fontMensaje, XBrushes.Black,
                        new XRect(x, y + 70, page.Width, page.Height),
                        XStringFormats.TopRight);
        }
        /// <summary>
        /// Same layout as the other overload, but the date line shows fechaCaptura; the month name
        /// follows the current culture.
        /// </summary>
        private static void InsertarFolio(double x, double y, PdfPage page, XGraphics gfx, string texto, DateTime fechaCaptura)
        {
            XFont fontFolio = new XFont("Arial", 18, XFontStyleEx.Bold);
            XFont fontFecha = new XFont("Arial", 12, XFontStyleEx.Regular);
            XFont fontMensaje = new XFont("Arial", 10, XFontStyleEx.Bold);

            gfx.DrawString(texto, fontFolio, XBrushes.Black,
                        new XRect(x, y, page.Width, page.Height),
                        XStringFormats.TopRight);

            gfx.DrawString("Fecha: " + fechaCaptura.ToString("d MMMM yyyy"), fontFecha, XBrushes.Black,
                        new XRect(x, y + 30, page.Width, page.Height),
                        XStringFormats.TopRight);
            gfx.DrawString("¡Le deseamos un feliz viaje!", fontMensaje, XBrushes.Black,
                        new XRect(x, y + 70, page.Width, page.Height),
                        XStringFormats.TopRight);
        }

        /// <summary>
        /// Draws the client block from y 120. It puts the heading first, then Matricula at y 132
        /// beside the name, which wraps in a 460-wide box from x 120. Adscripción follows 20 points
        /// lower at 152, and address and contact data go in a wrapped white 560 by 140 box from
        /// 162.
        /// </summary>
        private static void DatosCliente(PdfPage page, XGraphics gfx, Cliente cliente)
        {
            double linea = 120;
            //Datos cliente
            double interlineado = 12;
            // Fixed runs of spaces put two or three fields on one line of the wrapped text; the
            // gap is not a column, so it shifts with the length of each value.
            string espacios = "                    ";
            XFont titulo = new XFont("Arial", 12, XFontStyleEx.Bold);
            XFont normal = new XFont("Arial", 10, XFontStyleEx.Regular);

            gfx.DrawString("Datos cliente", titulo, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            linea += interlineado;
            gfx.DrawString("Matricula : " + cliente.Matricula, normal, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            XTextFormatter tf = new XTextFormatter(gfx);
            XRect rect = new XRect(120, linea, 460, 40);
            tf.DrawString("Nombre :" + cliente.Nombre, normal, XBrushes.Black, rect, XStringFormats.TopLeft);
            linea += interlineado + 8; ;
            gfx.DrawString("Adscripción : " + cliente.Adscripcion, normal, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);

            //Datos extra
            interlineado = 10;
            linea += interlineado;
            string datos = "Dirección : " + cliente.Direccion + "\n";
            datos += "Código postal : " + cliente.CodigoPostal + espacios + "  Ciudad : " + cliente.Ciudad + espacios
                + "Estado : " + cliente.Estado + "\n";
            datos += "Telefono : " + cliente.Telefono + espacios + "Celular : " + cliente.Celular + "\n";
            datos += "Correo institucional : " + cliente.Correo + espacios + "Correo : " + cliente.CorreoExtra;

            XTextFormatter txt = new XTextFormatter(gfx);
            XRect rec = new XRect(20, linea, 560, 140);
            gfx.DrawRectangle(XBrushes.White, rec);
            txt.DrawString(datos, normal, XBrushes.Black, rec, XStringFormats.TopLeft);
        }

        /// <summary>
        /// Prints the amount column right-aligned 20 points from the right edge. From 520 the rows
        /// fall at 520, 530, 544, 556, 580, 592, 604, 616 and 628, plus 640 and 652 with Anticipo.
        /// It returns 640 without Anticipo and 652 with it.
        /// </summary>
        private static int InsertarPrecios(PdfPage page, XGraphics gfx, int linea, classes.compras.Compra compra, PolizaPago poliza)
        {
            int interlineado = 12;
            XFont subtitulo = new XFont("Arial", 12, XFontStyleEx.Regular);
            XFont multa = new XFont("Arial", 10, XFontStyleEx.Italic);
            XFont normal = new XFont("Arial", 8, XFontStyleEx.Regular);

            gfx.DrawString("Servicio no cancelable ni reembolsable", multa, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += 10;
            gfx.DrawString("cambios sujetos a restricciones y cargos.", multa, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += 14;
            gfx.DrawString("Subtotal : " + compra.Subtotal.ToString("C"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado;
            gfx.DrawString("Impuestos : " + (compra.Total - compra.Subtotal).ToString("C"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado + interlineado;
            gfx.DrawString("Total : " + compra.Total.ToString("C"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado;
            gfx.DrawString("--------------------------", subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado;

            // The earlier debt is the balance before the latest payment. With Total 1,000 and 600
            // paid in all, 200 of it last, this shows 1,000 - (600 - 200) = 600, then Cantidad
            // pagada shows 200.
            gfx.DrawString("Adeudo anterior : " + (compra.Total - (poliza.TotalPagado() - poliza.UltimoPago())).ToString("C"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado;

            gfx.DrawString("Cantidad pagada : " + poliza.UltimoPago().ToString("C"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado;

            gfx.DrawString("Restante a pagar * : " + poliza.CantidadRestante.ToString("C"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            linea += interlineado;

            // Only an advance payment shows the deadline and the footnote for the asterisk on the
            // remaining amount.
            if (poliza.Anticipo)
            {
                gfx.DrawString("Fecha limite de pago : " + poliza.FechaLimite.ToString("d MMMM yyyy"), subtitulo, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
                linea += interlineado;
                gfx.DrawString("(*) Cantidad de pago sujeto a cambios", normal, XBrushes.Black,
                    new XRect(-20, linea, page.Width, page.Height),
                    XStringFormats.TopRight);
            }

            return linea;
        }

        /// <summary>
        /// Writes the fixed intermediary disclaimer as four 10-point rows, then the seller and the
        /// payment details. From 520 the disclaimer fills 520 to 550, the seller sits at 570, the
        /// heading at 582 and the details start at 594.
        /// </summary>
        private static int InsertarNota(PdfPage page, XGraphics gfx, int linea, Captura captura)
        {
            int interlineado = 10;
            XFont multa = new XFont("Arial", 10, XFontStyleEx.Regular);
            XFont titulo = new XFont("Arial", 12, XFontStyleEx.Regular);
            //Nota de intermediario
            gfx.DrawString("El servicio prestado por viajes OBDATEC es únicamente con el", multa, XBrushes.Black,
                   new XRect(20, linea, page.Width, page.Height),
                   XStringFormats.TopLeft);
            linea += interlineado;
            gfx.DrawString("carácter de intermediario, motivo por el cual la responsabilidad", multa, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            linea += interlineado;
            gfx.DrawString("absoluta del cumplimiento de las condiciones de la contratación", multa, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            linea += interlineado;
            gfx.DrawString("corre a cargo de la operadora contratada.", multa, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);

            //Detalles de pago
            linea += 20;
            gfx.DrawString("Vendedor: " + captura.Vendedor, titulo, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            linea += interlineado+2;
            gfx.DrawString("Detalles de pago:", titulo, XBrushes.Black,
                    new XRect(20, linea, page.Width, page.Height),
                    XStringFormats.TopLeft);
            linea += interlineado + 2;

            string detalles = captura.Poliza.ImprimirPago();
            string[] lineas = detalles.Split('\n');

            // Detail lines flow into columns 150 points apart: indexes 0 to 5 at x 20, 6 to 11 at
            // x 170, and the rest at x 320, with each column restarting at lineaInicial. With 14
            // lines the third column holds two rows. The returned y is below the last row of the
            // last column used.
            int columna = 20;
            int lineaInicial = linea;
            for (int i = 0; i < lineas.Length; i++)
            {
                if(i > 5 && columna == 20)
                {
                    columna = 170;
                    linea = lineaInicial;
                }
                if(i > 11 && columna == 170)
                {
                    columna = 320;
                    linea = lineaInicial;
                }
                linea = ImprimirLinea(page, gfx, linea, columna, lineas[i]);
            }
            return linea;
        }

        /// <summary>
        /// Draws the promissory note at fixed y 660, with the provider and deadline written into
        /// wrapped text in a white 560 by 140 box from 672. The signature line goes right-aligned
        /// 90 points lower, at 762, and the method returns 672.
        /// </summary>
        private static int InsertarPagare(PdfPage page, XGraphics gfx, string proveedor, DateTime date)
        {
            int interlineado = 12;
            XFont multa = new XFont("Arial", 10, XFontStyleEx.Regular);
            XFont titulo = new XFont("Arial", 12, XFontStyleEx.Bold);
            int linea = 660;

            gfx.DrawString("PAGARÉ", titulo, XBrushes.Black,
                new XRect(20, linea, page.Width, page.Height),
                XStringFormats.TopLeft);
            linea += interlineado;

            string text = "Por este pagaré me comprometo a pagar incondicionalmente a la orden de la ASOCIACIÓN EJEMPLO ";
            text += "VIAJEROS UNIDOS (viajes obdatec) como intermedario con la operadora "+proveedor+ " la cantidad restante sujeta a cambio ";
            // The deadline is spelled out as day number, month name in the current culture, and
            // year.
            text += "hasta pago total del servicio adquirido. El día " + date.Day.ToString() + " del mes de " + 
                date.ToString("MMMM") + " del año " + date.Year.ToString() + ".";

            XTextFormatter tf = new XTextFormatter(gfx);
            XRect rect = new XRect(20, linea, 560, 140);
            gfx.DrawRectangle(XBrushes.White, rect);
            tf.DrawString(text, multa, XBrushes.Black, rect, XStringFormats.TopLeft);

            gfx.DrawString("Firma: ________________________________________", titulo, XBrushes.Black,
                new XRect(-20, linea + 90, page.Width, page.Height), XStringFormats.TopRight);

            return linea;

        }

        /// <summary>
        /// Places the acceptance text and the signature line near the bottom right. The boxes are
        /// page-sized but shifted up, so BottomRight puts them 100 and 30 points above the bottom
        /// edge and 20 points in from the right.
        /// </summary>
        private static void InsertarFirma(PdfPage page, XGraphics gfx)
        {
            XFont multa = new XFont("Arial", 12, XFontStyleEx.Regular);
            gfx.DrawString("Recibo documento correcto quedando en total acuerdo con la reserva solicitada.", multa, XBrushes.Black,
                new XRect(-20, -100, page.Width, page.Height),
                XStringFormats.BottomRight);

            gfx.DrawString("Firma: ________________________________________", multa, XBrushes.Black,
                new XRect(-20, -30, page.Width, page.Height),
                XStringFormats.BottomRight);
        }
        private static void InsertarModificacion(PdfPage page, XGraphics gfx, string dsViejo)
        {
            XFont normal = new XFont("Arial", 10, XFontStyleEx.Regular);
            gfx.DrawString("Modificación de la captura " + dsViejo, normal, XBrushes.Black,
                new XRect(40, -40, page.Width, page.Height),
                XStringFormats.BottomLeft);
        }
        /// <summary>
        /// Copies the temp.pdf written by the last CrearDocumento to the chosen path, overwriting
        /// an existing file; cancelling the dialog does nothing, and a failed copy only shows a
        /// message.
        /// </summary>
        private void BtnGuardar_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Archivo PDF (*.pdf) | *.pdf";
            dialog.DefaultExt = "pdf";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    File.Copy("temp.pdf", dialog.FileName, true);
                }
                catch
                {
                    MessageBox.Show("Error al guardar el documento.");
                }
            }
        }
        /// <summary>
        /// Stores the capture, builds and opens its voucher, then swaps Confirmar for Guardar and
        /// Finalizar. With neither flag set it takes a new folio, modoEditar re-saves under
        /// captura.Id, and nuevoPago records the payment on captura.Poliza.Id. Any error ends in a
        /// message, which names the folio when the capture was already stored.
        /// </summary>
        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            // Set once the capture is stored, so a later failure does not offer Confirmar again.
            bool guardada = false;
            try
            {
                // Disabled first so a second click cannot save the capture twice while the work
                // runs; it is re-enabled only when storing fails, since success hides the button.
                btnConfirmar.IsEnabled = false;
                if (nuevoPago == false && modoEditar == false)
                {
                    // A fresh folio is taken before saving and written into the capture, so the
                    // stored data and the voucher both carry it.
                    ds = ObtenerDatos.ObtenerId();
                    captura.Id = ds;
                    try
                    {
                        GuardarDatos.GuardarCaptura(ds, captura, modoEditar, dsViejo);
                        guardada = true;
                        lbFolio.Content = ds;

                        // Vendedor is replaced by the user name looked up from its current value,
                        // before the voucher prints it.
                        captura.Vendedor = ObtenerDatos.ObtenerNombreUsuario(captura.Vendedor);

                        CrearDocumento();
                        // Opens the voucher by its full path in the working directory, the same
                        // place CrearDocumento wrote it under a relative name.
                        Process.Start(Directory.GetCurrentDirectory() + "/temp.pdf");
                    }
                    catch (Exception ex)
                    {
                        // If saving, naming the seller or building the PDF fails, the folio taken
                        // by ObtenerId is handed back before the error is rethrown, unless a
                        // capture is already stored under it (_decrementoId checks). The rethrow
                        // resets the stack trace; the outer handler shows ex.ToString(), so the
                        // trace seen there starts here.
                        ObtenerDatos.DecrementoId();
                        throw ex;
                    }
                }
                else
                {
                    ds = captura.Id;
                    captura.Id = ds;
                    if(modoEditar)
                        GuardarDatos.GuardarCaptura(ds, captura, modoEditar, ds);
                    else
                        GuardarDatos.NuevoPago(captura, captura.Poliza.Id, true, false);
                    guardada = true;
                    lbFolio.Content = ds;

                    // The stored capture date is read back for the voucher header. If the lookup
                    // fails Fecha keeps its value, and an unset Fecha prints today's date.
                    try
                    {
                        captura.Fecha = ObtenerDatos.obtenerFechaCaptura(ds);
                    }
                    catch
                    {

                    }

                    captura.Vendedor = ObtenerDatos.ObtenerNombreUsuario(captura.Vendedor);

                    CrearDocumento();
                    Process.Start(Directory.GetCurrentDirectory() + "/temp.pdf");
                }
                
                // These parent lookups run after the PDF is opened; if either throws, the outer
                // handler reports the error and keeps Confirmar disabled, since the data was
                // already stored.
                GetParents.GetParent<Lorleza.PopUp>(this).SetInitPage();
                GetParents.GetParent<NuevaCaptura>(this).DesabilitarAtras();
                // Guardar needs the temp.pdf just written, so it is shown together with Finalizar
                // only after the voucher exists.
                btnGuardar.Visibility = Visibility.Visible;
                btnFinalizar.Visibility = Visibility.Visible;
                btnConfirmar.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                btnConfirmar.IsEnabled = !guardada;
                MessageBox.Show((guardada ? "La captura " + ds + " se guardó, pero ocurrió un error después de guardarla" : "Error al guardar la captura") + ", informacion adicional: \n" + ex.ToString());
            }
        }
        private void BtnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup that hosts this page, found through GetParents.
            GetParents.GetParent<Lorleza.PopUp>(this).Close();
        }
    }
}
