// The tests' phone: a fresh server stand-in and a fresh app for each test, driven through the console phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Associazioni;
using Newtonsoft.Json.Linq;
using Associazioni_PCL;
using Realms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Associazioni.Tests
{
	public class Telefono : IDisposable
	{
		// One port for the whole run: the app keeps the base URL it was given first.
		public static readonly string Server = "http://127.0.0.1:" + PortaLibera();
		readonly Process server;
		readonly List<string> registro = new List<string>();
		public Phone Phone { get; }
		public string Schermo { get; private set; }

		// posizione: the device's position; categorie: the first launch's categories already chosen.
		public Telefono(bool categorie = true, string posizione = "45.85,9.39", string facebook = null)
		{
			var dll = ServerDll();
			server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Server}") { RedirectStandardOutput = true });
			// The constructor waits for "Now listening" so the app never calls before the server
			// is up. If the output ends first, ReadLine gives null and this throws.
			while (!server.StandardOutput.ReadLine().Contains("Now listening")) { }
			// The rest of the output goes into registro under its lock for Registrato. Reading it
			// also keeps the redirected pipe from filling.
			System.Threading.Tasks.Task.Run(() =>
			{
				string riga;
				while ((riga = server.StandardOutput.ReadLine()) != null)
					lock (registro) registro.Add(riga);
			});

			// Realm's file outlives each test, so chosen categories and filters are removed to
			// make the next launch a first one.
			var realm = Realm.GetInstance();
			realm.Write(() => { realm.RemoveRange(realm.All<EventoCategory>()); realm.RemoveRange(realm.All<FiltriUtente>()); });
			// A new device: no position nor categories kept by Utils from the last test's.
			foreach (var campo in new[] { "latitude", "longitude", "associazioniCategories", "eventiCategories" })
				typeof(Utils).GetField(campo, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			// No update is left pending from the previous test's app.
			App.needToUpdateEventi = App.needToUpdateAssociazioni = App.needToUpdateMessaggi = false;
			Phone = new Phone(Server, posizione, false, facebook);
			Schermo = Phone.Screen();
			// A first launch asks for categories. Choosing element 2 and going on gets past it.
			if (categorie && Schermo.Contains("avanti"))
			{
				Do("2");
				Do("avanti");
			}
		}

		static int PortaLibera()
		{
			// Port 0 lets the system pick a free port, and the listener is stopped so the server
			// can bind it.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var porta = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return porta;
		}

		// The server stand-in's build: beside the tests' in the same tree (stubs/Server/bin, or bin/Server with --artifacts-path).
		static string ServerDll()
		{
			// The search climbs from the tests' output until either folder exists and takes the
			// first Server.dll under it. Past the root, d is null and this throws.
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); ; d = d.Parent)
				foreach (var sotto in new[] { "stubs/Server/bin", "bin/Server" })
					if (Directory.Exists(Path.Combine(d.FullName, sotto)))
						return Directory.GetFiles(Path.Combine(d.FullName, sotto), "Server.dll", SearchOption.AllDirectories).First();
		}

		// Runs one command as the user types it and returns the screen that follows.
		public string Do(string comando)
		{
			Phone.Do(comando);
			return Schermo = Phone.Screen();
		}

		// The number the screen shows before an element's text.
		public int Numero(string testo)
		{
			// Elements show as "[n] text". The first match wins, and a text that begins a longer
			// one matches too.
			var m = Regex.Match(Schermo, @"\[(\d+)\] " + Regex.Escape(testo));
			Assert.True(m.Success, testo + " non sullo schermo:\n" + Schermo);
			return int.Parse(m.Groups[1].Value);
		}

		public string Tocca(string testo) => Do(Numero(testo).ToString());

		// The sources of the images on the page shown (the screen names no image that has a text).
		public List<string> Immagini()
		{
			var immagini = new List<string>();
			// This walks the live page tree, not the screen text.
			Raccogli(Xamarin.Forms.Application.Current.MainPage, immagini);
			return immagini;
		}

		static void Raccogli(object v, List<string> immagini)
		{
			switch (v)
			{
				case Xamarin.Forms.MasterDetailPage m: Raccogli(m.Detail, immagini); break;
				case Xamarin.Forms.NavigationPage n: Raccogli(n.CurrentPage, immagini); break;
				case Xamarin.Forms.TabbedPage t: Raccogli(t.CurrentPage, immagini); break;
				case Xamarin.Forms.ContentPage c: Raccogli(c.Content, immagini); break;
				case Xamarin.Forms.ScrollView s: Raccogli(s.Content, immagini); break;
				case Xamarin.Forms.ContentView c: Raccogli(c.Content, immagini); break;
				case Xamarin.Forms.Layout<Xamarin.Forms.View> l: foreach (var figlio in l.Children) Raccogli(figlio, immagini); break;
				// Only images with a URI source are listed; others are skipped.
				case Xamarin.Forms.Image i when i.Source is Xamarin.Forms.UriImageSource u: immagini.Add(u.Uri.ToString()); break;
			}
		}

		/// <summary>
		/// A typed command is the field's number, a space, then the text.
		/// </summary>
		public string Scrivi(string campo, string testo) => Do(Numero(campo) + " " + testo);

		// Taps with no connection: the app says so, and after the answer the screen is not left loading.
		public string ToccaSenzaRete(string testo)
		{
			Do("offline");
			Assert.Contains("Nessuna connessione a Internet rilevata", Tocca(testo));
			// The OK closes the no-connection alert.
			Assert.DoesNotContain("Caricamento...", Do("OK"));
			return Schermo;
		}

		// The seeded user (data.json): its id for Chiedi, and its log in from the PROFILO tab.
		public const string Mario = "3f2b8c1e-5d4a-4c7b-9e21-7a6d0c9b1f01";

		public string Accedi()
		{
			Tocca("PROFILO");
			Scrivi("Email", "mario.rossi@example.com");
			Scrivi("Password", "password1");
			return Tocca("ACCEDI");
		}

		// What the server then holds: a form post to one of its paths (fields as name, value, ...).
		public static JToken Chiedi(string percorso, params string[] campi)
		{
			// Fields pair up by position, and an odd last one is dropped since Length / 2 rounds
			// down.
			var valori = Enumerable.Range(0, campi.Length / 2).Select(i => new KeyValuePair<string, string>(campi[2 * i], campi[2 * i + 1]));
			using var client = new HttpClient();
			// The call blocks on Result, and a reply that is not JSON makes Parse throw.
			return JToken.Parse(client.PostAsync(Server + percorso, new FormUrlEncodedContent(valori)).Result.Content.ReadAsStringAsync().Result);
		}

		// Whether the server printed this request line (waiting a little: its output comes on its own thread).
		public bool Registrato(string riga)
		{
			// It makes 50 tries 100 ms apart, about 5 seconds, before giving up.
			for (int i = 0; i < 50; i++, System.Threading.Thread.Sleep(100))
				lock (registro)
					if (registro.Contains(riga))
						return true;
			return false;
		}

		public void Dispose()
		{
			// This ends the server's whole process tree and waits, so the next test can bind the
			// same port.
			server.Kill(true);
			server.WaitForExit();
		}
	}
}
