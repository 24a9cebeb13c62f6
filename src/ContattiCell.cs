/*
 * Builds one row of a contact list. It shows a small icon bound to ContactImage, then a vertical
 * pair of labels bound to ContactMode and ContactDetail, a fixed arrow image and a one-unit
 * divider underneath. Every binding is by property name against the cell's BindingContext, so the
 * bound item type must expose those three properties.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace Associazioni
{
    public class ContattiCell : ViewCell
    {
        public ContattiCell()
        {

            var contactImage = new Image();
            // The binding is resolved by name at runtime, so if the item lacks ContactImage the
            // image stays empty and nothing throws.
            contactImage.SetBinding(Image.SourceProperty, "ContactImage");
            contactImage.HeightRequest = 20;
            contactImage.WidthRequest = 20;

            // This is a fixed 20-wide column with 8 units of right padding, which keeps the text
            // column aligned across rows even when an icon is missing.
            var contactImageLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 8, 0),
                WidthRequest = 20,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Children = { contactImage }
            };

            var contactMode = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = 13,
                TextColor = Color.FromRgb(61, 107, 132),
                FontFamily = Device.OnPlatform(
                  iOS: "Rubik-Regular",
                  Android: "Rubik-Regular.ttf#Rubik-Regular",
                  WinPhone: null)
            };
            contactMode.SetBinding(Label.TextProperty, "ContactMode");

            var contactDetail = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = 16,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform(
                  iOS: "Rubik-Regular",
                  Android: "Rubik-Regular.ttf#Rubik-Regular",
                  WinPhone: null)
            };
            contactDetail.SetBinding(Label.TextProperty, "ContactDetail");

            // This is the only child that expands horizontally, so it takes the free width and
            // pushes the arrow to the right edge.
            var contactLayout = new StackLayout
            {
                Spacing = 4,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { contactMode, contactDetail }
            };

            var goToLinkImage = new Image
            {
                Source = "ic_arrow.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The row content is fixed at 72 units. Adding the 1-unit separator gives 73, which
            // fits inside the RowHeight of 74 set by ContattiListView.
            var itemLayout = new StackLayout {
                HeightRequest = 72,
                Padding = new Thickness(30, 0, 30, 0),
                Spacing = 16,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { contactImageLayout, contactLayout, goToLinkImage }
            };

            // An empty layout with a background colour and a height of 1 draws the divider line.
            var separatorLayout = new StackLayout {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            var layout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    itemLayout,
                    separatorLayout
                }
            };

            View = layout;

        }
    }
}
