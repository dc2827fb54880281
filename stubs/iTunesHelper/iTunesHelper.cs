// Stand-in for the iTunesHelper native plugin (not part of this build): there is no player, so nothing is ever playing.
using System;

public static class iTunesHelper {
    // Raised with "Playing" or "Paused"; never raised here.
#pragma warning disable CS0067
    public static event Action<string> OnStatusChanged;
#pragma warning restore CS0067

    public static string CurrentArtist { get; private set; } = "";
    public static string CurrentAlbum { get; private set; } = "";
    public static string CurrentTitle { get; private set; } = "";
    public static float Duration { get; private set; }
    public static float PlayerPosition { get; private set; }

    public static void Init() {
    }

    public static void Cleanup() {
    }
}
