using AuthenticationManager;
using Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Parser.Parsers.Base
{
    public abstract class ParserBase
    {
        protected AuthenticatorBase m_Authenticator;
        private string m_LastUrl;

        public static bool Online { get; set; } = false;

        public AuthenticatorBase Authenticator { get { return m_Authenticator; } }

        public ParserBase(AuthenticatorBase authenticator)
        {
            m_Authenticator = authenticator;
        }

        public abstract bool IsTitleSupported(string title);

        public abstract string FixTitle(string title);

        public abstract string GetSource();

        public abstract ParseResult EmptyParseResult();

        protected abstract ParseResult ParserContent(ParseConfig parseConfig);

        public virtual bool IsUrlSupported(string url)
        {
            Uri uri;
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public virtual bool IsPlaylist(string url)
        {
            return false;
        }

        public virtual string GetId(string url)
        {
            return url;
        }

        public virtual ParserId GetParserId()
        {
            return ParserId.Default;
        }

        public virtual bool IsFormatSupported(string format)
        {
            return true;
        }

        public virtual long GetBytesPerRequest(long fileSize, long length)
        {
            return fileSize;
        }

        public virtual ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            return EmptyParseResult();
        }

        protected virtual void AddSourceSpecificHeaders(HttpWebRequest req)
        {
        }

        public virtual ParseResult ParseUrl(ParseConfig parseConfig)
        {
            m_LastUrl = parseConfig.Url;
            try
            {
                parseConfig.PageContent = RetrieveURL(parseConfig.Url, 0);
                return ParserContent(parseConfig);
            }
            catch (Exception e)
            {
                return HandleParseException(e, parseConfig.Url, m_LastUrl);
            }
        }

        protected string RetrieveURL(string url, int timeout)
        {
            m_LastUrl = url;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            if (timeout > 0)
            {
                req.Timeout = timeout;
            }
            AddSourceSpecificHeaders(req);
            if (m_Authenticator != null && m_Authenticator.AddCookieContainer() && (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial()))
            {
                req.CookieContainer = m_Authenticator.GetCookieContainer();
            }
            return GetResponse(req);
        }

        public string GetResponse(HttpWebRequest req)
        {
            using (WebResponse resp = req.GetResponse())
            using (StreamReader reader = new StreamReader(resp.GetResponseStream(), GetEncoding()))
            {
                return reader.ReadToEnd();
            }
        }

        protected Encoding GetEncoding()
        {
            return Encoding.UTF8;
        }

        public static string FindStringBetween(string source, string start, string end)
        {
            int startIndex = source.IndexOf(start, StringComparison.Ordinal);
            if (startIndex < 0)
            {
                return "";
            }
            startIndex += start.Length;
            int endIndex = source.IndexOf(end, startIndex, StringComparison.Ordinal);
            return endIndex < 0 ? source.Substring(startIndex) : source.Substring(startIndex, endIndex - startIndex);
        }

        public static string FindStringBetween(string source, string start, char end)
        {
            return FindStringBetween(source, start, end.ToString());
        }

        protected List<PlaylistVideo> VideoToPlayListVideos(List<VideoLink> links, string title, string image, int length)
        {
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            foreach (VideoLink link in links)
            {
                videos.Add(new PlaylistVideo(title, link.Url[0], Utils.SecondsToString(length), image, ""));
            }
            return videos;
        }
    }
}
