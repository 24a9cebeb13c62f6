/*
 * A list of messages whose rows are MessaggiCell at a fixed height of 96. Each cell fills its
 * labels when its binding context changes: association, title and date. A message counts as read
 * when Read or forceRead is set; while it is unread, the title is bold and the NUOVO marker shows.
 */
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
	public class MessaggiListView : ListView
	{
		public MessaggiListView()
		{
			VerticalOptions = LayoutOptions.FillAndExpand;
			RowHeight = 96;
			ItemTemplate = new DataTemplate(typeof(MessaggiCell));
		}
	}

	public class MessaggiCell : ViewCell
	{
		Label associazioneLabel;
		Label titleLabel;
		Label dateLabel;
		Label nuovoLabel;

		public MessaggiCell()
		{
			associazioneLabel = new Label
			{
				FontSize = 13,
				TextColor = Color.FromRgb(212, 160, 69),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			nuovoLabel = new Label
			{
				FontSize = 11,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				TextColor = Color.FromRgb(34, 144, 169),
				FontFamily = Device.OnPlatform("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null),
				Text = "NUOVO"
			};
			titleLabel = new Label
			{
				FontSize = 18,
				TextColor = Color.FromRgb(0, 59, 70),
				LineBreakMode = LineBreakMode.TailTruncation,
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			dateLabel = new Label
			{
				FontSize = 12,
				TextColor = Color.FromRgb(136, 136, 136),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			View = new StackLayout
			{
				Padding = new Thickness(20, 12, 20, 12),
				Spacing = 4,
				Children =
				{
					new StackLayout { Orientation = StackOrientation.Horizontal, Children = { associazioneLabel, nuovoLabel } },
					titleLabel,
					dateLabel
				}
			};
		}

		protected override void OnBindingContextChanged()
		{
			var messaggio = BindingContext as MessaggiDetailItem;
			// A binding context that is not a MessaggiDetailItem leaves the labels with whatever
			// text they already had.
			if (messaggio != null)
			{
				// Either flag marks the message as read; only when both are false does the cell
				// show bold and NUOVO.
				bool letto = messaggio.Read || messaggio.forceRead;
				associazioneLabel.Text = messaggio.AssociazioneName;
				titleLabel.Text = messaggio.Title;
				titleLabel.FontAttributes = letto ? FontAttributes.None : FontAttributes.Bold;
				dateLabel.Text = messaggio.Date;
				nuovoLabel.IsVisible = !letto;
			}
			base.OnBindingContextChanged();
		}
	}
}
