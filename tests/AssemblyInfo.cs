using Xunit;

// The parsers share static settings (ParserBase.Online, the configurations, InstagramAudioParser.Blocked).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
