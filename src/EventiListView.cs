/*
 * Builds a Xamarin.Forms list of events whose rows are EventiCell views made from a DataTemplate.
 * EventiListView uses the caller's observable collection as its ItemsSource. It stripes rows by
 * index. On a sort or filter request it shows the refresh indicator, fetches a new list from
 * Services.readEventiList, refills that same collection in place and hides the indicator. Each
 * EventiCell builds its layout once. Most of its labels bind to item properties, but the image
 * URL, distance and sub-event line are set in code each time the cell gets a new item, after the
 * base URL has been awaited.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
    public class EventiListView : ListView
    {
        /// <summary>
        /// Same instance the caller passed in. loadEventi changes it in place instead of replacing
        /// ItemsSource, so the collection's change notifications update the list and the caller's
        /// reference stays current.
        /// </summary>
        ObservableCollection<EventiListItem> data;
        public EventiListView(ListViewCachingStrategy strategy,ObservableCollection<EventiListItem> _data) : base(strategy)
        {
            data = _data;
            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            SeparatorVisibility = SeparatorVisibility.None;
            RowHeight = 100;
            ItemTemplate = new DataTemplate(typeof(EventiCell));
        }

        /// <summary>
        /// Runs after the base setup for each row index, so the stripe follows the row's position.
        /// Even rows (0, 2, …) get white with "event_list_mask"; odd rows get light grey with the
        /// alternate mask.
        /// </summary>
        protected override void SetupContent(Cell pContent, int pIndex)
        {
            base.SetupContent(pContent, pIndex);

            // Cells of any other type get no striping.
            var cell = pContent as EventiCell;
            if (cell != null)
            {
                cell.View.BackgroundColor = (pIndex % 2 == 0) ? Color.White : Color.FromRgb(240, 242, 243);
                cell.eventoImageMask.Source = pIndex % 2 == 0 ? "event_list_mask" : "event_list_mask_alternate";
            }
        }
        /// <summary>
        /// As an async void method it cannot be awaited by callers. The refresh indicator stays on
        /// until loadEventi has finished.
        /// </summary>
        public async void OrdinaEFiltra(string assoId,string ordina, string filtra)
        {
            BeginRefresh();
            await loadEventi(assoId, ordina, filtra);
            EndRefresh();
        }

        /// <summary>
        /// The parameter named categorie receives the caller's filtra value. It is forwarded in
        /// readEventiList's own argument order (ordina, categorie, assoId), which differs from this
        /// method's order.
        /// </summary>
        async Task loadEventi(string assoId, string ordina, string categorie)
        {
            var response = await Services.readEventiList(ordina, categorie, assoId);
            // A null response or a null events list leaves the current items on screen. A non-null
            // but empty list clears the collection, so the list shows no rows.
            if (response != null)
            {
                if (response.events != null)
                {
                    // Clearing and then adding one item at a time raises a reset followed by one
                    // add notification per event.
                    data.Clear();
                    foreach (var evento in response.events)
                    {
                        data.Add(evento);
                    }
                }
            }
        }
    }

    public class EventiCell : ViewCell
    {
        /// <summary>
        /// Refetched on every binding-context change and read when building the image URL.
        /// </summary>
        string baseUrl;
        /// <summary>
        /// These are public fields so that EventiListView.SetupContent can change the mask, and
        /// OnBindingContextChanged can set values that have no binding.
        /// </summary>
        public Image eventoImageMask;
        public Image eventoImage;
        public Label dotLabel;
        public Label eventoChildren;
        public Image checkImage;
        public Label eventoDistance;
        /// <summary>
        /// Runs whenever the cell receives an item, including when a recycled cell is given a new
        /// one. The base URL is awaited before anything else. base.OnBindingContextChanged is
        /// called on both the null path and the normal path.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
          

            await getBaseUrl();
            var evento = (EventiListItem)BindingContext;
            if(evento == null)
            {
                base.OnBindingContextChanged();
                return;
            }
            // For example, a base URL "base" and Image "a.jpg" give "base/a.jpg?w=128&h=142&f=0".
            eventoImage.Source = baseUrl + "/" + evento.Image + "?w=128&h=142&f=0";

            // A null, empty or whitespace-only Distance shows "Distanza n.d.". Otherwise only the
            // text before the first comma is kept, so "12,5" gives "12 km" and "7" gives "7 km".
            if(evento.Distance != null && evento.Distance.Trim().Length > 0)
            {
                eventoDistance.Text = String.Format("{0} km", evento.Distance.Split(',')[0]);
            }
            else
            {
                eventoDistance.Text = "Distanza n.d.";
            }
         

            // The child count takes priority over MainEventTitle. ChildrenNumber 3 shows "3
            // sottoeventi" in the medium font; with no children but a parent title, that title
            // shows in italic; otherwise the dot and label are hidden. Each branch sets IsVisible
            // explicitly because a reused cell may still carry the previous item's state.
            if (evento.ChildrenNumber > 0)
            {
                dotLabel.IsVisible = true;
                eventoChildren.IsVisible = true;
                eventoChildren.Text = evento.ChildrenNumber + " sottoeventi";
                // OnPlatform takes the iOS, Android and Windows Phone values in that order.
                // Android uses the "file#family" form, and null leaves the default font.
                eventoChildren.FontFamily = Device.OnPlatform<string>("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null);
            }
            else if(evento.MainEventTitle != null)
            {
                dotLabel.IsVisible = true;
                eventoChildren.IsVisible = true;
                eventoChildren.Text = evento.MainEventTitle;
                eventoChildren.FontFamily = Device.OnPlatform<string>("Rubik-Italic", "Rubik-Italic.ttf#Rubik-Italic", null);
                
            }
            else
            {
                dotLabel.IsVisible = false;
                eventoChildren.IsVisible = false;
            }

            base.OnBindingContextChanged();
        }

        public EventiCell():base()
        {
            // The mask has no size of its own; its layout bounds below stretch it over the whole
            // image area.
            eventoImageMask = new Image
            {
                Aspect = Aspect.AspectFill
            };
            eventoImage = new Image
            {
                HeightRequest = 65,
                WidthRequest = 60,
                Aspect = Aspect.AspectFill
            };

            var eventImageLayout = new AbsoluteLayout
            {
                HeightRequest = 71,
                WidthRequest = 64,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            checkImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "eventscheckyes"
            };
            // The check badge is shown only while the item's Subscribed value is true.
            checkImage.SetBinding(Image.IsVisibleProperty, "Subscribed");
    

            // The All flags make these bounds proportional, so the mask covers the full 64×71
            // area.
            AbsoluteLayout.SetLayoutBounds(eventoImageMask, new Rectangle(.5, .5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(eventoImageMask, AbsoluteLayoutFlags.All);

            // With position-only proportional flags, (1, 0) places a fixed 24×24 badge in the
            // top-right corner.
            AbsoluteLayout.SetLayoutBounds(checkImage, new Rectangle(1, 0, 24, 24));
            AbsoluteLayout.SetLayoutFlags(checkImage, AbsoluteLayoutFlags.PositionProportional);

            // The event image is centred at a fixed 60×65 size, slightly inside the mask's area.
            AbsoluteLayout.SetLayoutBounds(eventoImage, new Rectangle(.5, .5, 60, 65));
            AbsoluteLayout.SetLayoutFlags(eventoImage, AbsoluteLayoutFlags.PositionProportional);

            // The order of adding sets the stacking: the photo is at the bottom, the mask is drawn
            // over it, and the check badge is on top.
            eventImageLayout.Children.Add(eventoImage);
            eventImageLayout.Children.Add(eventoImageMask);
            eventImageLayout.Children.Add(checkImage);

            // There are seven equal star columns used as spans. Rows 0 and 2 split the leftover
            // height equally, and row 1 sizes to the title; the 100 is ignored for Auto.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 0, 0, 0),
                RowSpacing = 8,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength (100, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (100, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength (100, GridUnitType.Star)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star)}
                }
            };

            var eventoDate = new Label
            {
                FontSize = 13,
                TextColor = Color.FromRgb(0, 59, 70),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
        };
            eventoDate.SetBinding(Label.TextProperty,"Date");

            var clockImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "ic_clock",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var eventoHour = new Label
            {
                FontSize = 13,
                TextColor = Color.FromRgba(0, 59, 70, 128),
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            eventoHour.SetBinding(Label.TextProperty,"Hour");


            var hourLayout = new StackLayout()
            {
                Spacing = 2,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { clockImage, eventoHour }
            };

            // The arguments are left, right, top and bottom, with right and bottom exclusive. The
            // date spans columns 0–4 and the hour spans columns 5–6 of row 0.
            grid.Children.Add(eventoDate, 0, 5, 0, 1);
            grid.Children.Add(hourLayout, 5, 7, 0, 1);

            var eventoTitle = new Label
            {
                FontSize = 16,
                TextColor = Color.FromRgb(0, 59, 70),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = Device.OnPlatform<string>("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
            };
            eventoTitle.SetBinding(Label.TextProperty,"Title");

            var arrowImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "ic_arrow",
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // The title takes columns 0–5 and the arrow takes the last column.
            grid.Children.Add(eventoTitle, 0, 6, 1, 2);
            grid.Children.Add(arrowImage, 6, 7, 1, 2);

            eventoDistance = new Label
            {
                FontSize = 13,
                TextColor = Color.FromRgb(201,144,54),
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            dotLabel = new Label
            {
                FontSize = 13,
                TextColor = Color.FromRgb(0,59,70),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                Text = "•"
            };

            eventoChildren = new Label
            {
                FontSize = 13,
                TextColor = Color.FromRgb(0, 59, 70),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Fill
            };

            var subEventCount = new StackLayout()
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                Children = { dotLabel, eventoChildren }
            };

            // The distance takes columns 0–1 and the sub-event line takes columns 2–6 of the
            // bottom row.
            grid.Children.Add(eventoDistance, 0, 2, 2, 3);
            grid.Children.Add(subEventCount, 2, 7, 2, 3);

            var stack = new StackLayout()
            {
                Spacing = 0,
                Padding = new Thickness(16, 16, 16, 16),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    eventImageLayout,
                    grid
                }
            };

            View = stack;
        }

        /// <summary>
        /// Stores the result in the field so the image URL built after the await can use it.
        /// </summary>
        async Task getBaseUrl()
        {
            baseUrl = await Services.getBaseUrl();
        }
    }    
}
