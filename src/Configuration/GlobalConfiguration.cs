using System.Text;

namespace Configuration
{
    public class GlobalConfiguration
    {
        public static GlobalConfiguration Instance { get; } = new GlobalConfiguration();

        public string ErrorLogId { get; set; } = "";

        public string Fallback { get; set; } = "";

        public bool Limited
        {
            get { return true; }
        }

        public static string MD5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
            return System.Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
