/*
 * User models: FigliListItem is the person record that Profilo and several result classes reuse,
 * and Profilo bundles one such record with association, followed, family and event lists.
 * RegistrazioneDatiUtente holds person fields with a password and three acceptance flags, and
 * MessaggiDetailItem holds a message with two read flags.
 */
using System.Collections.Generic;

namespace Associazioni_PCL
{
	public class FigliListItem
	{
		public string ID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string CodiceFiscale { get; set; }
		public string Phone { get; set; }
		public bool AcceptMarketing { get; set; }
		public string facebookID { get; set; }
	}

	public class Profilo
	{
		/// <summary>
		/// The main user has the same type as each entry of family.
		/// </summary>
		public FigliListItem user { get; set; }
		public List<AssociazioniListItem> associazioni { get; set; }
		public List<AssociazioniListItem> followed { get; set; }
		public List<FigliListItem> family { get; set; }
		public List<EventiListItem> events { get; set; }
	}

	public class RegistrazioneDatiUtente
	{
		public string Email { get; set; }
		public string Password { get; set; }
		public string CodiceFiscale { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Phone { get; set; }
		public bool AcceptPrivacy { get; set; }
		public bool AcceptMarketing { get; set; }
		public bool AcceptAssociazioniPrivacy { get; set; }
	}

	public class MessaggiDetailItem
	{
		public int ID { get; set; }
		public string Title { get; set; }
		public string Date { get; set; }
		public string Text { get; set; }
		public string AssociazioneName { get; set; }
		public bool Read { get; set; }
		public bool forceRead { get; set; }
	}
}
