using Configuration;
using Example;
using Parser.Parsers;
using Parser.Parsers.YouTubeParser;
using Parser.Tasks;
using Parser.Tasks.Config;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Parser.Tests
{
    public class DownloadTests
    {
        private class ObservedYouTubeParser : YouTubeParser
        {
            public long FileSize { get; private set; }
            public long BytesPerRequest { get; private set; }

            public ObservedYouTubeParser() : base(null)
            {
            }

            public override long GetBytesPerRequest(long fileSize, long length)
            {
                FileSize = fileSize;
                BytesPerRequest = base.GetBytesPerRequest(fileSize, length);
                return BytesPerRequest;
            }
        }

        private static string Run(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private static string Streams(string file)
        {
            return Run("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + file + "\"").Trim().Replace("\n", ",");
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LocalAviIsCopiedAndConvertedToAPlayableMp4()
        {
            string source = Path.Combine(NewFolder(), "clip.avi");
            Run("ffmpeg", "-nostdin -loglevel error -f lavfi -i testsrc=size=64x48:rate=5 -t 1 -c:v mpeg4 \"" + source + "\"");
            string dir = NewFolder();

            string path = new VideoTask(new ConversionParser(), new VideoTaskConfig(dir, "mp4", VideoQuality.Q480), source, new TasksManager()).Download();

            Assert.Equal(dir, Path.GetDirectoryName(path));
            Assert.EndsWith("clip.mp4", path);
            Assert.Equal("video", Streams(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(dir));
        }

        [Fact]
        public void FailingConversionLeavesTheOriginalAndSaysSo()
        {
            string source = Path.Combine(NewFolder(), "broken.avi");
            File.WriteAllText(source, "no video here");
            string dir = NewFolder();

            IOException error = Assert.Throws<IOException>(() => new VideoTask(new ConversionParser(), new VideoTaskConfig(dir, "mp4", VideoQuality.Q480), source, new TasksManager()).Download());

            Assert.Contains("ffmpeg", error.Message);
            Assert.Equal("no video here", File.ReadAllText(Assert.Single(Directory.GetFiles(dir))));
        }

        [Fact]
        public void RedTubeLinkIsSavedByteForByte()
        {
            Sites.Start();
            string dir = NewFolder();
            string url = "https://www.redtube.com/12345";

            string path = new VideoTask(Program.FindParser(url), new VideoTaskConfig(dir, "mp4", VideoQuality.Q480, "rt-"), url, new TasksManager()).Download();

            Assert.Equal(Path.Combine(dir, "rt-Nice Clip.mp4"), path);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Sites.Folder(), "media.redtube.com", "v_480.mp4")), File.ReadAllBytes(path));

            string removed = "https://www.break.com/video/some-removed-page";
            Assert.Null(new VideoTask(Program.FindParser(removed), new VideoTaskConfig(dir, "mp4", VideoQuality.Q480), removed, new TasksManager()).Download());
        }

        [Fact]
        public void YouTubeVideoAndAudioAreFetchedInPartsAndMerged()
        {
            Sites.Start();
            string dir = NewFolder();
            ObservedYouTubeParser parser = new ObservedYouTubeParser();

            string path = new VideoTask(parser, new VideoTaskConfig(dir, "mp4", VideoQuality.Q720), "https://youtu.be/abcDEF12345", new TasksManager()).Download();

            Assert.True(parser.BytesPerRequest < parser.FileSize);
            Assert.Equal(Path.Combine(dir, "Cats at play.mp4"), path);
            Assert.Equal("video,audio", Streams(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(dir));
        }
    }
}
