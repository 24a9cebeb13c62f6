// Stand-in for ModernHttpClient (not the real library): an HttpClientHandler that tells the phone a request is in flight.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ModernHttpClient
{
	/// <summary>
	/// Managed handler here, while the library sends through the platform's native HTTP stack.
	/// </summary>
	public class NativeMessageHandler : HttpClientHandler
	{
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			PlatformHost.BeginWork();
			try
			{
				var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
				await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
				return response;
			}
			finally
			{
				PlatformHost.EndWork();
			}
		}
	}
}
