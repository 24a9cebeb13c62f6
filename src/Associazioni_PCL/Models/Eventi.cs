/*
 * Event data holders: a list item, a wrapper that pairs a list of them with a message, and a
 * detail item that reuses Content, PositionItem and AssociazioniListItem and points to a parent
 * event as a list item. None of them holds logic.
 */
using System.Collections.Generic;

namespace Associazioni_PCL
{
	public class EventiListItem
	{
		public int ID { get; set; }
		public string Title { get; set; }
		public string Date { get; set; }
		public string Hour { get; set; }
		public string Image { get; set; }
		public string Distance { get; set; }
		/// <summary>
		/// Nullable, so an absent count stays distinct from zero.
		/// </summary>
		public int? ChildrenNumber { get; set; }
		public string MainEventTitle { get; set; }
		public bool Subscribed { get; set; }
	}

	public class EventiListResponse
	{
		public List<EventiListItem> events { get; set; }
		public string message { get; set; }
	}

	public class EventiDetailItem
	{
		public string Title { get; set; }
		public string Date { get; set; }
		public string Hour { get; set; }
		public string Distance { get; set; }
		public string Image { get; set; }
		public bool Subscribed { get; set; }
		public double Price { get; set; }
		public string TicketInfo { get; set; }
		public string Website { get; set; }
		public List<Content> Contents { get; set; }
		public List<AssociazioniListItem> Organizers { get; set; }
		public EventiListItem Parent { get; set; }
		public PositionItem Position { get; set; }
		public string StartDate { get; set; }
		public string EndDate { get; set; }
	}

	public class Content
	{
		public string type { get; set; }
		/// <summary>
		/// Typed as object, so whatever is stored must be cast back before use.
		/// </summary>
		public object data { get; set; }
	}

	public class ContentImage
	{
		public string url { get; set; }
	}
}
