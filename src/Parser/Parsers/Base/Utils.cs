using System;
using System.Linq;

namespace Parser.Parsers.Base
{
    public static class Utils
    {
        public static string RemoveAllButNumbers(string text)
        {
            return new string(text.Where(char.IsDigit).ToArray());
        }

        public static string SecondsToString(int seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            if (time.TotalHours >= 1)
            {
                return (int)time.TotalHours + ":" + time.ToString("mm\\:ss");
            }
            return time.Minutes + ":" + time.ToString("ss");
        }

        public static bool IsNewerVersion(string version, string other)
        {
            Version first, second;
            return Version.TryParse(version, out first) && Version.TryParse(other, out second) && first > second;
        }
    }
}
