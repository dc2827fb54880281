using LyricSpeaker.Connectors;

namespace LyricSpeaker.Net
{
    /// <summary>
    /// The track to search the lyrics of, from the player's metadata.
    /// A value: copies made by the state machine and by the search do not change each other.
    /// </summary>
    public struct LyricSearchQuery
    {
        public string artist;
        public string album;
        public string title;
        public int duration;   // msecs, 0 when unknown
        public SourceType sourceType;
        public string clientId;

        /// <summary>
        /// Metadata of a track: every text is given, and there is an artist or a title.
        /// </summary>
        public bool IsValid()
        {
            // Album may be empty but never null. E.g. artist "" with title "X" is valid; artist ""
            // with title "" is not.
            return artist != null && album != null && title != null
                && (artist.Length > 0 || title.Length > 0);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LyricSearchQuery))
            {
                return false;
            }
            var other = (LyricSearchQuery)obj;
            // The static string.Equals compares ordinally and treats two nulls as equal, matching
            // the null handling in GetHashCode.
            return string.Equals(artist, other.artist)
                && string.Equals(album, other.album)
                && string.Equals(title, other.title)
                && duration == other.duration
                && sourceType == other.sourceType
                && string.Equals(clientId, other.clientId);
        }

        public override int GetHashCode()
        {
            // Unchecked so the multiply-add wraps on overflow instead of throwing. Hash the same
            // fields as Equals.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (artist == null ? 0 : artist.GetHashCode());
                hash = hash * 31 + (album == null ? 0 : album.GetHashCode());
                hash = hash * 31 + (title == null ? 0 : title.GetHashCode());
                hash = hash * 31 + duration;
                hash = hash * 31 + (int)sourceType;
                hash = hash * 31 + (clientId == null ? 0 : clientId.GetHashCode());
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("[LyricSearchQuery artist={0}, album={1}, title={2}, duration={3}, sourceType={4}, clientId={5}]",
                artist, album, title, duration, sourceType, clientId);
        }
    }
}
