using AuthenticationManager;
using Parser.Parsers.Base;
using System.Collections.Generic;

namespace Parser.Parsers.YouTubeParser
{
    public class YoutubePlaylistParser : ParserBase
    {
        public YoutubePlaylistParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Url.Contains("youtube.com/playlist?list=");
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.EndsWith(" - YouTube");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" - YouTube", "");
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<PlaylistVideo> videos = YouTubePlaylistHelper.GetPlaylistVideos(parseConfig.PageContent);
            if (videos.Count == 0)
            {
                return EmptyParseResult();
            }
            return new PlaylistParserResult(videos, FixTitle(DefaultParser.FindTitle(parseConfig.PageContent) ?? ""), GetSource(), videos[0].Image, AuthenticationNeededReason.None, parseConfig.Url, true, videos[0].Author, false);
        }
    }
}
