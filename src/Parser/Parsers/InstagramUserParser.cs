using System.Text.RegularExpressions;

namespace Parser.Parsers
{
    public static class InstagramUserParser
    {
        public static void FindCsrfToken(string page, out string rhx_gis, out string csrf)
        {
            InstagramParser.FindCsrfToken(page, out csrf);
            rhx_gis = Regex.Match(page, "\"rhx_gis\"\\s*:\\s*\"(?<gis>[^\"]*)\"").Groups["gis"].Value;
        }
    }
}
