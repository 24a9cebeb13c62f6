/*
 * Page whose whole content is one label with fixed text; the menu's Info entry targets this type.
 */
using Xamarin.Forms;

namespace Associazioni
{
    public class InfoPage : ContentPage
    {
        public InfoPage()
        {
            var stack = new StackLayout();

            stack.Children.Add(new Label() { Text = "Pagina Info" });

            Content = stack;
        }
    }
}
