/*
 * Shows a scrollable sign-up form for account data, personal data, family members and three
 * consent checkboxes, and submits it to the registration service. The constructor builds the whole
 * view tree and wires the taps. CONTINUA validates the fields, shows a full-screen loading
 * overlay, serializes the main user and the family list to JSON and hands both to
 * registraDatiUtente. That method calls Services, hides the overlay, stores the login state and
 * opens the next page. Family rows are kept in two places at once: figliListData holds the data
 * that gets sent, and listContent holds one visual row per member tagged with its fiscal code, so
 * addChildren and removeChildren must change both together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Associazioni_PCL;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Associazioni
{
    /// <summary>
    /// Implements IGestisciFigli through addChildren and removeChildren, so the add-member page it
    /// opens can add and remove family rows here.
    /// </summary>
    public class RegistratiDatiPage : ContentPage, IGestisciFigli	
    {

		/// <summary>
		/// Family members that are serialized on submit. An item is only added inside
		/// getChildrenLayout, so every member here has a matching row in listContent.
		/// </summary>
		ObservableCollection<FigliListItem> figliListData = new ObservableCollection<FigliListItem>();

		/// <summary>
		/// Holds a leading divider followed by one wrapper row per family member, appended in
		/// insertion order. Each row's BindingContext is the member's fiscal code, which
		/// removeChildren uses to find it.
		/// </summary>
		StackLayout listContent;

		/// <summary>
		/// Full-screen dark overlay stacked above the form in the RelativeLayout. It is hidden at
		/// start, shown when a valid submit begins and hidden again in both branches of
		/// registraDatiUtente.
		/// </summary>
		StackLayout loadingPage;

		ActivityIndicator loadingIndicator;

		Entry userEmailEntry, userPasswordEntry, userRepeatPasswordEntry, userNameEntry, userSurnameEntry, userFiscalEntry, userTelephoneEntry;

		/// <summary>
		/// Consent flags toggled by the checkbox images. Privacy and association privacy are
		/// required by the CONTINUA check, marketing is optional, and all three go into the user
		/// JSON and are also passed to Services separately.
		/// </summary>
		bool isPrivacyCheck = false;
        bool isMarketingCheck = false;
		bool isAssociazioniPrivacyCheck = false;

		/// <summary>
		/// Accepts either a quoted local part or a dot-separated one with no two dots in a row,
		/// then a domain that is either a bracketed four-number literal or labels ending in a
		/// top-level part of 2 to 24 characters. It is matched case-insensitively with a 250 ms
		/// timeout.
		/// </summary>
		const string emailRegex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
		/// <summary>
		/// Checks only the 16-character shape of a fiscal code: 6 letters, 2 digits, 1 letter, 2
		/// digits, 1 letter, 3 digits, 1 letter, so "ABCDEF12G34H567I" passes. Nothing computes or
		/// checks the final letter.
		/// </summary>
		const string codiceFiscaleRegex = @"^[A-Za-z]{6}[0-9]{2}[A-Za-z]{1}[0-9]{2}[A-Za-z]{1}[0-9]{3}[A-Za-z]{1}$";


		/// <summary>
		/// Builds the page top to bottom: access data, personal data, the family header and list,
		/// the add, consent and continue block, and then the loading overlay that sits on top of
		/// everything.
		/// </summary>
		public RegistratiDatiPage()
        {
			Title = "REGISTRATI";
			BackgroundColor = Color.White;

			var datiAccessoLabel = new Label
			{
				FontSize = 18,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "Dati di accesso",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var datiAccessoLabelView = new ContentView
			{
				Padding = new Thickness(20, 20, 20, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = datiAccessoLabel
            };

			var mailLabel = new Label
			{
				WidthRequest = 140,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "EMAIL",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			// The email keyboard is only a typing aid. The email is really validated on submit
			// with emailRegex.
			userEmailEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Keyboard = Keyboard.Email,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var mailStackLayout = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
                Padding = new Thickness(20,10,20,0),
                HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { mailLabel, userEmailEntry }
			};

			// A 1-unit white strip between grey rows. It draws the separator line, because the
			// parent stack uses Spacing 0.
			var mailDivider = new StackLayout
			{
				BackgroundColor = Color.White,
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var passwordLabel = new Label
			{
				WidthRequest = 140,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "PASSWORD",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			userPasswordEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				IsPassword = true,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			var passwordStackLayout = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 0),
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { passwordLabel, userPasswordEntry }
			};

			var passwordDivider = new StackLayout
			{
				BackgroundColor = Color.White,
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var repeatPasswordLabel = new Label
			{
				WidthRequest = 140,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "RIPETI PASSWORD",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			userRepeatPasswordEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				IsPassword = true,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			var repeatPasswordStackLayout = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 0),
				BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { repeatPasswordLabel, userRepeatPasswordEntry }
			};



			var datiAccessoStackLayout = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = { datiAccessoLabelView,
					mailStackLayout, mailDivider,
					passwordStackLayout, passwordDivider,
					repeatPasswordStackLayout }
			};

			var datiPersonaliLabel = new Label
			{
				FontSize = 18,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "Altri dati personali",
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var datiPersonalLabelView = new ContentView
			{
				Padding = new Thickness(20, 50, 20, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = datiPersonaliLabel
			};

			var nomeLabel = new Label
			{
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "NOME",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			// The personal-data rows sit on white with grey dividers, the reverse of the grey
			// access-data block above.
			userNameEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136, 136, 136),
				Keyboard = Keyboard.Text,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var nomeStackLayout = new StackLayout
			{
				BackgroundColor = Color.White,
                Padding = new Thickness(20, 10, 20, 0),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { nomeLabel, userNameEntry }
			};

			var nomeDivider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var cognomeLabel = new Label
			{
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "COGNOME",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			userSurnameEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136, 136, 136),
				Keyboard = Keyboard.Text,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var cognomeStackLayout = new StackLayout
			{
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.White,
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { cognomeLabel, userSurnameEntry }
			};

			var cognomeDivider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var cFiscaleLabel = new Label
			{
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "C. FISCALE",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			// The capitalization keyboard does not enforce case. The regex is case-insensitive, so
			// a lowercase code passes and is only upper-cased when a family row shows it.
			userFiscalEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136, 136, 136),
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var sottoAnniLogo = new Image
            {
				Source = "ic_question",
				Aspect = Aspect.AspectFit,
				HeightRequest = 22,
				WidthRequest = 22,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			sottoAnniLogo.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command(() => {
				})		    
			});

			var cFiscaleStackLayout = new StackLayout
			{
				Padding = new Thickness(20, 0, 10, 0),
				BackgroundColor = Color.White,
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { cFiscaleLabel, userFiscalEntry, sottoAnniLogo }
			};

			var cFiscaleDivider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var telefonoLabel = new Label
			{
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb(0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "TELEFONO",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			userTelephoneEntry = new Entry
			{
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136, 136, 136),
				Keyboard = Keyboard.Numeric,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var telefonoStackLayout = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.White,
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { telefonoLabel, userTelephoneEntry }
			};

			var telefonoDivider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var datiPersonalStackLayout = new StackLayout
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = { datiPersonalLabelView,
					nomeStackLayout, nomeDivider ,
					cognomeStackLayout, cognomeDivider,
					cFiscaleStackLayout, cFiscaleDivider,
					telefonoStackLayout, telefonoDivider }
			};

			var figliTitolo = new Label {
				FontSize = 18,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "Componenti della tua Famiglia",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var figliSottotitolo = new Label
			{
				FontSize = 13,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromRgb(0, 59, 70),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Aggiungi tutti i componenti della tua famiglia e collegali alle associazioni: resta aggiornato sulle comunicazioni e gli eventi riservati."
			};

			var figliStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 10,
				Padding = new Thickness(20, 50, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
				Children = { figliTitolo, figliSottotitolo }
			};

			var divider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Starts with just the divider. addChildren appends member rows after it, so the list
			// order matches the order members were added.
			listContent = new StackLayout
            {
                Padding = new Thickness(0,20,0,0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { divider }
            };

			var addComponenteImage = new Image
			{
				Source = "ic_add_rounded",
				HeightRequest = 46,
				WidthRequest = 46,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			addComponenteImage.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// Null means a new member, unlike the row tap in getChildrenLayout, which
					// passes the tapped member. The page passes itself so the form can call back
					// into it.
					AggiungiComponenteFamigliaPage _page = new AggiungiComponenteFamigliaPage(null, this);
					Navigation.PushAsync(_page, App.needAnimation());
				})
			});

			var continuaButton = new Button
			{
				BackgroundColor = Color.FromRgb(255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "CONTINUA",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				BorderRadius = 23,
				FontSize = 12,
			};

			// The checks run in a fixed order and each failure shows one alert and returns. Only a
			// tap that passes all of them shows the overlay and sends data.
			continuaButton.Clicked += (sender, e) =>
            {
                // Email, both passwords, first name, last name and the two required consents must
                // be present. Fiscal code, phone and marketing consent may be empty or off.
                if(string.IsNullOrEmpty(userEmailEntry.Text) || string.IsNullOrEmpty(userPasswordEntry.Text) || string.IsNullOrEmpty(userRepeatPasswordEntry.Text) || string.IsNullOrEmpty(userNameEntry.Text) ||
				    string.IsNullOrEmpty(userSurnameEntry.Text) ||
					!isPrivacyCheck || !isAssociazioniPrivacyCheck) {
					DisplayAlert("Attenzione", "Alcuni campi richiesti sono vuoti. Inserire tutti i campi e riprovare.", "OK");
					return;
				}

				// The email is checked only after the empty-field check, so Text is never null
				// here.
				if(!Regex.IsMatch(userEmailEntry.Text, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250))) {
					DisplayAlert("Attenzione", "Email non valida. Inserire un'email valida.", "OK");
					return;
				}

				// The fiscal code is optional: an empty one skips the regex, and only a non-empty
				// value must match the 16-character shape.
				if(!string.IsNullOrEmpty(userFiscalEntry.Text) && !Regex.IsMatch(userFiscalEntry.Text, codiceFiscaleRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250))) {
					DisplayAlert("Attenzione", "Il codice fiscale inserito non è valido.", "OK");
					return;
				}

				// The minimum length is 6: "abc12" (5 characters) is rejected, while "abc123" goes
				// on to the match check.
				if(userPasswordEntry.Text.Length < 6) {
					DisplayAlert("Attenzione", "La password deve contenere almeno 6 caratteri.", "OK");
					return;
				}

				// string.Equals(string) compares ordinally, so "Secret1" and "secret1" count as
				// different.
				if(!userPasswordEntry.Text.Equals(userRepeatPasswordEntry.Text)) {
					DisplayAlert("Attenzione", "Le password inserite non coincidono.", "OK");
					return;
				}

				// The overlay is raised before the payload is built. registraDatiUtente is the
				// only place that lowers it again.
				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = true;
					loadingIndicator.IsRunning = true;
					loadingPage.IsVisible = true;
					loadingPage.FadeTo(1, 200);
				});

				// The consent flags are stored in the user object as well as passed as separate
				// arguments to the service.
				RegistrazioneDatiUtente utente = new RegistrazioneDatiUtente
				{
					Email = userEmailEntry.Text,
					Password = userPasswordEntry.Text,
					CodiceFiscale = userFiscalEntry.Text,
					FirstName = userNameEntry.Text,
					LastName = userSurnameEntry.Text,
					Phone = userTelephoneEntry.Text,
					AcceptPrivacy = isPrivacyCheck,
					AcceptMarketing = isMarketingCheck,
					AcceptAssociazioniPrivacy = isAssociazioniPrivacyCheck
                };

				// Each member becomes a RegistrazioneDatiUtente with no password or phone. Only
				// name, surname, fiscal code and, if present, email are carried over.
				List<RegistrazioneDatiUtente> familiari = new List<RegistrazioneDatiUtente>();
				foreach(FigliListItem figlio in figliListData) {
					RegistrazioneDatiUtente familiare = new RegistrazioneDatiUtente();
					familiare.FirstName = figlio.FirstName;
					familiare.LastName = figlio.LastName;
					familiare.CodiceFiscale = figlio.CodiceFiscale;
					familiare.Email = null;
					familiare.Password = null;
					familiare.Phone = null;
                    // An empty member email stays null instead of becoming "", so a member with no
                    // address is serialized with Email null.
                    if(!string.IsNullOrEmpty(figlio.Email)) {
						familiare.Email = figlio.Email;
					}
					familiari.Add(familiare);
				}

				// Json.NET serializes the two payloads independently. The service receives them as
				// two strings and not as one nested document.
				String utenteJson = JsonConvert.SerializeObject(utente);
				String familiariJson = JsonConvert.SerializeObject(familiari);

				// The async void call is not awaited, so the click handler returns at once.
				// Success, failure and hiding the overlay are all handled inside
				// registraDatiUtente.
				registraDatiUtente(utenteJson, familiariJson);
			};

			// The image is chosen from the flag at build time, so it starts empty because the flag
			// starts false. The tap command below then keeps image and flag in step.
			var check = new Image { Source = isPrivacyCheck ? "checkbox_full_dark" : "checkbox_empty_dark", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

			check.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// Flipping the flag first and then choosing the image from it keeps the
					// picture showing the value that submit will read.
					isPrivacyCheck = !isPrivacyCheck;

					// Update layout
					check.Source = isPrivacyCheck ? "checkbox_full_dark" : "checkbox_empty_dark";
				}),
			});

			var privacyView = new HtmlLabelPrivacy
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Autorizzo al trattamento dei miei dati personali per le finalit&agrave; di cui al punto B1 della <u>predetta informativa</u>",
			};

			privacyView.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// Both the privacy label and the marketing label open the popup with true,
					// while the association label opens it with false. The popup is wrapped in a
					// NavigationPage and pushed modally.
					NavigationPage popup = new NavigationPage(new PrivacyPopupPage(true));
					Navigation.PushModalAsync(popup, App.needAnimation());
				})
			});

			var checkboxPrivacy = new StackLayout
			{
				Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { check, privacyView }
			};

			var checkMarketing = new Image { Source = isMarketingCheck ? "checkbox_full_dark" : "checkbox_empty_dark", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

			checkMarketing.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					isMarketingCheck = !isMarketingCheck;
					// Update layout
					checkMarketing.Source = isMarketingCheck ? "checkbox_full_dark" : "checkbox_empty_dark";
				}),
			});

			var marketingView = new HtmlLabelPrivacy
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Autorizzo la Banca Esempio Valverde al trattamento dei miei dati personali per finalit&agrave; promozionali e di marketing diretto di cui al punto B2 della <u>predetta informativa</u>",
			};

			marketingView.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					NavigationPage popup = new NavigationPage(new PrivacyPopupPage(true));
					Navigation.PushModalAsync(popup, App.needAnimation());
				})
			});

			var marketingStackLayout = new StackLayout
			{
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { checkMarketing, marketingView }
			};

			var checkAssociazioniPrivacy = new Image { Source = isAssociazioniPrivacyCheck ? "checkbox_full_dark" : "checkbox_empty_dark", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

			checkAssociazioniPrivacy.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					isAssociazioniPrivacyCheck = !isAssociazioniPrivacyCheck;

					// Update layout
					checkAssociazioniPrivacy.Source = isAssociazioniPrivacyCheck ? "checkbox_full_dark" : "checkbox_empty_dark";
				}),
			});

			var privacyAssociazioniView = new HtmlLabelPrivacy
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Consento al trattamento dei miei dati personali da parte delle Associazioni con cui intendo interagire come da <u>informativa</u> di cui dichiaro di aver preso visione.",
			};

			privacyAssociazioniView.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					NavigationPage popup = new NavigationPage(new PrivacyPopupPage(false));
					Navigation.PushModalAsync(popup, App.needAnimation());
				})
			});

			var checkboxAssociazioniPrivacy = new StackLayout
			{
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { checkAssociazioniPrivacy, privacyAssociazioniView }
			};

			// The bottom block stacks the add-member button, the three consents and the continue
			// button, 40 units apart.
			var datiUtenteStackLayout = new StackLayout{
				BackgroundColor = Color.White,
				Padding = new Thickness(50, 20, 50, 40),
                Spacing = 40,
                Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
                Children = { addComponenteImage, checkboxPrivacy, marketingStackLayout, checkboxAssociazioniPrivacy, continuaButton }
			};

			// Sections are stacked with Spacing 0, so the visual gaps come only from each
			// section's own padding and dividers.
			var registratiDatiStack = new StackLayout
			{
				BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { datiAccessoStackLayout, datiPersonalStackLayout, figliStackLayout, listContent, datiUtenteStackLayout }
			};

			var registratiDatiPage = new ScrollView
            {
				Content = registratiDatiStack
            };

			loadingIndicator = new ActivityIndicator {
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			var loadingLabel = new Label {
				TextColor = Color.White,
				FontSize = 16,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Caricamento...",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			// The overlay's indicator and label expand toward the middle from the end and the
			// start of the stack, which keeps them together near the centre.
			loadingPage = new StackLayout {
				BackgroundColor = Color.FromHex("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = { loadingIndicator, loadingLabel }
			};

			// The overlay starts hidden and stopped, so the form takes input until the first valid
			// submit.
			loadingIndicator.IsEnabled = false;
			loadingIndicator.IsRunning = false;
			loadingPage.IsVisible = false;

			// Both children fill the whole parent. loadingPage is added second, so it is drawn
			// above the scroll view and covers it while visible.
			var mainLayout = new RelativeLayout
			{
				BackgroundColor = Color.White
			};
			mainLayout.Children.Add(
				registratiDatiPage,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));

			mainLayout.Children.Add(
				loadingPage,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));
			
			Content = mainLayout;			
		}

		/// <summary>
		/// Sends the two JSON strings and the consent flags to Services.registraDatiUtente when a
		/// connection exists, then hides the overlay on the main thread. On success it saves the
		/// login state and moves to RegistratiAssociazioniPage; otherwise it clears the login state
		/// and alerts.
		/// </summary>
		async void registraDatiUtente(string usrjson, string famjson)
        {
			// When offline nothing is sent: the else branch only lowers the overlay and shows the
			// connection alert.
			if (CrossConnectivity.Current.IsConnected) {
				RegistrazioneDatiUtenteResponse res = await Services.registraDatiUtente(usrjson,famjson, isPrivacyCheck, isMarketingCheck, isAssociazioniPrivacyCheck);
				// The overlay is lowered right after the service returns, before the response is
				// inspected, so it goes away in both the success and the error branch.
				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.FadeTo(0, 200);
					loadingPage.IsVisible = false;
				});
				// Success needs no error and at least one returned user, because the code below
				// reads users[0] for the email fallback and the stored user id.
				if(res.error == null && res.users != null && res.users.Count > 0) {
					foreach(FigliListItem fl in res.users) {
						if(string.IsNullOrEmpty(fl.Email)) {
							fl.Email = res.users[0].Email;
                        }
					}

					// The login state is saved to persistent properties before navigating, and
					// users[0].ID becomes the stored user id.
					Application.Current.Properties["user_logged"] = true;
					Application.Current.Properties["user_id"] = res.users[0].ID;
					await Application.Current.SavePropertiesAsync();

					// These App flags are set to true here, so App's update flags for events,
					// associations and messages are on before the next page opens.
					App.needToUpdateEventi = true;
					App.needToUpdateAssociazioni = true;
					App.needToUpdateMessaggi = true;

					// The stored push token is re-registered only when PushDeviceTokenUpdated is
					// stored as true and a PushDeviceToken key also exists.
					if(Application.Current.Properties.ContainsKey("PushDeviceTokenUpdated") && Convert.ToBoolean(Application.Current.Properties["PushDeviceTokenUpdated"]) && Application.Current.Properties.ContainsKey("PushDeviceToken")) {
						App.registerDeviceForPushNotifications(Application.Current.Properties["PushDeviceToken"].ToString());
					}

					// The next page receives the returned user list, emails already filled in,
					// together with the returned associations.
					RegistratiAssociazioniPage page = new RegistratiAssociazioniPage(res.users, res.associazioni);

					Navigation.PushAsync(page, App.needAnimation());

				} else {
					// On failure the stored login flag is set to false and the user id to null
					// before the service's error text is shown.
					Application.Current.Properties["user_logged"] = false;
					Application.Current.Properties["user_id"] = null;
					await Application.Current.SavePropertiesAsync();
					await DisplayAlert("Attenzione", "Errore in fase di registrazione: " + res.error, "OK");
				}
			} else {
				Device.BeginInvokeOnMainThread(() =>
				{
					loadingIndicator.IsEnabled = false;
					loadingIndicator.IsRunning = false;
					loadingPage.FadeTo(0, 200);
					loadingPage.IsVisible = false;
				});
				await DisplayAlert("Attenzione", "Nessuna connessione a Internet rilevata. Connettersi a Internet e quindi riprovare.", "OK");
			}
		}

		/// <summary>
		/// Removes the member from the data list, then removes the first row whose BindingContext
		/// string equals the member's fiscal code. Returning right after Remove also stops the
		/// foreach, which would otherwise keep enumerating a collection that has just changed.
		/// Children without a BindingContext are skipped. If two members share a fiscal code, the
		/// earlier matching row is the one removed.
		/// </summary>
		public void removeChildren(FigliListItem componente) {
			figliListData.Remove(componente);
			foreach(View child in listContent.Children) {
				if(child.BindingContext != null && ((string)child.BindingContext).Equals(componente.CodiceFiscale)) {
					listContent.Children.Remove(child);
					return;
				}
			}
		}

		/// <summary>
		/// Building the row also records the member in figliListData, so this one call keeps the
		/// data and the view in step.
		/// </summary>
		public void addChildren(FigliListItem componente) {
			listContent.Children.Add(getChildrenLayout(componente));
		}

		/// <summary>
		/// Adds the member to figliListData as a side effect and returns a row made of an icon, the
		/// name and upper-cased fiscal code, a delete button and a divider. The row is tagged with
		/// the fiscal code for removeChildren.
		/// </summary>
		StackLayout getChildrenLayout(FigliListItem componente) {
			figliListData.Add(componente);

			var img_familiare = new Image
			{
				HeightRequest = 40,
				WidthRequest = 40,
				Aspect = Aspect.AspectFit,
                Source = "ic_children"
			};

			var imgStacklayout = new StackLayout
			{
				Padding = new Thickness(0, 0, 8, 0),
				WidthRequest = 40,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Children = { img_familiare }
			};

			Label nomeValue = new Label {
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 16,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				TextColor = Color.FromRgb(0, 59, 70)
			};
			// FirstName and LastName are joined with a single space, so "Anna" and "Bianchi" show
			// as "Anna Bianchi".
			nomeValue.Text = componente.FirstName + " " + componente.LastName;

			Label cFiscaleValue = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 16,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				TextColor = Color.FromRgb(136, 136, 136)
			};
			cFiscaleValue.Text = componente.CodiceFiscale.ToUpper();

			var labelsLayout = new StackLayout{
				Spacing = 8,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { nomeValue, cFiscaleValue }
			};

			var img_elimina = new Image
			{
				WidthRequest = 20,
				HeightRequest = 20,
				Aspect = Aspect.AspectFit,
				Source = "ic_delete",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var deleteElement = new ContentView
			{
				HeightRequest = 40,
				WidthRequest = 40,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Content = img_elimina
			};

			// The delete tap is on the inner ContentView and removes this member through
			// removeChildren.
			deleteElement.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					removeChildren(componente);
				})
			});

			//Child StackLayout
			StackLayout rowLayout = new StackLayout
			{
				HeightRequest = 72,
				Padding = new Thickness(16, 0, 16, 0),
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = { imgStacklayout, labelsLayout, deleteElement }
			};

			StackLayout divider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End
			};

			//wrapping it all together in another layout used for the deviders
			StackLayout wrapperLayout = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 74,
				Children = { rowLayout, divider }
			};

			// The tag is the fiscal code string, which removeChildren casts back to string when
			// comparing.
			wrapperLayout.BindingContext = componente.CodiceFiscale;

			// A tap anywhere else on the row opens the member page with this member, so it can be
			// edited instead of created.
			var gesture = new TapGestureRecognizer();
			gesture.Tapped += (s, e) => {
				AggiungiComponenteFamigliaPage page = new AggiungiComponenteFamigliaPage(componente, this);
				Navigation.PushAsync(page, App.needAnimation());
			};

			wrapperLayout.GestureRecognizers.Add(gesture);

			return wrapperLayout;
		}

        /// <summary>
        /// Pops this page off the navigation stack without awaiting the pop.
        /// </summary>
        void exit()
        {
            Navigation.PopAsync();
    
        }
    }
}
