/*
 * Result holders that pair status, success, error or message strings with lists of FigliListItem,
 * AssociazioniListItem or EventiListItem from the other model files. None of them holds logic.
 */
using System.Collections.Generic;

namespace Associazioni_PCL
{
	public class LoginResponseItem
	{
		public string Login { get; set; }
		public string UserID { get; set; }
		public string error { get; set; }
	}

	public class RegistrazioneDatiUtenteResponse
	{
		/// <summary>
		/// success and error are both strings, not a bool, so a result check compares text or tests
		/// for null.
		/// </summary>
		public string success { get; set; }
		public string error { get; set; }
		public List<FigliListItem> users { get; set; }
		public List<AssociazioniListItem> associazioni { get; set; }
	}

	public class RimuoviFiglioResponse
	{
		public List<FigliListItem> family { get; set; }
	}

	public class ModificaDatiUtenteResponse
	{
		public string status { get; set; }
		public string error { get; set; }
	}

	public class ModificaAssociazioneUtenteResponse
	{
		public List<AssociazioniListItem> associazioni { get; set; }
		/// <summary>
		/// Two lists of one type, kept apart as in Profilo.
		/// </summary>
		public List<AssociazioniListItem> followed { get; set; }
	}

	public class UnfollowAssociazioneResponse
	{
		public string response { get; set; }
		public List<AssociazioniListItem> followed { get; set; }
	}

	public class PartecipazioneEventoResponse
	{
		public string success { get; set; }
		public string error { get; set; }
		public List<EventiListItem> events { get; set; }
	}

	public class RecuperaPasswordResponse
	{
		public string message { get; set; }
	}

	public class ModificaPasswordResponse
	{
		public string message { get; set; }
	}
}
