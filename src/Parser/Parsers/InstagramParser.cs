using System.Text.RegularExpressions;

namespace Parser.Parsers
{
    public static class InstagramParser
    {
        public static bool FindCsrfToken(string page, out string csrf)
        {
            Match match = Regex.Match(page, "\"csrf_token\"\\s*:\\s*\"(?<token>[^\"]*)\"");
            csrf = match.Groups["token"].Value;
            return match.Success;
        }
    }
}
