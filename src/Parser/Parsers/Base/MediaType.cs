namespace Parser.Parsers.Base
{
    public enum MediaType
    {
        Video,
        Photo
    }
}
