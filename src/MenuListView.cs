using System.Collections.Generic;
using Xamarin.Forms;

namespace Associazioni
{
    public class MenuListView : ListView
    {
        public MenuListView()
        {
            List<MenuItem> data = new MenuListData();

            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            SeparatorVisibility = SeparatorVisibility.None;

            // define a cell template.
            var cell = new DataTemplate(typeof(MenuCell));

            ItemTemplate = cell;
        }
    }
}
