/*
 * Turns a Bilibili bangumi season page into a playlist of episode entries. It extracts the title
 * and og:image thumbnail the same way as BilibiliParser, then reads epList from the page's
 * __INITIAL_STATE__ JSON. Each episode becomes a PlaylistVideo whose URL uses the "play/ep" form
 * that BilibiliParser accepts. IsPlaylist returns true for every URL, so each page this parser
 * accepts is handled as a playlist.
 */
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Parser.Parsers
{
    public class BilibiliPlaylistParser : ParserBase
    {
        public BilibiliPlaylistParser(AuthenticatorBase authenticator) : base(authenticator) { }

        /// <summary>
        /// Returns true without looking at Url.
        /// </summary>
        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override ParseResult EmptyParseResult()
        {
            // Result with a null video list and an empty title, used when the page has no
            // __INITIAL_STATE__ blob.
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "");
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

        public override string FixTitle(string title)
        {
            return title.Replace("_bilibili", "").Replace("_哔哩哔哩", "");
        }

        public override string GetSource()
        {
            return "bilibili";
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("_bilibili") || title.Contains("_哔哩哔哩");
        }

        public override bool IsUrlSupported(string Url)
        {
            // Accepts only season pages ("play/ss"); single episodes ("play/ep") are left to
            // BilibiliParser.
            return base.IsUrlSupported(Url) && Url.Contains("bilibili.com/bangumi/play/ss");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string title = FixTitle(DefaultParser.FindTitle(parseConfig.PageContent));
            string thumbnail = "";
            Match imageMatch = Regex.Match(parseConfig.PageContent, "<meta[^>]*property=\"og:image\"[^>]*content=\"(?<image>[^\"]*)\"");
            if (imageMatch.Success)
            {
                thumbnail = System.Net.WebUtility.HtmlDecode(imageMatch.Groups["image"].Value);
            }
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            // Same greedy capture as in BilibiliParser; the text up to the last ";(function" must
            // parse as JSON.
            Match stateMatch = Regex.Match(parseConfig.PageContent, "__INITIAL_STATE__=(?<json>.*);\\(function");
            if (stateMatch.Success)
            {
                JObject obj = JsonConvert.DeserializeObject(stateMatch.Groups["json"].Value) as JObject;
                foreach(JObject ep in obj["epList"])
                {
                    string cover = ep["cover"].ToString();
                    if(cover != null && cover.StartsWith("//"))
                    {
                        cover = "https:" + cover;
                    }
                    // The entry name joins titleFormat and longTitle with " - ". A missing key
                    // gives an empty part through ?., e.g. "Episode 1 - ". The URL is built from
                    // id: id 1234 gives ".../bangumi/play/ep1234/".
                    videos.Add(new PlaylistVideo(ep["titleFormat"]?.ToString() + " - " + ep["longTitle"]?.ToString(), "https://www.bilibili.com/bangumi/play/ep" + ep["id"].ToString() + "/", "", cover, ""));
                }
                return new PlaylistParserResult(videos, title, GetSource(), thumbnail, AuthenticationNeededReason.None, parseConfig.Url);
            }
            return EmptyParseResult();
        }
    }
}
