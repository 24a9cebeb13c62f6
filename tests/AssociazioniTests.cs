// The associations list with its filter/order panel and pull to refresh, the search, the detail, follow/unfollow and join; and the filter rules they rest on.
using System.Linq;
using System.Text.RegularExpressions;
using Associazioni_PCL;
using Realms;
using Xunit;

namespace Associazioni.Tests
{
	public class AssociazioniTests
	{
		// The names of the list rows shown from the given text on (a row is "[N] Name | ...").
		static string[] Righe(string schermo, string da = "")
		{
			// IndexOf("") is 0, so by default the whole screen is read. Text that isn't there
			// gives -1, and Substring then throws.
			schermo = schermo.Substring(schermo.IndexOf(da));
			// Multiline makes ^ match at every line start. The lazy group stops at the first " |",
			// so a name can't contain " |".
			return Regex.Matches(schermo, @"^\[\d+\] (.+?) \|", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
		}

		/// <summary>
		/// First() throws until the app has saved a FiltriUtente.
		/// </summary>
		static FiltriUtente Filtri => Realm.GetInstance().All<FiltriUtente>().First();

		static bool Segue(int id) => Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", Telefono.Mario)["followed"].Any(a => (int)a["ID"] == id);

		// A category of the filter panel narrows the list and is kept in FiltriUtente; pull to refresh shows what the server now holds; with no position the order is by name only.
		[Fact]
		public void ListaAssociazioni_filtroERefresh()
		{
			using var t = new Telefono(posizione: null);
			t.Accedi();
			t.Tocca("ASSOCIAZIONI");
			t.Tocca("Filtro");
			Assert.Equal(new[] { "Polisportiva Lario" }, Righe(t.Tocca("SPORT")));
			// A category is saved by its id: SPORT is "1".
			Assert.Equal("1", Filtri.CategorieAssociazioni);
			Assert.DoesNotContain("Segui già", t.Schermo);
			Telefono.Chiedi("/api/associazioni/follow/1", "user", Telefono.Mario);
			// The follow is made straight on the server, so it shows only after the refresh. A
			// null distance is shown as "Distanza n.d.".
			Assert.Contains("Polisportiva Lario | SPORT | • | Distanza n.d. | Segui già", t.Do("refresh"));
			Assert.Equal(new[] { "Polisportiva Lario" }, Righe(t.Tocca("ALFABETICO")));
		}

		// Single categories add up and uncheck TUTTE, TUTTE clears them, followed "0", none left is all; order by name or distance; the saved ones still count after a restart.
		[Fact]
		public void FiltriAssociazioni_tutteCategorieSeguiteOrdine()
		{
			using var t = new Telefono();
			t.Accedi();
			t.Tocca("ASSOCIAZIONI");
			t.Tocca("Filtro");
			t.Tocca("CULTURA");
			Assert.Equal(new[] { "Circolo Culturale Manzoni", "Coro Le Grigne", "Croce Azzurra Valsassina" }, Righe(t.Tocca("SOCIALE")));
			Assert.DoesNotContain("TUTTE ✓", t.Schermo);
			// The ids are joined by commas in the order tapped: CULTURA "2", then SOCIALE "3".
			Assert.Equal("2,3", Filtri.CategorieAssociazioni);
			Assert.Equal(5, Righe(t.Tocca("TUTTE")).Length);
			Assert.DoesNotContain("CULTURA ✓", t.Schermo);
			Assert.Equal(new[] { "Circolo Culturale Manzoni", "Croce Azzurra Valsassina" }, Righe(t.Tocca("ASSOCIAZIONI SEGUITE/ISCRITTO")));
			Assert.Equal("0", Filtri.CategorieAssociazioni);
			// A second tap clears the followed filter, and with no category left the saved value
			// falls back to "-1", meaning all.
			Assert.Equal(5, Righe(t.Tocca("ASSOCIAZIONI SEGUITE/ISCRITTO")).Length);
			Assert.Equal("-1", Filtri.CategorieAssociazioni);
			Assert.Equal(new[] { "Circolo Culturale Manzoni", "Polisportiva Lario", "Coro Le Grigne", "Croce Azzurra Valsassina", "Amici del Lago" }, Righe(t.Tocca("DISTANZA")));
			Assert.Equal("2", Filtri.OrdineAssociazioni);
			// CULTURA is ticked after TUTTE, so "2" is saved before the restart. SOCIALE then adds
			// "3", which shows the saved categories and the distance order were both reloaded.
			t.Tocca("CULTURA");
			t.Do("restart");
			t.Tocca("Filtro");
			Assert.Equal(new[] { "Circolo Culturale Manzoni", "Coro Le Grigne", "Croce Azzurra Valsassina" }, Righe(t.Tocca("SOCIALE")));
			Assert.Equal(new[] { "2", "2,3" }, new[] { Filtri.OrdineAssociazioni, Filtri.CategorieAssociazioni });
			t.Tocca("TUTTE");
			// Back to name order, the rows are sorted ignoring case.
			Assert.Equal(new[] { "Amici del Lago", "Circolo Culturale Manzoni", "Coro Le Grigne", "Croce Azzurra Valsassina", "Polisportiva Lario" }, Righe(t.Tocca("ALFABETICO")));
		}

		// Search associations: the matches show in order (the next page, asked as they appear, is empty: no more rows), a tap opens one.
		[Fact]
		public void CercaAssociazioni_eApreLaTrovata()
		{
			using var t = new Telefono();
			t.Tocca("Search");
			t.Scrivi("Cerca associazioni", "a");
			var trovate = new[] { "Amici del Lago", "Circolo Culturale Manzoni", "Croce Azzurra Valsassina", "Polisportiva Lario" };
			// "Coro Le Grigne" has no "a", so four of the five associations match.
			Assert.Equal(trovate, Righe(t.Schermo, "Cerca associazioni: a"));
			// Asking for more rows adds none: the next page was empty.
			Assert.Equal(trovate, Righe(t.Do(""), "Cerca associazioni: a"));
			// The row number isn't fixed, so it is read from the screen and passed to Do to open
			// that row.
			var riga = Regex.Match(t.Schermo.Substring(t.Schermo.IndexOf("Cerca associazioni: a")), @"\[(\d+)\] Croce Azzurra");
			Assert.Contains("Soccorso e trasporto sanitario in Valsassina", t.Do(riga.Groups[1].Value));
		}

		// The detail's blocks (text, gallery, video, link, contacts), share, and the floating menu (its messages, its events, map, navigator).
		[Fact]
		public void DettaglioAssociazione_blocchiMenuECondividi()
		{
			using var t = new Telefono();
			Assert.Contains("promuove lo sport per tutte le età", t.Tocca("Polisportiva Lario"));
			Assert.Contains(Telefono.Server + "/images/polisportiva_campo.jpg?w=1080&h=250&f=0", t.Immagini());
			Assert.Contains(Telefono.Server + "/images/vela_1.jpg?w=1080&h=250&f=0", t.Immagini());
			Assert.Contains("Foto 3 di 3", t.Tocca("ic_search"));
			t.Do("back");
			Assert.Contains("* Browser aperto: https://video.example.org/regata-2029", t.Tocca("ic_play"));
			Assert.Contains("* Browser aperto: http://www.polisportivalario.example/iscrizioni", t.Tocca("Iscrizioni ai corsi"));
			Assert.Contains("* URI aperto: mailto:info@polisportivalario.example", t.Tocca("EMAIL"));
			Assert.Contains("* Condiviso: Polisportiva Lario Via Marco d'Oggiono 12 Lecco", t.Tocca("Search"));
			t.Tocca("ic_float_menu_associazioni");
			Assert.Contains("Polisportiva Lario | NUOVO | Iscrizioni aperte", t.Tocca("MESSAGGI"));
			Assert.DoesNotContain("Assemblea dei soci", t.Schermo);
			t.Do("back");
			Assert.Contains("Regata dei ragazzi", t.Tocca("EVENTI"));
			// The trailing " |" matches only a list row's title, so the name may still appear in
			// other text.
			Assert.DoesNotContain("Festa del Lago |", t.Schermo);
			t.Do("back");
			Assert.Contains("Pin: Polisportiva Lario (45.8566, 9.3977)", t.Tocca("MAPPA"));
			t.Do("back");
			// The query is the address plus "Italia", form-encoded: spaces become '+', the
			// apostrophe %27.
			Assert.Contains("* URI aperto: geo:0,0?q=Via+Marco+d%27Oggiono+12+Lecco+Italia", t.Tocca("NAVIGATORE"));
		}

		// Follow, unfollow, then join ("COLLEGATI") an association; the server holds each step.
		[Fact]
		public void SeguiEIscriviti_associazione()
		{
			using var t = new Telefono();
			t.Accedi();
			t.Tocca("ASSOCIAZIONI");
			t.Tocca("Polisportiva Lario");
			Assert.Contains("NON SEGUIRE PIU'", t.Tocca("SEGUI"));
			Assert.True(Segue(1));
			Assert.DoesNotContain("NON SEGUIRE PIU'", t.Tocca("NON SEGUIRE PIU'"));
			Assert.False(Segue(1));
			Assert.Contains("Richiesta di associazione inviata correttamente", t.Tocca("COLLEGATI"));
			Assert.Contains("SEI ISCRITTO E SEGUI QUESTA ASSOCIAZIONE", t.Do("Ok"));
			var iscritte = Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", Telefono.Mario)["associazioni"];
			// The user's own join waits for the association, so the server keeps it with the
			// pending status.
			Assert.Contains(iscritte, a => (int)a["ID"] == 1 && a["Users"].Any(u => (int)u["Status"] == (int)UserAssociationStatus.PENDING));
		}

		// Logged out, SEGUI and COLLEGATI ask to log in first: "Annulla" stays on the detail, "Login" opens the login form.
		[Fact]
		public void SeguiDaSloggato_chiedeIlLogin()
		{
			using var t = new Telefono();
			t.Tocca("Polisportiva Lario");
			Assert.Contains("Per seguire o collegarti a un'associazione devi prima effettuare il login", t.Tocca("SEGUI"));
			// Annulla leaves the detail as it was, with SEGUI still its second control.
			Assert.Contains("[2] SEGUI", t.Do("Annulla"));
			Assert.Contains("devi prima effettuare il login", t.Tocca("COLLEGATI"));
			Assert.Contains("PROFILO*", t.Do("Login"));
			Assert.Contains("ACCEDI", t.Schermo);
		}
	}
}
