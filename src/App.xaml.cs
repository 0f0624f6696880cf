using System.Windows;

namespace Lorleza
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs at startup, before any window can export a PDF.
        /// </summary>
        public App()
        {
            // PDFsharp 6 finds Arial, which the vouchers are printed with, only when told to use the Windows fonts.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
    }
}
