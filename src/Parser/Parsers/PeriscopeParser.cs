using Parser.Parsers.Base;
using System;
using System.Collections.Generic;

namespace Parser.Parsers
{
    public static class PeriscopeParser
    {
        public static VideoLink AggregateM3UToVideoLink(string baseUrl, string m3u, int quality, string format)
        {
            List<string> urls = new List<string>();
            foreach (string line in m3u.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string segment = line.Trim();
                if (segment.Length > 0 && !segment.StartsWith("#"))
                {
                    urls.Add(segment.StartsWith("http") ? segment : baseUrl + segment);
                }
            }
            return new VideoLink(urls, new FormatInfo(format, 0, quality));
        }
    }
}
