/*
 * Shows a list of events for one association id, with a search panel and a filter panel laid over
 * it. The constructor reads the single FiltriUtente record from Realm, creating it with defaults
 * if there is none, and stacks the list, the empty-state label, both panels and a loading overlay
 * in one RelativeLayout. OnAppearing does the first load of categories and events, and later
 * reloads when App.needToUpdateEventi is set. Tapping a filter edits catSelezionate and
 * ordinaSelezionato, writes them into prefUtente and reloads through loadEventi(false), which
 * reads its query from prefUtente. Search results arrive in blocks of offset items as the user
 * scrolls, and each panel is hidden by moving it 2000 units up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Associazioni_PCL;
using Realms;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;

namespace Associazioni
{
	public class EventiPage : ContentPage
	{
		/// <summary>
		/// Block size for search paging: the first block asks for 0 to 9, and each later block
		/// moves both bounds up by 10.
		/// </summary>
		static int offset = 10;

		List<EventiListItem> searchedList = new List<EventiListItem>();

		EventiListView list;

		FilterTableView filterList;
		StackLayout filterLayout;
		bool isFilterVisible;

		StackLayout searchLayout;
		CercaEventiListView searchList;
		bool isSearchVisible;

		/// <summary>
		/// End bound of the current search block, kept equal to searchStart + offset - 1.
		/// </summary>
		int searchEnd = offset - 1;
		/// <summary>
		/// The next search block is requested when the item this many places from the end of
		/// searchData appears; with 20 items loaded, that is item 17.
		/// </summary>
		int reloadLimit = 3;

		ObservableCollection<EventiListItem> listData;
		ObservableCollection<EventiListItem> searchData;

		/// <summary>
		/// Text of the last submitted search. cercaEventi compares its reply against this, so
		/// replies for an older query are dropped.
		/// </summary>
		string testoDaCercare;
		int searchStart;
		/// <summary>
		/// Set when a block comes back empty; it stops further paging until a new search resets it.
		/// </summary>
		bool searchFinished;

		SearchBar searchBar;

		ActivityIndicator loadingIndicator;
		StackLayout loadingPage;

		/// <summary>
		/// Selected category ids, parsed from the comma-separated prefUtente.CategorieEventi and
		/// written back, joined with commas, after every filter tap.
		/// </summary>
		List<string> catSelezionate;
		/// <summary>
		/// Selected sort id; FilterCell_Tapped switches it between the items with id 1 and id 2.
		/// </summary>
		string ordinaSelezionato = "1";

		ObservableCollection<FilterItem> ordinaData;
		ObservableCollection<FilterItem> filtraData;

		PullToRefreshViewModel pullToRefreshModel;
		/// <summary>
		/// Kept as one instance so popolaFiltri can add or remove it by reference, depending on the
		/// login state.
		/// </summary>
		FilterItem associazioniSeguiteItem;

		/// <summary>
		/// The one FiltriUtente record. Filter taps write their changes into it, and loadEventi
		/// reads its query from it.
		/// </summary>
		FiltriUtente prefUtente;

		PullToRefreshLayout refreshView;

		Label noEventiLabel;

		/// <summary>
		/// Association id sent to the events service on every load.
		/// </summary>
		string assoID;

		/// <summary>
		/// True until the first OnAppearing, which runs the initial category and event load.
		/// </summary>
		bool firstLaunch;

		public EventiPage(string associazioneID)
		{
			assoID = associazioneID;
			pullToRefreshModel = new PullToRefreshViewModel(this);
			this.BindingContext = pullToRefreshModel;

			this.Title = "Eventi";

			firstLaunch = true;

			// When no FiltriUtente exists, one is written with default values and then queried
			// again, so prefUtente points at the object stored in Realm.
			Realm realm = Realm.GetInstance();
			var filtri = realm.All<FiltriUtente>();
			if (filtri.Count() > 0)
			{
				this.prefUtente = filtri.AsEnumerable().First();
			}
			else
			{
				realm.Write(() =>
				{
					realm.Add(new FiltriUtente
					{
						OrdineEventi = "1",
						CategorieEventi = "-1",
						CategorieEventiPreferite = false,
						OrdineAssociazioni = "1",
						CategorieAssociazioni = "-1"
					});
				});
				filtri = realm.All<FiltriUtente>();
				if (filtri.Count() > 0)
				{
					this.prefUtente = filtri.AsEnumerable().First();
				}
			}

			var filterEventi = new Command(() =>
			{
				showFilter();
			});

			var searchCommand = new Command(() =>
			{
				showSearch();
			});

			var categoryCommand = new Command(() =>
			{
				showEventsCategories();
			});

			// Items are added only when the toolbar is still empty.
			if (ToolbarItems.Count == 0)
			{

				ToolbarItems.Add(new ToolbarItem()
				{
					BindingContext = "Search",
					Text = "Search",
					Icon = "ic_search.png",
					Order = ToolbarItemOrder.Primary,
					Command = searchCommand
				});

				ToolbarItems.Add(new ToolbarItem()
				{
					BindingContext = "Filtro",
					Text = "Filtro",
					Icon = "ic_filter.png",
					Order = ToolbarItemOrder.Primary,
					Command = filterEventi
				});
				// The item that opens the categories page is added only when App.needAnimation()
				// returns false.
				if (!App.needAnimation())
				{
					ToolbarItems.Add(new ToolbarItem()
					{
						BindingContext = "Impostazioni",
						Text = "Impostazioni",
						Icon = "ic_settings.png",
						Order = ToolbarItemOrder.Primary,
						Command = categoryCommand
					});
				}
			}

			//list
			this.listData = new ObservableCollection<EventiListItem>();
			this.searchData = new ObservableCollection<EventiListItem>();
			// The default stored value "-1" gives the list ["-1"].
			this.catSelezionate = prefUtente.CategorieEventi.Split(',').ToList();
			ordinaSelezionato = prefUtente.OrdineEventi;

			//filterlist

			var filterHeaders = new List<string>();
			filterHeaders.Add("ORDINA PER");

			filterHeaders.Add("FILTRA PER");

			ordinaData = new OrdinaPerEventi();
			filtraData = new ObservableCollection<FilterItem>();

			// Holds the sort section and then the filter section, in the same order as
			// filterHeaders. FilterCell_Tapped treats sezione 1 as sort and sezione 2 as filter.
			var filterListData = new ObservableCollection<ObservableCollection<FilterItem>>
			{
				ordinaData,
				filtraData
			};


			filterList = new FilterTableView(FilterCell_Tapped, filterHeaders, filterListData);
			filterList.BackgroundColor = Color.Transparent;

			this.filterLayout = new StackLayout() { Children = { filterList } };
			filterLayout.BackgroundColor = Color.FromRgb(240, 242, 243);

			//search
			this.searchBar = new SearchBar
			{
				HeightRequest = 40,

				BackgroundColor = Color.Transparent,
				Placeholder = "Cerca eventi",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			searchList = new CercaEventiListView(ListViewCachingStrategy.RecycleElement, searchData);
			searchList.ItemSelected += SearchEventiCell_Tapped;
			searchList.BackgroundColor = Color.Transparent;

			// A new search clears earlier results and resets paging to the first block. Null or
			// empty text requests nothing.
			searchBar.SearchButtonPressed += (sender, e) =>
			{
				searchData.Clear();
				searchFinished = false;
				testoDaCercare = searchBar.Text;
				searchStart = 0;
				searchEnd = offset - 1;
				if (searchBar.Text != null && searchBar.Text.CompareTo("") != 0)
				{
					cercaEventi(testoDaCercare, searchStart, searchEnd);
				}
			};

			searchBar.TextChanged += (sender, e) =>
			{
			};

			var searchHeader = new Label
			{
				HeightRequest = 40,
				FontSize = 14,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var searchTapGestureRecognizer = new TapGestureRecognizer();
			searchTapGestureRecognizer.Tapped += (s, e) =>
			{
				showSearch();
			};
			searchHeader.GestureRecognizers.Add(searchTapGestureRecognizer);

			// Loads more search results as the user scrolls. With 10 results, index is 7; when
			// item 7 appears and the search is not finished, the bounds move to 10 and 19. Because
			// index must be above 0, no further block is requested when there are 3 or fewer
			// results.
			searchList.ItemAppearing += (sender, e) =>
			{
				EventiListItem o = (EventiListItem)e.Item;

				var index = searchData.Count - reloadLimit;
				if (index > 0 && index < searchData.Count && !searchFinished && o.Equals(searchData[index]))
				{
					searchStart += offset;
					searchEnd += offset;

					cercaEventi(testoDaCercare, searchStart, searchEnd);
				}
			};

			var searchBarLayout = new RelativeLayout
			{
				HeightRequest = 50,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.Transparent
			};

			// With a parent height of 50, the bar's top sits at 50 / 2 - 17 = 8. It has an 8-unit
			// margin on the left and is 16 units narrower than its parent.
			searchBarLayout.Children.Add(searchBar,
						   Constraint.Constant(8),
						   Constraint.RelativeToParent((parent) =>
						   {
							   return parent.Height / 2 - 17;
						   }),
						   Constraint.RelativeToParent((parent) =>
						   {
							   return parent.Width - 16;
						   })
						  );

			this.searchLayout = new StackLayout() { Children = { searchBarLayout, searchList }, VerticalOptions = LayoutOptions.FillAndExpand };
			searchLayout.BackgroundColor = Color.FromRgba(17, 17, 17, 230);

			//list

			this.list = new EventiListView(ListViewCachingStrategy.RecycleElement, listData);
			list.ItemSelected += EventiCell_Tapped;

			var contentLayout = new RelativeLayout();

			list.ItemAppearing += (sender, e) =>
			{
				EventiListItem o = (EventiListItem)e.Item;
			};


			refreshView = new PullToRefreshLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = list,
				RefreshColor = Color.FromRgb(0, 59, 70)
			};

			noEventiLabel = new Label
			{
				FontSize = 26,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				IsVisible = false,
				FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null),
				Text = "Non ci sono eventi da mostrare"

			};

			// The refresh spinner follows the view model's IsBusy, which loadEventi(false) clears
			// when it finishes.
			refreshView.SetBinding<PullToRefreshViewModel>(PullToRefreshLayout.IsRefreshingProperty, vm => vm.IsBusy, BindingMode.OneWay);
			refreshView.SetBinding<PullToRefreshViewModel>(PullToRefreshLayout.RefreshCommandProperty, vm => vm.RefreshCommand);

			// Children are added from bottom to top: the list, the empty label, the search panel,
			// the filter panel, and last the loading page drawn over everything.
			contentLayout.Children.Add(refreshView,
										   Constraint.Constant(0),
										   Constraint.Constant(0),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Width;
										   }),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Height;
										   })
										  );

			contentLayout.Children.Add(noEventiLabel,
										   Constraint.Constant(20),
										   Constraint.Constant(0),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Width - 40;
										   }),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Height;
										   })
										  );

			contentLayout.Children.Add(searchLayout,
										   Constraint.Constant(0),
										   Constraint.Constant(0),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Width;
										   }),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Height;
										   })
										  );

			contentLayout.Children.Add(filterLayout,
									   Constraint.Constant(0),
									   Constraint.Constant(0),
									   Constraint.RelativeToParent((parent) =>
									   {
										   return parent.Width;
									   }),
									   Constraint.RelativeToParent((parent) =>
									   {
										   return parent.Height;
									   })
									  );

			this.loadingIndicator = new ActivityIndicator()
			{
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			var loadingHeaderLabel = new Label()
			{
				TextColor = Color.White,
				FontSize = 16,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Caricamento..."
			};
			this.loadingPage = new StackLayout()
			{
				BackgroundColor = Color.FromHex("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = { loadingIndicator, loadingHeaderLabel }
			};

			loadingIndicator.IsEnabled = false;
			loadingIndicator.IsRunning = false;
			loadingPage.IsVisible = false;
			contentLayout.Children.Add(loadingPage,
										   Constraint.Constant(0),
										   Constraint.Constant(0),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Width;
										   }),
										   Constraint.RelativeToParent((parent) =>
										   {
											   return parent.Height;
										   })
										  );

			Content = contentLayout;

			// Both panels start 2000 units above their place; showSearch and showFilter move them
			// back to 0.
			searchLayout.TranslationY = -2000;
			isSearchVisible = false;

			filterLayout.TranslationY = -2000;
			isFilterVisible = false;

			// The item is checked when the saved categories contain "0", the id it carries.
			bool associazioniSeguite = false;
			if (prefUtente != null)
			{
				associazioniSeguite = prefUtente.CategorieEventi.Split(',').Contains("0");
			}
			associazioniSeguiteItem = new FilterItem { Text = "ASSOCIAZIONI SEGUITE/ISCRITTO", sezione = 2, id = 0, isChecked = associazioniSeguite };


		}

		/// <summary>
		/// On first appearance, categories come from the service if none are cached, otherwise the
		/// filters are built from the cache; the events are then loaded with the overlay. Later,
		/// events reload only when App.needToUpdateEventi is set, and the flag is cleared first.
		/// Both detail-page handlers also call this method when that page disappears.
		/// </summary>
		protected override void OnAppearing()
		{
			if (firstLaunch)
			{
				firstLaunch = false;
				if (Utils.getEventiCategories() == null)
				{
					caricaCategorieEventi();
				}
				else
				{
					popolaFiltri();
				}
				loadEventi(true);
			}
			else if (App.needToUpdateEventi)
			{
				App.needToUpdateEventi = false;
				Device.BeginInvokeOnMainThread(() =>
				{
					popolaFiltri();
					loadEventi(true);
				});
			}

			base.OnAppearing();
		}

		/// <summary>
		/// popolaFiltri runs only when readEventiCategories reports success; the loadEventi call in
		/// OnAppearing does not wait for it.
		/// </summary>
		async void caricaCategorieEventi()
		{
			if (await Utils.readEventiCategories())
			{
				popolaFiltri();
			}
		}


		/// <summary>
		/// Rebuilds the filter section from scratch, in this order: TUTTI (id -1), the
		/// followed-associations item when user_logged is true, CATEGORIE PREFERITE (id -3), then
		/// one item per cached category. With no cached categories, only the special items appear.
		/// </summary>
		void popolaFiltri()
		{
			filtraData.Clear();
			bool tutto = false;
			if (prefUtente != null)
			{
				tutto = prefUtente.CategorieEventi.Contains("-1");
			}
			filtraData.Add(new FilterItem { Text = "TUTTI", sezione = 2, id = -1, isChecked = tutto });

			// When the user_logged key is absent, the followed-associations item is left out.
			if (Application.Current.Properties.ContainsKey("user_logged"))
			{
				if (Convert.ToBoolean(Application.Current.Properties["user_logged"]))
				{
					filtraData.Add(associazioniSeguiteItem);
				}
				else if (filtraData.Contains(associazioniSeguiteItem))
				{
					filtraData.Remove(associazioniSeguiteItem);
				}
			}

			bool prefEventi = false;
			if (prefUtente != null)
			{
				prefEventi = prefUtente.CategorieEventiPreferite;
			}
			filtraData.Add(new FilterItem { Text = "CATEGORIE PREFERITE", sezione = 2, id = -3, isChecked = prefEventi });

			foreach (EventoCategory e in Utils.getEventiCategories() ?? new List<EventoCategory>())
			{
				var count = 0;
				// Counts matches against the saved ids; for a saved value "3,7" and a category
				// with id 7, count is 1.
				foreach (string s in prefUtente.CategorieEventi.Split(','))
				{
					if (s.Equals(e.ID.ToString()))
					{
						count++;
					}
				}

				// A category shows as checked only when its id is saved and favourites mode is
				// off.
				filtraData.Add(new FilterItem
				{
					Text = e.Name.ToUpper(),
					sezione = 2,
					id = e.ID,
					isChecked = !prefUtente.CategorieEventiPreferite && count > 0
				});
			}
			filterList.ReloadData(false);
		}

		/// <summary>
		/// Closes the search panel first, so the two panels are never open together, then opens or
		/// closes the filter panel.
		/// </summary>
		void showFilter()
		{
			if (isSearchVisible)
			{
				searchBar.Unfocus();
				isSearchVisible = false;
				searchLayout.TranslateTo(0, -2000);
			}
			if (isFilterVisible)
			{
				isFilterVisible = false;
				filterLayout.TranslateTo(0, -2000);
			}
			else
			{
				isFilterVisible = true;
				filterLayout.TranslateTo(0, 0);
			}
		}

		/// <summary>
		/// The search text is cleared whether the panel is opening or closing.
		/// </summary>
		void showSearch()
		{
			if (isFilterVisible)
			{
				isFilterVisible = false;
				filterLayout.TranslateTo(0, -2000);
			}
			searchBar.Text = "";
			if (isSearchVisible)
			{
				searchBar.Unfocus();
				isSearchVisible = false;
				searchLayout.TranslateTo(0, -2000);
			}
			else
			{
				isSearchVisible = true;
				searchLayout.TranslateTo(0, 0);
			}
		}

		public void showEventsCategories()
		{
			Navigation.PushModalAsync(new NavigationPage(new CategorieEventiPage(false)));
		}

		/// <summary>
		/// Sort taps select one of the two orders. Filter taps toggle the tapped item and keep
		/// TUTTI, favourites and single categories mutually consistent. Both paths end by saving
		/// the order and categories and reloading the events without the overlay.
		/// </summary>
		void FilterCell_Tapped(object sender, EventArgs args)
		{
			var realm = Realm.GetInstance();
			FilterItem item = (FilterItem)((FilterCell)sender).GetValue(BindingContextProperty);

			if (item.sezione == 1)
			{
				ordinaSelezionato = item.id.ToString();
				item.isChecked = true;
				if (item.id == 1)
				{
					// ToList forces the lazy Select to run, and that is what performs the
					// assignment.
					ordinaData.Where(x => x.id == 2).Select(z => z.isChecked = false).ToList();
				}
				else
				{
					ordinaData.Where(x => x.id == 1).Select(z => z.isChecked = false).ToList();
				}
			}
			else if (item.sezione == 2)
			{
				item.isChecked = !item.isChecked;
				if (item.isChecked)
				{
					if (item.id == -1)
					{
						//tutto
						catSelezionate.Clear();
						//deselect others
						filtraData.Where(x => x.id != -1).Select(z => z.isChecked = false).ToList();
						realm.Write(() =>
						{
							prefUtente.CategorieEventiPreferite = false;
						});
					}
					else if (item.id == -3)
					{
						//categorie preferite
						catSelezionate.Clear();
						//deselect others
						filtraData.Where(x => x.id != -3).Select(z => z.isChecked = false).ToList();


						// Replaces the selection with the id of every EventoCategory stored in
						// Realm.
						foreach (EventoCategory e in Realm.GetInstance().All<EventoCategory>())
						{
							catSelezionate.Add(e.ID.ToString());
						}

						realm.Write(() =>
						{
							prefUtente.CategorieEventiPreferite = true;
						});

					}
					else
					{
						//tutto altro
						if (filtraData.Any(x => x.id == -1))
						{
							filtraData.Where(x => x.id == -1).First().isChecked = false;
							catSelezionate.Remove("-1");
						}
						if (prefUtente.CategorieEventiPreferite)
						{
							foreach (EventoCategory e in Realm.GetInstance().All<EventoCategory>())
							{
								catSelezionate.Remove(e.ID.ToString());
							}
							realm.Write(() =>
							{
								prefUtente.CategorieEventiPreferite = false;
							});

							filtraData.Where(x => x.id == -3).First().isChecked = false;
						}
						catSelezionate.Add(item.id.ToString());
					}
				}
				else
				{
					// Unchecking favourites removes every Realm category id; unchecking any other
					// item removes only its own id, one occurrence.
					if (item.id == -3)
					{
						foreach (EventoCategory e in Realm.GetInstance().All<EventoCategory>())
						{
							catSelezionate.Remove(e.ID.ToString());
						}
						realm.Write(() =>
						{
							prefUtente.CategorieEventiPreferite = false;
						});
					}
					else
					{
						catSelezionate.Remove(item.id.ToString());
					}
				}
			}

			filterList.ReloadData(false);

			//update

			string idCategorie = "";
			// ["3","7"] is saved as "3,7"; an empty selection is saved as "-1".
			if (catSelezionate.Count > 0)
			{
				idCategorie = catSelezionate.Aggregate((i, j) => i + "," + j);
			}
			else
			{
				idCategorie = "-1";
			}

			realm.Write(() =>
			{
				prefUtente.OrdineEventi = ordinaSelezionato;
				prefUtente.CategorieEventi = idCategorie;
			});

			loadEventi(false);

		}


		/// <summary>
		/// Opens the detail page for the chosen event. Setting SelectedItem back to null fires
		/// ItemSelected again with null, which the check above ignores.
		/// </summary>
		void EventiCell_Tapped(object sender, SelectedItemChangedEventArgs e)
		{

			//on select, clear selection both from the list view and the cell
			if (list.SelectedItem != null)
			{
				var pushPage = new DettaglioEvento((list.SelectedItem as EventiListItem).ID, false.ToString(), null);
				pushPage.Disappearing += (s, er) =>
				{
					OnAppearing();
				};
				Navigation.PushAsync(pushPage, App.needAnimation());
			}
			list.SelectedItem = null;
		}


		void SearchEventiCell_Tapped(object sender, SelectedItemChangedEventArgs e)
		{

			//on select, clear selection both from the list view and the cell
			if (searchList.SelectedItem != null)
			{
				var pushPage = new DettaglioEvento((searchList.SelectedItem as EventiListItem).ID, false.ToString(), null);
				pushPage.Disappearing += (s, er) =>
				{
					OnAppearing();
				};
				Navigation.PushAsync(pushPage, App.needAnimation());
			}
			searchList.SelectedItem = null;
		}


		/// <summary>
		/// Appends the items without clearing the list first.
		/// </summary>
		public void eventiListLoaded(List<EventiListItem> eventiList)
		{
			foreach (EventiListItem o in eventiList)
			{
				listData.Add(o);
			}
		}

		public void eventoDetailLoaded()
		{
		}

		/// <summary>
		/// The query is escaped before it is sent. The results are added only if they match the
		/// escaped current testoDaCercare, so a late reply to an earlier search is ignored. A null
		/// reply changes nothing, and an empty block marks the search finished.
		/// </summary>
		public async void cercaEventi(string testoDaCercare, int da, int a)
		{
			testoDaCercare = Uri.EscapeUriString(testoDaCercare);
			searchedList = await Services.searchEventi(testoDaCercare, da.ToString(), a.ToString(), null);
			if (searchedList != null && testoDaCercare == Uri.EscapeUriString(this.testoDaCercare))
			{
				foreach (EventiListItem o in searchedList)
				{
					searchData.Add(o);
				}
				if (searchedList.Count == 0)
				{
					searchFinished = true;
				}
			}
		}

		/// <summary>
		/// Fetches events with the saved order and categories and replaces listData. It then shows
		/// either the list or the empty label. With showLoadingPage the overlay covers the fetch;
		/// otherwise it clears the pull-to-refresh busy flag at the end.
		/// </summary>
		public async void loadEventi(bool showLoadingPage)
		{
			if (showLoadingPage)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = true;
					loadingIndicator.IsRunning = true;
					loadingPage.IsVisible = true;
					loadingPage.FadeTo(1, 0);
				});
			}

			var eventi = await Services.readEventiList(prefUtente.OrdineEventi, prefUtente.CategorieEventi, assoID, null, null);
			listData.Clear();

			// A reply with a non-empty message counts as no events, even when it carries a list.
			if (eventi != null && eventi.events != null && eventi.events.Count > 0 && string.IsNullOrEmpty(eventi.message))
			{
				noEventiLabel.IsVisible = false;
				refreshView.IsVisible = true;
				foreach (EventiListItem o in eventi.events)
				{
					listData.Add(o);
				}
			}
			else
			{
				//mostra nessun evento disponibile
				refreshView.IsVisible = false;
				noEventiLabel.IsVisible = true;
			}

			if (showLoadingPage)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.FadeTo(0, 0);
					loadingPage.IsVisible = false;
				});
			}
			else
			{
				pullToRefreshModel.IsBusy = false;
			}

		}


	}
}
