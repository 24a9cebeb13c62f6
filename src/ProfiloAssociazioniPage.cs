/*
 * Lists the associations the user follows, or shows a centered message when there are none. The
 * list and the message share one RelativeLayout, and only one is made visible, based on the count
 * at construction. Tapping a row opens that association's detail page.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Associazioni_PCL;

namespace Associazioni
{
   	public class ProfiloAssociazioniPage : ContentPage
	{
		ObservableCollection<AssociazioniListItem> listData;
		AssociazioniUtenteListView list;
		Label noMsg;

		public ProfiloAssociazioniPage(List<AssociazioniListItem> data)
		{
			listData = new ObservableCollection<AssociazioniListItem>();

			foreach (AssociazioniListItem item in data)
			{
				listData.Add(item);
			}

			list = new AssociazioniUtenteListView(ListViewCachingStrategy.RecycleElement, listData, false);
			list.ItemSelected += AssociazioniUtenteCell_Tapped;



			// The count in the title is fixed when the page is built and is not refreshed
			// afterwards.
			Title = "Segui " + listData.Count.ToString() + " associazioni";

			var rl = new RelativeLayout();


			StackLayout container = new StackLayout
			{
				Children = { list }

			};

			noMsg = new Label()
			{
				TextColor = Color.FromHex("#003B46"),
				Font = Font.SystemFontOfSize(18),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
			};
			noMsg.Text = "Non stai seguendo nessuna associazione.";


			// x = W/2 - (W-60)/2 = 30 and width W-60 leave a 30-unit margin on each side; with W =
			// 360, the label runs from 30 to 330. A height of 100 at y = H/2 - 50 centers it
			// vertically.
			rl.Children.Add(noMsg, Constraint.RelativeToParent((parent) =>
			{
				return parent.Width / 2 - (parent.Width - 60) / 2;
			}),
								   Constraint.RelativeToParent((parent) =>
			{
				return parent.Height / 2 - 50;
			}),
								   Constraint.RelativeToParent((parent) =>
			{
				return parent.Width - 60;
			}),
								   Constraint.RelativeToParent((parent) =>
			{
				return 100;
			}));
			
			rl.Children.Add(container,
							Constraint.Constant(0),
							Constraint.Constant(0),
                            Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}),
							Constraint.RelativeToParent((parent) =>
			{
				return parent.Height;
			}));

			// The choice is made once, at construction, from the initial item count.
			if (listData.Count > 0)
			{
				noMsg.IsVisible = false;
				container.IsVisible = true;
			}
			else
			{
				noMsg.IsVisible = true;
				container.IsVisible = false;

			}


			Content = rl;
		}

		void AssociazioniUtenteCell_Tapped(object sender, SelectedItemChangedEventArgs e)
		{
			if (list.SelectedItem != null)
			{
				var dettaglioAssociazione = new DettaglioAssociazione((list.SelectedItem as AssociazioniListItem).ID);
				dettaglioAssociazione.Disappearing += (s, er) =>
				{
					OnAppearing();
				};
				Navigation.PushAsync(dettaglioAssociazione, App.needAnimation());
			}
			// Resetting the selection lets the same row open again; the event this raises with a
			// null item does nothing.
			list.SelectedItem = null;
		}
		void Page_Disappearing(object s, EventArgs er)
		{
			OnAppearing();
		}
	}
}
