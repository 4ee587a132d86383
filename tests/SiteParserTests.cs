using AuthenticationManager;
using Parser.Parsers;
using Parser.Parsers.Base;
using System.Collections.Generic;
using Xunit;

namespace Parser.Tests
{
    public class SiteParserTests
    {
        private static List<string> Urls(VideoParseResult result)
        {
            return result.VideoLinks.ConvertAll(l => l.FormatInfo.Format + " " + l.FormatInfo.Height + " " + l.FormatInfo.AudioQuality + " " + l.Url[0]);
        }

        private static List<string> Entries(PlaylistParserResult result)
        {
            return result.Videos.ConvertAll(v => v.Title + " " + v.VideoUrl);
        }

        [Fact]
        public void BreakGivesTheMp4LinksOfThePage()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.break.com/video/funny-cat-2931");

            Assert.Equal("Funny Cat", result.Title);
            Assert.Equal(new[] { "mp4 480 128 http://media.break.com/cat_480.mp4?x=1" }, Urls(result));
        }

        [Fact]
        public void RedTubeGivesOneLinkAQualityAndTheTitleWithoutTheSiteName()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.redtube.com/12345");

            Assert.Equal("Nice Clip", result.Title);
            Assert.Equal(new[] { "mp4 480 128 https://media.redtube.com/v_480.mp4?t=1", "mp4 720 128 https://media.redtube.com/v_720.mp4?t=1" }, Urls(result));
        }

        [Fact]
        public void BilibiliVideoGivesTheLinksOfTheSignedPlayurlAnswers()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.bilibili.com/video/av170001/");

            Assert.Equal("Cat video", result.Title);
            Assert.Equal(125, result.Duration);
            Assert.Equal(new[] { "flv 1080 128 https://cn.bilivideo.com/cat.flv", "mp4 360 128 https://cn.bilivideo.com/cat.mp4" }, Urls(result));
        }

        [Fact]
        public void BilibiliEpisodeGivesTheDashVideosWithoutPortedHostsAndTheAudio()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.bilibili.com/bangumi/play/ep1001");

            Assert.Equal(new[] { "mp4 720 -1 https://upos.bilivideo.com/v720.m4s", "mp4 360 -1 https://upos.bilivideo.com/v360.m4s", "m4a 0 132 https://upos.bilivideo.com/a.m4s" }, Urls(result));
            Assert.Equal("https://www.bilibili.com/bangumi/play/ep1001", result.VideoLinks[0].Referrer);
        }

        [Fact]
        public void BilibiliSeasonGivesItsEpisodes()
        {
            PlaylistParserResult result = Sites.Parse<PlaylistParserResult>("https://www.bilibili.com/bangumi/play/ss2001");

            Assert.Equal("The Season", result.Title);
            Assert.Equal(new[] { "Episode 1 - Start https://www.bilibili.com/bangumi/play/ep1001/", "Episode 2 - End https://www.bilibili.com/bangumi/play/ep1002/" }, Entries(result));
        }

        [Fact]
        public void RutubeGivesOneLinkAQualityWithItsPartsAndOnlineAPlaylist()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://rutube.ru/video/abc123/");

            Assert.Equal("Film Day", result.Title);
            Assert.Equal(95, result.Duration);
            Assert.Equal(new[] { 360, 720 }, result.VideoLinks.ConvertAll(l => l.FormatInfo.Height));
            Assert.Equal(new[] { "http://bl.rutube.ru/route/seg-1-1280x720.ts", "http://bl.rutube.ru/route/seg-2-1280x720.ts" }, result.VideoLinks[1].Url);

            ParserBase.Online = true;
            try
            {
                PlaylistParserResult playlist = Sites.Parse<PlaylistParserResult>("https://rutube.ru/video/abc123/");
                Assert.Equal(new[] { "Film Day http://bl.rutube.ru/route/seg-1-640x360.ts" }, Entries(playlist));
            }
            finally
            {
                ParserBase.Online = false;
            }
        }

        [Fact]
        public void SoundCloudGivesTheStreamWithArtistAndRelatedSet()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://soundcloud.com/artist/track-one?in=artist/sets/best");

            Assert.Equal("The Artist - Track \"One\"", result.Title);
            Assert.Equal("The Artist", result.Artist);
            Assert.Equal(185, result.Duration);
            Assert.Equal("https://soundcloud.com/artist/sets/best", result.RelatedSetLink);
            Assert.Equal(new[] { "mp3 128 128 https://cf-media.sndcdn.com/one.mp3?Policy=p&Signature=s" }, Urls(result));
        }

        [Fact]
        public void SoundCloudFallsBackToTheTranscodingsAndMarksAnUnknownTrackPrivate()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://soundcloud.com/artist/track-two");

            Assert.Equal(new[] { "https://cf-hls-media.sndcdn.com/media/0/10/778.mp3", "https://cf-hls-media.sndcdn.com/media/10/20/778.mp3" }, result.VideoLinks[0].Url);
            Assert.Equal("mp3", result.VideoLinks[0].FormatInfo.Format);

            Assert.Equal(AuthenticationNeededReason.PrivateLink, Sites.Parse<VideoParseResult>("https://soundcloud.com/artist/private-track").AuthenticationNeededReason);
        }

        [Fact]
        public void SoundCloudUserGivesTheTracksOfItsStream()
        {
            PlaylistParserResult result = Sites.Parse<PlaylistParserResult>("https://soundcloud.com/djuser");

            Assert.Equal("DJ User", result.Title);
            Assert.Equal(new[] { "Morning Mix https://soundcloud.com/djuser/morning-mix", "Night Mix https://soundcloud.com/djuser/night-mix" }, Entries(result));
            Assert.Equal("DJ User", result.Videos[0].Author);
        }

        [Fact]
        public void DailyMotionSearchGivesItsEntriesAndAnEmptyResultForNone()
        {
            PlaylistParserResult result = Sites.Parse<PlaylistParserResult>("https://www.dailymotion.com/search/cats/videos");

            Assert.Equal("cats", result.Title);
            Assert.Equal(new[] { "Cats & boxes http://www.dailymotion.com/video/x7cat1", "Sleepy cat http://www.dailymotion.com/video/x7cat2" }, Entries(result));

            PlaylistParserResult none = Sites.Parse<PlaylistParserResult>("https://www.dailymotion.com/search/nothing/videos");
            Assert.Null(none.Videos);
            Assert.Equal("", none.Title);
        }

        [Fact]
        public void InstagramAudioPostsWithTheTokenAndAsksForLoginWithoutIt()
        {
            VideoParseResult result = Sites.Parse<VideoParseResult>("https://www.instagram.com/reels/audio/5512/");

            Assert.Equal("Summer Song", result.Title);
            Assert.Equal("The Band", result.Artist);
            Assert.Equal(31, result.Duration);
            Assert.Equal(new[] { "m4a 0 128 https://scontent.cdninstagram.com/song.m4a" }, Urls(result));

            Assert.Equal(AuthenticationNeededReason.INSTAGRAM_LOGIN, Sites.Parse<VideoParseResult>("https://www.instagram.com/reels/audio/6600/").AuthenticationNeededReason);

            InstagramAudioParser.Blocked = true;
            try
            {
                Assert.Equal(AuthenticationNeededReason.INSTAGRAM_BLOCKED, Sites.Parse<VideoParseResult>("https://www.instagram.com/reels/audio/5512/").AuthenticationNeededReason);
            }
            finally
            {
                InstagramAudioParser.Blocked = false;
            }
        }

        [Fact]
        public void InstagramHighlightGivesThePhotosEntryAndTheVideosAndAStoryWithoutQueryAsksForLogin()
        {
            PlaylistParserResult result = Sites.Parse<PlaylistParserResult>("https://www.instagram.com/stories/highlights/17900/");

            Assert.Equal("travellers story", result.Title);
            Assert.Equal(new[]
            {
                "travellers story (photos) travellers story (photos)|(@@)|https://scontent.cdninstagram.com/p1_1080.jpg|(@*@)|travellers story",
                "travellers story https://scontent.cdninstagram.com/v1_960.mp4|(*)|travellers story"
            }, Entries(result));

            Assert.Equal(AuthenticationNeededReason.INSTAGRAM_LOGIN, Sites.Parse<PlaylistParserResult>("https://www.instagram.com/stories/someone/").AuthenticationNeededReason);
        }
    }
}
