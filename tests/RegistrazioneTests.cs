// Register (personal data, family members, consents), then the associations you belong to.
using System.Linq;
using Xunit;

namespace Associazioni.Tests
{
	/// <summary>
	/// Drives the registration pages through a fresh Telefono for each test, then asks the server,
	/// by Login for the new user's id and ShowUserProfile for its data, what was saved. DatiAccesso
	/// and AggiungiFamiliare fill parts of step 1, and Passo1 completes it so the step 2 test
	/// starts from the associations page. Each warning is dismissed with OK before the next field
	/// is fixed, since the alert covers the form.
	/// </summary>
	public class RegistrazioneTests
	{
		static void DatiAccesso(Telefono t, string email, string password, string ripeti)
		{
			t.Scrivi("EMAIL", email);
			t.Scrivi("PASSWORD", password);
			t.Scrivi("RIPETI PASSWORD", ripeti);
		}

		static void AggiungiFamiliare(Telefono t, string nome, string cognome, string codiceFiscale)
		{
			t.Tocca("ic_add_rounded");
			t.Scrivi("NOME", nome);
			t.Scrivi("COGNOME", cognome);
			t.Scrivi("C. FISCALE", codiceFiscale);
			t.Tocca("salva");
		}

		// Step 1 filled in, with one family member and the required consents.
		static void Passo1(Telefono t, string email)
		{
			t.Tocca("PROFILO");
			t.Tocca("REGISTRATI");
			DatiAccesso(t, email, "segreta1", "segreta1");
			t.Scrivi("NOME", "Anna");
			t.Scrivi("COGNOME", "Verdi");
			AggiungiFamiliare(t, "Giulia", "Verdi", "VRDGLI10A41E507X");
			// Tocca acts on the first element with this text, since Numero returns the first
			// match, so the three consents take three taps.
			t.Tocca("checkbox_empty_dark");
			t.Tocca("checkbox_empty_dark");
			t.Tocca("checkbox_empty_dark");
		}

		// Personal data, family members added, edited and removed, consents; the server holds the user and the family.
		[Fact]
		public void Registrazione_datiPersonaliEFamiglia()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			t.Tocca("REGISTRATI");
			DatiAccesso(t, "anna.verdi@example.com", "segreta1", "segreta1");
			t.Scrivi("NOME", "Anna");
			t.Scrivi("COGNOME", "Verdi");
			AggiungiFamiliare(t, "Giulia", "Verdi", "VRDGLI10A41E507X");
			AggiungiFamiliare(t, "Paolo", "Verdi", "VRDPLA12B01E507Y");
			t.Tocca("Giulia Verdi");
			t.Scrivi("NOME", "Giuliana");
			t.Tocca("salva");
			// The element numbered right after Paolo's row; the check below expects it to remove
			// him.
			t.Do((t.Numero("Paolo Verdi") + 1).ToString());
			Assert.Contains("Giuliana Verdi", t.Schermo);
			Assert.DoesNotContain("Paolo", t.Schermo);
			Assert.Contains("Informativa delle Associazioni", t.Tocca("Consento al trattamento"));
			t.Tocca("CHIUDI");
			t.Tocca("checkbox_empty_dark");
			t.Tocca("checkbox_empty_dark");
			t.Tocca("checkbox_empty_dark");
			Assert.Contains("A quali Associazioni sei iscritto?", t.Tocca("CONTINUA"));
			// The new user's id is not known in advance, so Login returns it for the profile
			// request.
			var id = (string)Telefono.Chiedi("/api/appuser/Login", "usr", "anna.verdi@example.com", "pwd", "segreta1")["UserID"];
			var profilo = Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", id);
			Assert.Equal("Anna", (string)profilo["user"]["FirstName"]);
			Assert.True((bool)profilo["user"]["AcceptMarketing"]);
			// Only Giuliana should remain: the edit renamed Giulia and the removal dropped Paolo.
			Assert.Equal(new[] { "Giuliana VRDGLI10A41E507X" }, profilo["family"].Select(f => (string)f["FirstName"] + " " + (string)f["CodiceFiscale"]));
		}

		// Missing fields or consents, a malformed email, a short or unmatched password and an email already registered are warned.
		[Fact]
		public void Registrazione_controlliDatiPersonali()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			t.Tocca("REGISTRATI");
			Assert.Contains("Alcuni campi richiesti sono vuoti", t.Tocca("CONTINUA"));
			t.Do("OK");
			// Three faults at once: no @ in the email, a five-letter password, a repeat that
			// differs; with one consent of three ticked, the missing-fields warning still comes
			// first.
			DatiAccesso(t, "anna.verdi", "corta", "diversa");
			t.Scrivi("NOME", "Anna");
			t.Scrivi("COGNOME", "Verdi");
			t.Tocca("checkbox_empty_dark");
			Assert.Contains("Alcuni campi richiesti sono vuoti", t.Tocca("CONTINUA"));
			t.Do("OK");
			t.Tocca("checkbox_empty_dark");
			t.Tocca("checkbox_empty_dark");
			Assert.Contains("Email non valida", t.Tocca("CONTINUA"));
			t.Do("OK");
			// The seeded user's email passes the format check but is refused later by the server,
			// after the password checks.
			t.Scrivi("EMAIL", "mario.rossi@example.com");
			Assert.Contains("almeno 6 caratteri", t.Tocca("CONTINUA"));
			t.Do("OK");
			t.Scrivi("PASSWORD", "segreta1");
			Assert.Contains("Le password inserite non coincidono", t.Tocca("CONTINUA"));
			t.Do("OK");
			t.Scrivi("RIPETI PASSWORD", "segreta1");
			Assert.Contains("l'email mario.rossi@example.com è già registrata", t.Tocca("CONTINUA"));
			// After OK the form stays on step 1.
			Assert.Contains("CONTINUA", t.Do("OK"));
		}

		// Step 2, an association found by search, the family popup chooses who belongs, then finish: the server holds the membership.
		[Fact]
		public void Registrazione_associazioniEFine()
		{
			using var t = new Telefono();
			Passo1(t, "anna.verdi@example.com");
			t.Tocca("CONTINUA");
			t.Tocca("ic_add_rounded");
			t.Scrivi("Cerca associazione", "Coro");
			Assert.Contains("Chi della tua famiglia", t.Tocca("Coro Le Grigne"));
			t.Tocca("Giulia Verdi");
			Assert.Contains("Coro Le Grigne Giulia Verdi", t.Tocca("AGGIUNGI"));
			// LOGOUT on the screen shows the new user is logged in once registration ends.
			Assert.Contains("LOGOUT", t.Tocca("TERMINA LA REGISTRAZIONE"));
			var id = (string)Telefono.Chiedi("/api/appuser/Login", "usr", "anna.verdi@example.com", "pwd", "segreta1")["UserID"];
			var associazioni = Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", id)["associazioni"];
			Assert.Equal(new[] { "Coro Le Grigne" }, associazioni.Select(a => (string)a["Name"]));
		}
	}
}
