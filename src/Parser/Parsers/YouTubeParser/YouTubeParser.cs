using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Parser.Parsers.YouTubeParser
{
    public class YouTubeParser : ParserBase
    {
        public delegate void ParseUrlDelegate(string url, string referrer);

        public YouTubeParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override string GetId(string Url)
        {
            Match match = Regex.Match(Url, "(youtu\\.be/|/embed/|[\\?&]v=)(?<id>[\\w\\-]+)");
            return match.Success ? match.Groups["id"].Value : "";
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && (Url.Contains("youtube.com/") || Url.Contains("youtu.be/")) && GetId(Url) != "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTube;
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
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.None, "", "", "");
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            if (length <= 0)
            {
                return fileSize;
            }
            return Math.Max(1, Math.Min(fileSize, fileSize * 10 / length));
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            parseConfig.Url = "https://www.youtube.com/watch?v=" + GetId(parseConfig.Url);
            return base.ParseUrl(parseConfig);
        }

        public static bool CheckIfAuthenticationIsNeeded(ParseConfig parseConfig, AuthenticatorBase authenticator)
        {
            bool wall = parseConfig.PageContent.Contains("accounts.google.com/ServiceLogin") || parseConfig.PageContent.Contains("consent.youtube.com");
            return wall && authenticator != null && authenticator.LoggedInState == LoginStatus.LoggedIn && parseConfig.Depth >= 0;
        }

        internal static JObject ReadJsonAfter(string page, string name)
        {
            int index = page.IndexOf(name, StringComparison.Ordinal);
            if (index < 0)
            {
                return null;
            }
            JsonTextReader reader = new JsonTextReader(new StringReader(page.Substring(page.IndexOf('{', index))));
            return JObject.Load(reader);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            JObject player = ReadJsonAfter(parseConfig.PageContent, "ytInitialPlayerResponse");
            if (player == null)
            {
                return EmptyParseResult();
            }
            JToken details = player["videoDetails"];
            List<VideoLink> links = new List<VideoLink>();
            foreach (string streams in new[] { "formats", "adaptiveFormats" })
            {
                foreach (JToken stream in player["streamingData"]?[streams] ?? new JArray())
                {
                    int itag = (int)stream["itag"];
                    FormatInfo formatInfo = KnownYouTubeFormats.GetFormatInfoForYouTubeItag(itag);
                    if (formatInfo == null)
                    {
                        continue;
                    }
                    string url = (string)stream["url"];
                    if (url == null && stream["signatureCipher"] != null)
                    {
                        NameValueCollection cipher = HttpUtility.ParseQueryString((string)stream["signatureCipher"]);
                        string signature = VevoDecryptionUtils.decryptVevo(cipher["s"], parseConfig.PageContent, this);
                        url = cipher["url"] + "&" + (cipher["sp"] ?? "signature") + "=" + HttpUtility.UrlEncode(signature);
                    }
                    links.Add(new VideoLink(url, formatInfo, itag, null));
                }
            }
            JArray thumbnails = details["thumbnail"]?["thumbnails"] as JArray;
            string thumbnail = thumbnails != null && thumbnails.Count > 0 ? (string)thumbnails.Last["url"] : "";
            return new VideoParseResult(null, links, null, GetSource(), (string)details["title"], (int)details["lengthSeconds"], thumbnail, (string)details["author"], AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }
    }
}
