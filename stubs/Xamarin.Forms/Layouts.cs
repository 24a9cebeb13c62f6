// Stand-in for Xamarin.Forms (not the real library): layouts keep their children in order; positions and constraints are only stored.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
	public class ElementList<T> : Collection<T> where T : Element
	{
		readonly Element owner;

		internal ElementList(Element owner)
		{
			this.owner = owner;
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			owner.Adopt(item);
		}

		protected override void SetItem(int index, T item)
		{
			this[index].Parent = null;
			base.SetItem(index, item);
			owner.Adopt(item);
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (var item in this)
				item.Parent = null;
			base.ClearItems();
		}
	}

	public abstract class Layout : View
	{
		public Thickness Padding { get; set; }
	}

	public abstract class Layout<T> : Layout where T : View
	{
		protected Layout()
		{
			Children = new ElementList<T>(this);
		}

		public IList<T> Children { get; protected set; }

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);
	}

	public class StackLayout : Layout<View>
	{
		public StackOrientation Orientation { get; set; }
		public double Spacing { get; set; } = 6;
	}

	public class AbsoluteLayout : Layout<View>
	{
		static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), null);
		static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), null);

		public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

		public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
	}

	public class RelativeLayout : Layout<View>
	{
		static readonly BindableProperty ConstraintsProperty = BindableProperty.CreateAttached("Constraints", typeof(Constraint[]), typeof(RelativeLayout), null);

		public RelativeLayout()
		{
			Children = new RelativeElementList(this);
		}

		public new RelativeElementList Children
		{
			get { return (RelativeElementList)base.Children; }
			private set { base.Children = value; }
		}

		public class RelativeElementList : ElementList<View>
		{
			internal RelativeElementList(Element owner) : base(owner)
			{
			}

			public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
			{
				view.SetValue(ConstraintsProperty, new[] { xConstraint, yConstraint, widthConstraint, heightConstraint });
				base.Add(view);
			}
		}
	}

	public class Grid : Layout<View>
	{
		static readonly BindableProperty CellProperty = BindableProperty.CreateAttached("Cell", typeof(int[]), typeof(Grid), null);

		public Grid()
		{
			Children = new GridElementList(this);
		}

		public new GridElementList Children
		{
			get { return (GridElementList)base.Children; }
			private set { base.Children = value; }
		}

		public List<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();
		public List<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();
		public double RowSpacing { get; set; } = 6;

		public class GridElementList : ElementList<View>
		{
			internal GridElementList(Element owner) : base(owner)
			{
			}

			/// <summary>
			/// Unlike Xamarin.Forms, which throws ArgumentOutOfRangeException when left or top is
			/// negative or when right is not greater than left (or bottom than top), this stub
			/// stores the four numbers with no check.
			/// </summary>
			public void Add(View view, int left, int right, int top, int bottom)
			{
				view.SetValue(CellProperty, new[] { left, right, top, bottom });
				base.Add(view);
			}
		}
	}

	public class ContentView : Layout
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

	public class ScrollView : Layout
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

		/// <summary>
		/// This is fixed at 0 here, whereas in Xamarin.Forms it follows the current vertical scroll
		/// position.
		/// </summary>
		public double ScrollY => 0;

		/// <summary>
		/// Handlers are discarded, so Scrolled never fires in this stub; in Xamarin.Forms it is
		/// raised as the content scrolls.
		/// </summary>
		public event EventHandler<ScrolledEventArgs> Scrolled
		{
			add { }
			remove { }
		}

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(content);
	}

	public class ScrolledEventArgs : EventArgs
	{
	}
}
