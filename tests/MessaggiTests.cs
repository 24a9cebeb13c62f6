// The messages (the list of all, a detail, the unread badge) and what a logged-out user sees; one association's list is in AssociazioniTests (the detail's menu).
using Xunit;

namespace Associazioni.Tests
{
	public class MessaggiTests
	{
		/// <summary>
		/// The unread count as the server holds it for the seeded user, read from its API rather
		/// than from the tab.
		/// </summary>
		static int NonLetti() => (int)Telefono.Chiedi("/api/messages/count", "user", Telefono.Mario)["count"];

		// After log in the tab shows the unread count; the list has the followed and joined associations' messages, a detail read is no longer new (the server holds it); with no connection the list is not left loading.
		[Fact]
		public void Messaggi_badgeListaEDettaglio()
		{
			using var t = new Telefono();
			Assert.Contains("MESSAGGI (2)", t.Accedi());
			t.Tocca("MESSAGGI");
			Assert.Contains("MESSAGGI*", t.Schermo);
			// Once the tab is open its label no longer carries the count.
			Assert.DoesNotContain("(2)", t.Schermo);
			Assert.Contains("Croce Azzurra Valsassina | NUOVO | Corso di primo soccorso | 02/04/2025", t.Schermo);
			Assert.Contains("Circolo Culturale Manzoni | Nuovo ciclo di letture | 01/03/2025", t.Schermo);
			Assert.DoesNotContain("Polisportiva Lario", t.Schermo);
			Assert.Contains("L'assemblea annuale dei soci è convocata il 15 marzo alle 18:30.", t.Tocca("Circolo Culturale Manzoni | NUOVO | Assemblea dei soci"));
			// Back on the list, the message just opened has lost its NUOVO mark.
			Assert.Contains("Circolo Culturale Manzoni | Assemblea dei soci | 15/03/2025", t.Do("back"));
			// There are two unread at log in and one detail is opened, so 2 - 1 = 1 is still
			// unread on the server.
			Assert.Equal(1, NonLetti());
			t.Tocca("PROFILO");
			t.Tocca("LOGOUT");
			t.Accedi();
			t.ToccaSenzaRete("MESSAGGI");
		}

		// Logged out there are no messages and no badge, only the invitation to register.
		[Fact]
		public void MessaggiDaSloggato_invitoARegistrarsi()
		{
			using var t = new Telefono();
			t.Accedi();
			t.Tocca("LOGOUT");
			Assert.Contains("Registrati per ricevere comunicazioni e news dalle associazioni.", t.Tocca("MESSAGGI"));
			Assert.DoesNotContain("NUOVO", t.Schermo);
			Assert.DoesNotContain("MESSAGGI (", t.Schermo);
		}
	}
}
