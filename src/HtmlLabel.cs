/*
 * A Label subtype with no members of its own, used to mark labels by type.
 */
using Xamarin.Forms;

namespace Associazioni
{
    public class HtmlLabel : Label
    {
    }
}
