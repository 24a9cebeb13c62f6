// Stand-in for Plugin.Geolocator (not the real library): the device is where the phone says (DevicePosition); none means geolocation disabled.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		public static Position DevicePosition { get; set; }

		public static IGeolocator Current { get; } = new GeolocatorImplementation();
	}

	class GeolocatorImplementation : IGeolocator
	{
		public double DesiredAccuracy { get; set; }

		public bool IsGeolocationEnabled => CrossGeolocator.DevicePosition != null;

		/// <summary>
		/// Timeout, token, heading and DesiredAccuracy are ignored; the result copies
		/// DevicePosition instead of reading the device as Plugin.Geolocator does.
		/// </summary>
		public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
		{
			if (!IsGeolocationEnabled)
				return Task.FromException<Position>(new InvalidOperationException("Posizione non disponibile"));
			var p = CrossGeolocator.DevicePosition;
			return Task.FromResult(new Position(p.Latitude, p.Longitude));
		}
	}
}

namespace Plugin.Geolocator.Abstractions
{
	public interface IGeolocator
	{
		double DesiredAccuracy { get; set; }
		bool IsGeolocationEnabled { get; }
		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
	}

	public class Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}
