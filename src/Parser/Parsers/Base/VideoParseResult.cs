using AuthenticationManager;
using System.Collections.Generic;

namespace Parser.Parsers.Base
{
    public class VideoParseResult : ParseResult
    {
        private string m_RelatedSetLink;
        private List<VideoLink> m_VideoLinks;
        private int m_Duration;
        private string m_Artist;

        public string RelatedSetLink { get { return m_RelatedSetLink; } }
        public List<VideoLink> VideoLinks { get { return m_VideoLinks; } }
        public int Duration { get { return m_Duration; } }
        public string Artist { get { return m_Artist; } }

        public VideoParseResult(string relatedSetLink, List<VideoLink> videoLinks, object unused, string source, string title, int duration = 0, string thumbnail = "", string artist = "", AuthenticationNeededReason authenticationNeededReason = AuthenticationNeededReason.None, string url = "", string extra1 = "", string extra2 = "")
            : base(source, title, authenticationNeededReason, url)
        {
            m_RelatedSetLink = relatedSetLink;
            m_VideoLinks = videoLinks;
            m_Duration = duration;
            m_Artist = artist;
        }
    }
}
