namespace Parser.Parsers.Base
{
    public enum ParserId
    {
        Default,
        YouTube,
        YouTubeByName,
        YouTubeBySearch,
        Break,
        RedTube,
        Rutube,
        SoundCloud,
        SoundCloudPlaylist,
        DailymotionSearch,
        FacebookPrivateOnline,
        Instagram,
        InstagramStory
    }
}
