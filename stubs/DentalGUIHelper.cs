// Stand-in for the host program's DentalGUIHelper library, which can't be had. Only the members the
// tooth selection control calls are here.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    public static class ExoNotification
    {
        public static void Show(string message, string title, MessageBoxImage image, bool waitForUser)
        {
            if (waitForUser)
                MessageBox.Show(message, title, MessageBoxButton.OK, image);
            else
                Dispatcher.CurrentDispatcher.BeginInvoke(() => MessageBox.Show(message, title, MessageBoxButton.OK, image));
        }
    }

    public static class AdornerExtensions
    {
        /// <summary>
        /// Adds the adorner to the element's adorner layer; false when the element has none.
        /// </summary>
        public static bool TryAddAdorner<T>(this UIElement element, T adorner) where T : Adorner
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return false;
            layer.Add(adorner);
            return true;
        }
    }
}
