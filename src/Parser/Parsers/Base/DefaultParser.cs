using System.Net;
using System.Text.RegularExpressions;

namespace Parser.Parsers.Base
{
    public static class DefaultParser
    {
        public static string FindTitle(string page)
        {
            Match match = Regex.Match(page, "<title[^>]*>(?<title>[^<]*)</title>", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return WebUtility.HtmlDecode(match.Groups["title"].Value).Trim();
            }
            return null;
        }
    }
}
