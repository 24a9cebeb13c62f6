// Stand-in for Rg.Plugins.Popup (not the real library): a stack of popup pages over the current page.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		public bool CloseWhenBackgroundIsClicked { get; set; } = true;
		public bool HasSystemPadding { get; set; } = true;
		public IPopupAnimation Animation { get; set; }

		protected override bool OnBackButtonPressed()
		{
			PopupNavigation.PopAsync();
			return true;
		}
	}
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
	public interface IPopupAnimation
	{
		void Preparing(View content, PopupPage page);
		void Disposing(View content, PopupPage page);
		Task Appearing(View content, PopupPage page);
		Task Disappearing(View content, PopupPage page);
	}
}

namespace Rg.Plugins.Popup.Services
{
	public static class PopupNavigation
	{
		static readonly List<PopupPage> pila = new List<PopupPage>();
		static Application app;

		public static IReadOnlyList<PopupPage> PopupStack => Pila();

		static List<PopupPage> Pila()
		{
			if (app != Application.Current)
			{
				app = Application.Current;
				pila.Clear();
			}
			return pila;
		}

		public static async Task PushAsync(PopupPage page, bool animate = true)
		{
			Pila().Add(page);
			page.Parent = Application.Current;
			if (page.Animation != null)
				page.Animation.Preparing(page.Content, page);
			page.SendAppearing();
			if (page.Animation != null)
				await page.Animation.Appearing(page.Content, page);
		}

		public static async Task PopAsync(bool animate = true)
		{
			if (Pila().Count > 0)
				await Rimuovi(pila[pila.Count - 1]);
		}

		public static async Task PopAllAsync(bool animate = true)
		{
			while (Pila().Count > 0)
				await Rimuovi(pila[pila.Count - 1]);
		}

		static async Task Rimuovi(PopupPage page)
		{
			pila.Remove(page);
			if (page.Animation != null)
				await page.Animation.Disappearing(page.Content, page);
			page.SendDisappearing();
			if (page.Animation != null)
				page.Animation.Disposing(page.Content, page);
		}
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
		{
			return PopupNavigation.PushAsync(page, animate);
		}

		public static Task PopPopupAsync(this INavigation sender, bool animate = true)
		{
			return PopupNavigation.PopAsync(animate);
		}

		public static Task PopAllPopupAsync(this INavigation sender, bool animate = true)
		{
			return PopupNavigation.PopAllAsync(animate);
		}
	}
}
