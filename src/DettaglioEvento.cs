/*
 * Shows the detail page for one event, fetched by its ID. The constructor builds an empty view
 * tree. The first OnAppearing calls loadEvento, which awaits the device position, asks Services
 * for the event, fills the labels and appends content blocks, website rows, organizer rows and a
 * parent-event row. A full-screen loading overlay covers the page until the data has arrived; a
 * null result pops the page instead. A floating button toggles a dark menu with calendar, map and
 * navigator entries, and the subscribe button switches participation through Services. The shared
 * eventoItem is read by most handlers, so before loading finishes they see an empty placeholder
 * item.
 */
using System;
using Xamarin.Forms;
using Associazioni_PCL;
using Rg.Plugins.Popup.Services;
using System.Net.NetworkInformation;
using Realms;
using Plugin.Settings;
using Newtonsoft.Json;
using System.Globalization;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using EasyEncryption;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms.GoogleMaps;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace Associazioni
{
    public class DettaglioEvento : ContentPage
    {
        /// <summary>
        /// ID of the event shown here; it is sent both in the detail request and in the participate
        /// and unparticipate calls.
        /// </summary>
        private int eventoID;
        /// <summary>
        /// Starts as an empty EventiDetailItem so toolbar and menu handlers have an object to read
        /// before loading; loadEvento replaces it with the service result, which may be null.
        /// </summary>
        private EventiDetailItem eventoItem;
        private Label eventoName;
        private Label eventoDate;
        private Image eventoImage;
        /// <summary>
        /// Frame image drawn over eventoImage; it is 4 px wider and 2 px taller than the photo, so
        /// the photo sits inside it with a 2 px margin on each side.
        /// </summary>
        private Image eventoImageMask;
        private Label eventoOra;
        private Label eventoDistanza;

        /// <summary>
        /// Receives the "children" content blocks, each preceded by its website and organizer rows;
        /// it sits in mainStack directly below centerLayout.
        /// </summary>
        private StackLayout blockStack;
        /// <summary>
        /// Participation tick overlaid on the event picture; loadEvento and the subscribe handler
        /// show it only while the event counts as subscribed.
        /// </summary>
        private Image checkImage;

        private StackLayout loadingPage;
        private ActivityIndicator loadingIndicator;


        /// <summary>
        /// Remembers whether the floating menu is open, so the next tap can pick the matching
        /// button icon.
        /// </summary>
        private bool menuImageSelected;

        private ScrollView mainScrollView;
        private StackLayout mainStack;
        /// <summary>
        /// Top section of the page: header, time and distance, subscribe button and price.
        /// loadEvento later appends the ticket info, the non-"children" blocks and, when there is
        /// no "children" block, the website and organizer rows.
        /// </summary>
        private StackLayout centerLayout;


        private Image buttonImage;
        private Label ticketPrice;
        private Button subscribeButton;

        /// <summary>
        /// Passed unchanged to Services.eventNOPartecipate and to the DettaglioEvento opened for
        /// the parent event.
        /// </summary>
        private string fromProfile;

		/// <summary>
		/// May be null. noPartecipate checks it before calling updateEventi. It is also forwarded
		/// to Utils.getBlock and to the parent-event page.
		/// </summary>
		private IGestisciEventi listener;

        private RelativeLayout mainRelative;
        /// <summary>
        /// Makes OnAppearing load the event only the first time, not on every return from a page
        /// pushed on top of this one.
        /// </summary>
        private bool firstLaunch;
        /// <summary>
        /// Filled asynchronously by getBaseUrl and used as the prefix of the main and parent image
        /// URLs.
        /// </summary>
        private string baseUrl;

        /// <summary>
        /// Builds the whole view tree with empty labels. Apart from the base URL request, nothing
        /// is fetched here; the event loads on first appearance.
        /// </summary>
        public DettaglioEvento(int eventoID, string fromProf, IGestisciEventi lis)
        {             
            getBaseUrl();
			listener = lis;
            fromProfile = fromProf;
            Title = "EVENTO";
            this.eventoID = eventoID;
            eventoItem = new EventiDetailItem();
            firstLaunch = true;
                                         
            Command cmd = new Command(() => share());  
                     
            // The toolbar item's command runs share(), whatever its Text says.
            ToolbarItems.Add(new ToolbarItem { Text = "Search", Icon = "ic_share.png", Order = ToolbarItemOrder.Primary, Command = cmd });
            BackgroundColor = Color.FromRgb(240, 242, 243);            
            eventoName = new Label { FontSize = 26, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            eventoDate = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            eventoImage = new Image { Aspect = Aspect.AspectFill };
            eventoImageMask = new Image { Source = "event_detail_mask" };          
            checkImage = new Image { Aspect = Aspect.AspectFit, Source = "eventscheckyes" };

            RelativeLayout imageRelative = new RelativeLayout
            {
                HeightRequest = 170,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            imageRelative.Children.Add(
                eventoImage,
                Constraint.RelativeToParent((parent) =>
                {
                    // Centres the 140-wide photo. On a 360-wide parent x = 180 - 70 = 110, so it
                    // spans 110..250. Its top at 1 and height 168 keep it inside the 170-high
                    // mask.
                    return parent.Width * 0.5 - 70; 
                }),
                Constraint.Constant(1),
                Constraint.Constant(140),
                Constraint.Constant(168));
            imageRelative.Children.Add(
                eventoImageMask,
                Constraint.RelativeToParent((parent) =>
                {
                    // The 144-wide mask is centred the same way (180 - 72 = 108). It starts 2 px
                    // left of and 1 px above the photo, so it frames the photo.
                    return parent.Width * 0.5 - 72; 
                }),
                Constraint.Constant(0),
                Constraint.Constant(144),
                Constraint.Constant(170));
            imageRelative.Children.Add(
                checkImage,
                Constraint.RelativeToParent((parent) =>
                {
                    // The tick starts 23 px right of centre and 11 px down. On a 360-wide parent
                    // it spans x 203..227, over the upper right part of the photo.
                    return parent.Width * 0.5 + 23;
                }),
                Constraint.Constant(11),
                Constraint.Constant(24),
                Constraint.Constant(24));

            StackLayout eventoNameStack = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(50, 16, 50, 0),
                Spacing = 16,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { eventoName, eventoDate, imageRelative }
            };

            Label eventoOraTitolo = new Label { Text = "DALLE ORE", FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromRgb(201, 144, 54), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            eventoOra = new Label { FontSize = 26, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromRgb(201, 144, 54), FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            StackLayout eventoOraStack = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(16, 16, 16, 16),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { eventoOraTitolo, eventoOra }
            };

            Label eventoDistanzaTitolo = new Label { Text = "DISTANZA", FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            eventoDistanza = new Label { FontSize = 26, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            StackLayout eventoDistanzaStack = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(16, 16, 16, 16),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { eventoDistanzaTitolo, eventoDistanza }
            };

            // The white background of this row shows through the 1 px gaps left around and between
            // the two halves, so the gaps read as divider lines.
            RelativeLayout oraDistanzaLayout = new RelativeLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 90,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            oraDistanzaLayout.Children.Add(
                eventoOraStack,
                Constraint.Constant(0),
                Constraint.Constant(1),
                Constraint.RelativeToParent((parent) =>
                {
                    // Each half is width/2 - 0.5 wide, and the right one starts at width/2 + 0.5.
                    // A 360-wide row gives 0..179.5 and 180.5..360, with a 1 px white gap between
                    // them. A top of 1 and height 88 in the 90-high row leave 1 px lines above and
                    // below.
                    return parent.Width * 0.5 - 0.5;
                }),
                Constraint.Constant(88));
            oraDistanzaLayout.Children.Add(
                eventoDistanzaStack,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5 + 0.5;
                }),
                Constraint.Constant(1),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5 - 0.5;
                }),
                Constraint.Constant(88));

            // The text and colours here give the not-subscribed look. loadEvento resets them from
            // eventoItem.Subscribed and then attaches the Clicked handler.
            subscribeButton = new Button
            {
                BackgroundColor = Color.FromRgb(255, 192, 51),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "PARTECIPA ALL'EVENTO", BorderRadius = 23, FontSize = 12, FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            StackLayout eventoStack = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 86,
                Padding = new Thickness(50, 0, 50, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { subscribeButton }
            };

            ticketPrice = new Label { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null) };
            ContentView ticketPriceLayout = new ContentView { BackgroundColor = Color.White, Padding = new Thickness(30, 30, 30, 30), Content = ticketPrice };

            // Stays empty unless loadEvento finds at least one "children" block.
            blockStack = new StackLayout { Spacing = 0 };

            centerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
                Children = { eventoNameStack, oraDistanzaLayout, eventoStack, ticketPriceLayout }
            };

            // Children order matters: loadEvento appends the parent-event row after blockStack, so
            // that row ends up at the very bottom of the scrollable content.
            mainStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { centerLayout, blockStack }
            };

            mainScrollView = new ScrollView
            {
                Content = mainStack
            };

            // Children are layered in the order added: scroll view, menu overlay, floating button,
            // loading overlay. Later children draw on top, so the loading overlay hides everything
            // and the button stays reachable above the open menu.
            mainRelative = new RelativeLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            mainRelative.Children.Add(
                mainScrollView,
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

            // Dark, mostly opaque overlay holding the three menu entries; it stays hidden until
            // the floating button toggles it.
            RelativeLayout menuLayout = new RelativeLayout
            {
                BackgroundColor = Color.FromRgba(17, 17, 17, 230),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            menuLayout.IsVisible = false;

            Image calendarioImage = new Image { WidthRequest = 80, HeightRequest = 80, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Source = "ic_menu_calendar" };
            Label calendarioLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.StartAndExpand, TextColor = Color.White, Text = "CALENDARIO", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            StackLayout calendarioLayout = new StackLayout { HeightRequest = 120, Spacing = 8, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { calendarioImage, calendarioLabel } };

            TapGestureRecognizer tapGestureRecognizerCalendario = new TapGestureRecognizer();
            tapGestureRecognizerCalendario.NumberOfTapsRequired = 1;
            // The calendar entry reads StartDate and EndDate from eventoItem, so it depends on
            // loadEvento having finished.
            tapGestureRecognizerCalendario.Tapped += (s, e) =>
            {
                addCalendario();
            };
            calendarioLayout.GestureRecognizers.Add(tapGestureRecognizerCalendario);

            Image mapImage = new Image { WidthRequest = 80, HeightRequest = 80, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Source = "ic_menu_maps" };
            Label mapLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, Text = "MAPPA", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            StackLayout mapLayout = new StackLayout { HeightRequest = 120, Spacing = 8, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { mapImage, mapLabel } };
            TapGestureRecognizer tapGestureRecognizerMap = new TapGestureRecognizer();
            tapGestureRecognizerMap.Tapped += (s, e) =>
            {
                // Both coordinate strings must be present and non-empty; Mappa receives the whole
                // eventoItem, not just the coordinates.
                if ((eventoItem.Position != null) &&
                    (eventoItem.Position.Latitude != null) && (eventoItem.Position.Latitude.Length > 0) &&
                    (eventoItem.Position.Longitude != null) && (eventoItem.Position.Longitude.Length > 0))
                {
                    Mappa map = new Mappa(eventoItem);
                    // App.needAnimation supplies the animate flag used for every navigation call
                    // on this page.
                    Navigation.PushAsync(map, App.needAnimation());
                }
                else
                {
                    DisplayAlert("Attenzione", "Posizione dell'associazione non disponibile. Riprovare.", "OK");
                }
            };
            mapLayout.GestureRecognizers.Add(tapGestureRecognizerMap);

            Image turnImage = new Image { WidthRequest = 80, HeightRequest = 80, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Source = "ic_menu_nav" };
            TapGestureRecognizer tapGestureRecognizerTurn = new TapGestureRecognizer();
            tapGestureRecognizerTurn.NumberOfTapsRequired = 1;
            tapGestureRecognizerTurn.Tapped += (s, e) =>
            {
                lanciaTurnByTurn();
            };
            turnImage.GestureRecognizers.Add(tapGestureRecognizerTurn);
            Label turnLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, Text = "NAVIGATORE", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            StackLayout turnLayout = new StackLayout { HeightRequest = 120, Spacing = 8, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { turnImage, turnLabel } };

            menuLayout.Children.Add(
                calendarioLayout,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    // The three square cells, each width/2 wide, form a 2x2 grid W high with one
                    // cell unused. The grid is centred vertically with its top at (H - W)/2. On a
                    // 360x640 page that is y 140, with 180 px cells.
                    return (parent.Height - parent.Width) * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5;
                }));

            menuLayout.Children.Add(
                mapLayout,
                Constraint.RelativeToParent((parent) =>
                {
                    // The map cell sits beside the calendar cell, in the right column of the same
                    // row.
                    return parent.Width * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return (parent.Height - parent.Width) * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5;
                }));

            menuLayout.Children.Add(
                turnLayout,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    // (H - W)/2 + W/2 = H/2, so this cell starts exactly below the calendar cell.
                    // On 360x640 both formulas give y 320.
                    return parent.Height * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.5;
                }));

            mainRelative.Children.Add(
                menuLayout,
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

            buttonImage = new Image { HeightRequest = 80, WidthRequest = 80, Aspect = Aspect.AspectFit, Source = "ic_open_float_menu" };
            TapGestureRecognizer buttonImageTap = new TapGestureRecognizer();
            buttonImageTap.Tapped += (s, e) =>
            {
                // The icon is picked from the state before menuImageSelected flips: opening shows
                // the close icon, and closing restores the open icon.
                buttonImage.Source = menuImageSelected ? "ic_open_float_menu" : "ic_close_float_menu_ev";
                menuLayout.IsVisible = !menuLayout.IsVisible;
                menuImageSelected = !menuImageSelected;
            };
            buttonImage.GestureRecognizers.Add(buttonImageTap);
            mainRelative.Children.Add(
                buttonImage,
                Constraint.RelativeToParent((parent) =>
                {
                    // The 80 px image plus a 16 px margin puts the button 16 px from the right and
                    // bottom edges; its size comes from the image's width and height requests.
                    return parent.Width - (80 + 16);
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height - (80 + 16);
                }));
            
            loadingIndicator = new ActivityIndicator { Color = Color.White, HeightRequest = 36, WidthRequest = 36, VerticalOptions = LayoutOptions.EndAndExpand };
            Label loadingLabel = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Caricamento...", FontSize = 16, FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            loadingPage = new StackLayout
            {
                BackgroundColor = Color.FromHex("#111111"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { loadingIndicator, loadingLabel }
            };
            // Added last so it covers the whole page while loadEvento runs.
            mainRelative.Children.Add(
                loadingPage,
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
            Content = mainRelative;
        }

        protected override void OnAppearing()
        {    
            // The flag is cleared before loading, so re-appearing after a pushed page is popped
            // does not rebuild or duplicate the content.
            if (firstLaunch)
            {
                firstLaunch = false;
                loadEvento();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Opens the platform map app with directions to the event, or shows an alert and returns
        /// if a coordinate is missing. The coordinates are parsed with the invariant culture, so
        /// "45.07" reads as 45.07 in any device locale; text that is not a number makes Parse
        /// throw.
        /// </summary>
        private void lanciaTurnByTurn()
        {
            if ((eventoItem.Position == null) || string.IsNullOrEmpty(eventoItem.Position.Latitude) || string.IsNullOrEmpty(eventoItem.Position.Longitude))
            {
                DisplayAlert("Attenzione", "Posizione dell'associazione non disponibile. Riprovare.", "OK");
                return;
            }
            double doubleLat = double.Parse(eventoItem.Position.Latitude, NumberStyles.Float, CultureInfo.InvariantCulture);
            double doubleLon = double.Parse(eventoItem.Position.Longitude, NumberStyles.Float, CultureInfo.InvariantCulture);
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // On iOS the raw coordinate strings go straight into an Apple Maps daddr
                    // query.
                    Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?daddr={0},{1}", eventoItem.Position.Latitude, eventoItem.Position.Longitude)));
                    break;
                case Device.Android:
                    // double.ToString uses the current culture, which in decimal-comma locales
                    // gives "45,07". Replace turns this back into "45.07", as the geo URI needs.
                    string latString = doubleLat.ToString().Replace(",", ".");
                    string lonString = doubleLon.ToString().Replace(",", ".");
                    // Any platform other than iOS and Android falls through the switch, and
                    // nothing opens.
                    Device.OpenUri(new Uri(String.Format("geo:0,0?q={0},{1}", latString, lonString)));
                    break;
            }
        }

        /// <summary>
        /// Adds the event to the device calendar through Utils.Reminder. The start and end times
        /// come from eventoItem, and the outcome arrives in the callback.
        /// </summary>
        private void addCalendario()
        {
            // StartDate and EndDate hold seconds since 1970 as strings. They are parsed with the
            // current culture, converted by ConvertFromUnixTimestamp and then shifted to local
            // time. Parse throws on an empty or null string, as found on the placeholder item.
            DateTime date = ConvertFromUnixTimestamp(Double.Parse(eventoItem.StartDate));
            DateTime dateEnd = ConvertFromUnixTimestamp(Double.Parse(eventoItem.EndDate));
            Utils.Reminder.AddEvent(date.ToLocalTime(), dateEnd.ToLocalTime(), eventoItem.Title, "", string.Empty, success =>
            {
                // The outcome is saved in Settings whether it is true or false.
                Settings.AddedToCalendar = success;
                if (success)
                {
                    // The alerts are posted to the main thread because the callback is not
                    // guaranteed to run there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Complimenti", "Evento aggiunto con successo al calendario", "OK");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Errore", "Non è stato possibile aggiungere l'evento al calendario", "OK");
                    });
                }
            }, "4242016400");
        }

        /// <summary>
        /// Pops this page itself, with App.needAnimation's flag, and returns true so the platform
        /// does not handle the back press again.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync(App.needAnimation());
            return true;
        }
        /// <summary>
        /// Loads the event and fills the page once. It shows the overlay, awaits the device
        /// position and the detail request, then fills the labels and builds the dynamic rows. It
        /// wires the scroll and subscribe handlers and hides the overlay. On a null result it pops
        /// the page instead.
        /// </summary>
        public async void loadEvento()
        {
            // Shows the overlay on the main thread. FadeTo(1, 0) restores full opacity at once,
            // undoing an earlier instant fade-out.
            Device.BeginInvokeOnMainThread(() =>
            {
                loadingIndicator.IsEnabled = true;
                loadingIndicator.IsRunning = true;
                loadingPage.IsVisible = true;
                loadingPage.FadeTo(1, 0);
            });

            // Latitude and longitude are awaited one after the other, before the request that
            // sends them with the event ID.
            string deviceLatitude = await Utils.getDeviceLatitude();
            string deviceLongitude = await Utils.getDeviceLongitude();

            string uuid = "YOUR_DEVICE_UUID";
            // This replaces the placeholder item. If the result is null, the else branch pops the
            // page and the overlay is never hidden.
            eventoItem = await Services.readEventiDetail(eventoID, uuid, deviceLatitude, deviceLongitude);

            if (eventoItem != null)
            {
                eventoName.Text = eventoItem.Title;
                eventoDate.Text = eventoItem.Date;
                eventoOra.Text = eventoItem.Hour;
                if ((eventoItem.Distance != null) && (eventoItem.Distance.Length > 0))
                {
                    // Only the text before the first comma is kept: "12,7" becomes "12 km". A
                    // value without a comma is shown whole, followed by " km".
                    eventoDistanza.Text = eventoItem.Distance.Split(new[] { ',' })[0] + " km";
                }
                else
                {
                    eventoDistanza.Text = "n.d.";
                }

                // The requested size 280x336 is twice the 140x168 frame the photo fills.
                eventoImage.Source = baseUrl + "/" + eventoItem.Image + "?w=280&h=336&f=0";

                if (eventoItem.Subscribed)
                {
                    checkImage.IsVisible = true;
                }
                else
                {
                    checkImage.IsVisible = false;
                }

                // A price of exactly 0 shows the free label. Any other value is formatted by
                // ToString in the current culture.
                if (eventoItem.Price == 0)
                {
                    ticketPrice.Text = "Ingresso: GRATUITO";
                }
                else
                {
                    ticketPrice.Text = "Ingresso: € " + eventoItem.Price.ToString();
                }
                // Ticket info is added right after the price row and before any content block.
                if ((eventoItem.TicketInfo != null) && (eventoItem.TicketInfo.Length > 0))
                {
                    centerLayout.Children.Add(stackTicketInfo());
                }
                // childrenAdded decides where the website and organizer rows go; elementAdded
                // decides how the floating button reacts to scrolling.
                bool childrenAdded = false;
                bool elementAdded = false;
                for (int i = 0; i < eventoItem.Contents.Count; i++)
                {
                    // Each "children" block goes into blockStack, preceded by its own website and
                    // organizer rows. Every other block is appended to centerLayout in the order
                    // the server returned them.
                    if (eventoItem.Contents[i].type.Equals("children"))
                    {
                        if ((eventoItem.Website != null) && (eventoItem.Website.Length > 0))
                        {
                            blockStack.Children.Add(stackWebsite());
                        }
                        blockStack.Children.Add(stackOrganizer());
                        blockStack.Children.Add(Utils.getBlock(eventoItem.Contents[i], Navigation, listener));
                        childrenAdded = true;
                    }
                    else
                    {
                        elementAdded = true;
                        centerLayout.Children.Add(Utils.getBlock(eventoItem.Contents[i], Navigation, listener));
                    }
                }
                // The parent row is appended to mainStack after blockStack, so it is the last
                // thing on the page.
                if (eventoItem.Parent != null)
                {
                    mainStack.Children.Add(stackFather());
                }
                // With no "children" block, the website and organizer rows go at the end of
                // centerLayout, after the other blocks.
                if (!childrenAdded)
                {
                    if ((eventoItem.Website != null) && (eventoItem.Website.Length > 0))
                    {
                        centerLayout.Children.Add(stackWebsite());
                    }
                    centerLayout.Children.Add(stackOrganizer());
                }
                // With elementAdded, the button hides once the bottom of the viewport reaches the
                // bottom of centerLayout. For example, ScrollY 400 plus height 600 gives 1000,
                // which hides it if centerLayout is 950 high. Without elementAdded, the button
                // shows only at ScrollY 0.
                mainScrollView.Scrolled += (object sender, ScrolledEventArgs e) =>
                {
                    if(elementAdded)
                    {
                        if (mainScrollView.ScrollY + mainScrollView.Height >= centerLayout.Height)
                        {
                            buttonImage.IsVisible = false;
                        }
                        else
                        {
                            buttonImage.IsVisible = true;
                        }
                    }
                    else
                    {
                        if(mainScrollView.ScrollY == 0)
                        {
                            buttonImage.IsVisible = true;
                        }
                        else
                        {
                            buttonImage.IsVisible = false;
                        }
                    }
                };
                // The initial button look and tick follow the Subscribed value returned by the
                // server.
                subscribeButton.Text = eventoItem.Subscribed ? "CANCELLA PARTECIPAZIONE" : "PARTECIPA ALL'EVENTO";
                subscribeButton.TextColor = eventoItem.Subscribed ? Color.White : Color.FromRgb(0, 59, 70);
                subscribeButton.BackgroundColor = eventoItem.Subscribed ? Color.FromRgb(0, 59, 70) : Color.FromRgb(255, 192, 51);
                if (eventoItem.Subscribed)
                {
                    checkImage.IsVisible = true;
                }
                else
                {
                    checkImage.IsVisible = false;
                }
                // The handler is attached here rather than in the constructor because it reads the
                // loaded eventoItem. Login is taken from the "user_logged" entry in
                // Application.Current.Properties, and a missing key counts as not logged in.
                subscribeButton.Clicked += async (sender, e) =>
                {
                    if (Application.Current.Properties.ContainsKey("user_logged"))
                    {
                        if (Convert.ToBoolean(Application.Current.Properties["user_logged"]))
                        {
                            // The button and tick switch to the opposite state before the request
                            // runs. eventoItem.Subscribed itself changes only inside partecipate
                            // or noPartecipate, once the service answers.
                            subscribeButton.Text = !eventoItem.Subscribed ? "CANCELLA PARTECIPAZIONE" : "PARTECIPA ALL'EVENTO";
                            subscribeButton.TextColor = !eventoItem.Subscribed ? Color.White : Color.FromRgb(0, 59, 70);
                            subscribeButton.BackgroundColor = !eventoItem.Subscribed ? Color.FromRgb(0, 59, 70) : Color.FromRgb(255, 192, 51);
                            if (!eventoItem.Subscribed)
                            {
                                checkImage.IsVisible = true;
                            }
                            else
                            {
                                checkImage.IsVisible = false;
                            }
                            // The branch uses the state from before the click: subscribed leads to
                            // noPartecipate, not subscribed to partecipate.
                            if (eventoItem.Subscribed)
                            {
                                noPartecipate();
                            }
                            else
                            {
                                partecipate();
                            }
                        }
                        else
                        {
                            showAlert();
                        }
                    }
                    else
                    {
                        showAlert();
                    }
                };

                // The overlay is hidden only on this path, after every row and handler is in
                // place.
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
                // With no event to show, the page leaves the navigation stack.
                await Navigation.PopAsync(App.needAnimation());
            }
        }

        /// <summary>
        /// Shares the title, the date and hour joined by a space, and the website URL through
        /// Plugin.Share, with no extra options. It reads eventoItem as it stands at tap time.
        /// </summary>
        private void share()
        {
            CrossShare.Current.Share(new ShareMessage
            {
                Title = eventoItem.Title,
                Text = eventoItem.Date + " " + eventoItem.Hour,
                Url = eventoItem.Website
            }, null);
        }

        /// <summary>
        /// Builds the ticket-info section. Its 30 px side padding and white background line it up
        /// with the price row above.
        /// </summary>
        private StackLayout stackTicketInfo()
        {
            Label ticketInfoTitle = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "Ticket info",
                FontFamily = Device.OnPlatform("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null)
            };
            Label ticketInfoLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),                
                Text = eventoItem.TicketInfo,
                FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            StackLayout layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(30, 0, 30, 0),
                Spacing = 0,
                Children = { ticketInfoTitle, ticketInfoLabel}
            };
            return layout;
        }

        /// <summary>
        /// Builds one tappable website row inside a container whose 1 px top and bottom padding
        /// leave thin gaps to neighbouring rows.
        /// </summary>
        private StackLayout stackWebsite()
        {
            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(0, 1, 0, 1)
            };
            {
                // The surrounding bare braces only limit the scope of these locals.
                Image websiteImage = new Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    Source = "ic_world"
                };

                RelativeLayout imageLayout = new RelativeLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 20, 0)
                };
                // The icon is placed at x 8, y 1 in a 28x19 box inside its relative layout.
                imageLayout.Children.Add(
                    websiteImage,
                    Constraint.Constant(8),
                    Constraint.Constant(1),
                    Constraint.Constant(28),
                    Constraint.Constant(19));

                StackLayout textStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Label textLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
                textLabel.Text = "SITO WEB EVENTO";
                Label websiteLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
                
                websiteLabel.Text = eventoItem.Website;
                textStack.Children.Add(textLabel);
                textStack.Children.Add(websiteLabel);
                Image arrowImage = new Image { Aspect = Aspect.AspectFit, Source = "ic_arrow", HorizontalOptions = LayoutOptions.EndAndExpand };
                StackLayout stackRowLayout = new StackLayout
                {
                    Spacing = 8,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { textStack, arrowImage }
                };
                StackLayout layoutWebsite = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(16, 16, 16, 16),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { imageLayout, stackRowLayout },
                    BackgroundColor = Color.White
                };
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += (s, e) =>
                {                    
                    // Opens eventoItem.Website in the browser at tap time.
                    CrossShare.Current.OpenBrowser(eventoItem.Website);
                };
                layoutWebsite.GestureRecognizers.Add(tapGestureRecognizer);
                layout.Children.Add(layoutWebsite);
            }
            return layout;
        }

        /// <summary>
        /// Builds one tappable row per organizer, in list order. An empty list gives an empty
        /// container with just its padding.
        /// </summary>
        private StackLayout stackOrganizer()
        {
            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(0, 1, 0, 1)
            };
            for (int i = 0; i < eventoItem.Organizers.Count; i++)
            {
                Image organizerImage = new Image
                {
                    Aspect = Aspect.AspectFill,
                    Source = "organizer"
                };
                RelativeLayout imageLayout = new RelativeLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 20, 0)
                };
                imageLayout.Children.Add(
                    organizerImage,
                    Constraint.Constant(8),
                    Constraint.Constant(1),
                    Constraint.Constant(28),
                    Constraint.Constant(19));

                StackLayout textStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Label textLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
                textLabel.Text = "ORGANIZZATO DA";
                Label organizerNameLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
                organizerNameLabel.Text = eventoItem.Organizers[i].Name;
                textStack.Children.Add(textLabel);
                textStack.Children.Add(organizerNameLabel);
                Image arrowImage = new Image { Aspect = Aspect.AspectFit, Source = "ic_arrow", HorizontalOptions = LayoutOptions.EndAndExpand };
                StackLayout stackRowLayout = new StackLayout
                {
                    Spacing = 8,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { textStack, arrowImage }
                };
                StackLayout layoutOrganizer = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(16, 16, 16, 16),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { imageLayout, stackRowLayout },
                    BackgroundColor = Color.White,
                    BindingContext = new Tag { tag = i }
                };
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    // The sender is the tapped row; its Tag gives the organizer index, whose ID
                    // opens the association detail page.
                    Tag t = (Tag)((StackLayout)s).BindingContext;
                    DettaglioAssociazione dettaglioAssociazione = new DettaglioAssociazione(eventoItem.Organizers[t.tag].ID);
                    Navigation.PushAsync(dettaglioAssociazione, App.needAnimation());
                };
                layoutOrganizer.GestureRecognizers.Add(tapGestureRecognizer);
                layout.Children.Add(layoutOrganizer);
            }
            return layout;
        }

        /// <summary>
        /// Builds a card for the parent event: masked picture with a tick, date and hour, title
        /// with an arrow, distance and subevent count. Each text field is set only when the server
        /// sent it. Tapping pushes a new DettaglioEvento for the parent, reusing fromProfile and
        /// listener.
        /// </summary>
        private StackLayout stackFather()
        {
            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(0, 20, 0, 20),
                BackgroundColor = Color.White
            };
            Label headerLabel = new Label { FontSize = 26, TextColor = Color.FromRgb(0, 59, 70), HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = Color.White, FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            headerLabel.Text = "Sottoevento di";
            layout.Children.Add(headerLabel);
            Image parentMaskImage = new Image { Aspect = Aspect.AspectFit, Source = "event_list_mask" };
            Image parentImage = new Image { WidthRequest = 60, HeightRequest = 65, Aspect = Aspect.AspectFill };
            if (eventoItem.Parent.Image != null)
            {
                // Unlike the main image, no size query is appended here.
                parentImage.Source = baseUrl + "/" + eventoItem.Parent.Image;
            }
            RelativeLayout imageRelative = new RelativeLayout
            {
                HeightRequest = 71,
                WidthRequest = 64,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Image partecipateIcon = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "eventscheckyes",
                IsVisible = eventoItem.Parent.Subscribed
            };                      
            // The photo sits at 2,3 with size 60x65, inside the 64x71 mask drawn at the origin.
            // The tick at x 40 covers the mask's top right corner.
            imageRelative.Children.Add(
                parentImage,
                Constraint.Constant(2),
                Constraint.Constant(3),
                Constraint.Constant(60),
                Constraint.Constant(65));
            imageRelative.Children.Add(
                parentMaskImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(64),
                Constraint.Constant(71));
            imageRelative.Children.Add(
                partecipateIcon,
                Constraint.Constant(40),
                Constraint.Constant(0),
                Constraint.Constant(24),
                Constraint.Constant(24));
            Label eventDateLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), HorizontalOptions = LayoutOptions.Start, FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            if (eventoItem.Parent.Date != null)
            {
                eventDateLabel.Text = eventoItem.Parent.Date;
            }
            Image timeImage = new Image { Aspect = Aspect.AspectFit, Source = "ic_clock", HorizontalOptions = LayoutOptions.EndAndExpand };
            Label timeLabel = new Label { FontSize = 13, TextColor = Color.FromRgba(0, 59, 70, 128), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            if (eventoItem.Parent.Hour != null)
            {
                timeLabel.Text = eventoItem.Parent.Hour;
            }
            StackLayout eventDateLayout = new StackLayout
            {
                Spacing = 4,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { eventDateLabel, timeImage, timeLabel }
            };
            Label titleLabel = new Label { FontSize = 16, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            if (eventoItem.Parent.Title != null)
            {
                titleLabel.Text = eventoItem.Parent.Title;
            }
            Image arrowImage = new Image { Aspect = Aspect.AspectFit, Source = "ic_arrow", HorizontalOptions = LayoutOptions.EndAndExpand };
            StackLayout titleLayout = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { titleLabel, arrowImage }
            };
            Label distanceLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(201, 144, 54), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            if (eventoItem.Parent.Distance != null)
            {
                // Same comma split as the main distance: "3,4" becomes "3 km".
                distanceLabel.Text = eventoItem.Parent.Distance.Split(new[] { ',' })[0] + " km";
            }
            else
            {
                distanceLabel.Text = "Distanza n.d.";
            }
            Label dot = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), Text = "•", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            Label numEventsLabel = new Label { FontSize = 13, TextColor = Color.FromRgb(0, 59, 70), FontAttributes = FontAttributes.Bold, FontFamily = Device.OnPlatform("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null) };
            // ChildrenNumber is nullable; when it is null this label stays empty while the dot
            // still shows.
            if (eventoItem.Parent.ChildrenNumber.HasValue)
            {
                numEventsLabel.Text = eventoItem.Parent.ChildrenNumber.ToString() + " sottoeventi";
            }
            StackLayout distanceLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { distanceLabel, dot, numEventsLabel }
            };
            StackLayout titleHeaderLayout = new StackLayout
            {
                Padding = new Thickness(16, 0, 0, 0),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { eventDateLayout, titleLayout, distanceLayout }
            };
            StackLayout mainRowLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(16, 16, 16, 16),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { imageRelative, titleHeaderLayout },
                BackgroundColor = Color.Transparent
            };
            layout.Children.Add(mainRowLayout);
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                DettaglioEvento dettaglioEvento = new DettaglioEvento(eventoItem.Parent.ID, fromProfile, listener);
                Navigation.PushAsync(dettaglioEvento, App.needAnimation());
            };
            mainRowLayout.GestureRecognizers.Add(tapGestureRecognizer);
            return layout;
        }

        /// <summary>
        /// Counts seconds from midnight on 1 January 1970, so 86400 gives 2 January 1970 00:00. The
        /// result has Kind Unspecified, which ToLocalTime treats as UTC.
        /// </summary>
        private static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0);
            return origin.AddSeconds(timestamp);
        }

        /// <summary>
        /// Asks the user to log in. Only the "Login" choice returns true; it pops to the root page
        /// before App.showLoginPage runs.
        /// </summary>
        private async void showAlert()
        {
            bool ret = await DisplayAlert("Attenzione", "Per poter partecipare a un evento devi prima effettuare il login", "Login", "Annulla");
            if (ret)
            {
                await Navigation.PopToRootAsync();
                App.showLoginPage();
            }
        }

        /// <summary>
        /// Runs as async void from the constructor and nothing awaits it. baseUrl stays null until
        /// the service answers, and its readers use whatever value is present at that moment.
        /// </summary>
        private async void getBaseUrl()
        {
            baseUrl = await Services.getBaseUrl();
        }

        /// <summary>
        /// Cancels participation. The call counts as a success when item.error is empty; then it
        /// clears Subscribed and sets App.needToUpdateEventi. The listener is told only when
        /// item.success is empty, item.events is not null and a listener exists.
        /// </summary>
        private async void noPartecipate()
        {
            PartecipazioneEventoResponse item = await Services.eventNOPartecipate(eventoID.ToString(), fromProfile);
            if (item != null)
            {
                if (String.IsNullOrEmpty(item.error))
                {
                    eventoItem.Subscribed = false;
                    App.needToUpdateEventi = true;                    
                    if (String.IsNullOrEmpty(item.success))
                    {
                        if (null != item.events)
                        {
                            if (null != listener)
                            {
                                listener.updateEventi(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers participation. Success is a non-empty item.success, which sets Subscribed and
        /// flags App.needToUpdateEventi; a null response or empty success text changes neither.
        /// </summary>
        private async void partecipate()
        {
            PartecipazioneEventoResponse item = await Services.eventPartecipate(eventoID.ToString());
            if (item != null)
            {
                if (!String.IsNullOrEmpty(item.success))
                {
                    App.needToUpdateEventi = true;
                    eventoItem.Subscribed = true;
                }
            }
        }
    }
}
