namespace Configuration
{
    public class ConfigurationManager
    {
        public static ConfigurationManager Instance { get; } = new ConfigurationManager();

        public bool NeverConvertVideo { get; set; } = false;

        public string Version
        {
            get { return typeof(ConfigurationManager).Assembly.GetName().Version.ToString(); }
        }
    }
}
