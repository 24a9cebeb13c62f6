/*
 * Filter models: two plain items with checked or selected flags, and two RealmObject subclasses
 * that a Realm store can hold. One is a category with an optional parent, and the other is a
 * record of four strings and a bool.
 */
using Realms;

namespace Associazioni_PCL
{
	public class FilterItem
	{
		public string Text { get; set; }
		public int sezione { get; set; }
		public int id { get; set; }
		public bool isChecked { get; set; }
	}

	public class CategorieListItem
	{
		public int id { get; set; }
		public string title { get; set; }
		public string eventsNum { get; set; }
		public string checkImg { get; set; }
		public bool isSelected { get; set; }
		public string imageUrl { get; set; }
	}

	public class EventoCategory : RealmObject
	{
		public int ID { get; set; }
		/// <summary>
		/// Nullable, so a category without a parent keeps null rather than zero.
		/// </summary>
		public int? ParentID { get; set; }
		public string Name { get; set; }
		public string Image { get; set; }
		public int EventNumber { get; set; }
	}

	public class FiltriUtente : RealmObject
	{
		public string CategorieAssociazioni { get; set; }
		public string OrdineAssociazioni { get; set; }
		public bool CategorieEventiPreferite { get; set; }
		public string CategorieEventi { get; set; }
		public string OrdineEventi { get; set; }
	}
}
