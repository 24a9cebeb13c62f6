/*
 * Shows one association as a list row: its name on top, and below it a horizontal line with the
 * category, a bullet and the distance. The constructor builds the label tree once. The name
 * follows the item through a "Name" binding. The category and distance labels are kept as fields
 * and rewritten by hand in OnBindingContextChanged each time the cell receives a new item.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Associazioni_PCL;
using Xamarin.Forms;
using XLabs;
using XLabs.Platform.Services;

namespace Associazioni
{
    public class CercaAssociazioniCell : ViewCell
    {
        Label associazioneCategory;
        Label distance;

        protected override void OnBindingContextChanged()
        {
            // A null context passes through the cast, but any type other than AssociazioniListItem
            // throws here.
            var item = (AssociazioniListItem)BindingContext;

            if (item == null)
            {
                base.OnBindingContextChanged();
                return;
            }

            // Without a category match the text is set to empty, so no text from an earlier item
            // stays in the label.
            var category = Utils.getAssociazioneCategory(item.CategoryID);
            if (category != null)
            {
                associazioneCategory.Text = category.Name.ToUpper();
            }
            else
            {
                associazioneCategory.Text = "";
            }

            if (item.Distance != null && item.Distance.Length > 0)
            {
                // Only the text before the first comma is shown, so a Distance of "3,72" becomes
                // "Distanza 3 km".
                distance.Text = string.Format("Distanza {0} km", item.Distance.Split(',')[0]);
            }
            else
            {
                // A null or empty Distance shows the not-available text instead.
                distance.Text = "Distanza n.d.";
            }

            base.OnBindingContextChanged();
        }

        public CercaAssociazioniCell()
        {
            Label associazioneName = new Label
            {
                FontSize = 16,
                TextColor = Color.FromRgb(255, 192, 51),
                VerticalTextAlignment = TextAlignment.Start,
				FontFamily = Device.OnPlatform("Rubik-Regular",
				"Rubik-Regular.ttf#Rubik-Regular", null)
            };

            // Only the name is bound; the other two labels are filled in OnBindingContextChanged.
            associazioneName.SetBinding(Label.TextProperty, "Name");

            associazioneCategory = new Label
            {
                FontSize = 13,
                TextColor = Color.White,
				FontFamily = Device.OnPlatform("Rubik-Regular",
				"Rubik-Regular.ttf#Rubik-Regular", null)

            };

            var bullet = new Label
            {
                Text = "•",
                FontSize = 13,
                TextColor = Color.White,
                FontFamily = Device.OnPlatform("Rubik-Regular",
                "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            distance = new Label
            {
                FontSize = 13,
                TextColor = Color.White,
				FontFamily = Device.OnPlatform("Rubik-Regular",
				"Rubik-Regular.ttf#Rubik-Regular", null)

            };

            var categoryDistanceView = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { associazioneCategory, bullet, distance }
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 0),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { associazioneName, categoryDistanceView }
            };

            View = layout;
        }


    }
}
