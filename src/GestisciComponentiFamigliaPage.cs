/*
 * Lists the user's family members and lets them add or edit one. The page works on its own Profilo
 * copy and an observable list seeded from that copy's family. The add button and row taps open
 * AggiungiComponenteFamigliaPage with this page passed along. addChildren sends a member to the
 * service, replaces the list with the server's family, and may offer to link a new member to
 * associations. A full-screen loading overlay sits above the content and is shown only while that
 * request runs.
 */
using System;
using Associazioni_PCL;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using XLabs.Ioc;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ModernHttpClient;

namespace Associazioni
{
    public class GestisciComponentiFamigliaPage : ContentPage, IGestisciFigli
	{
		Profilo profile;
		FigliListView list;
		ObservableCollection<FigliListItem> listData;
		StackLayout loadingPage;
		ActivityIndicator loadingIndicator;
		public GestisciComponentiFamigliaPage(Profilo prof)
		{
			// The new Profilo takes five fields from prof, so the later reassignment of
			// profile.family changes this copy and not the caller's object. The lists themselves
			// are shared references.
			profile = new Profilo();

			profile.user = prof.user;
			profile.associazioni = prof.associazioni;
			profile.followed = prof.followed;
			profile.family = prof.family;
			profile.events = prof.events;

			listData = new ObservableCollection<FigliListItem>();

			foreach (FigliListItem item in profile.family)
			{
				listData.Add(item);
			}

			list = new FigliListView(ListViewCachingStrategy.RecycleElement, listData);
			list.SeparatorVisibility = SeparatorVisibility.None;
			list.ItemSelected += Cell_Tapped;

			Title = "GESTISCI COMPONENTI FAMIGLIA";

			BackgroundColor = Color.White;

			var addButton = new ToolbarItem
			{
				Icon = new FileImageSource { File = "ic_add.png" },
				Order = ToolbarItemOrder.Primary,
				Command = new Command(() => { addButtonTapped(); })
			};

			ToolbarItems.Add(addButton);

			var descrizioneLabel = new Label
			{
				FontSize = 14,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromRgb(0, 59, 70),
				FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null),
				Text = "Aggiungi tutti i componenti della tua famiglia e collegali alle associazioni: resta aggiornato sulle comunicazioni e gli eventi riservati.",
			};

			var descrizioneView = new ContentView
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				Padding = new Thickness(20, 35, 20, 35),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = descrizioneLabel,
			};

			var listDivider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			var listLayout = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { listDivider, list }
			};

			var stackVert = new StackLayout
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,

			   
				Children = { descrizioneView,listLayout }
			};
			var scrollView = new ScrollView
			{
				Content = stackVert 
			};

			loadingIndicator = new ActivityIndicator
			{
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand,
			};
			var loadingLabel = new Label
			{
				TextColor = Color.White,
				FontSize = 16,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Caricamento...",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			loadingPage = new StackLayout
			{
				BackgroundColor = Color.FromHex("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = { loadingIndicator, loadingLabel }
			};

			var rl = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};


			// scrollView and loadingPage both fill the whole RelativeLayout. loadingPage is added
			// second, so it draws on top and covers the page when visible.
			rl.Children.Add(scrollView,
							Constraint.Constant(0),
							Constraint.Constant(0),
							Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}),
							Constraint.RelativeToParent((parent) =>
			{
				return parent.Height;
			}));
			rl.Children.Add(loadingPage,
							Constraint.Constant(0),
							Constraint.Constant(0),
							Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}),
							Constraint.RelativeToParent((parent) =>
			{
				return parent.Height;
			}));

			// The overlay starts hidden and idle until addChildren turns it on.
			loadingIndicator.IsEnabled = false;
			loadingIndicator.IsRunning = false;
			loadingPage.IsVisible = false;

			Content = rl;
		}

		void addButtonTapped()
		{
			// Null is passed as the item here, unlike Cell_Tapped, which passes the selected
			// member.
			var aggiungiPage = new AggiungiComponenteFamigliaPage(null, this);
			aggiungiPage.Disappearing += (s, er) =>
			{
				OnAppearing();
			};
			Navigation.PushAsync(aggiungiPage,App.needAnimation());
		}
		void Cell_Tapped(object sender, SelectedItemChangedEventArgs e)
		{
			if (list.SelectedItem != null)
			{
				var modificaPage = new AggiungiComponenteFamigliaPage((sender as FigliListView).SelectedItem as FigliListItem, this);
				Navigation.PushAsync(modificaPage,App.needAnimation());
			}
			// Clearing the selection lets the same row be tapped again. The ItemSelected event
			// this raises reaches the null check above and does nothing.
			list.SelectedItem = null;
		}
        public async void addChildren(FigliListItem figlio)
		{

			// The overlay's properties are set on the main thread. FadeTo(1,0) sets opacity to 1
			// at once, undoing the fade to 0 left by an earlier request.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				loadingIndicator.IsEnabled = true;
				loadingIndicator.IsRunning = true;
				loadingPage.IsVisible = true;
				loadingPage.FadeTo(1,0);
			});

			// The member goes to the service as JSON. ConfigureAwait(true) brings the continuation
			// back to the captured context before listData, which the list displays, is changed.
			var response = await Services.modificaFiglio(JsonConvert.SerializeObject(figlio)).ConfigureAwait(true);
			if (response != null)
			{
				listData.Clear();
                foreach (FigliListItem item in response.family)
				{
					listData.Add(item);
				}
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.FadeTo(0, 200);
					loadingPage.IsVisible = false;
				});

				// profile.family still holds the list from before this request, so a larger count
				// means a member was added (for example, 2 before and 3 after). An edit keeps the
				// counts equal and skips the prompt.
				if (listData.Count > profile.family.Count)
				{
					if (await DisplayAlert("Attenzione", "Vuoi collegare questo componente della tua famiglia a qualche associazione?", "Si", "No"))
					{
						// The response's family list is passed here because profile.family is only
						// updated below.
						var profiloAssociazioniIscrittePage = new ProfiloAssociazioniIscrittePage(profile.user, profile.associazioni, response.family);
						Navigation.PushAsync(profiloAssociazioniIscrittePage, App.needAnimation());
					}

				}
				// Stored after the comparison above, so the next request compares against this
				// result.
				profile.family = response.family;
			}
			else
			{
				// A null response only hides the overlay; the list and the profile keep their old
				// contents.
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.IsVisible = false;
				});
			}

		}
		public void removeChildren(FigliListItem figlio)
		{

		}
		void Page_Disappearing(object s, EventArgs er)
		{
			OnAppearing();
		}
	}
}
