/*
 * Builds a login screen with email and password fields, a login button, password recovery,
 * Facebook login and a registration link, all laid over a background image. Each action button
 * routes to one method of the page. login and recoverPassword share one full-screen loading
 * overlay: they show it, await a Services call, fade it out, then report the outcome with an
 * alert. A successful login saves the user in Application.Current.Properties and hands control to
 * App.changeProfiloPage.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;

using Associazioni_PCL;

namespace Associazioni
{
	public class LoginPage : ContentPage
	{
		/// <summary>
		/// Set only by showFacebookLoginFunc; forceDismiss reads it, so that method must run first.
		/// </summary>
		private LoginFBPage fbPage;

		/// <summary>
		/// Read directly by login; there is no data binding.
		/// </summary>
		private Entry emailEntry;
		private Entry passwordEntry;

		/// <summary>
		/// loadingIndicator and loadingPage together form the overlay that login and
		/// recoverPassword toggle; they start hidden and stopped.
		/// </summary>
		private ActivityIndicator loadingIndicator;
		private StackLayout loadingPage;

		public LoginPage()
		{
			this.Title = "LOGIN";

			Image emailIconImg = new Image { HeightRequest = 46, Aspect = Aspect.Fill, Source = ImageSource.FromFile("loginMailIcon") };

			// A disabled white button with radius 23 and height 46 is drawn as a pill-shaped
			// backdrop behind the icon and entry; being disabled, it does not react to taps.
			Button emailButton = new Button
			{
				BackgroundColor = Color.White,
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Color.FromRgb(00, 59, 70),
				Text = "",
				IsEnabled = false,
				BorderRadius = 23,
				FontSize = 13
			};

			emailEntry = new Entry
			{
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Placeholder = "Email",
				PlaceholderColor = Color.FromRgba(00, 59, 70, 128),
				Keyboard = Keyboard.Email,
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null),
				TextColor = Color.FromRgb(00, 59, 70)
			};

			// The 32 top offset in the child constraints below spaces the email row from the top
			// of the page; the password row uses 0.
			RelativeLayout emailLayout = new RelativeLayout
			{
				Padding = new Thickness(0, 32, 0, 0),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			emailLayout.Children.Add(emailButton, Constraint.Constant(0), Constraint.Constant(32), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(46));
			emailLayout.Children.Add(emailIconImg, Constraint.Constant(0), Constraint.Constant(32), Constraint.Constant(46), Constraint.Constant(46));
			// The entry begins at x 56, after the 46-wide icon plus a 10 gap, and is 79 narrower
			// than the row. With a row width of 275 it spans 56 to 252, leaving 23 on the right,
			// which matches the backdrop's corner radius.
			emailLayout.Children.Add(emailEntry, Constraint.Constant(56), Constraint.Constant(32), Constraint.RelativeToParent((parent) => { return parent.Width - 79; }), Constraint.Constant(46));

			Image pwdIconImg = new Image { HeightRequest = 46, Aspect = Aspect.AspectFit, Source = ImageSource.FromFile("loginPwdIcon") };

			Button pwdButton = new Button
			{
				BackgroundColor = Color.White,
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Color.FromRgb(00, 59, 70),
				Text = "",
				IsEnabled = false,
				BorderRadius = 23,
				FontSize = 13
			};

			passwordEntry = new Entry
			{
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Placeholder = "Password",
				PlaceholderColor = Color.FromRgba(00, 59, 70, 128),
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null),
				IsPassword = true,
				TextColor = Color.FromRgb(00, 59, 70)
			};

			RelativeLayout pwdLayout = new RelativeLayout
			{
				Padding = new Thickness(0, 0, 0, 0),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			pwdLayout.Children.Add(pwdButton, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(46));
			pwdLayout.Children.Add(pwdIconImg, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(46), Constraint.Constant(46));
			// Same geometry as the email row: icon at 0, entry from 56 with width parent.Width -
			// 79.
			pwdLayout.Children.Add(passwordEntry, Constraint.Constant(56), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width - 79; }), Constraint.Constant(46));

			Button accediButton = new Button
			{
				BackgroundColor = Color.FromRgb(255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Color.FromRgb(00, 59, 70),
				Text = "ACCEDI",
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null),
				Command = new Command(() =>
				{
					login();
				}),
				BorderRadius = 23,
				FontSize = 13
			};

			Label informazioniLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontSize = 16,
				Text = "Hai perso i dati di accesso?",
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null)
			};

			Button recuperaPassButton = new Button
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				Text = "RECUPERA PASSWORD",
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null),
				Command = new Command(() =>
				{
					showRecoverPasswordPopup();
				}),
				FontSize = 13
			};

			Button accediFBButton = new Button
			{
				BackgroundColor = Color.FromRgb(00, 59, 70),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Color.White,
				Text = "ACCEDI CON FACEBOOK",
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null),
				Command = new Command(() =>
				{
					showFacebookLoginFunc();
				}),
				BorderRadius = 23,
				FontSize = 13
			};

			StackLayout passwordPersaLayout = new StackLayout
			{
				Padding = new Thickness(0, 8, 0, 8),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Spacing = 4,
				Children = {
					informazioniLabel,
					recuperaPassButton
				}
			};

			Label ancoraNoAccountLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.End,
				TextColor = Color.FromRgb(41, 69, 81),
				FontSize = 16,
				Text = "Non hai ancora un account?",
				FontFamily = Device.OnPlatform(iOS: "Rubik-Regular", Android: "Rubik-Regular.ttf#Rubik-Regular", WinPhone: null)
			};

			Button registratiButton = new Button
			{
				BackgroundColor = Color.Transparent,
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.End,
				TextColor = Color.FromRgb(41, 69, 81),
				Text = "REGISTRATI",
				FontFamily = Device.OnPlatform(iOS: "Rubik-Medium", Android: "Rubik-Medium.ttf#Rubik-Medium", WinPhone: null),
				Command = new Command(() =>
				{
					showRegistraFunc();
				}),
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 23,
				FontSize = 13
			};

			// Fixed height 80 matches the bottom band reserved for it in gridLayout below.
			StackLayout registratiLayout = new StackLayout
			{
				Padding = new Thickness(50, 0, 50, 8),
				HeightRequest = 80,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Spacing = 4,
				Children = {
					ancoraNoAccountLabel,
					registratiButton
				}
			};

			StackLayout stackPageLayout = new StackLayout
			{
				Padding = new Thickness(50, 0, 50, 0),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 8,
				Children =
				{
					emailLayout,
					pwdLayout,
					accediButton,
					passwordPersaLayout,
					accediFBButton
				}
			};

			Image bgImage = new Image() { Aspect = Aspect.AspectFill, Source = ImageSource.FromFile("login_background") };

			RelativeLayout gridLayout = new RelativeLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Children are drawn in the order added, so the background image sits behind
			// everything added after it.
			gridLayout.Children.Add(bgImage, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));
			// The main column gets Height - 80 and the registration block fills the last 80. With
			// a height of 600, the form spans 0 to 520 and the block spans 520 to 600.
			gridLayout.Children.Add(stackPageLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height - 80; }));
			gridLayout.Children.Add(registratiLayout, Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Height - 80; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(80));

			loadingIndicator = new ActivityIndicator
			{
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			Label caricamentoLabel = new Label()
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				FontSize = 16,
				Text = "Caricamento..."
			};

			loadingPage = new StackLayout
			{
				BackgroundColor = Color.FromHex("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					loadingIndicator,
					caricamentoLabel
				}
			};

			// Added last, so when visible the overlay covers the whole form and sits above it.
			gridLayout.Children.Add(loadingPage, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));

			// The overlay starts stopped and hidden; each flow that uses it turns these three
			// properties back on.
			loadingIndicator.IsEnabled = false;
			loadingIndicator.IsRunning = false;
			loadingPage.IsVisible = false;

			Content = gridLayout;
		}

		public void showRegistraFunc()
		{
			var regDatiPage = new RegistratiDatiPage();
			// The result of App.needAnimation() is passed as the push animation flag.
			Navigation.PushAsync(regDatiPage, App.needAnimation());
		}

		public void showFacebookLoginFunc()
		{
			// A fresh LoginFBPage is created on every tap and kept in fbPage, replacing any
			// previous one.
			fbPage = new LoginFBPage();

			// The popup receives the Facebook page instance rather than pushing it here.
			var popup = new PrivacyFBPopupPage(fbPage);
			popup.CloseWhenBackgroundIsClicked = true;
			popup.HasSystemPadding = true;

			// Shown with Rg.Plugins.Popup; tapping outside closes it because
			// CloseWhenBackgroundIsClicked is set.
			Navigation.PushPopupAsync(popup, true);
		}

		public void showRecoverPasswordPopup()
		{
			// The popup receives this page instance.
			var popup = new RecuperaPasswordPage(this);
			popup.CloseWhenBackgroundIsClicked = true;
			popup.HasSystemPadding = true;

			Navigation.PushPopupAsync(popup, true);
		}

		/// <summary>
		/// async void, so callers cannot await it or catch its exceptions.
		/// </summary>
		public async void recoverPassword(string userEmail)
		{
			// Not awaited: popups close while the overlay fades in.
			Navigation.PopAllPopupAsync(true);

			loadingIndicator.IsEnabled = true;
			loadingIndicator.IsRunning = true;
			loadingPage.IsVisible = true;

			// Opacity goes to 1 over 250 ms. This restores the overlay after an earlier FadeTo(0),
			// which left its opacity at 0.
			await loadingPage.FadeTo(1, 250);

			var response = await Services.recuperaPassword(userEmail);

			loadingIndicator.IsEnabled = false;
			loadingIndicator.IsRunning = false;

			// The fade-out runs before IsVisible is cleared, so the overlay disappears smoothly
			// rather than all at once.
			await loadingPage.FadeTo(0, 250);

			loadingPage.IsVisible = false;

			// The server's own message is shown unchanged; when the response is null, no alert
			// appears.
			if (response != null)
				DisplayAlert("Attenzione", response.message, "Ok");
		}

		/// <summary>
		/// Depends on showFacebookLoginFunc having set fbPage.
		/// </summary>
		public void forceDismiss()
		{
			fbPage.forceDismiss();
		}

		/// <summary>
		/// Validates the input, shows the overlay, calls Services.loginUser, and on success saves
		/// the session and switches to the profile page. Every branch that gets past validation
		/// ends by hiding the overlay.
		/// </summary>
		private async void login()
		{
			// IsNullOrEmpty rejects both null and "", but a value of only spaces passes through to
			// the server.
			if (string.IsNullOrEmpty(emailEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text)) {
				DisplayAlert("Attenzione", "Campi richiesti mancanti", "Ok");
				return;
			}

			loadingIndicator.IsEnabled = true;
			loadingIndicator.IsRunning = true;
			loadingPage.IsVisible = true;

			// Awaiting the fade-in keeps the overlay fully drawn before the network call starts.
			await loadingPage.FadeTo(1, 250);

			var loginResponse = await Services.loginUser(emailEntry.Text, passwordEntry.Text);
			if (loginResponse != null) {
				// Success requires all three: an empty error, a non-empty Login, and Login exactly
				// "correct". string.Equals is case-sensitive, so "Correct" counts as a failure.
				if (string.IsNullOrEmpty(loginResponse.error) && !string.IsNullOrEmpty(loginResponse.Login) && loginResponse.Login.Equals("correct")) {
					// These keys persist the session across launches only once SavePropertiesAsync
					// completes.
					Xamarin.Forms.Application.Current.Properties["user_logged"] = true;
					Xamarin.Forms.Application.Current.Properties["user_id"] = loginResponse.UserID;
					await Xamarin.Forms.Application.Current.SavePropertiesAsync();

					// These flags are set so that the other screens know to refresh their data now
					// that a user is logged in.
					App.needToUpdateEventi = true;
					App.needToUpdateAssociazioni = true;
					App.needToUpdateMessaggi = true;

					// The device is registered for push only when the stored
					// PushDeviceTokenUpdated flag converts to true and a PushDeviceToken is
					// stored. If either key is missing, registration is skipped.
					if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PushDeviceTokenUpdated") &&
						Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["PushDeviceTokenUpdated"])) {
						if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PushDeviceToken")) {
							App.registerDeviceForPushNotifications (Xamarin.Forms.Application.Current.Properties ["PushDeviceToken"].ToString());
						}
					}

					// Navigation happens before the overlay fades out, so the fade runs after the
					// page switch has been started.
					App.changeProfiloPage(0);

					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;

					await loadingPage.FadeTo(0, 250);

					loadingPage.IsVisible = false;
				} else {
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;

					await loadingPage.FadeTo(0, 250);

					loadingPage.IsVisible = false;

					DisplayAlert("Attenzione", "Errore in fase di login. Riprovare.", "Ok");
				}
			} else {
				// A null response hides the overlay at once, with no fade and no alert. Its
				// opacity stays at 1, which the next FadeTo(1) leaves unchanged.
				loadingIndicator.IsEnabled = false;
				loadingIndicator.IsRunning = false;
				loadingPage.IsVisible = false;
			}
		}
	}
}
