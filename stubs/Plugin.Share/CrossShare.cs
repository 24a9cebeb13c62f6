// Stand-in for Plugin.Share (not the real library): shares and opened browsers are reported to the phone.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;
using Xamarin.Forms.Internals;

namespace Plugin.Share
{
	public static class CrossShare
	{
		public static ShareImplementation Current { get; } = new ShareImplementation();
	}

	/// <summary>
	/// Unlike Plugin.Share, which opens a browser or the system share sheet, both methods here only
	/// report the text and return true; the options are ignored.
	/// </summary>
	public class ShareImplementation
	{
		public Task<bool> OpenBrowser(string url)
		{
			PlatformHost.Report("Browser aperto: " + url);
			return Task.FromResult(true);
		}

		public Task<bool> Share(ShareMessage message, ShareOptions options = null)
		{
			PlatformHost.Report(("Condiviso: " + message.Title + " " + message.Text + " " + message.Url).TrimEnd());
			return Task.FromResult(true);
		}
	}
}

namespace Plugin.Share.Abstractions
{
	public class ShareMessage
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public string Url { get; set; }
	}

	public class ShareOptions
	{
	}
}
