/*
 * Lists the messages of one association, loaded through Services.readMessaggiList with the id
 * passed to the constructor. The constructor stacks an empty-state label, the list container, a
 * search overlay and a loading overlay in one RelativeLayout. It parks the search overlay and the
 * filter table off screen; showSearch and showFilter slide them between Y 0 and -2000.
 * loadMessaggi refills the collection bound to the list and chooses between the list and the empty
 * label. OnAppearing clears the tab badge and reloads when App.needToUpdateMessaggi is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Associazioni_PCL;
using XLabs.Forms.Controls;
using Xamarin.Forms.Xaml;


namespace Associazioni
{
    public class MessaggiPage : ContentPage
    {
        MessaggiListView messaggiList;
        FilterTableView filterList;
        /// <summary>
        /// The visibility flags flip at once, while TranslateTo runs for 500 ms, so a second toggle
        /// during the animation reverses direction.
        /// </summary>
        bool isFilterVisible;
        StackLayout searchLayout;
		bool isSearchVisible;
		SearchBar searchBar;

		/// <summary>
		/// Bound once as the list's ItemsSource. loadMessaggi clears and refills this same
		/// instance, so the binding never needs to be replaced.
		/// </summary>
		ObservableCollection<MessaggiDetailItem> listData;

		ActivityIndicator loadingIndicator;
		StackLayout loadingPage;

		Label noMessaggiLabel;

		List<MessaggiDetailItem> messaggi;

		StackLayout contentLayout;

		/// <summary>
		/// Passed to Services.readMessaggiList on every load.
		/// </summary>
		string assoID;

        public MessaggiPage(string associazioneID)
        {
            Title = "Messaggi";

			assoID = associazioneID;

			searchBar = new SearchBar()
			{
				HeightRequest = 40,
				BackgroundColor = Color.Transparent,
				Placeholder = "Cerca messaggi",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			searchBar.SearchButtonPressed += (sender, e) =>
			{
			};

			searchBar.TextChanged += (sender, e) =>
			{
			};

			Label annulla = new Label
			{
				HeightRequest = 40,
				FontSize = 14,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Text = "annulla"
			};
			TapGestureRecognizer annullaGR = new TapGestureRecognizer();
			// Tapping toggles the search overlay through showSearch.
			annullaGR.Tapped += (s, e) =>
			{
				showSearch();
			};
			annulla.GestureRecognizers.Add(annullaGR);
			RelativeLayout searchTopLayout = new RelativeLayout()
			{
				HeightRequest = 50,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.Transparent
			};
			// The bar starts 8 from the left and is parent width minus 16 wide, leaving an 8
			// margin on each side. Its top is half the layout height minus 17, so with the
			// requested 50 it sits at 50/2 - 17 = 8.
			searchTopLayout.Children.Add(searchBar,
											Constraint.Constant(8),
											Constraint.RelativeToParent(parent => { return parent.Height / 2 - 17; }),
											Constraint.RelativeToParent(parent => { return parent.Width - 16; }));
			searchLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { searchTopLayout }
			};

			// The integer overload takes 0 to 255 channels, so alpha 230 makes the background
			// about 90% opaque.
			searchLayout.BackgroundColor = Color.FromRgba(17, 17, 17, 230);

            RelativeLayout relativeLayout = new RelativeLayout();

			noMessaggiLabel = new Label
			{
				TextColor = Color.FromHex("#003B46"),
				FontSize = 26,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
			};
			// The label is inset 20 on the left and is parent width minus 40 wide, which leaves
			// equal 20 margins.
			relativeLayout.Children.Add(noMessaggiLabel,
										Constraint.Constant(20),
										Constraint.Constant(0),
										Constraint.RelativeToParent((parent) =>
															{ return parent.Width - 40; }),
														  Constraint.RelativeToParent((parent) =>
															{ return parent.Height; }));

			listData = new ObservableCollection<MessaggiDetailItem>();

            messaggiList = new MessaggiListView();
			messaggiList.ItemSelected += MessaggiCell_Tapped;
            messaggiList.ItemsSource = listData;
            var headerNames = new List<string>() { "Filtra per" };
            ObservableCollection<FilterItem> filtraData = new FiltraPerMessaggi();
            var items = new ObservableCollection<ObservableCollection<FilterItem>>
            {
                filtraData
            };
            // The table gets one section header, "Filtra per", and one group of FiltraPerMessaggi
            // items, and FilterCell_Tapped as its tap handler.
            filterList = new FilterTableView(FilterCell_Tapped, headerNames, items)
            {
                BackgroundColor = Color.FromHex("#EE777777")
            };
			contentLayout = new StackLayout
			{
				Children = { messaggiList }
			};
            // Children added later are drawn above earlier ones, so this order puts the list over
            // the label, search above both, and the loading overlay on top.
            relativeLayout.Children.Add(contentLayout,
                                        Constraint.Constant(0),
                                        Constraint.Constant(0),
                                        Constraint.RelativeToParent((parent) =>
                                                          { return parent.Width; }),
                                                        Constraint.RelativeToParent((parent) =>
                                                          { return parent.Height; }));

			relativeLayout.Children.Add(searchLayout,
										Constraint.Constant(0),
										Constraint.Constant(0),
										Constraint.RelativeToParent((parent) =>
															{ return parent.Width; }),
														  Constraint.RelativeToParent((parent) =>
															{ return parent.Height; }));


			loadingIndicator = new ActivityIndicator
			{
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			loadingPage = new StackLayout
			{
				BackgroundColor = Color.FromHex("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = {
					loadingIndicator,
					new Label
					{
						TextColor = Color.White,
						FontSize = 16,
						VerticalOptions = LayoutOptions.StartAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HorizontalTextAlignment = TextAlignment.Center,
						Text = "Caricamento...",
						FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
					}
				}
			};

			relativeLayout.Children.Add(loadingPage,
										Constraint.Constant(0),
										Constraint.Constant(0),
										Constraint.RelativeToParent((parent) =>
															{ return parent.Width; }),
														  Constraint.RelativeToParent((parent) =>
															{ return parent.Height; }));
            Content = relativeLayout;
           
			// Both overlays start parked 2000 units above the screen, matching the hidden position
			// that the toggle methods animate back to.
			searchLayout.TranslationY = -2000;
			isSearchVisible = false;
            filterList.TranslationY = -2000;
            isFilterVisible = false;

			// loadMessaggi is async void, so the constructor returns before the data arrives; the
			// loading overlay covers the page until then.
			loadMessaggi();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
			if (Parent is ExtendedTabbedPage)
			{
				// Badges is read at index 2 only when it has more than two entries, which keeps
				// the index in range. The badge is cleared and the title reset on every
				// appearance.
				if (((ExtendedTabbedPage)Parent).Badges.Count > 2)
				{
					((ExtendedTabbedPage)Parent).Badges[2] = null;
				}
				((ExtendedTabbedPage)Parent).Children[2].Title = "MESSAGGI";
			}
			if (App.needToUpdateMessaggi)
			{
				// Resetting the flag before reloading means each request for new messages triggers
				// exactly one reload, and the unread counter is zeroed.
				App.needToUpdateMessaggi = false;
				App.messagesCount = 0;
				loadMessaggi();
			}
        }

        private void showFilter()
        {
            if (isFilterVisible)
            {
                isFilterVisible = false;
                filterList.TranslateTo(0, -2000, 500);
                return;
            }

            isFilterVisible = true;
            filterList.TranslateTo(0, 0, 500);
        }

		private void showSearch()
		{
			if (isSearchVisible)
			{
				// Unfocusing first dismisses the keyboard before the overlay slides away.
				searchBar.Unfocus();
				isSearchVisible = false;
				searchLayout.TranslateTo(0, -2000, 500);
				return;
			}

			isSearchVisible = true;
			searchLayout.TranslateTo(0, 0, 500);
		}

        void MessaggiCell_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (MessaggiListView)sender;
            MessaggiDetailItem item = (MessaggiDetailItem)listView.SelectedItem;

            if (item != null)
            {
                // Detaching and reattaching ItemsSource makes the list rebuild its cells, so the
                // row shows the forceRead state just set on the item.
                listView.ItemsSource = null;
                listData[listData.IndexOf(item)].forceRead = true;
                listView.ItemsSource = listData;

                var page = new DettaglioMessaggioPage(item);
                Navigation.PushAsync(page, App.needAnimation());
            }

			// Clearing the selection lets the same row be tapped again. This raises ItemSelected
			// once more with a null item, which the null check skips.
			messaggiList.SelectedItem = null;
        }

        void FilterCell_Tapped(object sender, EventArgs e)
        {
        }

		async void loadMessaggi()
		{
			// The loading overlay is shown on the main thread before the awaited service call.
			Device.BeginInvokeOnMainThread(() =>
			{
				loadingIndicator.IsEnabled = true;
				loadingIndicator.IsRunning = true;
				loadingPage.IsVisible = true;
				loadingPage.FadeTo(1, 200);
			});
			messaggi = await Services.readMessaggiList(assoID);
			// On a null result only the overlay is hidden. The list, label and previous listData
			// stay as they were.
			if (messaggi != null)
			{
				var toggleSearch = new Command(() => { showSearch(); });
				listData.Clear();
				foreach (var messaggioDetailItem in messaggi)
				{
					listData.Add(messaggioDetailItem);
				}

				// With no messages, the container is hidden and the empty-state label shown
				// instead; otherwise the reverse.
				if(listData.Count != 0) {
					noMessaggiLabel.IsVisible = false;
					contentLayout.IsVisible = true;
				} else {
					noMessaggiLabel.IsVisible = true;
					contentLayout.IsVisible = false;
				}

				// The text depends on the persisted "user_logged" property. It is set even when
				// the label is hidden, so it is ready if a later load comes back empty.
				if (App.Current.Properties.ContainsKey("user_logged") && Convert.ToBoolean(App.Current.Properties["user_logged"]))
				{
					noMessaggiLabel.Text = "Non hai comunicazioni dalle tue associazioni";
				}
				else
				{
					noMessaggiLabel.Text = "Registrati per ricevere comunicazioni e news dalle associazioni.";
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.FadeTo(0, 200);
					loadingPage.IsVisible = false;
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.IsVisible = false;
				});
			}
		}

    }

    /// <summary>
    /// Four fixed filter options, all in sezione 2, with ids 1 to 4. "Tutti" has id 1.
    /// </summary>
    public class FiltraPerMessaggi : ObservableCollection<FilterItem>
    {
        public FiltraPerMessaggi()
        {
            Add(new FilterItem { Text = "Tutti", sezione = 2, id = 1 });
            Add(new FilterItem { Text = "Cultura", sezione = 2, id = 2 });
            Add(new FilterItem { Text = "Sport", sezione = 2, id = 3 });
            Add(new FilterItem { Text = "Sociale", sezione = 2, id = 4 });
        }
    }

}
