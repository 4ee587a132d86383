/*
 * Builds a playlist from an Instagram story or highlight page. ParseUrl honours the shared
 * InstagramAudioParser.Blocked flag, raises OnParseUrl, then defers to the base class.
 * ParserContent derives GraphQL variables from a highlight id in the page's og:url meta tag, or
 * from the story owner's user id in window._sharedData. RetrieveContinuation fetches the reels
 * media with cookies and a header signed from those variables. Each story item then becomes a
 * playlist entry. The constructor's onlineMode flag decides whether photos become their own Photo
 * entries with a download flag, or are packed together into one combined entry at the top.
 */
using AuthenticationManager;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Configuration;
using System.IO;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers
{
    public class InstagramStoryParser : ParserBase
    {
        public YouTubeParser.YouTubeParser.ParseUrlDelegate OnParseUrl;
        public InstagramStoryParser(AuthenticatorBase authenticator, bool onlineMode) : base(authenticator)
        {
            m_fullMediaAdded = onlineMode;
        }

        public override bool IsUrlSupported(string Url)
        {
            // CDN hosts also contain "instagram.com/", so cdninstagram.com media links are
            // excluded explicitly. A page must also have "/s/" or "/stories/" in its path.
            return base.IsUrlSupported(Url) && (Url.ToLower().Contains("instagram.com/") && !Url.ToLower().Contains("cdninstagram.com/") && (Url.ToLower().Contains("/s/") || Url.ToLower().Contains("/stories/")));
        }

        public override string FixTitle(string title) => title;
        public override string GetSource() => "Instagram";
        public override bool IsPlaylist(string Url) => true;

        public override bool IsTitleSupported(string title)
        {
            return title.Contains("Stories + Instagram");
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NONE, "", true, "", false);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        }

        private bool m_fullMediaAdded = false;

        private string getHighlightId(string pageHtml)
        {
            string highlightId = null;
            // Only a numeric highlight id inside an og:url of the form stories/.../highlights/ID/
            // is captured; anything else returns null.
            var match = Regex.Match(pageHtml, "<meta[^>]+property=\"og:url\"[^>]+content=\"https://www.instagram.com/stories/[^\"]*highlights/(?<id>[\\d]+)/\"");
            if (match.Success)
            {
                highlightId = match.Groups["id"].Value;
            }
            return highlightId;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (InstagramAudioParser.Blocked)
            {
                return new PlaylistParserResult(null, null, GetSource(), "", AuthenticationNeededReason.INSTAGRAM_BLOCKED, parseConfig.Url, true, "", false);
            }
            if (OnParseUrl != null)
            {
                OnParseUrl(parseConfig.Url, "");
            }
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {

            var variables = getQueryVariables(parseConfig);

            string queryResult = null;
            string csrf_token;
            string rhx_gis;
            InstagramUserParser.FindCsrfToken(parseConfig.PageContent, out rhx_gis, out csrf_token);
            // With no variables, nothing is requested, and the null result below becomes an
            // INSTAGRAM_LOGIN playlist.
            if (variables != "")
            {
                var variablesEntity = HttpUtility.UrlEncode(variables);
                // Get videos
                string apiUrl = "https://www.instagram.com/graphql/query/?query_hash=45246d3fe16ccc6577e0bd297a5db1ab&variables=" + variablesEntity;

                queryResult = RetrieveContinuation(apiUrl, csrf_token, rhx_gis, variables);
            }
            if (queryResult == null)
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.INSTAGRAM_LOGIN, "", true, "", false);
            }
            var result = JsonConvert.DeserializeObject(queryResult) as JContainer;
            var items = result["data"]["reels_media"] as JArray;
            if (items == null || items.Count == 0)
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.INSTAGRAM_LOGIN, "", true, "", false);
            }
            var allItems = items[0]["items"] as JArray;
            
            var allVideos = new List<PlaylistVideo>();
            var strVideos = "";
            var userName = result["data"]["reels_media"][0]["owner"]["username"].ToString();
            // For example, the owner "user1" gives the title "user1s story".
            var storyTitle = userName + "s story";
            var image = "";

            foreach (var item in allItems)
            {
                var title = storyTitle;

                
                var isVideoToken = item["is_video"] as JValue;
                bool isVideo = isVideoToken != null && (bool)isVideoToken.Value;
                var icon = item["display_url"].ToString();
                // The first item's display_url becomes the playlist image.
                if (image == "")
                    image = icon;
                // Outside online mode, photos are not listed individually. Each one appends
                // "|(@@)|URL|(@*@)|title" to strVideos instead.
                if (!isVideo && !m_fullMediaAdded)
                {

                    strVideos += "|(@@)|" + getDisplayUrl(item["display_resources"] as JArray) + "|(@*@)|" + title;
                }
                else
                {
                    var mediaType = MediaType.Video;
                    var mediaUrl = "";
                    if (!isVideo)
                    {
                        mediaType = MediaType.Photo;
                        mediaUrl = getDisplayUrl(item["display_resources"] as JArray);
                    }
                    else
                    {
                        mediaUrl = getDisplayUrl(item["video_resources"] as JArray);
                    }
                    // In online mode every media URL gets dl=1, joined with "&" when a query
                    // string already exists and with "?" otherwise.
                    if (m_fullMediaAdded)
                    {
                        if (mediaUrl.Contains("?"))
                        {
                            mediaUrl += "&dl=1";
                        }
                        else
                        {
                            mediaUrl += "?dl=1";
                        }
                    }
                    // The "|(*)|" suffix carries the title along with the URL, the same separator
                    // FacebookPrivateVideoOnlineParser splits on.
                    mediaUrl = mediaUrl + "|(*)|" + title;
                    allVideos.Add(new PlaylistVideo(mediaType, title, mediaUrl, "", icon, ""));
                }

            }
            if (strVideos != "")
            {
                var title = storyTitle + " (photos)";
                // With two photos, this yields "T|(@@)|U1|(@*@)|S|(@@)|U2|(@*@)|S", where T is the
                // "(photos)" title and S the story title.
                strVideos = title + strVideos;
                // Inserted at index 0 so the combined photo entry comes before every video.
                allVideos.Insert(0, new PlaylistVideo(title, strVideos, "", "", ""));
            }

            return new PlaylistParserResult(allVideos, storyTitle, GetSource(), image, AuthenticationNeededReason.NONE, parseConfig.Url, true, userName, false);

        }

        private string getQueryVariables(ParseConfig parseConfig)
        {
            string highlightId = getHighlightId(parseConfig.PageContent);
            string variablesRaw;
            if (highlightId != null)
            {
                // A highlight id takes precedence, and then only highlight_reel_ids is filled.
                variablesRaw  = "{\"reel_ids\":[],\"tag_names\":[],\"location_ids\":[],\"highlight_reel_ids\":[\"" + highlightId + "\"],\"precomposed_overlay\":false}";
            }
            else
            {
                // The captured JSON ends at the first "}" followed by ";", and cannot contain a
                // semicolon. Pages without it, or without entry_data.StoriesPage, give "".
                var match = Regex.Match(parseConfig.PageContent, "window\\._sharedData\\s*=\\s*(?<json>\\{[^;]*\\});");
                if (match.Success)
                {
                    var sharedData = JsonConvert.DeserializeObject(match.Groups["json"].Value) as JContainer;
                    if (sharedData["entry_data"]["StoriesPage"] != null)
                    {
                        variablesRaw = "{\"reel_ids\":[\"" + sharedData["entry_data"]["StoriesPage"][0]["user"]["id"] + "\"],\"tag_names\":[],\"location_ids\":[],\"highlight_reel_ids\":[],\"precomposed_overlay\":false}";
                    }
                    else
                    {
                        variablesRaw = "";
                    }
                }
                else
                {
                    variablesRaw = "";
                }
            }
            return variablesRaw;
        }

        private string getDisplayUrl(JArray displayResources)
        {
            int maxHeight = 0;
            var displayUrl = "";
            foreach (JToken image in displayResources)
            {
                // Keeps the source with the largest config_height. The comparison is strict, so a
                // tie keeps the earlier entry. Heights 640, 750 and 1080 select the 1080 src, and
                // an empty array returns "".
                int height = int.Parse(image["config_height"].ToString());
                if (height > maxHeight)
                {
                    displayUrl = image["src"].ToString();
                    maxHeight = height;
                }
            }
            return displayUrl;
        }

        protected string RetrieveContinuation(string url, string csrf_token, string rhx_gis, string variables)
        {
            // The X-Instagram-Gis value is the MD5 of rhx_gis, a colon and the unencoded variables
            // JSON. It must use the same variables string that is sent in the URL.
            var gisInput = rhx_gis + ":" + variables;
            var x_gis = GlobalConfiguration.MD5(gisInput);

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

            // If the currently selected account is limited because of the trial, don't use its cookies.
            AddSourceSpecificHeaders(req);
            if (this.m_Authenticator != null && this.m_Authenticator.AddCookieContainer())
            {
                if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
                {
                    req.CookieContainer = (CookieContainer)this.m_Authenticator.GetCookieContainer();
                }
            }
            // When the authenticator's cookies are skipped or unavailable, a fresh container is
            // used so the ig_pr cookie below can still be added.
            if (req.CookieContainer == null)
            {
                req.CookieContainer = new CookieContainer();
            }
            req.CookieContainer.Add(new Cookie("ig_pr", "1", "/", "instagram.com"));

            // Additional headers
            req.Headers.Set("X-Instagram-Gis", x_gis);


            req.Headers.Add("X-Requested-With", "XMLHttpRequest");

            try
            {
                // A WebException yields null, which ParserContent reports as an INSTAGRAM_LOGIN
                // result; other exceptions propagate.
                return GetResponse(req);
            }
            catch (WebException)
            {
                return null;
            }
        }

        public override ParserId GetParserId() => ParserId.InstagramStory;
    }
}
