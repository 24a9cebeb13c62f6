/*
 * Shows a password-change form (old password, new password and a repeat of the new one) whose
 * toolbar "salva" item runs cambiaPassword. The constructor stacks the form and a hidden dark
 * "loading" overlay in one RelativeLayout. cambiaPassword checks the fields on the device, shows
 * the overlay while Services.cambiaPassword runs, then hides it and shows the server's message in
 * an alert. The page closes only when that message exactly matches the success text. The entry and
 * overlay fields are shared between the constructor and cambiaPassword, so they are all assigned
 * before the toolbar command can fire.
 */
using System;
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
    public class ModificaPasswordPage : ContentPage
    {
        /// <summary>
        /// The three entries are fields rather than locals because cambiaPassword reads their Text
        /// long after the constructor has returned.
        /// </summary>
        Entry userVecchiaPasswordEntry;
        Entry userPasswordEntry;
        Entry userRipetiPasswordEntry;
        /// <summary>
        /// loadingPage and loadingIndicator together form the overlay that cambiaPassword switches
        /// on and off around the server call.
        /// </summary>
        StackLayout loadingPage;
        ActivityIndicator loadingIndicator;
        public ModificaPasswordPage()
        {
            this.Title = "MODIFICA PASSWORD";
            this.BackgroundColor = Color.White;

            // cambiaPassword is async void, so executing this command returns at the method's
            // first await, not when the password change finishes.
            var okCommand = new Command(() => { cambiaPassword(); });

            this.ToolbarItems.Add(new ToolbarItem { Text = "salva", Order = ToolbarItemOrder.Primary, Command = okCommand });

            var iconaLock = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, Source = "ic_lock" };
            // Device.OnPlatform takes the iOS value first, then the Android value, then null for
            // other platforms, which leaves the default font there. Every label and entry below
            // repeats the same font choice.
            var infoLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.FromRgb(136, 136, 136), HorizontalTextAlignment = TextAlignment.Center, Text = "Salva la nuova password del tuo account", FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            var infoStack = new StackLayout { BackgroundColor = Color.FromRgb(240, 242, 243), Padding = new Thickness(30, 20, 30, 20), Spacing = 16, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { iconaLock, infoLabel }, };

            var vecchiaPasswordLabel = new Label { WidthRequest = 140, FontSize = 12, TextColor = Color.FromRgb(0, 59, 70), VerticalTextAlignment = TextAlignment.Center, Text = "VECCHIA PASSWORD", FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            userVecchiaPasswordEntry = new Entry { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, IsPassword = true, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) }; 
            // Each row gives its label a fixed width of 140, so the three entries start at the
            // same horizontal position and line up in one column.
            var vecchiaPswStackLayout = new StackLayout { Padding = new Thickness(20, 0, 20, 0), HeightRequest = 40, Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { vecchiaPasswordLabel, userVecchiaPasswordEntry } };

            // An empty StackLayout that is 1 unit high with a background colour draws a thin
            // horizontal rule under the row above.
            var vecchiaPasswordDivider = new StackLayout { BackgroundColor = Color.FromRgb(240, 242, 243), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };

            var passwordLabel = new Label { WidthRequest = 140, FontSize = 12, TextColor = Color.FromRgb(0, 59, 70), VerticalTextAlignment = TextAlignment.Center, Text = "NUOVA PASSWORD", FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            userPasswordEntry = new Entry { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, IsPassword = true, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            var pswStackLayout = new StackLayout { Padding = new Thickness(20, 0, 20, 0), HeightRequest = 40, Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { passwordLabel, userPasswordEntry } };

            var passwordDivider = new StackLayout { BackgroundColor = Color.FromRgb(240, 242, 243), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };

            var ripetiPasswordLabel = new Label { WidthRequest = 140, FontSize = 12, TextColor = Color.FromRgb(0, 59, 70), VerticalTextAlignment = TextAlignment.Center, Text = "RIPETI PASSWORD", FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            userRipetiPasswordEntry = new Entry { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, IsPassword = true, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            var ripetiPswStackLayout = new StackLayout { Padding = new Thickness(20, 0, 20, 0), HeightRequest = 40, Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { ripetiPasswordLabel, userRipetiPasswordEntry } };

            var ripetiPasswordDivider = new StackLayout { BackgroundColor = Color.FromRgb(240, 242, 243), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };

            //loading page
            loadingIndicator = new ActivityIndicator { Color = Color.White, HeightRequest = 36, WidthRequest = 36, VerticalOptions = LayoutOptions.EndAndExpand };
            var loadingLabel = new Label { TextColor = Color.White, FontSize = 16, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "Caricamento...", FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };

            // The overlay fills its area. The indicator uses EndAndExpand and the label uses
            // StartAndExpand, so the space is split and the two meet around the vertical middle.
            loadingPage = new StackLayout
            {
                BackgroundColor = Color.FromHex("#111111"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                            loadingIndicator,
                            loadingLabel
                        },
            };

            //contenuto
            var contenitore = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { infoStack, vecchiaPswStackLayout, vecchiaPasswordDivider, pswStackLayout, passwordDivider, ripetiPswStackLayout, ripetiPasswordDivider }
            };

            // A RelativeLayout lets both children cover the same rectangle, and the child added
            // later is drawn on top.
            var grid = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The constraints are x = 0 and y = 0, with width and height taken from the parent. A
            // 360×640 parent therefore gives the form a 360×640 area.
            grid.Children.Add(contenitore,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
            );

            // Because the overlay is added after the form, it covers the form when visible, with
            // the same full-size constraints.
            grid.Children.Add(loadingPage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );

            // The overlay starts stopped and hidden, so the form is what the user sees first.
            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsRunning = false;
            loadingPage.IsVisible = false;

            this.Content = grid;
        }

        async void cambiaPassword()
        {
            // IsNullOrEmpty catches both a null Text, from an entry never typed in, and an empty
            // string. A value made only of spaces still passes.
            if(String.IsNullOrEmpty(userVecchiaPasswordEntry.Text) || String.IsNullOrEmpty(userPasswordEntry.Text) || String.IsNullOrEmpty(userRipetiPasswordEntry.Text)){
                await DisplayAlert("Attenzione", "Tutti i campi sono richiesti.", "Ok");
                return;
            }

            // Text is known to be non-null here because of the check above. Equals is an exact,
            // case-sensitive comparison, so "abc" and "ABC" are rejected as not matching.
            if(!userPasswordEntry.Text.Equals(userRipetiPasswordEntry.Text))
            {
                await DisplayAlert("Attenzione", "Le nuove password inserite non coincidono.", "Ok");
                return;
            }

            // The overlay is made visible before the network call is awaited. FadeTo(1, 0)
            // restores full opacity at once, in case an earlier run faded it to 0.
            Device.BeginInvokeOnMainThread(() =>
            {
                loadingIndicator.IsEnabled = true;
                loadingIndicator.IsRunning = true;
                loadingPage.IsVisible = true;
                loadingPage.FadeTo(1, 0);
            });

            // Only the old password and the new one are sent to the server. The repeated entry is
            // checked only on the device.
            ModificaPasswordResponse response = await Services.cambiaPassword(userVecchiaPasswordEntry.Text, userPasswordEntry.Text);
            // A null response takes the else branch, which hides the overlay without showing any
            // alert.
            if(response != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    loadingIndicator.IsEnabled = false;
                    loadingIndicator.IsRunning = false;
                    loadingPage.FadeTo(0, 200);
                    loadingPage.IsVisible = false;
                });

                // The alert text is the server's message, shown exactly as received.
                await DisplayAlert("Attenzione", response.message, "Ok");

                // Success is recognised only by exact equality with this message. Any other text
                // leaves the user on the page with the fields still filled in, so they can try
                // again.
                if(response.message.Equals("La password è stata modificata correttamente")){
                    await Navigation.PopAsync();
                }
            }
            else
            {
                // This branch resets the same overlay state as the success path but shows nothing
                // to the user.
                Device.BeginInvokeOnMainThread(() =>
                {
                    loadingIndicator.IsEnabled = false;
                    loadingIndicator.IsRunning = false;
                    loadingPage.IsVisible = false;
                });
            }

        }

    }
}
