// Stand-in for XLabs (not the real library): the resolver of the phone's services, the device's display, the tabbed page with badges.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XLabs.Ioc
{
	public static class Resolver
	{
		static readonly Dictionary<Type, object> servizi = new Dictionary<Type, object>();

		public static void Register<T>(T instance) where T : class
		{
			servizi[typeof(T)] = instance;
		}

		public static T Resolve<T>() where T : class
		{
			object servizio;
			return servizi.TryGetValue(typeof(T), out servizio) ? (T)servizio : null;
		}
	}
}

namespace XLabs.Platform.Device
{
	public interface IDevice
	{
		IDisplay Display { get; }
	}

	/// <summary>
	/// Only Width is kept here; the XLabs IDisplay also gives Height, the dpi values and Scale.
	/// </summary>
	public interface IDisplay
	{
		int Width { get; }
	}
}

namespace XLabs.Forms.Controls
{
	public class ExtendedTabbedPage : TabbedPage
	{
		public List<string> Badges { get; } = new List<string>();
	}
}

namespace XLabs { internal class Spazio { } }
namespace XLabs.Forms.Mvvm { internal class Spazio { } }
namespace XLabs.Forms.Controls.Carousel { internal class Spazio { } }
namespace XLabs.Platform.Services { internal class Spazio { } }
namespace XLabs.Platform.Services.Geolocation { internal class Spazio { } }
