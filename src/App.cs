/*
 * Chooses the app's first page and holds static state that other pages read: update flags, the
 * message count and the current Home. The constructor resets the stored Home and the no-connection
 * flag, so each new App starts clean. With no event categories stored in Realm, the user first
 * picks categories inside a NavigationPage; otherwise Home opens directly. changeProfiloPage and
 * showLoginPage do nothing until a Home is known.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Associazioni_PCL;
using Realms;

namespace Associazioni
{
    public class App : Application
    {
        public static bool needToUpdateEventi;
        public static bool needToUpdateAssociazioni;
        public static bool needToUpdateMessaggi;
        public static int messagesCount;

        static Home home;
        static bool noConnectionShown;

        public App()
        {
            home = null;
            noConnectionShown = false;
            Utils.initializeGeolocator();

            if (Realm.GetInstance().All<EventoCategory>().Count() == 0)
            {
                MainPage = new NavigationPage(new CategorieEventiPage(true));
            }
            else
            {
                home = new Home(false);
                MainPage = home;
            }
        }

        public static bool needAnimation()
        {
            return Device.RuntimePlatform == Device.iOS;
        }

        public static bool IsLoggedIn
        {
            get
            {
                return Current.Properties.ContainsKey("user_logged") && Convert.ToBoolean(Current.Properties["user_logged"]);
            }
        }

        /// <summary>
        /// Stores a Home built elsewhere, so changeProfiloPage and showLoginPage can reach it.
        /// </summary>
        public static void setHomePage(Home h)
        {
            home = h;
        }

        public static void changeProfiloPage(int stato)
        {
            if (home != null)
            {
                // Stato 0 passes true, and any other value passes false.
                home.changeProfiloPage(stato == 0);
            }
        }

        public static void showLoginPage()
        {
            if (home != null)
            {
                home.showProfilo();
            }
        }

        public static void showNoConnectionPage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The flag stops a second alert while one is open, and clearing it after dismissal
                // lets a later call show the alert again.
                if (noConnectionShown || Current == null || Current.MainPage == null)
                {
                    return;
                }
                noConnectionShown = true;
                await Current.MainPage.DisplayAlert("Attenzione", "Nessuna connessione a Internet rilevata. Connettersi a Internet e quindi riprovare.", "OK");
                noConnectionShown = false;
            });
        }

        public static async void registerDeviceForPushNotifications(string token)
        {
            await Services.registraNotificheDevice(token);
        }
    }
}
