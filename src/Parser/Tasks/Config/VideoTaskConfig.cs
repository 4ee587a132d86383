/*
 * Adds a video quality to the base task settings, set from values or read from an XML element, and
 * writes it back as a VideoQuality child so the XML constructor can reload it.
 */
using System;
using System.Xml;

namespace Parser.Tasks.Config
{
    public class VideoTaskConfig : TaskConfig
    {
        private Configuration.VideoQuality m_VideoQuality;
        public Configuration.VideoQuality VideoQuality { get { return m_VideoQuality; } }

        public VideoTaskConfig(String dir, String format, Configuration.VideoQuality videoQuality, String prefix="") : base(dir, format, prefix)
        {
            m_VideoQuality = videoQuality;
        }

        public VideoTaskConfig(XmlElement xmlElement)
            : base(xmlElement)
        {
            // Parses the text of the first VideoQuality element as an enum member name; Enum.Parse
            // throws if the text names no member.
            m_VideoQuality = (Configuration.VideoQuality)Enum.Parse(typeof(Configuration.VideoQuality), xmlElement.GetElementsByTagName("VideoQuality")[0].InnerText);
        }

        public override TaskConfig Clone()
        {
            return new VideoTaskConfig(Dir, Format, m_VideoQuality, Prefix);
        }

        public override string QualityToString()
        {
            if (m_VideoQuality == Configuration.VideoQuality.Q4K)
                return "4K";
            if (m_VideoQuality == Configuration.VideoQuality.Q8K)
                return "8K";
            // Other members lose their first character and gain "p", so a member named Q1080 would
            // give "1080p".
            return m_VideoQuality.ToString().Substring(1) + "p";
        }
        
        internal override XmlNode GetData(XmlDocument doc)
        {
            XmlNode dlData = base.GetData(doc);

            XmlElement Quality = doc.CreateElement("VideoQuality");
            // Written as the enum name rather than QualityToString's text, so the XML constructor
            // can parse it back.
            Quality.InnerText = m_VideoQuality.ToString();
            dlData.AppendChild(Quality);

            return dlData;
        }
    }
}
