/*
 * Chooses the link a video download task should fetch and builds the converter's command-line
 * arguments. Selection tries the configured format, then ordered fallback formats (setting
 * m_ConversionNeeded), then an audio-only link, and finally mp3. Video-only links (AudioQuality
 * -1) get a separate audio link attached through FindBestVideoLink. Selection can rewrite
 * m_Config.Format and m_ConversionNeeded, and GetConversionParams reads both, so selection has to
 * run first. Links whose first URL contains "/sq/0" are checked with a HEAD request; if that
 * fails, all such links are removed from VidParseResult and selection starts again.
 */
using Parser.Parsers.Base;
using Configuration;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Net;

namespace Parser.Tasks
{
    public class VideoTask : DownloadTask
    {
        public VideoTask(Parsers.Base.ParserBase parser, Config.TaskConfig config, string url, TasksManager tasksManager, String referrer = null)
            : base(parser, config, url, tasksManager, referrer)
        {
        }

        public VideoTask(XmlElement t, Parsers.Base.ParserBase parser, TasksManager tasksManager)
            : base(t, parser, tasksManager)
        {
            // Reads the task's Config element into a VideoTaskConfig, replacing the config set by
            // the base constructor.
            m_Config = new Parser.Tasks.Config.VideoTaskConfig((XmlElement)t.GetElementsByTagName("Config")[0]);
        }

        public override VideoLink FindBestVideoLinkAccordingToConfiguration()
        {
            VideoLink videoLink = FindVideoLinkWithFormat(m_Config.Format);
            int targetHeight = GetHeightFromQuality(((Config.VideoTaskConfig)m_Config).VideoQuality);
            // Applies when not Online and the target is mp4. An flv, avi or webm link replaces the
            // mp4 link if it is taller while the mp4 is below target, or if it has the same height
            // but is 60fps. For example, with target 1080, an mp4 at 720 and a webm at 1080, the
            // webm wins and needs conversion.
            if (videoLink != null && (targetHeight > videoLink.FormatInfo.Height || !videoLink.FormatInfo.Is60FPS) && m_Config.Format == "mp4" && !ParserBase.Online)
            {
                VideoLink possibleVideoLink = FindVideoLinkWithFormats(new string[] { "flv", "avi", "webm" });
                if (possibleVideoLink != null && possibleVideoLink.FormatInfo != null && ((possibleVideoLink.FormatInfo.Height > videoLink.FormatInfo.Height && videoLink.FormatInfo.Height < targetHeight) || (possibleVideoLink.FormatInfo.Height == videoLink.FormatInfo.Height && possibleVideoLink.FormatInfo.Is60FPS)))
                {
                    videoLink = possibleVideoLink;
                    m_ConversionNeeded = true;
                }
            }
            // Fallback order depends on the requested format: 3gp is rewritten to mp4 and searched
            // again; mp4 tries flv, avi, webm; mkv tries mp4, webm, flv, avi; any other format
            // tries mp4, flv, avi.
            if(videoLink == null)
            {
                if (m_Config.Format == "3gp")
                {
                    m_Config.Format = "mp4";
                    videoLink = FindVideoLinkWithFormat(m_Config.Format);
                }
                else if (m_Config.Format == "mp4")
                {
                    videoLink = FindVideoLinkWithFormats(new string[] { "flv", "avi", "webm" });
                    m_ConversionNeeded = true;
                }
                else if (m_Config.Format == "mkv")
                {
                    videoLink = FindVideoLinkWithFormats(new string[] { "mp4", "webm", "flv", "avi" });
                    m_ConversionNeeded = true;
                }
                else if (m_Config.Format != "mp4")
                {
                    videoLink = FindVideoLinkWithFormats(new string[] { "mp4", "flv", "avi" });
                    m_ConversionNeeded = true;
                }
            }
            // When the NeverConvertVideo setting is on, the task keeps the link's own format
            // instead of converting.
            if (m_ConversionNeeded == true && videoLink != null && Configuration.ConfigurationManager.Instance.NeverConvertVideo)
            {
                m_Config.Format = videoLink.FormatInfo.Format;
                m_ConversionNeeded = false;
            }
            // YouKu mp4 downloads always go through conversion; GetConversionParams gives them a
            // stream-copy command.
            if(videoLink != null && videoLink.FormatInfo.Format == "mp4" && m_Config.Format == "mp4" && ParseResult.Source == "YouKu")
            {
                m_ConversionNeeded = true;
            }
            if(videoLink == null)
            {
                m_ConversionNeeded = false;
                // With no video link found, an audio-only link is chosen for the configured
                // height, e.g. Q720 gives a target of 256.
                int targetAudioFrequency = getAudioQualityFromVideoQuality(GetHeightFromQuality(((Config.VideoTaskConfig)m_Config).VideoQuality));
                videoLink = FindBestVideoLink(m_Config.Format, targetAudioFrequency, false);
            }
            if (videoLink == null)
            {
                // Last resort: an mp3 link, which also switches the task format to mp3.
                videoLink = FindVideoLinkWithFormat("mp3");
                if (videoLink != null)
                {
                    m_Config.Format = "mp3";
                }
                m_ConversionNeeded = false;
            }

            if(IsBiliwebUrl(videoLink))
            {
                if (!IsValidBiliwebUrl(videoLink.Url[0]))
                {
                    // Removes entries backwards so RemoveAt does not shift indices still to be
                    // visited. The recursive call cannot pick these links again, because they are
                    // gone.
                    for (int i = VidParseResult.VideoLinks.Count - 1; i >= 0; i--)
                    {
                        if (IsBiliwebUrl(VidParseResult.VideoLinks[i]))
                        {
                            VidParseResult.VideoLinks.RemoveAt(i);
                        }
                    }
                    return FindBestVideoLinkAccordingToConfiguration();
                }
            }

            return videoLink;
        }

        private bool IsBiliwebUrl(VideoLink videoLink)
        {
            // A link counts here only if it has more than one URL and its first URL contains
            // "/sq/0".
            return videoLink != null && videoLink.Url != null && videoLink.Url.Count > 1 && videoLink.Url[0].Contains("/sq/0");
        }

        private bool IsValidBiliwebUrl(string url)
        {
            // Any exception, including the WebException that GetResponse throws for error status
            // codes, counts as an invalid URL.
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                response.Close();
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        private int GetHeightFromQuality(VideoQuality quality)
        {
            // Values not listed map to 4320.
            switch (quality)
            {
                case VideoQuality.Q144: return 144;
                case VideoQuality.Q240: return 240;
                case VideoQuality.Q360: return 360;
                case VideoQuality.Q480: return 480;
                case VideoQuality.Q720: return 720;
                case VideoQuality.Q1080: return 1080;
                case VideoQuality.Q1440: return 1440;
                case VideoQuality.Q4K: return 2160;
                default: return 4320;
            }
        }

        VideoLink FindVideoLinkWithFormat(string format)
        {
            return FindVideoLinkWithFormats(new string[] { format });
        }

        VideoLink FindVideoLinkWithFormats(string[] formats)
        {
            // Whenever the base selection returns a link, it is used and the local scan is
            // skipped.
            VideoLink selectedVideoLink = null, selectedWithAudioVideoLink = null, biggestQualityVideoLink = base.FindBestVideoLinkAccordingToConfiguration();
            if(biggestQualityVideoLink != null)
            {
                return biggestQualityVideoLink;
            }
            int targetHeight = GetHeightFromQuality(((Config.VideoTaskConfig)m_Config).VideoQuality);
            int bestDifference = int.MaxValue;
            int bestWithAudioDifference = int.MaxValue;
            foreach(VideoLink videoLink in this.VidParseResult.VideoLinks)
            {
                Parsers.Base.FormatInfo videoInfo = videoLink.FormatInfo;
                // Skips links with no format info, a format not in the list, no height
                // (audio-only), and video-only links when Online.
                if(videoInfo == null || !formats.Contains(videoInfo.Format) || videoInfo.Height <= 0 || (videoLink.FormatInfo.AudioQuality == -1 && ParserBase.Online))
                {
                    continue;
                }
                // Distance from the target height, e.g. target 720 and a 1080 link give 360.
                int currentDifference = Math.Abs(videoInfo.Height - targetHeight);
                // Video-only links are tracked apart from muxed ones. On equal distance they
                // prefer 60fps when the target is at least 720, otherwise webm over mp4.
                if(videoLink.FormatInfo.AudioQuality == -1)
                {
                    if(videoLink.Url.Count > 0 && videoLink.Url[0] != null)
                    {
                        if(currentDifference < bestWithAudioDifference)
                        {
                            bestWithAudioDifference = currentDifference;
                            selectedWithAudioVideoLink = videoLink;
                        }
                        else if(currentDifference == bestWithAudioDifference)
                        {
                            if(targetHeight >= 720 && !selectedWithAudioVideoLink.FormatInfo.Is60FPS && videoLink.FormatInfo.Is60FPS)
                            {
                                selectedWithAudioVideoLink = videoLink;
                            }
                            else if(selectedWithAudioVideoLink.FormatInfo.Format == "mp4" && videoLink.FormatInfo.Format == "webm")
                            {
                                selectedWithAudioVideoLink = videoLink;
                            }
                        }
                    }
                }
                else if(currentDifference < bestDifference && videoLink.Url.Count > 0 && videoLink.Url[0] != null)
                {
                    bestDifference = currentDifference;
                    selectedVideoLink = videoLink;
                }
            }
            // The video-only candidate wins if it is strictly closer, if the distance ties and
            // only it is 60fps, or, when offline, for the Itag pair 136 over 22.
            if(bestWithAudioDifference < bestDifference || (bestWithAudioDifference == bestDifference && selectedWithAudioVideoLink != null && selectedWithAudioVideoLink.FormatInfo != null && selectedVideoLink != null && selectedVideoLink.FormatInfo != null && selectedWithAudioVideoLink.FormatInfo.Is60FPS && !selectedVideoLink.FormatInfo.Is60FPS) || (!ParserBase.Online && selectedVideoLink != null && selectedWithAudioVideoLink != null && selectedWithAudioVideoLink.Itag == 136 && selectedVideoLink.Itag == 22))
            {
                // The audio target comes from the video-only link's height. If no matching audio
                // exists, the muxed choice is returned, which may be null.
                int targetAudioFrequency = getAudioQualityFromVideoQuality(selectedWithAudioVideoLink.FormatInfo.Height);
                VideoLink audioVideoLink = FindBestVideoLink(selectedWithAudioVideoLink.FormatInfo.Format, targetAudioFrequency, selectedWithAudioVideoLink.WebmCanBeMergedWithM4A);
                if(audioVideoLink != null)
                {
                    selectedWithAudioVideoLink.Audio = audioVideoLink;
                    return selectedWithAudioVideoLink;
                }
                return selectedVideoLink;
            }
            return selectedVideoLink;
        }

        /// <summary>
        /// Considers only audio-only links (Height 0) in the same format, or m4a for mp4, or m4a
        /// for webm when allowWebmAudio is set. The closest AudioQuality wins: with target 256,
        /// candidates 128 and 320 give 320 (difference 64 against 128).
        /// </summary>
        VideoLink FindBestVideoLink(string format, int targetAudioFrequency, bool allowWebmAudio)
        {
            int bestDifference = int.MaxValue;
            VideoLink selectedAudioLink = null;
            foreach(VideoLink videoLink in this.VidParseResult.VideoLinks)
            {
                Parsers.Base.FormatInfo videoInfo = videoLink.FormatInfo;
                if(videoInfo != null)
                {
                    if(videoInfo.Height != 0)
                    {
                        continue;
                    }
                    if(videoInfo.Format != format && !(format == "mp4" && videoInfo.Format == "m4a") && !(format == "webm" && videoInfo.Format == "m4a" && allowWebmAudio))
                    {
                        continue;
                    }
                    int currentDifference = Math.Abs(targetAudioFrequency - videoInfo.AudioQuality);
                    if(currentDifference < bestDifference && videoLink.Url[0] != null)
                    {
                        bestDifference = currentDifference;
                        selectedAudioLink = videoLink;
                    }
                }
            }
            return selectedAudioLink;
        }

        /// <summary>
        /// Height thresholds: 1080 gives 1024, 720 gives 256, 480 gives 128, 360 gives 96, and 300
        /// or less gives 64.
        /// </summary>
        int getAudioQualityFromVideoQuality(int height)
        {
            if(height > 720)
                return 1024;
            if (height > 500)
                return 256;
            if (height > 400)
                return 128;
            if (height > 300)
                return 96;
            return 64;
        }

        public override string GetConversionParams(string originalFile, string convertedFilePath)
        {
            // Extension of the downloaded file, used for the YouKu case below.
            string originalFormat = originalFile.Substring(originalFile.LastIndexOf('.') + 1);
            String forcedParams = " -y";
            // wmv adds "-qscale 0". avi copies the streams with an h264 bitstream filter, and mkv
            // copies them into matroska. Otherwise the result is e.g. -i "a.webm" -y "b.mp3".
            if(m_Config.Format == "wmv")
                forcedParams += " -qscale 0";
            if(m_Config.Format == "avi")
                forcedParams += " -c copy -vbsf h264_mp4toannexb -vtag H264";
            else if(m_Config.Format == "mkv")
                forcedParams += " -f matroska -vcodec copy -acodec copy";
            else if(originalFormat == "mp4" && m_Config.Format == "mp4" && ParseResult.Source == "YouKu")
            {
                // YouKu mp4-to-mp4 returns early with a copy of the video and subtitle streams and
                // no "-y".
                return "-i \"" + originalFile + "\" -c:v copy -c:s copy \"" + convertedFilePath + "\"";
            }
            return "-i \"" + originalFile + "\"" + forcedParams + " \"" + convertedFilePath + "\"";
        }
    }
}
