using System.Collections.Generic;

namespace Parser.Parsers.Base
{
    public class VideoLink
    {
        private List<string> m_Url;
        private FormatInfo m_FormatInfo;
        private int m_Itag;
        private string m_Referrer;

        public List<string> Url { get { return m_Url; } }
        public FormatInfo FormatInfo { get { return m_FormatInfo; } }
        public int Itag { get { return m_Itag; } }
        public string Referrer { get { return m_Referrer; } }
        public VideoLink Audio { get; set; }
        public bool WebmCanBeMergedWithM4A { get; set; }

        public VideoLink(string url, FormatInfo formatInfo)
            : this(new List<string> { url }, formatInfo)
        {
        }

        public VideoLink(List<string> urls, FormatInfo formatInfo)
        {
            m_Url = urls;
            m_FormatInfo = formatInfo;
        }

        public VideoLink(string url, FormatInfo formatInfo, int itag, string referrer)
            : this(url, formatInfo)
        {
            m_Itag = itag;
            m_Referrer = referrer;
        }
    }
}
