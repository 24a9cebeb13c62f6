/*
 * Shows the signed-in user's profile: name and email, how many events they will attend, how many
 * associations they follow and have joined, and buttons that open detail pages, edit personal
 * data, manage family members or log out. The constructor builds the whole view tree once and
 * keeps the labels that change as fields. Every time the page appears, loadProfilo shows a loading
 * overlay, fetches the profile through Services.readProfilo and hands off to popolaUI, which fills
 * the labels and hides the overlay. The profilo field is the state they share, and every button
 * handler reads from it. The page also implements IModificaDatiUtente: the edit page gets this
 * page and calls DatiUtenteModificati with the edited user.
 */
using System;
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni {
    public class ProfiloPage : ContentPage, IModificaDatiUtente {

        /// <summary>
        /// Null until a readProfilo call returns a value; a later call that returns null keeps the
        /// previous profile. Button handlers read it without a null check, so they need a completed
        /// load.
        /// </summary>
        Profilo profilo;

        /// <summary>
        /// Label fields are the only views popolaUI rewrites; the other views are locals and fixed
        /// after construction.
        /// </summary>
        Label userName;
        Label userEmail;
        Label associazioniNumberLabel;
        Label seguiAssociazioniNumberLabel;
        /// <summary>
        /// Its initial text is replaced by popolaUI with only the number of profilo.events.
        /// </summary>
        Label eventiLabel;

        /// <summary>
        /// Full-page overlay drawn above the scroll view. loadProfilo shows it, and popolaUI or the
        /// error branch of DatiUtenteModificati hides it.
        /// </summary>
        StackLayout loadingPage;
        ActivityIndicator loadingIndicator;

        /// <summary>
        /// Holds the word under the count, singular or plural to match it.
        /// </summary>
        Label seguiAssociazioniLabel;
        Label associazioniLabel;

        public ProfiloPage() {
            Title = "PROFILO";
            BackgroundColor = Color.FromRgb(240, 242, 243);

            var userIcon = new Image {
                Aspect = Aspect.AspectFill,
                Source = "ic_user"
            };

            var userMask = new Image {
                Aspect = Aspect.AspectFit,
                Source = "profile_mask"
            };

            var userIconLayout = new RelativeLayout {
                HeightRequest = 116,
                WidthRequest = 100,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    {
                        userIcon,
                        Constraint.RelativeToParent ((RelativeLayout parent) => {
                            // Centres the 90-wide icon over the 100-wide mask. In a 100-wide
                            // layout x = 50 - 45 = 5, so the icon sits 5 units inside the mask
                            // horizontally and 1 unit down (90x114 inside 100x116).
                            return parent.Width * 0.5 - 45;
                        }),
                        Constraint.Constant (1),
                        Constraint.Constant (90),
                        Constraint.Constant (114)
                    },
                    {
                        userMask,
                        Constraint.RelativeToParent ((RelativeLayout parent) => {
                            // Centres the mask: width/2 - 50. It is added after the icon, so it is
                            // drawn on top and frames it.
                            return parent.Width * 0.5 - 50;
                        }),
                        Constraint.Constant (0),
                        Constraint.Constant (100),
                        Constraint.Constant (116)
                    }
                }
            };

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order.
            // Android needs the font file plus family name, and null leaves the default font
            // elsewhere.
            userName = new Label {
                FontSize = 26,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };

            userEmail = new Label {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            var loggedUserLayout = new StackLayout {
                Padding = new Thickness(50, 40, 50, 25),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { userIconLayout, userName, userEmail }
            };

            // One-unit-high white strip that separates the user block from the events block.
            var dividerTop = new StackLayout {
                BackgroundColor = Color.White,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var eventiPartecipatoText = new Label {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromRgb(201, 144, 54),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                Text = "PARTECIPERAI A"
            };

            eventiLabel = new Label {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromRgb(201, 144, 54),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null),
                Text = "13 eventi"
            };

            var eventiButton = new Button {
                BackgroundColor = Color.FromRgb(255, 192, 51),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "VEDI",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            eventiButton.Clicked += (object sender, EventArgs e) => {
                // Passes the current event list of the profile, so the page shows whatever the
                // last successful load returned.
                var eventiPage = new ProfiloEventiPage(profilo.events);
                // PushAsync is not awaited, so the handler returns as soon as navigation starts.
                Navigation.PushAsync(eventiPage, App.needAnimation());
            };

            var eventiPartecipatoLayout = new StackLayout {
                Padding = new Thickness(50, 25, 50, 25),
                Spacing = 16,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { eventiPartecipatoText, eventiLabel, eventiButton }
            };

            var followedLabel = new Label {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromRgb(34, 144, 169),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                Text = "SEGUI"
            };

            seguiAssociazioniNumberLabel = new Label {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(34, 144, 169),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };

            seguiAssociazioniLabel = new Label {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(34, 144, 169),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };

            var followedButton = new Button {
                BackgroundColor = Color.FromRgb(34, 144, 169),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.White,
                Text = "GESTISCI",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            followedButton.Clicked += (object sender, EventArgs e) => {
                var associazioniPage = new ProfiloAssociazioniPage(profilo.followed);
                // When the follow-management page disappears, the profile is reloaded by calling
                // OnAppearing directly, so the follow count reflects any change made there.
                associazioniPage.Disappearing += (s, es) => {
                    OnAppearing();
                };
                Navigation.PushAsync(associazioniPage, App.needAnimation());
            };

            var followedLayout = new StackLayout {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(16,16,16,16),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { followedLabel, seguiAssociazioniNumberLabel, seguiAssociazioniLabel, followedButton }
            };

            var iscrittoLabel = new Label {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromRgb(34, 144, 169),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                Text = "SEI ISCRITTO A"
            };

            associazioniNumberLabel = new Label {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(34, 144, 169)
            };

            associazioniLabel = new Label {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(34, 144, 169),
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };

            var iscrittoButton = new Button {
                BackgroundColor = Color.FromRgb(34, 144, 169),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.White,
                Text = "GESTISCI",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            iscrittoButton.Clicked += (object sender, EventArgs e) => {
                // Opens the page only when both Email and CodiceFiscale are non-null. Empty
                // strings pass this check, and a null field shows the alert instead.
                if (profilo.user.Email != null && profilo.user.CodiceFiscale != null) {
                    var profiloAssociazioniIscrittePage = 
                        new ProfiloAssociazioniIscrittePage(profilo.user, profilo.associazioni, profilo.family);
                    // Same reload-on-return pattern as the follow page, so the joined-associations
                    // count refreshes.
                    profiloAssociazioniIscrittePage.Disappearing += (s, se) => {
                        OnAppearing();
                    };
                    Navigation.PushAsync(profiloAssociazioniIscrittePage, App.needAnimation());
                } else {
                    DisplayAlert("Attenzione", "Il profilo non è completo, inserire i dati mancanti.", "OK");
                }
            };

            var iscrittoLayout = new StackLayout {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(16,16,16,16),
                Spacing = 8,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { iscrittoLabel, associazioniNumberLabel, associazioniLabel, iscrittoButton }
            };

            // Places the two panels side by side on a white background. The gaps left between and
            // around them show as thin white divider lines.
            var middleLayout = new RelativeLayout {
                HeightRequest = 169,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    {   
                        followedLayout, 
                        Constraint.Constant(0), 
                        Constraint.Constant(1),
                        Constraint.RelativeToParent((parent) => {
                            // Each panel is half the width minus half a unit. With width 360 the
                            // left panel spans 0 to 179.5 and the right starts at 180.5, leaving a
                            // one-unit white line between them.
                            return parent.Width * 0.5 - 0.5;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            // Panels start at y = 1 and are parent height minus 2, so with height
                            // 169 they are 167 tall, leaving one white unit above and below.
                            return parent.Height - 2;
                        })
                    },
                    {
                        iscrittoLayout,
                        Constraint.RelativeToParent((parent) => {
                            return parent.Width * 0.5 + 0.5;
                        }),
                        Constraint.Constant(1),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Width * 0.5 - 0.5;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height - 2;
                        })
                    }
                }
            };

            var modificaDatiButton = new Button {
                BackgroundColor = Color.White,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "MODIFICA DATI PERSONALI",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            modificaDatiButton.Clicked += (object sender, EventArgs e) => {
                // Passes this page as the IModificaDatiUtente callback, so the edit page can
                // report changes through DatiUtenteModificati.
                var modificaDatiPersonaliPage = new ModificaDatiPersonaliPage(profilo.user, this);
                Navigation.PushAsync(modificaDatiPersonaliPage, App.needAnimation());
            };

            var gestisciComponentiFamigliaButton = new Button {
                BackgroundColor = Color.White,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "GESTISCI COMPONENTI FAMIGLIA",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            gestisciComponentiFamigliaButton.Clicked += (object sender, EventArgs e) => {
                // Hands over the whole profile object rather than a single list.
                var gestisciComponentiFamigliaPage = new GestisciComponentiFamigliaPage(profilo);
                Navigation.PushAsync(gestisciComponentiFamigliaPage, App.needAnimation());
            };

            var logoutButton = new Button {
                BackgroundColor = Color.White,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "LOGOUT",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            // Clears the stored login state: user_logged becomes false and user_id null.
            // SavePropertiesAsync is not awaited, so saving proceeds in the background.
            logoutButton.Clicked += (object sender, EventArgs e) => {
                Application.Current.Properties["user_logged"] = false;
                Application.Current.Properties["user_id"] = null;
                Application.Current.SavePropertiesAsync();
                // Switches the profile tab through App. The argument's meaning is defined there.
                App.changeProfiloPage(1);
                // Sets App's update flags for events, associations and messages, so those sections
                // know to refresh after the user changes.
                App.needToUpdateEventi = true;
                App.needToUpdateAssociazioni = true;
                App.needToUpdateMessaggi = true;
            };

            var manageButtonsLayout = new StackLayout {
                Padding = new Thickness(50, 25, 50, 25),
                Spacing = 25,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { modificaDatiButton, gestisciComponentiFamigliaButton, logoutButton }
            };

            // All profile content scrolls as a single vertical stack, in display order: user
            // block, divider, events, association panels, buttons.
            var scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout {
                    Children = { loggedUserLayout, dividerTop, eventiPartecipatoLayout, middleLayout, manageButtonsLayout }
                }
            };

            loadingIndicator = new ActivityIndicator {
                Color = Color.White,
                HeightRequest = 36,
                WidthRequest = 36,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            var loadingLabel = new Label {
                TextColor = Color.White,
                FontSize = 16,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Caricamento...",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            // Dark full-size panel holding the spinner and the "Caricamento..." text. Its
            // visibility is what signals a load in progress.
            loadingPage = new StackLayout {
                BackgroundColor = Color.FromHex("#111111"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { loadingIndicator, loadingLabel }
            };

            // Both children fill the whole layout. loadingPage is added second, so when visible it
            // covers the scroll view and blocks touches to it.
            var mainPage = new RelativeLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    {
                        scrollView,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height;
                        })
                    },
                    {
                        loadingPage,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height;
                        })
                    }
                }
            };

            // The overlay starts hidden and inactive; loadProfilo turns it on when the page first
            // appears.
            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsRunning = false;
            loadingPage.IsVisible = false;

            Content = mainPage;
        }

        /// <summary>
        /// async void, so callers cannot await it and any exception thrown by readProfilo is not
        /// returned to them.
        /// </summary>
        async void loadProfilo() {
            // Shows the overlay on the main thread before the network call starts.
            Device.BeginInvokeOnMainThread(() => {
                loadingIndicator.IsEnabled = true;
                loadingIndicator.IsRunning = true;
                loadingPage.IsVisible = true;
                // Hiding fades the overlay to opacity 0, so opacity is reset to 1 here at once.
                // Without this the overlay would be visible but fully transparent on the second
                // load.
                loadingPage.FadeTo(1, 0);
            });

            // A null result keeps the previous profile. Only when no profile was ever loaded does
            // the method return early, and then the overlay stays up.
            profilo = await Services.readProfilo() ?? profilo;
            if (profilo == null) {
                return;
            }

            // popolaUI also hides the overlay, so the spinner stops only after the labels hold the
            // new values.
            popolaUI();
        }

        /// <summary>
        /// Runs on every appearance of the page, including returns from pushed pages. The
        /// Disappearing handlers above call it directly too.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            // The load is queued onto the main thread rather than started inside OnAppearing
            // itself.
            Device.BeginInvokeOnMainThread(() => {
                loadProfilo();
            });
        }

        /// <summary>
        /// Serializes the edited user with Json.NET and sends it through
        /// Services.modificaDatiPersonali. Only a reply whose status matches the expected text
        /// exactly updates the local profile. A reply with a non-empty error shows it to the user.
        /// A null reply, or another status with no error, leaves everything unchanged.
        /// </summary>
        public async void DatiUtenteModificati(FigliListItem utente) {
            var response = await Services.modificaDatiPersonali(Newtonsoft.Json.JsonConvert.SerializeObject(utente));
            if (response != null) {
                // Success is recognised by exact, case-sensitive comparison with the server's
                // status text.
                if (response.status == "Utente salvato correttamente") {
                    // The local profile takes the edited object itself rather than reloading from
                    // the server, so the labels show the data just sent.
                    profilo.user = utente;
                    popolaUI();
                } else if (!string.IsNullOrEmpty(response.error)) {
                    // The alert is awaited, so the overlay is hidden only after the user dismisses
                    // it.
                    await DisplayAlert("Attenzione", response.error, "OK");
                    Device.BeginInvokeOnMainThread(() => {
                        loadingIndicator.IsEnabled = false;
                        loadingIndicator.IsRunning = false;
                        loadingPage.FadeTo(0, 200);
                        loadingPage.IsVisible = false;
                    });
                }
            }
        }

        /// <summary>
        /// Requires profilo with non-null user, followed, associazioni and events. Label texts are
        /// set on the calling thread, and only the overlay changes are queued to the main thread.
        /// </summary>
        private void popolaUI() {
            userName.Text = profilo.user.FirstName + " " + profilo.user.LastName;
            userEmail.Text = profilo.user.Email;
            seguiAssociazioniNumberLabel.Text = profilo.followed.Count.ToString();
            // Picks the Italian singular only for exactly one: a count of 1 gives "1" and
            // "associazione", while 0 or 3 give "associazioni".
            seguiAssociazioniLabel.Text = profilo.followed.Count == 1 ? "associazione" : "associazioni";

            associazioniNumberLabel.Text = profilo.associazioni.Count.ToString();
            associazioniLabel.Text = profilo.associazioni.Count == 1 ? "associazione" : "associazioni";

            eventiLabel.Text = profilo.events.Count.ToString();

            Device.BeginInvokeOnMainThread (() => {
                loadingIndicator.IsEnabled = false;
                loadingIndicator.IsRunning = false;
                // The 200 ms fade is started but not awaited, and IsVisible becomes false right
                // after, so the overlay vanishes at once. Its opacity still ends at 0, which
                // loadProfilo resets.
                loadingPage.FadeTo(0, 200);
                loadingPage.IsVisible = false;
            });
        }
    }
}
