namespace Configuration
{
    public enum AudioQuality
    {
        Q64,
        Q128,
        Q192,
        Q256,
        Q320
    }
}
