using System.Windows;

namespace Lorleza
{
    public partial class App : Application
    {
    }
}
