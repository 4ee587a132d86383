namespace Parser.Parsers.Base
{
    public class PlaylistVideo
    {
        private string m_Title;
        private string m_VideoUrl;
        private string m_Image;
        private string m_Author;

        public string Title { get { return m_Title; } }
        public string VideoUrl { get { return m_VideoUrl; } }
        public string Image { get { return m_Image; } }
        public string Author { get { return m_Author; } }

        public PlaylistVideo(string title, string videoUrl, string length, string image, string author)
        {
            m_Title = title;
            m_VideoUrl = videoUrl;
            m_Image = image;
            m_Author = author;
        }

        public PlaylistVideo(MediaType mediaType, string title, string videoUrl, string length, string image, string author)
            : this(title, videoUrl, length, image, author)
        {
        }
    }
}
