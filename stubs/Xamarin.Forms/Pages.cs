// Stand-in for Xamarin.Forms (not the real library): pages, navigation and the application, with the appearing/disappearing calls a phone makes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class Page : VisualElement
	{
		bool appeared;

		public Page()
		{
			ToolbarItems = new ElementList<ToolbarItem>(this);
			Navigation = new PageNavigation(this);
		}

		public string Title { get; set; }
		public FileImageSource Icon { get; set; }
		public IList<ToolbarItem> ToolbarItems { get; }
		public INavigation Navigation { get; }
		public event EventHandler Appearing;
		public event EventHandler Disappearing;

		internal bool HasAppeared => appeared;

		internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

		internal override IEnumerable<Element> LogicalChildren => ToolbarItems;

		/// <summary>
		/// No dialog is shown here. The alert is queued in PlatformHost, and the task completes
		/// only after Alert.Answer is called. Xamarin.Forms instead shows a native dialog and
		/// completes when the user taps a button.
		/// </summary>
		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => PlatformHost.ShowAlert(title, message, accept, cancel);

		public Task DisplayAlert(string title, string message, string cancel) => PlatformHost.ShowAlert(title, message, null, cancel);

		public void SendAppearing()
		{
			if (appeared)
				return;
			appeared = true;
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
			foreach (var child in ShownChildren.Where(p => p != null).ToList())
				child.SendAppearing();
		}

		public void SendDisappearing()
		{
			if (!appeared)
				return;
			appeared = false;
			foreach (var child in ShownChildren.Where(p => p != null).ToList())
				child.SendDisappearing();
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
		}

		public bool SendBackButtonPressed() => OnBackButtonPressed();

		protected virtual void OnAppearing()
		{
		}

		protected virtual void OnDisappearing()
		{
		}

		protected virtual bool OnBackButtonPressed()
		{
			var app = Parent as Application;
			if (app == null || !app.Modals.Contains(this))
				return false;
			app.PopModal();
			return true;
		}
	}

	public class ContentPage : Page
	{
		View content;

		public View Content
		{
			get { return content; }
			set
			{
				if (content != null)
					content.Parent = null;
				content = value;
				Adopt(value);
			}
		}

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(content);
	}

	public class NavigationPage : Page
	{
		static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
		readonly List<Page> stack = new List<Page>();

		public NavigationPage(Page root)
		{
			stack.Add(root);
			Adopt(root);
		}

		public Page CurrentPage => stack.LastOrDefault();

		internal override IEnumerable<Page> ShownChildren => stack.Skip(stack.Count - 1);

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(stack);

		public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);

		/// <summary>
		/// The animated flag is ignored, and the task returned is already complete. In
		/// Xamarin.Forms the task completes only when the platform has finished the push.
		/// </summary>
		public Task PushAsync(Page page, bool animated = true)
		{
			var old = CurrentPage;
			stack.Add(page);
			Adopt(page);
			if (HasAppeared)
			{
				old?.SendDisappearing();
				page.SendAppearing();
			}
			return Task.CompletedTask;
		}

		public Task<Page> PopAsync(bool animated = true)
		{
			if (stack.Count <= 1)
				return Task.FromResult<Page>(null);
			var top = CurrentPage;
			stack.RemoveAt(stack.Count - 1);
			ShowTopAfter(top);
			return Task.FromResult(top);
		}

		public Task PopToRootAsync(bool animated = true)
		{
			if (stack.Count <= 1)
				return Task.CompletedTask;
			var top = CurrentPage;
			stack.RemoveRange(1, stack.Count - 1);
			ShowTopAfter(top);
			return Task.CompletedTask;
		}

		void ShowTopAfter(Page removed)
		{
			if (!HasAppeared)
				return;
			removed.SendDisappearing();
			CurrentPage.SendAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
				return true;
			if (stack.Count > 1)
			{
				PopAsync();
				return true;
			}
			return base.OnBackButtonPressed();
		}
	}

	public abstract class MultiPage<T> : Page where T : Page
	{
		T current;

		protected MultiPage()
		{
			var children = new ObservableCollection<T>();
			children.CollectionChanged += (s, e) =>
			{
				foreach (var page in e.NewItems?.Cast<T>() ?? Enumerable.Empty<T>())
					Adopt(page);
				if (current == null || !children.Contains(current))
					CurrentPage = children.FirstOrDefault();
			};
			Children = children;
		}

		public IList<T> Children { get; }

		public T CurrentPage
		{
			get { return current; }
			set
			{
				if (current == value)
					return;
				var old = current;
				current = value;
				if (HasAppeared)
				{
					old?.SendDisappearing();
					value?.SendAppearing();
				}
			}
		}

		internal override IEnumerable<Page> ShownChildren => new Page[] { current };

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);

		protected override bool OnBackButtonPressed()
		{
			if (current != null && current.SendBackButtonPressed())
				return true;
			return base.OnBackButtonPressed();
		}
	}

	public class TabbedPage : MultiPage<Page>
	{
	}

	public class MasterDetailPage : Page
	{
		Page master, detail;

		public Page Master
		{
			get { return master; }
			set { master = Replace(master, value); }
		}

		public Page Detail
		{
			get { return detail; }
			set { detail = Replace(detail, value); }
		}

		public bool IsPresented { get; set; }

		internal override IEnumerable<Page> ShownChildren => new[] { master, detail };

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(ShownChildren);

		Page Replace(Page old, Page page)
		{
			Adopt(page);
			if (HasAppeared)
			{
				old?.SendDisappearing();
				page?.SendAppearing();
			}
			return page;
		}

		protected override bool OnBackButtonPressed()
		{
			if (IsPresented)
			{
				IsPresented = false;
				return true;
			}
			if (detail != null && detail.SendBackButtonPressed())
				return true;
			return base.OnBackButtonPressed();
		}
	}

	public interface INavigation
	{
		IReadOnlyList<Page> ModalStack { get; }
		Task PushAsync(Page page, bool animated);
		Task<Page> PopAsync();
		Task<Page> PopAsync(bool animated);
		Task PopToRootAsync();
		Task PushModalAsync(Page page);
		Task PushModalAsync(Page page, bool animated);
		Task<Page> PopModalAsync();
		Task<Page> PopModalAsync(bool animated);
	}

	sealed class PageNavigation : INavigation
	{
		readonly Page owner;

		public PageNavigation(Page owner)
		{
			this.owner = owner;
		}

		public IReadOnlyList<Page> ModalStack => Application.Current?.Modals ?? new List<Page>();

		public Task PushAsync(Page page, bool animated) => Nav().PushAsync(page);

		public Task<Page> PopAsync() => Nav().PopAsync();

		public Task<Page> PopAsync(bool animated) => Nav().PopAsync();

		public Task PopToRootAsync() => Nav().PopToRootAsync();

		public Task PushModalAsync(Page page) => Application.Current.PushModal(page);

		public Task PushModalAsync(Page page, bool animated) => Application.Current.PushModal(page);

		public Task<Page> PopModalAsync() => Application.Current.PopModal();

		public Task<Page> PopModalAsync(bool animated) => Application.Current.PopModal();

		NavigationPage Nav() => Find() ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

		/// <summary>
		/// Unlike Xamarin.Forms, where navigating from a page outside any NavigationPage throws,
		/// this stub falls back to a search. It checks each modal from the top down, then the main
		/// page. For each one it follows the last shown child, takes the deepest NavigationPage it
		/// meets, and uses the first one it finds.
		/// </summary>
		NavigationPage Find()
		{
			for (Element e = owner; e != null; e = e.Parent)
				if (e is NavigationPage own)
					return own;
			var app = Application.Current;
			if (app == null)
				return null;
			foreach (var root in app.Modals.Reverse().Append(app.MainPage))
			{
				NavigationPage found = null;
				for (var page = root; page != null; page = page.ShownChildren.LastOrDefault())
					if (page is NavigationPage nav)
						found = nav;
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public class Application : Element
	{
		readonly List<Page> modals = new List<Page>();
		Page mainPage;

		internal static readonly Dictionary<string, object> Salvate = new Dictionary<string, object>();

		public Application()
		{
			Current = this;
			Properties = new Dictionary<string, object>(Salvate);
		}

		public static Application Current { get; set; }

		public IDictionary<string, object> Properties { get; }

		internal IReadOnlyList<Page> Modals => modals;

		Page Top => modals.LastOrDefault() ?? mainPage;

		public Page MainPage
		{
			get { return mainPage; }
			set
			{
				if (mainPage == value)
					return;
				var old = Top;
				modals.Clear();
				mainPage = value;
				Adopt(value);
				old?.SendDisappearing();
				value?.SendAppearing();
			}
		}

		/// <summary>
		/// Saving only copies Properties into the static Salvate dictionary in memory. Restart
		/// keeps that dictionary and Start clears it, whereas Xamarin.Forms writes the properties
		/// to the device's storage.
		/// </summary>
		public Task SavePropertiesAsync()
		{
			Salvate.Clear();
			foreach (var p in Properties)
				Salvate[p.Key] = p.Value;
			return Task.CompletedTask;
		}

		internal Task PushModal(Page page)
		{
			var old = Top;
			modals.Add(page);
			Adopt(page);
			old?.SendDisappearing();
			page.SendAppearing();
			return Task.CompletedTask;
		}

		internal Task<Page> PopModal()
		{
			if (modals.Count == 0)
				return Task.FromResult<Page>(null);
			var top = modals[modals.Count - 1];
			modals.RemoveAt(modals.Count - 1);
			top.SendDisappearing();
			Top?.SendAppearing();
			return Task.FromResult(top);
		}

		internal override IEnumerable<Element> LogicalChildren => modals.Prepend(mainPage);
	}
}
