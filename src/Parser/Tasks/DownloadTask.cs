using Parser.Parsers.Base;
using Parser.Tasks.Config;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;

namespace Parser.Tasks
{
    public abstract class DownloadTask
    {
        protected TaskConfig m_Config;
        protected bool m_ConversionNeeded;
        private ParserBase m_Parser;
        private string m_Url;
        private string m_Referrer;
        private TasksManager m_TasksManager;
        private ParseResult m_ParseResult;

        public ParseResult ParseResult
        {
            get
            {
                if (m_ParseResult == null)
                {
                    m_ParseResult = m_Parser.ParseUrl(new ParseConfig(m_Url, m_Config));
                }
                return m_ParseResult;
            }
        }

        public VideoParseResult VidParseResult
        {
            get { return ParseResult as VideoParseResult; }
        }

        public DownloadTask(ParserBase parser, TaskConfig config, string url, TasksManager tasksManager, String referrer = null)
        {
            m_Parser = parser;
            m_Config = config;
            m_Url = url;
            m_TasksManager = tasksManager;
            m_Referrer = referrer;
        }

        public DownloadTask(XmlElement t, ParserBase parser, TasksManager tasksManager)
            : this(parser, null, t.GetElementsByTagName("Url")[0].InnerText, tasksManager, t.GetElementsByTagName("Referrer")[0].InnerText)
        {
        }

        public virtual VideoLink FindBestVideoLinkAccordingToConfiguration()
        {
            return null;
        }

        public abstract string GetConversionParams(string originalFile, string convertedFilePath);

        public string Download()
        {
            if (VidParseResult == null || VidParseResult.VideoLinks == null)
            {
                return null;
            }
            VideoLink link = FindBestVideoLinkAccordingToConfiguration();
            if (link == null)
            {
                return null;
            }
            Directory.CreateDirectory(m_Config.Dir);
            string name = ParseResult.Title;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            name = Path.Combine(m_Config.Dir, m_Config.Prefix + name);
            string original = name + "." + link.FormatInfo.Format;
            Fetch(link, original);
            if (link.Audio != null)
            {
                string audio = name + ".audio." + link.Audio.FormatInfo.Format;
                string merged = name + ".merged." + link.FormatInfo.Format;
                Fetch(link.Audio, audio);
                RunFfmpeg("-i \"" + original + "\" -i \"" + audio + "\" -map 0:v -map 1:a -c copy -y \"" + merged + "\"");
                File.Delete(audio);
                File.Move(merged, original, true);
            }
            if (!m_ConversionNeeded)
            {
                return original;
            }
            string converted = name + "." + m_Config.Format;
            RunFfmpeg(GetConversionParams(original, converted));
            File.Delete(original);
            return converted;
        }

        private void Fetch(VideoLink link, string path)
        {
            using (FileStream file = File.Create(path))
            {
                foreach (string url in link.Url)
                {
                    if (url.StartsWith("file:"))
                    {
                        using (FileStream source = File.OpenRead(url.Substring("file:".Length)))
                        {
                            source.CopyTo(file);
                        }
                        continue;
                    }
                    HttpWebRequest head = CreateRequest(url, link.Referrer);
                    head.Method = "HEAD";
                    long size;
                    using (WebResponse response = head.GetResponse())
                    {
                        size = response.ContentLength;
                    }
                    long bytesPerRequest = size > 0 ? Math.Max(1, m_Parser.GetBytesPerRequest(size, VidParseResult.Duration)) : 0;
                    long start = 0;
                    do
                    {
                        HttpWebRequest request = CreateRequest(url, link.Referrer);
                        if (size > 0)
                        {
                            request.AddRange(start, Math.Min(size, start + bytesPerRequest) - 1);
                        }
                        using (WebResponse response = request.GetResponse())
                        {
                            response.GetResponseStream().CopyTo(file);
                        }
                        start += bytesPerRequest;
                    }
                    while (start < size);
                }
            }
        }

        private static HttpWebRequest CreateRequest(string url, string referrer)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (!string.IsNullOrEmpty(referrer))
            {
                request.Referer = referrer;
            }
            return request;
        }

        private static void RunFfmpeg(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error " + arguments);
            info.RedirectStandardError = true;
            using (Process ffmpeg = Process.Start(info))
            {
                string error = ffmpeg.StandardError.ReadToEnd();
                ffmpeg.WaitForExit();
                if (ffmpeg.ExitCode != 0)
                {
                    throw new IOException("ffmpeg failed (" + ffmpeg.ExitCode + "): " + error.Trim());
                }
            }
        }

        public XmlNode GetData(XmlDocument doc)
        {
            XmlElement task = doc.CreateElement("Task");
            task.AppendChild(doc.CreateElement("Url")).InnerText = m_Url;
            task.AppendChild(doc.CreateElement("Referrer")).InnerText = m_Referrer;
            task.AppendChild(m_Config.GetData(doc));
            return task;
        }
    }
}
