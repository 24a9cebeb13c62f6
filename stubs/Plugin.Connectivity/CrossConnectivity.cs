// Stand-in for Plugin.Connectivity (not the real library): online unless the phone or a test sets it offline.
namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
	}

	public class ConnectivityImplementation
	{
		/// <summary>
		/// Settable and true by default here, while the library reports the real network state,
		/// read-only.
		/// </summary>
		public bool IsConnected { get; set; } = true;
	}
}
