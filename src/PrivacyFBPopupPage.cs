/*
 * Asks for consent before Facebook login: three switches copy their state into the page's flags,
 * and CONTINUA lets the user go on only when the first and third consents are given. On success
 * the page publishes itself through the static Corrente, closes the popup and pushes the
 * LoginFBPage it was handed as a modal on the application's main page, leaving the chosen flags
 * readable through Corrente.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

namespace Associazioni
{
	public class PrivacyFBPopupPage : PopupPage
	{
		/// <summary>
		/// Null until a CONTINUA press passes the check; nothing here clears it afterwards.
		/// </summary>
		public static PrivacyFBPopupPage Corrente { get; private set; }

		public bool flagPrivacy { get; private set; }
		public bool flagMarketing { get; private set; }
		public bool flagPrivacyAssociazioni { get; private set; }

		public PrivacyFBPopupPage(LoginFBPage fbPage)
		{
			Title = "ACCEDI CON FACEBOOK";
			var privacySwitch = new Switch();
			// Switches start off, so every flag starts false until its switch is toggled.
			privacySwitch.Toggled += (s, e) => flagPrivacy = e.Value;
			var marketingSwitch = new Switch();
			marketingSwitch.Toggled += (s, e) => flagMarketing = e.Value;
			var associazioniSwitch = new Switch();
			associazioniSwitch.Toggled += (s, e) => flagPrivacyAssociazioni = e.Value;

			var continuaButton = new Button
			{
				BackgroundColor = Color.FromRgb(255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "CONTINUA",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				BorderRadius = 23,
				FontSize = 12
			};
			continuaButton.Clicked += async (sender, e) =>
			{
				// Marketing is optional; if either required consent is missing, an alert is shown
				// and the handler stops with no navigation.
				if (!flagPrivacy || !flagPrivacyAssociazioni)
				{
					await DisplayAlert("Attenzione", "Per continuare devi accettare il trattamento dei dati personali e l'informativa delle Associazioni.", "OK");
					return;
				}
				// Set before the popup is popped and fbPage pushed, so Corrente already holds
				// these flags when fbPage appears.
				Corrente = this;
				await Navigation.PopPopupAsync();
				await Application.Current.MainPage.Navigation.PushModalAsync(fbPage, App.needAnimation());
			};

			Content = new StackLayout
			{
				Padding = new Thickness(16, 16, 16, 16),
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					new StackLayout
					{
						BackgroundColor = Color.White,
						Padding = new Thickness(32, 32, 32, 32),
						Spacing = 24,
						Children =
						{
							new Label
							{
								FontSize = 16,
								HorizontalTextAlignment = TextAlignment.Center,
								TextColor = Color.FromRgb(0, 59, 70),
								FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
								Text = "Prima di accedere con Facebook"
							},
							consenso("Autorizzo al trattamento dei miei dati personali per le finalit&agrave; di cui al punto B1 della <u>predetta informativa</u>", privacySwitch),
							consenso("Autorizzo la Banca Esempio Valverde al trattamento dei miei dati personali per finalit&agrave; promozionali e di marketing diretto di cui al punto B2 della <u>predetta informativa</u>", marketingSwitch),
							consenso("Consento al trattamento dei miei dati personali da parte delle Associazioni con cui intendo interagire come da <u>informativa</u> di cui dichiaro di aver preso visione.", associazioniSwitch),
							continuaButton
						}
					}
				}
			};
		}

		/// <summary>
		/// Builds one consent row, with the text filling the width and the switch at its right; the
		/// text carries HTML entities and underline tags, hence HtmlLabelPrivacy instead of a plain
		/// Label.
		/// </summary>
		StackLayout consenso(string testo, Switch interruttore)
		{
			return new StackLayout
			{
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					new HtmlLabelPrivacy
					{
						FontSize = 12,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						TextColor = Color.FromRgb(0, 59, 70),
						FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
						Text = testo
					},
					interruttore
				}
			};
		}
	}
}
