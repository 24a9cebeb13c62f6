// The consent texts of the privacy checkboxes (HTML shown as plain text; a tap opens the notice).
namespace Associazioni
{
	public class HtmlLabelPrivacy : HtmlLabel
	{
	}
}
