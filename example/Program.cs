// The start: runs the app in the console phone, one command a line from standard input.
using System;

namespace Associazioni
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string server = null, position = null, facebook = null;
			bool offline = false;
			for (int i = 0; i < args.Length; i++)
			{
				// An option that needs a value but comes last clears server, which leads to the
				// usage message and exit code 2, even if --server was given earlier.
				if (i + 1 == args.Length && (args[i] == "--server" || args[i] == "--position" || args[i] == "--facebook"))
				{
					server = null;
					break;
				}
				switch (args[i])
				{
					case "--server": server = args[++i]; break;
					case "--position": position = args[++i]; break;
					case "--facebook": facebook = args[++i]; break;
					case "--offline": offline = true; break;
					// The first unknown argument stops parsing with exit code 2.
					default: Console.Error.WriteLine("Opzione sconosciuta: " + args[i]); return 2;
				}
			}
			if (server == null)
			{
				Console.Error.WriteLine("Uso: Associazioni.Phone --server URL [--position LAT,LON] [--offline] [--facebook EMAIL,NOME,COGNOME]");
				return 2;
			}

			var phone = new Phone(server, position, offline, facebook);
			// The first screen is printed before any input is read; after that, each line is
			// echoed after "----- ", run, and followed by the new screen until input ends, which
			// returns 0.
			Console.WriteLine(phone.Screen());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.WriteLine("----- " + line);
				phone.Do(line);
				Console.WriteLine(phone.Screen());
			}
			return 0;
		}
	}
}
