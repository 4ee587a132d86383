/*
 * Turns a Rutube video page into HLS segment lists. ParserContent resolves the video id, asks the
 * play-options API for a master m3u8 address, then fetches each quality variant listed there and
 * gathers its .ts segment URLs into one VideoLink per variant. Title, thumbnail and duration are
 * scraped from the page HTML by the private helpers. When Online is set, only the first variant is
 * kept and the result is wrapped as a playlist instead of a single video.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
  public class RutubeParser : ParserBase
  {
    public RutubeParser(AuthenticatorBase authenticator) : base(authenticator)
    {
    }

    public override bool IsPlaylist(string Url)
    {
      // Matches ParserContent, which returns a PlaylistParserResult exactly when Online is set.
      return Online;
    }

    public override string GetId(string url)
    {
      // The slash-delimited id gets a prefix, so a /video/abc123/ address gives "rutubeabc123".
      return "rutube" + GetIdSlash(url);
    }

    public override ParserId GetParserId()
    {
      return ParserId.Rutube;
    }

    public override bool IsUrlSupported(string Url)
    {
      return base.IsUrlSupported(Url) && (Url.ToLower().Contains("rutube.ru/video/")
     || Url.ToLower().Contains("rutube.ru/play/embed/"));
    }

    public override bool IsTitleSupported(string title)
    {
      return title.Contains("смотреть онлайн видео, бесплатно");
    }
    
    public override string FixTitle(string title)
    {
      // Keeps the text before the first em dash, so "Clip — rest" becomes "Clip".
      return title.Split('—')[0].Trim();
    }

    protected override ParseResult ParserContent(ParseConfig parseConfig)
    {
      var id = "";
      Match match;
      // For embed links, the canonical /video/ address is found in the page, fetched, and replaces
      // PageContent, so title, image and duration below are read from that page. Without a
      // canonical link an empty result is returned.
      if (parseConfig.Url.ToLower().Contains("rutube.ru/play/embed/"))
      {
        match = Regex.Match(parseConfig.PageContent,
          "<link\\s+rel=\"canonical\"\\s+href=\"(?<link>https?://rutube.ru/video/[^\"]+)\"\\s*/>");
        if (match.Success)
        {
          parseConfig.PageContent = RetrieveURL(match.Groups["link"].Value, 0);
          id = GetIdSlash(match.Groups["link"].Value);
        }
        else
        {
          return EmptyParseResult();
        }
      }
      else
      {
        id = GetIdSlash(parseConfig.Url);
      }

      // The options JSON holds the master playlist address under "m3u8".
      match = Regex.Match(RetrieveURL("http://rutube.ru/api/play/options/" + id + "/?format=json", 0),
        "\"m3u8\"\\s*:\\s*\"(?<url>[^\"]*)\"");

      var jsonUrl = match.Groups["url"].Value;
      // Each variant line in the master playlist carries its size as "=WIDTHxHEIGHT_", so
      // "...?i=1280x720_..." gives height 720. The line break ends the match.
      var urlMatches = Regex.Matches(RetrieveURL(jsonUrl, 0), "(?<link>http[^\"]*=(?<width>\\d+)x(?<height>\\d+)_[^(\n|\r|\r\n)]*)(\n|\r|\r\n)");
      
      var links = new List<VideoLink>();
      
      foreach (Match urlMatch in urlMatches)
      {
        var url = urlMatch.Groups["link"].Value;
        var playlist = RetrieveURL(url, 0);
        
        var urlMain = url.Substring(0, url.LastIndexOf("/") + 1);

        var matches = Regex.Matches(playlist, @"(\n|\r|\r\n)(?<link>[^\s]*\.ts)(\n|\r|\r\n)");
        var videoUrls = new List<string>();
        foreach (Match m in matches)
        {
          videoUrls.Add(urlMain + m.Groups["link"].Value);
        }
        
        // The variant's height, such as 720 above, becomes the quality value.
        var videoLink = new VideoLink(videoUrls, new FormatInfo("mp4", int.Parse(urlMatch.Groups["height"].Value), 128, false, false));
        links.Add(videoLink);
        if (Online)
        {
          break;
        }
      }
      
      var title = TitleFromPage(parseConfig.PageContent);
      var image = GetImage(parseConfig.PageContent);
      var length = GetDuration(parseConfig.PageContent);

      if (Online)
      {
        return new PlaylistParserResult(VideoToPlayListVideos(links, title, image, length), title, GetSource(), GetImage(parseConfig.PageContent), AuthenticationNeededReason.NoNeed, parseConfig.Url, true, "", false);
      }

      return new VideoParseResult(null, links, null,
        GetSource(), title,
        length,
        image, "", AuthenticationNeededReason.NoNeed, parseConfig.Url, "", "");
    }

    private string GetImage(string PageContent)
    {
      var match = Regex.Match(PageContent, "<link\\s*rel=\"image_src\"\\s*href=\"(?<image>[^\"]*)\"");
      if (match.Success)
      {
        return match.Groups["image"].Value;
      }
      return null;
    }

    private int GetDuration(string PageContent)
    {
      var match = Regex.Match(PageContent, "<meta\\s*property\\s*=\\s*\"og:video:duration\"\\s*content\\s*=\\s*\"(?<length>\\d+)\"");
      if (match.Success)
      {
        return int.Parse(match.Groups["length"].Value);
      }
      return 0;
    }

    private string TitleFromPage(string PageContent)
    {
      var match = FindStringBetween(PageContent, "<title", "</title>");
      // The captured text still starts with the rest of the <title tag, so the part after the
      // first '>' is the title. It is then HTML-decoded and cut at the em dash.
      return FixTitle(HttpUtility.HtmlDecode(match.Split('>')[1]));
    }

    private int GetQuality(string url)
    {
      // For "x?i=1280x720_y", the text after "i=" is "1280x720_y", and the part between "x" and
      // "_" gives 720.
      return int.Parse(FindStringBetween(url.Split(new []{"i="}, StringSplitOptions.RemoveEmptyEntries)[1], "x", "_"));
    }

    private string GetIdSlash (string url)
    {
      // Embed and watch URLs put the id after different prefixes. Both cut it at the next slash.
      if (url.ToLower().Contains ("rutube.ru/play/embed/")) {
        return FindStringBetween (url, "rutube.ru/play/embed/", "/");	
      }
      return FindStringBetween (url, "rutube.ru/video/", "/");
    }

    public override string GetSource()
    {
      return "Rutube";
    }

    public override ParseResult EmptyParseResult()
    {
      return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.NoNeed, "", "", "");
    }
  }
}
