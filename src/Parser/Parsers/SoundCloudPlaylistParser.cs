/*
 * Lists the tracks of a SoundCloud profile, its track or popular-track pages, or the top chart.
 * ParseUrl strips a mobile m. host before the page is fetched. ParserContent takes the title and
 * og:image from the page, then first asks the JSON stream API for the user id found in the page.
 * It scrapes track anchors from the HTML only when the API yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
  public class SoundCloudPlaylistParser : ParserBase
  {
   public SoundCloudPlaylistParser(AuthenticatorBase authenticator) : base(authenticator)
    {
    }

    public override  bool IsUrlSupported(string Url)
    {
      // A profile address is one whose only slash after the domain is the one ending
      // "soundcloud.com/", as in soundcloud.com/user. /tracks, /popular-tracks and the top chart
      // are also accepted. These are exactly the cases SoundCloudParser turns away.
      return base.IsUrlSupported(Url) && ((Url.Split(new[] {"soundcloud.com/"}, StringSplitOptions.None).Length > 1 && Url.LastIndexOf("/") == Url.IndexOf("soundcloud.com/") + 14) || Regex.Match(Url, "soundcloud.com/[^/]+/tracks/?").Success || Regex.Match(Url, "soundcloud.com/[^/]+/popular\\-tracks/?").Success || Url.EndsWith("://soundcloud.com/charts/top"));
    }

    public override bool IsTitleSupported(string title)
    {
      return title.Contains(" | ");
    }

    public override string FixTitle(string title)
    {
      return title.Split(new []{"|"}, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
    }

    public override bool IsPlaylist(string Url)
    {
      return true;
    }

    public override ParseResult ParseUrl (ParseConfig parseConfig)
    {
      if (parseConfig.Url.StartsWith ("http://m.")) {
        parseConfig.Url = "http://" + parseConfig.Url.Substring (9);
      }
      if (parseConfig.Url.StartsWith ("https://m.")) {
        parseConfig.Url = "https://" + parseConfig.Url.Substring (10);
      }
      return base.ParseUrl (parseConfig);
    }

    public override ParserId GetParserId()
    {
      return ParserId.SoundCloudPlaylist;
    }

    public override string GetSource()
    {
      return "SoundCloud";
    }

    public override ParseResult EmptyParseResult()
    {
      return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NoNeed, "", true, "", false);
    }

    protected override ParseResult ParserContent(ParseConfig parseConfig)
    {
      var title = FixTitle(HttpUtility.HtmlDecode(FindStringBetween(parseConfig.PageContent, "<title>", "</title>")));
      // The user segment is regex-escaped because it is spliced into the anchor pattern in
      // PlaylistFromHTMLResult.
      var userName = Regex.Escape(FindStringBetween(parseConfig.Url, "soundcloud.com/", "/"));
      var userImage = UserImage(parseConfig.PageContent);

      List<PlaylistVideo> playListVideos = PlaylistFromJsonResult(parseConfig.PageContent);

      if (playListVideos.Count == 0)
      {
        if (parseConfig.Url
          .EndsWith("://soundcloud.com/charts/top"))
        {
          // Chart pages list tracks from many users, so the user part of the pattern is widened to
          // any single path segment.
          userName = "[^\\/]+";
        }
        playListVideos = PlaylistFromHTMLResult(parseConfig.PageContent, userName, userImage);
      }

      return new PlaylistParserResult(playListVideos, title, GetSource(), userImage, AuthenticationNeededReason.NoNeed, parseConfig.Url, true, "", false);
    }

    private List<PlaylistVideo> PlaylistFromJsonResult(string PageContent)
    {
      var list = new List<PlaylistVideo>();
      var idMatch = Regex.Match(PageContent, "soundcloud:\\/\\/users:(?<userId>\\d+)\"");
      if (idMatch.Success)
      {
        var json = JsonConvert.DeserializeObject(RetrieveURL("https://api-v2.soundcloud.com/stream/users/" + idMatch.Groups["userId"].Value + "?client_id=" + SoundCloudParser.GetConsumerKey() +"&limit=10000&offset=0&linked_partitioning=1&app_version=1501758712", 0)) as JContainer;
        foreach (var item in json["collection"])
        {
          // Only entries with a track and a permalink are listed.
          if (item["track"] != null && item["track"]["permalink_url"] != null)
          {
            var artist = "";
            if (item["track"]["publisher_metadata"] is JObject && item["track"]["publisher_metadata"]["artist"] != null)
            {
              artist = item["track"]["publisher_metadata"]["artist"].ToString();
            }

            var image = "";
            if (item["track"]["artwork_url"] != null)
            {
              image = item["track"]["artwork_url"].ToString();
            }

            var length = "";
            int milliSeconds;
            // Duration arrives in milliseconds, so 183000 becomes 183 seconds before formatting. A
            // missing or non-numeric value leaves the length empty.
            if (item["track"]["duration"] != null && int.TryParse(item["track"]["duration"].ToString(), out milliSeconds))
            {
              length = Utils.SecondsToString(milliSeconds / 1000);
            }

            list.Add(new PlaylistVideo(item["track"]["title"].ToString(), item["track"]["permalink_url"].ToString(), length, image, artist));
          }
        }
      }
      return list;
    }

    private List<PlaylistVideo> PlaylistFromHTMLResult(string PageContent, string User, string UserImage)
    {
      var playListVideos = new List<PlaylistVideo>();
      // Matches anchors such as <a itemprop="url" href="/user/song">Song</a>. The relative link is
      // made absolute, and the profile image is used as each thumbnail.
      var matches = Regex.Matches(PageContent, "<a\\s*itemprop=\"url\"\\s*href=\"(?<link>\\/" + User + "\\/[^\"]*)\"\\s*>(?<title>[^<]*)<\\/");
      foreach (Match match in matches)
      {
        playListVideos.Add(new PlaylistVideo(match.Groups["title"].Value, "https://soundcloud.com" + match.Groups["link"].Value, "", UserImage, ""));
      }
      return playListVideos;
    }

    private string UserImage(string PageContent)
    {
      var match = Regex.Match(PageContent, "<meta[^>]*property=\"og:image\"[^>]content=\"(?<image>[^\"]*)\"");
      if (match.Success)
      {
        return match.Groups["image"].Value;
      }
      // Returns an empty string when no og:image tag is matched.
      return "";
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

    public override bool IsFormatSupported(string format)
    {
      // Only mp4 is refused.
      return format != "mp4";
    }
  }
}
