/*
 * Side-menu list that takes its items from a fresh MenuListData and draws each one with MenuCell.
 * It hides separators and uses a transparent background so the page colour shows through.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Associazioni
{
    public class MenuListView : ListView
    {
        public MenuListView()
        {
            ItemsSource = new MenuListData();
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            SeparatorVisibility = SeparatorVisibility.None;

            // define a cell template.
            ItemTemplate = new DataTemplate(typeof(MenuCell));
        }
    }
}
