// The popup animation of RecuperaPasswordPage: the box fades in and out (animations end at once here).
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;

namespace Associazioni
{
    public class UserAnimation : IPopupAnimation
    {
        public void Preparing(View content, PopupPage page)
        {
            content.Opacity = 0;
        }

        public void Disposing(View content, PopupPage page)
        {
        }

        public Task Appearing(View content, PopupPage page)
        {
            return content.FadeTo(1, 200);
        }

        public Task Disappearing(View content, PopupPage page)
        {
            return content.FadeTo(0, 200);
        }
    }
}
