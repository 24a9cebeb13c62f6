/*
 * A list of associations bound straight to the given collection, so items added to or removed from
 * it show up in the list; each row is an AssociazioniCell at a fixed height of 186, with no
 * separators.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
    public class AssociazioniListView : ListView
    {
        ObservableCollection<AssociazioniListItem> data;

        public AssociazioniListView(ListViewCachingStrategy strategy, ObservableCollection<AssociazioniListItem> _data) : base(strategy)
        {
            data = _data;

            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            RowHeight = 186;
            SeparatorVisibility = SeparatorVisibility.None;
            ItemTemplate = new DataTemplate(typeof(AssociazioniCell));
        }
    }
}
