/*
 * Fills a Xamarin.Forms list cell that shows an association's picture under a mask, its category,
 * its name and one row per extra user. The constructor builds the view tree once and keeps the
 * category label, picture and user stack in public fields. OnBindingContextChanged then rewrites
 * those fields each time the cell gets a new AssociazioniListItem. Because list views reuse cells,
 * every value it sets must also be reset. Each user row comes from getChildrenLayout, which builds
 * a fresh layout per call. The name label is the only element filled by a data binding.
 */
using System;
using Xamarin.Forms;
using Associazioni_PCL;
using System.Linq;

namespace Associazioni
{
    public class RegistratiAssociazioniCell : ViewCell
    {
        public Image associazioneImageMask;
        public Label associazioneCategory;
        public Image associazioneImage;
        public StackLayout figliStack;

		protected override void OnBindingContextChanged()
		{
			// A null context passes the cast and takes the early return; any other type throws
			// InvalidCastException.
			var item = (AssociazioniListItem)BindingContext;
			// With a null context nothing is reset, so the cell keeps showing its previous
			// category, picture and user rows.
			if (item == null)
			{
				base.OnBindingContextChanged();
				return;
			}

            // Falls back to empty text when the lookup finds no category, so a reused cell never
            // shows an earlier item's category.
            var category = Utils.getAssociazioneCategory(item.CategoryID);
            if(category != null){
                associazioneCategory.Text = category.Name;
            }
            else
                associazioneCategory.Text = "";

            // A fixed query string is appended to the item's image address as given.
            associazioneImage.Source = item.Image + "?w=128&h=142&f=0";

            // Clearing first is required on a reused cell; without it, rows from earlier items
            // would pile up.
            figliStack.Children.Clear();
            // The user at index 0 is skipped and only later users get rows. For example, 3 users
            // give 2 rows, for Users[1] and Users[2], while 0 or 1 user leaves the stack empty.
            // Count() is re-evaluated on every loop check.
            if(item.Users.Count() > 1)
            {
                for (var i = 1; i < item.Users.Count(); i ++)
                {
					var user = item.Users[i];

					var componente = new FigliListItem();


					// The four values are copied into a FigliListItem for getChildrenLayout; the
					// email shown is CustomEmail.
					componente.ID = user.ID;
					componente.Email = user.CustomEmail;
					componente.FirstName = user.FirstName;
					componente.LastName = user.LastName;

					figliStack.Children.Add(getChildrenLayout(componente));
                }
            }

			// Called on both paths so the base cell's own handling always runs.
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// Lays out the picture on the left, the details on the right and a separator underneath.
		/// </summary>
		public RegistratiAssociazioniCell()
        {
            associazioneImageMask = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "event_list_mask",
            };

            associazioneImage = new Image
			{
				HeightRequest = 61,
				WidthRequest = 62,
				Aspect = Aspect.AspectFill,
			};

			var associazioneImageLayout = new AbsoluteLayout
			{
				HeightRequest = 71,
				WidthRequest = 64,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};

			// With AbsoluteLayoutFlags.All, every bound is proportional, so (0.5, 0.5, 1, 1)
			// centres the mask and stretches it over the whole 64 by 71 container.
			AbsoluteLayout.SetLayoutBounds(associazioneImageMask, new Rectangle(0.5, 0.5, 1, 1));
			AbsoluteLayout.SetLayoutFlags(associazioneImageMask, AbsoluteLayoutFlags.All);

			// With PositionProportional, only the 0.5, 0.5 position is proportional, so the
			// picture stays 62 by 61 units and is centred.
			AbsoluteLayout.SetLayoutBounds(associazioneImage, new Rectangle(0.5, 0.5, 62, 61));
			AbsoluteLayout.SetLayoutFlags(associazioneImage, AbsoluteLayoutFlags.PositionProportional);

			associazioneImageLayout.Children.Add(associazioneImage);
			// Added after the picture, so the mask is drawn on top of it.
			associazioneImageLayout.Children.Add(associazioneImageMask);

            associazioneCategory = new Label
            {
				FontSize = 14,
				TextColor = Color.FromRgb(212,160,69),
				FontFamily = Device.OnPlatform("Rubik-Regular",
											   "Rubik-Regular.ttf#Rubik-Regular", null),
            };

            var categoriaStack = new StackLayout
            {
                Padding = new Thickness(0,0,0,0),
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            categoriaStack.Children.Add(associazioneCategory);

            Label associazioneLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform("Rubik-Regular",
                                               "Rubik-Regular.ttf#Rubik-Regular", null),
            };
            // The "Name" path is resolved against whatever item becomes the cell's binding
            // context.
            associazioneLabel.SetBinding(Label.TextProperty, "Name");

            var nomeAssociazioneStack = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

			nomeAssociazioneStack.Children.Add(associazioneLabel);

            // Starts empty; OnBindingContextChanged fills it.
            figliStack = new StackLayout
            {
                Padding = new Thickness(0, 16, 0, 0),
                Spacing = 16,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
           };
            
            var detailLayout = new StackLayout
			{
				Padding = new Thickness(16, 0, 16, 0),
                Spacing = 8,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

            detailLayout.Children.Add(categoriaStack);
            detailLayout.Children.Add(nomeAssociazioneStack);
            detailLayout.Children.Add(figliStack);

			var mainLayout = new StackLayout
			{
				HeightRequest = 103,
				Spacing = 0,
				Padding = new Thickness(16,16,0,16),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			mainLayout.Children.Add(associazioneImageLayout);
			mainLayout.Children.Add(detailLayout);

			// A 1-unit-high layout whose background colour draws the dividing line.
			var separatorLine = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
			};

			var cellLayout = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

            cellLayout.Children.Add(mainLayout);
			cellLayout.Children.Add(separatorLine);

			View = cellLayout;
        }

		/// <summary>
		/// Builds one user row: an icon on the left, with the name above the italic email. The name
		/// is FirstName and LastName joined by a space, so a missing last name leaves a trailing
		/// space.
		/// </summary>
		StackLayout getChildrenLayout(FigliListItem componente)
		{
			var childrenImage = new Image
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFit,
                Source = "ic_children"
            };

            var imageChildrenLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 8, 0),
                WidthRequest = 40,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
            };

            imageChildrenLayout.Children.Add(childrenImage);

			var childNameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 14,
				TextColor = Color.FromRgb(136, 136, 136),

				FontFamily = Device.OnPlatform("Rubik-Regular",
											   "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			childNameLabel.Text = componente.FirstName + " " + componente.LastName;

			var childEmailLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 14,
				FontAttributes = FontAttributes.Italic,
				TextColor = Color.FromRgb(136, 136, 136),

				FontFamily = Device.OnPlatform("Rubik-Regular",
											   "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			childEmailLabel.Text = componente.Email;

			var detailLayout = new StackLayout
			{
                Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			detailLayout.Children.Add(childNameLabel);
			detailLayout.Children.Add(childEmailLabel);

			var mainLayout = new StackLayout
			{
				HeightRequest = 72,
				Padding = new Thickness(0, 0, 0, 0),

				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			mainLayout.Children.Add(imageChildrenLayout);
			mainLayout.Children.Add(detailLayout);

			return mainLayout;
        }
	}
}
