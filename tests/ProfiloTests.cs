// The profile (counts, your events, followed and joined associations), personal data, password, family members.
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Associazioni.Tests
{
	public class ProfiloTests
	{
		/// <summary>
		/// The id of the seeded family member Luca Rossi. He is the only one in the family at
		/// start, since ComponentiFamiglia_modifica reads him with Single.
		/// </summary>
		const string Luca = "3f2b8c1e-5d4a-4c7b-9e21-7a6d0c9b1f02";
		/// <summary>
		/// The screen puts a label and its value on separate lines with the platform's newline, so
		/// expected texts are built with it.
		/// </summary>
		static readonly string A_capo = System.Environment.NewLine;

		// Logged in as the seeded user, on the profile.
		static Telefono Accesso()
		{
			var t = new Telefono();
			t.Accedi();
			return t;
		}

		static JToken Profilo() => Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", Telefono.Mario);

		// The GESTISCI just above MODIFICA DATI PERSONALI: the joined associations' (the first one is the followed ones').
		static string GestisciIscritte(Telefono t) => t.Do((t.Numero("MODIFICA DATI PERSONALI") - 1).ToString());

		// The profile counts the events you take part in, the associations you follow and those you joined, as the server holds them; with no connection it keeps them.
		[Fact]
		public void Profilo_conteggi()
		{
			using var t = Accesso();
			var p = Profilo();
			Assert.Contains("Mario Rossi" + A_capo + "mario.rossi@example.com", t.Schermo);
			// The expected counts come from the same profile the server returns, so the test holds
			// whatever the seed contains.
			Assert.Contains("PARTECIPERAI A" + A_capo + p["events"].Count() + A_capo, t.Schermo);
			Assert.Contains("SEGUI" + A_capo + p["followed"].Count() + A_capo + "associazione", t.Schermo);
			Assert.Contains("SEI ISCRITTO A" + A_capo + p["associazioni"].Count() + A_capo + "associazione", t.Schermo);
			t.Tocca("EVENTI");
			// The test leaves for EVENTI first, so that PROFILO is a new tap made while offline.
			t.ToccaSenzaRete("PROFILO");
			Assert.Contains("Mario Rossi", t.Schermo);
		}

		// The events you take part in, cancelled from there: the list, the server and the count follow.
		[Fact]
		public void Profilo_cancellaPartecipazioneDaiTuoiEventi()
		{
			using var t = Accesso();
			// The seeded user takes part in one event only, so after cancelling the list is empty
			// and the count drops to 0.
			Assert.Contains("Lettura dei Promessi Sposi", t.Tocca("VEDI"));
			t.Do("Lettura dei Promessi Sposi");
			Assert.Contains("PARTECIPA ALL'EVENTO", t.Tocca("CANCELLA PARTECIPAZIONE"));
			Assert.Contains("== Nessun evento ==", t.Do("back"));
			Assert.Empty(Profilo()["events"]);
			Assert.Contains("PARTECIPERAI A" + A_capo + "0", t.Do("back"));
		}

		// Followed associations: the notifications switch, then unfollow.
		[Fact]
		public void Profilo_associazioniSeguite_notificheESmettiDiSeguire()
		{
			using var t = Accesso();
			Assert.Contains("Croce Azzurra Valsassina", t.Tocca("GESTISCI"));
			Assert.Contains("ABILITA NOTIFICHE PUSH: off", t.Tocca("ABILITA NOTIFICHE PUSH"));
			// There is one followed association, since a single delete empties the list below.
			Assert.False((bool)Profilo()["followed"][0]["Users"][0]["EnableNotifications"]);
			// The delete icon has no text, so it is tapped by its image name.
			Assert.DoesNotContain("Croce Azzurra", t.Tocca("ic_delete_gray"));
			Assert.Empty(Profilo()["followed"]);
			Assert.Contains("SEGUI" + A_capo + "0", t.Do("back"));
		}

		// Joined associations: with none yet, add one found by search, choosing who belongs in the family popup.
		[Fact]
		public void Profilo_associazioniIscritte_aggiungiDallaRicerca()
		{
			using var t = new Telefono();
			// Before log in, association 2 is saved with an empty Users list, which leaves the
			// page with none joined, as the next assertion checks.
			Telefono.Chiedi("/api/appuser/SaveAssociazione", "user", Telefono.Mario, "associazione", "{\"ID\":2,\"Users\":[]}");
			t.Accedi();
			Assert.Contains("Non sei iscritto a nessuna associazione.", GestisciIscritte(t));
			t.Tocca("ic_add.png");
			t.Scrivi("Cerca associazione", "Coro");
			Assert.Contains("Chi della tua famiglia", t.Do("Coro Le Grigne"));
			t.Tocca("Mario Rossi");
			Assert.Contains("Coro Le Grigne Mario Rossi", t.Tocca("SALVA"));
			Assert.DoesNotContain("Non sei iscritto", t.Schermo);
			Assert.Contains(Profilo()["associazioni"], a => (int)a["ID"] == 5);
			Assert.Contains("SEI ISCRITTO A" + A_capo + "1", t.Do("back"));
		}

		// Joined associations: a confirmed member shows the email, one added by the members popup waits for confirmation (no connection: the page is not left loading); the switch turns notifications off.
		[Fact]
		public void Profilo_associazioniIscritte_componentiENotifiche()
		{
			using var t = Accesso();
			GestisciIscritte(t);
			Assert.Contains("Circolo Culturale Manzoni Mario Rossi mario.rossi@example.com", t.Schermo);
			t.Do("Circolo Culturale Manzoni");
			// Tapping a name in the members popup turns that member on.
			Assert.Contains("Luca Rossi: on", t.Tocca("Luca Rossi"));
			t.ToccaSenzaRete("SALVA");
			// The failed save keeps the choice. Once online, the popup reopens with Luca still on
			// and SALVA sends him.
			t.Do("online");
			Assert.Contains("Luca Rossi: on", t.Do("Circolo Culturale Manzoni"));
			// A member added from the popup shows "In attesa di conferma..." where a confirmed one
			// shows the email.
			Assert.Contains("Circolo Culturale Manzoni Mario Rossi mario.rossi@example.com Luca Rossi In attesa di conferma...", t.Tocca("SALVA"));
			Assert.Contains(Profilo()["associazioni"][0]["Users"], u => (string)u["ID"] == Luca);
			Assert.Contains("ABILITA NOTIFICHE PUSH: off", t.Tocca("ABILITA NOTIFICHE PUSH"));
			Assert.False((bool)Profilo()["associazioni"][0]["Users"][0]["EnableNotifications"]);
		}

		// Edit personal data (name, phone, marketing consent), saved and shown on the profile.
		[Fact]
		public void ModificaDatiPersonali_salvati()
		{
			using var t = Accesso();
			t.Tocca("MODIFICA DATI PERSONALI");
			t.Scrivi("Inserisci il tuo nome", "Marco");
			t.Scrivi("TELEFONO", "333 7654321");
			// The marketing box starts unchecked, so one tap makes AcceptMarketing true, as
			// asserted below.
			t.Tocca("checkbox_empty_dark");
			Assert.Contains("Marco Rossi", t.Tocca("salva"));
			var utente = Profilo()["user"];
			Assert.Equal(new[] { "Marco", "333 7654321" }, new[] { (string)utente["FirstName"], (string)utente["Phone"] });
			Assert.True((bool)utente["AcceptMarketing"]);
		}

		// A user with no surname saved edits another field: the change is saved.
		[Fact]
		public void ModificaDatiPersonali_senzaCognome()
		{
			using var t = new Telefono();
			// The profile is saved with no LastName before log in, so the user has no surname.
			Telefono.Chiedi("/api/appuser/SaveProfile", "user", Telefono.Mario, "profile", "{\"Email\":\"mario.rossi@example.com\",\"FirstName\":\"Mario\",\"CodiceFiscale\":\"RSSMRA75C12E507K\"}");
			t.Accedi();
			t.Tocca("MODIFICA DATI PERSONALI");
			t.Scrivi("TELEFONO", "333 7654321");
			t.Tocca("salva");
			Assert.Equal("333 7654321", (string)Profilo()["user"]["Phone"]);
		}

		// An email already used by another user is refused by the server and warned; nothing is saved.
		[Fact]
		public void ModificaDatiPersonali_emailGiaUsata()
		{
			using var t = Accesso();
			// A second user is registered with this email first, so the address is taken.
			Telefono.Chiedi("/api/appuser/registerstep1", "user", "{\"Email\":\"anna.bianchi@example.com\",\"FirstName\":\"Anna\"}");
			t.Tocca("MODIFICA DATI PERSONALI");
			t.Scrivi("EMAIL", "anna.bianchi@example.com");
			Assert.Contains("già usata da un altro utente", t.Tocca("salva"));
			// After OK the form still shows the old email.
			Assert.Contains("mario.rossi@example.com", t.Do("OK"));
			Assert.Equal("mario.rossi@example.com", (string)Profilo()["user"]["Email"]);
		}

		// Change the password; the server then takes the new one only.
		[Fact]
		public void ModificaPassword_cambiata()
		{
			using var t = Accesso();
			t.Tocca("MODIFICA DATI PERSONALI");
			t.Tocca("MODIFICA PASSWORD");
			t.Scrivi("VECCHIA PASSWORD", "password1");
			t.Scrivi("NUOVA PASSWORD", "nuova123");
			t.Scrivi("RIPETI PASSWORD", "nuova123");
			Assert.Contains("La password è stata modificata correttamente", t.Tocca("salva"));
			Assert.Contains("== MODIFICA DATI PERSONALI ==", t.Do("Ok"));
			// Login answers "correct" or "wrong" in its Login field.
			Assert.Equal("correct", (string)Telefono.Chiedi("/api/appuser/Login", "usr", "mario.rossi@example.com", "pwd", "nuova123")["Login"]);
			Assert.Equal("wrong", (string)Telefono.Chiedi("/api/appuser/Login", "usr", "mario.rossi@example.com", "pwd", "password1")["Login"]);
		}

		// Empty fields, new passwords that differ, a wrong old password, no connection are warned; the password stays.
		[Fact]
		public void ModificaPassword_controlli()
		{
			using var t = Accesso();
			t.Tocca("MODIFICA DATI PERSONALI");
			t.Tocca("MODIFICA PASSWORD");
			// The empty-fields check comes before all others.
			Assert.Contains("Tutti i campi sono richiesti.", t.Tocca("salva"));
			t.Do("Ok");
			t.Scrivi("VECCHIA PASSWORD", "sbagliata");
			t.Scrivi("NUOVA PASSWORD", "nuova123");
			t.Scrivi("RIPETI PASSWORD", "nuova124");
			// The differing new passwords are warned before the wrong old one. Once they match,
			// the old password is the only fault left.
			Assert.Contains("Le nuove password inserite non coincidono.", t.Tocca("salva"));
			t.Do("Ok");
			t.Scrivi("RIPETI PASSWORD", "nuova123");
			Assert.Contains("La vecchia password non è corretta", t.Tocca("salva"));
			Assert.Contains("== MODIFICA PASSWORD ==", t.Do("Ok"));
			// The wrong old password is still typed, yet offline the no-connection warning comes
			// instead of the server's answer.
			t.ToccaSenzaRete("salva");
			t.Do("online");
			// After every failed attempt, the old password still logs in.
			Assert.Equal("correct", (string)Telefono.Chiedi("/api/appuser/Login", "usr", "mario.rossi@example.com", "pwd", "password1")["Login"]);
		}

		// Add a family member, then link it to an association when asked.
		[Fact]
		public void ComponentiFamiglia_aggiungiECollega()
		{
			using var t = Accesso();
			t.Tocca("GESTISCI COMPONENTI FAMIGLIA");
			t.Tocca("ic_add.png");
			t.Scrivi("NOME", "Anna");
			t.Scrivi("COGNOME", "Rossi");
			t.Scrivi("C. FISCALE", "RSSNNA10A41E507Q");
			Assert.Contains("Vuoi collegare questo componente", t.Tocca("salva"));
			t.Do("Si");
			t.Do("Circolo Culturale Manzoni");
			t.Tocca("Anna Rossi");
			Assert.Contains("Anna Rossi", t.Tocca("SALVA"));
			// The new member is found by codice fiscale, since the server assigns its id.
			var anna = Profilo()["family"].Single(p => (string)p["CodiceFiscale"] == "RSSNNA10A41E507Q");
			Assert.Contains(Profilo()["associazioni"][0]["Users"], u => (string)u["ID"] == (string)anna["ID"]);
			Assert.Contains("Anna Rossi | RSSNNA10A41E507Q", t.Do("back"));
		}

		// Edit a family member (no connection: the list is not left loading).
		[Fact]
		public void ComponentiFamiglia_modifica()
		{
			using var t = Accesso();
			t.Tocca("GESTISCI COMPONENTI FAMIGLIA");
			Assert.Contains("== MODIFICA COMPONENTE ==", t.Do("Luca Rossi"));
			t.Scrivi("NOME", "Lucio");
			t.Scrivi("EMAIL", "lucio.rossi@example.com");
			t.ToccaSenzaRete("salva");
			t.Do("online");
			// After the failed save the member is reopened from the list by codice fiscale and the
			// fields are typed again.
			t.Do("RSSLCU05H20E507T");
			t.Scrivi("NOME", "Lucio");
			t.Scrivi("EMAIL", "lucio.rossi@example.com");
			Assert.Contains("Lucio Rossi | RSSLCU05H20E507T", t.Tocca("salva"));
			// The edit keeps the member's id, so the family still has one member and it is Luca.
			var luca = Profilo()["family"].Single();
			Assert.Equal(new[] { Luca, "Lucio", "lucio.rossi@example.com" }, new[] { (string)luca["ID"], (string)luca["FirstName"], (string)luca["Email"] });
		}

		// Remove a family member with the row's "Elimina" action.
		[Fact]
		public void ComponentiFamiglia_elimina()
		{
			using var t = Accesso();
			t.Tocca("GESTISCI COMPONENTI FAMIGLIA");
			// There is only one row, so the first Elimina is Luca's.
			Assert.DoesNotContain("Luca Rossi", t.Tocca("Elimina"));
			Assert.Empty(Profilo()["family"]);
		}

		// Missing fields, a malformed email, a wrong codice fiscale are warned, and nothing reaches the server.
		[Fact]
		public void AggiungiComponente_controlli()
		{
			using var t = Accesso();
			t.Tocca("GESTISCI COMPONENTI FAMIGLIA");
			t.Tocca("ic_add.png");
			t.Scrivi("NOME", "Anna");
			Assert.Contains("Alcuni campi richiesti sono vuoti", t.Tocca("salva"));
			t.Do("Ok");
			t.Scrivi("COGNOME", "Rossi");
			// This codice fiscale is 15 characters, one short of the 16 in the valid one used
			// elsewhere.
			t.Scrivi("C. FISCALE", "RSSNNA10A41E507");
			t.Scrivi("EMAIL", "anna@");
			Assert.Contains("Email non valida", t.Tocca("salva"));
			t.Do("OK");
			t.Scrivi("EMAIL", "anna.rossi@example.com");
			// With the email fixed, only the codice fiscale is left to warn.
			Assert.Contains("Il codice fiscale inserito non è valido.", t.Tocca("salva"));
			Assert.Contains("== AGGIUNGI COMPONENTE ==", t.Do("OK"));
			// Still only Luca: Anna never reached the server.
			Assert.Single(Profilo()["family"]);
		}
	}
}
