// Stand-in for Xamarin.Forms (not the real library): ListView with one templated cell per item, kept in step with the items source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class ListView : View
	{
		readonly List<Cell> cells = new List<Cell>();
		IEnumerable itemsSource;
		DataTemplate itemTemplate;
		object selectedItem;

		public ListView()
		{
		}

		/// <summary>
		/// The caching strategy is ignored here, and each item gets its own cell, whereas
		/// Xamarin.Forms can recycle cells under RecycleElement.
		/// </summary>
		public ListView(ListViewCachingStrategy cachingStrategy)
		{
		}

		public IEnumerable ItemsSource
		{
			get { return itemsSource; }
			set
			{
				if (itemsSource is INotifyCollectionChanged old)
					old.CollectionChanged -= OnItemsChanged;
				itemsSource = value;
				if (value is INotifyCollectionChanged observed)
					observed.CollectionChanged += OnItemsChanged;
				Rebuild();
			}
		}

		public DataTemplate ItemTemplate
		{
			get { return itemTemplate; }
			set
			{
				itemTemplate = value;
				Rebuild();
			}
		}

		public IReadOnlyList<Cell> TemplatedItems => cells;

		public object SelectedItem
		{
			get { return selectedItem; }
			set
			{
				if (Equals(selectedItem, value))
					return;
				selectedItem = value;
				ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
			}
		}

		public object Header { get; set; }
		public int RowHeight { get; set; } = -1;
		public bool HasUnevenRows { get; set; }
		public SeparatorVisibility SeparatorVisibility { get; set; }
		public Color SeparatorColor { get; set; }
		public bool IsPullToRefreshEnabled { get; set; }
		public ICommand RefreshCommand { get; set; }

		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
		public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

		/// <summary>
		/// This only runs RefreshCommand, whereas Xamarin.Forms also sets IsRefreshing to true and
		/// raises the Refreshing event.
		/// </summary>
		public void BeginRefresh() => RefreshCommand?.Execute(null);

		/// <summary>
		/// This does nothing in this stub, while in Xamarin.Forms it sets IsRefreshing back to
		/// false.
		/// </summary>
		public void EndRefresh()
		{
		}

		public void SendCellAppearing(Cell cell) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext));

		protected virtual void SetupContent(Cell content, int index)
		{
		}

		Cell Make(object item, int index)
		{
			var cell = itemTemplate != null ? (Cell)itemTemplate.CreateContent() : new TextCell { Text = item?.ToString() };
			cell.BindingContext = item;
			cell.Parent = this;
			SetupContent(cell, index);
			return cell;
		}

		void Rebuild()
		{
			cells.Clear();
			if (itemsSource != null)
				foreach (var item in itemsSource.Cast<object>().ToList())
					cells.Add(Make(item, cells.Count));
		}

		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
				for (int i = 0; i < e.NewItems.Count; i++)
					cells.Insert(e.NewStartingIndex + i, Make(e.NewItems[i], e.NewStartingIndex + i));
			else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
				cells.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
			else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewStartingIndex >= 0)
				for (int i = 0; i < e.NewItems.Count; i++)
					cells[e.NewStartingIndex + i] = Make(e.NewItems[i], e.NewStartingIndex + i);
			else
				Rebuild();
		}
	}

	public class DataTemplate
	{
		readonly Func<object> create;

		public DataTemplate(Type type)
		{
			create = () => Activator.CreateInstance(type);
		}

		public object CreateContent() => create();
	}

	public class Cell : Element
	{
		public Cell()
		{
			ContextActions = new ElementList<MenuItem>(this);
		}

		public IList<MenuItem> ContextActions { get; }

		internal override IEnumerable<Element> LogicalChildren => ContextActions;
	}

	public class ViewCell : Cell
	{
		View view;

		public View View
		{
			get { return view; }
			set
			{
				if (view != null)
					view.Parent = null;
				view = value;
				Adopt(value);
			}
		}

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(view);
	}

	public class TextCell : Cell
	{
		public string Text { get; set; }
	}

	public class SelectedItemChangedEventArgs : EventArgs
	{
		public SelectedItemChangedEventArgs(object selectedItem)
		{
			SelectedItem = selectedItem;
		}

		public object SelectedItem { get; }
	}

	public class ItemVisibilityEventArgs : EventArgs
	{
		public ItemVisibilityEventArgs(object item)
		{
			Item = item;
		}

		public object Item { get; }
	}
}
