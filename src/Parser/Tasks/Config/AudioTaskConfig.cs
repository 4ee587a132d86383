/*
 * Task configuration that adds an audio quality to the base TaskConfig. The value comes either
 * from the constructor or from an XML element. GetData writes it back as an AudioQuality child in
 * the same form the XML constructor reads, so the setting survives a save and load.
 */
using System;
using System.Xml;

namespace Parser.Tasks.Config
{
    public class AudioTaskConfig : TaskConfig
    {
        private Configuration.AudioQuality m_AudioQuality;
        public Configuration.AudioQuality AudioQuality { get { return m_AudioQuality; } }

        public AudioTaskConfig(String dir, String format, Configuration.AudioQuality audioQuality, String prefix="") : base(dir, format, prefix)
        {
            m_AudioQuality = audioQuality;
        }
        
        public AudioTaskConfig(XmlElement xmlElement)
            : base(xmlElement)
        {
            // The first AudioQuality element must exist and its text must be the name of an
            // AudioQuality enum member.
            m_AudioQuality = (Configuration.AudioQuality)Enum.Parse(typeof(Configuration.AudioQuality), xmlElement.GetElementsByTagName("AudioQuality")[0].InnerText);
        }

        public override TaskConfig Clone()
        {
            // Builds a new config from the current values.
            return new AudioTaskConfig(Dir, Format, m_AudioQuality, Prefix);
        }

        public override string QualityToString()
        {
            // Drops the first character of the enum member name and appends "kbps"; a member named
            // Q128 would give "128kbps".
            return m_AudioQuality.ToString().Substring(1) + "kbps";
        }

        internal override XmlNode GetData(XmlDocument doc)
        {
            XmlNode dlData = base.GetData(doc);

            XmlElement Quality = doc.CreateElement("AudioQuality");
            // Written as the member name so that Enum.Parse in the XML constructor can read it
            // back.
            Quality.InnerText = m_AudioQuality.ToString();
            dlData.AppendChild(Quality);

            return dlData;
        }
    }
}
