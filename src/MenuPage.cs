/*
 * Menu page that stacks a small MENU heading above the MenuListView, with no spacing, on a grey
 * background.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Rg.Plugins.Popup.Services;

namespace Associazioni
{
    public class MenuPage : ContentPage
    {
        /// <summary>
        /// Typed as ListView and public, so code holding the page can reach its items and
        /// selection.
        /// </summary>
        public ListView Menu { get; set; }

        public MenuPage()
        {
            Icon = "settings.png";
            Title = "menu";
            BackgroundColor = Color.FromHex("DDDDDD");

            Menu = new MenuListView();

            // A top padding of 36 sets the heading's distance from the top of the page.
            var menuLabel = new ContentView
            {
                Padding = new Thickness(10, 36, 0, 5),
                Content = new Label
                {
                    TextColor = Color.FromHex("AAAAAA"),
                    Text = "MENU",
                }
            };

            // Build the page.
            Content = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    menuLabel,
                    Menu
                }
            };
        }
    }
}
