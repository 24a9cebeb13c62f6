// Stand-in for Xamarin.Forms (not the real library): visual elements and controls; nothing is measured or drawn, events fire as on a phone.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class VisualElement : Element
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);

		public bool IsVisible
		{
			get { return (bool)GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}

		/// <summary>
		/// These are plain properties with no BindableProperty, so they cannot be bound here,
		/// unlike Xamarin.Forms.
		/// </summary>
		public bool IsEnabled { get; set; } = true;
		public double Opacity { get; set; } = 1;
		public double TranslationY { get; set; }
		public Color BackgroundColor { get; set; }
		public double HeightRequest { get; set; } = -1;
		public double WidthRequest { get; set; } = -1;
		/// <summary>
		/// Always -1 here since nothing is laid out; in Xamarin.Forms these report the rendered
		/// size after layout.
		/// </summary>
		public double Width => -1;
		public double Height => -1;

		public void Unfocus()
		{
		}
	}

	public class View : VisualElement
	{
		public View()
		{
			var gestures = new ObservableCollection<IGestureRecognizer>();
			gestures.CollectionChanged += (s, e) =>
			{
				foreach (var item in e.NewItems?.OfType<Element>() ?? Enumerable.Empty<Element>())
					Adopt(item);
			};
			GestureRecognizers = gestures;
		}

		public IList<IGestureRecognizer> GestureRecognizers { get; }
		public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
		public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
		public Thickness Margin { get; set; }

		internal override IEnumerable<Element> LogicalChildren => GestureRecognizers.OfType<Element>();
	}

	public interface IGestureRecognizer
	{
	}

	public class GestureRecognizer : Element, IGestureRecognizer
	{
	}

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public event EventHandler Tapped;
		public ICommand Command { get; set; }
		public int NumberOfTapsRequired { get; set; } = 1;

		public void SendTapped(View sender)
		{
			if (Command != null && Command.CanExecute(null))
				Command.Execute(null);
			Tapped?.Invoke(sender, EventArgs.Empty);
		}
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public FormattedString FormattedText { get; set; }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public Font Font { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }
		public TextAlignment VerticalTextAlignment { get; set; }
		public LineBreakMode LineBreakMode { get; set; }
	}

	public class FormattedString
	{
		public IList<Span> Spans { get; } = new List<Span>();
	}

	public class Span
	{
		public string Text { get; set; }
		public Color ForegroundColor { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
	}

	public class Button : View
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public int BorderRadius { get; set; }
		public ICommand Command { get; set; }
		public event EventHandler Clicked;

		public void SendClicked()
		{
			if (!IsEnabled)
				return;
			if (Command != null && Command.CanExecute(null))
				Command.Execute(null);
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	public class Entry : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Entry),
			propertyChanged: (b, o, n) => ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public string Placeholder { get; set; }
		public Color PlaceholderColor { get; set; }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
		public bool IsPassword { get; set; }
		public Keyboard Keyboard { get; set; }
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler Completed;

		public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
	}

	public class SearchBar : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(SearchBar),
			propertyChanged: (b, o, n) => ((SearchBar)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public string Placeholder { get; set; }
		public string FontFamily { get; set; }
		public Color CancelButtonColor { get; set; }
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler SearchButtonPressed;

		public void OnSearchButtonPressed() => SearchButtonPressed?.Invoke(this, EventArgs.Empty);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string oldTextValue, string newTextValue)
		{
			OldTextValue = oldTextValue;
			NewTextValue = newTextValue;
		}

		public string OldTextValue { get; }
		public string NewTextValue { get; }
	}

	public class Switch : View
	{
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch),
			propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

		public bool IsToggled
		{
			get { return (bool)GetValue(IsToggledProperty); }
			set { SetValue(IsToggledProperty, value); }
		}

		public event EventHandler<ToggledEventArgs> Toggled;
	}

	public class ToggledEventArgs : EventArgs
	{
		public ToggledEventArgs(bool value)
		{
			Value = value;
		}

		public bool Value { get; }
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image));

		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public Aspect Aspect { get; set; }
	}

	public abstract class ImageSource
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };

		public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

		public static implicit operator ImageSource(string source)
			=> source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public string File { get; set; }

		public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
	}

	public sealed class UriImageSource : ImageSource
	{
		public Uri Uri { get; set; }
	}

	public class ActivityIndicator : View
	{
		public bool IsRunning { get; set; }
		public Color Color { get; set; }
	}

	public class MenuItem : Element
	{
		public string Text { get; set; }
		public FileImageSource Icon { get; set; }
		public ICommand Command { get; set; }
		public event EventHandler Clicked;

		public void Activate()
		{
			if (Command != null && Command.CanExecute(null))
				Command.Execute(null);
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ToolbarItem : MenuItem
	{
		public ToolbarItemOrder Order { get; set; }
	}

	public class Command : ICommand
	{
		readonly Action execute;

		public Command(Action execute)
		{
			this.execute = execute;
		}

		/// <summary>
		/// Handlers are dropped, and there is no canExecute overload or ChangeCanExecute, unlike
		/// Xamarin.Forms; CanExecute is always true.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => execute();
	}

	[Flags]
	public enum KeyboardFlags { CapitalizeSentence = 1 }

	public class Keyboard
	{
		public static Keyboard Email { get; } = new Keyboard();
		public static Keyboard Numeric { get; } = new Keyboard();
		public static Keyboard Text { get; } = new Keyboard();

		public static Keyboard Create(KeyboardFlags flags) => new Keyboard();
	}

	public static class ViewExtensions
	{
		/// <summary>
		/// Sets Opacity at once, ignores length and returns true, where Xamarin.Forms animates over
		/// length and uses true to mean the animation was cancelled.
		/// </summary>
		public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250)
		{
			view.Opacity = opacity;
			return Task.FromResult(true);
		}

		/// <summary>
		/// x is ignored and TranslationY jumps at once; Xamarin.Forms animates both TranslationX
		/// and TranslationY over length.
		/// </summary>
		public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250)
		{
			view.TranslationY = y;
			return Task.FromResult(true);
		}
	}
}
