/*
 * Turns a DailyMotion search results page into a playlist. IsUrlSupported accepts only
 * dailymotion.com addresses that contain /search/. ParserContent takes the search term from the
 * URL as the playlist title and hands the page HTML to ParseVideos, which builds one PlaylistVideo
 * per entry it finds. When no videos are found, the result comes from EmptyParseResult instead.
 */
using AuthenticationManager;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace Parser.Parsers
{
    public class DailyMotionSearchParser : ParserBase
    {
        public DailyMotionSearchParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && Url.Contains("dailymotion.com/") && Url.Contains("/search/");
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParserId GetParserId()
        {
            return ParserId.DailymotionSearch;
        }

        public override string GetSource()
        {
            return "DailyMotion";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationManager.AuthenticationNeededReason.NONE, "", true, "", false);
        }

        private List<PlaylistVideo> ParseVideos(string jsonString)
        {
            var allVideos = new List<PlaylistVideo>();

            // Splitting on the data-playable attribute gives one chunk of HTML per video entry;
            // the loop starts at index 1 because the first chunk is text before any marker.
            var items = jsonString.Split(new string[] { "data-playable=\"" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < items.Length; i++)
            {
                var videoID = FindStringBetween(items[i], "href=\"/video/", '"');
                if (!string.IsNullOrEmpty(videoID))
                {
                    var video_link = "http://www.dailymotion.com/video/" + videoID;
                    var image = FindStringBetween(items[i], "data-src=\"", '"');
                    var title = HttpUtility.HtmlDecode(FindStringBetween(items[i], "title=\"", '"'));
                    var time = "";
                    // Reads the text of a div whose attributes mention duration, trimmed; if there
                    // is no such div, the time stays empty.
                    var match = Regex.Match(items[i], "<div[^>]*duration[^>]*>(?<duration>[^<]*)</div>");
                    if (match.Success)
                    {
                        time = match.Groups["duration"].Value.Trim();
                    }
                    allVideos.Add(new PlaylistVideo(title, video_link, time, image, ""));
                }
            }

            return allVideos;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // The title is the URL-decoded text after /search/ up to the next slash, so a %20 in
            // that segment becomes a space.
            var title = HttpUtility.UrlDecode(FindStringBetween(parseConfig.Url, "/search/", "/"));
            var allVideos = ParseVideos(parseConfig.PageContent);
            if (allVideos.Count == 0)
            {
                return EmptyParseResult();
            }

            // The playlist image is the first video's thumbnail, which is why the empty case must
            // return before this line.
            return new PlaylistParserResult(allVideos, title, GetSource(), allVideos[0].Image, AuthenticationManager.AuthenticationNeededReason.NONE, parseConfig.Url, true, "", false);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Lets the response be decoded transparently if the server compresses it.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }
    }
}
