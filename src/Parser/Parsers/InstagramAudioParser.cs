/*
 * Resolves an Instagram reels audio page into a single m4a download link with title, artist, cover
 * image and duration. ParseUrl first checks the static Blocked flag, which InstagramStoryParser
 * also reads. It then raises the OnParseUrl callback and defers to the base class. ParserContent
 * takes the CSRF token from the already-fetched page content and posts the audio id to Instagram's
 * clips music endpoint using the authenticator's cookies. It reads each field from the JSON reply,
 * trying licensed-music metadata first and then original-sound metadata. HandleParseException
 * turns any failure into an empty result that asks for Instagram login.
 */
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers
{
    public class InstagramAudioParser : ParserBase
    {
        public YouTubeParser.YouTubeParser.ParseUrlDelegate OnParseUrl;
        /// <summary>
        /// Static, so setting it blocks parsing in every InstagramAudioParser and
        /// InstagramStoryParser instance at once.
        /// </summary>
        public static bool Blocked { get; set; } = false;
        public InstagramAudioParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsPlaylist(string Url)
        {
                return false;
        }

        public override string GetId(string Url)
        {
            return FindStringBetween(Url, "/reels/audio/", "/");
        }

        public override ParserId GetParserId() => ParserId.Instagram;

        public override bool IsUrlSupported(string Url)
        {
            // Both checks run on the lowercased URL, so matching ignores case, and the base class
            // check must also pass.
            return base.IsUrlSupported(Url) && (Url.ToLower().Contains("instagram.com/") && Url.ToLower().Contains("/reels/audio/"));
        }

        public override string GetSource() => "Instagram";


        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            // While blocked, no request is made and the result only carries INSTAGRAM_BLOCKED with
            // the original URL.
            if (InstagramAudioParser.Blocked)
            {
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "",
                    "", AuthenticationNeededReason.INSTAGRAM_BLOCKED, parseConfig.Url, "", "");
            }
            if (OnParseUrl != null)
            {
                OnParseUrl(parseConfig.Url, "");
            }
            return base.ParseUrl(parseConfig);
        }

        public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            // Every exception, whatever its type, is reported as a login problem rather than
            // rethrown.
            return getEmptyResult(url);
        }

        private ParseResult getEmptyResult(string url)
        {
            // IsPlaylist returns false in this class, so this returns the video-shaped result.
            if (IsPlaylist(url))
            {
                return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.INSTAGRAM_LOGIN, url, true, "", false);
            }
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "",
                "", AuthenticationNeededReason.INSTAGRAM_LOGIN, url, "", "");
        }

        public override bool IsTitleSupported(string title)
        {
            return title.ToLower().Contains("audio");
        }

        public override string FixTitle(string title)
        {
            // Example: "Video by X on Instagram: Song\nmore" becomes "X on Instagram: Song\nmore".
            // The text after "Instagram:" is then cut at the first newline, giving " Song" with
            // its leading space kept.
            title = title.Replace("Video by ", "");
            if (title.Contains("Instagram:"))
            {
                title = title.Split(new string[] { "Instagram:" }, StringSplitOptions.None)[1].Split(new char[] { '\n' })[0];
            }
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "",
                "", AuthenticationNeededReason.NONE, "", "", "");
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            var AUDIO_URL = "https://i.instagram.com/api/v1/clips/music/";
            string csrf_token;
            var foundToken = InstagramParser.FindCsrfToken(parseConfig.PageContent, out csrf_token);
            // Without a CSRF token the POST is not attempted and the caller is told to log in.
            if (!foundToken)
            {
                return new VideoParseResult(null, null, null, GetSource(), "", 0, "",
                    "", AuthenticationNeededReason.INSTAGRAM_LOGIN, parseConfig.Url, "", "");
            }


            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(AUDIO_URL);
            AddSourceSpecificHeaders(req);
            req.Method = "POST";
            // The request is limited to 5000 ms; a timeout surfaces as an exception from
            // GetResponse.
            req.Timeout = 5000;
            req.ContentType = "application/x-www-form-urlencoded";
            // The session cookies must accompany the CSRF header, or the token has nothing to
            // match.
            req.CookieContainer = this.m_Authenticator.GetCookieContainer();
            req.Headers.Set("X-CSRFToken", csrf_token);
            req.Headers.Set("X-IG-App-ID", "YOUR_INSTAGRAM_APP_ID");

            // audio_cluster_id and original_sound_audio_asset_id both take the audio id; max_id stays empty
            var id = GetId(parseConfig.Url);

            // The id comes from GetId, using the "/reels/audio/" and "/" markers.
            var myParameters = "audio_cluster_id=" + id + "&original_sound_audio_asset_id=" + id + "&max_id=";
            req.Referer = parseConfig.Url;
            byte[] data = Encoding.UTF8.GetBytes(myParameters);
            using (Stream stream = req.GetRequestStream())
                stream.Write(data, 0, data.Length);

            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (Exception)
            {
                // The request is aborted to release the connection, and the original exception is
                // rethrown to the caller.
                req.Abort();
                throw;
            }

            string queryResult;
            using (resp)
            {
                Stream resStream = resp.GetResponseStream();
                var enc = GetEncoding();
                queryResult = new StreamReader(resStream, enc).ReadToEnd();
            }

            // Every getter below walks metadata.music_info.music_asset_info first and then
            // metadata.original_sound_info, using null-conditional casts so a missing branch
            // yields null instead of throwing.
            var result = JsonConvert.DeserializeObject(queryResult) as JObject;
            var audioLink = getAudioLink(result);
            var title = getTitle(result);
            var author = getAuthor(result);
            var iconLink = getIconLink(result);

            var list = new List<VideoLink>();
            // The result always has exactly one link, even when getAudioLink found none and
            // returned null.
            list.Add(new VideoLink(audioLink, new FormatInfo("m4a", 0, 128, false, false)));
            var duration = getDuration(result);
            return new VideoParseResult(null, list, null, GetSource(), title, duration, iconLink, author, AuthenticationNeededReason.NONE, parseConfig.Url, "", "");
        }

        private static string getAudioLink(JObject result)
        {
            // Licensed tracks carry their download URL under music_asset_info, while user-recorded
            // sounds carry it under original_sound_info.
            var audio_Link = (((result["metadata"] as JObject)?["music_info"] as JObject)?["music_asset_info"] as JObject)?["progressive_download_url"];
            if (audio_Link != null)
            {
                return audio_Link.ToString();
            }
            audio_Link = ((result["metadata"] as JObject)?["original_sound_info"] as JObject)?["progressive_download_url"];
            if (audio_Link != null)
            {
                return audio_Link.ToString();
            }
            return null;
        }

        private static string getTitle(JObject result)
        {
            var title = (((result["metadata"] as JObject)?["music_info"] as JObject)?["music_asset_info"] as JObject)?["title"];
            if (title != null)
            {
                return title.ToString();
            }
            // For an original sound, the artist's full name serves as the title; "Instagram audio"
            // is used when neither source has a value.
            title = (((result["metadata"] as JObject)?["original_sound_info"] as JObject)?["ig_artist"] as JObject)?["full_name"];
            if (title != null)
            {
                return title.ToString();
            }
            return "Instagram audio";
        }

        private static string getAuthor(JObject result)
        {
            var author = (((result["metadata"] as JObject)?["music_info"] as JObject)?["music_asset_info"] as JObject)?["display_artist"];
            if (author != null)
            {
                return author.ToString();
            }
            author = (((result["metadata"] as JObject)?["original_sound_info"] as JObject)?["ig_artist"] as JObject)?["full_name"];
            if (author != null)
            {
                return author.ToString();
            }
            return "";
        }

        private static string getIconLink(JObject result)
        {
            var icon = (((result["metadata"] as JObject)?["music_info"] as JObject)?["music_asset_info"] as JObject)?["cover_artwork_uri"];
            if (icon != null)
            {
                return icon.ToString();
            }
            // The fallback image is the artist's profile picture.
            icon = (((result["metadata"] as JObject)?["original_sound_info"] as JObject)?["ig_artist"] as JObject)?["profile_pic_url"];
            if (icon != null)
            {
                return icon.ToString();
            }
            return null;
        }

        private static int getDuration(JObject result)
        {
            var duration = "0";
            var musicDuration = ((result["metadata"] as JObject)?["music_info"] as JObject)?["music_asset_info"]?["duration_in_ms"];
            if (musicDuration != null)
            {
                duration = musicDuration.ToString();
            }
            else if (((result["metadata"] as JObject)?["original_sound_info"] as JObject)?["duration_in_ms"] != null)
            {
                duration = ((result["metadata"] as JObject)?["original_sound_info"] as JObject)?["duration_in_ms"].ToString();
            }
            // Milliseconds become whole seconds by integer division, so 45678 gives 45. If neither
            // duration field exists, the "0" default gives 0.
            return (int.Parse(duration)/1000);
        }
    }
}
