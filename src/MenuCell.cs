/*
 * Row template for the side menu. It shows an icon and a title, bound to IconSource and Title of
 * each MenuItem, side by side on a light grey background.
 */
using Xamarin.Forms;

namespace Associazioni
{
    public class MenuCell : ViewCell
    {
        public MenuCell()
        {
            var image = new Image();
            var backgroundLayout = new StackLayout();
            var stackLayout = new StackLayout();

            var titleLabel = new Label();
            var targetTypeLabel = new Label();

            // These bindings resolve against the MenuItem that the list sets as each cell's
            // BindingContext.
            titleLabel.SetBinding(Label.TextProperty, "Title");
            image.SetBinding(Image.SourceProperty, "IconSource");

            backgroundLayout.BackgroundColor = Color.FromHex("#eee");

            stackLayout.Orientation = StackOrientation.Horizontal;
            // EndAndExpand pushes this label to the far right of the horizontal row.
            targetTypeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            titleLabel.TextColor = Color.FromHex("#f35e20");
            targetTypeLabel.TextColor = Color.FromHex("503026");

            stackLayout.Children.Add(image);
            stackLayout.Children.Add(titleLabel);
            stackLayout.Children.Add(targetTypeLabel);

            backgroundLayout.Children.Add(stackLayout);
            View = backgroundLayout;
        }
    }
}
