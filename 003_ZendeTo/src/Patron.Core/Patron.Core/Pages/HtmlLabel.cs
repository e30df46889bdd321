using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// A label whose text may carry html (prices from the backend's "display" field): line breaks are kept, tags are dropped.
    /// </summary>
    public class HtmlLabel : Label
    {
        private string _Html = "";

        public new string Text
        {
            get
            {
                return _Html;
            }
            set
            {
                _Html = value ?? "";
                string txt = Regex.Replace(_Html, @"<br\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
                txt = Regex.Replace(txt, @"<[^>]*>", "");
                base.Text = WebUtility.HtmlDecode(txt);
            }
        }
    }
}
