/*
 * Turns pages from one video site into a parse result holding a title, a thumbnail and direct MP4
 * links by resolution. Embed and player-script URLs are rewritten to the regular page address
 * before base.ParseUrl handles the request. ParserContent then reads the downloaded HTML from
 * parseConfig.PageContent. Request headers come through the AddSourceSpecificHeaders hook, so
 * fetches ask for compressed HTML with a fixed language and user agent.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
  public class RedTubeParser : ParserBase
  {
    public RedTubeParser(AuthenticatorBase authenticator) : base(authenticator)
    {
    }

    public override string GetId(string Url)
    {
      var lastTag = "";
      // Ordinary page URLs carry the id as the path segment after the host, with any fragment or
      // query cut off. Embed and script URLs carry it in the id= query value. Either way the id
      // gets the "red" prefix, for example "red12345".
      if (!Url.Contains("redtube.php?") && !Url.Contains("embed.redtube.com/"))
      {
        lastTag = FindStringBetween(Url, "redtube.com/", "/");
        lastTag = lastTag.Split('#')[0].Split('?')[0];
      }
      else
      {
        lastTag = FindStringBetween(Url, "id=", "&");
      }
      return "red" + lastTag;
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
      if (parseConfig.Url.Contains("redtube.php?") || parseConfig.Url.Contains("embed.redtube.com/"))
      {
        // The embed id is turned into a normal page address so the same HTML layout is parsed for
        // both URL forms.
        parseConfig.Url = "http://www.redtube.com/" + FindStringBetween(parseConfig.Url, "id=", "&");
      }

      return base.ParseUrl(parseConfig);
    }

    public override ParserId GetParserId()
    {
      return ParserId.RedTube;
    }

    public override bool IsUrlSupported(string Url)
    {
      // The URL must contain at least three digits in total, so a bare site address with no
      // numeric id is rejected.
      return base.IsUrlSupported(Url) && ((Url.Contains("redtube.com/") || Url.Contains("redtube.php?")) && Utils.RemoveAllButNumbers(Url).Length > 2);
    }

    public override bool IsTitleSupported(string title)
    {
      return title.Contains(" | ");
    }

    public override string FixTitle(string title)
    {
      // "Clip name | Site" becomes "Clip name". A title without the separator is returned whole.
      return title.Split(new[] {" | "}, StringSplitOptions.None)[0];
    }

    protected override ParseResult ParserContent(ParseConfig parseConfig)
    {
      var title = HttpUtility.HtmlDecode(FixTitle(FindStringBetween(parseConfig.PageContent, "<title>", "</title>")));
      
      return new VideoParseResult(null, FindLinks(parseConfig.PageContent), null, GetSource(), title, 0, GetImageLink(parseConfig.PageContent), "", AuthenticationNeededReason.NoNeed, parseConfig.Url, "", "");
    }

    private List<VideoLink> FindLinks(string PageContent)
    {
      var videoLinks = new List<VideoLink>();
      // Tries query-string pairs such as quality_720p=...& first. Only if none match does it fall
      // back to JSON-style "720p": "...mp4..." entries.
      var matches = Regex.Matches(PageContent, "quality_(?<quality>\\d*)p=(?<link>[^&]*)&");
      var qualities = new List<int>();
      if (matches.Count == 0)
      {
        matches = Regex.Matches(PageContent, "\"(?<quality>\\d*)p\"\\s*:\\s*\"(?<link>[^\"]*\\.mp4[^\"]*)\"");
      }

      foreach (Match match in matches)
      {
        var quality = int.Parse(match.Groups["quality"].Value);
        // Only the first link found for each resolution is kept, and later duplicates are skipped.
        if (!qualities.Contains(quality))
        {
          // Decoding and unescaping "\/" cover both source formats. Protocol-relative links such
          // as "//host/v.mp4" are given an http scheme.
          var link = HttpUtility.UrlDecode(match.Groups["link"].Value).Replace("\\/", "/");
          if (link.StartsWith("//"))
          {
            link = "http:" + link;
          }
          videoLinks.Add(new VideoLink(link, new FormatInfo("mp4", quality, 128, false, false)));
          qualities.Add(quality);
        }
      }
      return videoLinks;
    }

    private string GetImageLink(string PageContent)
    {
      // Reads the og:image meta tag, and the method returns an empty string when the tag is
      // absent.
      var img = Regex.Match(PageContent, "<meta\\s+property=\"og:image\"[^>]*content=\"(?<image>[^\"]*)\"[^>]*/>");
      if (img.Success)
      {
        var imageLink = HttpUtility.HtmlDecode(img.Groups["image"].Value);
        if (imageLink.StartsWith("//"))
        {
          imageLink = "http:" + imageLink;
        }
        return imageLink;
      }
      return "";
    }

    public override string GetSource()
    {
      return "RedTube";
    }

    public override ParseResult EmptyParseResult()
    {
      return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.NoNeed, "", "", "");
    }
  }
}
