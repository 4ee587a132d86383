using System.Collections.Generic;
using System.Web;
using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers.YouTubeSearch
{
    public class YouTubeSearchResultParser : YouTubeSearchResultParserBase
    {
        private YoutubePlaylistParser m_Youtubeplaylistparser;

        public YouTubeSearchResultParser(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youTubeParser, YoutubePlaylistParser youtubePlaylistParser)
            : base(authenticator, youTubeParser)
        {
            m_Youtubeplaylistparser = youtubePlaylistParser;
        }


        public override bool IsPlaylist(string Url)
        {
            return true;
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
                int artistIndex = parseConfig.PageContent.IndexOf("artistWatchCardRenderer");
                if (artistIndex > 0)
                {
                    int startIndex = parseConfig.PageContent.IndexOf("\"playlistId\":\"PL", artistIndex);
                    if (startIndex > 0)
                    {
                        startIndex += 14;

                        int endIndex = parseConfig.PageContent.IndexOf("\"", startIndex);
                        string playListId = parseConfig.PageContent.Substring(startIndex, endIndex - startIndex);
                        return
                            m_Youtubeplaylistparser.ParseUrl(
                                new ParseConfig("https://www.youtube.com/playlist?list=" + playListId, parseConfig.Config, parseConfig.Depth + 1));
                    }
                }

                List<PlaylistVideo> playlistVideos = YouTubePlaylistHelper.GetPlaylistVideos(parseConfig.PageContent);
                if (playlistVideos.Count > 0)
                {
                    string searchTerm = HttpUtility.UrlDecode(FindStringBetween(parseConfig.Url, "?search_query=", "&"));


                    return new PlaylistParserResult(playlistVideos, searchTerm, GetSource(), playlistVideos[0].Image, AuthenticationNeededReason.None,
                        parseConfig.Url, true, playlistVideos[0].Author, false);
                }

                return EmptyParseResult();
            }
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeBySearch;
        }


        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }
    }
}
