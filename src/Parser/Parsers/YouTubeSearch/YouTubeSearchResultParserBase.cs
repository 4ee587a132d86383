using System;
using System.Net;
using System.Web;
using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers.YouTubeSearch
{
    public abstract class YouTubeSearchResultParserBase : ParserBase
    {

        protected YouTubeParser.YouTubeParser m_YouTubeParser;
        public YouTubeSearchResultParserBase(AuthenticatorBase authenticator, YouTubeParser.YouTubeParser youTubeParser)
            : base(authenticator)
        {
            m_YouTubeParser = youTubeParser;
        }
        public override string GetSource()
        {
            return "YouTube";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }


        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (isUrlForSite(parseConfig.Url))
            {
                string query = FindStringBetween(parseConfig.Url, "search_query=", "&");
                if (string.IsNullOrEmpty(query))
                {
                    query = FindStringBetween(parseConfig.Url, "q=", "&");
                }

                parseConfig.Url = "https://www.youtube.com/results?search_query=" + query;
                return base.ParseUrl(parseConfig);
            }
            parseConfig.Url = "https://www.youtube.com/results?search_query=" + HttpUtility.UrlEncode(parseConfig.Url);
            return base.ParseUrl(parseConfig);
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && isUrlForSite(Url);
        }

        private bool isUrlForSite(string url)
        {
            return url.Contains("youtube.com/") &&
                   url.Contains("results?");
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            return m_YouTubeParser.GetBytesPerRequest(fileSize, length);
        }
    }
}
