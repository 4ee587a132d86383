using Parser.Parsers.Base;
using Parser.Tasks.Config;
using System;
using System.Xml;

namespace Parser.Tasks
{
    public abstract class DownloadTask
    {
        protected TaskConfig m_Config;
        protected bool m_ConversionNeeded;
        private ParserBase m_Parser;
        private string m_Url;
        private string m_Referrer;
        private TasksManager m_TasksManager;
        private ParseResult m_ParseResult;

        public ParseResult ParseResult
        {
            get
            {
                if (m_ParseResult == null)
                {
                    m_ParseResult = m_Parser.ParseUrl(new ParseConfig(m_Url, m_Config));
                }
                return m_ParseResult;
            }
        }

        public VideoParseResult VidParseResult
        {
            get { return ParseResult as VideoParseResult; }
        }

        public DownloadTask(ParserBase parser, TaskConfig config, string url, TasksManager tasksManager, String referrer = null)
        {
            m_Parser = parser;
            m_Config = config;
            m_Url = url;
            m_TasksManager = tasksManager;
            m_Referrer = referrer;
        }

        public DownloadTask(XmlElement t, ParserBase parser, TasksManager tasksManager)
            : this(parser, null, t.GetElementsByTagName("Url")[0].InnerText, tasksManager, t.GetElementsByTagName("Referrer")[0].InnerText)
        {
        }

        public virtual VideoLink FindBestVideoLinkAccordingToConfiguration()
        {
            return null;
        }

        public abstract string GetConversionParams(string originalFile, string convertedFilePath);

        public XmlNode GetData(XmlDocument doc)
        {
            XmlElement task = doc.CreateElement("Task");
            task.AppendChild(doc.CreateElement("Url")).InnerText = m_Url;
            task.AppendChild(doc.CreateElement("Referrer")).InnerText = m_Referrer;
            task.AppendChild(m_Config.GetData(doc));
            return task;
        }
    }
}
