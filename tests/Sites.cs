using Example;
using Parser.Parsers.Base;
using Stubs.Sites;
using System;
using System.IO;

namespace Parser.Tests
{
    public static class Sites
    {
        public static string Folder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "sites")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "sites");
        }

        public static void Start()
        {
            SiteServer.Serve(Folder());
        }

        public static T Parse<T>(string url) where T : ParseResult
        {
            Start();
            return (T)Program.FindParser(url).ParseUrl(new ParseConfig(url, null));
        }
    }
}
