/*
 * Renders one family-member row and offers a context action that deletes that member. The
 * constructor builds the layout once and keeps the two labels as fields. OnBindingContextChanged
 * refills them whenever the cell gets a new item, which is how recycled cells show the right data.
 * Deleting calls the service, then rebuilds the parent list's shared collection from the family
 * list the server returns.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Associazioni_PCL;


namespace Associazioni
{
	public class FigliCell : ViewCell
	{
		/// <summary>
		/// Kept as fields so OnBindingContextChanged can rewrite their text without rebuilding the
		/// layout.
		/// </summary>
		Label figlioName;
		Label figlioFiscal;


		protected override void OnBindingContextChanged()
		{

			var item = (FigliListItem)BindingContext;

			// A null context, such as while a recycled cell is detached, leaves the labels showing
			// their previous text.
			if (item == null)
			{
				base.OnBindingContextChanged();
				return;
			}
			figlioName.Text = item.FirstName + " " + item.LastName;
			figlioFiscal.Text = item.CodiceFiscale.ToUpper();

			base.OnBindingContextChanged();
		}
		public FigliCell()
		{
			var figlioImage = new Image
			{
				HeightRequest = 40,
				WidthRequest = 40,
				Aspect = Aspect.AspectFit,
				Source = "ic_children"
			};
			var figlioImageLayout = new StackLayout
			{
				Padding = new Thickness(0, 0, 8, 0),
				WidthRequest = 40,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Start,
				Children = { figlioImage }
			};
			figlioName = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 16,
				TextColor = Color.FromRgb(0, 59, 70),
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			figlioFiscal = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 16,
				TextColor = Color.FromRgb(136, 136, 136),
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),


			};

			var figlioData = new StackLayout
			{
				Spacing = 8,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { figlioName, figlioFiscal }
			};

			// The 72-unit row plus the 1-unit separator below it totals 73, which fits inside the
			// RowHeight of 74 that FigliListView sets.
			var layout = new StackLayout
			{
				HeightRequest = 72,
				Padding = new Thickness(16, 0, 16, 0),
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = { figlioImageLayout, figlioData }
			};

			var sep = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End
			};
			
			var stackVert = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { layout, sep }

			};

			View = stackVert;

			var elimina = new Xamarin.Forms.MenuItem { Text = "Elimina" };
			// BindingContext is read at click time, so the ID is that of the item this possibly
			// recycled cell currently shows.
			elimina.Clicked += (sender, e) => RemoveChildren(((FigliListItem)BindingContext).ID);
			ContextActions.Add(elimina);

		}

		async void RemoveChildren(string id)
		{
			
			// ConfigureAwait(true) resumes on the captured context, so the collection below is
			// changed there rather than on a pool thread. A null response leaves the list
			// unchanged.
			var response = await Services.rimuoviFiglio(id).ConfigureAwait(true);
			if (response != null){
				// The parent is the FigliListView whose data field is also its ItemsSource, so
				// clearing and refilling it redraws every row from the server's list.
				var par = (Parent as FigliListView);
				par.data.Clear();
				foreach (FigliListItem item in response.family){
					par.data.Add(item);
				}

			}


		}
	}
}
