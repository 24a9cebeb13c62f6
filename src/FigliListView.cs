/*
 * Lists family members bound to a caller-supplied collection. The public data field is the same
 * instance as ItemsSource, so cells change the list by editing it.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Associazioni_PCL;

namespace Associazioni
{
	public class FigliListView : ListView
	{
		public ObservableCollection<FigliListItem> data;
		public FigliListView(ListViewCachingStrategy strategy, ObservableCollection<FigliListItem> _data) : base(strategy)
		{
			data = _data;
			ItemsSource = data;
			VerticalOptions = LayoutOptions.FillAndExpand;
			RowHeight = 74;

			ItemTemplate = new DataTemplate(typeof(FigliCell));

		}
	}
}
