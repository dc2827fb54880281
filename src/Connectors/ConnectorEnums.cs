namespace LyricSpeaker.Connectors
{
    // State of a firmware upgrade of the speaker (LS9) or of this app, as the connector reports it.
    public enum UpgradeState
    {
        NoUpdate,
        StartDownloading,
        DownloadProgress,
        StartUpdating,
        UpdateProgress,
        Complete,
        RebootRequired,
        Error,
    }

    // Player state; cast from the int of /ls/play-state.
    public enum PlayStatus
    {
        /// <summary>
        /// Matched by position to the received int; inserting or reordering members shifts every
        /// later value.
        /// </summary>
        Stopped,
        Playing,
        Paused,
        Buffering,
        Receiving,
        Connecting,
    }

    // Where the music comes from; cast from the int of /ls/current-source.
    public enum SourceType
    {
        None,
        AirPlay,
        Spotify,
        GoogleCast,
        Bluetooth,
    }

    // Progress of the Wi-Fi setup; cast from the int of /ls/network-config-status.
    public enum NetworkConfigStatus
    {
        Initializing,
        ConfigurationReceived,
        Stop,
        Error,
        WACTimeoutMessageTimeout,
        WACMessageConfigFailed,
        SACFailed,
    }

    /// <summary>
    /// Cast from the first int of /ls/repeat-shuffle-state, so member order is the wire value:
    /// RepeatOff is 0, RepeatAll 1, RepeatOne 2.
    /// </summary>
    public enum RepeatState
    {
        RepeatOff,
        RepeatAll,
        RepeatOne,
    }

    /// <summary>
    /// Cast from the second int of the same message; ShuffleOff is 0.
    /// </summary>
    public enum ShuffleState
    {
        ShuffleOff,
        ShuffleOn,
    }
}
