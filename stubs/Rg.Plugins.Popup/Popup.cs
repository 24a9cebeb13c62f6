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

		public static Task PushAsync(PopupPage page, bool animate = true)
		{
			Pila().Add(page);
			page.Parent = Application.Current;
			page.SendAppearing();
			return Task.CompletedTask;
		}

		public static Task PopAsync(bool animate = true)
		{
			// An empty stack is a no-op here, while Rg.Plugins.Popup throws when asked to pop an
			// empty stack.
			if (Pila().Count > 0)
				Rimuovi(pila[pila.Count - 1]);
			return Task.CompletedTask;
		}

		public static Task PopAllAsync(bool animate = true)
		{
			while (Pila().Count > 0)
				Rimuovi(pila[pila.Count - 1]);
			return Task.CompletedTask;
		}

		static void Rimuovi(PopupPage page)
		{
			pila.Remove(page);
			page.SendDisappearing();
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
