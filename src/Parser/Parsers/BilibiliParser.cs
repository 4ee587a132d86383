/*
 * Turns a Bilibili page into a VideoParseResult of downloadable links. ParserContent first reads
 * the title and the og:image thumbnail from the page, then branches on the URL. On bangumi episode
 * pages it reads episode ids from the page's __INITIAL_STATE__ JSON and queries the pgc playurl
 * API, which lists separate DASH video and audio streams; GetBilibiliUrlFromJObject reduces each
 * stream to one usable URL. On other video pages it takes a cid from the page, and Parse calls the
 * signed interface playurl API twice, once for an flv link and once for an mp4 link. When neither
 * path finds its data, the empty result is returned.
 */
using Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using Parser.Parsers.Base;
using AuthenticationManager;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace Parser.Parsers
{
    public class BilibiliParser : ParserBase
    {
        public BilibiliParser(AuthenticatorBase authenticator) : base(authenticator) { }

        /// <summary>
        /// Result with no links and an empty title, returned whenever ParserContent cannot find the
        /// data it needs on the page.
        /// </summary>
        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "");
        }

        /// <summary>
        /// Removes either site suffix wherever it occurs, e.g. "Some clip_bilibili" becomes "Some
        /// clip".
        /// </summary>
        public override string FixTitle(string title)
        {
            return title.Replace("_bilibili", "").Replace("_哔哩哔哩", "");
        }

        public override string GetSource()
        {
            return "bilibili";
        }

        /// <summary>
        /// Uses the same two suffixes that FixTitle strips.
        /// </summary>
        public override bool IsTitleSupported(string title)
        {
            return title.Contains("_bilibili") || title.Contains("_哔哩哔哩");
        }

        /// <summary>
        /// Accepts ordinary video pages and single-episode bangumi pages ("play/ep"); season pages
        /// ("play/ss") fail this check and are matched by BilibiliPlaylistParser instead.
        /// </summary>
        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && (Url.Contains("bilibili.com/video/") || Url.Contains("bilibili.com/bangumi/play/ep"));
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Lets the response stream be decompressed automatically; the other headers make the
            // request look like a browser page load.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        private string GetBilibiliUrlFromJObject(JObject jObject)
        {
            List<string> urls = new List<string>();
            urls.Add(jObject["base_url"].ToString());
            urls.Add(jObject["baseUrl"].ToString());
            foreach(JToken backupUrl in jObject["backup_url"])
            {
                urls.Add((string)backupUrl);
            }
            foreach(string url in urls)
            {
                if(!Regex.Match(url, "https://[^/]*:[\\d]+/").Success)
                {
                    return url;
                }
            }
            return null;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // Page title with the site suffix removed.
            string title = FixTitle(DefaultParser.FindTitle(parseConfig.PageContent));
            // Stays 0 on the bangumi path; only the cid path sets it, through Parse.
            int duration = 0;
            string thumbnail = "";
            // The regex needs property="og:image" to appear before content= inside the same meta
            // tag.
            Match imageMatch = Regex.Match(parseConfig.PageContent, "<meta[^>]*property=\"og:image\"[^>]*content=\"(?<image>[^\"]*)\"");
            if (imageMatch.Success)
            {
                // Decodes HTML entities such as &amp; in the thumbnail URL.
                thumbnail = System.Net.WebUtility.HtmlDecode(imageMatch.Groups["image"].Value);
            }
            if(parseConfig.Url.Contains("bilibili.com/bangumi/play/"))
            {
                // The greedy capture runs up to the last ";(function" on the page, so everything
                // between "__INITIAL_STATE__=" and that point must be valid JSON.
                Match stateMatch = Regex.Match(parseConfig.PageContent, "__INITIAL_STATE__=(?<json>.*);\\(function");
                if(stateMatch.Success)
                {
                    JObject obj = JsonConvert.DeserializeObject(stateMatch.Groups["json"].Value) as JObject;
                    // epInfo supplies the episode id, aid and cid that go into the playurl query.
                    string epId = obj["epInfo"]["id"].ToString();
                    string avid = obj["epInfo"]["aid"].ToString();
                    string cid = obj["epInfo"]["cid"].ToString();
                    string playUrlJson = RetrieveURL($"https://api.bilibili.com/pgc/player/web/playurl?avid={avid}&cid={cid}&qn=0&type=&otype=json&ep_id={epId}&fnver=0&fnval=16", 0);
                    List<VideoLink> links = new List<VideoLink>();
                    JObject jsonResult = JsonConvert.DeserializeObject(playUrlJson) as JObject;
                    // Each video stream is stored with AudioQuality -1. VideoTask reads -1 as a
                    // video-only link and pairs it with a separate audio link.
                    foreach (JObject jo in jsonResult["result"]["dash"]["video"])
                    {
                        string url = GetBilibiliUrlFromJObject(jo);
                        if (url == null)
                        {
                            continue;
                        }
                        int height = int.Parse(jo["height"].ToString());
                        links.Add(new VideoLink(url, new FormatInfo("mp4", height, -1), 0, parseConfig.Url));
                    }
                    foreach (JObject jo in jsonResult["result"]["dash"]["audio"])
                    {
                        string url = GetBilibiliUrlFromJObject(jo);
                        if (url == null)
                        {
                            continue;
                        }
                        // Audio quality is the bandwidth divided by 1000, e.g. 132000 becomes 132.
                        // Height 0 marks the link as audio-only, which FindBestVideoLink requires.
                        // The m4a format is accepted there for mp4 targets.
                        int quality = int.Parse(jo["bandwidth"].ToString()) / 1000;
                        links.Add(new VideoLink(url, new FormatInfo("m4a", 0, quality), 0, parseConfig.Url));
                    }
                    return new VideoParseResult(null, links, null, GetSource(), title, duration, thumbnail, "", AuthenticationNeededReason.None, parseConfig.Url);
                }
            }
            else
            {
                // Takes the first "cid=" followed by digits and at least one non-digit character.
                Match cidMatch = Regex.Match(parseConfig.PageContent, "cid=(?<cid>\\d+)[^\\d]+");
                if (cidMatch.Success)
                {
                    string cid = cidMatch.Groups["cid"].Value;
                    // Both calls write duration, so the value kept is the one from the mp4
                    // request.
                    VideoLink flvLink = Parse(cid, "flv", 1080, "qn=80&quality=80&type=", parseConfig.Url, out duration);
                    VideoLink mp4Link = Parse(cid, "mp4", 360, "quality=2&type=mp4", parseConfig.Url, out duration);
                    List<VideoLink> links = new List<VideoLink>();
                    links.Add(flvLink);
                    links.Add(mp4Link);
                    return new VideoParseResult(null, links, null, GetSource(), title, duration, thumbnail, "", AuthenticationNeededReason.None, parseConfig.Url);
                }
            }
            return EmptyParseResult();
        }

        private VideoLink Parse(string cid, string format, int quality, string param, string url, out int duration)
        {
            // The signature is the MD5 of this exact query string with the secret appended. The
            // same keyJSON is then sent with "&sign=", so any change to the parameters must go
            // through keyJSON to keep the signature matching.
            string keyJSON = "appkey=YOUR_APP_KEY&cid=" + cid + "&otype=json&" + param;
            string sign = Configuration.GlobalConfiguration.MD5(keyJSON + "YOUR_APP_SECRET");
            // When "--writelogs" is on the command line, the request URL and the raw response are
            // appended to DebugLog.txt in a folder under the roaming ApplicationData directory.
            if (Environment.CommandLine.Contains("--writelogs"))
            {
                File.AppendAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\YouTubeTalmeZo\\DebugLog.txt", $"Url:http://interface.bilibili.com/v2/playurl?" + keyJSON + "&sign=" + sign + Environment.NewLine);
            }
            string jsonC = RetrieveURL("http://interface.bilibili.com/v2/playurl?" + keyJSON + "&sign=" + sign, 0);
            if (Environment.CommandLine.Contains("--writelogs"))
            {
                File.AppendAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\YouTubeTalmeZo\\DebugLog.txt", $"Content:{jsonC}" + Environment.NewLine);
            }
            JObject jsonResult = JsonConvert.DeserializeObject(jsonC) as JObject;
            // Only the first durl segment is read; its length is divided by 1000, e.g. 245000
            // becomes 245.
            duration = int.Parse(jsonResult["durl"][0]["length"].ToString()) / 1000;
            // The quality argument (1080 or 360 from the callers) becomes the link height; audio
            // quality is fixed at 128.
            return new VideoLink(jsonResult["durl"][0]["url"].ToString(), new FormatInfo(format, quality, 128), 0, url);
        }
    }
}
