/*
 * Shows a caller-supplied collection of EventiListItem in a ListView whose rows are
 * CercaEventiCell instances of fixed height. Each cell builds its labels once in its constructor.
 * Title and date are data-bound. The distance text and the sub-event line are set by hand in
 * OnBindingContextChanged, so a cell reused for another item gets overwritten from that item.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Associazioni_PCL;

namespace Associazioni
{
	public class CercaEventiListView : ListView
	{
		/// <summary>
		/// Same instance as ItemsSource, so changes the caller makes to the ObservableCollection
		/// are reflected in the list.
		/// </summary>
		ObservableCollection<EventiListItem> data;

		/// <summary>
		/// The caching strategy can only be chosen through the base constructor, which is why it is
		/// forwarded here.
		/// </summary>
		public CercaEventiListView(ListViewCachingStrategy strategy, ObservableCollection<EventiListItem> _data) : base(strategy)
        {
            data = _data;

			ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
			// Rows do not size to content; every cell gets 108 units, and the cell's layout is
			// centred within that height.
			RowHeight = 108; 

            // Hide row separators
            SeparatorVisibility = SeparatorVisibility.None;

            // A type-based template, so the list creates CercaEventiCell instances through the
            // parameterless constructor.
            ItemTemplate = new DataTemplate(typeof(CercaEventiCell));
		}

	}

    // Evento cell
    public class CercaEventiCell : ViewCell
    {
        public Image eventoImageMask;
        public Label dotLabel;
        public Label eventoChildren;
        public Image checkImage;
        Label distance;
        
        /// <summary>
        /// A context that is not an EventiListItem throws on the cast. A null context returns early
        /// and leaves the labels as they were.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            var evento = (EventiListItem)BindingContext;

            if (evento == null)
            {
                base.OnBindingContextChanged();
                return;
            }

			// Visibility is set in every branch because a reused cell keeps the previous item's
			// state. With ChildrenNumber 3 the line reads "3 sottoeventi". With 0 and a main event
			// title, that title is shown after the dot. With 0 and no title, the dot and the label
			// are hidden.
			if (evento.ChildrenNumber > 0)
            {  
                dotLabel.IsVisible = true;
                eventoChildren.IsVisible = true;
                eventoChildren.Text = evento.ChildrenNumber + " sottoeventi";
            }
            else
            {  
                dotLabel.IsVisible = false;
                eventoChildren.IsVisible = false;

                if (evento.MainEventTitle != null)
                {
                    dotLabel.IsVisible = true;
                    eventoChildren.IsVisible = true;

                    eventoChildren.Text = evento.MainEventTitle;
                }
            }

            if (evento.Distance != null && evento.Distance.Length > 0)
            {
                // Only the text before the first comma is kept, so "12,5" displays as "12 km".
                distance.Text = String.Format("{0} km", evento.Distance.Split(',')[0]);
            }
            else
            {
                distance.Text = "Distanza n.d.";
            }

            base.OnBindingContextChanged();
        }
        
        /// <summary>
        /// Creates the labels that OnBindingContextChanged later writes to, so they exist before
        /// any binding context arrives.
        /// </summary>
        public CercaEventiCell()
        {
            // Evento title
            var eventoTitle = new Label
            {
                FontSize = 16f,
                TextColor = Color.FromRgb(255, 192, 51), //255 192 51 #ffc033
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            eventoTitle.SetBinding(Label.TextProperty, "Title");

            // Evento date
            var eventoDate = new Label
            {
                FontSize = 13f,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            eventoDate.SetBinding(Label.TextProperty, "Date");


            distance = new Label
            {
                FontSize = 13f,
                TextColor = Color.White,
                FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
                        
			dotLabel = new Label
            {
                FontSize = 13f,
                TextColor = Color.White,
                FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                Text = "•"
            };


            eventoChildren = new Label
			{
                FontSize = 13f,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

            // Horizontal row under the date: distance, then the dot, then the sub-event or
            // main-event label.
            var distanceLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                            distance,
							dotLabel,
                    		eventoChildren,
                }
            };

			var eventoLayoutView = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 0),
				Spacing = 8,
                Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center, 
      			Children = {
                            eventoTitle,
                            eventoDate,
							distanceLayout,
                },
            };
            
            View = eventoLayoutView;
        }
    }
}
