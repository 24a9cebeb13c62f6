/*
 * Wraps each server call the app makes as a static async method that posts a form-encoded body and
 * deserializes the JSON reply with Json.NET. Most methods first check connectivity through
 * CrossConnectivity; registraDatiUtente, completaRegistrazione and readMessaggiCount do not. Each
 * method resolves the API root through getBaseUrl, which asks serverUrl once and caches the answer
 * in baseUrl. Every body is built by generaSnCode, which appends device serial, model, a daily MD5
 * code, fixed customer and version values, the platform and, when stored, the user id to the
 * method's own pairs, then copies the result into lastParameters for stampaChiamataInGet to read
 * right after the post. Methods that check connectivity show the no-connection page when offline
 * and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EasyEncryption;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ModernHttpClient;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Plugin.Connectivity;

namespace Associazioni_PCL
{
    /// <summary>
    /// All members are static, so baseUrl and lastParameters are shared by every caller in the app;
    /// only the local parameter lists and HttpClient instances belong to a single request.
    /// </summary>
    public class Services
    {
		/// <summary>
		/// Key text placed between the device serial and the date string before hashing in both
		/// generaSnCode overloads; changing it changes every code sent.
		/// </summary>
		static string keyHash = "YOUR_KEY_HASH";
        /// <summary>
        /// API root returned by the bootstrap call, cached by getBaseUrl; it stays null until the
        /// first successful lookup, and a null or empty value makes the next getBaseUrl call ask
        /// again.
        /// </summary>
        private static string baseUrl;
        /// <summary>
        /// Bootstrap host that getBaseUrl in this class uses to ask for the API root; every other
        /// request here goes to the cached baseUrl instead.
        /// </summary>
        public static string serverUrl = "https://www.lakeside-associations.example";

		/**
		* Generazione delle informazioni sul telefono 
		*/ 
		private static List<System.Collections.Generic.KeyValuePair<string,string>> lastParameters;
        /// <summary>
        /// Builds the common form body with no endpoint-specific pairs: serial, model, the daily
        /// code, customer 1, app_version 1.0, os and, if a non-empty user_id is stored in the app
        /// properties, user. The same pairs are copied into the shared lastParameters list, created
        /// lazily on first use, so stampaChiamataInGet can read them later. In this class only
        /// getBaseUrl calls this overload.
        /// </summary>
        public static FormUrlEncodedContent generaSnCode() {

            // lastParameters starts null; whichever overload runs first creates it, and later
            // calls reuse the same list instance.
            if (Services.lastParameters == null)
            {
                Services.lastParameters = new List<System.Collections.Generic.KeyValuePair<string, string>>();
            }

            // DateTime.Now is already local, so ToLocalTime leaves it as is and the code depends
            // on the device's local date. The format gives eight digits, zero-padded day, then
            // month, then four-digit year, so the hash changes once per local day.
            DateTime data = DateTime.Now.ToLocalTime();
            string dataString = data.ToString("ddMMyyyy");
            // Hash input is serial, then keyHash, then the date string, joined with no separator.
            // getSerial is read twice, once here and once for the sn pair.
            string strToHash = Associazioni.Utils.PlatformUtils.getSerial() + Services.keyHash + dataString;
            // Pairs are encoded in list order, so user, when present, always comes last.
            var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("sn", Associazioni.Utils.PlatformUtils.getSerial() ),
                    new KeyValuePair<string, string>("model",  Associazioni.Utils.PlatformUtils.getModel() ), 
                    new KeyValuePair<string, string>("code", EasyEncryption.MD5.ComputeMD5Hash(strToHash)),
                    new KeyValuePair<string, string>("customer", "1"),
                    new KeyValuePair<string, string>("app_version", "1.0"),
                    new KeyValuePair<string, string>("os", Associazioni.Utils.PlatformUtils.getPlatform())
            };
            // The property is read only after ContainsKey, which avoids a KeyNotFoundException
            // when user_id was never stored; a stored null or empty value is treated the same as a
            // missing one.
            if (Application.Current.Properties.ContainsKey("user_id"))
            {
                // Convert.ToString turns whatever object was stored into text, so a numeric id
                // stored as a number is sent in its decimal form.
                string idUser = Convert.ToString(Application.Current.Properties["user_id"]);
                if (!string.IsNullOrEmpty(idUser)) { values.Add(new KeyValuePair<string, string>("user", idUser)); }
            }

            // Clear then AddRange refills the shared snapshot in place, so the list instance stays
            // the same across calls.
            Services.lastParameters.Clear();
            Services.lastParameters.AddRange(values);
            return new FormUrlEncodedContent(values);
        }

        /// <summary>
        /// Same standard pairs as the parameterless overload, but they are appended to the caller's
        /// list, which is modified in place and then encoded, so endpoint pairs come first. If the
        /// caller's list already holds one of these keys, both copies are sent, since
        /// FormUrlEncodedContent keeps every pair in order. A null list throws
        /// NullReferenceException on the first Add.
        /// </summary>
        public static FormUrlEncodedContent generaSnCode(List<KeyValuePair<string, string>> parametersToAdd)
        {

            if(Services.lastParameters == null)
            {
                Services.lastParameters = new List<System.Collections.Generic.KeyValuePair<string, string>>();
            }

            DateTime data = DateTime.Now.ToLocalTime();
            string dataString = data.ToString("ddMMyyyy");
            string strToHash = Associazioni.Utils.PlatformUtils.getSerial() + Services.keyHash + dataString;
            // Example: a list holding ord and cat ends up as ord, cat, sn, model, code, customer,
            // app_version, os, plus user when a user id is stored.
            parametersToAdd.Add(new KeyValuePair<string, string>("sn", Associazioni.Utils.PlatformUtils.getSerial()));
            parametersToAdd.Add(new KeyValuePair<string, string>("model", Associazioni.Utils.PlatformUtils.getModel()));
            parametersToAdd.Add(new KeyValuePair<string, string>("code", EasyEncryption.MD5.ComputeMD5Hash(strToHash)));
            parametersToAdd.Add(new KeyValuePair<string, string>("customer", "1"));
            parametersToAdd.Add(new KeyValuePair<string, string>("app_version", "1.0"));
            parametersToAdd.Add(new KeyValuePair<string, string>("os", Associazioni.Utils.PlatformUtils.getPlatform()));
            if (Application.Current.Properties.ContainsKey("user_id"))
            {
                string idUser = Convert.ToString(Application.Current.Properties["user_id"]);
                if (!string.IsNullOrEmpty(idUser)) { parametersToAdd.Add(new KeyValuePair<string, string>("user", idUser)); }
            }

            // lastParameters now holds the caller's pairs followed by the standard ones, the whole
            // body just encoded; any later generaSnCode call, including the one inside getBaseUrl,
            // overwrites it.
            Services.lastParameters.Clear();
            Services.lastParameters.AddRange(parametersToAdd);
            return new FormUrlEncodedContent(parametersToAdd);
        }


        /**
         * Elenco delle associazioni
         */ 

		public static async Task<List<AssociazioniListItem>> readAssociazioniList(string ord, string cat, string idUser = null, string from = null, string to = null)
        {
            // Lists associations sorted by ord and filtered by cat, adding the device position and
            // an optional from/to range. Offline, the no-connection page is shown and the caller
            // gets null, so callers must handle a null list.
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                // Either coordinate may come back null, and then its pair is left out of the body
                // instead of being sent empty.
                String lat = await Associazioni.Utils.getDeviceLatitude();
                String longi = await Associazioni.Utils.getDeviceLongitude();

                // Endpoint pairs are collected here first; generaSnCode appends the standard
                // device pairs after them.
                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("ord", ord));
                pa.Add(new KeyValuePair<string, string>("cat", cat));
                if (lat != null)
                {
                    // Turns a decimal comma into a point, e.g. a position text of 45,4642 becomes
                    // 45.4642, so the value has the same form whatever culture formatted it.
                    lat = lat.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("long", longi));
                }
                // from and to are added independently, so passing only one bound sends only that
                // pair.
                if (from != null)
                {
                    pa.Add(new KeyValuePair<string, string>("from", from));
                }
                if (to != null)
                {
                    pa.Add(new KeyValuePair<string, string>("to", to));
                }


                // The base URL is resolved before generaSnCode(pa) runs inside the PostAsync
                // argument list, so the body built for this endpoint is the last one written to
                // lastParameters when stampaChiamataInGet runs.
                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/associazioni/list", generaSnCode(pa));
                // Called after the post so that it reads this request's body from lastParameters.
                stampaChiamataInGet("/api/associazioni/list");
                // Result waits for the body text; the HTTP status is not checked, so whatever body
                // arrives goes straight to Json.NET, where a non-JSON reply throws and a literal
                // null yields null.
                return JsonConvert.DeserializeObject<List<AssociazioniListItem>>(response.Content.ReadAsStringAsync().Result);
            } else {
                // The no-connection page is raised from here, so callers only deal with the null
                // result.
                Associazioni.App.showNoConnectionPage();
                return null;
            }

        }

        /// <summary>
        /// Fetches one association, with id placed in the URL path. Unlike the list calls it does
        /// not read the device position itself; lat and longi come from the caller and each is sent
        /// only when non-null, after the same comma-to-point change.
        /// </summary>
        public static async Task<AssociazioneDetailItem> readAssociazioneDetail(int id, string idUser = null, string lat  = null, string longi = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                // With no coordinates supplied this list stays empty and the body carries only the
                // standard pairs.
                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                if (lat != null)
                {
                    lat = lat.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("long", longi));
                }

                String baseURL = await getBaseUrl();

                // id is appended as its decimal text, e.g. id 42 posts to
                // /api/associazioni/detail/42.
                var response = await client.PostAsync(baseURL + "/api/associazioni/detail/" + id, generaSnCode(pa));
                stampaChiamataInGet("/api/associazioni/detail/" + id);
                return JsonConvert.DeserializeObject<AssociazioneDetailItem>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
        }

        /**
         * Eventi
         */
        public static async Task<EventiListResponse> readEventiList(string ord, string cat, string assoId = null, string from = null, string to = null)
        {
            // Lists events sorted by ord and scoped either to a category or to one association,
            // with the device position added when available.
            if (CrossConnectivity.Current.IsConnected)
            {
                String lat = await Associazioni.Utils.getDeviceLatitude();
                String longi = await Associazioni.Utils.getDeviceLongitude();
                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("ord", ord));
                // Exactly one of cat and associazione goes into the body: a null or empty assoId
                // sends cat, while e.g. assoId 7 sends associazione=7 and drops cat.
                if (string.IsNullOrEmpty(assoId))
                {
                    pa.Add(new KeyValuePair<string, string>("cat", cat));
                }
                else
                {
                    pa.Add(new KeyValuePair<string, string>("associazione", assoId));
                }
                if (lat != null)
                {
                    lat = lat.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("long", longi));
                }

                // The client is created only after the parameters are assembled; its place in the
                // method does not affect the body.
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/events/list", generaSnCode(pa));
                stampaChiamataInGet("/api/events/list");
                // The reply is an EventiListResponse wrapper rather than a bare list as in
                // readAssociazioniList.
                return JsonConvert.DeserializeObject<EventiListResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

        }

        /// <summary>
        /// Event counterpart of readAssociazioneDetail: the id goes in the path and only
        /// caller-supplied coordinates are sent, each only when non-null.
        /// </summary>
        public static async Task<EventiDetailItem> readEventiDetail(int id, string idUser = null, string lat = null, string longi = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                if (lat != null)
                {
                    lat = lat.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("long", longi));
                }

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/events/detail/" + id, generaSnCode(pa));
                stampaChiamataInGet("/api/events/detail/" + id);
                return JsonConvert.DeserializeObject<EventiDetailItem>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }
        }

        /// <summary>
        /// Free-text search over associations, with the device position added when available.
        /// </summary>
        public static async Task<List<AssociazioniListItem>> searchAssociazioni(string stringToSearch, string from, string to, string idUser = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                String lat = await Associazioni.Utils.getDeviceLatitude();
                String longi = await Associazioni.Utils.getDeviceLongitude();

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();
                if (lat != null)
                {
                    lat = lat.Replace(',', '.');
                    parametersValues.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    parametersValues.Add(new KeyValuePair<string, string>("long", longi));
                }
                // str, from and to are always added after the optional coordinates, even when
                // their values are null.
                parametersValues.Add(new KeyValuePair<string, string>("str", stringToSearch));
                parametersValues.Add(new KeyValuePair<string, string>("from", from));
                parametersValues.Add(new KeyValuePair<string, string>("to", to));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/associazioni/search", generaSnCode(parametersValues));
                stampaChiamataInGet("/api/associazioni/search");

                return JsonConvert.DeserializeObject<List<AssociazioniListItem>>(response.Content.ReadAsStringAsync().Result); 
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
        }

        /// <summary>
        /// Same body layout as searchAssociazioni, posted to the events search endpoint and read
        /// back as a list of event items.
        /// </summary>
        public static async Task<List<EventiListItem>> searchEventi(string stringToSearch, string from, string to, string idUser = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                String lat = await Associazioni.Utils.getDeviceLatitude();
                String longi = await Associazioni.Utils.getDeviceLongitude();

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();
                if (lat != null)
                {
                    lat = lat.Replace(',', '.');
                    parametersValues.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    parametersValues.Add(new KeyValuePair<string, string>("long", longi));
                }
                parametersValues.Add(new KeyValuePair<string, string>("str", stringToSearch));
                parametersValues.Add(new KeyValuePair<string, string>("from", from));
                parametersValues.Add(new KeyValuePair<string, string>("to", to));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/events/search", generaSnCode(parametersValues));
                stampaChiamataInGet("/api/events/search");

                return JsonConvert.DeserializeObject<List<EventiListItem>>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
        }

        /// <summary>
        /// Fetches association categories; the empty list is passed because generaSnCode appends
        /// the standard pairs to it, so only those pairs are sent.
        /// </summary>
        public static async Task<List<AssociazioneCategory>> readAssociazioniCategories(string idUser = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/associazioni/categories", generaSnCode(parametersValues));
                stampaChiamataInGet("/api/associazioni/categories");
                return JsonConvert.DeserializeObject<List<AssociazioneCategory>>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }

        }

        /// <summary>
        /// Fetches event categories, built the same way as readAssociazioniCategories.
        /// </summary>
        public static async Task<List<EventoCategory>> readEventiCategories(string idUser = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/events/categories", generaSnCode(parametersValues));
                stampaChiamataInGet("/api/events/categories");
                return JsonConvert.DeserializeObject<List<EventoCategory>>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
        }

        /// <summary>
        /// Asks to join the association whose id is in the path; the reply is kept as a raw
        /// JObject, so callers read its fields by name.
        /// </summary>
        public static async Task<JObject> joinAssociazione(int id)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/associazioni/join/" + id, generaSnCode(parametersValues));
                stampaChiamataInGet("/api/associazioni/join/" + id);

                return JsonConvert.DeserializeObject<JObject>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }

        }

        /// <summary>
        /// Follows the association whose id is in the path; like joinAssociazione it returns the
        /// untyped JObject reply.
        /// </summary>
        public static async Task<JObject> followAssociazione(int id)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/associazioni/follow/" + id, generaSnCode(parametersValues));
                stampaChiamataInGet("/api/associazioni/follow/" + id);

                return JsonConvert.DeserializeObject<JObject>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
        }
        /// <summary>
        /// Unfollows the association whose id is in the path, sending the profile flag in the body.
        /// </summary>
        public static async Task<UnfollowAssociazioneResponse> unfollowAssociazione(int id, bool profile)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> parametersValues = new List<KeyValuePair<string, string>>();
                // bool.ToString gives True or False with a capital letter, e.g. profile=True
                // rather than true or 1.
                parametersValues.Add(new KeyValuePair<string, string>("profile", profile.ToString()));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/associazioni/unfollow/" + id, generaSnCode(parametersValues));
                stampaChiamataInGet("/api/associazioni/unfollow/" + id);

                return JsonConvert.DeserializeObject<UnfollowAssociazioneResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
        }


        /// <summary>
        /// Lists messages, limited to one association when idAssociazione is non-null. An empty
        /// string is still sent here, whereas readEventiList drops empty ids as well as null ones.
        /// </summary>
        public static async Task<List<MessaggiDetailItem>> readMessaggiList(String idAssociazione = null)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                if (idAssociazione != null)
                {
                    pa.Add(new KeyValuePair<string, string>("associazione", idAssociazione));
                }
                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/messages/list", generaSnCode(pa));
                stampaChiamataInGet("/api/messages/list");

                return JsonConvert.DeserializeObject<List<MessaggiDetailItem>>(response.Content.ReadAsStringAsync().Result);
            } else {
                Associazioni.App.showNoConnectionPage();

                return null;
            }
        }

        /// <summary>
        /// Fetches one message by id in the path; the body carries only the standard pairs.
        /// </summary>
        public static async Task<MessaggiDetailItem> readMessaggioDetail(int id)
        {
             if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                
                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/messages/detail/" + id, generaSnCode(pa));
                stampaChiamataInGet("/api/messages/detail/" + id);

                return JsonConvert.DeserializeObject<MessaggiDetailItem>(response.Content.ReadAsStringAsync().Result);
            } else {
                Associazioni.App.showNoConnectionPage();

                return null;
            }
			
		}

        /// <summary>
        /// Returns a message count taken from the count field of the JSON reply. There is no
        /// connectivity check of its own; getBaseUrl shows the no-connection page only when no base
        /// URL is cached yet.
        /// </summary>
        public static async Task<int> readMessaggiCount(String idUser = null)
        {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                
                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/messages/count", generaSnCode(pa));
                stampaChiamataInGet("/api/messages/count");

                // Parsed as a generic JObject so that a missing count field can be told apart from
                // a present one.
                JObject json =  JsonConvert.DeserializeObject<JObject>(response.Content.ReadAsStringAsync().Result);
                // A present field is converted by the explicit JToken cast, e.g. a reply with
                // count 3 returns 3, while a reply without count returns 0.
                if (json["count"] != null) {
                    return (int) json["count"];
                }
                return 0;
		}

        /// <summary>
        /// Sends the user name as usr and the password as pwd next to the standard pairs; the reply
        /// is deserialized into LoginResponseItem as is.
        /// </summary>
        public static async Task<LoginResponseItem> loginUser(String userName, String password)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("usr", userName));
                pa.Add(new KeyValuePair<string, string>("pwd", password));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/AppUser/Login", generaSnCode(pa));
                stampaChiamataInGet("/api/AppUser/Login");
                return JsonConvert.DeserializeObject<LoginResponseItem>(response.Content.ReadAsStringAsync().Result);

            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

        }

        /// <summary>
        /// Sends the Facebook identity fields plus the three consent flags, all as form text next
        /// to the standard pairs.
        /// </summary>
        public static async Task<LoginResponseItem> facebookLogin(string fb_id, string fb_email, string fb_firstName, string fb_lastName,Boolean flagPrivacy,Boolean flagMarketing,Boolean flagPrivacyAssociazioni )
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("fbid", fb_id));
                pa.Add(new KeyValuePair<string, string>("fbemail", fb_email));
                pa.Add(new KeyValuePair<string, string>("fbfirst_name", fb_firstName));
                pa.Add(new KeyValuePair<string, string>("fblast_name", fb_lastName));
                // Convert.ToString on a bool gives True or False, e.g. AcceptMarketing=False.
                pa.Add(new KeyValuePair<string, string>("AcceptPrivacy", Convert.ToString(flagPrivacy)));
                pa.Add(new KeyValuePair<string, string>("AcceptMarketing", Convert.ToString(flagMarketing)));
                pa.Add(new KeyValuePair<string, string>("AcceptAssociazioniPrivacy", Convert.ToString(flagPrivacyAssociazioni)));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/appuser/FacebookLogin", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/FacebookLogin");
                return JsonConvert.DeserializeObject<LoginResponseItem>(response.Content.ReadAsStringAsync().Result);

            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }


        }

        /// <summary>
        /// Returns the API root, asking serverUrl for it only while baseUrl is null or empty. Once
        /// a non-empty url is stored, later calls return it at once with no network or connectivity
        /// check, even offline. The lookup body is built with the parameterless generaSnCode, which
        /// also resets lastParameters.
        /// </summary>
        public async static Task<string> getBaseUrl()
        {

            if (string.IsNullOrEmpty(Services.baseUrl))
            {

                // Offline with nothing cached, the no-connection page is shown and an empty string
                // is returned; callers append their path to it unchanged.
                if (CrossConnectivity.Current.IsConnected)
                {
                    var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                    var response = await client.PostAsync(serverUrl + "/api/getbaseurl/index", generaSnCode());
                    var content = response.Content.ReadAsStringAsync();

                    // content.Result waits for the body. The reply must be a JSON object; its url
                    // field is cast to string, and a missing field stores null, so the next call
                    // repeats the lookup.
                    JObject json = JsonConvert.DeserializeObject<JObject>(content.Result);

                    Services.baseUrl = (string)json["url"];
                } else {
                    Associazioni.App.showNoConnectionPage();
                    return "";
                }

            }


            // Once a root has been cached, this line is reached directly on every later call.
            return Services.baseUrl;

        }

		/// <summary>
		/// First registration step: sends the device position when available and the user and
		/// family data as JSON text. It runs without the connectivity check most other calls
		/// perform.
		/// </summary>
		public static async Task<RegistrazioneDatiUtenteResponse> registraDatiUtente (String userJson, String famJson, Boolean flagPrivacy,Boolean flagMarketing, Boolean flagPrivacyAssociazioni)
        {

            String lat = await Associazioni.Utils.getDeviceLatitude();
            String longi = await Associazioni.Utils.getDeviceLongitude();

            var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

            List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
            if (lat != null)
            {
                lat = lat.Replace(',', '.');
                pa.Add(new KeyValuePair<string, string>("lat", lat));
            }
            if (longi != null)
            {
                longi = longi.Replace(',', '.');
                pa.Add(new KeyValuePair<string, string>("long", longi));
            }
            
			// userJson and famJson are sent as single form values, so the JSON text is URL-encoded
			// inside the body rather than posted as a JSON payload.
			pa.Add(new KeyValuePair<string, string>("user", userJson));
            pa.Add(new KeyValuePair<string, string>("family", famJson));

            String baseURL = await getBaseUrl();

			var response = await client.PostAsync(baseURL + "/api/appuser/registerstep1", generaSnCode(pa));
            stampaChiamataInGet("/api/appuser/registerstep1");
			return JsonConvert.DeserializeObject<RegistrazioneDatiUtenteResponse>(response.Content.ReadAsStringAsync().Result);


		}

		/// <summary>
		/// Second registration step: sends the chosen associations as one JSON text value; like
		/// registraDatiUtente it skips the connectivity check and returns the same response type.
		/// </summary>
		public static async Task<RegistrazioneDatiUtenteResponse> completaRegistrazione(String associazioniJson)
		{
			var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

			List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
			pa.Add(new KeyValuePair<string, string>("associazioni", associazioniJson));

            String baseURL = await getBaseUrl();

			var response = await client.PostAsync( baseURL + "/api/appuser/registerstep2", generaSnCode(pa));
            stampaChiamataInGet("/api/appuser/registerstep2");
			return JsonConvert.DeserializeObject<RegistrazioneDatiUtenteResponse>(response.Content.ReadAsStringAsync().Result);


		}

		/// <summary>
		/// Fetches the user's profile, adding the device position when available.
		/// </summary>
		public static async Task<Profilo> readProfilo()
		{

            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                // Here the base URL is resolved before the coordinates are read, but generaSnCode
                // still runs last, inside the PostAsync arguments, so lastParameters holds this
                // body afterwards.
                String baseURL = await getBaseUrl();
                String lat = await Associazioni.Utils.getDeviceLatitude();
                String longi = await Associazioni.Utils.getDeviceLongitude();

                var pa = new List<KeyValuePair<string, string>>();
                if (lat != null)
                {
                    lat = lat.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("lat", lat));
                }
                if (longi != null)
                {
                    longi = longi.Replace(',', '.');
                    pa.Add(new KeyValuePair<string, string>("long", longi));
                }

                var response = await client.PostAsync(baseURL + "/api/appuser/ShowUserProfile", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/ShowUserProfile");

                return JsonConvert.DeserializeObject<Profilo>(response.Content.ReadAsStringAsync().Result);

            } else {
                Associazioni.App.showNoConnectionPage();

                return null;
            }			
		}

		/// <summary>
		/// Removes the family component identified by idChildren, sent under the children key.
		/// </summary>
		public static async Task<RimuoviFiglioResponse> rimuoviFiglio(String idChildren)
		{
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                String baseURL = await getBaseUrl();

                var pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("children", idChildren));
                var response = await client.PostAsync(baseURL + "/api/appuser/DeleteFamilyComponent", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/DeleteFamilyComponent");

                return JsonConvert.DeserializeObject<RimuoviFiglioResponse>(response.Content.ReadAsStringAsync().Result);
            } else {
                Associazioni.App.showNoConnectionPage();

                return null;
            }


		}

		/// <summary>
		/// Saves a family component whose JSON text goes under profile; it shares the
		/// RimuoviFiglioResponse reply type with rimuoviFiglio.
		/// </summary>
		public static async Task<RimuoviFiglioResponse> modificaFiglio(String figlioJSON)
		{
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                String baseURL = await getBaseUrl();
                var pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("profile", figlioJSON));

                var response = await client.PostAsync(baseURL + "/api/appuser/SaveFamilyComponent", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/SaveFamilyComponent");

                return JsonConvert.DeserializeObject<RimuoviFiglioResponse>(response.Content.ReadAsStringAsync().Result);

            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

		}


		/// <summary>
		/// Saves the user's own data, sent as JSON text under profile to SaveProfile.
		/// </summary>
		public static async Task<ModificaDatiUtenteResponse> modificaDatiPersonali(String userJSON)
		{
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                String baseURL = await getBaseUrl();
                var pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("profile", userJSON));

				var response = await client.PostAsync(baseURL + "/api/appuser/SaveProfile", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/SaveProfile");

				return JsonConvert.DeserializeObject<ModificaDatiUtenteResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

		}

        /// <summary>
        /// Saves the user's settings for one association, sent as JSON text under associazione.
        /// </summary>
        public static async Task<ModificaAssociazioneUtenteResponse> modificaAssociazione(String associazioneJson)
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                String baseURL = await getBaseUrl();
                var pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("associazione", associazioneJson));

                var response = await client.PostAsync(baseURL + "/api/appuser/SaveAssociazione", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/SaveAssociazione");

                return JsonConvert.DeserializeObject<ModificaAssociazioneUtenteResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

        }

        /// <summary>
        /// Sends the association id and the fromsubscription text exactly as given; the reply
        /// reuses ModificaAssociazioneUtenteResponse.
        /// </summary>
        public static async Task<ModificaAssociazioneUtenteResponse> enablePushNotifications(String idAssociazione, String fromsubscription)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("associazione", idAssociazione));
                pa.Add(new KeyValuePair<string, string>("fromsubscription", fromsubscription));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync(baseURL + "/api/appuser/EnablePushNotifications", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/EnablePushNotifications");

                return JsonConvert.DeserializeObject<ModificaAssociazioneUtenteResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

        }

		/// <summary>
		/// Registers participation in an event. idEvento is appended to the path by plain
		/// concatenation with no escaping, so it must already be path-safe text.
		/// </summary>
		public static async Task<PartecipazioneEventoResponse> eventPartecipate(String idEvento)
		{
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                var pa = new List<KeyValuePair<string, string>>();

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync(baseURL + "/api/events/partecipate/" + idEvento, generaSnCode(pa));
                stampaChiamataInGet("/api/events/partecipate/" + idEvento);

                return JsonConvert.DeserializeObject<PartecipazioneEventoResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }
		}

		/// <summary>
		/// Withdraws participation for the event in the path, naming the profile in the body; the
		/// same concatenation rule as eventPartecipate applies to idEvento.
		/// </summary>
		public static async Task<PartecipazioneEventoResponse> eventNOPartecipate(String idEvento, String profilo)
		{
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                var pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("profile", profilo));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/events/nopartecipate/" + idEvento, generaSnCode(pa));
                stampaChiamataInGet("/api/events/nopartecipate/" + idEvento);

                return JsonConvert.DeserializeObject<PartecipazioneEventoResponse>(response.Content.ReadAsStringAsync().Result);
            } else {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
		}

		/// <summary>
		/// Starts password recovery for the address sent as usr, the same key loginUser uses for
		/// the user name.
		/// </summary>
		public static async Task<RecuperaPasswordResponse> recuperaPassword(String userEmail)
		{

            if (CrossConnectivity.Current.IsConnected)
            {
                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("usr", userEmail));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/appuser/passwordrecovery", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/passwordrecovery");
                return JsonConvert.DeserializeObject<RecuperaPasswordResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;
            }

		}

		/// <summary>
		/// Registers the push device token under devicetoken; the reply is read into the same type
		/// used for event participation.
		/// </summary>
		public static async Task<PartecipazioneEventoResponse> registraNotificheDevice(String deviceToken)
		{
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("devicetoken", deviceToken));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync(baseURL + "/api/appuser/RegisterDevice", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/RegisterDevice");
                return JsonConvert.DeserializeObject<PartecipazioneEventoResponse>(response.Content.ReadAsStringAsync().Result);
            } else {
                Associazioni.App.showNoConnectionPage();
                return null;
            }
		}

		/// <summary>
		/// Sends the old and new password as oldpwd and newpwd; the reply is deserialized into
		/// ModificaPasswordResponse.
		/// </summary>
		public static async Task<ModificaPasswordResponse> cambiaPassword(String vecchiaPassword, String nuovaPassword)
		{
            if (CrossConnectivity.Current.IsConnected)
            {

                var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

                List<KeyValuePair<string, string>> pa = new List<KeyValuePair<string, string>>();
                pa.Add(new KeyValuePair<string, string>("oldpwd", vecchiaPassword));
                pa.Add(new KeyValuePair<string, string>("newpwd", nuovaPassword));

                String baseURL = await getBaseUrl();

                var response = await client.PostAsync( baseURL + "/api/appuser/ChangePassword", generaSnCode(pa));
                stampaChiamataInGet("/api/appuser/ChangePassword");
                return JsonConvert.DeserializeObject<ModificaPasswordResponse>(response.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Associazioni.App.showNoConnectionPage();

                return null;

            }
		}

        /// <summary>
        /// Builds query-string text from lastParameters, so it must run after a generaSnCode call:
        /// before any has run the list is null and the foreach throws. Because the list is shared,
        /// it shows whichever body was built most recently across all callers.
        /// </summary>
        private static void stampaChiamataInGet(String endpoint) {
            String parameters = "?";
            foreach (KeyValuePair<string, string> p in Services.lastParameters) {
                // Keys and values are joined raw, without URL encoding, e.g. pairs ord=1 and cat=2
                // give ?ord=1&cat=2& with a trailing ampersand.
                parameters += p.Key + "=" + p.Value + "&";
            }
            parameters.Insert(parameters.Length - 1, "");
        }



    }

}
