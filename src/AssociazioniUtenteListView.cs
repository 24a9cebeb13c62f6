/*
 * Shows a user's associations as AssociazioniUtenteCell rows over a shared ObservableCollection,
 * which the cells rewrite after their server calls. SetupContent styles each row by its index to
 * alternate colours. The fromSubscription flag switches every row between a pending look, with no
 * delete icon, and a followed look, with a check badge and a delete icon.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Associazioni_PCL;

namespace Associazioni
{
    public class AssociazioniUtenteListView : ListView
    {
        /// <summary>
        /// This field is public so cells can clear and refill it; it is the same instance as
        /// ItemsSource, so those edits appear at once.
        /// </summary>
        public ObservableCollection<AssociazioniListItem> data;

        private bool isFromSubscription;

        public AssociazioniUtenteListView(ListViewCachingStrategy strategy, ObservableCollection<AssociazioniListItem> _data, bool fromSubscription) : base(strategy)
        {
            isFromSubscription = fromSubscription;
            data = _data;

            ItemsSource = data;
            SeparatorVisibility = SeparatorVisibility.None;
            VerticalOptions = LayoutOptions.FillAndExpand;
            
            RowHeight = 170;

            // Each row is created through AssociazioniUtenteCell's parameterless constructor.
            ItemTemplate = new DataTemplate(typeof(AssociazioniUtenteCell));
        }

        protected override void SetupContent(Cell pContent, int pIndex)
        {
            base.SetupContent(pContent, pIndex);

            var cell = pContent as AssociazioniUtenteCell;

            if (cell != null)
            {
                // Even indexes get white and odd ones light grey, and the mask image switches with
                // them, so index 3 gets the grey row and event_list_mask_alternate.
                cell.View.BackgroundColor = (pIndex % 2 == 0) ? Color.White : Color.FromRgb(240, 242, 243);

                cell.associazioneImageMask.Source = (pIndex % 2 == 0) ? "event_list_mask" : "event_list_mask_alternate";

                if (isFromSubscription)
                {
                    // Only subscription mode sets FormattedText here; the other branch just
                    // recolours whatever text the cell already shows.
                    cell.topLabel.FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span
                            {
                                Text = "Iscritti: Tu,",
                                ForegroundColor = Color.FromRgb(0, 59, 70),
                                FontSize = 13
                            },
                            new Span
                            {
                                Text = " Paolo",
                                ForegroundColor = Color.FromRgb(201, 144, 54),
                                FontSize = 13
                            },
                        }
                    };
                    cell.checkImage.Source = "ic_pending";
                    cell.deleteImage.IsVisible = false;
                }
                else
                {
                    cell.topLabel.TextColor = Color.FromRgb(201, 144, 54);
                    cell.checkImage.Source = "ic_check";
                    cell.deleteImage.IsVisible = true;
                }

            }
        }
    }
}
