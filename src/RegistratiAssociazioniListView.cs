/*
 * Shows a caller-supplied observable collection of AssociazioniListItem as rows built by
 * RegistratiAssociazioniCell, with separators hidden and rows allowed to vary in height; the
 * caller chooses the caching strategy.
 */
using Xamarin.Forms;

using System.Collections.ObjectModel;
using Associazioni_PCL;

namespace Associazioni
{
	public class RegistratiAssociazioniListView : ListView
	{
        ObservableCollection<AssociazioniListItem> data;

        public RegistratiAssociazioniListView(ListViewCachingStrategy strategy, ObservableCollection<AssociazioniListItem> _data) : base(strategy)
		{

            data = _data;

			ItemsSource = data;

			VerticalOptions = LayoutOptions.FillAndExpand;

			RowHeight = 250;
            HasUnevenRows = true;

			SeparatorColor = Color.Transparent;

			SeparatorVisibility = SeparatorVisibility.None;

			ItemTemplate = new DataTemplate(typeof(RegistratiAssociazioniCell));
		}
	}
}
