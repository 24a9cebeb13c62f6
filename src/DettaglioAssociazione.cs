/*
 * Shows the detail page of the association whose id the constructor receives. The constructor only
 * builds the view tree with empty labels; the first OnAppearing runs loadAssociazione, which
 * fetches the record with the device position, fills the header, type, distance and follow state,
 * and appends content blocks. The follow and link buttons call the service layer, then update the
 * shared isFollowing and isSubscribed flags and the check mark, and raise notifyChange. A floating
 * button toggles a full-screen menu for messages, events, map and navigation, all of which read
 * the loaded record. A dark overlay covers the page while loading.
 */
using Associazioni_PCL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Associazioni
{
    /// <summary>
    /// Page built entirely in code, with no XAML; every view it later changes is kept in a field so
    /// loadAssociazione and the button handlers can reach it after the constructor returns.
    /// </summary>
    public class DettaglioAssociazione: ContentPage
    {
        /// <summary>
        /// Root of the page content; its children are stacked in the order they are added, so later
        /// children draw above earlier ones.
        /// </summary>
        RelativeLayout mainRelative;

        /// <summary>
        /// Id of the association to load, fixed for the life of the page and passed to every
        /// service call.
        /// </summary>
        int associazioneID;

        /// <summary>
        /// Loaded record; stays null until readAssociazioneDetail returns, and the menu, share and
        /// navigator handlers all read it.
        /// </summary>
        AssociazioneDetailItem associazione;

        StackLayout loadingPage;
        ActivityIndicator loadingIndicator;

        Image associazioneLogo;
        Label associazioneTitolo;
        Image associazioneImageMask;
        Image checkImage;

        Label associazioneTipologia;
        Label associazioneDistanza;

        Button followButton;
        StackLayout followButtonLayout;

        Button collegatiButton;
        StackLayout collegatiButtonLayout;

        Label seguiLabel;

        /// <summary>
        /// True when the user follows without being subscribed; it picks both the text and colours
        /// of followButton and whether a tap follows or unfollows.
        /// </summary>
        bool isFollowing;
        /// <summary>
        /// True when the user is subscribed (UserType 2); once set, the follow and link buttons are
        /// replaced by seguiLabel.
        /// </summary>
        bool isSubscribed;

        StackLayout titoloLayout;
        RelativeLayout centroLayout;

        RelativeLayout buttonLayout;

        Image buttonImage;

        StackLayout centerLayout;

        StackLayout mainStackLayout;

        ScrollView mainScrollView;

        /// <summary>
        /// Mirrors whether the overlay menu is open, so the floating button knows which icon to
        /// show next.
        /// </summary>
        bool menuImageSelected = false;

        /// <summary>
        /// Raised after a successful follow, unfollow or join so that whoever opened this page can
        /// refresh its own data.
        /// </summary>
        public EventHandler notifyChange;

        /// <summary>
        /// Prefix for the logo URL; filled asynchronously by getBaseUrl.
        /// </summary>
        string baseUrl = "";

        /// <summary>
        /// Makes sure the detail is loaded only once, on the first appearance of the page.
        /// </summary>
        bool firstLaunch = true;

        public DettaglioAssociazione(int associazioneID)
        {
            // Starts fetching the base URL without waiting for it; loadAssociazione awaits
            // getBaseUrl again before building the logo URL, so the value is in place when it is
            // used.
            getBaseUrl();

            this.associazioneID = associazioneID;

            firstLaunch = true;

            this.BackgroundColor = Color.White;

            Title = "Dettaglio associazione";
            // The labels and buttons below choose their font with Device.OnPlatform: the family
            // name on iOS, the bundled file name followed by #family on Android, and null
            // elsewhere, which keeps the platform's default font.
            BackgroundColor = Color.FromRgb(240, 242, 243);

            //TITOLO
            associazioneTitolo = new Label
            {
                FontSize = 26,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };

            //LOGO
            associazioneLogo = new Image
            {
                Aspect = Aspect.AspectFill
            };

            //MASKERA PER IL LOGO
            associazioneImageMask = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "association_detail_mask"
            };

            //IMMAGINE SPUNTA BIANCA
            checkImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "ic_check"
            };

            // Fixed 210 high, matching the mask, so the logo, mask and check image are drawn over
            // each other inside it.
            RelativeLayout logoLayout = new RelativeLayout
            {
                HeightRequest = 210,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The logo is 171 wide at half the width minus 85.5, so it is centred; it sits 2 below
            // the top of the 175 by 210 mask, leaving a 2-pixel border on every side. On a
            // 360-wide parent its left edge is at 94.5.
            logoLayout.Children.Add(associazioneLogo,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 - 85.5; }),
            Constraint.Constant(2),
            Constraint.Constant(171),
            Constraint.Constant(206));

            // Added after the logo so the mask draws on top of it.
            logoLayout.Children.Add(associazioneImageMask,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 - 87.5; }),
            Constraint.Constant(0),
            Constraint.Constant(175),
            Constraint.Constant(210));

            // Check mark at the centre plus 38.5, so with its width of 24 its right edge is at the
            // centre plus 62.5, inside the mask's top-right corner; loadAssociazione decides
            // whether it is visible.
            logoLayout.Children.Add(checkImage,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 + 38.5; }),
            Constraint.Constant(20),
            Constraint.Constant(24),
            Constraint.Constant(24));

            // Horizontal padding of 50 keeps long association names off the screen edges.
            titoloLayout = new StackLayout
            {
                Padding = new Thickness(50, 16, 50, 0),
                Spacing = 16,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { associazioneTitolo, logoLayout }
            };


            //TIPOLOGIA

            Label tipologiaLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(201, 144, 54),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            tipologiaLabel.Text = "TIPOLOGIA";


            associazioneTipologia = new Label
            {
                FontSize = 26,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(201, 144, 54),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };


            // Its background differs from the white of centroLayout, so the gaps left around the
            // two boxes show as thin white dividers.
            StackLayout tipologiaLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(16, 16, 16, 16),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 600,
                Children = { tipologiaLabel, associazioneTipologia }
            };





            //DISTANZA

            Label distanzaLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            distanzaLabel.Text = "DISTANZA";


            associazioneDistanza = new Label
            {
                FontSize = 26,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };


            StackLayout distanzaLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(16, 16, 16, 16),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { distanzaLabel, associazioneDistanza }
            };


            //BOTTONI
            centroLayout = new RelativeLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 90,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Left half of a two-column row: width is half the parent minus 0.5, starting at 1 and
            // 88 high inside a 90-high parent, so a one-pixel line stays visible above and below.
            centroLayout.Children.Add(tipologiaLayout,
            Constraint.Constant(0), Constraint.Constant(1), Constraint.RelativeToParent(
            (parent) => { return parent.Width * .5 - .5; }), Constraint.Constant(88));

            // Right half starts at half the width plus 0.5, so the columns leave a one-pixel gap;
            // with a 360-wide parent they span 0 to 179.5 and 180.5 to 360.
            centroLayout.Children.Add(distanzaLayout,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 + .5; }), Constraint.Constant(1),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 - .5; }), Constraint.Constant(88));



            //CONTENUTO AREA BOTTONI
            followButton = new Button
            {
                BackgroundColor = Color.FromRgb(34, 144, 169),
                HeightRequest = 46,
                WidthRequest = 146,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                BorderRadius = 23,
                FontSize = 12,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            // Uneven side padding (20 outer, 10 inner) keeps the two pill buttons evenly spaced
            // across the split row.
            followButtonLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 86,
                Padding = new Thickness(20, 0, 10, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { followButton }
            };

            collegatiButton = new Button
            {
                BackgroundColor = Color.White,
                HeightRequest = 46,
                WidthRequest = 146,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(34, 144, 169),
                Text = "COLLEGATI",
                BorderRadius = 23,
                FontSize = 12,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            collegatiButtonLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 86,
                Padding = new Thickness(10, 0, 20, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { collegatiButton }
            };

            // Hidden at first; it covers the full width of buttonLayout, over both button halves,
            // and changeSeguiUI shows it when it hides them.
            seguiLabel = new Label
            {
                IsVisible = false,
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "SEI ISCRITTO E SEGUI QUESTA ASSOCIAZIONE",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            // Same two-column split as centroLayout, but the child height follows the parent
            // height instead of a constant.
            buttonLayout = new RelativeLayout
            {
                HeightRequest = 90,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            buttonLayout.Children.Add(followButtonLayout,
            Constraint.Constant(0), Constraint.Constant(1),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 - .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; }));

            buttonLayout.Children.Add(collegatiButtonLayout,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 + .5; }),
            Constraint.Constant(1),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5 - .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; }));


            // Added last so, once visible, it draws above the two button halves.
            buttonLayout.Children.Add(seguiLabel,
            Constraint.Constant(0),
            Constraint.Constant(1),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; }));


            // Linking needs a logged-in user: the "user_logged" property must exist and convert to
            // true. A missing key and a false value both lead to the same login prompt.
            collegatiButton.Clicked += (sender, e) => {
                
                if (App.Current.Properties.ContainsKey("user_logged"))
                {
                    if(Convert.ToBoolean(App.Current.Properties["user_logged"]))
                    {
                        joinAssociazione();
                    }else
                    {
                        showAlert();
                    }
                }else
                {
                    showAlert();
                }

            };

            // Same login check as the link button; for a logged-in user the current isFollowing
            // value decides whether this tap follows or unfollows.
            followButton.Clicked += (sender, e) => {

                if (App.Current.Properties.ContainsKey("user_logged"))
                {
                    if (Convert.ToBoolean(App.Current.Properties["user_logged"]))
                    {
                        if (!isFollowing)
                        {
                            followAssociazione();
                        }
                        else
                        {
                            unfollowAssociazione();
                        }
                    }else
                    {
                        showAlert();
                    }
                }else
                {
                    showAlert();
                }
            };




            var buttonMaps = new Button
            {
                Text = "Mappa",
                BackgroundColor = Color.White,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            var buttonGuide = new Button
            {
                Text = "Guida",
                BackgroundColor = Color.White,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            buttonGuide.Command = new Command(() =>
            {
                lanciaTurnByTurn();
            });


            var buttonEventi = new Button
            {
                Text = "Eventi",
                BackgroundColor = Color.White,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };


            // Holds the header, the type and distance row, the buttons and every non-contact
            // content block; the scroll handler in loadAssociazione measures its height.
            centerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
                Children = { titoloLayout, centroLayout, buttonLayout }
            };


            // Contact blocks are added straight to this stack after centerLayout, so they always
            // appear below all other content.
            mainStackLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { centerLayout }
            };

            mainScrollView = new ScrollView
            {
                Content = mainStackLayout
            };

            // Full-screen overlay menu over a dark, mostly opaque background, hidden until the
            // floating button is tapped.
            RelativeLayout menuLayout = new RelativeLayout
            {
                BackgroundColor = Color.FromRgba(17, 17, 17, 230),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            menuLayout.IsVisible = false;


            var imageMessaggi = new Image
            {
                WidthRequest = 80,
                HeightRequest = 80,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "ic_menu_mes_associazioni"
            };

            
            var labelMessaggi = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                Text = "MESSAGGI",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            StackLayout messaggiLayout = new StackLayout
            {
                HeightRequest = 120,
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { imageMessaggi, labelMessaggi }
            };

            // Opens the messages page for the loaded association, using its id as a string.
            var messaggiTapRecognizer = new TapGestureRecognizer();
            messaggiTapRecognizer.Tapped += (s, e) =>
            {

                var messaggiPage = new MessaggiPage(associazione.ID.ToString());
                this.Navigation.PushAsync(messaggiPage, App.needAnimation());
            };
            messaggiLayout.GestureRecognizers.Add(messaggiTapRecognizer);


            var imageEventi = new Image
            {
                WidthRequest = 80,
                HeightRequest = 80,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "ic_menu_eventi_associzioni"
            };

      
            var labelEventi = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "EVENTI",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            StackLayout eventiLayout = new StackLayout
            {
                HeightRequest = 120,
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { imageEventi, labelEventi }
            };

            // Opens the events page for the loaded association, using its id as a string.
            var eventiTapRecognizer = new TapGestureRecognizer();
            eventiTapRecognizer.Tapped += (s, e) =>
            {
                var eventiPage = new EventiPage(associazione.ID.ToString());
                this.Navigation.PushAsync(eventiPage, App.needAnimation());
            };
            eventiLayout.GestureRecognizers.Add(eventiTapRecognizer);


            var imageMap = new Image
            {
                WidthRequest = 80,
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "ic_menu_map_associzioni"
            };

         
            var labelMap = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                Text = "MAPPA",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            StackLayout mapLayout = new StackLayout
            {
                HeightRequest = 120,
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { imageMap, labelMap }
            };

            var mapTapRecognizer = new TapGestureRecognizer();
            // The map opens only when the record has a position with non-empty latitude and
            // longitude strings; otherwise the user is asked to retry.
            mapTapRecognizer.Tapped += (s, e) =>
            {
                if (associazione.Position != null && associazione.Position.Latitude != null && associazione.Position.Latitude.Length > 0 && associazione.Position.Longitude != null && associazione.Position.Longitude.Length > 0)
                {
                    var mappaPage = new Mappa(associazione);
                    this.Navigation.PushAsync(mappaPage, App.needAnimation());
                }else
                {
                    DisplayAlert("Attenzione", "Posizione dell'associazione non disponibile. Riprovare.", "OK");
                }
                
            };
            mapLayout.GestureRecognizers.Add(mapTapRecognizer);


            var imageGuida = new Image
            {
                WidthRequest = 80,
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "ic_menu_nav_associzioni"
            };

            var labelNavigatore = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                Text = "NAVIGATORE",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            StackLayout guidaLayout = new StackLayout
            {
                HeightRequest = 120,
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { imageGuida, labelNavigatore }
            };

            // The menu's navigator entry goes straight to the external maps app through
            // lanciaTurnByTurn.
            var guidaTapRecognizer = new TapGestureRecognizer();
            guidaTapRecognizer.Tapped += (s, e) =>
            {
                lanciaTurnByTurn();
            };
            guidaLayout.GestureRecognizers.Add(guidaTapRecognizer);

            // The four entries form a 2x2 grid of squares each half the width on a side. The top
            // row starts at (height - width) / 2 and the bottom row at height / 2, so the grid is
            // centred vertically: with a 400 by 800 parent, the rows span 200 to 400 and 400 to
            // 600.
            menuLayout.Children.Add(messaggiLayout,
            Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return (parent.Height - parent.Width) * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }));

            menuLayout.Children.Add(eventiLayout,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }), Constraint.RelativeToParent((parent) => { return (parent.Height - parent.Width) * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }));

            menuLayout.Children.Add(mapLayout,
            Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Height * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }));

            menuLayout.Children.Add(guidaLayout,
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }), Constraint.RelativeToParent((parent) => { return parent.Height * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }),
            Constraint.RelativeToParent((parent) => { return parent.Width * .5; }));

            // Floating menu button; its icon switches between the open and close images as the
            // menu is toggled.
            buttonImage = new Image
            {
                HeightRequest = 80,
                WidthRequest = 80,
                Aspect = Aspect.AspectFit,
                Source = "ic_float_menu_associazioni"
            };

            TapGestureRecognizer showMenuGestureRecognizer = new TapGestureRecognizer();
            // The icon is chosen from the old value of menuImageSelected before the flag flips:
            // starting from false, the close icon is shown, the menu becomes visible and the flag
            // becomes true.
            showMenuGestureRecognizer.Tapped += (s, e) =>
            {
                buttonImage.Source = menuImageSelected ? "ic_float_menu_associazioni" : "ic_close_float_menu_ass";
                menuLayout.IsVisible = !menuLayout.IsVisible;
                menuImageSelected = !menuImageSelected;
            };
            buttonImage.GestureRecognizers.Add(showMenuGestureRecognizer);

            mainRelative = new RelativeLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // Scroll view fills the page and is the bottom layer.
            mainRelative.Children.Add(mainScrollView,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; })
            );


            // The menu overlay goes above the scroll view but below the floating button, so the
            // button can still be tapped to close it.
            mainRelative.Children.Add(menuLayout,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; })
            );

            // Only a position is given, so the 80 by 80 image keeps its requested size; placing it
            // at width - 96 and height - 96 leaves a 16-pixel margin to the right and bottom
            // edges.
            mainRelative.Children.Add(buttonImage,
            Constraint.RelativeToParent((parent) => { return parent.Width - 96; }),
            Constraint.RelativeToParent((parent) => { return parent.Height - 96; })
            );

            loadingIndicator = new ActivityIndicator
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
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            loadingPage = new StackLayout
            {
                BackgroundColor = Color.FromHex("#111111"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { loadingIndicator, loadingLabel }
            };


            // The loader starts off and hidden; loadAssociazione turns it on and off around the
            // fetch.
            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsRunning = false;
            loadingPage.IsVisible = false;

            // Added last so the loading overlay covers everything else, including the floating
            // button.
            mainRelative.Children.Add(loadingPage,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; }));

            Content = mainRelative;
        }

        /// <summary>
        /// Loading here instead of in the constructor starts the fetch when the page is shown.
        /// Because of firstLaunch, returning from the messages, events or map pages does not reload
        /// and does not add the toolbar item and content blocks a second time.
        /// </summary>
        protected override void OnAppearing()
        {
            if (firstLaunch)
            {
                firstLaunch = false;
                loadAssociazione();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Opens the platform's maps app with a text search for "address location Italia". Both
        /// Address and Location must be non-empty, otherwise an alert is shown. On any platform the
        /// switch does not list, nothing opens.
        /// </summary>
        private void lanciaTurnByTurn()
        {
            if (associazione.Address != null && associazione.Address.Length > 0
                && associazione.Location != null && associazione.Location.Length > 0)
            {
                switch (Device.OS)
                {
                    case TargetPlatform.iOS:
                        // WebUtility.UrlEncode turns spaces into '+', so "Via Roma Milano Italia"
                        // becomes "Via+Roma+Milano+Italia" in the query.
                        Device.OpenUri(
                            new Uri(
                                string.Format("http://maps.apple.com/?q={0}",
                                    WebUtility.UrlEncode(associazione.Address + " " + associazione.Location + " Italia"))));
                        break;
                    case TargetPlatform.Android:
                        Device.OpenUri(
                            new Uri(
                                string.Format("geo:0,0?q={0}",
                                    WebUtility.UrlEncode(associazione.Address + " " + associazione.Location + " Italia"))));
                        break;
                    // Here Uri.EscapeDataString is used instead, which turns spaces into %20.
                    case TargetPlatform.Windows:
                    case TargetPlatform.WinPhone:
                        Device.OpenUri(
                            new Uri(
                                string.Format("bingmaps:?where={0}",
                                    Uri.EscapeDataString(associazione.Address + " " + associazione.Location + " Italia"))));
                        break;
                }
            }
            else
            {
                DisplayAlert("Attenzione", "Posizione dell'associazione non disponibile. Riprovare.", "OK");
            }
        }


        /// <summary>
        /// Pops this page itself with the app's animation setting and returns true, so the
        /// platform's default back handling does not run as well.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.Navigation.PopAsync(App.needAnimation());
            return true;
        }




        /// <summary>
        /// Asynchronous load that runs once per page. It shows the loader, reads the device
        /// latitude and longitude, and asks the service for the detail by id. If no record comes
        /// back, the page closes itself. Otherwise it fills the header, type, distance and follow
        /// state, appends the content blocks, wires the scroll check and hides the loader.
        /// </summary>
        public async void loadAssociazione()
        {
            mainRelative.IsVisible = true;

            // The overlay changes are posted to the UI thread; FadeTo(1, 0) sets the overlay fully
            // opaque at once, with no animation.
            Device.BeginInvokeOnMainThread(() =>
            {

                loadingIndicator.IsEnabled = true;
                loadingIndicator.IsRunning = true;
                loadingPage.IsVisible = true;
                loadingPage.FadeTo(1, 0);
            });

            String lat = await Utils.getDeviceLatitude();
            String lon = await Utils.getDeviceLongitude();
            String aid = "YOUR_APP_ID";
            // The device position is sent with the request; the returned Distance string is what
            // fills the distance box.
            associazione = await Services.readAssociazioneDetail(associazioneID, aid, lat, lon);

            if (associazione != null)
            {
                // The share item is added only after a record exists, because share reads its
                // name, address and location.
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Search",
                    Icon = "ic_share.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() =>
                    {
                        share();
                    })
                });

                //Riempio dati associazione dell'intestazione
                //Titolo
                associazioneTitolo.Text = associazione.Name;

                //Logo
                await getBaseUrl();
                // Logo URL is the base URL, a slash, the image path and a fixed size query: an
                // Image of "logo.jpg" gives baseUrl + "/logo.jpg?w=342&h=402&f=0".
                associazioneLogo.Source = baseUrl + "/" + associazione.Image + "?w=" + 342 + "&h=" + 402 + "&f=0";

                //Check
                checkImage.IsVisible = associazione.UserType == 1 || associazione.UserType == 2;
                
                //Tipologia
                AssociazioneCategory category = Utils.getAssociazioneCategory(associazione.CategoryID);

                // If the category id does not match a known category, the type label is left
                // empty.
                if (category != null)
                {
                    associazioneTipologia.Text = category.Name.ToLower();
                }

                //Distanza
                if (associazione.Distance != null && associazione.Distance.Length > 0)
                {
                    // Keeps only the text before the first comma, so a Distance of "12,5" is shown
                    // as "12 km".
                    associazioneDistanza.Text = associazione.Distance.Split(',')[0] + " km";
                }
                else
                {
                    associazioneDistanza.Text = "n.d.";
                }


                //Seguito o iscritto non seguito o non seguito
                this.isSubscribed = associazione.UserType == 2;
                // UserType 2 means subscribed and switches straight to the label; otherwise
                // UserType 1 means following, and any other value, such as 0, shows the "SEGUI"
                // button.
                if (this.isSubscribed)
                {
                    changeSeguiUI();
                }
                else
                {
                    this.isFollowing = associazione.UserType == 1;
                    changeFollowButton();
                }

                //Riempio dati nell'area sottostante
                foreach (var item in associazione.Contents)
                {
                    // Blocks of type "contacts" go into mainStackLayout, below centerLayout; all
                    // other blocks are appended to centerLayout in the order they arrive.
                    if (item.type.Equals("contacts"))
                    {
                        mainStackLayout.Children.Add(Utils.getBlock(item, this.Navigation, null));
                    }
                    else
                    {
                        centerLayout.Children.Add(Utils.getBlock(item, this.Navigation, null));
                    }

                }

                //controllo se la scrollview ha raggiunto il bottone, in tal caso lo faccio scomparire
                mainScrollView.Scrolled += (sender, e) =>
                {
                    // Hides the floating button once the bottom of the visible area reaches the
                    // end of centerLayout. With ScrollY 500 and a view height 700, 1200 is at
                    // least a centerLayout height of 1150, so the button is hidden; scrolling back
                    // above that point shows it again.
                    if (mainScrollView.ScrollY + mainScrollView.Height >= centerLayout.Height)
                    {
                        buttonImage.IsVisible = false;
                    }
                    else
                    {
                        buttonImage.IsVisible = true;
                    }
                };

                //Nascondo il loader
                Device.BeginInvokeOnMainThread(() =>
                {

                    // Mirrors the start of the load: the loader stops and the overlay drops to
                    // zero opacity at once, then is hidden.
                    loadingIndicator.IsEnabled = false;
                    loadingIndicator.IsRunning = false;
                    loadingPage.FadeTo(0, 0);
                    loadingPage.IsVisible = false;
                });
            }
            else
            {
                // If no record is returned, the page leaves itself at once, so the rest of the
                // page never runs with a null record.
                await Navigation.PopAsync(App.needAnimation());
            }

        }

        /// <summary>
        /// Counts as success only when the JSON "response" field reads "operation completed". Then
        /// it shows the check mark, marks the user as following, updates the button and notifies
        /// the owner. A null or any other reply changes nothing and shows no message.
        /// </summary>
        async void followAssociazione()
        {
            
            JObject response = await Associazioni_PCL.Services.followAssociazione(associazioneID);
            if (response != null)
            {
                if (response["response"] != null && response["response"].ToString() == "operation completed")
                {
                    checkImage.IsVisible = true;
                    isFollowing = true;
                    changeFollowButton();
                    if (notifyChange != null)
                        notifyChange(this, EventArgs.Empty);
                }
            }
        }

        async void unfollowAssociazione()
        {
            
            // The same success text is checked on a typed response; on success the check mark is
            // hidden and the button goes back to "SEGUI".
            UnfollowAssociazioneResponse response = await Associazioni_PCL.Services.unfollowAssociazione(associazioneID, false);
            if (response != null)
            {
                if (response.response == "operation completed")
                {
                    checkImage.IsVisible = false;
                    isFollowing = false;
                    changeFollowButton();
                    if (notifyChange != null)
                        notifyChange(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Checks the reply keys in order, "success", then "error", then "message", and acts on the
        /// first one present. Success switches to the subscribed label and shows a confirmation. An
        /// error shows a generic retry alert, and a message is shown as the server sent it. A null
        /// reply or none of these keys does nothing.
        /// </summary>
        async void joinAssociazione()
        {
            
            JObject response = await Services.joinAssociazione(associazioneID);
            if (response != null)
            {
                if (response["success"] != null)
                {
                    checkImage.IsVisible = true;
                    isSubscribed = true;
                    changeSeguiUI();
                    if (notifyChange != null)
                        notifyChange(this, EventArgs.Empty);
                    await DisplayAlert("Complimenti", "Richiesta di associazione inviata correttamente", "Ok");
                }
                else if (response["error"] != null)
                    await DisplayAlert("Attenzione", "C'è stato un problema nella richiesta di associazione. Riprovare", "Ok");
                else if (response["message"] != null)
                    await DisplayAlert("Attenzione", response["message"].ToString(), "Ok");
            }


        }

        /// <summary>
        /// Shares the association name as the title and its address and location, joined by a
        /// space, as the text, with an empty URL.
        /// </summary>
        void share()
        {
            CrossShare.Current.Share(new ShareMessage
            {
                Title = associazione.Name,
                Text = associazione.Address + " " + associazione.Location,
                Url = ""
            }, null);
        }

        /// <summary>
        /// All three properties follow isFollowing: following shows "NON SEGUIRE PIU'" in dark text
        /// on a faint, almost transparent tint, and not following shows "SEGUI" in light text on
        /// the solid blue fill.
        /// </summary>
        void changeFollowButton()
        {
            followButton.Text = isFollowing ? "NON SEGUIRE PIU'" : "SEGUI";
            followButton.TextColor = isFollowing ? Color.FromRgb(0, 59, 70) : Color.FromRgb(240, 242, 243);
            followButton.BackgroundColor = isFollowing ? Color.FromRgba(0, 59, 70, 25) : Color.FromRgb(34, 144, 169);
        }

        /// <summary>
        /// Swaps the two button halves for the full-width label. Nothing in this class makes the
        /// halves visible again, so the subscribed state lasts for the life of the page.
        /// </summary>
        private void changeSeguiUI()
        {
            followButtonLayout.IsVisible = false;
            collegatiButtonLayout.IsVisible = false;
            seguiLabel.IsVisible = true;
        }

        /// <summary>
        /// Offers to log in. Choosing "Login" first pops back to the root page of the navigation
        /// stack, then asks the app to show the login page; "Annulla" leaves everything as it is.
        /// </summary>
        private async void showAlert()
        {
            bool answer = await DisplayAlert("Attenzione", "Per seguire o collegarti a un'associazione devi prima effettuare il login", "Login", "Annulla");
            if (answer)
            {
                await this.Navigation.PopToRootAsync();
                App.showLoginPage();
            }

        }

        /// <summary>
        /// Stores the service's base URL in the baseUrl field; it is awaited in loadAssociazione
        /// before the logo URL is built.
        /// </summary>
        private async Task getBaseUrl()
        {
            baseUrl = await Services.getBaseUrl();
        }
    }
}
