/*
 * Names a popup animation type for use with Rg.Plugins.Popup pages.
 */
using Rg.Plugins.Popup.Interfaces.Animations;

namespace Associazioni
{
    public class UserAnimation : IPopupAnimation
    {
    }
}
