using System.Windows;
using System.Windows.Controls;


namespace Lorleza
{
    /// <summary>
    /// Lógica de interacción para PopUp.xaml
    /// </summary>
    public partial class PopUp : Window
    {
        Page initPage;
        public PopUp(Page initPage)
        {
            InitializeComponent();
            this.initPage = initPage;

            //Agranda la ventana si es menú de configuración (MinWidth se asigna después del constructor)
            Loaded += (s, e) => { if (MinWidth > 1000) frame.MinWidth = 1292; };

            this.Title = initPage.Title; //El titulo de la ventana es el mismo que el de la página creada

            this.frame.NavigationService.Navigate(initPage);  //abre la página solicitada 
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only these page titles ask for confirmation; SetInitPage renames the title so a page
            // can close without the prompt.
            if (initPage.Title == "Nueva Captura" || initPage.Title == "Nueva Tarifa" || initPage.Title == "Nuevo Proveedor")
            {
                //Confirmar que desea cerrar la ventana
                if (MessageBox.Show("¿Desea salir sin guardar?", "Atención",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    e.Cancel = true;
            }
        }

        public void SetInitPage()
        {
            // Changes only the page title, which skips the exit prompt; the window title stays as
            // set in the constructor.
            initPage.Title = "CanClose";
        }
    }
}
