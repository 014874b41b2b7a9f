namespace LyricSpeaker.Connectors
{
    /// <summary>
    /// Device states the connectors cast from the integers the device sends.
    /// </summary>
    public enum SourceType
    {
        None,
        AirPlay,
        Spotify
    }

    public enum PlayStatus
    {
        Stopped,
        Playing,
        Paused
    }

    public enum RepeatState
    {
        RepeatOff,
        RepeatOne
    }

    public enum ShuffleState
    {
        ShuffleOff,
        ShuffleOn
    }

    public enum NetworkConfigStatus
    {
        Initializing,
        ConfigurationReceived,
        Stop,
        Error,
        WACTimeoutMessageTimeout,
        WACMessageConfigFailed,
        SACFailed
    }
}
