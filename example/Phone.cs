// The console "phone": hosts App, plays the platform's part (services, Facebook page), prints the screen as text and runs the user's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Associazioni_PCL;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Associazioni
{
	public class Phone
	{
		/// <summary>
		/// One numbered action on the printed screen: Tap runs when the user types its number or
		/// name, and Scrivi, when set, receives the text of an "N text" command.
		/// </summary>
		class Voce { public string Nome; public Action Tap; public Action<string> Scrivi; }

		/// <summary>
		/// Actions of the most recently printed screen, where index + 1 is the number shown; Screen
		/// rebuilds the list, so numbers always refer to the last screen printed.
		/// </summary>
		List<Voce> azioni = new List<Voce>();
		List<string> righe = new List<string>();
		/// <summary>
		/// Cells listed for the first time in this Screen call, each paired with its ListView, so
		/// they can be sent the appearing event after the text is built.
		/// </summary>
		List<KeyValuePair<ListView, Cell>> daMostrare = new List<KeyValuePair<ListView, Cell>>();
		/// <summary>
		/// Keeps every cell ever listed, so each cell object gets the appearing event once, not on
		/// every redraw.
		/// </summary>
		HashSet<Cell> mostrate = new HashSet<Cell>();
		/// <summary>
		/// Facebook pages already answered, so Settle handles each page once even if it stays on
		/// top of the modal stack.
		/// </summary>
		HashSet<Page> fbGestite = new HashSet<Page>();
		/// <summary>
		/// Holds the comma-separated parts of the --facebook value; Facebook reads indexes 0 to 2,
		/// so fewer than three parts would throw there.
		/// </summary>
		string[] facebook;
		string ultimaEtichetta;
		/// <summary>
		/// The value of righe.Count right after the last label was handled, which lets Etichetta
		/// tell whether that label's line is still the last line.
		/// </summary>
		int rigaEtichetta;
		/// <summary>
		/// The first pull-to-refresh command met while walking the screen; the "refresh" command
		/// runs it, and it stays null when the screen has none.
		/// </summary>
		Action refresh;

		public Phone(string server, string position = null, bool offline = false, string facebook = null)
		{
			// The order matters: the server, connectivity, position and the platform utility,
			// reminder and device implementations are all set before Avvia creates App, whose
			// constructor already calls Utils.initializeGeolocator.
			Services.serverUrl = server;
			this.facebook = facebook == null ? null : facebook.Split(',');
			PlatformHost.Start();
			Utils.PlatformUtils = new Piattaforma();
			Utils.Reminder = new Calendario();
			XLabs.Ioc.Resolver.Register<XLabs.Platform.Device.IDevice>(new Dispositivo());
			Plugin.Connectivity.CrossConnectivity.Current.IsConnected = !offline;
			// "LAT,LON" is parsed with the invariant culture, so "45.46,9.19" gives
			// Position(45.46, 9.19); a non-numeric part throws FormatException, and a single value
			// throws at p[1].
			var p = position == null ? null : position.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
			Plugin.Geolocator.CrossGeolocator.DevicePosition = p == null ? null : new Plugin.Geolocator.Abstractions.Position(p[0], p[1]);
			Avvia();
		}

		void Avvia()
		{
			// App is built inside PlatformHost.Run, and the push token properties are written
			// after it exists, because Application.Current is only set once App is created.
			PlatformHost.Run(() =>
			{
				new App();
				Application.Current.Properties["PushDeviceToken"] = "console-" + Environment.MachineName;
				// Marking the token as updated is what lets a later Facebook login call
				// registerDeviceForPushNotifications.
				Application.Current.Properties["PushDeviceTokenUpdated"] = true;
			});
			Settle();
		}

		static IReadOnlyList<Page> Modali()
		{
			var main = Application.Current.MainPage;
			// With no main page yet, an empty list stands in for the modal stack, so callers can
			// use Count and LastOrDefault without a null check.
			return main == null ? new List<Page>() : main.Navigation.ModalStack;
		}

		void Settle()
		{
			// Pending work runs first; then, while a LoginFBPage not yet handled is on top of the
			// modal stack, it is answered and the stack is checked again, because answering can
			// open another page; fbGestite.Add returning false stops the loop for a page already
			// seen.
			PlatformHost.RunUntilSettled();
			var fb = Modali().LastOrDefault() as LoginFBPage;
			while (fb != null && fbGestite.Add(fb))
			{
				PlatformHost.Run(() => Facebook(fb));
				fb = Modali().LastOrDefault() as LoginFBPage;
			}
		}

		// What the platform's Facebook page does: log in with the given identity, or cancel.
		async void Facebook(LoginFBPage page)
		{
			// With no --facebook identity, nothing is sent to the server and the page is just
			// dismissed below, like a cancelled login.
			if (facebook != null)
			{
				// The consents come from the privacy popup currently shown; with no popup, all
				// three flags are sent as false.
				var consensi = PrivacyFBPopupPage.Corrente;
				// The id is the first four bytes of the MD5 of the email, read as an unsigned
				// integer, so the same email gives the same id on every run.
				string id = BitConverter.ToUInt32(MD5.HashData(Encoding.UTF8.GetBytes(facebook[0])), 0).ToString();
				var r = await Services.facebookLogin(id, facebook[0], facebook[1], facebook[2], consensi != null && consensi.flagPrivacy, consensi != null && consensi.flagMarketing, consensi != null && consensi.flagPrivacyAssociazioni);
				// A login counts as done only when there is a response, its error is empty and
				// Login equals "correct"; any other answer leaves the stored state unchanged.
				if (r != null && string.IsNullOrEmpty(r.error) && r.Login == "correct")
				{
					var props = Application.Current.Properties;
					// These stored properties are what App.IsLoggedIn reads, and saving them keeps
					// the login across restarts of App.
					props["user_logged"] = true;
					props["user_id"] = r.UserID;
					await Application.Current.SavePropertiesAsync();
					// Raising the three flags makes the event, association and message pages
					// reload their data.
					App.needToUpdateEventi = true;
					App.needToUpdateAssociazioni = true;
					App.needToUpdateMessaggi = true;
					// The device is registered only when a token exists and is flagged as updated,
					// which Avvia sets up at start.
					if (props.ContainsKey("PushDeviceTokenUpdated") && Convert.ToBoolean(props["PushDeviceTokenUpdated"]) && props.ContainsKey("PushDeviceToken"))
						App.registerDeviceForPushNotifications(props["PushDeviceToken"].ToString());
					// Stato 0 makes App call home.changeProfiloPage(true), switching the profile
					// tab to its logged-in view when a Home exists.
					App.changeProfiloPage(0);
				}
			}
			// Sent in every case (success, failure or no identity), so the Facebook page always
			// gets its dismissal message.
			MessagingCenter.Send(page, "FBModalDismissed");
		}

		public string Screen()
		{
			// Each call starts from nothing: actions, lines, queued cells, the refresh command and
			// the last label are all reset.
			azioni.Clear();
			righe.Clear();
			daMostrare.Clear();
			refresh = null;
			ultimaEtichetta = null;
			var alert = PlatformHost.CurrentAlert;
			if (alert != null)
			{
				righe.Add("== " + alert.Title + " ==");
				if (!string.IsNullOrEmpty(alert.Message)) righe.Add(alert.Message);
				// Accept answers the alert with true and Cancel with false; an alert with neither
				// button gets no actions and can only be left with "back".
				if (alert.Accept != null) Azione(alert.Accept, null, () => alert.Answer(true));
				if (alert.Cancel != null) Azione(alert.Cancel, null, () => alert.Answer(false));
			}
			else
				Pagina(PopupNavigation.PopupStack.LastOrDefault() ?? Modali().LastOrDefault() ?? Application.Current.MainPage);
			// Platform reports, such as calendar additions, are printed after the page, each with
			// a "* " prefix.
			foreach (var r in PlatformHost.TakeReports()) righe.Add("* " + r);
			var testo = string.Join(Environment.NewLine, righe);
			// The text is fixed before cells are told they appear, so whatever that triggers (for
			// example loading more rows) shows up on the next screen, after Settle has let it
			// finish.
			if (daMostrare.Count > 0)
			{
				// The pending pairs are copied, so the closure does not depend on daMostrare,
				// which the next Screen clears.
				var celle = daMostrare.ToList();
				PlatformHost.Run(() => { foreach (var c in celle) c.Key.SendCellAppearing(c.Value); });
				Settle();
			}
			return testo;
		}

		/// <summary>
		/// Follows container pages down to the visible one: a MasterDetailPage goes to its master
		/// when it is presented and to its detail otherwise, and navigation and tabbed pages go to
		/// their current page; for example MasterDetail(detail: Navigation(Tabbed on tab 2)) gives
		/// [master-detail, navigation, tabbed, tab 2].
		/// </summary>
		static List<Page> Catena(Page p)
		{
			var catena = new List<Page>();
			while (p != null)
			{
				catena.Add(p);
				if (p is MasterDetailPage m) p = m.IsPresented ? m.Master : m.Detail;
				else if (p is NavigationPage n) p = n.CurrentPage;
				else if (p is TabbedPage t) p = t.CurrentPage;
				else p = null;
			}
			return catena;
		}

		void Pagina(Page p)
		{
			var catena = Catena(p);
			var foglia = catena.Last();
			// The title shown is the deepest non-empty title in the chain, so a tab's own title
			// wins over the navigation page's.
			var titolo = catena.Select(x => x.Title).LastOrDefault(x => !string.IsNullOrEmpty(x));
			righe.Add("== " + (titolo ?? "") + " ==");
			// Toolbar items from every page in the chain are offered, and Distinct removes an item
			// that appears twice; an item with no text is named after its icon.
			foreach (var item in catena.SelectMany(x => x.ToolbarItems).Distinct())
				Azione(string.IsNullOrEmpty(item.Text) ? Nome(item.Icon) : item.Text, null, () => item.Activate());
			var tab = catena.OfType<TabbedPage>().FirstOrDefault();
			if (tab != null)
			{
				// Badges exist only on ExtendedTabbedPage; badge i goes next to tab i, and the
				// current tab is marked with "*", so a line reads like "[3] Messaggi (2)*".
				var badges = (tab as XLabs.Forms.Controls.ExtendedTabbedPage)?.Badges;
				var riga = new List<string>();
				for (int i = 0; i < tab.Children.Count; i++)
				{
					var figlio = tab.Children[i];
					var badge = badges != null && i < badges.Count && !string.IsNullOrEmpty(badges[i]) ? " (" + badges[i] + ")" : "";
					riga.Add(Numero(figlio.Title, () => tab.CurrentPage = figlio) + figlio.Title + badge + (figlio == tab.CurrentPage ? "*" : ""));
				}
				righe.Add(string.Join("  ", riga));
			}
			if (foglia is ContentPage cp) Vista(cp.Content, false);
		}

		/// <summary>
		/// Walks a view tree recursively; interno is true inside a tappable view or list cell,
		/// where labels are not printed on their own lines because their text is already part of
		/// the action's name.
		/// </summary>
		void Vista(View v, bool interno)
		{
			// Hidden views are skipped, and so are views moved 500 or more units up or down, which
			// are treated as off screen.
			if (v == null || !v.IsVisible || Math.Abs(v.TranslationY) >= 500) return;
			var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
			if (tap != null)
			{
				var testi = Testi(v, " ");
				var immagine = Immagine(v);
				// A tappable view becomes one action, named by its texts joined with spaces or
				// else by its first image; with neither, it gets no action, but its children are
				// still walked as interno.
				if (testi != "" || immagine != null) Azione(testi == "" ? Nome(immagine) : testi, null, () => tap.SendTapped(v));
				interno = true;
			}
			switch (v)
			{
				case Label l:
					// The text is kept even when the label is not printed, so a following Entry or
					// Switch can take it as its name.
					ultimaEtichetta = TestoLabel(l);
					if (!interno && ultimaEtichetta != "") righe.Add(ultimaEtichetta);
					rigaEtichetta = righe.Count;
					break;
				case Button b:
					// Buttons without text are skipped, and disabled ones are printed in
					// parentheses with no number.
					if (string.IsNullOrEmpty(b.Text)) break;
					if (b.IsEnabled) Azione(b.Text, null, () => b.SendClicked());
					else righe.Add("(" + b.Text + ")");
					break;
				case Entry e:
					// An Entry is named by its placeholder, otherwise by the label just before it,
					// otherwise "Campo".
					var nome = string.IsNullOrEmpty(e.Placeholder) ? Etichetta("Campo") : e.Placeholder;
					var valore = e.IsPassword ? new string('•', (e.Text ?? "").Length) : e.Text;
					// "N text" sets the text and fires Completed; a bare number finds no Tap, and
					// Comando turns that into a no-op.
					Azione(nome, ": " + valore, null, t => { e.Text = t; e.SendCompleted(); });
					break;
				case SearchBar s:
					Azione(string.IsNullOrEmpty(s.Placeholder) ? "Cerca" : s.Placeholder, ": " + s.Text, null, t => { s.Text = t; s.OnSearchButtonPressed(); });
					break;
				case Switch sw:
					Azione(Etichetta("Switch"), ": " + (sw.IsToggled ? "on" : "off"), () => sw.IsToggled = !sw.IsToggled);
					break;
				case ListView lv:
					Lista(lv);
					break;
				case Xamarin.Forms.GoogleMaps.Map m:
					foreach (var pin in m.Pins)
						righe.Add(string.Format(CultureInfo.InvariantCulture, "Pin: {0} ({1}, {2})", pin.Label, pin.Position.Latitude, pin.Position.Longitude));
					break;
				case Refractored.XamForms.PullToRefresh.PullToRefreshLayout pr:
					// Only the first command found is kept, so an outer refresh layout wins over
					// an inner list's own refresh.
					if (refresh == null && pr.RefreshCommand != null) refresh = () => pr.RefreshCommand.Execute(null);
					Vista(pr.Content, interno);
					break;
				case ScrollView sv:
					Vista(sv.Content, interno);
					break;
				case ContentView cv:
					Vista(cv.Content, interno);
					break;
				case Layout<View> lay:
					// The children are copied first, so the walk does not depend on the live
					// children collection while it runs.
					foreach (var c in lay.Children.ToList()) Vista(c, interno);
					break;
			}
		}

		// The label printed just before an entry or switch names it (and its line goes into the element's).
		string Etichetta(string altrimenti)
		{
			if (ultimaEtichetta == null) return altrimenti;
			// The label's line is dropped only when nothing was added after it and it is still the
			// last line; for example "Email" followed by an Entry turns into the single line "[4]
			// Email: x".
			if (rigaEtichetta == righe.Count && righe.Count > 0 && righe[righe.Count - 1] == ultimaEtichetta) righe.RemoveAt(righe.Count - 1);
			return ultimaEtichetta;
		}

		/// <summary>
		/// Each templated cell becomes an action that selects its item, with its context actions
		/// indented below it; the cell's view is then walked as interno so nested tappables get
		/// their own numbers, and cells not seen before are queued for appearing.
		/// </summary>
		void Lista(ListView lv)
		{
			// A ListView's refresh counts only if pull-to-refresh is enabled and no outer refresh
			// was found first.
			if (refresh == null && lv.IsPullToRefreshEnabled && lv.RefreshCommand != null) refresh = () => lv.RefreshCommand.Execute(null);
			if (lv.Header is View h) Vista(h, false);
			foreach (var cell in lv.TemplatedItems.ToList())
			{
				var item = cell.BindingContext;
				var vc = cell as ViewCell;
				// A ViewCell is named by its texts joined with " | ", a TextCell by its Text, and
				// any other cell by its item's string form.
				var testo = vc != null ? Testi(vc.View, " | ") : cell is TextCell tc ? tc.Text : Convert.ToString(item);
				Azione(testo, null, () => lv.SelectedItem = item);
				foreach (var m in cell.ContextActions.ToList()) Azione(m.Text, null, () => m.Activate(), rientro: "    ");
				if (vc != null) Vista(vc.View, true);
				if (mostrate.Add(cell)) daMostrare.Add(new KeyValuePair<ListView, Cell>(lv, cell));
			}
		}

		static string TestoLabel(Label l)
		{
			// Formatted spans are joined first; then HTML tags become spaces, entities are decoded
			// and whitespace is collapsed, so "<b>Ciao</b>&amp; tutti" becomes "Ciao & tutti".
			var t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
			t = WebUtility.HtmlDecode(Regex.Replace(t ?? "", "<[^>]+>", " "));
			return Regex.Replace(t, @"\s+", " ").Trim();
		}

		static void Raccogli(View v, List<string> testi)
		{
			// This uses the same visibility rule as Vista, so hidden or off-screen parts add no
			// text to a name.
			if (v == null || !v.IsVisible || Math.Abs(v.TranslationY) >= 500) return;
			if (v is Label l) testi.Add(TestoLabel(l));
			else if (v is Button b) testi.Add(b.Text);
			else if (v is Image i && Regex.IsMatch(Nome(i.Source), "check|pending")) testi.Add(Nome(i.Source));
			else if (v is ScrollView sv) Raccogli(sv.Content, testi);
			else if (v is ContentView cv) Raccogli(cv.Content, testi);
			else if (v is Layout<View> lay) foreach (var c in lay.Children) Raccogli(c, testi);
		}

		static string Testi(View v, string sep)
		{
			var testi = new List<string>();
			Raccogli(v, testi);
			// Empty texts are dropped before joining, so ["Nome", "", "12:00"] with " | " gives
			// "Nome | 12:00".
			return string.Join(sep, testi.Where(t => !string.IsNullOrEmpty(t)));
		}

		/// <summary>
		/// Returns the first image in depth-first order, looking through ContentViews and layouts
		/// but not ScrollViews, or null when there is none.
		/// </summary>
		static object Immagine(View v)
		{
			if (v is Image i) return i.Source;
			if (v is ContentView cv && cv.Content != null) return Immagine(cv.Content);
			if (v is Layout<View> lay) return lay.Children.Select(Immagine).FirstOrDefault(x => x != null);
			return null;
		}

		static string Nome(object source)
		{
			if (source is FileImageSource f) return f.File;
			if (source is UriImageSource u) return u.Uri.ToString();
			// A null source gives "(senza testo)", and any other source type gives its ToString.
			return source == null ? "(senza testo)" : source.ToString();
		}

		string Numero(string nome, Action tap, Action<string> scrivi = null)
		{
			azioni.Add(new Voce { Nome = nome ?? "", Tap = tap, Scrivi = scrivi });
			// The shown number is the list count after adding, so with two actions already listed
			// the result is "[3] ".
			return "[" + azioni.Count + "] ";
		}

		void Azione(string nome, string resto, Action tap, Action<string> scrivi = null, string rientro = "")
		{
			righe.Add(rientro + Numero(nome, tap, scrivi) + nome + resto);
		}

		public void Do(string line)
		{
			// "restart" rebuilds App from scratch; every other line, even an empty or unrecognized
			// one, still runs Settle so pending work finishes before the next screen.
			line = (line ?? "").Trim();
			if (line.ToLowerInvariant() == "restart")
			{
				PlatformHost.Restart();
				Avvia();
				return;
			}
			var azione = Comando(line);
			if (azione != null) PlatformHost.Run(azione);
			Settle();
		}

		Action Comando(string line)
		{
			// Keywords are checked first and ignore case, so an action named exactly "back" can
			// only be reached by its number.
			switch (line.ToLowerInvariant())
			{
				case "": return null;
				case "back": return Indietro;
				case "menu": return () => { if (Application.Current.MainPage is MasterDetailPage m) m.IsPresented = true; };
				// When the screen had no refresh command this is null, and Do runs nothing.
				case "refresh": return refresh;
				case "offline": return () => Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;
				case "online": return () => Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
			}
			int n, sp = line.IndexOf(' ');
			// A number outside 1 to azioni.Count falls through to the name search; for example "7"
			// with five actions looks for a name containing "7".
			if (int.TryParse(line, out n) && n >= 1 && n <= azioni.Count) return azioni[n - 1].Tap ?? (() => { });
			if (sp > 0 && int.TryParse(line.Substring(0, sp), out n) && n >= 1 && n <= azioni.Count)
			{
				var a = azioni[n - 1];
				var testo = line.Substring(sp + 1);
				// Everything after the first space is passed on, spaces included; an action with
				// no Scrivi is just tapped, and the text is ignored.
				return a.Scrivi != null ? () => a.Scrivi(testo) : a.Tap;
			}
			// An exact name match is tried before a substring match, so "Eventi" prefers an action
			// named "Eventi" over "Eventi passati".
			var trovata = azioni.FirstOrDefault(a => string.Equals(a.Nome, line, StringComparison.OrdinalIgnoreCase))
				?? azioni.FirstOrDefault(a => a.Nome.IndexOf(line, StringComparison.OrdinalIgnoreCase) >= 0);
			// The error goes to standard error, so standard output carries only screens and echoed
			// commands.
			if (trovata == null) Console.Error.WriteLine("Comando non riconosciuto: " + line);
			return trovata?.Tap;
		}

		/// <summary>
		/// Undoes the topmost layer first: an open alert is answered as cancel, then a popup is
		/// popped, then a modal page, then an open master menu is closed, and only then is the back
		/// button sent to the main page.
		/// </summary>
		void Indietro()
		{
			var main = Application.Current.MainPage;
			var alert = PlatformHost.CurrentAlert;
			if (alert != null) alert.Answer(false);
			else if (PopupNavigation.PopupStack.Count > 0) main.Navigation.PopPopupAsync();
			else if (Modali().Count > 0) main.Navigation.PopModalAsync();
			else if (main is MasterDetailPage m && m.IsPresented) m.IsPresented = false;
			else main.SendBackButtonPressed();
		}

		class Piattaforma : IPlatformUtils
		{
			public string getSerial() { return Environment.MachineName; }
			public string getModel() { return "console"; }
			public string getPlatform() { return "Android"; }

			/// <summary>
			/// A one-button alert always counts as OK; with two buttons the choice decides which
			/// callback runs, and the result is returned.
			/// </summary>
			public async System.Threading.Tasks.Task<bool> ShowAlert(string message, string title, string okButton, string otherAction, Action callbackOk, Action otherCallback)
			{
				var page = Application.Current.MainPage;
				bool ok = true;
				if (otherAction == null) await page.DisplayAlert(title, message, okButton);
				else ok = await page.DisplayAlert(title, message, okButton, otherAction);
				if (ok) callbackOk?.Invoke(); else otherCallback?.Invoke();
				return ok;
			}

			public bool Alert(string title, string content, string okButton, string otherAction, Action callbackOk, Action otherCallback)
			{
				// The alert is not awaited, so true is returned at once, before the user answers;
				// the callbacks run later.
				ShowAlert(content, title, okButton, otherAction, callbackOk, otherCallback);
				return true;
			}
		}

		class Dispositivo : XLabs.Platform.Device.IDevice, XLabs.Platform.Device.IDisplay
		{
			public XLabs.Platform.Device.IDisplay Display { get { return this; } }
			public int Width { get { return 1080; } }
		}

		class Calendario : IReminderService
		{
			/// <summary>
			/// Events are kept in memory only, keyed by start time and title; the id parameters are
			/// not used.
			/// </summary>
			List<Tuple<DateTime, string>> eventi = new List<Tuple<DateTime, string>>();

			public void AddEvent(DateTime startTime, DateTime endTime, string title, string location, string message, Action<bool> callback, string id)
			{
				eventi.Add(Tuple.Create(startTime, title));
				// Each addition is reported, so it shows up on the next screen as "* Calendario:
				// title yyyy-MM-dd HH:mm", and the callback always gets true.
				PlatformHost.Report("Calendario: " + title + " " + startTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
				callback(true);
			}

			public bool EventExists(DateTime startTime, string title, string id)
			{
				// Tuples compare by value, so an event matches when both its start time and its
				// title are equal to one that was added.
				return eventi.Contains(Tuple.Create(startTime, title));
			}

			public void RemoveEvent(DateTime startDate, string title, string id)
			{
				eventi.Remove(Tuple.Create(startDate, title));
			}
		}
	}
}
