namespace Configuration
{
    public enum VideoQuality
    {
        Q144,
        Q240,
        Q360,
        Q480,
        Q720,
        Q1080,
        Q1440,
        Q4K,
        Q8K
    }
}
