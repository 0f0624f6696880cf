// Test double of WPF's MessageBox (tests only): the data-layer classes tell the user things
// through MessageBox.Show, and a test reads here what the user would have seen.
using System.Collections.Generic;

namespace System.Windows
{
    public static class MessageBox
    {
        public static List<string> Mensajes { get; } = new List<string>();

        public static void Show(string texto) => Mensajes.Add(texto);
    }
}

namespace System.Windows.Controls { }
