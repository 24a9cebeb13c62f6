// The first launch's categories, the events list with its filter/order panel and search, the event detail, the favourite categories; and the rules they rest on.
using System.Linq;
using System.Text.RegularExpressions;
using Associazioni_PCL;
using Realms;
using Xunit;

namespace Associazioni.Tests
{
	public class EventiTests
	{
		// The titles of the events list's rows ("[N] date | hour | Title | ...").
		static string[] Titoli(string schermo) =>
			Regex.Matches(schermo, @"^\[\d+\] .*?\d\d:\d\d \| (.+?) \|", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

		// The titles of the search results ("[N] Title | date | ...") after the search bar.
		static string[] Trovati(string schermo, string cerca) =>
			Regex.Matches(schermo.Substring(schermo.IndexOf("Cerca eventi: " + cerca)), @"^\[\d+\] (.+?) \|", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

		/// <summary>
		/// The favourites are what is stored in Realm, not what the screen shows.
		/// </summary>
		static string[] Preferite => Realm.GetInstance().All<EventoCategory>().Select(c => c.Name).ToArray();

		static bool Partecipa(int id) => Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", Telefono.Mario)["events"].Any(e => (int)e["ID"] == id);

		// First launch: the categories intro, a category chosen, "avanti" to the Home; the choice and the login are kept when the app starts again.
		[Fact]
		public void PrimoAvvio_sceltaCategorieEAvanti()
		{
			using var t = new Telefono(categorie: false);
			Assert.Contains("== Quali Eventi ti interessano? ==", t.Schermo);
			// The count includes the events of the category's sub-categories.
			Assert.Contains("Teatro | 2 Eventi | eventscheckyes.png", t.Tocca("Teatro"));
			Assert.Contains("ASSOCIAZIONI*", t.Tocca("avanti"));
			Assert.Contains("Polisportiva Lario", t.Schermo);
			// Choosing "avanti" is what stores the choice in Realm.
			Assert.Equal(new[] { "Teatro" }, Preferite);
			t.Accedi();
			Assert.Contains("ASSOCIAZIONI*", t.Do("restart"));
			t.Tocca("EVENTI");
			Assert.Contains("Teatro | 2 Eventi | eventscheckyes.png", t.Tocca("Impostazioni"));
			t.Do("back");
			Assert.Contains("Mario Rossi", t.Tocca("PROFILO"));
		}

		// With no category chosen, "avanti" and "salva" warn and stay on the categories; the favourites stay.
		[Fact]
		public void Categorie_nessunaScelta_avvisa()
		{
			using var t = new Telefono(categorie: false);
			Assert.Contains("Devi selezionare almeno una categoria", t.Tocca("avanti"));
			Assert.Contains("== Quali Eventi ti interessano? ==", t.Do("Ok"));
			t.Tocca("Sport");
			t.Tocca("avanti");
			t.Tocca("EVENTI");
			t.Tocca("Impostazioni");
			t.Tocca("Sport");
			Assert.Contains("Devi selezionare almeno una categoria", t.Tocca("salva"));
			// Without a category, "salva" stays on the settings page and the stored favourites are
			// kept unchanged.
			Assert.Contains("[1] salva", t.Do("Ok"));
			Assert.Equal(new[] { "Sport" }, Preferite);
		}

		// The events list; the favourite categories of the filter panel narrow it (kept in FiltriUtente), with no position the order is by date only, and the search finds an event.
		[Fact]
		public void ListaEventi_filtroECerca()
		{
			using var t = new Telefono(posizione: null);
			// The server holds 13 events in all.
			Assert.Equal(13, Titoli(t.Tocca("EVENTI")).Length);
			t.Tocca("Filtro");
			Assert.Equal(new[] { "Torneo di calcio giovanile", "Regata dei ragazzi" }, Titoli(t.Tocca("CATEGORIE PREFERITE")));
			Assert.True(Realm.GetInstance().All<FiltriUtente>().First().CategorieEventiPreferite);
			// With no position the list is in date order, so DATA gives the same rows in the same
			// order.
			Assert.Equal(new[] { "Torneo di calcio giovanile", "Regata dei ragazzi" }, Titoli(t.Tocca("DATA")));
			t.Tocca("Search");
			Assert.Equal(new[] { "Lettura dei Promessi Sposi" }, Trovati(t.Scrivi("Cerca eventi", "promessi"), "promessi"));
			Assert.Contains("Lettura a più voci dei capitoli sul lago.", t.Tocca("Lettura dei Promessi Sposi |"));
		}

		// A category takes its sub-categories and unchecks TUTTI and the favourites, the favourites clear the categories, followed "0", order by date or distance; the saved ones still count after a restart.
		[Fact]
		public void FiltriEventi_tuttiPreferiteSeguiteOrdine()
		{
			using var t = new Telefono();
			t.Accedi();
			t.Tocca("EVENTI");
			t.Tocca("Filtro");
			Assert.Equal(new[] { "Torneo di calcio giovanile", "Regata dei ragazzi" }, Titoli(t.Tocca("SPORT")));
			Assert.DoesNotContain("TUTTI ✓", t.Schermo);
			// By distance the two sport events swap places compared with date order.
			Assert.Equal(new[] { "Regata dei ragazzi", "Torneo di calcio giovanile" }, Titoli(t.Tocca("DISTANZA")));
			Assert.Equal("2", Realm.GetInstance().All<FiltriUtente>().First().OrdineEventi);
			// The default favourite is Sport, so the same two events remain.
			Assert.Equal(new[] { "Regata dei ragazzi", "Torneo di calcio giovanile" }, Titoli(t.Tocca("CATEGORIE PREFERITE")));
			Assert.DoesNotContain("SPORT ✓", t.Schermo);
			Assert.Equal(new[] { "Lettura dei Promessi Sposi", "Teatro dei burattini" }, Titoli(t.Tocca("TEATRO")));
			Assert.DoesNotContain("CATEGORIE PREFERITE ✓", t.Schermo);
			// TUTTI clears every other choice and brings back all 13 events.
			Assert.Equal(13, Titoli(t.Tocca("TUTTI")).Length);
			Assert.Equal(new[] { "Lettura dei Promessi Sposi", "Festa del Lago", "Raccolta fondi per l'ambulanza" }, Titoli(t.Tocca("ASSOCIAZIONI SEGUITE/ISCRITTO")));
			Assert.Equal("0", Realm.GetInstance().All<FiltriUtente>().First().CategorieEventi);
			t.Do("restart");
			t.Tocca("EVENTI");
			t.Tocca("Filtro");
			t.Tocca("SPORT");
			var filtri = Realm.GetInstance().All<FiltriUtente>().First();
			// After the restart the saved "0" is kept and SPORT's "1" is added to it, together
			// with the saved distance order "2".
			Assert.Equal(new[] { "2", "0,1" }, new[] { filtri.OrdineEventi, filtri.CategorieEventi });
		}

		// Rule of the searches: the next page is asked as the rows appear, until the server has no more.
		[Fact]
		public void CercaEventi_paginePerRigheMostrate()
		{
			using var t = new Telefono();
			t.Tocca("EVENTI");
			t.Tocca("Search");
			// The first page has 10 rows. Showing them asks for the next page, which brings the
			// remaining 3, for 13 in all.
			Assert.Equal(10, Trovati(t.Scrivi("Cerca eventi", "e"), "e").Length);
			var tutti = Trovati(t.Do(""), "e");
			Assert.Equal(13, tutti.Length);
			Assert.Equal("Rassegna corale", tutti.Last());
			// One more request adds nothing and repeats no row, so paging stops once the server
			// runs out.
			Assert.Equal(tutti, Trovati(t.Do(""), "e"));
			Assert.Equal(13, tutti.Distinct().Count());
		}

		// An event's detail: price, ticket info, organizer, parent and sub-events; take part then cancel (the server holds it); calendar, map, navigator, share.
		[Fact]
		public void DettaglioEvento_partecipaCalendarioMappa()
		{
			using var t = new Telefono();
			t.Accedi();
			t.Tocca("EVENTI");
			t.Tocca("13/07/2030 | 21:00 | Concerto sul lungolago");
			// "\r" is removed so the check doesn't depend on the line endings of the screen text.
			Assert.Contains("Ingresso: € 10\nTicket info\nBiglietti in vendita", t.Schermo.Replace("\r", ""));
			Assert.Contains("ORGANIZZATO DA Coro Le Grigne", t.Schermo);
			Assert.Contains("CANCELLA PARTECIPAZIONE", t.Tocca("PARTECIPA ALL'EVENTO"));
			Assert.True(Partecipa(2));
			Assert.Contains("PARTECIPA ALL'EVENTO", t.Tocca("CANCELLA PARTECIPAZIONE"));
			Assert.False(Partecipa(2));
			Assert.Contains("* Condiviso: Concerto sul lungolago 13/07/2030 21:00", t.Tocca("Search"));
			t.Tocca("ic_open_float_menu");
			// The calendar entry takes the start day in year-month-day form.
			Assert.Contains("* Calendario: Concerto sul lungolago 2030-07-13", t.Tocca("CALENDARIO"));
			t.Do("OK");
			Assert.Contains("Pin: Concerto sul lungolago (45.8529, 9.3921)", t.Tocca("MAPPA"));
			t.Do("back");
			// An event's navigator link uses its coordinates, while an association's uses its
			// address.
			Assert.Contains("* URI aperto: geo:0,0?q=45.8529,9.3921", t.Tocca("ic_menu_nav"));
			// The parent event is shown in the detail. Its page counts its two sub-events.
			Assert.Contains("Scopri i 2 sottoeventi", t.Tocca("13/07/2030 18:00 Festa del Lago"));
			Assert.Single(Regex.Matches(t.Schermo, "SITO WEB EVENTO"));
			// Tapping a sub-event opens that event's own detail.
			Assert.Contains("== EVENTO ==\n[1] Search\nRegata dei ragazzi", t.Tocca("Regata dei ragazzi").Replace("\r", ""));
		}

		// A free event says so, and logged out "PARTECIPA" asks to log in first ("Login" opens the login form).
		[Fact]
		public void PartecipaDaSloggato_chiedeIlLogin()
		{
			using var t = new Telefono();
			t.Tocca("EVENTI");
			Assert.Contains("Ingresso: GRATUITO", t.Tocca("13/07/2030 | 18:00 | Festa del Lago"));
			Assert.Contains("Per poter partecipare a un evento devi prima effettuare il login", t.Tocca("PARTECIPA ALL'EVENTO"));
			Assert.Contains("PROFILO*", t.Do("Login"));
			Assert.Contains("ACCEDI", t.Schermo);
		}

		// Change the favourite event categories from "Impostazioni" and "salva"; the favourites filter follows.
		[Fact]
		public void ImpostazioniCategorie_salva()
		{
			using var t = new Telefono();
			t.Tocca("EVENTI");
			Assert.Contains("Sport | 2 Eventi | eventscheckyes.png", t.Tocca("Impostazioni"));
			t.Tocca("Sport");
			t.Tocca("Teatro");
			Assert.Contains("== EVENTI ==", t.Tocca("salva"));
			Assert.Equal(new[] { "Teatro" }, Preferite);
			t.Tocca("Filtro");
			Assert.Equal(new[] { "Lettura dei Promessi Sposi", "Teatro dei burattini" }, Titoli(t.Tocca("CATEGORIE PREFERITE")));
		}
	}
}
