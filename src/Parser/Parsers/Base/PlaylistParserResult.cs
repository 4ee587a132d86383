using AuthenticationManager;
using System.Collections.Generic;

namespace Parser.Parsers.Base
{
    public class PlaylistParserResult : ParseResult
    {
        private List<PlaylistVideo> m_Videos;

        public List<PlaylistVideo> Videos { get { return m_Videos; } }

        public PlaylistParserResult(List<PlaylistVideo> videos, string title, string source, string image, AuthenticationNeededReason authenticationNeededReason, string url, bool flag1 = true, string author = "", bool flag2 = false)
            : base(source, title, authenticationNeededReason, url)
        {
            m_Videos = videos;
        }
    }
}
