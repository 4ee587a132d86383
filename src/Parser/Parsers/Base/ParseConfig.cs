using Parser.Tasks.Config;

namespace Parser.Parsers.Base
{
    public class ParseConfig
    {
        private TaskConfig m_Config;

        public string Url { get; set; }
        public string PageContent { get; set; }
        public int Depth { get; set; }
        public TaskConfig Config { get { return m_Config; } }

        public ParseConfig(string url, TaskConfig config, int depth = 0)
        {
            Url = url;
            m_Config = config;
            Depth = depth;
        }

        public ParseConfig Clone()
        {
            return (ParseConfig)MemberwiseClone();
        }
    }
}
