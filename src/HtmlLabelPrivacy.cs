/*
 * An HtmlLabel subtype with no members of its own, set apart only by its type.
 */
namespace Associazioni
{
	public class HtmlLabelPrivacy : HtmlLabel
	{
	}
}
