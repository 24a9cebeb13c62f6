// Stand-in for Xamarin.Forms.GoogleMaps (not the real library): a view holding its pins (nothing is drawn).
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
	public class Map : View
	{
		public IList<Pin> Pins { get; } = new List<Pin>();
	}

	public class Pin
	{
		public string Label { get; set; }
		public Position Position { get; set; }
	}

	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}
}
