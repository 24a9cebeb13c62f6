/*
 * Shows the event categories as a full-width list of image tiles and lets the user toggle which
 * ones they are interested in. The page fills its ObservableCollection from the categories cached
 * by Utils, fetching them first if none are cached; in the non-intro case it pre-checks those
 * already stored in Realm. Tapping a row flips its selected flag and check icon. The toolbar
 * command then writes the selected categories to Realm: from the intro flow it adds them and
 * replaces the main page with Home, otherwise it replaces the stored set and closes the modal
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using Xamarin.Forms;
using XLabs.Ioc;

using ModernHttpClient;
using Newtonsoft.Json;
using System.Net.Http;
using XLabs.Platform.Device;
using Associazioni;

namespace Associazioni_PCL
{
    /// <summary>
    /// List of category tiles whose row height of 130 matches the image height in CategorieCell and
    /// the "h=130" passed in the image URL.
    /// </summary>
    public class CategorieEventiListView : ListView
    {
        private ObservableCollection<CategorieListItem> data;
        /// <summary>
        /// Binds the given collection directly, so later adds or replacements in it show up in the
        /// list.
        /// </summary>
        public CategorieEventiListView(ObservableCollection<CategorieListItem> _data)
        {
            this.data = _data;
            this.ItemsSource = data;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.RowHeight = 130;
            this.ItemTemplate = new DataTemplate(typeof(CategorieCell));
        }

        /// <summary>
        /// Leaves ItemsSource unset, so the caller must assign it; CategorieEventiPage does this
        /// once its collection is filled.
        /// </summary>
        public CategorieEventiListView()
        {
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.RowHeight = 130;
            this.ItemTemplate = new DataTemplate(typeof(CategorieCell));
        }
    }

    public class CategorieCell : ViewCell
    {
        /// <summary>
        /// Filled asynchronously by getBaseUrl each time the binding context changes, and used only
        /// to build the image URL.
        /// </summary>
        private String baseUrl;
        private Image categoryImage;

        /// <summary>
        /// Because this is async void, the framework does not wait for it; the image source is set
        /// only after the base URL arrives, and the base handler runs after that.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            await getBaseUrl();

            var item = (CategorieListItem)BindingContext;
            if (item != null)
            {
                IDisplay display = Resolver.Resolve<IDevice>().Display;
                // The image is requested at the screen width and the row height; for example, with
                // base URL B, imageUrl "cat.jpg" and a width of 1080 this becomes B +
                // "/cat.jpg?w=1080&h=130&f=0".
                categoryImage.Source = baseUrl + "/" + item.imageUrl + "?w=" + (display.Width).ToString() + "&h=" + 130 + "&f=0";
            }

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Builds a layered tile: the category image, a dark overlay, the centred title and event
        /// count, and a check icon in the top-right corner.
        /// </summary>
        public CategorieCell() {
            var rootLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            categoryImage = new Image {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 130,
                Aspect = Aspect.AspectFill
            };

            var checkImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 26,
                WidthRequest = 26
            };

            var title = new Label
            {
                TextColor = Color.White,
                FontSize = 26,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.OnPlatform(
                    iOS: "Rubik-Light",
                    Android: "Rubik-Light.ttf#Rubik-Light",
                    WinPhone: null)
            };

            var eventsNum = new Label
            {
                TextColor = Color.FromHex("#FFC033"),
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.OnPlatform(
                    iOS: "Rubik-Regular",
                    Android: "Rubik-Regular.ttf#Rubik-Regular",
                    WinPhone: null)
            };

            // The icon, title and count come from bindings to CategorieListItem properties; only
            // the background image is set in code, since its URL needs the base URL and screen
            // width.
            checkImage.SetBinding(Image.SourceProperty, "checkImg");
            title.SetBinding(Label.TextProperty, "title");
            eventsNum.SetBinding(Label.TextProperty, "eventsNum");

            RelativeLayout shader = new RelativeLayout();
            // Black at alpha 179 of 255, about 70% opaque, so the white title stays readable over
            // any picture.
            shader.BackgroundColor = Color.FromRgba(0, 0, 0, 179);

            // Children are stacked in the order added, so the image goes first and the overlay
            // second to lie beneath the text and icon.
            rootLayout.Children.Add(
                categoryImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            rootLayout.Children.Add(
                shader,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // With the 130 row height the title box spans y 35 to 75 and the count box y 75 to 95,
            // placing the pair around the vertical centre.
            rootLayout.Children.Add(
                title,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Height / 2 - 30; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return 40; }));

            rootLayout.Children.Add(
                eventsNum,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Height / 2 + 10; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return 20; }));

            // A fixed 26x26 icon placed 40 from the right edge and 20 from the top, leaving a 14
            // margin to its right.
            rootLayout.Children.Add(
                checkImage,
                Constraint.RelativeToParent((parent) => { return parent.Width - 40; }),
                Constraint.Constant(20),
                Constraint.Constant(26),
                Constraint.Constant(26));
            
            View = rootLayout ;
        }

        private async Task getBaseUrl()
		{
			baseUrl = await Services.getBaseUrl();
		}
    }

    public class CategorieEventiPage : ContentPage
    {
        /// <summary>
        /// Holds one row per category; the list, cellTapped, goHome and save all read or change
        /// this same collection.
        /// </summary>
        ObservableCollection<CategorieListItem> data;

        ActivityIndicator loadingIndicator;
        StackLayout loadingPage;

        CategorieEventiListView list;

        /// <summary>
        /// True when the page is part of the first-run flow; this selects the toolbar action and
        /// whether stored selections are pre-checked.
        /// </summary>
        bool intro;

        public CategorieEventiPage(Boolean fromIntro)
        {
            intro = fromIntro;

            data = new ObservableCollection<CategorieListItem>();

            Title = "Quali Eventi ti interessano?";
            // In the intro flow the button moves on to Home; otherwise it saves and closes the
            // modal page.
            if (intro) {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "avanti",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() => { goHome(); })
                });
            } else {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "salva",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() => { save(); })
                });
            }

            list = new CategorieEventiListView();
            list.ItemSelected += cellTapped;
            list.SeparatorVisibility = SeparatorVisibility.None;

            var rootLayout = new RelativeLayout();

            rootLayout.Children.Add(
                    list,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));

            loadingIndicator = new ActivityIndicator
            {
                Color = Color.White,
                HeightRequest = 36,
                WidthRequest = 36,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var loadingText = new Label
            {
                Text = "Caricamento...",
                TextColor = Color.White,
                FontSize = 16,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.OnPlatform(
                    iOS: "Rubik-Regular",
                    Android: "Rubik-Regular.ttf#Rubik-Regular",
                    WinPhone: null)
            };

            loadingPage = new StackLayout {
                BackgroundColor = Color.FromHex("#111111"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    loadingIndicator,
                    loadingText
                }
            };

            // The loading overlay is added after the list so it covers it; it starts hidden and is
            // shown only while categories are fetched.
            rootLayout.Children.Add(
                loadingPage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsRunning = false;
            loadingPage.IsVisible = false;

            Content = rootLayout;

			// A null cache means the categories have not been read yet, so they are loaded
			// asynchronously; otherwise the rows are built at once from the cache.
			if (Utils.getEventiCategories() == null) {
                loadEventiCategories();
            } else {
            
                // In the intro flow nothing has been chosen yet, so every row starts unchecked.
                if (intro)
                {
                    foreach (EventoCategory category in Utils.getEventiCategories())
                    {
                        data.Add(new CategorieListItem { 
                            id = category.ID, 
                            title = category.Name, 
                            eventsNum = category.EventNumber.ToString() + " Eventi",
                            checkImg = "eventscheckno.png",
                            isSelected = false,
                            imageUrl = category.Image
                        });
                    }
                }
                else 
                {
                    // AsEnumerable makes the Any check below run in memory over the stored
                    // categories, matching them to the cached ones by ID.
                    var savedCategories = Realm.GetInstance().All<EventoCategory>().AsEnumerable();

                    foreach (EventoCategory category in Utils.getEventiCategories())
                    {
                        if (savedCategories.Any(X => X.ID == category.ID))
                        {
                            data.Add(new CategorieListItem
                            {
                                id = category.ID,
                                title = category.Name,
                                eventsNum = category.EventNumber.ToString() + " Eventi",
                                checkImg = "eventscheckyes.png",
                                isSelected = true,
                                imageUrl = category.Image
                            });
                        }
                        else
                        {
                            data.Add(new CategorieListItem
                            {
                                id = category.ID,
                                title = category.Name,
                                eventsNum = category.EventNumber.ToString() + " Eventi",
                                checkImg = "eventscheckno.png",
                                isSelected = false,
                                imageUrl = category.Image
                            });
                        }
                    }
                }

                // The list was created without a source, so it starts showing the rows only here.
                list.ItemsSource = data;
            }
        }

        /// <summary>
        /// Uses selection as a tap: the row's flag is flipped and the selection is then cleared so
        /// the same row can be tapped again.
        /// </summary>
        private void cellTapped(object sender, SelectedItemChangedEventArgs e) {
            var listView = (CategorieEventiListView)sender;

            var item = (CategorieListItem)listView.SelectedItem;
            // Clearing SelectedItem at the end raises ItemSelected again with no selection; this
            // null check makes that second call do nothing.
            if (item != null)
            {
                if (item.isSelected)
                {
                    item.isSelected = false;
                    item.checkImg = "eventscheckno.png";
                }
                else
                {
                    item.isSelected = true;
                    item.checkImg = "eventscheckyes.png";
                }
                // Writing the item back to its own index raises a Replace change on the
                // ObservableCollection, which has the list redraw that row with its new check
                // icon.
                data[data.IndexOf(item)] = item;
            }

            //Deselect Row.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Saves the first choice of categories and leaves the intro flow; at least one category
        /// must be selected.
        /// </summary>
        private void goHome() {
			
			List<EventoCategory> l = new List<EventoCategory>();
            foreach (CategorieListItem c in data) {
                if (c.isSelected) {
                    // The full category is looked up by ID, so the stored copy carries ParentID
                    // and EventNumber, which the list row does not hold.
                    l.Add(Utils.getEventoCategory(c.id));
                }
            }
            if (l.Count > 0) {
                foreach (EventoCategory category in l) {
					var realm = Realm.GetInstance();
                    // A fresh EventoCategory is built from the looked-up one and added in its own
                    // write transaction, one per selected category.
                    realm.Write(() => {
                        realm.Add(new EventoCategory
                        {
                            ID = category.ID,
                            ParentID = category.ParentID,
                            Name = category.Name,
                            Image = category.Image,
                            EventNumber = category.EventNumber
                        }, update: false);
                    });
                }
                // The new Home is registered with App and also set as the main page, so the intro
                // pages are replaced rather than stacked.
                Home h = new Home(false);
                App.setHomePage(h);
                Application.Current.MainPage = h;
            } else {
                DisplayAlert("Attenzione", "Devi selezionare almeno una categoria", "Ok");
            }
        }

        /// <summary>
        /// Replaces the stored categories with the current selection and closes the page; with
        /// nothing selected it only shows a warning and leaves storage unchanged.
        /// </summary>
        private void save()
        {
            var realm = Realm.GetInstance();

            List<EventoCategory> l = new List<EventoCategory>();
            foreach (CategorieListItem c in data)
            {
                if (c.isSelected)
                {
                    l.Add(Utils.getEventoCategory(c.id));
                }
            }
            if (l.Count > 0)
            {
                // All stored categories are removed first and committed, so the result is exactly
                // the current selection rather than a merge with the earlier one.
                var eventCategories = realm.All<EventoCategory>();
                using (var transaction = realm.BeginWrite())
                {
                    realm.RemoveRange(eventCategories);
                    transaction.Commit();
                }
                foreach (EventoCategory category in l)
                {
                    realm.Write(() => {
                        realm.Add(new EventoCategory
                        {
                            ID = category.ID,
                            ParentID = category.ParentID,
                            Name = category.Name,
                            Image = category.Image,
                            EventNumber = category.EventNumber
                        }, update: false);
                    });
                }
                // Closes this page, which is shown as a modal outside the intro flow.
                Navigation.PopModalAsync();
            }
            else
            {
                DisplayAlert("Attenzione", "Devi selezionare almeno una categoria", "Ok");
            }

        }

        /// <summary>
        /// Fetches the categories through Utils while showing the loading overlay, then builds the
        /// rows the same way the constructor does when the cache is already filled.
        /// </summary>
        private async void loadEventiCategories()
        {

            // UI changes are posted to the main thread; the overlay fades in over 200 ms.
            Device.BeginInvokeOnMainThread(() =>
            {
                loadingIndicator.IsEnabled = true;
                loadingIndicator.IsRunning = true;
                loadingPage.IsVisible = true;
                loadingPage.FadeTo(1, 200);
            });

            // When the read reports failure no rows are added, so the list stays empty and only
            // the overlay is hidden.
            if (await Utils.readEventiCategories()) {
                if (intro)
                {
                    foreach (EventoCategory category in Utils.getEventiCategories()) 
                    {
                        data.Add(new CategorieListItem { 
                            id = category.ID, 
                            title = category.Name, 
                            eventsNum = category.EventNumber.ToString() + " Eventi",
                            checkImg = "eventscheckno.png",
                            isSelected = false,
                            imageUrl = category.Image
                        });
                    }
                } else {
                    // Categories already stored in Realm mark which rows start checked when the
                    // page is opened again to edit the choice.
                    var savedCategories = Realm.GetInstance().All<EventoCategory>();

                    foreach (EventoCategory category in Utils.getEventiCategories()) {
                        if (savedCategories.Any(X => X.ID == category.ID))
                        {
                            data.Add(new CategorieListItem
                            {
                                id = category.ID,
                                title = category.Name,
                                eventsNum = category.EventNumber.ToString() + " Eventi",
                                checkImg = "eventscheckyes.png",
                                isSelected = true,
                                imageUrl = category.Image
                            });
                        }
                        else 
                        {
                            data.Add(new CategorieListItem { 
                                id = category.ID, 
                                title = category.Name, 
                                eventsNum = category.EventNumber.ToString() + " Eventi",
                                checkImg = "eventscheckno.png",
                                isSelected = false,
                                imageUrl = category.Image
                            });
                        }
                    }
                }

                list.ItemsSource = data;
            }

            // The overlay is hidden whether or not the read succeeded.
            Device.BeginInvokeOnMainThread(() =>
            {
                loadingIndicator.IsEnabled = false;
                loadingIndicator.IsRunning = false;
                loadingPage.FadeTo(0, 200);
                loadingPage.IsVisible = false;
            });
        }
    }
}
