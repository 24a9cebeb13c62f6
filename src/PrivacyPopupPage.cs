/*
 * Shows one of two privacy notices in a scrolling page: the bank's when informativaBanca is true
 * and the associations' otherwise, with a CHIUDI button that closes it.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Associazioni
{
	public class PrivacyPopupPage : PopupPage
	{
		public PrivacyPopupPage(bool informativaBanca)
		{
			Title = "INFORMATIVA PRIVACY";
			BackgroundColor = Color.White;

			// Both texts hold <br/> breaks and HTML entities such as &egrave;, which is why they
			// go into an HtmlLabel below.
			var testo = informativaBanca
				? "Informativa ai sensi dell'art. 13 del Regolamento UE 2016/679.<br/>" +
				  "A. Titolare del trattamento dei dati &egrave; la Banca Esempio Valverde.<br/>" +
				  "B1. I dati personali sono trattati per la registrazione e l'uso dell'app: il consenso &egrave; necessario per usarla.<br/>" +
				  "B2. Con il consenso facoltativo, i dati sono trattati per finalit&agrave; promozionali e di marketing diretto.<br/>" +
				  "C. I dati sono conservati per il tempo necessario alle finalit&agrave; indicate; puoi chiederne in ogni momento l'accesso, la rettifica o la cancellazione."
				: "Informativa delle Associazioni.<br/>" +
				  "Le Associazioni a cui ti iscrivi o che segui trattano i tuoi dati personali e quelli dei componenti della tua famiglia " +
				  "per gestire l'iscrizione, inviarti comunicazioni e organizzare gli eventi a cui partecipi.<br/>" +
				  "Ogni Associazione &egrave; titolare dei dati che tratta: puoi chiederle in ogni momento l'accesso, la rettifica o la cancellazione.";

			var chiudiButton = new Button
			{
				BackgroundColor = Color.FromRgb(255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "CHIUDI",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				BorderRadius = 23,
				FontSize = 12
			};
			chiudiButton.Clicked += (sender, e) =>
			{
				// Closes through the modal stack, so the page must have been opened with
				// PushModalAsync for this to close it; the returned task is not awaited.
				Navigation.PopModalAsync(App.needAnimation());
			};

			// The ScrollView lets the text scroll when it is taller than the screen.
			Content = new ScrollView
			{
				Content = new StackLayout
				{
					Padding = new Thickness(32, 32, 32, 32),
					Spacing = 24,
					Children =
					{
						new HtmlLabel
						{
							FontSize = 14,
							TextColor = Color.FromRgb(0, 59, 70),
							FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
							Text = testo
						},
						chiudiButton
					}
				}
			};
		}
	}
}
