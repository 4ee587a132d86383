using AuthenticationManager;
using Configuration;
using Example;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Parser.Parsers.YouTubeSearch;
using Parser.Tasks;
using Parser.Tasks.Config;
using System.Collections.Generic;
using Xunit;

namespace Parser.Tests
{
    public class YouTubeTests
    {
        private class CountingSearchParser : YouTubeSearchResultParser
        {
            public int Calls { get; private set; }

            public CountingSearchParser(AuthenticatorBase authenticator)
                : base(authenticator, new YouTubeParser(authenticator), new YoutubePlaylistParser(authenticator))
            {
            }

            public override ParseResult ParseUrl(ParseConfig parseConfig)
            {
                Calls++;
                return base.ParseUrl(parseConfig);
            }
        }

        private const string Video = "https://rr1.googlevideo.com/videoplayback?id=abcDEF12345&itag=";

        private static List<string> Links(VideoParseResult result)
        {
            return result.VideoLinks.ConvertAll(l => l.Itag + " " + l.FormatInfo.Height + " " + l.FormatInfo.AudioQuality + " " + l.FormatInfo.Is60FPS + " " + l.Url[0]);
        }

        private static void AssertIsTheCatsVideo(VideoParseResult result)
        {
            Assert.Equal("Cats at play", result.Title);
            Assert.Equal("YouTube", result.Source);
            Assert.Equal(30, result.Duration);
            Assert.Equal(new[]
            {
                "18 360 96 False " + Video + "18", "22 720 192 False " + Video + "22", "136 720 -1 False " + Video + "136",
                "298 720 -1 True " + Video + "298", "137 1080 -1 False " + Video + "137&sig=CGFEAHBD",
                "139 0 48 False " + Video + "139", "140 0 128 False " + Video + "140", "141 0 256 False " + Video + "141"
            }, Links(result));
        }

        [Fact]
        public void WatchAndShortUrlsGiveTheKnownStreamsWithTheDecipheredSignature()
        {
            AssertIsTheCatsVideo(Sites.Parse<VideoParseResult>("https://www.youtube.com/watch?v=abcDEF12345"));
            AssertIsTheCatsVideo(Sites.Parse<VideoParseResult>("https://youtu.be/abcDEF12345"));

            VideoParseResult declared = Sites.Parse<VideoParseResult>("https://www.youtube.com/watch?v=declared001");
            Assert.EndsWith("itag=137&sig=HGFEDCBA", declared.VideoLinks[0].Url[0]);
        }

        [Fact]
        public void FallbackHostGivesTheStepsWhenTheLibraryIsNewerThanTheFallbackOrThePlayerHasNoSignatureFunction()
        {
            GlobalConfiguration.Instance.Fallback = "0.1";
            try
            {
                VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.youtube.com/watch?v=fallback0001");
                Assert.EndsWith("itag=137&sig=IHGFEDCBA", result.VideoLinks.Find(l => l.Itag == 137).Url[0]);
            }
            finally
            {
                GlobalConfiguration.Instance.Fallback = "";
            }

            ParserBase.Online = true;
            try
            {
                VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.youtube.com/watch?v=truncated01");
                Assert.EndsWith("itag=137&sig=IHGFEDCBA", result.VideoLinks[0].Url[0]);
            }
            finally
            {
                ParserBase.Online = false;
            }
        }

        [Fact]
        public void ShareAndBreakEmbedAreParsedAsTheYouTubeVideo()
        {
            AssertIsTheCatsVideo(Sites.Parse<VideoParseResult>("https://www.youtube.com/shared?ci=share123"));
            AssertIsTheCatsVideo(Sites.Parse<VideoParseResult>("https://www.break.com/video/yt-clip-4410"));
        }

        [Fact]
        public void SearchGivesItsVideosOrTheArtistPlaylist()
        {
            PlaylistParserResult result = Sites.Parse<PlaylistParserResult>("https://www.youtube.com/results?search_query=funny+cats");

            Assert.Equal("funny cats", result.Title);
            Assert.Equal(new[] { "Cats at play https://www.youtube.com/watch?v=abcDEF12345", "More cats https://www.youtube.com/watch?v=xyz98765432" }, result.Videos.ConvertAll(v => v.Title + " " + v.VideoUrl));
            Assert.Equal("Cat Channel", result.Videos[0].Author);

            PlaylistParserResult artist = Sites.Parse<PlaylistParserResult>("https://www.youtube.com/results?search_query=the+band");
            Assert.Equal("The Band Mix", artist.Title);
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=song0000001", "https://www.youtube.com/watch?v=song0000002" }, artist.Videos.ConvertAll(v => v.VideoUrl));
        }

        [Fact]
        public void NameIsSearchedAndItsFirstResultParsed()
        {
            Assert.IsType<DownloadByNameParser>(Program.FindParser("funny cats"));
            AssertIsTheCatsVideo(Sites.Parse<VideoParseResult>("funny cats"));
        }

        [Fact]
        public void SignInWallIsRetriedOnceWhenLoggedIn()
        {
            Sites.Start();
            AuthenticatorBase authenticator = new AuthenticatorBase();
            authenticator.LoggedInState = LoginStatus.LoggedIn;
            CountingSearchParser parser = new CountingSearchParser(authenticator);

            PlaylistParserResult result = (PlaylistParserResult)parser.ParseUrl(new ParseConfig("https://www.youtube.com/results?search_query=members+only", null));

            Assert.Equal(2, parser.Calls);
            Assert.Null(result.Videos);
        }

        [Fact]
        public void VideoTaskAt720PicksTheSixtyFpsStreamWithTheNearestAudio()
        {
            VideoTask task = new VideoTask(Program.FindParser("https://www.youtube.com/watch?v=abcDEF12345"), new VideoTaskConfig("dir", "mp4", VideoQuality.Q720), "https://www.youtube.com/watch?v=abcDEF12345", new TasksManager());
            Sites.Start();

            VideoLink link = task.FindBestVideoLinkAccordingToConfiguration();

            Assert.Equal(298, link.Itag);
            Assert.Equal(141, link.Audio.Itag);
        }
    }
}
