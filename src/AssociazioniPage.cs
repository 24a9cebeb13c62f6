/*
 * Builds a list page of associations with a pull-to-refresh list, a slide-down search panel and a
 * slide-down filter panel, all stacked in one RelativeLayout. The user's sort order and category
 * filter are kept in the first Realm FiltriUtente record, created with defaults if none exists.
 * Filter taps rewrite that record and then reload the list from it through
 * Services.readAssociazioniList. Search results are fetched in pages of ten as the user scrolls.
 * OnAppearing loads categories and the list on first display, and afterwards reloads only when
 * App.needToUpdateAssociazioni is set.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms.GoogleMaps;
using XLabs.Forms.Controls;
using Refractored.XamForms.PullToRefresh;
using Associazioni_PCL;
using Realms;
using System.Linq;

namespace Associazioni
{
    /// <summary>
    /// Page class; the constructor only builds views and reads preferences, and the first data load
    /// waits for OnAppearing.
    /// </summary>
    public class AssociazioniPage : ContentPage
    {
        RelativeLayout mainLayout;
        /// <summary>
        /// Holds the latest page returned by the search service; it is replaced on every call to
        /// cercaAssociazioni.
        /// </summary>
        List<AssociazioniListItem> searchedList = new List<AssociazioniListItem>();
        AssociazioniListView list;
        FilterTableView filterList;
        StackLayout filterLayout;
        /// <summary>
        /// Tracks whether filterLayout is slid into view, so that showFilter and showSearch can
        /// toggle it and keep only one panel open.
        /// </summary>
        bool isFilterVisible;
        StackLayout searchLayout;
        CercaAssociazioniListView searchList;
        bool isSearchVisible;
        /// <summary>
        /// Backing collection of the main list; loadAssociazioni clears it and refills it on each
        /// reload.
        /// </summary>
        ObservableCollection<AssociazioniListItem> listData;
        /// <summary>
        /// Backing collection of the search list; it grows one page at a time and is cleared only
        /// when a new search starts.
        /// </summary>
        ObservableCollection<AssociazioniListItem> searchData;

        /// <summary>
        /// Page size for search paging. It is static so that the searchEnd initializer can read it.
        /// </summary>
        static int offset = 10;
        string testoDaCercare = "";
        /// <summary>
        /// Inclusive range sent to the search service; with offset 10 the pages are 0..9, then
        /// 10..19, and so on.
        /// </summary>
        int searchStart = 0;
        int searchEnd = (offset - 1);
        /// <summary>
        /// How many items before the end of the search results the next page is requested.
        /// </summary>
        int reloadLimit = 3;
        /// <summary>
        /// Set once a search page comes back empty, so that scrolling stops asking for more pages.
        /// </summary>
        bool searchFinished = false;
        SearchBar searchBar;
        /// <summary>
        /// Selected category IDs as strings. "-1" stands for all categories, and "0" is the id of
        /// the followed-associations filter item.
        /// </summary>
        List<string> catSelezionate = new List<string>();
        /// <summary>
        /// Selected sort id as a string: "1" for alphabetical, "2" for distance.
        /// </summary>
        String ordinaSelezionato = "1";
        ObservableCollection<FilterItem> ordinaData;
        ObservableCollection<FilterItem> filtraData;
        ActivityIndicator loadingIndicator;
        StackLayout loadingPage;
        PullToRefreshViewModel pullToRefreshModel;
        /// <summary>
        /// One instance is kept for the page's lifetime so that popolaFiltri can add or remove the
        /// same object by reference, depending on login state.
        /// </summary>
        FilterItem associazioniSeguiteItem = null;
        /// <summary>
        /// The persisted preference record; its values drive every reload of the main list.
        /// </summary>
        FiltriUtente prefUtente = null;
        /// <summary>
        /// Makes OnAppearing run the initial load only once; later appearances depend on
        /// App.needToUpdateAssociazioni.
        /// </summary>
        bool firstLaunch = true;
        Label noAssociazioniLabel;
        PullToRefreshLayout refreshView;

        public AssociazioniPage()
        {
            // The view model becomes the binding context so that refreshView's IsRefreshing and
            // RefreshCommand bindings resolve against it.
            pullToRefreshModel = new PullToRefreshViewModel(this);
            this.BindingContext = pullToRefreshModel;

            listData = new ObservableCollection<AssociazioniListItem>();
            searchData = new ObservableCollection<AssociazioniListItem>();

            // Separate handlers for the main list and the search list, because each one reads
            // SelectedItem from its own list type.
            EventHandler<SelectedItemChangedEventArgs> eventHandler = new EventHandler<SelectedItemChangedEventArgs>(AssociazioneCell_Tapped);
            EventHandler<SelectedItemChangedEventArgs> searchEventHandler = new EventHandler<SelectedItemChangedEventArgs>(SearchAssociazioneCell_Tapped);
            Command filterCommand = new Command(() =>
            {
                showFilter();
            });

            Command searchCommand = new Command(() =>
            {
                showSearch();
            });

            // Both toolbar buttons toggle overlay panels; each toggle also closes the other panel.
            this.ToolbarItems.Add(new ToolbarItem()
            {
                Text = "Search",
                Icon = "ic_search.png",
                Order = ToolbarItemOrder.Primary,
                Command = searchCommand
            });

            this.ToolbarItems.Add(new ToolbarItem()
            {
                Text = "Filtro",
                Icon = "ic_filter.png",
                Order = ToolbarItemOrder.Primary,
                Command = filterCommand
            });



            // The first stored FiltriUtente record is used as the single preferences object.
            var realm = Realm.GetInstance();
            var elements = realm.All<FiltriUtente>();
            // When no record exists, one is written with defaults: all categories ("-1") and
            // alphabetical order ("1") for associations and events.
            if (elements.Count() > 0)
            {
                prefUtente = elements.AsEnumerable().First();
            }
            else
            {
                var nuoviFiltri = new FiltriUtente
                {
                    CategorieAssociazioni = "-1",
                    OrdineAssociazioni = "1",
                    CategorieEventiPreferite = false,
                    CategorieEventi = "-1",
                    OrdineEventi = "1"
                };
                realm.Write(() =>
                {
                    realm.Add(nuoviFiltri);
                });
                prefUtente = nuoviFiltri;
            }
            // The stored comma-separated string becomes the working list; for example "3,7" gives
            // ["3","7"], and the default "-1" gives ["-1"].
            catSelezionate = prefUtente.CategorieAssociazioni.Split(',').ToList();
            ordinaSelezionato = prefUtente.OrdineAssociazioni;

            // Checked when the stored categories include the "0" entry. It is added to the filter
            // list by popolaFiltri only for a logged-in user.
            associazioniSeguiteItem = new FilterItem()
            {
                Text = "ASSOCIAZIONI SEGUITE/ISCRITTO",
                sezione = 2,
                id = 0,
                isChecked = prefUtente.CategorieAssociazioni.Split(',').Contains("0")
            };


            List<String> filterHeaders = new List<string>
            {
                "ORDINA PER",
                "FILTRA PER"
            };

            // The sort section builds its own items from the stored preference and from device
            // location.
            ordinaData = new OrdinaPerAssociazioni();
            filtraData = new ObservableCollection<FilterItem>();

            ObservableCollection<ObservableCollection<FilterItem>> collection = new ObservableCollection<ObservableCollection<FilterItem>>
            {
                ordinaData, filtraData
            };

            // Two sections in header order: sort options (sezione 1) and category filters (sezione
            // 2). Every cell tap goes to FilterCell_Tapped.
            filterList = new FilterTableView(FilterCell_Tapped, filterHeaders, collection);
            filterList.BackgroundColor = Color.Transparent;
            filterLayout = new StackLayout
            {
                Children = { filterList }
            };
            this.filterLayout.BackgroundColor = Color.FromRgb(240, 242, 243);

            //search
            this.searchBar = new SearchBar
            {
                HeightRequest = 40,
                BackgroundColor = Color.Transparent,
                Placeholder = "Cerca associazioni",
                FontFamily = Device.OnPlatform(
                "Rubik-Regular",
                "Rubik-Regular.ttf#Rubik-Regular",
                null)
            };
            // Search results use their own list view and collection, separate from the main list.
            this.searchList = new CercaAssociazioniListView(ListViewCachingStrategy.RetainElement, searchData);
            this.searchList.ItemSelected += searchEventHandler;
            this.searchList.BackgroundColor = Color.Transparent;

            // A new search resets paging to the first range and clears old results. The service is
            // called only for non-empty text, so an empty query just leaves the list empty.
            searchBar.SearchButtonPressed += delegate
            {
                searchData.Clear();
                searchFinished = false;
                testoDaCercare = searchBar.Text;
                searchStart = 0;
                searchEnd = (offset - 1);
                if (searchBar.Text != null && searchBar.Text.CompareTo("") != 0)
                {
                    cercaAssociazioni(testoDaCercare, searchStart, searchEnd);
                }
            };
            searchBar.TextChanged += (sender, e) =>
            {
            };
            Label closeLabel = new Label()
            {
                HeightRequest = 40,
                FontSize = 14,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "annulla"
            };
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += delegate (object s, EventArgs er)
            {
                showSearch();
            };
            closeLabel.GestureRecognizers.Add(closeTap);

            // Infinite scroll: when the item reloadLimit places from the end appears, the range
            // moves forward by offset and the next page is requested. For example, with 10 results
            // reloadIndex is 7, so when searchData[7] appears the range becomes 10..19.
            searchList.ItemAppearing += delegate (object sender, ItemVisibilityEventArgs e)
            {
                var item = (AssociazioniListItem)e.Item;
                // The reloadIndex > 0 check stops paging when fewer than four results are loaded,
                // since such a short page cannot be followed by more.
                int reloadIndex = searchData.Count - reloadLimit;
                if (reloadIndex > 0 && reloadIndex < searchData.Count && !searchFinished)
                {
                    if (item.Equals(searchData[reloadIndex]))
                    {
                        searchStart += offset;
                        searchEnd += offset;
                        cercaAssociazioni(testoDaCercare, searchStart, searchEnd);
                    }
                }
            };
            RelativeLayout searchTopLayout = new RelativeLayout()
            {
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };

            // The search bar is centred vertically in its 50-unit bar, with 8-unit side margins.
            searchTopLayout.Children.Add(searchBar,
                      Constraint.Constant(8),
                      Constraint.RelativeToParent((parent) => { return parent.Height / 2 - 17; }),
                      Constraint.RelativeToParent((parent) => { return parent.Width - 16; }));

            this.searchLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { searchTopLayout, searchList }
            };
            searchLayout.BackgroundColor = Color.FromRgba(17, 17, 17, 230);

            //fine search

            list = new AssociazioniListView(ListViewCachingStrategy.RetainElement, listData);
            // Selecting an item opens its detail page; AssociazioneCell_Tapped then clears the
            // selection so the same row can be tapped again.
            list.ItemSelected += eventHandler;

            refreshView = new PullToRefreshLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = list,
                RefreshColor = Color.FromRgb(0, 59, 70)

            };
            // The spinner follows the view model's IsBusy flag, and pulling runs its
            // RefreshCommand.
            refreshView.SetBinding<PullToRefreshViewModel>(PullToRefreshLayout.IsRefreshingProperty, vm => vm.IsBusy, BindingMode.OneWay);
            refreshView.SetBinding<PullToRefreshViewModel>(PullToRefreshLayout.RefreshCommandProperty, vm => vm.RefreshCommand);


            this.noAssociazioniLabel = new Label()
            {
                FontSize = 26,
                TextColor = Color.FromRgb(0, 59, 70),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.OnPlatform(
                "Rubik-Light",
                "Rubik-Light.ttf#Rubik-Light",
                null)
            };
            noAssociazioniLabel.IsVisible = false;
            noAssociazioniLabel.Text = "Non ci sono associazioni da mostrare";

            // Children are added in z-order: list, empty-state label, search panel, filter panel,
            // and the loading overlay on top of all.
            mainLayout = new RelativeLayout();

            mainLayout.Children.Add(refreshView,
                      Constraint.Constant(0),
                      Constraint.Constant(0),
                      Constraint.RelativeToParent((parent) => { return parent.Width; }),
                      Constraint.RelativeToParent((parent) => { return parent.Height; }));

            mainLayout.Children.Add(noAssociazioniLabel,
                      Constraint.Constant(20),
                      Constraint.Constant(0),
                      Constraint.RelativeToParent((parent) => { return parent.Width - 40; }),
                      Constraint.RelativeToParent((parent) => { return parent.Height; }));


            // The search and filter panels cover the whole page, and they are hidden by moving
            // them off-screen rather than by IsVisible.
            mainLayout.Children.Add(searchLayout,
                      Constraint.Constant(0),
                      Constraint.Constant(0),
                      Constraint.RelativeToParent((parent) => { return parent.Width; }),
                      Constraint.RelativeToParent((parent) => { return parent.Height; }));

            mainLayout.Children.Add(filterLayout,
                      Constraint.Constant(0),
                      Constraint.Constant(0),
                      Constraint.RelativeToParent((parent) => { return parent.Width; }),
                      Constraint.RelativeToParent((parent) => { return parent.Height; }));

            this.loadingIndicator = new ActivityIndicator
            {
                Color = Color.White,
                HeightRequest = 36,
                WidthRequest = 36,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            Label loadingLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Caricamento...",
                FontFamily = Device.OnPlatform(
                "Rubik-Regular",
                "Rubik-Regular.ttf#Rubik-Regular",
                null)
            };

            this.loadingPage = new StackLayout
            {
                BackgroundColor = Color.FromHex("#111111"),

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { loadingIndicator, loadingLabel }
            };
            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsRunning = false;
            loadingPage.IsVisible = false;

            // The loading overlay is added last so it covers every panel while a load runs.
            mainLayout.Children.Add(loadingPage,
                      Constraint.Constant(0),
                      Constraint.Constant(0),
                      Constraint.RelativeToParent((parent) => { return parent.Width; }),
                      Constraint.RelativeToParent((parent) => { return parent.Height; }));

            this.Content = mainLayout;



            // Both panels start 2000 units above the page, which is the hidden position used by
            // the 500 ms TranslateTo toggles.
            this.searchLayout.TranslationY = -2000;
            isSearchVisible = false;

            this.filterLayout.TranslationY = -2000;
            isFilterVisible = false;




        }

        private void yx(object s, EventArgs er)
        {
            OnAppearing();
        }
        private void yy(object s, EventArgs er)
        {
            OnAppearing();
        }

        /// <summary>
        /// Rebuilds the category section from scratch. It must run after the categories are cached,
        /// because it reads them through Utils.getAssociazioniCategories.
        /// </summary>
        private void popolaFiltri()
        {
            filtraData.Clear();
            // This check is on the raw stored string, not on the split list, so "TUTTE" is checked
            // whenever "-1" appears anywhere in it.
            filtraData.Add(new FilterItem()
            {
                Text = "TUTTE",
                sezione = 2,
                id = -1,
                isChecked = prefUtente.CategorieAssociazioni.Contains("-1")
            });

            // The followed-associations item is shown only when the "user_logged" application
            // property exists and converts to true.
            if (Application.Current.Properties.ContainsKey("user_logged"))
            {
                bool logged = Convert.ToBoolean(Application.Current.Properties["user_logged"]);

                if (logged)
                {
                    filtraData.Add(associazioniSeguiteItem);
                }
                else
                {
                    if (filtraData.Contains(associazioniSeguiteItem))
                    {
                        filtraData.Remove(associazioniSeguiteItem);
                    }
                }
            }

            // If the category cache is null, the loop runs over an empty list and only the fixed
            // items are shown.
            List<AssociazioneCategory> catAssList = Utils.getAssociazioniCategories();

            foreach (AssociazioneCategory item in catAssList ?? new List<AssociazioneCategory>())
            {
                int corrispondenze = 0;

                // A category is checked when its ID matches one of the stored comma-separated
                // values exactly; for example, with "3,17", ID 7 stays unchecked.
                string[] userCats = prefUtente.CategorieAssociazioni.Split(',');
                foreach (string userCat in userCats)
                {
                    if (userCat.Equals(item.ID.ToString()))
                    {
                        corrispondenze++;
                    }
                }

                filtraData.Add(
                                new FilterItem()
                                {
                                    Text = item.Name.ToUpper(),
                                    sezione = 2,
                                    id = item.ID,
                                    isChecked = corrispondenze > 0
                                }
                               );

            }

            // Redraws the filter table so that the rebuilt items and check marks are shown.
            this.filterList.ReloadData(false);

        }

        /// <summary>
        /// Toggles the filter panel and closes the search panel first if it is open, unfocusing the
        /// search bar so the keyboard goes away.
        /// </summary>
        private void showFilter()
        {
            //chiudo search
            if (isSearchVisible)
            {
                searchBar.Unfocus();
                isSearchVisible = false;
                this.searchLayout.TranslateTo(0, -2000, 500);
            }

            //gestisco filter
            if (isFilterVisible)
            {
                isFilterVisible = false;
                this.filterLayout.TranslateTo(0, -2000, 500);
            }
            else
            {
                isFilterVisible = true;
                this.filterLayout.TranslateTo(0, 0, 500);
            }
        }
        private void showSearch()
        {
            //chiudo filter
            if (isFilterVisible)
            {
                isFilterVisible = false;
                this.filterLayout.TranslateTo(0, -2000, 500);
            }

            //gestisco search
            searchBar.Text = "";
            // The text is cleared on both opening and closing, while any results already in
            // searchData stay until the next search.
            if (isSearchVisible)
            {
                searchBar.Unfocus();
                isSearchVisible = false;
                this.searchLayout.TranslateTo(0, -2000, 500);
            }
            else
            {
                isSearchVisible = true;
                this.searchLayout.TranslateTo(0, 0, 500);
            }
        }

        /// <summary>
        /// Handles a tap on either filter section, updates the check marks and catSelezionate,
        /// saves both preferences to Realm, and reloads the list without the loading overlay.
        /// </summary>
        private void FilterCell_Tapped(object sender, EventArgs e)
        {

            var realm = Realm.GetInstance();

            // The tapped cell's binding context is its FilterItem, and sezione tells which section
            // it belongs to.
            FilterItem selectedCell = (FilterItem)((FilterCell)sender).BindingContext;
            if (selectedCell.sezione == 1)//ordinaList
            {
                ordinaSelezionato = selectedCell.id.ToString();
                selectedCell.isChecked = true;

                // Sort options are exclusive: choosing one unchecks the other. ToList forces the
                // lazy Select to run, and that is where isChecked is actually set.
                if (selectedCell.id == 1)
                    ordinaData.Where(x => x.id == 2).Select(z => z.isChecked = false).ToList();
                else
                    ordinaData.Where(x => x.id == 1).First().isChecked = false;
            }
            else if (selectedCell.sezione == 2)//filtroList
            {
                // Category items toggle, and the new state decides whether the id is added to
                // catSelezionate or removed from it.
                selectedCell.isChecked = !selectedCell.isChecked;
                if (selectedCell.isChecked)
                {
                    // Checking "TUTTE" clears every other selection, and the -1 id is added again
                    // further below, leaving ["-1"].
                    if (selectedCell.id == -1)
                    {
                        catSelezionate.Clear();
                        filtraData.Where(x => x.id != -1).Select(z => z.isChecked = false).ToList();
                    }
                    else if (filtraData.Any(x => x.id == -1))
                    {
                        // Checking a specific category removes "TUTTE". For example, with ["-1"],
                        // tapping category 5 leaves ["5"].
                        filtraData.Where(x => x.id == -1).First().isChecked = false;
                        catSelezionate.Remove("-1");
                    }

                    catSelezionate.Add(selectedCell.id.ToString());
                }
                else
                {

                    // Unchecking the last category leaves the list empty, and it is saved as "-1"
                    // below.
                    catSelezionate.Remove(selectedCell.id.ToString());
                }

            }
            filterList.ReloadData(false);

            // The selections are joined with commas for storage; for example ["3","7"] becomes
            // "3,7", and an empty list becomes "-1".
            string idCategorie = "";
            if (catSelezionate.Count > 0)
            {
                idCategorie = catSelezionate.Aggregate((i, j) => i + "," + j);
            }
            else
            {
                idCategorie = "-1";
            }

            // Both preferences are changed inside a Realm write transaction, because prefUtente is
            // a managed Realm object.
            realm.Write(() =>
            {
                prefUtente.OrdineAssociazioni = ordinaSelezionato;
                prefUtente.CategorieAssociazioni = idCategorie;
            });

            // The reload reads the values just written to prefUtente.
            loadAssociazioni(false);


        }
        /// <summary>
        /// Opens the detail page for the selected association. A change reported by that page
        /// reloads the list, and leaving it runs OnAppearing again, which checks
        /// App.needToUpdateAssociazioni.
        /// </summary>
        private void AssociazioneCell_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (list.SelectedItem != null)
            {
                DettaglioAssociazione dettaglioAssociazione = new DettaglioAssociazione((((AssociazioniListView)sender).SelectedItem as AssociazioniListItem).ID);
                dettaglioAssociazione.notifyChange += cellChanged;
                dettaglioAssociazione.Disappearing += delegate (object s, EventArgs er){
                    OnAppearing();
                };
                Navigation.PushAsync(dettaglioAssociazione, App.needAnimation());
            }
            // Clearing the selection fires ItemSelected again with a null item, which the
            // SelectedItem check above ignores.
            list.SelectedItem = null;
        }
        private void SearchAssociazioneCell_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (searchList.SelectedItem != null)
            {
                DettaglioAssociazione dettaglioAssociazione = new DettaglioAssociazione((((CercaAssociazioniListView)sender).SelectedItem as AssociazioniListItem).ID);
                dettaglioAssociazione.Disappearing += delegate (object s, EventArgs er)
                {
                    OnAppearing();
                };
                dettaglioAssociazione.notifyChange += cellChanged;
                Navigation.PushAsync(dettaglioAssociazione, App.needAnimation());
            }
            searchList.SelectedItem = null;
        }

        private void cellChanged(object sender, EventArgs e)
        {
            loadAssociazioni(true);
        }

        /// <summary>
        /// Appends the given items to the main list without clearing it first.
        /// </summary>
        public void associazioniListLoaded(List<AssociazioniListItem> associazioniList)
        {
            foreach (AssociazioniListItem associazione in associazioniList)
            {
                listData.Add(associazione);
            }

        }

        /// <summary>
        /// Fetches one page of search results for the range da..a and appends it to searchData.
        /// </summary>
        public async void cercaAssociazioni(string testoDaCercare, int da, int a)
        {
            // The text is URI-escaped before it goes to the service, and the same escaping is used
            // in the staleness check below.
            testoDaCercare = Uri.EscapeUriString(testoDaCercare);
            searchedList = await Services.searchAssociazioni(testoDaCercare, da.ToString(), a.ToString());
            // Results are dropped if the user started another search while this request was
            // running, which is detected by comparing with the current search text.
            if (searchedList != null && testoDaCercare == Uri.EscapeUriString(this.testoDaCercare))
            {
                foreach (AssociazioniListItem associazione in searchedList)
                {
                    searchData.Add(associazione);
                }
                // An empty page marks the search as exhausted, so ItemAppearing requests no more
                // pages.
                if (searchedList.Count == 0)
                {
                    searchFinished = true;
                }
            }
        }

        /// <summary>
        /// Shows the loading overlay, downloads and caches the categories, then builds the filters
        /// and loads the list. On failure it only hides the overlay.
        /// </summary>
        private async void loadAssociazioniCategories()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                loadingIndicator.IsEnabled = true;
                loadingIndicator.IsRunning = true;
                loadingPage.IsVisible = true;
                loadingPage.FadeTo(1, 0);
            });
            // Once this succeeds, popolaFiltri can read the categories from the cache.
            var loaded = await Utils.readAssociazioniCategories();
            if (loaded)
            {
                popolaFiltri();
                loadAssociazioni(true);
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

        /// <summary>
        /// Reloads the main list from the saved sort and category preferences. Pass true to cover
        /// the page with the loading overlay, or false for pull-to-refresh and filter changes.
        /// </summary>
        public async void loadAssociazioni(bool showLoadingPage)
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

            // The old items are cleared only after the request returns, so the previous list stays
            // visible while it loads.
            List<AssociazioniListItem> associazioniList = await Services.readAssociazioniList(prefUtente.OrdineAssociazioni, prefUtente.CategorieAssociazioni);
            listData.Clear();


            // A null or empty result hides the list and shows the "no associations" label in its
            // place.
            if (associazioniList != null && associazioniList.Count > 0)
            {
                noAssociazioniLabel.IsVisible = false;
                refreshView.IsVisible = true;
                foreach (AssociazioniListItem associazione in associazioniList)
                {
                    listData.Add(associazione);
                }
            }
            else
            {
                refreshView.IsVisible = false;
                noAssociazioniLabel.IsVisible = true;
            }

            // Only the loading mode that was used is ended: the overlay in one case, the
            // pull-to-refresh spinner through IsBusy in the other.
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

        /// <summary>
        /// Runs when the page first shows and again when a detail page opened from here disappears.
        /// </summary>
        protected override void OnAppearing()
        {
            // On the first appearance, cached categories let the page build the filters and load
            // at once; otherwise they are downloaded first.
            if (firstLaunch)
            {
                firstLaunch = false;
                List<AssociazioneCategory> associazioniCategories = Utils.getAssociazioniCategories();
                if (associazioniCategories != null)
                {
                    popolaFiltri();
                    loadAssociazioni(true);
                }
                else
                {
                    loadAssociazioniCategories();
                }
            }
            else
            {
                // Later appearances reload only when the App-level flag is set. The flag is
                // cleared before reloading, so one request leads to one reload.
                if (App.needToUpdateAssociazioni)
                {
                    App.needToUpdateAssociazioni = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        popolaFiltri();
                        loadAssociazioni(true);
                    });

                }
            }

            base.OnAppearing();


        }

        /// <summary>
        /// Sort-option items. "ALFABETICO" is always present, and "DISTANZA" is added only once
        /// both device coordinates are non-empty.
        /// </summary>
        public class OrdinaPerAssociazioni : ObservableCollection<FilterItem>
        {
            String lat, longi;
            public OrdinaPerAssociazioni() : base()
            {
                // getLatLong runs without being awaited, so the coordinates are usually not known
                // yet when the checks below run. In that case getLatLong adds the distance item
                // itself later.
                getLatLong();

                var realm = Realm.GetInstance();
                var elements = realm.All<FiltriUtente>();
                // Check states come from the saved preference when a record exists; otherwise
                // alphabetical order is checked.
                if (elements.Count() > 0)
                {
                    FiltriUtente prefUtente = elements.AsEnumerable().First();


                    Add(new FilterItem()
                    {
                        Text = "ALFABETICO",
                        sezione = 1,
                        id = 1,
                        isChecked = prefUtente.OrdineAssociazioni.Equals("1")
                    });

                    // The distance item is added here only if both coordinates were already set
                    // while getLatLong ran.
                    if ((!String.IsNullOrEmpty(lat)) && (!String.IsNullOrEmpty(longi)))
                    {
                        Add(new FilterItem()
                        {
                            Text = "DISTANZA",
                            sezione = 1,
                            id = 2,
                            isChecked = prefUtente.OrdineAssociazioni.Equals("2")
                        });
                    }
                }
                else
                {
                    Add(new FilterItem()
                    {
                        Text = "ALFABETICO",
                        sezione = 1,
                        id = 1,
                        isChecked = true
                    });

                    if ((!String.IsNullOrEmpty(lat)) && (!String.IsNullOrEmpty(longi)))
                    {
                        Add(new FilterItem()
                        {
                            Text = "DISTANZA",
                            sezione = 1,
                            id = 2,
                            isChecked = false
                        });
                    }
                }
            }

            /// <summary>
            /// Reads the device coordinates. The Count == 1 check stops DISTANZA from being added a
            /// second time when the constructor has already added it.
            /// </summary>
            async void getLatLong()
            {
                lat = await Utils.getDeviceLatitude();
                longi = await Utils.getDeviceLongitude();

                //posizione arrivata dopo la costruzione: aggiungo la distanza
                if (Count == 1 && (!String.IsNullOrEmpty(lat)) && (!String.IsNullOrEmpty(longi)))
                {
                    // The check state is read again from the first stored FiltriUtente record,
                    // because this may run after the page has changed that record.
                    Add(new FilterItem()
                    {
                        Text = "DISTANZA",
                        sezione = 1,
                        id = 2,
                        isChecked = Realm.GetInstance().All<FiltriUtente>().AsEnumerable().First().OrdineAssociazioni.Equals("2")
                    });
                }
            }
        }

    }
}
