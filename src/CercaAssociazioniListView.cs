/*
 * Lists associations as CercaAssociazioniCell rows, each 76 units high with no separators. The
 * caller's observable collection is the items source, so adding or removing entries in it changes
 * the rows shown.
 */
using System.Collections.ObjectModel;
using Associazioni_PCL;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Associazioni
{
    public class CercaAssociazioniListView : ListView
    {
        ObservableCollection<AssociazioniListItem> data;

        public CercaAssociazioniListView(ListViewCachingStrategy strategy, ObservableCollection<AssociazioniListItem> _data) : base(strategy)
        {
            data = _data;

            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            RowHeight = 76;
            SeparatorVisibility = SeparatorVisibility.None;
            ItemTemplate = new DataTemplate(typeof(CercaAssociazioniCell));
        }

    }
}
