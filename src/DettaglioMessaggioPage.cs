/*
 * Shows one message: its association, title, date and HTML text. The constructor shows the item it
 * was given right away; the first time the page appears, the full detail is fetched by ID and
 * shown. A null result leaves the first content in place.
 */
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
	public class DettaglioMessaggioPage : ContentPage
	{
		MessaggiDetailItem messaggio;
		Label associazioneLabel;
		Label titleLabel;
		Label dateLabel;
		HtmlLabel textLabel;
		/// <summary>
		/// Makes sure the fetch runs once, even if the page appears again after going back to it.
		/// </summary>
		bool firstLaunch = true;

		public DettaglioMessaggioPage(MessaggiDetailItem item)
		{
			Title = "Messaggio";
			BackgroundColor = Color.White;
			messaggio = item;

			associazioneLabel = new Label
			{
				FontSize = 13,
				TextColor = Color.FromRgb(212, 160, 69),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			titleLabel = new Label
			{
				FontSize = 22,
				TextColor = Color.FromRgb(0, 59, 70),
				FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
			};
			dateLabel = new Label
			{
				FontSize = 12,
				TextColor = Color.FromRgb(136, 136, 136),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};
			textLabel = new HtmlLabel
			{
				FontSize = 16,
				TextColor = Color.FromRgb(0, 59, 70),
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
			};

			Content = new ScrollView
			{
				Content = new StackLayout
				{
					Padding = new Thickness(30, 30, 30, 30),
					Spacing = 12,
					Children = { associazioneLabel, titleLabel, dateLabel, textLabel }
				}
			};
			mostra();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (firstLaunch)
			{
				firstLaunch = false;
				loadMessaggio();
			}
		}

		async void loadMessaggio()
		{
			// The fetch is by the ID of the item passed in, and a result replaces that item for
			// any later mostra call.
			var dettaglio = await Services.readMessaggioDetail(messaggio.ID);
			if (dettaglio != null)
			{
				messaggio = dettaglio;
				mostra();
			}
		}

		void mostra()
		{
			associazioneLabel.Text = messaggio.AssociazioneName;
			titleLabel.Text = messaggio.Title;
			dateLabel.Text = messaggio.Date;
			textLabel.Text = messaggio.Text;
		}
	}
}
