using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers.YouTubeSearch
{
    public class DownloadByNameParser : YouTubeSearchResultParserBase
    {
        public DownloadByNameParser(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youTubeParser)
            : base(authenticator, youTubeParser)
        {
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            if (YouTubeParser.YouTubeParser.CheckIfAuthenticationIsNeeded(parseConfig, Authenticator))
            {
                ParseConfig clone = parseConfig.Clone();
                clone.Depth--;
                return ParseUrl(clone);
            }
            else
            {
                System.Collections.Generic.List<PlaylistVideo> playlistVideos = YouTubePlaylistHelper.GetPlaylistVideos(parseConfig.PageContent);
                if (playlistVideos.Count > 0)
                {
                    return m_YouTubeParser.ParseUrl(new ParseConfig(playlistVideos[0].VideoUrl, parseConfig.Config));
                }

                return EmptyParseResult();
            }
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeByName;
        }
    }
}
