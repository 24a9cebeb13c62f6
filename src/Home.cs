using System;
using System.Linq;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Plugin.Connectivity;
using Associazioni_PCL;

namespace Associazioni
{
    /// <summary>
    /// Root page: the side menu is the Master, and the tab bar wrapped in a NavigationPage is the
    /// Detail.
    /// </summary>
    public class Home : MasterDetailPage
    {
        MenuPage menuPage;
        NavigationPage navigationPage;
        ExtendedTabbedPage tabs;

        public Home(bool apriMessaggi)
        {
            menuPage = new MenuPage();
            menuPage.Menu.ItemSelected += Menu_ItemSelected;
            Master = menuPage;

            tabs = new ExtendedTabbedPage();
            tabs.Children.Add(new AssociazioniPage { Title = "ASSOCIAZIONI" });
            tabs.Children.Add(new EventiPage(null) { Title = "EVENTI" });
            tabs.Children.Add(new MessaggiPage(null) { Title = "MESSAGGI" });
            // The profile tab is always the fourth child (index 3), and changeProfiloPage and
            // showProfilo look it up by that index.
            tabs.Children.Add(profiloPage(App.IsLoggedIn));
            // Pads Badges with nulls so there is one slot per tab, because aggiornaBadge writes
            // Badges[2] directly.
            while (tabs.Badges.Count < tabs.Children.Count)
            {
                tabs.Badges.Add(null);
            }

            navigationPage = new NavigationPage(tabs);
            Detail = navigationPage;

            aggiornaBadge();
        }

        Page profiloPage(bool logged)
        {
            Page page = logged ? (Page)new ProfiloPage() : new LoginPage();
            page.Title = "PROFILO";
            return page;
        }

        public void changeProfiloPage(bool logged)
        {
            var old = tabs.Children[3];
            var page = profiloPage(logged);
            // The new page is added before the old one is removed, so a selected old tab hands
            // selection to its replacement first. After the removal the new page sits at index 3
            // again.
            tabs.Children.Add(page);
            if (tabs.CurrentPage == old)
            {
                tabs.CurrentPage = page;
            }
            tabs.Children.Remove(old);
            menuPage.Menu.ItemsSource = new MenuListData();
            aggiornaBadge();
        }

        public void showProfilo()
        {
            tabs.CurrentPage = tabs.Children[3];
        }

        /// <summary>
        /// Offline, this returns and leaves the badge as it is. The count shows on the messages tab
        /// (index 2) only when that tab is not current, and a zero count clears it.
        /// </summary>
        async void aggiornaBadge()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return;
            }
            App.messagesCount = await Services.readMessaggiCount();
            tabs.Badges[2] = App.messagesCount > 0 && tabs.CurrentPage != tabs.Children[2] ? App.messagesCount.ToString() : null;
        }

        async void Menu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuItem;
            if (item == null)
            {
                return;
            }
            // Clearing the selection lets the same item be tapped again; the null check above
            // skips the event this assignment raises.
            menuPage.Menu.SelectedItem = null;
            IsPresented = false;

            if (item.isLogout)
            {
                Application.Current.Properties["user_logged"] = false;
                Application.Current.Properties["user_id"] = null;
                Application.Current.SavePropertiesAsync();
                App.changeProfiloPage(1);
                App.needToUpdateEventi = true;
                App.needToUpdateAssociazioni = true;
                App.needToUpdateMessaggi = true;
                return;
            }

            // A target type that is already a tab is shown by popping to the tabs and switching to
            // it. Any other type is pushed as a new instance, so it needs a parameterless
            // constructor.
            var tab = tabs.Children.FirstOrDefault(p => p.GetType() == item.TargetType);
            if (tab != null)
            {
                await navigationPage.PopToRootAsync(App.needAnimation());
                tabs.CurrentPage = tab;
            }
            else
            {
                await navigationPage.PushAsync((Page)Activator.CreateInstance(item.TargetType), App.needAnimation());
            }
        }
    }
}
