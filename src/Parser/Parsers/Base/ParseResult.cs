using AuthenticationManager;

namespace Parser.Parsers.Base
{
    public abstract class ParseResult
    {
        private string m_Source;
        private string m_Title;
        private string m_Url;
        private AuthenticationNeededReason m_AuthenticationNeededReason;

        public string Source { get { return m_Source; } }
        public string Title { get { return m_Title; } }
        public string Url { get { return m_Url; } }
        public AuthenticationNeededReason AuthenticationNeededReason { get { return m_AuthenticationNeededReason; } }

        protected ParseResult(string source, string title, AuthenticationNeededReason authenticationNeededReason, string url)
        {
            m_Source = source;
            m_Title = title;
            m_AuthenticationNeededReason = authenticationNeededReason;
            m_Url = url;
        }
    }
}
