/*
 * Plain data holders for associations: a list item with a member list, a detail item that extends
 * it with content blocks, a position and address text, plus categories, member records, contact
 * entries and a status enum. None of the classes holds logic.
 */
using System.Collections.Generic;

namespace Associazioni_PCL
{
	public class AssociazioniListItem
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string Image { get; set; }
		public int CategoryID { get; set; }
		public string Distance { get; set; }
		public int UserType { get; set; }
		public List<UserAssociazioni> Users { get; set; }
	}

	public class AssociazioneDetailItem : AssociazioniListItem
	{
		public List<Content> Contents { get; set; }
		public PositionItem Position { get; set; }
		public string Address { get; set; }
		public string Location { get; set; }
	}

	public class PositionItem
	{
		/// <summary>
		/// Latitude and longitude are strings, so any numeric use needs a parse first.
		/// </summary>
		public string Latitude { get; set; }
		public string Longitude { get; set; }
	}

	public class AssociazioneCategory
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}

	public class UserAssociazioni
	{
		public string ID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string CustomEmail { get; set; }
		public int Status { get; set; }
		public bool EnableNotifications { get; set; }
	}

	public enum UserAssociationStatus
	{
		/// <summary>
		/// The numbers are set explicitly, so reordering the members keeps each value.
		/// </summary>
		ACTIVE = 0,
		PENDING = 1,
		WAITINGATTESTATION = 2
	}

	public class ContattiListItem
	{
		public string ContactMode { get; set; }
		public string ContactDetail { get; set; }
		public string ContactImage { get; set; }
	}
}
