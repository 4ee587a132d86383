using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeParser
{
    public class YouTubeShare : ParserBase
    {
        private YouTubeParser m_Youtubeparser;

        public YouTubeShare(AuthenticatorBase authenticator, YouTubeParser youtubeParser)
            : base(authenticator)
        {
            m_Youtubeparser = youtubeParser;
        }

        public override string GetId(string Url)
        {
            return "share-" + FindStringBetween(Url, "shared?ci=", '&');
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && (Url.ToLower().Contains("youtube.com/") && Url.ToLower().Contains("shared?"));
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTube;
        }

        public override bool IsTitleSupported(string title)
        {
            return m_Youtubeparser.IsTitleSupported(title);
        }

        public override string FixTitle(string title)
        {
            return m_Youtubeparser.FixTitle(title);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            Match myMatch = Regex.Match(parseConfig.PageContent, "<link\\s*rel=\"shortlink\"\\s*href=\"(?<link>[^\"]*)\"\\s*>");
            if (myMatch.Success)
            {
                return m_Youtubeparser.ParseUrl(new ParseConfig(myMatch.Groups["link"].Value, parseConfig.Config, parseConfig.Depth+1));
            }
            return EmptyParseResult();
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override ParseResult EmptyParseResult()
        {
            return m_Youtubeparser.EmptyParseResult();
        }
    }
}
