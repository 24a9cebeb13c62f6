// Stand-in for the Associazioni backend (not the real server): the in-memory state and the answers computed from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

public class Categoria
{
	public int ID;
	public int? ParentID;
	public string Name;
	public string Image;
}

public class Iscritto
{
	public string CodiceFiscale;
	public int Status;
}

public class Associazione
{
	public int ID, CategoryID;
	public string Name, Image, Address, Location;
	public double Latitude, Longitude;
	public List<Iscritto> Iscritti = new List<Iscritto>();
	public JArray Contents = new JArray();
}

public class Evento
{
	public int ID, CategoryID;
	public int? ParentID;
	public string Title, Image, TicketInfo, Website;
	public long StartDate, EndDate;
	public double Latitude, Longitude, Price;
	public List<int> Organizers = new List<int>();
	public JArray Contents = new JArray();
}

public class Messaggio
{
	public int ID, AssociazioneID;
	public string Title, Text;
	public long Date;
}

public class Persona
{
	public string ID, FirstName, LastName, Email, CodiceFiscale, Phone, facebookID;
	public bool AcceptMarketing;

	public Persona Copia()
	{
		return new Persona { ID = ID, FirstName = FirstName, LastName = LastName, Email = Email, CodiceFiscale = CodiceFiscale, Phone = Phone, facebookID = facebookID, AcceptMarketing = AcceptMarketing };
	}

	public string Chiave()
	{
		return (string.IsNullOrEmpty(CodiceFiscale) ? ID : CodiceFiscale).ToUpperInvariant();
	}
}

public class Utente : Persona
{
	public string Password;
	public bool AcceptPrivacy, AcceptAssociazioniPrivacy;
	public List<Persona> Famiglia = new List<Persona>();
	public List<int> Seguite = new List<int>(), Notifiche = new List<int>(), Eventi = new List<int>(), Letti = new List<int>();

	public IEnumerable<Persona> Persone()
	{
		return new Persona[] { this }.Concat(Famiglia);
	}
}

public class Stato
{
	public List<Categoria> CategorieAssociazioni, CategorieEventi;
	public List<Associazione> Associazioni;
	public List<Evento> Eventi;
	public List<Messaggio> Messaggi;
	public List<Utente> Utenti;

	static readonly TimeZoneInfo Roma = TimeZoneInfo.FindSystemTimeZoneById("Europe/Rome");

	static DateTime Ora(long secondi)
	{
		return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UnixEpoch.AddSeconds(secondi), Roma);
	}

	static string Data(long secondi)
	{
		return Ora(secondi).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
	}

	public static string Distanza(double? lat, double? lon, double lat2, double lon2)
	{
		if (lat == null || lon == null)
			return null;
		double r = Math.PI / 180, dLat = (lat2 - lat.Value) * r, dLon = (lon2 - lon.Value) * r;
		double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat.Value * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
		double km = 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		return km.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
	}

	static object Posizione(double lat, double lon)
	{
		return new { Latitude = lat.ToString(CultureInfo.InvariantCulture), Longitude = lon.ToString(CultureInfo.InvariantCulture) };
	}

	// 2 member (the user or a family member is listed), 1 follows, 0 none
	public int UserType(Associazione a, Utente u)
	{
		if (u == null)
			return 0;
		if (u.Persone().Any(p => a.Iscritti.Any(i => i.CodiceFiscale.ToUpperInvariant() == p.Chiave())))
			return 2;
		return u.Seguite.Contains(a.ID) ? 1 : 0;
	}

	List<object> Users(Associazione a, Utente u, bool seguita)
	{
		var users = new List<object>();
		if (u == null)
			return users;
		bool notifiche = u.Notifiche.Contains(a.ID);
		foreach (var p in u.Persone())
		{
			var i = a.Iscritti.FirstOrDefault(x => x.CodiceFiscale.ToUpperInvariant() == p.Chiave());
			if (i != null || (seguita && p == u))
				users.Add(new { p.ID, p.FirstName, p.LastName, CustomEmail = p.Email ?? u.Email, Status = i == null ? 0 : i.Status, EnableNotifications = notifiche });
		}
		return users;
	}

	public Dictionary<string, object> Associazione(Associazione a, Richiesta r, bool seguita = false)
	{
		return new Dictionary<string, object>
		{
			["ID"] = a.ID, ["Name"] = a.Name, ["Image"] = a.Image, ["CategoryID"] = a.CategoryID,
			["Distance"] = Distanza(r.Lat, r.Long, a.Latitude, a.Longitude),
			["UserType"] = UserType(a, r.Utente), ["Users"] = Users(a, r.Utente, seguita)
		};
	}

	public object DettaglioAssociazione(Associazione a, Richiesta r)
	{
		var d = Associazione(a, r);
		d["Contents"] = a.Contents;
		d["Position"] = Posizione(a.Latitude, a.Longitude);
		d["Address"] = a.Address;
		d["Location"] = a.Location;
		return d;
	}

	public IEnumerable<Associazione> OrdinaAssociazioni(IEnumerable<Associazione> lista, string ord, Richiesta r)
	{
		if (ord == "2" && r.Lat != null && r.Long != null)
			return lista.OrderBy(a => double.Parse(Distanza(r.Lat, r.Long, a.Latitude, a.Longitude).Replace(',', '.'), CultureInfo.InvariantCulture));
		return lista.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase);
	}

	public IEnumerable<Evento> OrdinaEventi(IEnumerable<Evento> lista, string ord, Richiesta r)
	{
		if (ord == "2" && r.Lat != null && r.Long != null)
			return lista.OrderBy(e => double.Parse(Distanza(r.Lat, r.Long, e.Latitude, e.Longitude).Replace(',', '.'), CultureInfo.InvariantCulture));
		return lista.OrderBy(e => e.StartDate);
	}

	// cat: "-1" all, "0" followed or joined by the user, else category ids (an event category matches its sub-categories too)
	public bool InCategorie(string cat, Utente u, int categoria, IEnumerable<int> associazioni, List<Categoria> categorie)
	{
		var ids = (string.IsNullOrEmpty(cat) ? "-1" : cat).Split(',').Select(s => s.Trim()).ToList();
		if (ids.Contains("-1"))
			return true;
		if (ids.Contains("0") && associazioni.Any(id => Associazioni.Any(a => a.ID == id && UserType(a, u) > 0)))
			return true;
		var padre = categorie.FirstOrDefault(c => c.ID == categoria)?.ParentID;
		return ids.Contains(categoria.ToString()) || (padre != null && ids.Contains(padre.ToString()));
	}

	public object Evento(Evento e, Richiesta r)
	{
		int figli = Eventi.Count(x => x.ParentID == e.ID);
		return new
		{
			e.ID, e.Title, Date = Data(e.StartDate), Hour = Ora(e.StartDate).ToString("HH:mm", CultureInfo.InvariantCulture), e.Image,
			Distance = Distanza(r.Lat, r.Long, e.Latitude, e.Longitude),
			ChildrenNumber = figli > 0 ? figli : (int?)null,
			MainEventTitle = Eventi.FirstOrDefault(x => x.ID == e.ParentID)?.Title,
			Subscribed = r.Utente != null && r.Utente.Eventi.Contains(e.ID)
		};
	}

	public object DettaglioEvento(Evento e, Richiesta r)
	{
		var contents = new JArray(e.Contents);
		var figli = Eventi.Where(x => x.ParentID == e.ID).OrderBy(x => x.StartDate).ToList();
		if (figli.Count > 0)
			contents.Add(JObject.FromObject(new { type = "children", data = figli.Select(x => Evento(x, r)) }));
		var padre = Eventi.FirstOrDefault(x => x.ID == e.ParentID);
		return new
		{
			e.Title, Date = Data(e.StartDate), Hour = Ora(e.StartDate).ToString("HH:mm", CultureInfo.InvariantCulture),
			Distance = Distanza(r.Lat, r.Long, e.Latitude, e.Longitude), e.Image,
			Subscribed = r.Utente != null && r.Utente.Eventi.Contains(e.ID),
			e.Price, e.TicketInfo, e.Website, Contents = contents,
			Organizers = e.Organizers.Select(id => Associazione(Associazioni.First(a => a.ID == id), r)),
			Parent = padre == null ? null : Evento(padre, r),
			Position = Posizione(e.Latitude, e.Longitude),
			StartDate = e.StartDate.ToString(), EndDate = e.EndDate.ToString()
		};
	}

	public int NumeroEventi(Categoria c)
	{
		return Eventi.Count(e => e.CategoryID == c.ID || CategorieEventi.Any(x => x.ID == e.CategoryID && x.ParentID == c.ID));
	}

	public object Messaggio(Messaggio m, Utente u)
	{
		return new
		{
			m.ID, m.Title, Date = Data(m.Date), m.Text,
			AssociazioneName = Associazioni.First(a => a.ID == m.AssociazioneID).Name,
			Read = u != null && u.Letti.Contains(m.ID), forceRead = false
		};
	}

	// the messages of the associations the user follows or belongs to
	public IEnumerable<Messaggio> MessaggiUtente(Utente u)
	{
		return Messaggi.Where(m => Associazioni.Any(a => a.ID == m.AssociazioneID && UserType(a, u) > 0));
	}

	public List<Dictionary<string, object>> Iscritte(Richiesta r)
	{
		return Associazioni.Where(a => UserType(a, r.Utente) == 2).OrderBy(a => a.Name).Select(a => Associazione(a, r)).ToList();
	}

	public List<Dictionary<string, object>> Seguite(Richiesta r)
	{
		return Associazioni.Where(a => r.Utente.Seguite.Contains(a.ID)).OrderBy(a => a.Name).Select(a => Associazione(a, r, true)).ToList();
	}

	public List<object> EventiUtente(Richiesta r)
	{
		return Eventi.Where(e => r.Utente.Eventi.Contains(e.ID)).OrderBy(e => e.StartDate).Select(e => Evento(e, r)).ToList();
	}

	// makes exactly the listed people of the user (by ID) members of the association: the user waits for the association, a family member for the attestation
	public void ImpostaIscritti(Utente u, Associazione a, IEnumerable<string> ids)
	{
		var scelti = ids.Where(id => id != null).Select(id => id.ToUpperInvariant()).ToList();
		foreach (var p in u.Persone())
		{
			var i = a.Iscritti.FirstOrDefault(x => x.CodiceFiscale.ToUpperInvariant() == p.Chiave());
			if (scelti.Contains(p.ID.ToUpperInvariant()) && i == null)
				a.Iscritti.Add(new Iscritto { CodiceFiscale = p.Chiave(), Status = p == u ? 1 : 2 });
			else if (!scelti.Contains(p.ID.ToUpperInvariant()) && i != null)
				a.Iscritti.Remove(i);
		}
		if (scelti.Contains(u.ID.ToUpperInvariant()) && !u.Notifiche.Contains(a.ID))
			u.Notifiche.Add(a.ID);
	}

	// a person's memberships follow a change of codice fiscale
	public void CambiaChiave(string vecchia, string nuova)
	{
		foreach (var i in Associazioni.SelectMany(a => a.Iscritti).Where(i => i.CodiceFiscale.ToUpperInvariant() == vecchia))
			i.CodiceFiscale = nuova;
	}

	public object Profilo(Richiesta r)
	{
		return new
		{
			user = r.Utente.Copia(), associazioni = Iscritte(r), followed = Seguite(r),
			family = r.Utente.Famiglia.Select(p => p.Copia()), events = EventiUtente(r)
		};
	}
}
