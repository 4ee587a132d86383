using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;
using System.Collections.Generic;
using System.Linq;

namespace Parser.Parsers.YouTubeParser
{
    public static class YouTubePlaylistHelper
    {
        public static List<PlaylistVideo> GetPlaylistVideos(string page)
        {
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            JObject data = YouTubeParser.ReadJsonAfter(page, "ytInitialData");
            if (data == null)
            {
                return videos;
            }
            foreach (JProperty renderer in data.Descendants().OfType<JProperty>().Where(p => p.Name == "videoRenderer" || p.Name == "playlistVideoRenderer"))
            {
                JToken video = renderer.Value;
                JArray thumbnails = video["thumbnail"]?["thumbnails"] as JArray;
                videos.Add(new PlaylistVideo(GetText(video["title"]), "https://www.youtube.com/watch?v=" + video["videoId"], GetText(video["lengthText"]),
                    thumbnails != null && thumbnails.Count > 0 ? (string)thumbnails.Last["url"] : "", GetText(video["ownerText"] ?? video["shortBylineText"])));
            }
            return videos;
        }

        private static string GetText(JToken text)
        {
            return (string)(text?["simpleText"] ?? text?["runs"]?[0]?["text"]) ?? "";
        }
    }
}
