/*
 * Backs a pull-to-refresh control: RefreshCommand marks the model busy and asks its page to
 * reload, and IsBusy raises PropertyChanged so a bound view follows it.
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Associazioni
{
    public class PullToRefreshViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        Page page;
        bool isBusy;

        public PullToRefreshViewModel(Page page)
        {
            this.page = page;
            RefreshCommand = new Command(() =>
            {
                // Pulls while busy are ignored; nothing here clears IsBusy, so later pulls do
                // nothing until the page sets it back to false.
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                // Any other page type only gets IsBusy set.
                if (this.page is AssociazioniPage)
                {
                    ((AssociazioniPage)this.page).loadAssociazioni(false);
                }
                else if (this.page is EventiPage)
                {
                    ((EventiPage)this.page).loadEventi(false);
                }
            });
        }

        public ICommand RefreshCommand { get; private set; }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBusy"));
            }
        }
    }
}
