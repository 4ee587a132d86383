namespace Parser.Parsers.Base
{
    public class FormatInfo
    {
        private string m_Format;
        private int m_Height;
        private int m_AudioQuality;
        private bool m_Is60FPS;

        public string Format { get { return m_Format; } }
        public int Height { get { return m_Height; } }
        public int AudioQuality { get { return m_AudioQuality; } }
        public bool Is60FPS { get { return m_Is60FPS; } }

        public FormatInfo(string format, int height, int audioQuality, bool is3D = false, bool is60FPS = false)
        {
            m_Format = format;
            m_Height = height;
            m_AudioQuality = audioQuality;
            m_Is60FPS = is60FPS;
        }

        public FormatInfo(string format, int width, int height, int audioQuality, bool is3D, bool is60FPS)
            : this(format, height, audioQuality, is3D, is60FPS)
        {
        }
    }
}
