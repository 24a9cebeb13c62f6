/*
 * Shows a form for editing a user's first name, last name, email, fiscal code, phone and marketing
 * consent, pre-filled from a FigliListItem. Edits stay in the entries and in isMarketingCheck
 * until the "salva" toolbar item runs ModificaDati. That item is kept off the toolbar until the
 * first text change or marketing tap. ModificaDati then copies the values into the same user
 * object, hands it to the IModificaDatiUtente listener and pops the page. The password button is
 * laid out only when the user has no facebookID. Of the three consent checkboxes, only the
 * marketing one can be toggled.
 */
using System;
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
	public class ModificaDatiPersonaliPage : ContentPage
	{
		/// <summary>
		/// The object passed in. ModificaDati writes into it directly, so the listener receives the
		/// caller's own reference with the new values.
		/// </summary>
		FigliListItem user;
		/// <summary>
		/// Built in the constructor but not added to ToolbarItems there. Edit handlers add it
		/// later, checking Contains first so it appears at most once.
		/// </summary>
		ToolbarItem saveItem;
		/// <summary>
		/// Called once per save, from ModificaDati, before the page is popped.
		/// </summary>
		IModificaDatiUtente listener;
		Entry userNameEntry;
		Entry userSurnameEntry;
		Entry userEmailEntry;
		Entry userFiscalEntry;
		Entry userTelephoneEntry;
		/// <summary>
		/// Working copy of the marketing consent. It is written back to user.AcceptMarketing only
		/// on save, so toggling and then leaving without saving leaves the user unchanged.
		/// </summary>
		bool isMarketingCheck;

		public ModificaDatiPersonaliPage (FigliListItem utente, IModificaDatiUtente parent)
		{
			user = utente;
			listener = parent;
			// Seeding from the stored value lets the marketing checkbox image start in the right
			// state.
			isMarketingCheck = user.AcceptMarketing;

			// Not added to ToolbarItems here, so the save action stays hidden until something is
			// edited.
			saveItem = new ToolbarItem () {
				Text = "salva",
				Order = ToolbarItemOrder.Primary,
				Command = new Command(() => { ModificaDati(); })
			};

			Title = "MODIFICA DATI PERSONALI";
			BackgroundColor = Color.White;

			var nomeLabel = new Label {
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb (0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "NOME",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			userNameEntry = new Entry {
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136,136,136),
				Placeholder = "Inserisci il tuo nome",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			// Text is set before TextChanged is subscribed. Since Entry raises TextChanged for
			// programmatic changes too, the reverse order would show the save item as soon as the
			// page opened.
			userNameEntry.Text = user.FirstName;
			userNameEntry.TextChanged += Entry_TextChanged;

			// The 60-unit top padding leaves space above the first row. The fiscal code row
			// repeats it, splitting the form into two groups.
			var nome = new StackLayout {
				BackgroundColor = Color.White, 
				Padding = new Thickness (20, 60, 20, 0),
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { nomeLabel, userNameEntry}
			};

			var divider1 = new StackLayout {
				BackgroundColor = Color.FromRgb(240,242,243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var cognomeLabel = new Label {
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb (0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "COGNOME",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			userSurnameEntry = new Entry {
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136,136,136),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			userSurnameEntry.Text = user.LastName;
			userSurnameEntry.TextChanged += Entry_TextChanged;

			var cognome = new StackLayout {
				Padding = new Thickness (20, 0, 20, 0),
				BackgroundColor = Color.White,
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { cognomeLabel, userSurnameEntry}
			};

			var divider2 = new StackLayout {
				BackgroundColor = Color.FromRgb(240,242,243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var emailLabel = new Label {
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb (0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "EMAIL",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			userEmailEntry = new Entry {
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136,136,136),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			userEmailEntry.Text = user.Email;
			userEmailEntry.TextChanged += Entry_TextChanged;

			var email = new StackLayout {
				Padding = new Thickness (20, 0, 20, 0),
				BackgroundColor = Color.White, 
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { emailLabel, userEmailEntry}
			};

			var divider3 = new StackLayout {
				BackgroundColor = Color.FromRgb(240,242,243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var codiceFiscaleLabel = new Label {
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb (0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "C. FISCALE",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			userFiscalEntry = new Entry {
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136,136,136),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			// Guards ToUpper against a null value, which leaves the entry empty. The entry then
			// holds the upper-cased text, e.g. "abc" becomes "ABC", and that is what a later save
			// writes back even if this field was never touched.
			if (user.CodiceFiscale != null) {
				userFiscalEntry.Text = user.CodiceFiscale.ToUpper();
			}
			userFiscalEntry.TextChanged += Entry_TextChanged;

			var codiceFiscale = new StackLayout {
				Padding = new Thickness (20, 60, 20, 0),
				BackgroundColor = Color.White, 
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { codiceFiscaleLabel, userFiscalEntry}
			};

			var divider4 = new StackLayout {
				BackgroundColor = Color.FromRgb(240,242,243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var telefonoLabel = new Label {
				WidthRequest = 100,
				FontSize = 12,
				TextColor = Color.FromRgb (0, 59, 70),
				VerticalTextAlignment = TextAlignment.Center,
				Text = "TELEFONO",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			userTelephoneEntry = new Entry {
				FontSize = 16,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(136,136,136),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			userTelephoneEntry.Text = user.Phone;
			userTelephoneEntry.TextChanged += Entry_TextChanged;

			var telefono = new StackLayout {
				Padding = new Thickness (20, 0, 20, 0),
				BackgroundColor = Color.White, 
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { telefonoLabel, userTelephoneEntry}
			};

			var divider5 = new StackLayout {
				BackgroundColor = Color.FromRgb(240,242,243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var changePwdButton = new Button {
				BackgroundColor = Color.FromRgb (255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "MODIFICA PASSWORD",
				BorderRadius = 23,
				FontSize = 12,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			// Pushes the password page onto the current navigation stack (not modally), so the
			// back button returns here with unsaved edits still in the entries.
			changePwdButton.Clicked += delegate {
				ModificaPasswordPage modificaPasswordPage = new ModificaPasswordPage ();
				Navigation.PushAsync (modificaPasswordPage, App.needAnimation());
			};

			var changePwdStack = new StackLayout {
				HeightRequest=86,
				Padding = new Thickness (50, 50, 50, 0),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Children = { changePwdButton }
			};

			// Fixed as checked, disabled and dimmed to 0.3 opacity. It has no gesture and no field
			// behind it, so it is never toggled or saved.
			var checkPrivacy = new Image{Source = "checkbox_full_dark",HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsEnabled=false, Opacity=0.3};

			var privacyView = new HtmlLabelPrivacy {
				FontSize = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontFamily = Device.OnPlatform ("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Autorizzo al trattamento dei miei dati personali per le finalit&agrave; di cui al punto B1 della <u>predetta informativa</u>"
			};
			// Tapping the text, not the checkbox, opens the notice modally inside a NavigationPage
			// so it gets its own navigation bar. This label and the marketing label pass true,
			// while the associations label passes false.
			var labelPrivacyTapped = new TapGestureRecognizer();
			labelPrivacyTapped.Tapped += delegate(object s, EventArgs e)
			{ 
				var informativaPage = new PrivacyPopupPage(true);
				var navPage = new NavigationPage (informativaPage);
				Navigation.PushModalAsync (navPage, App.needAnimation());
			};
			privacyView.GestureRecognizers.Add(labelPrivacyTapped);

			var privacyStack = new StackLayout {
				Margin = new Thickness(16, 16, 16, 16),
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {checkPrivacy,privacyView}
			};

			// The starting image follows the stored consent through isMarketingCheck.
			var checkMarketing = new Image{Source = isMarketingCheck ? "checkbox_full_dark" : "checkbox_empty_dark", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center};

			var checkMarketingTapped = new TapGestureRecognizer ();
			// Each tap shows the save item and flips the working flag. For example, stored true,
			// one tap gives false and the empty image, and saving then writes false. A second tap
			// before saving restores true, but the save item stays visible.
			checkMarketingTapped.Tapped += delegate(object s, EventArgs e){ 
				if(!ToolbarItems.Contains(saveItem)){
					ToolbarItems.Add(saveItem);
				}
				isMarketingCheck = !isMarketingCheck;
				checkMarketing.Source = isMarketingCheck ? "checkbox_full_dark" : "checkbox_empty_dark";
			};
			checkMarketing.GestureRecognizers.Add (checkMarketingTapped);

			var marketingView = new HtmlLabelPrivacy {
				FontSize = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontFamily = Device.OnPlatform ("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Autorizzo la Banca Esempio al trattamento dei miei dati personali per finalit&agrave; promozionali e di marketing diretto di cui al punto B2 della <u>predetta informativa</u>"
			};
			var labelMarketingTapped = new TapGestureRecognizer();
			labelMarketingTapped.Tapped += delegate(object s, EventArgs e)
			{

				var informativaPage = new PrivacyPopupPage(true);
				var navPage = new NavigationPage (informativaPage);
				Navigation.PushModalAsync (navPage, App.needAnimation());
			};
			marketingView.GestureRecognizers.Add(labelMarketingTapped);

			var labelsMarketing = new StackLayout() {
				Margin = new Thickness(16, 16, 16, 16),
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {checkMarketing,marketingView}
			};

			// Same fixed, disabled state as the first privacy checkbox; it is display only.
			var checkImage = new Image{Source = "checkbox_full_dark",  HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsEnabled=false, Opacity=0.3};

			var privacyAssociazioniView = new HtmlLabelPrivacy {
				FontSize = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				FontFamily = Device.OnPlatform ("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				Text = "Consento al trattamento dei miei dati personali da parte delle Associazioni con cui intendo interagire come da <u>informativa</u> di cui dichiaro di aver preso visione."
			};
			var labelTapped = new TapGestureRecognizer();
			labelTapped.Tapped += delegate(object s, EventArgs e)
			{ 
				var informativaPage = new PrivacyPopupPage(false);
				var navPage = new NavigationPage (informativaPage);
				Navigation.PushModalAsync (navPage, App.needAnimation());
			};
			privacyAssociazioniView.GestureRecognizers.Add(labelTapped);

			var acceptStack = new StackLayout() {
				Margin = new Thickness(16, 16, 16, 16),
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {checkImage,privacyAssociazioniView}
			};

			// This placeholder is replaced in both branches below, so the empty layout is never
			// shown.
			StackLayout dati = new StackLayout() { };

			// A non-null facebookID leaves out changePwdStack. Otherwise the password button sits
			// between the last divider and the consent rows.
			if (user.facebookID != null) {
				dati = new StackLayout {
					BackgroundColor = Color.White, 
					Orientation = StackOrientation.Vertical,
					Spacing = 0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					Children = { nome,divider1,cognome,divider2, email, divider3, codiceFiscale,divider4,telefono,divider5, privacyStack,labelsMarketing,acceptStack}
				};
			} else {
				dati = new StackLayout {
					BackgroundColor = Color.White, 
					Orientation = StackOrientation.Vertical,
					Spacing = 0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					Children = { nome,divider1,cognome,divider2, email, divider3, codiceFiscale,divider4,telefono,divider5, changePwdStack,privacyStack,labelsMarketing,acceptStack}
				};
			}



			// Wrapped in a ScrollView so the form can still be reached when it is taller than the
			// screen.
			Content = new ScrollView { 
				Content = dati
			};

		}



		/// <summary>
		/// Shared by all five entries. It only ever adds the save item and never removes it, so
		/// editing a field back to its original text still leaves save visible.
		/// </summary>
		void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!ToolbarItems.Contains(saveItem)) {
				ToolbarItems.Add (saveItem);
			}
		}

		/// <summary>
		/// Copies the edited values into user with no validation, notifies the listener with that
		/// same object, then leaves the page. The listener is called before PopAsync, which is not
		/// awaited.
		/// </summary>
		void ModificaDati(){
			// Name, surname and email are copied unconditionally, whatever the entries currently
			// hold.
			user.FirstName = userNameEntry.Text;
			user.LastName = userSurnameEntry.Text;
			user.Email = userEmailEntry.Text;
			// Fiscal code and phone are written only when the entry text is non-null. A null entry
			// keeps the previous value on user, while an empty string still overwrites it.
			if (userFiscalEntry.Text != null) {
				user.CodiceFiscale = userFiscalEntry.Text;
			}
			if (userTelephoneEntry.Text != null) {
				user.Phone = userTelephoneEntry.Text;
			}
			// The working flag is committed only here, at save time.
			user.AcceptMarketing = isMarketingCheck;
			listener.DatiUtenteModificati (user);
			// Returns to the page that pushed this one; any later edits would need a new instance.
			Navigation.PopAsync ();
		}
			
	}
}
