/*
 * Page whose whole content is one label with fixed text; the menu's Logout entry targets this
 * type.
 */
using Xamarin.Forms;

namespace Associazioni
{
    public class LogoutPage : ContentPage
    {
        public LogoutPage()
        {
            var stack = new StackLayout();

            stack.Children.Add(new Label() { Text = "Pagina Logout" });

            Content = stack;
        }
    }
}
