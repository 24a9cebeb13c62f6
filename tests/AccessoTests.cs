// Log in (email, Facebook), recover the password, log out, side menu, push device, no connection; and the request signature.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Associazioni_PCL;
using Xunit;

namespace Associazioni.Tests
{
	public class AccessoTests
	{
		// Log in with email and password, the profile replaces the login form.
		[Fact]
		public void Login_conEmailEPassword()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			t.Scrivi("Email", "mario.rossi@example.com");
			t.Scrivi("Password", "password1");
			Assert.Contains("Mario Rossi", t.Tocca("ACCEDI"));
			Assert.Contains("LOGOUT", t.Schermo);
			Assert.DoesNotContain("ACCEDI", t.Schermo);
		}

		// Empty fields, a wrong password and no connection are warned, and the user stays logged out on the login form.
		[Fact]
		public void Login_campiVuotiEPasswordSbagliata()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			Assert.Contains("Campi richiesti mancanti", t.Tocca("ACCEDI"));
			t.Do("Ok");
			t.Scrivi("Email", "mario.rossi@example.com");
			t.Scrivi("Password", "sbagliata");
			Assert.Contains("Errore in fase di login. Riprovare.", t.Tocca("ACCEDI"));
			Assert.Contains("ACCEDI", t.Do("Ok"));
			Assert.DoesNotContain("LOGOUT", t.Schermo);
			t.ToccaSenzaRete("ACCEDI");
		}

		// Recover the password from the popup; the server answers that the email was sent.
		[Fact]
		public void RecuperaPassword_conEmail()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			Assert.Contains("inserisci qui sotto l'indirizzo email", t.Tocca("RECUPERA PASSWORD"));
			t.Scrivi("Email", "mario.rossi@example.com");
			Assert.Contains("Ti abbiamo inviato un'email", t.Tocca("RECUPERA PASSWORD"));
			Assert.Contains("ACCEDI", t.Do("Ok"));
		}

		// An empty or malformed email is warned in the popup; with no connection the app says so and stays on the login.
		[Fact]
		public void RecuperaPassword_emailControllata()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			t.Tocca("RECUPERA PASSWORD");
			Assert.Contains("Email non valida", t.Tocca("RECUPERA PASSWORD"));
			t.Do("OK");
			t.Scrivi("Email", "mario.rossi");
			Assert.Contains("Email non valida", t.Tocca("RECUPERA PASSWORD"));
			t.Do("OK");
			t.Do("offline");
			t.Scrivi("Email", "mario.rossi@example.com");
			Assert.Contains("Nessuna connessione a Internet rilevata", t.Tocca("RECUPERA PASSWORD"));
			Assert.Contains("ACCEDI", t.Do("OK"));
		}

		// Log in with Facebook after the consents; the server holds the new user with its Facebook id and marketing consent.
		[Fact]
		public void Login_conFacebook()
		{
			using var t = new Telefono(facebook: "anna.bianchi@example.com,Anna,Bianchi");
			t.Tocca("PROFILO");
			t.Tocca("ACCEDI CON FACEBOOK");
			t.Tocca("Autorizzo al trattamento");
			t.Tocca("Autorizzo la Banca");
			t.Tocca("Consento al trattamento");
			t.Tocca("CONTINUA");
			Assert.Contains("Anna Bianchi", t.Schermo);
			Assert.Contains("LOGOUT", t.Schermo);
			// The id the app saved at login is the key for asking the server for the same user's
			// profile. Properties holds objects, hence Convert.ToString.
			var id = Convert.ToString(Xamarin.Forms.Application.Current.Properties["user_id"]);
			var utente = Telefono.Chiedi("/api/appuser/ShowUserProfile", "user", id)["user"];
			Assert.Equal("anna.bianchi@example.com", (string)utente["Email"]);
			// The Facebook identity given to the phone has only email, first and last name, so the
			// id is only checked to be present.
			Assert.False(string.IsNullOrEmpty((string)utente["facebookID"]));
			Assert.True((bool)utente["AcceptMarketing"]);
		}

		// The required consents are asked before Facebook; with no Facebook identity the user stays logged out.
		[Fact]
		public void LoginFacebook_consensiRichiestiEAnnullato()
		{
			using var t = new Telefono();
			t.Tocca("PROFILO");
			t.Tocca("ACCEDI CON FACEBOOK");
			// Consent is checked before Facebook is asked.
			Assert.Contains("Per continuare devi accettare", t.Tocca("CONTINUA"));
			t.Do("OK");
			t.Tocca("Autorizzo al trattamento");
			Assert.Contains("Per continuare devi accettare", t.Tocca("CONTINUA"));
			t.Do("OK");
			// "Autorizzo la Banca" is never ticked here, so it is not one of the required
			// consents.
			t.Tocca("Consento al trattamento");
			// With no Facebook identity configured, CONTINUA ends back on the login form, which is
			// recognised by "Email:".
			Assert.Contains("Email:", t.Tocca("CONTINUA"));
			Assert.DoesNotContain("LOGOUT", t.Schermo);
		}

		// Log out with the profile's button and from the side menu: the login form comes back.
		[Fact]
		public void Logout_dalProfiloEDalMenu()
		{
			using var t = new Telefono();
			t.Accedi();
			Assert.Contains("Email:", t.Tocca("LOGOUT"));
			Assert.DoesNotContain("Mario Rossi", t.Schermo);
			Assert.Contains("Mario Rossi", t.Accedi());
			t.Do("menu");
			Assert.Contains("Email:", t.Tocca("Logout"));
			// After the logout the side menu offers Login again.
			Assert.Contains("Login", t.Do("menu"));
		}

		// The side menu shows Login when logged out, Profilo and Logout when logged in; Info opens its page.
		[Fact]
		public void MenuLaterale_secondoLoginEInfo()
		{
			using var t = new Telefono();
			t.Do("menu");
			Assert.Contains("Login", t.Schermo);
			Assert.DoesNotContain("Logout", t.Schermo);
			Assert.Contains("Email:", t.Tocca("Login"));
			t.Scrivi("Email", "mario.rossi@example.com");
			t.Scrivi("Password", "password1");
			t.Tocca("ACCEDI");
			t.Do("menu");
			Assert.Contains("Profilo", t.Schermo);
			Assert.Contains("Logout", t.Schermo);
			Assert.DoesNotContain("Login", t.Schermo);
			Assert.Contains("Pagina Info", t.Tocca("Info"));
		}

		// After the login the app registers the device for the user (the server's request log).
		[Fact]
		public void Login_registraDispositivoPush()
		{
			using var t = new Telefono();
			t.Accedi();
			// The log line has the form "METHOD path user=id", so this checks the call and the
			// user it was made for.
			Assert.True(t.Registrato("POST /api/appuser/RegisterDevice user=" + Telefono.Mario));
		}

		// With no connection the app says so and the list stays empty; online again, the list comes back; a detail that can't load goes back to its list.
		[Fact]
		public void SenzaConnessione_avviso()
		{
			using var t = new Telefono();
			t.Do("offline");
			Assert.Contains("Nessuna connessione a Internet rilevata", t.Do("refresh"));
			Assert.Contains("Non ci sono associazioni da mostrare", t.Do("OK"));
			t.Do("online");
			t.Tocca("Filtro");
			Assert.Contains("Polisportiva Lario", t.Tocca("ALFABETICO"));
			t.Tocca("Filtro");
			t.Tocca("EVENTI");
			// Opening a row with no connection must leave the app on the list it came from.
			Assert.Contains("== EVENTI ==", t.ToccaSenzaRete("13/07/2030 | 18:00 | Festa del Lago"));
			t.Tocca("ASSOCIAZIONI");
			Assert.Contains("== ASSOCIAZIONI ==", t.ToccaSenzaRete("Polisportiva Lario"));
		}

		// No connection at the first launch's "avanti": the app says so and the Home is usable, online again the list comes after the log in.
		[Fact]
		public void SenzaConnessione_primoAvvio()
		{
			using var t = new Telefono(categorie: false);
			t.Tocca("Teatro");
			t.ToccaSenzaRete("avanti");
			t.Do("online");
			t.Accedi();
			// The Home stays usable after the failed "avanti": the list loads once online.
			Assert.Contains("Polisportiva Lario", t.Tocca("ASSOCIAZIONI"));
		}

		// Rule of every request: the signature (code = MD5 of serial + key + ddMMyyyy), the user only when logged in.
		[Fact]
		public void FirmaRichieste_generaSnCode()
		{
			using var t = new Telefono();
			var campi = Campi();
			// The code is the lowercase hex of the MD5 because Convert.ToHexString writes
			// uppercase. The date part is the local day as ddMMyyyy, for example "13072030" for 13
			// July 2030.
			var md5 = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "YOUR_KEY_HASH" + DateTime.Now.ToString("ddMMyyyy")));
			Assert.Equal(Convert.ToHexString(md5).ToLowerInvariant(), campi["code"]);
			// When logged out the form carries no "user" field at all, not even an empty one.
			Assert.False(campi.ContainsKey("user"));
			t.Accedi();
			Assert.Equal(Telefono.Mario, Campi()["user"]);
		}

		static System.Collections.Generic.Dictionary<string, string> Campi()
		{
			// The body is read as a form: pairs split on '&', then key and value split on '='. '+'
			// is turned back into a space first, since Uri.UnescapeDataString leaves '+' as it is.
			// A pair without '=' throws, and so does a repeated key (ToDictionary).
			var testo = Services.generaSnCode().ReadAsStringAsync().Result;
			return testo.Split('&').Select(c => c.Split('=')).ToDictionary(c => c[0], c => Uri.UnescapeDataString(c[1].Replace('+', ' ')));
		}
	}
}
