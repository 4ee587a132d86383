/*
 * Parses Break.com video pages. Every quoted JSON "url" field that points to an .mp4 becomes a
 * 480p mp4 link. When the page has no such links but embeds a YouTube iframe, the matching watch
 * URL goes to the injected YouTubeParser, one Depth level deeper, and its result is returned as
 * is. The title comes from the page title with the site suffix removed, and the thumbnail from
 * og:image.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Parser.Parsers
{
    public class BreakParser : ParserBase
    {
        /// <summary>
        /// Set in the constructor; used here to parse an embedded YouTube video when the page has
        /// no mp4 links of its own.
        /// </summary>
        YouTubeParser.YouTubeParser m_YouTubeParser;

        public BreakParser(YouTubeParser.YouTubeParser youTubeParser, AuthenticatorBase authenticator):base(authenticator) { m_YouTubeParser = youTubeParser; }

        public override bool IsUrlSupported(String Url)
        {
            // The URL is lowercased first, so the check ignores case.
            return base.IsUrlSupported(Url) && (Url.ToLower().Contains("break.com/video/") || Url.ToLower().Contains("break.com/embed/"));
        }

        public override bool IsTitleSupported(String title)
        {
            return title.Contains("| Break.com");
        }

        public override String FixTitle(String title)
        {
            // The longer suffix is removed first, so "| Video | Break.com" goes away whole instead
            // of leaving "| Video" behind.
            return title.Replace("| Video | Break.com", "").Replace("| Break.com", "").Trim();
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

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<VideoLink> videoLinks = ParseFormats(parseConfig.PageContent);
            if(videoLinks.Count > 0)
            {
                return new VideoParseResult(null, videoLinks, null, GetSource(), ParseTitle(parseConfig.PageContent), 0, ParseThumbnail(parseConfig.PageContent), "", AuthenticationNeededReason.None, parseConfig.Url);
            }
            else
            {
                // Captures the embed id up to the closing quote or the first "?", e.g.
                // ".../embed/abc123?rel=0" gives "abc123".
                Match m = Regex.Match(parseConfig.PageContent, "<iframe[^>]*src=\"https://www.youtube.com/embed/(?<id>[^\"\\?]*)(\"|\\?)");
                if(m.Success)
                {
                    // Depth is raised by one for the nested parse; the returned result comes from
                    // YouTubeParser, not from this parser.
                    return m_YouTubeParser.ParseUrl(new ParseConfig("https://www.youtube.com/watch?v=" + m.Groups["id"].Value, parseConfig.Config, parseConfig.Depth + 1));
                }
                return EmptyParseResult();
            }
        }

        private string ParseThumbnail(string PageContent)
        {
            // Takes the text between og:image" content=" and the next quote, so it only works with
            // exactly that spacing and attribute order.
            return ParserBase.FindStringBetween(PageContent, "og:image\" content=\"", "\"");
        }

        private string ParseTitle(string PageContent)
        {
            // Falls back to "Break video" when the page has no title.
            if(DefaultParser.FindTitle(PageContent) != null)
            {
                return FixTitle(DefaultParser.FindTitle(PageContent));
            }
            return "Break video";
        }

        private List<VideoLink> ParseFormats(string PageContent)
        {
            List<VideoLink> result = new List<VideoLink>();
            foreach (Match m in Regex.Matches(PageContent, "\"url\"\\s*:\\s*\"(?<link>http[^\"]+\\.mp4[^\"]*)\""))
            {
                // Height and audio quality are fixed at 480 and 128, because the page data is not
                // read for quality.
                result.Add(new VideoLink(m.Groups["link"].Value, new FormatInfo("mp4", 480, 128)));
            }
            return result;
        }

        private int ParseWidth(int v)
        {
            if (v == 220)
                return 0;
            return v;
        }

        private int ParseBitrate(int v)
        {
            if(v == 220)
            {
                return 48;
            }
            if (v < 300)
                return 22;
            if (v < 400)
                return 48;
            if (v < 700)
                return 96;
            return 128;
        }

        public override string GetSource()
        {
            return "Break";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "");
        }

        public override ParserId GetParserId()
        {
            return ParserId.Break;
        }

        public virtual string GetId(String Url)
        {
            return Url.Split(new[] { "break.com/video/", "break.com/embed/" }, StringSplitOptions.RemoveEmptyEntries).Last();
        }
    }
}
