using AuthenticationManager;
using Configuration;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Parser.Parsers.YouTubeSearch;
using Parser.Tasks;
using Parser.Tasks.Config;
using Stubs.Sites;
using System;
using System.Collections.Generic;
using System.IO;

namespace Example
{
    public class Program
    {
        public static ParserBase FindParser(string url)
        {
            AuthenticatorBase authenticator = new AuthenticatorBase();
            YouTubeParser youTubeParser = new YouTubeParser(authenticator);
            YoutubePlaylistParser youtubePlaylistParser = new YoutubePlaylistParser(authenticator);
            if (File.Exists(url))
            {
                return new ConversionParser();
            }
            List<ParserBase> parsers = new List<ParserBase>
            {
                new YouTubeShare(authenticator, youTubeParser),
                new YouTubeSearchResultParser(authenticator, youTubeParser, youtubePlaylistParser),
                youtubePlaylistParser,
                youTubeParser,
                new BreakParser(youTubeParser, authenticator),
                new RedTubeParser(authenticator),
                new BilibiliParser(authenticator),
                new BilibiliPlaylistParser(authenticator),
                new RutubeParser(authenticator),
                new SoundCloudParser(authenticator),
                new SoundCloudPlaylistParser(authenticator),
                new DailyMotionSearchParser(authenticator),
                new FacebookPrivateVideoOnlineParser(authenticator),
                new InstagramAudioParser(authenticator),
                new InstagramStoryParser(authenticator, false)
            };
            ParserBase parser = parsers.Find(p => p.IsUrlSupported(url));
            if (parser == null && !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return new DownloadByNameParser(authenticator, youTubeParser);
            }
            return parser;
        }

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example URL [FOLDER [FORMAT [QUALITY]]]");
                return 1;
            }
            string sites = Environment.GetEnvironmentVariable("SITES");
            if (!string.IsNullOrEmpty(sites))
            {
                SiteServer.Serve(sites);
            }
            ParserBase parser = FindParser(args[0]);
            if (parser == null)
            {
                Console.WriteLine("No parser supports " + args[0]);
                return 1;
            }
            if (args.Length > 1)
            {
                string format = args.Length > 2 ? args[2] : "mp4";
                VideoQuality quality = args.Length > 3 ? Enum.Parse<VideoQuality>("Q" + args[3]) : VideoQuality.Q720;
                Console.WriteLine(new VideoTask(parser, new VideoTaskConfig(args[1], format, quality), args[0], new TasksManager()).Download() ?? "No link fits");
                return 0;
            }
            ParseResult result = parser.ParseUrl(new ParseConfig(args[0], null));
            Console.WriteLine("Title: " + result.Title);
            Console.WriteLine("Source: " + result.Source);
            if (result is VideoParseResult video && video.VideoLinks != null)
            {
                foreach (VideoLink link in video.VideoLinks)
                {
                    Console.WriteLine(link.FormatInfo.Format + " " + link.FormatInfo.Height + "p audio " + link.FormatInfo.AudioQuality + ": " + link.Url[0]);
                }
            }
            if (result is PlaylistParserResult playlist && playlist.Videos != null)
            {
                foreach (PlaylistVideo entry in playlist.Videos)
                {
                    Console.WriteLine(entry.Title + ": " + entry.VideoUrl);
                }
            }
            return 0;
        }
    }
}
