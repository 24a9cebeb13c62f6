/*
 * Builds a filter list as a plain stack instead of a table: each section gets a header label
 * followed by one FilterCell per item. Every cell calls the same handler with the cell as sender,
 * and the cell's BindingContext is its FilterItem. Cells read isChecked only when created, so a
 * change shows up only after ReloadData rebuilds every child from the current sections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
    public class FilterTableView : StackLayout
    {
        EventHandler handler;
        List<string> headers;
        ObservableCollection<ObservableCollection<FilterItem>> sections;

        public FilterTableView(EventHandler handler, List<string> headers, ObservableCollection<ObservableCollection<FilterItem>> sections)
        {
            this.handler = handler;
            this.headers = headers;
            this.sections = sections;
            Spacing = 0;
            VerticalOptions = LayoutOptions.FillAndExpand;
            ReloadData(false);
        }

        public void ReloadData(bool animated)
        {
            // The old children are removed first, so repeated reloads do not stack duplicates; the
            // animated argument is not used.
            Children.Clear();
            for (int i = 0; i < sections.Count; i++)
            {
                Children.Add(new Label
                {
                    Margin = new Thickness(20, 16, 20, 8),
                    FontSize = 12,
                    TextColor = Color.FromRgb(201, 144, 54),
                    FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                    Text = i < headers.Count ? headers[i] : ""
                });
                foreach (FilterItem item in sections[i])
                {
                    Children.Add(new FilterCell(item, handler));
                }
            }
        }
    }

    public class FilterCell : ContentView
    {
        public FilterCell(FilterItem item, EventHandler handler)
        {
            // The item is the binding context, so a handler can find the tapped FilterItem from
            // the sender.
            BindingContext = item;
            Padding = new Thickness(20, 12, 20, 12);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        FontSize = 14,
                        TextColor = Color.FromRgb(0, 59, 70),
                        FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                        Text = item.Text
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.End,
                        TextColor = Color.FromRgb(34, 144, 169),
                        Text = "✓",
                        IsVisible = item.isChecked
                    }
                }
            };
            var tap = new TapGestureRecognizer();
            // With a null handler, taps do nothing.
            tap.Tapped += (s, e) => handler?.Invoke(this, e);
            GestureRecognizers.Add(tap);
        }
    }
}
