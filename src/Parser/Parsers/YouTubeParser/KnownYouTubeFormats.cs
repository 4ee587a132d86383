using System.Collections.Generic;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeParser
{
    public static class KnownYouTubeFormats
    {
        private const string FLV_FORMAT = "flv";
        private const string GP3_FORMAT = "3gp";
        private const string MP4_FORMAT = "mp4";
        private const string WEBM_FORMAT = "webm";
        private const int VIDEO_BITRATE_UNKNOWN = -1;

        private static Dictionary<int, FormatInfo> s_KnownYouTubeItagsToFormats;

        public static FormatInfo GetFormatInfoForYouTubeItag(int itag)
        {
            return s_KnownYouTubeItagsToFormats.ContainsKey(itag) ? s_KnownYouTubeItagsToFormats[itag] : null;
        }

        static KnownYouTubeFormats()
        {
            s_KnownYouTubeItagsToFormats = new Dictionary<int, FormatInfo>();
            s_KnownYouTubeItagsToFormats.Add(5, new FormatInfo(FLV_FORMAT, 400, 240, 64, false, false));
            s_KnownYouTubeItagsToFormats.Add(6, new FormatInfo(FLV_FORMAT, 450, 270, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(13, new FormatInfo(GP3_FORMAT, 0, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(17, new FormatInfo(GP3_FORMAT, 176, 144, 24, false, false));
            s_KnownYouTubeItagsToFormats.Add(18, new FormatInfo(MP4_FORMAT, 640, 360, 96, false, false));
            s_KnownYouTubeItagsToFormats.Add(22, new FormatInfo(MP4_FORMAT, 1280, 720, 192, false, false));
            s_KnownYouTubeItagsToFormats.Add(34, new FormatInfo(FLV_FORMAT, 640, 360, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(35, new FormatInfo(FLV_FORMAT, 854, 480, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(36, new FormatInfo(GP3_FORMAT, 320, 240, 32, false, false));
            s_KnownYouTubeItagsToFormats.Add(37, new FormatInfo(MP4_FORMAT, 1920, 1080, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(38, new FormatInfo(MP4_FORMAT, 4096, 3072, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(43, new FormatInfo(WEBM_FORMAT, 640, 360, 128, false, false));
            s_KnownYouTubeItagsToFormats.Add(44, new FormatInfo(WEBM_FORMAT, 854, 480, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(45, new FormatInfo(WEBM_FORMAT, 1280, 720, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(46, new FormatInfo(WEBM_FORMAT, 1920, 1080, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(82, new FormatInfo(MP4_FORMAT, 360, 128, true, false));
            s_KnownYouTubeItagsToFormats.Add(83, new FormatInfo(MP4_FORMAT, 480, 128, true, false));
            s_KnownYouTubeItagsToFormats.Add(84, new FormatInfo(MP4_FORMAT, 720, 144, true, false));
            s_KnownYouTubeItagsToFormats.Add(85, new FormatInfo(MP4_FORMAT, 1080, 144, true, false));
            s_KnownYouTubeItagsToFormats.Add(100, new FormatInfo(WEBM_FORMAT, 360, 128, true, false));
            s_KnownYouTubeItagsToFormats.Add(101, new FormatInfo(WEBM_FORMAT, 480, 128, true, false));
            s_KnownYouTubeItagsToFormats.Add(102, new FormatInfo(WEBM_FORMAT, 720, 144, true, false));
            s_KnownYouTubeItagsToFormats.Add(92, new FormatInfo(MP4_FORMAT, 240, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(93, new FormatInfo(MP4_FORMAT, 360, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(94, new FormatInfo(MP4_FORMAT, 480, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(95, new FormatInfo(MP4_FORMAT, 720, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(96, new FormatInfo(MP4_FORMAT, 1080, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(132, new FormatInfo(MP4_FORMAT, 240, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(151, new FormatInfo(MP4_FORMAT, 72, 0, false, false));
            s_KnownYouTubeItagsToFormats.Add(133, new FormatInfo(MP4_FORMAT, 240, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(134, new FormatInfo(MP4_FORMAT, 360, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(135, new FormatInfo(MP4_FORMAT, 480, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(136, new FormatInfo(MP4_FORMAT, 720, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(137, new FormatInfo(MP4_FORMAT, 1080, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(138, new FormatInfo(MP4_FORMAT, 1081, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(160, new FormatInfo(MP4_FORMAT, 140, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(264, new FormatInfo(MP4_FORMAT, 1440, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(266, new FormatInfo(MP4_FORMAT, 2160, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(298, new FormatInfo(MP4_FORMAT, 720, VIDEO_BITRATE_UNKNOWN, false, true));
            s_KnownYouTubeItagsToFormats.Add(299, new FormatInfo(MP4_FORMAT, 1080, VIDEO_BITRATE_UNKNOWN, false, true));
            s_KnownYouTubeItagsToFormats.Add(139, new FormatInfo("m4a", 0, 48, false, false));
            s_KnownYouTubeItagsToFormats.Add(140, new FormatInfo("m4a", 0, 128, false, false));
            s_KnownYouTubeItagsToFormats.Add(141, new FormatInfo("m4a", 0, 256, false, false));
            s_KnownYouTubeItagsToFormats.Add(242, new FormatInfo(WEBM_FORMAT, 240, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(243, new FormatInfo(WEBM_FORMAT, 360, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(244, new FormatInfo(WEBM_FORMAT, 480, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(245, new FormatInfo(WEBM_FORMAT, 480, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(246, new FormatInfo(WEBM_FORMAT, 480, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(247, new FormatInfo(WEBM_FORMAT, 720, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(248, new FormatInfo(WEBM_FORMAT, 1080, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(272, new FormatInfo(WEBM_FORMAT, 2161, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(302, new FormatInfo(WEBM_FORMAT, 720, VIDEO_BITRATE_UNKNOWN, false, true));
            s_KnownYouTubeItagsToFormats.Add(303, new FormatInfo(WEBM_FORMAT, 1080, VIDEO_BITRATE_UNKNOWN, false, true));
            s_KnownYouTubeItagsToFormats.Add(271, new FormatInfo(WEBM_FORMAT, 1439, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(308, new FormatInfo(WEBM_FORMAT, 1440, VIDEO_BITRATE_UNKNOWN, false, true));
            s_KnownYouTubeItagsToFormats.Add(313, new FormatInfo(WEBM_FORMAT, 2160, VIDEO_BITRATE_UNKNOWN, false, false));
            s_KnownYouTubeItagsToFormats.Add(315, new FormatInfo(WEBM_FORMAT, 2160, VIDEO_BITRATE_UNKNOWN, false, true));
            s_KnownYouTubeItagsToFormats.Add(171, new FormatInfo(WEBM_FORMAT, 0, 128, false, false));
            s_KnownYouTubeItagsToFormats.Add(172, new FormatInfo(WEBM_FORMAT, 0, 256, false, false));
            s_KnownYouTubeItagsToFormats.Add(251, new FormatInfo(WEBM_FORMAT, 0, 160, false, false));
        }
    }
}
