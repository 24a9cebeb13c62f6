/*
 * Builds the sort options for events. DATA is always offered, and DISTANZA only once both device
 * coordinates are known. The saved choice comes from the first FiltriUtente record in Realm, where
 * OrdineEventi "1" checks DATA and "2" checks DISTANZA. When no saved filters exist, DATA is
 * checked.
 */
using System;
using System.Linq;
using Associazioni_PCL;
using Realms;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;

namespace Associazioni
{
    public class OrdinaPerEventi : System.Collections.ObjectModel.ObservableCollection<FilterItem>
    {
        private string lat;
        private string longi;


        public OrdinaPerEventi()
        {

            // This call runs only until its first await. Unless the position lookup completes
            // synchronously, lat and longi are still unset for the checks below, and DISTANZA is
            // then added later by getLatLong.
            getLatLong();

            IQueryable<FiltriUtente> filtri = Realm.GetInstance().All<FiltriUtente>();

           if (filtri.Count() > 0)
                {
                    Add(new FilterItem() { Text = "DATA", sezione = 1, id = 1, isChecked =  filtri.AsEnumerable().First().OrdineEventi.Equals("1") });

                    if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(longi))
                    {
                        Add(new FilterItem() { Text = "DISTANZA", sezione = 1, id = 2, isChecked = filtri.AsEnumerable().First().OrdineEventi.Equals("2") } );

                    }
                }
                else
                {
                    Add(new FilterItem() { Text = "DATA", sezione = 1, id = 1, isChecked = true });
                    if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(longi))
                    {
                        Add(new FilterItem() { Text = "DISTANZA", sezione = 1, id = 2, isChecked = false });

                    }
                }

            
        }

        /// <summary>
        /// Declared async void, so the constructor cannot await it. Once both coordinates arrive,
        /// it appends DISTANZA only when the collection holds just DATA, so a DISTANZA added by the
        /// constructor is not duplicated.
        /// </summary>
        private async void getLatLong()
        {
            lat = await Utils.getDeviceLatitude();
            longi = await Utils.getDeviceLongitude();

            //posizione arrivata dopo la costruzione: aggiungo la distanza
            if (Count == 1 && !string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(longi))
            {
                Add(new FilterItem() { Text = "DISTANZA", sezione = 1, id = 2, isChecked = Realm.GetInstance().All<FiltriUtente>().AsEnumerable().First().OrdineEventi.Equals("2") });
            }
        }

    }
}
