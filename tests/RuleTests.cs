using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Xunit;

namespace Parser.Tests
{
    public class RuleTests
    {
        [Fact]
        public void FindStringBetweenReadsToTheEndWhereNoEndFollowsAndGivesEmptyWithoutStart()
        {
            Assert.Equal("12345", ParserBase.FindStringBetween("https://www.redtube.com/12345/x", "redtube.com/", "/"));
            Assert.Equal("12345", ParserBase.FindStringBetween("https://www.redtube.com/12345", "redtube.com/", "/"));
            Assert.Equal("", ParserBase.FindStringBetween("https://www.youtube.com/results?q=cats", "search_query=", '&'));
        }

        [Fact]
        public void BaseAcceptsOnlyAbsoluteWebUrls()
        {
            YouTubeParser parser = new YouTubeParser(null);

            Assert.True(parser.IsUrlSupported("https://www.youtube.com/embed/abcDEF12345"));
            Assert.False(parser.IsUrlSupported("ftp://www.youtube.com/watch?v=abcDEF12345"));
            Assert.False(parser.IsUrlSupported("www.youtube.com/watch?v=abcDEF12345"));
        }

        [Fact]
        public void VersionsAndDurationsAreCompared()
        {
            Assert.True(Utils.IsNewerVersion("1.0.0.0", "0.9"));
            Assert.False(Utils.IsNewerVersion("1.0.0.0", "1.0.0.0"));
            Assert.False(Utils.IsNewerVersion("1.0.0.0", ""));
            Assert.Equal("1:05", Utils.SecondsToString(65));
            Assert.Equal("1:02:05", Utils.SecondsToString(3725));
        }

        [Fact]
        public void YouTubeAsksForTenSecondsOfMediaAtOnceAndTheWholeFileWithoutADuration()
        {
            YouTubeParser parser = new YouTubeParser(null);

            Assert.Equal(1000, parser.GetBytesPerRequest(3000, 30));
            Assert.Equal(3000, parser.GetBytesPerRequest(3000, 5));
            Assert.Equal(3000, parser.GetBytesPerRequest(3000, 0));
        }

        [Fact]
        public void PlaylistSegmentsAreJoinedToTheBaseUrl()
        {
            VideoLink link = PeriscopeParser.AggregateM3UToVideoLink("https://cdn.example/hls/", "#EXTM3U\n#EXTINF:10,\nseg0.mp3\r\n#EXTINF:10,\nhttps://other.example/seg1.mp3\n", 96, "mp3");

            Assert.Equal(new[] { "https://cdn.example/hls/seg0.mp3", "https://other.example/seg1.mp3" }, link.Url);
            Assert.Equal(96, link.FormatInfo.AudioQuality);
        }
    }
}
