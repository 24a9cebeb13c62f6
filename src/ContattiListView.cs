/*
 * Shows an observable collection of ContattiListItem through ContattiCell, so items added to or
 * removed from the passed collection appear in the list.
 */
using System.Collections.ObjectModel;
using Associazioni_PCL;
using Xamarin.Forms;

namespace Associazioni
{
    public class ContattiListView : ListView
    {
        private ObservableCollection<ContattiListItem> data;
        /// <summary>
        /// The caching strategy can only be given to ListView through its constructor, so it is
        /// passed straight to base.
        /// </summary>
        public ContattiListView(ListViewCachingStrategy strategy, ObservableCollection<ContattiListItem> _data) : base(strategy)
        {

            data = _data;

            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            // A height of 74 leaves room for the cell's 72-unit content plus its 1-unit separator.
            RowHeight = 74;

            ItemTemplate = new DataTemplate(typeof(ContattiCell));


        }

    }
}
