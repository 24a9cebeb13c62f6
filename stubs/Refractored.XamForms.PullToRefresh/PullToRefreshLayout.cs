// Stand-in for Refractored.XamForms.PullToRefresh (not the real library): a ContentView whose RefreshCommand the phone runs on "refresh".
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
	public class PullToRefreshLayout : ContentView
	{
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(PullToRefreshLayout), false);
		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(PullToRefreshLayout), null);

		public ICommand RefreshCommand
		{
			get { return (ICommand)GetValue(RefreshCommandProperty); }
			set { SetValue(RefreshCommandProperty, value); }
		}

		/// <summary>
		/// A plain property here, while in the library RefreshColor is bindable.
		/// </summary>
		public Color RefreshColor { get; set; }
	}
}
