using System;
using System.Xml;

namespace Parser.Tasks.Config
{
    public abstract class TaskConfig
    {
        private String m_Dir;
        private String m_Prefix;

        public String Dir { get { return m_Dir; } }
        public String Format { get; set; }
        public String Prefix { get { return m_Prefix; } }

        public TaskConfig(String dir, String format, String prefix)
        {
            m_Dir = dir;
            Format = format;
            m_Prefix = prefix;
        }

        public TaskConfig(XmlElement xmlElement)
        {
            m_Dir = xmlElement.GetElementsByTagName("Dir")[0].InnerText;
            Format = xmlElement.GetElementsByTagName("Format")[0].InnerText;
            m_Prefix = xmlElement.GetElementsByTagName("Prefix")[0].InnerText;
        }

        public abstract TaskConfig Clone();

        public abstract string QualityToString();

        internal virtual XmlNode GetData(XmlDocument doc)
        {
            XmlElement config = doc.CreateElement("Config");
            config.AppendChild(doc.CreateElement("Dir")).InnerText = m_Dir;
            config.AppendChild(doc.CreateElement("Format")).InnerText = Format;
            config.AppendChild(doc.CreateElement("Prefix")).InnerText = m_Prefix;
            return config;
        }
    }
}
