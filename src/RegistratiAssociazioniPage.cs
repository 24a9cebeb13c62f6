/*
 * Builds a registration step where the user searches for associations, attaches themselves or
 * family members to them, and submits the resulting list. The page stacks three full-size layers
 * in one RelativeLayout: the main list of chosen associations, a search overlay kept off-screen by
 * translation, and a loading overlay. Search results are fetched in windows of `offset` items, and
 * the next window is requested when an item near the end of the list appears. Picking a result
 * either opens a `ChildrenPopupPage`, which is handed this page, or attaches the first user
 * directly and calls `salvaAssociazione`. `salvaAssociazione` keeps `associazioniListData` and the
 * visible rows in step by association ID, and `completaRegistrazione` sends that list as JSON.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Controls.Carousel;
using Associazioni_PCL;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;

namespace Associazioni
{
	public class RegistratiAssociazioniPage : ContentPage,ISalvaComponentiAssociazione
	{
		/// <summary>
		/// Size of one search window. The first request asks for 0 to 9, the next for 10 to 19, and
		/// so on; `searchStart` and `searchEnd` both advance by this amount.
		/// </summary>
		private static int offset = 10;
		private string baseUrl;
		/// <summary>
		/// True when more than one user was passed in. It decides whether a tap opens the member
		/// popup or attaches `utenti[0]` at once, and whether member rows are drawn under each
		/// association.
		/// </summary>
		private bool showComponents;
		private StackLayout searchLayout;
		private SearchBar searchBar;
		private CercaAssociazioniListView searchList;
		private bool isSearchVisible;
		private ObservableCollection<AssociazioniListItem> searchData;
		/// <summary>
		/// Holds the last page returned by the service; only its items are appended to
		/// `searchData`.
		/// </summary>
		private List<AssociazioniListItem> searchedList;
		/// <summary>
		/// Text of the search in progress. `cercaAssociazioni` compares it with the text a response
		/// was requested for, so results of an older search are dropped.
		/// </summary>
		private string testoDaCercare;
		private int searchStart;
		/// <summary>
		/// Set when a page comes back empty; after that, scrolling no longer requests more windows.
		/// </summary>
		private bool searchFinished;
		private StackLayout associazioniLayout;
		/// <summary>
		/// Associations chosen so far, one per ID as kept by `salvaAssociazione`. This collection
		/// is what `completaRegistrazione` serializes.
		/// </summary>
		private ObservableCollection<AssociazioniListItem> associazioniListData;
		/// <summary>
		/// List given to the constructor. A row whose association is found in it opens its popup
		/// with `isSalvata` set to true.
		/// </summary>
		private List<AssociazioniListItem> associazioniDaBackEnd;
		private List<FigliListItem> utenti;
		private StackLayout loadingPage;
		private ActivityIndicator loadingIndicator;
		private int searchEnd = offset - 1;
		/// <summary>
		/// How many items before the end of the result list the next window is requested.
		/// </summary>
		private int reloadLimit = 3;

		public RegistratiAssociazioniPage (List<FigliListItem> usr, List<AssociazioniListItem> ass)
		{
			NavigationPage.SetHasBackButton (this, false);
			this.Title = "REGISTRATI";
			this.associazioniDaBackEnd = ass;
			utenti = usr;

			if (utenti.Count > 1)
			{
				this.showComponents = true;
			}
			else
			{
				this.showComponents = false;
			}

			this.BackgroundColor = Color.White;

			// Starts loading `baseUrl` without waiting for it; the field is set only when
			// `Services.getBaseUrl` completes, while the constructor goes on building rows.
			this.getBaseUrl ();

			this.associazioniListData = new ObservableCollection<AssociazioniListItem> ();

			searchData = new ObservableCollection<AssociazioniListItem> ();
			searchedList = new List<AssociazioniListItem> ();

			searchList = new CercaAssociazioniListView(ListViewCachingStrategy.RecycleElement,searchData);
			// Infinite scroll. With 10 results, indexToAdd is 7, so when item 7 appears and the
			// search is not finished, the window moves to 10 to 19 and is fetched. With 3 or fewer
			// results, indexToAdd is not above 0 and no further page is requested.
			searchList.ItemAppearing += (sender, e) =>
			{
				var associazione = (AssociazioniListItem)e.Item;
				var indexToAdd = searchData.Count - reloadLimit;
				if (indexToAdd > 0 && indexToAdd < searchData.Count) {
					
					if (!searchFinished && associazione.Equals (searchData [indexToAdd]))
					{
						searchStart += offset;
						searchEnd += offset;
						cercaAssociazioni (testoDaCercare, searchStart, searchEnd);
					}
				}
			};

			searchList.ItemSelected += Cell_Tapped;
			searchList.BackgroundColor = Color.Transparent;

			searchBar = new SearchBar {
				CancelButtonColor = Color.Transparent,
				HeightRequest = 40,
				BackgroundColor = Color.Transparent,
				Placeholder = "Cerca associazione",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			// A new search resets paging to the first window and clears old results. Results are
			// cleared even when the text is empty, but no request is made then.
			this.searchBar.SearchButtonPressed += (sender, e) => {
				searchData.Clear ();
				searchFinished = false;
				testoDaCercare = searchBar.Text;
				searchStart = 0;
				searchEnd = offset - 1;

				if (searchBar.Text != null && searchBar.Text.CompareTo ("") != 0) 
				{
					cercaAssociazioni(testoDaCercare, searchStart, searchEnd);
				}
			};

			var cancelLabel = new Label {
				HeightRequest = 40,
				FontSize = 14,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Text = "annulla",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			var tapGestureRecognizer = new TapGestureRecognizer ();
			// The cancel label toggles the overlay, which is open whenever the label can be seen,
			// and empties the results.
			tapGestureRecognizer.Tapped += (s, e) => {
				showSearch();
				searchData.Clear ();
			};
			cancelLabel.GestureRecognizers.Add (tapGestureRecognizer);

			var titleLayout = new RelativeLayout {
				HeightRequest = 50,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.Transparent
			};

			// The search bar sits 8 from the left and is 80 narrower than the bar. The cancel
			// label starts 16 past the search bar's width and takes the rest minus 24. At a width
			// of 400, the bar is 320 wide, and the label sits at 336 and is 56 wide.
			titleLayout.Children.Add (
				searchBar,
				Constraint.Constant (8),
				Constraint.RelativeToParent (parent => { return parent.Height / 2 - 17; }),
				Constraint.RelativeToParent (parent => { return parent.Width - 80; }));

			titleLayout.Children.Add (
				cancelLabel,
				Constraint.RelativeToView (searchBar, (parent, view) => {
					return view.Width + 16;
				}),
				Constraint.RelativeToParent (parent => { return parent.Height / 2 - 17; }),
				Constraint.RelativeToView (searchBar, (parent, view) => {
					return parent.Width - (view.Width + 24);
				})
			);

			this.searchLayout = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			this.searchLayout.Children.Add (titleLayout);
			this.searchLayout.Children.Add (searchList);

			searchLayout.BackgroundColor = Color.FromRgba (17, 17, 17, 230);

			// The overlay is hidden by moving it far above the screen rather than by `IsVisible`.
			// `showSearch` animates it between -2000 and 0, and `isSearchVisible` must stay in
			// step with that position.
			searchLayout.TranslationY = -2000;
			isSearchVisible = false;

			var labelTitle = new Label {
				FontSize = 18,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromRgb (0, 59, 70),
				Text = "A quali Associazioni sei iscritto?",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			var labelDescription = new Label {
				FontSize = 13,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromRgb (0, 59, 70),
				Text = "Cerca e aggiungi le associazioni a cui sei iscritto tu o un membro della tua famiglia.",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};

			var labelLayout = new StackLayout {
				BackgroundColor = Color.FromRgb(240,242,243),
				Padding = new Thickness (20, 20, 20, 20),
				Orientation = StackOrientation.Vertical, 
				Spacing = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = {labelTitle,labelDescription}
			};

			var addAssociazioneImage = new Image {
				Aspect = Aspect.AspectFit,
				HeightRequest = 46,
				WidthRequest = 46,
				Source = "ic_add_rounded",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End
			};

			var tapGestureRecognizerAdd = new TapGestureRecognizer ();
			tapGestureRecognizerAdd.Tapped += (s, e) => {
				showSearch();
			};
			addAssociazioneImage.GestureRecognizers.Add (tapGestureRecognizerAdd);

			associazioniLayout = new StackLayout () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var scroll = new ScrollView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = associazioniLayout
			};

			var concludiButton = new Button {
				BackgroundColor = Color.FromRgb (255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.FromRgb (0, 59, 70),
				Text = "TERMINA LA REGISTRAZIONE",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				BorderRadius = 23,
				FontSize = 12
			};

			concludiButton.Clicked += (sender,e) => {
				completaRegistrazione();
			};

			var bottomLayout = new StackLayout {
				Spacing = 40,
				Padding = new Thickness (50, 20, 50, 40),
				Orientation = StackOrientation.Vertical, 
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Color.White,
				Children = {addAssociazioneImage,concludiButton}
			};

			var  mainLayout = new StackLayout {
				Padding = new Thickness(0, 0, 0, 0),
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical, 
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children = {labelLayout,scroll,bottomLayout}
			};

			this.loadingIndicator = new ActivityIndicator{
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			var loadingLabel = new Label
			{
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16,
				Text = "Caricamento...",
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			this.loadingPage = new StackLayout {
				BackgroundColor = Color.FromHex ("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = { loadingIndicator,loadingLabel }
			};

			// The loading overlay starts hidden; `completaRegistrazione` shows it and hides it
			// again.
			loadingIndicator.IsEnabled = false;
			loadingIndicator.IsRunning = false;
			loadingPage.IsVisible = false;

			// Children are drawn in the order they are added, so the loading layer covers the
			// search layer, which covers the main layout.
			var mainStack = new RelativeLayout ();

			mainStack.Children.Add (mainLayout,  
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Height;
				}));

			mainStack.Children.Add (searchLayout,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Height;
				}));

			mainStack.Children.Add (loadingPage,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Height;
				}));

			// Associations already known on entry are added to both the data list and the visible
			// rows, so each row has a matching entry from the start.
			if (ass != null && ass.Count > 0) {
				foreach (var a in ass) {
					this.associazioniListData.Add (a);
					this.associazioniLayout.Children.Add(this.addAssociazioneLayout (a));
				}
			}

			this.Content = mainStack;
		}

		/// <summary>
		/// `async void`, so callers cannot await it; `baseUrl` stays unset until the call returns.
		/// </summary>
		private async void getBaseUrl()
		{
			this.baseUrl = await Services.getBaseUrl ();
		}

		/// <summary>
		/// Handles a pick from the search results. The selected item is read before `showSearch`
		/// closes the overlay and the results are cleared.
		/// </summary>
		void Cell_Tapped (Object sender, SelectedItemChangedEventArgs e)
		{
			var thisListView = sender as CercaAssociazioniListView;
			var associazioneSelezionata = thisListView.SelectedItem as AssociazioniListItem;

			showSearch ();
			searchData.Clear ();

			// With several users, the popup lets the user choose which members to attach and
			// receives this page. With one user, that user is copied into a `UserAssociazioni`,
			// added to the association's `Users`, and saved at once. Both paths read `utenti[0]`,
			// so the list must not be empty.
			if (this.showComponents)
			{
				ChildrenPopupPage popup = new ChildrenPopupPage(this,false,this.utenti[0],associazioneSelezionata, this.utenti);
				popup.CloseWhenBackgroundIsClicked = false;
				popup.HasSystemPadding = true;
				this.Navigation.PushPopupAsync (popup);
			}
			else
			{
				UserAssociazioni ua = new UserAssociazioni ();
				ua.ID = this.utenti [0].ID;
				ua.FirstName = this.utenti [0].FirstName;
				ua.LastName = this.utenti [0].LastName;
				ua.CustomEmail = this.utenti [0].Email;

				// `Users` may be null for a fresh search result, so the list is created before the
				// first user is added.
				if (associazioneSelezionata.Users != null) {
					associazioneSelezionata.Users.Add (ua);
				} else {
					associazioneSelezionata.Users = new List<UserAssociazioni> ();
					associazioneSelezionata.Users.Add (ua);
				}

				salvaAssociazione (associazioneSelezionata);
			}
		}

		/// <summary>
		/// Toggles the search overlay with a 500 ms slide and always clears the search text. On
		/// closing, the search bar loses focus so the keyboard is dismissed.
		/// </summary>
		private void showSearch()
		{
			this.searchBar.Text = "";

			if (this.isSearchVisible == true)
			{
				this.searchBar.Unfocus ();
				this.isSearchVisible = false;
				this.searchLayout.TranslateTo (0, -2000, 500);
			} else {
				this.isSearchVisible = true;
				this.searchLayout.TranslateTo (0, 0, 500);
			}
		}

		/// <summary>
		/// Fetches one window of results, from `da` to `a`, for the given text and appends it to
		/// `searchData`. The parameter hides the field of the same name, and the check below
		/// compares them. This drops a late response when the user has started a different search
		/// meanwhile.
		/// </summary>
		public async void cercaAssociazioni (string testoDaCercare, int da, int a)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				// The text is escaped before being sent, because it goes into a request to the
				// service.
				string testoEscaped = System.Uri.EscapeUriString (testoDaCercare);

				this.searchedList = await Services.searchAssociazioni (testoEscaped, da.ToString (), a.ToString (),null);

				if (this.searchedList != null && testoDaCercare == this.testoDaCercare) 
				{
					foreach (var associazioneTrovata in this.searchedList)
					{
						this.searchData.Add (associazioneTrovata);
					}

					// An empty page means the results are exhausted, and scrolling stops asking
					// for more.
					if (this.searchedList.Count == 0) 
					{
						this.searchFinished = true;
					}
				}
			}
			else
			{
				// Without a connection, only an alert is shown; paging state is left as it was.
				await DisplayAlert ("Attenzione", "Nessuna connessione a Internet rilevata. Connettersi a Internet e quindi riprovare.", "OK");
			}
		}

		/// <summary>
		/// Builds the visible row for one association: image with mask, category, name and, in
		/// multi-user mode, one line per attached member. The returned layout carries the
		/// association ID in a `Tag` binding context, which `salvaAssociazione` uses to find and
		/// replace the row.
		/// </summary>
		private StackLayout addAssociazioneLayout(AssociazioniListItem asso)
		{
			var associazioneImageMask = new Image {
				Aspect = Aspect.AspectFill,
				Source = "event_list_mask"
			};

			var associazioneImage = new Image {
				HeightRequest = 61,
				WidthRequest = 62,
				Aspect = Aspect.AspectFill,
				Source = this.baseUrl + "/" + asso.Image + "?w=128&h=142&f=0"
			};

			var associazioneImageLayoutAbs = new AbsoluteLayout {
				Padding = new Thickness (16, 0, 0, 0),
				HeightRequest = 71,
				WidthRequest = 64,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
			};

			associazioneImageLayoutAbs.Children.Add (associazioneImage);
			associazioneImageLayoutAbs.Children.Add (associazioneImageMask);

			// The mask fills the whole absolute layout through proportional bounds, while the
			// image below keeps a fixed 62 by 61 size centered in it.
			AbsoluteLayout.SetLayoutBounds (associazioneImageMask, new Rectangle (.5, .5, 1,1));
			AbsoluteLayout.SetLayoutFlags (associazioneImageMask,
				AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional |
				AbsoluteLayoutFlags.PositionProportional);

			AbsoluteLayout.SetLayoutBounds (associazioneImage, new Rectangle (.5, .5, 62, 61));
			AbsoluteLayout.SetLayoutFlags (associazioneImage,
				AbsoluteLayoutFlags.PositionProportional);

			var categoriaAssociazioneLabel = new Label
			{
				FontSize = 14,
				TextColor = Color.FromRgb (212, 160, 69)
			};


			var categoriaAssociazione = Utils.getAssociazioneCategory (asso.CategoryID);

			// If the category ID is not found, the category label stays empty.
			if (categoriaAssociazione != null) {
				categoriaAssociazioneLabel.Text = categoriaAssociazione.Name;
			}

			var categoriaLayout = new StackLayout () {
				Padding = new Thickness (0, 0, 0, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {categoriaAssociazioneLabel}
			};

			var associazioneNome = new Label
			{
				FontSize = 18,
				TextColor = Color.FromRgb (0, 59, 70),
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			associazioneNome.Text = asso.Name;


			var nomeAssociazioneLayout = new StackLayout {
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {associazioneNome}
			};

			var textLayout = new StackLayout {
				Padding = new Thickness (0, 0, 0, 0),
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,

			};

			// Member lines are shown only in multi-user mode. Each `UserAssociazioni` is mapped
			// back to a `FigliListItem` so `getChildrenLayout` can draw it.
			if (this.showComponents == true && asso.Users != null && asso.Users.Count > 0) {
				for (int i = 0; i < asso.Users.Count; i++) {
					var user = asso.Users [i];

					var componente = new FigliListItem();
					componente.ID = user.ID;
					componente.Email = user.CustomEmail;
					componente.FirstName = user.FirstName;
					componente.LastName = user.LastName;

					textLayout.Children.Add (this.getChildrenLayout (componente));
				}
			}

			var infoLayout = new StackLayout {
				Padding = new Thickness (16, 0, 16, 0),
				Spacing = 8,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = {categoriaLayout,nomeAssociazioneLayout,textLayout}
			};

			var allLayout = new StackLayout {
				Padding = new Thickness (0, 16, 0, 16),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = {associazioneImageLayoutAbs,infoLayout}
			};


			var separator = new StackLayout {
				BackgroundColor = Color.FromRgb (240, 242, 243),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
			};


			var mainLayout = new StackLayout {
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {allLayout,separator}
			};

			var tapGestureRecognizerShowComponenti = new TapGestureRecognizer ();
			tapGestureRecognizerShowComponenti.NumberOfTapsRequired = 1;
			tapGestureRecognizerShowComponenti.Tapped += (s, e) => 
			{

				// In single-user mode, tapping a row does nothing. In multi-user mode, it reopens
				// the member popup for that association, marked as saved if the constructor's list
				// contains it.
				if (this.showComponents == true)
				{
					bool isSalvata = false;

					if (this.associazioniDaBackEnd != null && this.associazioniDaBackEnd.Contains(asso))
					{
						isSalvata = true;
					} 



					ChildrenPopupPage popup = new ChildrenPopupPage(this,isSalvata,this.utenti[0],asso, this.utenti);
					popup.CloseWhenBackgroundIsClicked = false;
					popup.HasSystemPadding = true;
					this.Navigation.PushPopupAsync (popup);
				}


			};
			allLayout.GestureRecognizers.Add (tapGestureRecognizerShowComponenti);

			// Every child of `associazioniLayout` must carry this `Tag`, because
			// `salvaAssociazione` casts each child's binding context to `Tag` when searching by
			// ID.
			mainLayout.BindingContext = new Tag { tag = asso.ID};

			return mainLayout;
		}

		/// <summary>
		/// Builds one member line: a fixed-width icon, then the full name with the email in italics
		/// below it.
		/// </summary>
		private StackLayout getChildrenLayout(FigliListItem componente)
		{
			var iconImage = new Image
			{
				HeightRequest = 40,
				WidthRequest = 40,
				Aspect = Aspect.AspectFit,
				Source = "ic_children_gray"
			};

			var childrenImageLayout = new StackLayout {
				Padding = new Thickness (0, 0, 8, 0),
				WidthRequest = 40,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Start,
				Children = {iconImage}
			};

			var componenteNameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 14,
				TextColor = Color.FromRgb(136,136,136),
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			// The name is first and last name joined by a single space.
			componenteNameLabel.Text = componente.FirstName + " " + componente.LastName;

			var emailLabel= new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				FontSize = 14,
				FontAttributes = FontAttributes.Italic,
				TextColor = Color.FromRgb(136,136,136),
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			emailLabel.Text = componente.Email;

			var  componenteLayout = new StackLayout {
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = {componenteNameLabel,emailLabel}
			};

			var textLayout = new StackLayout {
				HeightRequest = 56,
				Padding = new Thickness (0, 0, 0, 0),
				Spacing = 8,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = {childrenImageLayout,componenteLayout}
			};

			return textLayout;
		}

		/// <summary>
		/// Submits the chosen associations. It shows the loading overlay, serializes
		/// `associazioniListData` to JSON, calls the service when online, and then hides the
		/// overlay. On success, or when the user picks "Termina" after an error, it switches the
		/// profile page and returns to the navigation root. "Riprova" leaves the user on this page,
		/// where the button can be pressed again.
		/// </summary>
		private async void completaRegistrazione()
		{
			// UI changes are posted to the main thread because this method continues after awaits.
			Xamarin.Forms.Device.BeginInvokeOnMainThread (() => 
				{

					this.loadingIndicator.IsEnabled = true;
					this.loadingIndicator.IsRunning = true;

					this.loadingPage.IsVisible = true;
					this.loadingPage.FadeTo (1.0, 250);
				});

			var associazioniJson = JsonConvert.SerializeObject (this.associazioniListData);

			if (CrossConnectivity.Current.IsConnected)
			{
				RegistrazioneDatiUtenteResponse risposta = await Services.completaRegistrazione (associazioniJson);

				Xamarin.Forms.Device.BeginInvokeOnMainThread (() => 
					{

						this.loadingIndicator.IsEnabled = false;
						this.loadingIndicator.IsRunning = false;

						this.loadingPage.FadeTo (0.0, 200);
						this.loadingPage.IsVisible = false;
					});

				// Success requires both no `error` and a non-null `success` in the response.
				if (risposta.error == null && risposta.success != null) 
				{
					App.changeProfiloPage (0);
					this.Navigation.PopToRootAsync ();
				} 
				else 
				{
					// `DisplayAlert` returns true for the first button, "Riprova", and false for
					// "Termina".
					var chooseContinueStop = await DisplayAlert ("Attenzione", "Errore in fase di registrazione. Riprova oppure termina la registrazione senza inserire le associazioni.", "Riprova", "Termina");

					if (!chooseContinueStop)
					{
						App.changeProfiloPage (0);
						this.Navigation.PopToRootAsync ();
					}
				}
			} 
			else 
			{
				// When offline, the overlay is hidden again and the page stays as it is, so
				// nothing is sent.
				Xamarin.Forms.Device.BeginInvokeOnMainThread (() => 
					{

						this.loadingIndicator.IsEnabled = false;
						this.loadingIndicator.IsRunning = false;

						this.loadingPage.FadeTo (0.0, 200);
						this.loadingPage.IsVisible = false;
					});
				
				await DisplayAlert ("Attenzione", "Nessuna connessione a Internet rilevata. Connettersi a Internet e quindi riprovare.", "OK");
			}
		}

		/// <summary>
		/// Returning true consumes the hardware back button. Together with the hidden navigation
		/// back button, this means the page can only be left through `completaRegistrazione`.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		/// <summary>
		/// Adds an association or replaces the one with the same ID, in both the data list and the
		/// rows. A replaced entry and its rebuilt row move to the end of their lists. It then
		/// closes all popups, including when it is called from `Cell_Tapped` with no popup open.
		/// </summary>
		public void salvaAssociazione(AssociazioniListItem associazione)
		{
			if ( this.associazioniListData.Any( X => X.ID == associazione.ID ) )
			{
				this.associazioniListData.Remove (this.associazioniListData.First (X => X.ID == associazione.ID));
				this.associazioniListData.Add (associazione);

				// The old row is found through the ID stored in its `Tag` binding context by
				// `addAssociazioneLayout`, then removed and rebuilt so member lines reflect the
				// updated `Users`.
				var sl = this.associazioniLayout.Children.Where (X => ((Tag)((StackLayout)X).BindingContext).tag == associazione.ID).FirstOrDefault ();
				this.associazioniLayout.Children.Remove (sl);
				this.associazioniLayout.Children.Add (this.addAssociazioneLayout (associazione));
			} 
			else 
			{
				this.associazioniListData.Add (associazione);
				this.associazioniLayout.Children.Add (this.addAssociazioneLayout (associazione));
			}

			this.Navigation.PopAllPopupAsync (true);
		}
	}
}
