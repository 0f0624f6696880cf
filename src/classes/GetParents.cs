/*
 * Walks up the WPF visual tree from a control to its nearest ancestor of a requested type, such as
 * the window that hosts it.
 */
using System.Windows;
using System.Windows.Media;

namespace Lorleza.classes
{
    // Clase para obtener la ventana en las que se encuntran los UC
    class GetParents
    {
        public static T GetParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // Reaching the root of the tree without finding a match returns null.
            if (parentObject == null)
            {
                return null;
            }

            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return GetParent<T>(parentObject);
            }
        }
    }
}
