/*
 * Lists the events the user will attend, with their count in the title. The page passes itself to
 * each event's detail page. updateEventi replaces the list and the title from a
 * PartecipazioneEventoResponse.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Associazioni_PCL;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace Associazioni
{
    public class ProfiloEventiPage : ContentPage, IGestisciEventi
	{
		ObservableCollection<EventiListItem> listData;
		EventiListView list;

		public ProfiloEventiPage(List<EventiListItem> data)
		{
			listData = new ObservableCollection<EventiListItem>();

			foreach (EventiListItem item in data)
			{
				listData.Add(item);
			}

			list = new EventiListView(ListViewCachingStrategy.RecycleElement, listData);
			list.ItemSelected += EventiCell_Tapped;

			if (listData.Count == 0)
			{
				Title = "Nessun evento";
			}
			else
			{
				Title = "Parteciperai a " + listData.Count.ToString() + " eventi";

			}



			Content = new StackLayout
			{
				Children = { list }

			};
		}

		void EventiCell_Tapped(object sender, SelectedItemChangedEventArgs e)
		{
			if (list.SelectedItem != null)
			{
				// true.ToString() passes the string "True".
				var dettaglioEvento = new DettaglioEvento((list.SelectedItem as EventiListItem).ID, true.ToString(), this);
				dettaglioEvento.Disappearing += (s, er) =>
				{
					OnAppearing();
				};
				Navigation.PushAsync(dettaglioEvento, App.needAnimation());
			}
			list.SelectedItem = null;
		}
        public void updateEventi(PartecipazioneEventoResponse response)
        {
			// A response with null events leaves the list and title unchanged; an empty list sets
			// the title to "Nessun evento".
			if (response.events != null)
			{
				if (response.events.Count == 0)
				{
					Title = "Nessun evento";
				}
				else
				{
					Title = "Parteciperai a " + response.events.Count.ToString() + " eventi";

				}
				// The collection is cleared and refilled in place so the ListView, bound to this
				// same instance, redraws.
				listData.Clear();
				foreach (EventiListItem item in response.events)
				{
					listData.Add(item);
				}
			}
		}
		void Page_Disappearing(object s, EventArgs er)
		{
			OnAppearing();
		}
	}
}
