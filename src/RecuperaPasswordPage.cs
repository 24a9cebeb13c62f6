/*
 * Popup that asks for the email behind a forgotten password and hands it to the LoginPage that
 * opened it. The constructor builds a white card on a transparent backdrop, holding instructions,
 * a rounded email field and a recover button. The button's handler rejects an empty or malformed
 * address with an alert and otherwise calls parentPage.recoverPassword. The popup does not close
 * itself there, and the back button is blocked, so dismissal happens through popup navigation such
 * as OnClose.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Associazioni_PCL;
using XLabs.Ioc;
using XLabs.Platform.Device;
using System.Text.RegularExpressions;

namespace Associazioni
{
    public class RecuperaPasswordPage : PopupPage
    {
        /// <summary>
        /// The recover button checks input against this pattern case-insensitively, with a 250 ms
        /// match timeout.
        /// </summary>
        const string emailRegex =
@"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
@"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        Entry userEmailEntry;

        /// <summary>
        /// This page receives the validated address; it is set once, in the constructor.
        /// </summary>
        LoginPage parentPage;

        public RecuperaPasswordPage (LoginPage parent)
        {
            Animation = new UserAnimation();

            parentPage = parent;
            Label recoveringLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            // This span uses regular weight and the next uses Rubik-Medium, so the
                            // second half of the one sentence stands out in the same colour and
                            // size.
                            Text = "Per recuperare la password inserisci qui sotto l'",
                            ForegroundColor = Color.FromRgb(0, 59, 70),
                            FontSize = 16,
                            FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
                        },
                        new Span
                        {
                            Text = "indirizzo email con cui ti sei iscritto.",
                            ForegroundColor = Color.FromRgb(0, 59, 70),
                            FontSize = 16,
                            FontFamily = Device.OnPlatform<string>("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null)
                        }
                    }
                }
            };


            ContentView recoveringContainer = new ContentView
            {
                Padding = new Thickness(32, 32, 32, 32),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = recoveringLabel
            };


            Image emailIconImg = new Image
            {
                HeightRequest = 46,
                Aspect = Aspect.Fill,
                Source = "loginMailIcon"
            };
            
            
            // A disabled button with no text serves only as the grey pill behind the icon and
            // entry; a radius of 23, half its 46 height, rounds the ends fully.
            Button emailContainer = new Button
            {
                BackgroundColor = Color.FromRgb(244, 245, 245),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions= LayoutOptions.Start,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "",
                IsEnabled = false,
                BorderRadius = 23,
                FontSize = 13
            };

            userEmailEntry = new Entry
            {
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = "Email",
                PlaceholderColor= Color.FromRgba(0, 59, 70, 128),
                Keyboard= Keyboard.Email,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                TextColor = Color.FromRgb(0, 59, 70)
            };

            RelativeLayout emailLayout = new RelativeLayout
            {
                Padding = new Thickness(32, 0, 32, 16),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions=LayoutOptions.End,
            };
            

            // The pill starts 32 in from the left and is 64 narrower than the layout, which leaves
            // 32 on each side.
            emailLayout.Children.Add(
            emailContainer,
            Constraint.Constant(32),
            Constraint.Constant(0),
            Constraint.RelativeToParent((par) => { return par.Width - 64; }),
            Constraint.Constant(46));

            emailLayout.Children.Add(
            emailIconImg,
            Constraint.Constant(32),
            Constraint.Constant(0),
            Constraint.Constant(46),
            Constraint.Constant(46));

            // The entry starts at 88, the icon's 32 offset plus its 46 width plus 10. Its width of
            // W-133 ends it at W-45, 13 inside the pill's right end.
            emailLayout.Children.Add(
            userEmailEntry,
            Constraint.Constant(88),
            Constraint.Constant(0),
            Constraint.RelativeToParent((par) => { return par.Width - 133; }),
            Constraint.Constant(46)
            );

           

            //begins: recover_psw button
            Button recoverButton = new Button
            {
                BackgroundColor = Color.FromRgb(255, 192, 51),
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "RECUPERA PASSWORD",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                BorderRadius = 23,
                FontSize = 12
            };
            recoverButton.Clicked += (sender, e) =>
            {
                // Empty input and non-matching input show the same alert; this check also keeps
                // null Text away from Regex.IsMatch, which rejects a null input.
                if (string.IsNullOrEmpty(userEmailEntry.Text))
                {
                    DisplayAlert("Attenzione", "Email non valida. Inserire un'email valida.", "OK");
                    return;
                }

                // If matching runs longer than 250 ms, Regex.IsMatch throws
                // RegexMatchTimeoutException instead of returning false.
                if (!Regex.IsMatch(userEmailEntry.Text, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
                {
                    DisplayAlert("Attenzione", "Email non valida. Inserire un'email valida.", "OK");
                    return;
                }

                // Only addresses that pass both checks reach the login page, and this popup stays
                // open afterwards.
                parentPage.recoverPassword(userEmailEntry.Text);
            };

            ContentView recoverButtonContainer = new ContentView
            {
                Padding = new Thickness(32, 0, 32, 32),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = recoverButton
            };

            var screen = Resolver.Resolve<IDevice>().Display;

            StackLayout boxStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    recoveringContainer,
                    emailLayout, recoverButtonContainer
                }
            };
            // The outer 16-unit padding keeps the transparent backdrop visible around the white
            // card.
            StackLayout stackLayout = new StackLayout
            {
                Padding = new Thickness(16, 16, 16, 16),
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    boxStack
                }
            };
            Content = stackLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        /// <summary>
        /// Returning true consumes the back press, so the hardware back button never dismisses this
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }

        #region actions

        /// <summary>
        /// Removes the top popup through the Rg.Plugins.Popup navigation extension.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        #endregion
    }

}
