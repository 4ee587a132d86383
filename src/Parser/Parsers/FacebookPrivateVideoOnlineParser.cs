/*
 * Turns a packed pseudo-URL into a video result without any network access. The URL holds one or
 * more "fpvo(HEIGHT)LINK" entries, optionally followed by "|(*)|" and a title. ParseUrl hands the
 * whole string to ParserContent, which splits out each link with its height as an mp4 format.
 * GetId reuses the same "|(*)|" separator to find an embedded video id, and otherwise hashes the
 * URL.
 */
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Parser.Parsers
{
    public class FacebookPrivateVideoOnlineParser : ParserBase
    {
        public FacebookPrivateVideoOnlineParser(AuthenticatorBase authenticator) : base(authenticator)
        {
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string GetId(string Url)
        {
            // When a "|(*)|videoid=" marker is present, the id is the text after its last
            // occurrence. Otherwise the id is "fpvo" plus the MD5 of the whole URL, so the same
            // string always maps to the same id.
            if (Url.Contains("|(*)|videoid="))
            {
                return Url.Split(new string[] { "|(*)|videoid=" }, StringSplitOptions.RemoveEmptyEntries).Last();
            }
            return "fpvo" + GlobalConfiguration.MD5(Url);
        }

        public override bool IsUrlSupported(string Url)
        {
            return Url.StartsWith("fpvo(");
        }

        public override ParserId GetParserId() => ParserId.FacebookPrivateOnline;

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            return ParserContent(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            string[] bigParts = parseConfig.Url.Split(new string[] { "|(*)|" }, StringSplitOptions.None);


            var theLinks = new List<VideoLink>();
            string extension = "mp4";
            // Only the text before the first "|(*)|" holds links. For example,
            // "fpvo(720)Afpvo(360)B|(*)|Clip" yields link A at height 720 and link B at 360. An
            // entry whose text before ")" is not an integer makes int.Parse throw.
            foreach (string part in bigParts[0].Split(new string[] { "fpvo(" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int closeBrace = part.IndexOf(')');
                string link = part.Substring(closeBrace + 1);
                int height = int.Parse(part.Substring(0, closeBrace));
                theLinks.Add(new VideoLink(link, new FormatInfo(extension, height, 128, false, false)));
            }

            string videoTitle;
            // The second segment, if any, is the title; without a separator the title falls back
            // to "Facebook".
            if (bigParts.Length > 1)
            {
                videoTitle = bigParts[1];
            }
            else
            {
                videoTitle = "Facebook";
            }

            return new VideoParseResult(null, theLinks, null, GetSource(), videoTitle, 0, null, "", AuthenticationNeededReason.NONE, parseConfig.Url, "", "");
        }


        public override string GetSource()
        {
            return "FacebookPrivateOnline";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.NONE, "", "", "");
        }
    }
}
