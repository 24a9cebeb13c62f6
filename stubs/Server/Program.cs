// Stand-in for the Associazioni backend (not the real server): answers every path Services.cs posts to, from data.json's state kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var stato = JsonConvert.DeserializeObject<Stato>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

void Api(string percorso, Func<Richiesta, object> risposta)
{
	app.MapPost(percorso, async (HttpContext ctx) =>
	{
		var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
		string json;
		lock (stato)
		{
			var r = new Richiesta(ctx, form, stato);
			Console.WriteLine(ctx.Request.Method + " " + ctx.Request.Path + " user=" + (r.IdUtente ?? "-"));
			json = JsonConvert.SerializeObject(risposta(r));
		}
		return Results.Content(json, "application/json");
	});
}

object Errore(string messaggio) => new { error = messaggio };

Api("/api/getbaseurl/index", r => new { url = r.Ctx.Request.Scheme + "://" + r.Ctx.Request.Host });

// associazioni
Api("/api/associazioni/categories", r => stato.CategorieAssociazioni.Select(c => new { c.ID, c.Name }));
Api("/api/associazioni/list", r => stato.OrdinaAssociazioni(stato.Associazioni.Where(a => stato.InCategorie(r["cat"], r.Utente, a.CategoryID, new[] { a.ID }, stato.CategorieAssociazioni)), r["ord"], r)
	.Select(a => stato.Associazione(a, r)));
Api("/api/associazioni/search", r => stato.OrdinaAssociazioni(stato.Associazioni.Where(a => a.Name.Contains(r.Testo, StringComparison.OrdinalIgnoreCase)), "1", r)
	.Skip(r.Da).Take(r.Quanti).Select(a => stato.Associazione(a, r)));
Api("/api/associazioni/detail/{id}", r =>
{
	var a = stato.Associazioni.FirstOrDefault(x => x.ID == r.Id);
	return a == null ? null : stato.DettaglioAssociazione(a, r);
});
Api("/api/associazioni/follow/{id}", r =>
{
	var a = stato.Associazioni.FirstOrDefault(x => x.ID == r.Id);
	if (r.Utente == null || a == null)
		return Errore(r.Utente == null ? "Utente non autenticato" : "Associazione non trovata");
	if (!r.Utente.Seguite.Contains(a.ID))
		r.Utente.Seguite.Add(a.ID);
	if (!r.Utente.Notifiche.Contains(a.ID))
		r.Utente.Notifiche.Add(a.ID);
	return new { response = "operation completed" };
});
Api("/api/associazioni/unfollow/{id}", r =>
{
	if (r.Utente == null)
		return Errore("Utente non autenticato");
	r.Utente.Seguite.Remove(r.Id);
	return new { response = "operation completed", followed = stato.Seguite(r) };
});
Api("/api/associazioni/join/{id}", r =>
{
	var a = stato.Associazioni.FirstOrDefault(x => x.ID == r.Id);
	if (r.Utente == null)
		return new { message = "Per collegarti a un'associazione devi prima effettuare il login" };
	if (a == null)
		return Errore("Associazione non trovata");
	if (a.Iscritti.Any(i => i.CodiceFiscale.ToUpperInvariant() == r.Utente.Chiave()))
		return new { message = "Sei già collegato a questa associazione" };
	a.Iscritti.Add(new Iscritto { CodiceFiscale = r.Utente.Chiave(), Status = 1 });
	if (!r.Utente.Notifiche.Contains(a.ID))
		r.Utente.Notifiche.Add(a.ID);
	return new { success = "Richiesta di associazione inviata" };
});

// eventi
Api("/api/events/categories", r => stato.CategorieEventi.Select(c => new { c.ID, c.ParentID, c.Name, c.Image, EventNumber = stato.NumeroEventi(c) }));
Api("/api/events/list", r =>
{
	var eventi = string.IsNullOrEmpty(r["associazione"])
		? stato.Eventi.Where(e => stato.InCategorie(r["cat"], r.Utente, e.CategoryID, e.Organizers, stato.CategorieEventi))
		: stato.Eventi.Where(e => e.Organizers.Contains(int.Parse(r["associazione"])));
	var lista = stato.OrdinaEventi(eventi, r["ord"], r).Select(e => stato.Evento(e, r)).ToList();
	return new { events = lista, message = lista.Count == 0 ? "Nessun evento disponibile" : null };
});
Api("/api/events/search", r => stato.OrdinaEventi(stato.Eventi.Where(e => e.Title.Contains(r.Testo, StringComparison.OrdinalIgnoreCase)), "1", r)
	.Skip(r.Da).Take(r.Quanti).Select(e => stato.Evento(e, r)));
Api("/api/events/detail/{id}", r =>
{
	var e = stato.Eventi.FirstOrDefault(x => x.ID == r.Id);
	return e == null ? null : stato.DettaglioEvento(e, r);
});
Api("/api/events/partecipate/{id}", r =>
{
	if (r.Utente == null || !stato.Eventi.Any(e => e.ID == r.Id))
		return Errore(r.Utente == null ? "Per partecipare a un evento devi prima effettuare il login" : "Evento non trovato");
	if (!r.Utente.Eventi.Contains(r.Id))
		r.Utente.Eventi.Add(r.Id);
	return new { success = "Partecipazione registrata" };
});
Api("/api/events/nopartecipate/{id}", r =>
{
	if (r.Utente == null)
		return Errore("Utente non autenticato");
	r.Utente.Eventi.Remove(r.Id);
	if (string.Equals(r["profile"], "true", StringComparison.OrdinalIgnoreCase))
		return new { events = stato.EventiUtente(r) };
	return new { success = "Partecipazione cancellata" };
});

// messaggi
Api("/api/messages/list", r =>
{
	var messaggi = string.IsNullOrEmpty(r["associazione"])
		? (r.Utente == null ? Enumerable.Empty<Messaggio>() : stato.MessaggiUtente(r.Utente))
		: stato.Messaggi.Where(m => m.AssociazioneID == int.Parse(r["associazione"]));
	return messaggi.OrderByDescending(m => m.Date).Select(m => stato.Messaggio(m, r.Utente));
});
Api("/api/messages/detail/{id}", r =>
{
	var m = stato.Messaggi.FirstOrDefault(x => x.ID == r.Id);
	if (m == null)
		return null;
	if (r.Utente != null && !r.Utente.Letti.Contains(m.ID))
		r.Utente.Letti.Add(m.ID);
	return stato.Messaggio(m, r.Utente);
});
Api("/api/messages/count", r => new { count = r.Utente == null ? 0 : stato.MessaggiUtente(r.Utente).Count(m => !r.Utente.Letti.Contains(m.ID)) });

// utente
Api("/api/appuser/Login", r =>
{
	var u = stato.Utenti.FirstOrDefault(x => string.Equals(x.Email, r["usr"], StringComparison.OrdinalIgnoreCase));
	if (u == null || u.Password == null || u.Password != r["pwd"])
		return new { Login = "wrong", UserID = (string)null, error = "Email o password non corretti" };
	return new { Login = "correct", UserID = u.ID, error = (string)null };
});
Api("/api/appuser/FacebookLogin", r =>
{
	var u = stato.Utenti.FirstOrDefault(x => (x.facebookID != null && x.facebookID == r["fbid"])
		|| (!string.IsNullOrEmpty(r["fbemail"]) && string.Equals(x.Email, r["fbemail"], StringComparison.OrdinalIgnoreCase)));
	if (u == null)
	{
		u = new Utente { ID = Guid.NewGuid().ToString(), Email = r["fbemail"], FirstName = r["fbfirst_name"], LastName = r["fblast_name"] };
		stato.Utenti.Add(u);
	}
	u.facebookID = r["fbid"];
	u.AcceptPrivacy = r.Vero("AcceptPrivacy");
	u.AcceptMarketing = r.Vero("AcceptMarketing");
	u.AcceptAssociazioniPrivacy = r.Vero("AcceptAssociazioniPrivacy");
	return new { Login = "correct", UserID = u.ID, error = (string)null };
});
Api("/api/appuser/registerstep1", r =>
{
	var u = JsonConvert.DeserializeObject<Utente>(r.Json("user"));
	if (string.IsNullOrEmpty(u.Email) || stato.Utenti.Any(x => string.Equals(x.Email, u.Email, StringComparison.OrdinalIgnoreCase)))
		return Errore("l'email " + u.Email + " è già registrata");
	u.ID = Guid.NewGuid().ToString();
	u.Famiglia = JsonConvert.DeserializeObject<List<Persona>>(r.Json("family") ?? "[]");
	foreach (var p in u.Famiglia)
		p.ID = Guid.NewGuid().ToString();
	stato.Utenti.Add(u);
	r.Utente = u;
	return new { success = "Dati salvati", error = (string)null, users = u.Persone().Select(p => p.Copia()), associazioni = stato.Iscritte(r) };
});
Api("/api/appuser/registerstep2", r =>
{
	if (r.Utente == null)
		return Errore("Utente non trovato");
	foreach (var a in JArray.Parse(r["associazioni"] ?? "[]"))
	{
		var associazione = stato.Associazioni.FirstOrDefault(x => x.ID == (int)a["ID"]);
		if (associazione != null)
			stato.ImpostaIscritti(r.Utente, associazione, (a["Users"] as JArray ?? new JArray()).Select(x => (string)x["ID"]));
	}
	return new { success = "Registrazione completata", error = (string)null, users = r.Utente.Persone().Select(p => p.Copia()), associazioni = stato.Iscritte(r) };
});
Api("/api/appuser/ShowUserProfile", r => r.Utente == null ? null : stato.Profilo(r));
Api("/api/appuser/SaveProfile", r =>
{
	var dati = JsonConvert.DeserializeObject<Persona>(r["profile"]);
	if (r.Utente == null)
		return new { status = (string)null, error = "Utente non trovato" };
	if (string.IsNullOrEmpty(dati.Email) || stato.Utenti.Any(x => x != r.Utente && string.Equals(x.Email, dati.Email, StringComparison.OrdinalIgnoreCase)))
		return new { status = (string)null, error = "L'email inserita non è valida o è già usata da un altro utente" };
	var chiave = r.Utente.Chiave();
	r.Utente.FirstName = dati.FirstName;
	r.Utente.LastName = dati.LastName;
	r.Utente.Email = dati.Email;
	r.Utente.CodiceFiscale = dati.CodiceFiscale;
	r.Utente.Phone = dati.Phone;
	r.Utente.AcceptMarketing = dati.AcceptMarketing;
	stato.CambiaChiave(chiave, r.Utente.Chiave());
	return new { status = "Utente salvato correttamente", error = (string)null };
});
Api("/api/appuser/SaveFamilyComponent", r =>
{
	if (r.Utente == null)
		return Errore("Utente non trovato");
	var dati = JsonConvert.DeserializeObject<Persona>(r["profile"]);
	var p = r.Utente.Famiglia.FirstOrDefault(x => string.Equals(x.ID, dati.ID, StringComparison.OrdinalIgnoreCase));
	if (p == null)
	{
		dati.ID = Guid.NewGuid().ToString();
		r.Utente.Famiglia.Add(dati);
	}
	else
	{
		var chiave = p.Chiave();
		p.FirstName = dati.FirstName;
		p.LastName = dati.LastName;
		p.Email = dati.Email;
		p.CodiceFiscale = dati.CodiceFiscale;
		p.Phone = dati.Phone;
		stato.CambiaChiave(chiave, p.Chiave());
	}
	return new { family = r.Utente.Famiglia.Select(x => x.Copia()) };
});
Api("/api/appuser/DeleteFamilyComponent", r =>
{
	if (r.Utente == null)
		return Errore("Utente non trovato");
	r.Utente.Famiglia.RemoveAll(x => string.Equals(x.ID, r["children"], StringComparison.OrdinalIgnoreCase));
	return new { family = r.Utente.Famiglia.Select(x => x.Copia()) };
});
Api("/api/appuser/SaveAssociazione", r =>
{
	if (r.Utente == null)
		return Errore("Utente non trovato");
	var dati = JObject.Parse(r["associazione"]);
	var a = stato.Associazioni.FirstOrDefault(x => x.ID == (int)dati["ID"]);
	if (a != null)
		stato.ImpostaIscritti(r.Utente, a, (dati["Users"] as JArray ?? new JArray()).Select(x => (string)x["ID"]));
	return new { associazioni = stato.Iscritte(r), followed = stato.Seguite(r) };
});
Api("/api/appuser/EnablePushNotifications", r =>
{
	if (r.Utente == null)
		return Errore("Utente non trovato");
	int id = int.Parse(r["associazione"]);
	if (!r.Utente.Notifiche.Remove(id))
		r.Utente.Notifiche.Add(id);
	return new { associazioni = stato.Iscritte(r), followed = stato.Seguite(r) };
});
// The reply speaks of an email with instructions, but this stub sends nothing: it only checks
// whether the address belongs to a stored user.
Api("/api/appuser/passwordrecovery", r => new
{
	message = stato.Utenti.Any(x => string.Equals(x.Email, r["usr"], StringComparison.OrdinalIgnoreCase))
		? "Ti abbiamo inviato un'email con le istruzioni per recuperare la password"
		: "L'email inserita non corrisponde a nessun utente registrato"
});
// This stub stores no device data; it only checks that the user exists before replying with
// success.
Api("/api/appuser/RegisterDevice", r =>
{
	if (r.Utente == null)
		return Errore("Utente non trovato");
	return new { success = "Dispositivo registrato" };
});
Api("/api/appuser/ChangePassword", r =>
{
	if (r.Utente == null)
		return new { message = "Utente non trovato" };
	if (r.Utente.Password != r["oldpwd"])
		return new { message = "La vecchia password non è corretta" };
	r.Utente.Password = r["newpwd"];
	return new { message = "La password è stata modificata correttamente" };
});

app.Run();

// One request: its form fields, the user it names (form field `user`), the device position and the route id.
public class Richiesta
{
	public HttpContext Ctx;
	IFormCollection form;
	public string IdUtente;
	public Utente Utente;
	public double? Lat, Long;
	public int Id;

	public Richiesta(HttpContext ctx, IFormCollection form, Stato stato)
	{
		Ctx = ctx;
		this.form = form;
		IdUtente = form["user"].FirstOrDefault(v => v != null && !v.TrimStart().StartsWith("{"));
		Utente = stato.Utenti.FirstOrDefault(u => string.Equals(u.ID, IdUtente, StringComparison.OrdinalIgnoreCase));
		Lat = Numero(this["lat"]);
		Long = Numero(this["long"]);
		int.TryParse(ctx.Request.RouteValues["id"]?.ToString(), out Id);
	}

	static double? Numero(string s)
	{
		double d;
		return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
	}

	public string this[string chiave] => form[chiave].FirstOrDefault();

	// a JSON form value (registerstep1 sends its user as JSON in `user`, beside the logged-in user's id)
	public string Json(string chiave) => form[chiave].FirstOrDefault(v => v != null && (v.TrimStart().StartsWith("{") || v.TrimStart().StartsWith("[")));

	public bool Vero(string chiave) => string.Equals(this[chiave], "true", StringComparison.OrdinalIgnoreCase);

	// the search text (the app escapes it), and the paging: `from` and `to` are indexes, both included
	public string Testo => Uri.UnescapeDataString(this["str"] ?? "");
	public int Da => int.TryParse(this["from"], out int da) ? da : 0;
	public int Quanti => int.TryParse(this["to"], out int a) ? Math.Max(0, a - Da + 1) : int.MaxValue;
}
