// A Label for the HTML texts of the server: shows them as plain text (tags removed, entities decoded).
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Associazioni
{
    public class HtmlLabel : Label
    {
        public new string Text
        {
            get { return base.Text; }
            set { base.Text = testoSemplice(value); }
        }

        static string testoSemplice(string html)
        {
            if (html == null)
            {
                return null;
            }
            var testo = Regex.Replace(html, @"<\s*br\s*/?>|</\s*p\s*>|</\s*li\s*>", "\n", RegexOptions.IgnoreCase);
            testo = Regex.Replace(testo, "<[^>]*>", "");
            return WebUtility.HtmlDecode(testo).Trim();
        }
    }
}
