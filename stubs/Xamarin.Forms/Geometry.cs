// Stand-in for Xamarin.Forms (not the real library): geometry and styling values; they only hold what they are given.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public struct Color
	{
		/// <summary>
		/// Components are stored as given, with no clamping to 0 to 1, which Xamarin.Forms applies.
		/// </summary>
		public Color(double r, double g, double b, double a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }

		public static readonly Color White = new Color(1, 1, 1, 1);
		public static readonly Color Black = new Color(0, 0, 0, 1);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);

		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

		/// <summary>
		/// Only the 3-, 6- and 8-digit forms are handled, and bad input throws from uint.Parse.
		/// Xamarin.Forms also reads the 4-digit form and returns Color.Default for lengths it does
		/// not know.
		/// </summary>
		public static Color FromHex(string hex)
		{
			hex = hex.TrimStart('#');
			if (hex.Length == 3)
				hex = "" + hex[0] + hex[0] + hex[1] + hex[1] + hex[2] + hex[2];
			if (hex.Length == 6)
				hex = "FF" + hex;
			var v = uint.Parse(hex, NumberStyles.HexNumber);
			return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24));
		}
	}

	public struct Thickness
	{
		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; }
		public double Top { get; }
		public double Right { get; }
		public double Bottom { get; }
	}

	public struct Rectangle
	{
		public Rectangle(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; }
		public double Y { get; }
		public double Width { get; }
		public double Height { get; }
	}

	public enum LayoutAlignment { Start, Center, End, Fill }

	public struct LayoutOptions
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment;
			Expands = expands;
		}

		public LayoutAlignment Alignment { get; }
		public bool Expands { get; }

		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
	}

	public enum GridUnitType { Star, Auto }

	public struct GridLength
	{
		public GridLength(double value, GridUnitType type)
		{
			Value = value;
			GridUnitType = type;
		}

		public double Value { get; }
		public GridUnitType GridUnitType { get; }
	}

	public class RowDefinition
	{
		public GridLength Height { get; set; }
	}

	public class ColumnDefinition
	{
		public GridLength Width { get; set; }
	}

	public sealed class Constraint
	{
		internal Func<RelativeLayout, double> Compute;

		public static Constraint Constant(double size) => new Constraint { Compute = parent => size };

		public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { Compute = measure };

		public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) => new Constraint { Compute = parent => measure(parent, view) };
	}

	public struct Font
	{
		public double FontSize { get; private set; }
		public FontAttributes FontAttributes { get; private set; }

		public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
	}

	[Flags]
	public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

	public enum TextAlignment { Start, Center }

	public enum LineBreakMode { WordWrap, TailTruncation }

	public enum Aspect { AspectFit, AspectFill, Fill }

	public enum StackOrientation { Vertical, Horizontal }

	[Flags]
	public enum AbsoluteLayoutFlags { WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, All = 15 }

	public enum SeparatorVisibility { None }

	public enum ListViewCachingStrategy { RetainElement, RecycleElement }

	public enum ToolbarItemOrder { Primary }

	public enum TargetPlatform { iOS, Android, WinPhone, Windows }
}
