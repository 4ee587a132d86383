/*
 * Wraps a local file path as a single-link VideoParseResult, so the download and conversion
 * pipeline can treat it like a parsed page. ParseUrl skips the base implementation and builds the
 * result from the path alone, and IsUrlSupported accepts any string.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;

namespace Parser.Parsers
{
    public class ConversionParser : ParserBase
    {
        public ConversionParser() : base(null) { }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<VideoLink> links = new List<VideoLink>();
            // The format is the lowercased extension, e.g. "C:\v\clip.MKV" gives "mkv" and the
            // link "file:C:\v\clip.MKV". A path with no dot uses the whole path as the format.
            links.Add(new VideoLink("file:" + parseConfig.Url, new FormatInfo(parseConfig.Url.Substring(parseConfig.Url.LastIndexOf('.') + 1).ToLower(), 480, 256)));
            // The title is the text after the last backslash with its last extension removed, e.g.
            // "clip"; a name with no dot is kept whole.
            string title = parseConfig.Url.Substring(parseConfig.Url.LastIndexOf('\\') + 1);
            title = title.LastIndexOf('.') < 0 ? title : title.Substring(0, title.LastIndexOf('.'));
            return new VideoParseResult(null, links, null, GetSource(), title, 0, "", "", AuthenticationNeededReason.None, parseConfig.Url);
        }

        public override bool IsUrlSupported(String Url)
        {
            return true;
        }

        public override string GetSource()
        {
            return "Local File";
        }

        public override bool IsTitleSupported(String title)
        {
            return false;
        }

        public override String FixTitle(String title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "");
        }
    }
}
