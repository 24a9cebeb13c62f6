/*
 * A list cell that shows one association over its picture: name, category, distance, and whether
 * the user is subscribed or follows it. The constructor builds the layout once and keeps the
 * changing labels and images in fields. OnBindingContextChanged then fills those fields from the
 * bound AssociazioniListItem each time the cell receives an item. The picture URL is built from
 * baseUrl, which getBaseUrl fills asynchronously from Services.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Plugin.Connectivity;
using Associazioni_PCL;
using Plugin.Geolocator;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Realms;
using XLabs.Forms.Controls;
using Refractored.XamForms.PullToRefresh;

namespace Associazioni
{
    public class AssociazioniCell : Xamarin.Forms.ViewCell
    {
        string baseUrl;
        Label subscribed;
        Label follow;
        Image checkImage;
        Label associazioneCategory;
        Label distance;
        Image image;

        /// <summary>
        /// Runs each time the cell gets a new item, which includes reuse of the same cell for
        /// another row. With a null context the fields are left as they are and only the base
        /// handler runs.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            getBaseUrl();
            AssociazioniListItem a = (AssociazioniListItem)BindingContext;
            if(a == null)
            {
                base.OnBindingContextChanged();
                return;
            }
            // UserType 2 shows both subscribed and following, 1 shows only following, and any
            // other value clears both labels and hides the tick. Each branch sets all three views,
            // so text from an earlier item never remains.
            if(a.UserType == 2)
            {
                subscribed.Text = "Sei iscritto";
                follow.Text = "Segui già";
                checkImage.IsVisible = true;
            }
            else if (a.UserType == 1)
            {
                subscribed.Text = "";
                follow.Text = "Segui già";
                checkImage.IsVisible = true;
            }
            else
            {
                subscribed.Text = "";
                follow.Text = "";
                checkImage.IsVisible = false;
            }
            // The category text is set only when a category is found; otherwise the label keeps
            // its earlier text.
            AssociazioneCategory cat = Utils.getAssociazioneCategory(a.CategoryID);
            if(cat != null)
            {
                associazioneCategory.Text = cat.Name.ToUpper();
            }
            // Distance is a string, and only the part before the first comma is shown. For
            // example, "3,75" becomes "Distanza 3 km", while null or "" gives "Distanza n.d.".
            if(a.Distance != null && a.Distance.Length > 0)
            {
                distance.Text = string.Format("Distanza {0} km", a.Distance.Split(',')[0]);
            }
            else
            {
                distance.Text = "Distanza n.d.";
            }
            // Resolving IDevice needs an XLabs resolver that has been set up with a device
            // registration.
            IDisplay display = Resolver.Resolve<IDevice>().Display;
            // The server is asked for an image as wide as the display and 186 high, the same as
            // the image's HeightRequest. For example, base "B", image "a.jpg" and width 1080 give
            // "B/a.jpg?w=1080&h=186&f=0". The URL uses whatever baseUrl holds when this line runs,
            // because getBaseUrl is not awaited.
            image.Source = baseUrl + "/" + a.Image + "?w=" + display.Width.ToString() + "&h=" + (186).ToString()+"&f=0";
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Creates every view the binding handler writes to, so those fields are set before any
        /// binding happens.
        /// </summary>
        public AssociazioniCell()
        {
            RelativeLayout cellLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Top row: the subscribed label sits at the left, with the follow label and tick
            // pushed to the right.
            StackLayout firstRow = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding=new Thickness(20,19,20,0) };
            checkImage = new Image(){Aspect=Aspect.AspectFit, Source="ic_check", HorizontalOptions = LayoutOptions.End};
            StackLayout secondLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Line under the name: category, a middle dot, then distance, centred.
            StackLayout thirdRow = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions=LayoutOptions.StartAndExpand };
            image = new Image() { HorizontalOptions=LayoutOptions.FillAndExpand, HeightRequest=186, Aspect=Aspect.AspectFill };
            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };
            associazioneCategory = new Label();
            distance = new Label();
            subscribed = new Label();
            follow = new Label();
            var middleDot = new Label { FontSize = 13, TextColor = Color.White, Text = "•", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)  };

            // The name is the only value that comes from a data binding. The other labels are
            // written in OnBindingContextChanged.
            nameLabel.SetBinding(Label.TextProperty, "Name");

            associazioneCategory.TextColor = Color.FromHex("#FFC033");
            associazioneCategory.FontSize = 13;
            associazioneCategory.HorizontalTextAlignment = TextAlignment.Center;
            associazioneCategory.HorizontalOptions = LayoutOptions.FillAndExpand;
            associazioneCategory.FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null);
            nameLabel.FontSize = 26;
            nameLabel.HorizontalTextAlignment = TextAlignment.Center;
            nameLabel.TextColor = Color.White;
            distance.TextColor = Color.White;
            distance.FontSize = 13;
            distance.HorizontalOptions = LayoutOptions.FillAndExpand;
            distance.FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null);
            subscribed.TextColor = Color.White;
            subscribed.FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null);
            follow.TextColor = Color.White;
            follow.FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null);
            subscribed.FontSize = 13;
            follow.FontSize = 13;
            subscribed.HorizontalOptions = LayoutOptions.FillAndExpand;
            follow.VerticalOptions = LayoutOptions.Center;
            subscribed.VerticalOptions = LayoutOptions.Center;
            var followLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };
            followLayout.Children.Add(follow);
            followLayout.Children.Add(checkImage);
            firstRow.Children.Add(subscribed);
            firstRow.Children.Add(followLayout);
            thirdRow.Children.Add(associazioneCategory);
            thirdRow.Children.Add(middleDot);
            thirdRow.Children.Add(distance);

            secondLayout.Children.Add(nameLabel);
            secondLayout.Children.Add(thirdRow);
            // Black at alpha 179 of 255, about 70 percent, darkens the picture behind the white
            // text.
            var overlayBox = new RelativeLayout(){ BackgroundColor=Color.FromRgba(0,0,0, 179) };

            // Children are stacked in the order they are added: picture, overlay, name block, then
            // top row, with later ones drawn on top. Changing this order hides the text behind the
            // picture or the overlay.
            cellLayout.Children.Add(
                view: image,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent((parent) => { return parent.Height; }));
            cellLayout.Children.Add(
                view: overlayBox,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent((parent) => { return parent.Height; }));
            // An x of 20 and a width of the parent minus 40 leave a 20-unit margin on each side of
            // the name block.
            cellLayout.Children.Add(
                view: secondLayout,
                xConstraint: Constraint.Constant(20),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width-40; }),
                heightConstraint: Constraint.RelativeToParent((parent) => { return parent.Height; }));
            // A null height lets the top row take its own measured height instead of filling the
            // cell.
            cellLayout.Children.Add(
                view: firstRow,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; }),
                heightConstraint: null);
            
            View = cellLayout;
        }

        private async void getBaseUrl()
        {
            // Sets baseUrl only when the awaited call completes.
            baseUrl = await Services.getBaseUrl();
        }
    }
}
