/*
 * Parses a single SoundCloud track into audio links. ParseUrl replaces the page address with a
 * call to the api-v2 resolve endpoint, which carries the original address and a client id.
 * ParserContent therefore reads title, duration and track id from the returned JSON, and reads the
 * original address back out of the url= parameter when it needs it. Stream links come from the
 * streams endpoint. If that request throws a WebException, they come from the transcodings listed
 * on the original page instead.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
  public class SoundCloudParser : ParserBase
  {
    public SoundCloudParser(AuthenticatorBase authenticator) : base(authenticator)
    {
    }

    public override string GetId(string Url)
    {
      return "sc" + FindStringBetween(Url, "soundcloud.com/", "/");
    }

    public override ParserId GetParserId()
    {
      return ParserId.SoundCloud;
    }

    internal static string GetConsumerKey()
    {
      // Returns the configured ErrorLogId whenever it is set, otherwise the fixed fallback value.
      // SoundCloudPlaylistParser uses the same value.
      if (!string.IsNullOrEmpty(GlobalConfiguration.Instance.ErrorLogId))
      {
        return GlobalConfiguration.Instance.ErrorLogId;
      }
      return "YOUR_SOUNDCLOUD_CLIENT_ID";
    }

    public override bool IsUrlSupported(string Url)
    {
      // "soundcloud.com/" is 15 characters, so the last slash must come after its own slash, as in
      // soundcloud.com/user/track. Search, group and set addresses are rejected (sets are checked
      // before any query string). So are track-list and top-chart addresses, which
      // SoundCloudPlaylistParser accepts.
      return base.IsUrlSupported(Url) && Url.Split(new[] {"soundcloud.com/"}, StringSplitOptions.None).Length > 1 && Url.LastIndexOf("/") > Url.IndexOf("soundcloud.com/") + 14 && !Url.Contains("?q=") && !Url.Contains("soundcloud.com/groups/") && Url.Split('?')[0].Split(new[] {"/sets/"}, StringSplitOptions.None).Length <= 1 && !Url.EndsWith("/tracks/") && !Url.EndsWith("/tracks") && !Url.EndsWith("/popular-tracks/") && !Url.EndsWith("/popular-tracks") && !Url.EndsWith("://soundcloud.com/charts/top");
    }

    public override bool IsTitleSupported(string title)
    {
      return title.Contains(" | ");
    }

    public override string FixTitle(string title)
    {
      return title.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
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
      parseConfig.Url = "https://api-v2.soundcloud.com/resolve?url=" + HttpUtility.UrlEncode(parseConfig.Url) + "&client_id=" + GetConsumerKey();
      return base.ParseUrl(parseConfig);
    }

    public override ParseResult HandleParseException(Exception e, string url, string lastUrl)
    {
      // An HTTP error status is reported as a private link rather than a general failure.
      if (e is WebException && ((WebException) e).Status == WebExceptionStatus.ProtocolError)
      {
        return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.PrivateLink, "", "", "");
      }
      return base.HandleParseException(e, url, lastUrl);
    }

    protected override ParseResult ParserContent(ParseConfig parseConfig)
    {
      var PageContent = parseConfig.PageContent;
      var titleIndex = PageContent.IndexOf("\"title\":\"");
      var title = "SoundCloud";
      // The scan starts after the 9-character "title":" key and stops at the first quote not
      // preceded by a backslash, so an escaped \" inside the title does not end it. If no such
      // quote is found, the title stays "SoundCloud".
      for (var i = titleIndex + 9; i < PageContent.Length; i++)
      {
        if (PageContent[i] == '"' && PageContent[i - 1] != '\\')
        {
          title = PageContent.Substring(titleIndex + 9, i - titleIndex - 9);
          title = title.Replace("\\\"", "\"");
          break;
        }
      }

      var duration = 0;
      // Duration is in milliseconds, so 215000 becomes 215 seconds. An unparsable value leaves 0.
      int.TryParse(FindStringBetween(PageContent, "\"duration\":", ","), out duration);
      duration /= 1000;

      var idMatch = Regex.Match(PageContent, "\"id\"\\s*:\\s*(?<id>\\d+)\\,");

      var links = new List<VideoLink>();
      if (idMatch.Success)
      {
        // Without a secret_token in the JSON, the literal "None" is sent.
        var secret = "None";
        var secretMatch = Regex.Match(PageContent, "\\?secret_token=(?<secret>[^\"]*)\"");
        if (secretMatch.Success)
        {
          secret = secretMatch.Groups["secret"].Value;
        }
        try
        {
          var urlsM3U8 = RetrieveURL("http://api-v2.soundcloud.com/media/soundcloud:tracks:" + idMatch.Groups["id"].Value + "/streams?client_id=" + GetConsumerKey() + "&secret_token=" + secret, 0);

          var parts = urlsM3U8.Split(',');

          foreach (var part in parts)
          {
            var m3U8 = Regex.Match(part, "\"http[^\"]*_(?<quality>\\d+)_[^\"]*\"\\s*:\\s*\"(?<value>[^\"]*)\"");
            if (m3U8.Success)
            {
              var quality = int.Parse(m3U8.Groups["quality"].Value);
              var value = m3U8.Groups["value"].Value.Replace("\\u0026", "&");
              links.Add(new VideoLink(value, new FormatInfo("mp3", quality, quality, false, false)));
            }
          }
        }
        catch (WebException)
        {
          // The original address is decoded from url=, that page is fetched, and its
          // "transcodings" array is read. Each entry's url, requested with the client id, returns
          // JSON whose url is either an m3u8 playlist or a direct link. A playlist is aggregated
          // by PeriscopeParser and added only when it has segments.
          var linksMatch = Regex.Match(RetrieveURL(HttpUtility.UrlDecode(FindStringBetween(parseConfig.Url, "url=", "&")), 0), "\"transcodings\":(?<links>\\[[^\\]]*\\])");
          if (linksMatch.Success)
          {
            var urls = JsonConvert.DeserializeObject(linksMatch.Groups["links"].Value) as JContainer;
            foreach (JObject jo in urls)
            {
              var tempUrl = jo["url"].ToString();
              var stream = JsonConvert.DeserializeObject(RetrieveURL(tempUrl + "?client_id=" + GetConsumerKey(), 0)) as JObject;
              var link = stream["url"].ToString();
              if (link.Contains(".m3u8"))
              {
                var m3Url = RetrieveURL(link, 0);
                var periscopeLink = PeriscopeParser.AggregateM3UToVideoLink("", m3Url, 128, "mp3");
                if (periscopeLink.Url.Count > 0)
                  links.Add(periscopeLink);
              }
              else
              {
                links.Add(new VideoLink(stream["url"].ToString(), new FormatInfo("mp3", 0, 128, false, false)));
              }
            }
          }
        }
      }

      var image = FindStringBetween(PageContent, "\"artwork_url\":\"", "\"");
      if (string.IsNullOrEmpty(image))
      {
        image = FindStringBetween(PageContent, "\"avatar_url\":\"", "\"");
      }
      var realArtist = "";
      // Text before the first hyphen is taken as the artist, so "Artist - Song" gives "Artist".
      if (title.Contains("-"))
      {
        realArtist = title.Substring(0, title.IndexOf('-')).Trim();
      }

      return new VideoParseResult(GetRelatedSoundSetLink(parseConfig.Url), links, null, GetSource(), title, duration,
        image, realArtist, AuthenticationNeededReason.NoNeed, parseConfig.Url, "", "");
    }

    private string GetRelatedSoundSetLink(string url)
    {
      url = FindStringBetween(url, "url=", "&");
      if (string.IsNullOrEmpty(url))
      {
        return null;
      }

      url = HttpUtility.UrlDecode(url);
      var setMatch = Regex.Match(url, "[\\?&]in=(?<relatedSet>[^&\\?]*/sets/[^&\\?$]*)(&|$)");
      if (setMatch.Success)
      {
        return "https://soundcloud.com/" + setMatch.Groups["relatedSet"].Value;
      }
      return null;
    }

    public override string GetSource()
    {
      return "SoundCloud";
    }

    public override ParseResult EmptyParseResult()
    {
      return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.NoNeed, "", "", "");
    }

    public override bool IsFormatSupported(string format)
    {
      return format != "mp4";
    }
  }
}
