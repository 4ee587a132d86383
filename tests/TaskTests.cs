using Configuration;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Tasks;
using Parser.Tasks.Config;
using System.IO;
using System.Xml;
using Xunit;

namespace Parser.Tests
{
    public class TaskTests
    {
        private class ObservedVideoTask : VideoTask
        {
            public ObservedVideoTask(ParserBase parser, TaskConfig config, string url) : base(parser, config, url, new TasksManager())
            {
            }

            public bool ConversionNeeded { get { return m_ConversionNeeded; } }
        }

        private const string FacebookUrl = "fpvo(360)https://video.example/360.mp4fpvo(720)https://video.example/720.mp4|(*)|Holiday";

        [Fact]
        public void FacebookPrivateVideoGivesEveryLinkWithItsHeightAndTheTitle()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>(FacebookUrl);

            Assert.Equal("Holiday", result.Title);
            Assert.Equal("FacebookPrivateOnline", result.Source);
            Assert.Equal(new[] { "https://video.example/360.mp4", "https://video.example/720.mp4" }, result.VideoLinks.ConvertAll(l => l.Url[0]));
            Assert.Equal(new[] { 360, 720 }, result.VideoLinks.ConvertAll(l => l.FormatInfo.Height));
        }

        [Fact]
        public void VideoTaskPicksTheLinkNearestTheAskedHeight()
        {
            VideoTask at480 = new VideoTask(new FacebookPrivateVideoOnlineParser(null), new VideoTaskConfig("dir", "mp4", VideoQuality.Q480), FacebookUrl, new TasksManager());
            VideoTask at1080 = new VideoTask(new FacebookPrivateVideoOnlineParser(null), new VideoTaskConfig("dir", "mp4", VideoQuality.Q1080), FacebookUrl, new TasksManager());

            Assert.Equal(360, at480.FindBestVideoLinkAccordingToConfiguration().FormatInfo.Height);
            Assert.Equal(720, at1080.FindBestVideoLinkAccordingToConfiguration().FormatInfo.Height);
        }

        [Fact]
        public void LocalAviAskedAsMp4IsPickedForConversionUnlessConversionIsOffAndAFileWithoutExtensionKeepsItsName()
        {
            string file = Path.Combine(Path.GetTempPath(), "clip.avi");
            VideoTaskConfig config = new VideoTaskConfig("dir", "mp4", VideoQuality.Q480);
            ObservedVideoTask task = new ObservedVideoTask(new ConversionParser(), config, file);

            VideoLink link = task.FindBestVideoLinkAccordingToConfiguration();

            Assert.Equal("file:" + file, link.Url[0]);
            Assert.True(task.ConversionNeeded);
            Assert.Equal("-i \"in.avi\" -y \"out.mp4\"", task.GetConversionParams("in.avi", "out.mp4"));
            Assert.Equal("clip", new ConversionParser().ParseUrl(new ParseConfig("clip", null)).Title);

            ConfigurationManager.Instance.NeverConvertVideo = true;
            try
            {
                VideoTaskConfig keptConfig = new VideoTaskConfig("dir", "mp4", VideoQuality.Q480);
                ObservedVideoTask kept = new ObservedVideoTask(new ConversionParser(), keptConfig, file);
                Assert.Equal("avi", kept.FindBestVideoLinkAccordingToConfiguration().FormatInfo.Format);
                Assert.False(kept.ConversionNeeded);
                Assert.Equal("avi", keptConfig.Format);
            }
            finally
            {
                ConfigurationManager.Instance.NeverConvertVideo = false;
            }
        }

        [Fact]
        public void TaskConfigsNameTheirQualityAndCloneThemselves()
        {
            Assert.Equal("4K", new VideoTaskConfig("d", "mp4", VideoQuality.Q4K).QualityToString());
            Assert.Equal("720p", new VideoTaskConfig("d", "mp4", VideoQuality.Q720).QualityToString());
            Assert.Equal("128kbps", new AudioTaskConfig("d", "mp3", AudioQuality.Q128).QualityToString());

            AudioTaskConfig clone = (AudioTaskConfig)new AudioTaskConfig("d", "mp3", AudioQuality.Q320, "p-").Clone();
            Assert.Equal(new[] { "d", "mp3", "p-", "Q320" }, new[] { clone.Dir, clone.Format, clone.Prefix, clone.AudioQuality.ToString() });
        }

        [Fact]
        public void VideoTaskWrittenAsXmlIsReadBackWithItsUrlAndConfig()
        {
            XmlDocument doc = new XmlDocument();
            VideoTask task = new VideoTask(new FacebookPrivateVideoOnlineParser(null), new VideoTaskConfig("dir", "webm", VideoQuality.Q1080, "p-"), FacebookUrl, new TasksManager(), "https://ref.example/");
            XmlElement written = (XmlElement)task.GetData(doc);

            VideoTask read = new VideoTask(written, new FacebookPrivateVideoOnlineParser(null), new TasksManager());

            Assert.Equal(written.OuterXml, read.GetData(doc).OuterXml);
            Assert.Contains("<Url>" + FacebookUrl + "</Url>", written.OuterXml);
            Assert.Contains("<VideoQuality>Q1080</VideoQuality>", written.OuterXml);
        }
    }
}
