/*
 * Shows the associations a user belongs to as a scrollable column of hand-built rows, with a
 * slide-down search overlay for finding and joining more, and a full-screen loading overlay while
 * a change is saved. The constructor stacks three layers (list, search, loading) and an
 * empty-state label in one RelativeLayout; addAssociazioneLayout builds each row and
 * getChildrenLayout each member line inside it. Search results arrive in pages of ten through
 * cercaAssociazioni. Picking a result either opens ChildrenPopupPage, when the user has children,
 * or adds the local user and calls salvaAssociazione directly. salvaAssociazione posts the edited
 * association and, on a non-empty reply, rebuilds associazioniListData and associazioniLayout
 * together from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;

using Associazioni_PCL;

using Realms;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using XLabs;
using Xamarin.Forms;

namespace Associazioni
{
    public class ProfiloAssociazioniIscrittePage : ContentPage, ISalvaComponentiAssociazione
    {
        #region Vars
        StackLayout searchLayout;
        SearchBar searchBar;
		/// <summary>
		/// Result list of the search overlay, bound to searchData; its ItemAppearing handler drives
		/// paging and its ItemSelected handler is Cell_Tapped.
		/// </summary>
		CercaAssociazioniListView searchList;
        bool isSearchVisible = false;
        /// <summary>
        /// Items shown in the search list, appended one page at a time; it is cleared on a new
        /// search, on "annulla" and after a result is picked.
        /// </summary>
        ObservableCollection<AssociazioniListItem> searchData;
        /// <summary>
        /// Last page returned by the search service; it is overwritten on every call to
        /// cercaAssociazioni.
        /// </summary>
        List<AssociazioniListItem> searchedList;
        /// <summary>
        /// Text of the search in progress; cercaAssociazioni compares its escaped form with the
        /// text a reply was requested for, so replies to an older search are dropped.
        /// </summary>
        string testoDaCercare;
        /// <summary>
        /// Bounds sent to the service for the current page: 0 and 9 for the first page, then 10 and
        /// 19, then 20 and 29, each step adding offset to both.
        /// </summary>
        int searchStart;
        const int offset = 10;
        int searchEnd = offset - 1;
        /// <summary>
        /// A new page is requested when the item this many places from the end of searchData comes
        /// into view.
        /// </summary>
        int reloadLimit = 3;
        /// <summary>
        /// Set when a page comes back empty, which stops further paging until the next search
        /// resets it.
        /// </summary>
        bool searchFinished;
        /// <summary>
        /// Filled asynchronously by getBaseUrl and put in front of each logo path in
        /// addAssociazioneLayout.
        /// </summary>
        string baseUrl;
        /// <summary>
        /// True when the user has children; it makes rows list their members and sends taps and
        /// search picks through ChildrenPopupPage instead of saving directly.
        /// </summary>
        bool showComponents = false;

        StackLayout associazioniLayout;
        ScrollView associazioniScrollView;
        /// <summary>
        /// The signed-in user, passed to ChildrenPopupPage and copied into a new membership when an
        /// association is joined without the popup.
        /// </summary>
        FigliListItem utenteLocale;
        /// <summary>
        /// Data behind the rows in associazioniLayout, kept in the same order as those rows.
        /// </summary>
        ObservableCollection<AssociazioniListItem> associazioniListData;
        List<FigliListItem> figli;

        StackLayout loadingPage;
        ActivityIndicator loadingIndicator;

        /// <summary>
        /// Empty-state message, shown in place of the scroll view when there are no associations.
        /// </summary>
        Label noMsg;

        #endregion

        public ProfiloAssociazioniIscrittePage(FigliListItem user, List<AssociazioniListItem> listaAsso, List<FigliListItem> listaFigli)
        {
            // The title counts the list passed in and is not updated when salvaAssociazione later
            // replaces the list.
            Title = "Sei iscritto a " + listaAsso.Count + " associazioni";

            utenteLocale = user;
            figli = listaFigli;
            // Any child at all switches the page into member mode, which affects row layout, row
            // taps and search picks.
            if (figli.Count > 0)
            {
                showComponents = true;
            }

            // The add button only toggles the search overlay; joining happens when a result is
            // picked.
            ToolbarItems.Add(new ToolbarItem { Icon = "ic_add.png", Order = ToolbarItemOrder.Primary, Command = new Command(() =>
                        {
                            showSearch();
                        })});

            #region Associazioni di cui sono iscritto
            associazioniListData = new ObservableCollection<AssociazioniListItem>();    
            associazioniLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // Each item gets a data entry and a row at the same position, so the two collections
            // stay in step.
            foreach (var item in listaAsso)
            {
                associazioniListData.Add(item);
                associazioniLayout.Children.Add(addAssociazioneLayout(item));
            }

            associazioniScrollView = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = associazioniLayout };
            #endregion

            #region Search
            searchData = new ObservableCollection<AssociazioniListItem>();
            searchedList = new List<AssociazioniListItem>();

            searchList = new CercaAssociazioniListView(ListViewCachingStrategy.RecycleElement, searchData);
            searchList.ItemSelected += Cell_Tapped;
            searchList.BackgroundColor = Color.Transparent;

            // Infinite scroll: with 10 loaded items, tmpValue is 7, so when item 7 appears the
            // bounds move to 10 and 19 and the next page is requested and appended to searchData.
            searchList.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
            {
                var currentItem = (AssociazioniListItem)e.Item;
                int tmpValue = searchData.Count - reloadLimit;

                // tmpValue > 0 means paging needs more than reloadLimit items; with 3 or fewer,
                // tmpValue is 0 or less and no further page is requested.
                if (tmpValue > 0 && tmpValue < searchData.Count && !searchFinished)
                {
                    if (currentItem.Equals(searchData[tmpValue]))
                    {
                        searchStart += offset;
                        searchEnd += offset;
                        cercaAssociazioni(testoDaCercare, searchStart, searchEnd);
                    }
                }
            };
            searchBar = new SearchBar
            {
                CancelButtonColor = Color.Transparent,
                HeightRequest = 40,
                BackgroundColor = Color.Transparent,
                Placeholder = "Cerca associazione",
                FontFamily = Device.OnPlatform("Rubik-Regular","Rubik-Regular.ttf#Rubik-Regular",null)
            };

            // A new search clears the old results and resets paging to the first window before any
            // request is made.
            searchBar.SearchButtonPressed += (sender, e) =>
            {
                searchData.Clear();
                searchFinished = false;
                testoDaCercare = searchBar.Text;
                searchStart = 0;
                searchEnd = offset - 1;
                // Empty or null text only clears the list and sends no request.
                if (searchBar.Text != null && searchBar.Text.CompareTo("") != 0)
                {
                    cercaAssociazioni(testoDaCercare, searchStart, searchEnd);
                }
            };

            var goBack = new Label
            {
                HeightRequest = 40,
                FontSize = 14,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "annulla"
            };

            var goBackGesture = new TapGestureRecognizer();
            // Cancel hides the overlay, which also empties the search text, and drops the shown
            // results.
            goBackGesture.Tapped += (s, e) =>
            {
                showSearch();
                searchData.Clear();
            };
            goBack.GestureRecognizers.Add(goBackGesture);

            var topbar = new RelativeLayout()
            {
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent            
            };
            // The search bar sits 8 units from the left and spans the width minus 16, leaving 8 on
            // each side; its top is half the bar height minus 17, which is 8 for the 50-unit top
            // bar.
            topbar.Children.Add(searchBar,
                                     Constraint.Constant(8),
                                     Constraint.RelativeToParent((parent) =>
                                     {
                                         return (parent.Height / 2) - 17;
                                     }),
                                     Constraint.RelativeToParent((parent) =>
                                     {
                                         return parent.Width - 16;
                                     }),
                                     null);

            searchLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            searchLayout.Children.Add(topbar);
            searchLayout.Children.Add(searchList);
            searchLayout.BackgroundColor = Color.FromRgba(17, 17, 17, 230);
            // Starts the search layer far above the screen; showSearch slides it between -2000 and
            // 0.
            searchLayout.TranslationY = -2000;
            isSearchVisible = false;
            #endregion

            loadingIndicator = new ActivityIndicator { VerticalOptions = LayoutOptions.EndAndExpand, Color = Color.White, HeightRequest = 36, WidthRequest = 36 };
            var loadingText = new Label { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center, Text = "Caricamento...", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            loadingPage = new StackLayout { BackgroundColor = Color.FromHex("#111111"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, Children = { loadingIndicator, loadingText } };

            // Children added later are drawn on top, so the loading layer covers the search layer,
            // which covers the list.
            var page = new RelativeLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            page.Children.Add(associazioniScrollView,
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

            page.Children.Add(searchLayout,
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

            page.Children.Add(loadingPage,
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


            noMsg = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromHex("#003B46"), Text = "Non sei iscritto a nessuna associazione.", Font = Font.SystemFontOfSize(18, FontAttributes.None), HorizontalTextAlignment = TextAlignment.Center, FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            // x is W/2 - (W - 60)/2, which is always 30, and the width is W - 60, giving a 30-unit
            // margin on each side; for a 360-wide page the label spans 30 to 330. y is H/2 - 50
            // with height 100, so the label is centred vertically.
            page.Children.Add(noMsg,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width / 2 - (parent.Width - 60) / 2;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height / 2 - 50;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width - 60;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return 100;
                }));
            // Exactly one of the list and the empty-state label is visible at a time.
            if (listaAsso.Count > 0)
            {
                noMsg.IsVisible = false;
                associazioniScrollView.IsVisible = true;
            }
            else
            {
                noMsg.IsVisible = true;
                associazioniScrollView.IsVisible = false;
            }

            // The loading layer starts hidden; salvaAssociazione shows it while a save is pending.
            loadingIndicator.IsEnabled = false;
            loadingIndicator.IsRunning = false;
            loadingPage.IsVisible = false;

            Content = page;
        }

        /// <summary>
        /// Builds one row: a logo with a mask and a status badge, the category and name, optional
        /// member lines, a push-notification switch and a bottom divider. The association ID is
        /// stored on the row.
        /// </summary>
        StackLayout addAssociazioneLayout(AssociazioniListItem asso)
        {            
            // Starts refreshing baseUrl without awaiting it, so the logo URL below uses whatever
            // value baseUrl holds when it is built.
            getBaseUrl();
            var associazioneMask = new Image { Aspect = Aspect.AspectFill, Source = "event_list_mask" };
            var associazioneLogo = new Image
            {
                HeightRequest = 65,
                WidthRequest = 60,
                Aspect = Aspect.AspectFill,
                Source = baseUrl + "/" + asso.Image + "?w=128&h=142&f=0",
            };

            var statusIcon = new Image { Aspect = Aspect.AspectFit };
            // The badge shows pending as soon as any member of the association has PENDING status,
            // and shows a check otherwise.
            if (asso.Users.Any(X=>X.Status == (int)UserAssociationStatus.PENDING))
            {
                statusIcon.Source = "ic_pending";
            }
            else
            {
                statusIcon.Source = "ic_check";
            }

            var logoLayout = new AbsoluteLayout { Padding = new Thickness(16, 0, 0, 0), HeightRequest = 71, WidthRequest = 64, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center };
            // With PositionProportional, (.5, .5) centres the fixed 60x69 logo; the mask uses All
            // flags to fill the whole box; (1, 0) pins the 24x24 badge to the top-right corner.
            AbsoluteLayout.SetLayoutBounds(associazioneLogo, new Rectangle(.5, .5, 60, 69));
            AbsoluteLayout.SetLayoutFlags(associazioneLogo, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(associazioneMask, new Rectangle(.5, .5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(associazioneMask, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(statusIcon, new Rectangle(1, 0, 24, 24));
            AbsoluteLayout.SetLayoutFlags(statusIcon, AbsoluteLayoutFlags.PositionProportional);
            // Adding order sets drawing order: the mask goes over the logo and the badge over
            // both.
            logoLayout.Children.Add(associazioneLogo);
            logoLayout.Children.Add(associazioneMask);
            logoLayout.Children.Add(statusIcon);

            var labelCategory = new Label { FontSize = 14, TextColor = Color.FromRgb(212, 160, 69), FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };
            // When no category matches the ID, the label stays empty but keeps its place in the
            // row.
            var category = Associazioni.Utils.getAssociazioneCategory(asso.CategoryID);
            if (category != null)
            {
                labelCategory.Text = category.Name;
            }
            var categoryLayout = new StackLayout { Padding = new Thickness(0, 0, 0, 0), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { labelCategory } };

            var labelName = new Label { FontSize = 18, TextColor = Color.FromRgb(0, 59, 70), FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null) };
            labelName.Text = asso.Name;
            var labelLayout = new StackLayout { Spacing = 8, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { labelName } };

            var labelsLayoutView = new StackLayout { Padding = new Thickness(0, 0, 0, 0), Spacing = 0, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // Member lines are added only in member mode and only when the association has users.
            if (showComponents)
            {
                if ((asso.Users != null) && (asso.Users.Count > 0))
                {
                    for (int i = 0; i < asso.Users.Count; i++)
                    {
                        var childLayout = getChildrenLayout(asso.Users[i]);
                        labelsLayoutView.Children.Add(childLayout);
                    }
                }
            }

            var labelsOuterLayout = new StackLayout { Padding = new Thickness(16, 0, 16, 0), Spacing = 8, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Children = { categoryLayout, labelLayout, labelsLayoutView } };

            var cellLayoutView = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { logoLayout, labelsOuterLayout } };

            var labelNotifiche = new Label {FontSize = 13, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.FromRgb(0, 59, 70), Text = "ABILITA NOTIFICHE PUSH", FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null) };

            // With no stored user_id, userId stays empty, the lookup is skipped and the switch
            // starts off.
            string userId = "";
            if (Application.Current.Properties.ContainsKey("user_id"))
            {
                userId = Convert.ToString(Application.Current.Properties["user_id"]);
            }

            bool enabled = false;
            if (!string.IsNullOrEmpty(userId))
            {
                // IDs are compared after ToUpper, so a difference in letter case still matches;
                // only the first matching user sets the switch.
                UserAssociazioni userAsso = asso.Users.Where(arg => arg.ID.ToUpper() == userId.ToUpper()).FirstOrDefault();
                if (userAsso != null)
                {
                    enabled = userAsso.EnableNotifications;
                }
            }

            var notificationSwitch = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand, IsToggled = enabled };
            // Every toggle, on or off, calls notifiche with this association's ID.
            notificationSwitch.Toggled += (object sender, ToggledEventArgs e) =>
            {
                notifiche(asso.ID.ToString());
            };

            var labelNotificationLayout = new StackLayout { Padding = new Thickness(16, 32, 16, 0), Spacing = 8, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Children = { labelNotifiche, notificationSwitch } };
            var notificationLayoutView = new StackLayout { Padding = new Thickness(0, 16, 0, 16), Spacing = 0, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { cellLayoutView, labelNotificationLayout } };
            var bottomDividerLineLayout = new StackLayout { BackgroundColor = Color.FromRgb(240, 242, 243), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            var cellLayout = new StackLayout 
            { 
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill, 
                Children = 
                    { 
                        notificationLayoutView,
                        bottomDividerLineLayout
                    } 
            };

            // The tap is attached to the row body rather than the whole cell, and it does
            // something only in member mode, where it opens the popup for this association.
            var gesture = new TapGestureRecognizer();
            gesture.NumberOfTapsRequired = 1;
            gesture.Tapped += (s, e) =>
            {
                if (showComponents)
                {
                	var popup = new ChildrenPopupPage(this, true, utenteLocale, asso, figli);
                	popup.CloseWhenBackgroundIsClicked = true;
                	popup.HasSystemPadding = true;
                	Navigation.PushPopupAsync(popup);
                }
            };
            notificationLayoutView.GestureRecognizers.Add(gesture);
            
          
            // Attaches the association ID to the row through its binding context.
            cellLayout.BindingContext = new Tag { tag = asso.ID };
            return cellLayout;
        }

        /// <summary>
        /// Builds one member line. WAITINGATTESTATION members get a grey icon, a grey name and a
        /// waiting message instead of their email. All other statuses get the normal icon, gold
        /// text and CustomEmail.
        /// </summary>
        StackLayout getChildrenLayout(UserAssociazioni componente)
        {
            var childrenIcon = new Image { HeightRequest = 40, WidthRequest = 40, Aspect = Aspect.AspectFit };
            if (componente.Status == (int)UserAssociationStatus.WAITINGATTESTATION)
            {
                childrenIcon.Source = "ic_children_gray";
            }
            else
            {
                childrenIcon.Source = "ic_children";
            }

            var childrenIconLayout = new StackLayout { Padding = new Thickness(0, 0, 8, 0), WidthRequest = 40, Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Children = { childrenIcon } };

            var childNameLabel = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Fill, FontSize = 14, FontFamily = Device.OnPlatform("Rubik-Regular","Rubik-Regular.ttf#Rubik-Regular",null) };
            childNameLabel.Text = componente.FirstName + " " + componente.LastName;
            if (componente.Status == (int)UserAssociationStatus.WAITINGATTESTATION)
            {
                childNameLabel.TextColor = Color.FromRgb(136, 136, 136);
            }
            else
            {
                childNameLabel.TextColor = Color.FromRgb(201, 144, 54);
            }

            var childEmail = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Fill, FontSize = 14, FontAttributes = FontAttributes.Italic };
            if (componente.Status == (int)UserAssociationStatus.WAITINGATTESTATION)
            {
                childEmail.TextColor = Color.FromRgb(136, 136, 136);
                childEmail.Text = "In attesa di conferma...";
            }
            else
            {
                childEmail.TextColor = Color.FromRgb(201, 144, 54);
                childEmail.Text = componente.CustomEmail;
            }

            var childDataLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { childNameLabel, childEmail } };
            var childLayout = new StackLayout { HeightRequest = 56, Padding = new Thickness(0, 0, 0, 0), Spacing = 8, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Children = { childrenIconLayout, childDataLayout } };

            return childLayout;
        }

        /// <summary>
        /// Public save entry, matching the ISalvaComponentiAssociazione interface; because it is
        /// async void, callers continue at once and see no result or exception.
        /// </summary>
        public async void salvaAssociazione(AssociazioniListItem associazione)
        {
            // Open popups are closed first so the loading layer is not hidden behind them.
            Navigation.PopAllPopupAsync();

            // The loading layer is shown on the UI thread before the request starts.
            Device.BeginInvokeOnMainThread(() =>
                                           {
                                               loadingIndicator.IsEnabled = true;
                                               loadingIndicator.IsRunning = true;
                                               loadingPage.IsVisible = true;
                                               loadingPage.FadeTo(1, 200);
                                           });
            
            // The whole association, including its edited Users list, is sent as JSON produced by
            // Newtonsoft.
            ModificaAssociazioneUtenteResponse response = await Services.modificaAssociazione(Newtonsoft.Json.JsonConvert.SerializeObject(associazione));
            if (response != null)
            {
                // Only a non-empty reply replaces the list; each returned association is rebuilt
                // as a fresh row in reply order.
                if (response.associazioni != null && response.associazioni.Count != 0)
                {
                    associazioniListData.Clear();
                    associazioniLayout.Children.Clear();
                    foreach (var item in response.associazioni)
                    {
                        associazioniListData.Add(item);
                        associazioniLayout.Children.Add(addAssociazioneLayout(item));
                    }
                    noMsg.IsVisible = false;
                    associazioniScrollView.IsVisible = true;

                    Device.BeginInvokeOnMainThread(() =>
                                                   {
                                                       loadingIndicator.IsEnabled = false;
                                                       loadingIndicator.IsRunning = false;
                                                       loadingPage.FadeTo(0, 200);
                                                       loadingPage.IsVisible = false;
                                                   });
                }
                else
                {
                    // An empty reply counts as a failed save: the overlay is hidden and an alert
                    // is shown, while the rows stay as they were.
                    Device.BeginInvokeOnMainThread(() =>
                                                   {
                                                       loadingIndicator.IsEnabled = false;
                                                       loadingIndicator.IsRunning = false;
                                                       loadingPage.FadeTo(0, 200);
                                                       loadingPage.IsVisible = false;
                                                   });
                    await DisplayAlert("Attenzione", "Errore nel salvataggio dell'associazione modificata. Riprovare.", "Ok");
                }
            }
            else
            {
                // A null reply hides the overlay without a fade and shows no message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    loadingIndicator.IsEnabled = false;
                    loadingIndicator.IsRunning = false;
                    loadingPage.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Sends the association ID with the text "True", which is what true.ToString() produces.
        /// On a reply it replaces associazioniListData only; associazioniLayout keeps its existing
        /// rows and switch states.
        /// </summary>
        async void notifiche(string idAsso)
        {
            ModificaAssociazioneUtenteResponse response = await Services.enablePushNotifications(idAsso, true.ToString());
            if (response != null)
            {
				associazioniListData.Clear();

                foreach (var item in response.associazioni)
                {
                    associazioniListData.Add(item);
                }
            }
        }

        #region Search

        /// <summary>
        /// Toggles the search overlay with a 500 ms slide and always empties the search text; on
        /// hide it also drops keyboard focus.
        /// </summary>
        void showSearch()
        {
            searchBar.Text = "";
            if (isSearchVisible)
            {
                searchBar.Unfocus();
                isSearchVisible = false;
                searchLayout.TranslateTo(0, -2000, 500);

            }
            else
            {
                isSearchVisible = true;
                searchLayout.TranslateTo(0, 0, 500);
            }
        }

        /// <summary>
        /// Requests one page of results and appends it. The parameter hides the field of the same
        /// name, so the check compares this request's escaped text with the escaped text of the
        /// latest search. When the user has searched again meanwhile, the reply is dropped.
        /// </summary>
        public async void cercaAssociazioni(string testoDaCercare, int da, int a)
        {
            testoDaCercare = Uri.EscapeUriString(testoDaCercare);
            searchedList = await Services.searchAssociazioni(testoDaCercare, da.ToString(), a.ToString(), null);
            if (searchedList != null && testoDaCercare == Uri.EscapeUriString(this.testoDaCercare))
            {
                foreach (var item in searchedList)
                {
                    searchData.Add(item);
                }

                // An empty page marks the end of the results, so ItemAppearing stops asking for
                // more.
                if (searchedList.Count == 0)
                {
                    searchFinished = true;
                }
            }
        }

        /// <summary>
        /// Handles a pick in the search list: the overlay is closed and its results cleared before
        /// the choice is acted on.
        /// </summary>
        private void Cell_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            // The item is read from the list's SelectedItem rather than from the event arguments.
            AssociazioniListItem selectedItem = (sender as Xamarin.Forms.ListView).SelectedItem as AssociazioniListItem;
            showSearch();
            searchData.Clear();

            if (showComponents)
            {
                // The page passes itself to the popup, which receives both the picked association
                // and the list of children.
                var popup = new ChildrenPopupPage(this, true, utenteLocale, selectedItem, figli);
                popup.CloseWhenBackgroundIsClicked = true;
                popup.HasSystemPadding = true;
                Navigation.PushPopupAsync(popup);
            }
            else
            {
                // Without children, the user joins directly: a membership is built from the local
                // user, added to the association's Users (creating the list when it is null), and
                // the association is saved.
                var iscritto = new UserAssociazioni();
                iscritto.ID = utenteLocale.ID;
                iscritto.FirstName = utenteLocale.FirstName;
                iscritto.LastName = utenteLocale.LastName;
                iscritto.CustomEmail = utenteLocale.Email;
                if (selectedItem.Users != null)
                {
                    selectedItem.Users.Add(iscritto);
                }
                else
                {
                    selectedItem.Users = new List<UserAssociazioni>();
                    selectedItem.Users.Add(iscritto);
                }
                salvaAssociazione(selectedItem);
            }
        }

        #endregion

        /// <summary>
        /// Stores the service's base URL in baseUrl when the call completes; it is async void, so
        /// callers cannot wait for it.
        /// </summary>
        async void getBaseUrl()
        {
            baseUrl = await Services.getBaseUrl();
        }
    }
}
