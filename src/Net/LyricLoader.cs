using System;
using LyricSpeaker.Core;
using log4net;

namespace LyricSpeaker.Net
{
    /// <summary>
    /// Error of a lyric search; Code is the lyric server's status
    /// (403 not licensed, 404 no lyrics, 591 aborted, 592 server not reached, 593 lyrics not got).
    /// </summary>
    public class LyricLoaderException : Exception
    {
        public int Code { get; private set; }

        public LyricLoaderException(int code, string message) : base(message)
        {
            Code = code;
        }

        public LyricLoaderException(int code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }
    }

    /// <summary>
    /// Searches the lyrics of the playing track from its metadata.
    /// In the rekordbox build the lyrics come with /rb/start and no lyric server is known,
    /// so a search ends, a frame later as a request would, with LyricLoaderException 592.
    /// </summary>
    public class LyricLoader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LyricLoader));

        /// <summary>
        /// Motion to use instead of the one the lyrics name (keys 1-9 in MainController); null for none.
        /// </summary>
        public static MotionInfo MotionScriptOverride { get; set; }

        public event Action<LyricData> OnComplete;
        public event Action<Exception> OnError;

        /// <summary>
        /// -1 means no search is pending.
        /// </summary>
        private int _timer = -1;

        public void Search(LyricSearchQuery query)
        {
            // Only one search can be pending; a new one drops the callback of the last.
            Cancel();
            log.InfoFormat("Search lyric: {0}", query);

            _timer = Timer.SetTimeout(0f, () =>
            {
                // Cleared before notifying, so a handler that calls Cancel or Search sees nothing
                // pending. OnComplete is never raised here.
                _timer = -1;
                NotifyError(new LyricLoaderException(592, "No lyric server in this build"));
            });
        }

        public void Cancel()
        {
            if (_timer != -1)
            {
                log.Debug("Search lyric cancelled");
                Timer.ClearTimeout(_timer);
                _timer = -1;
            }
        }

        private void NotifyError(Exception e)
        {
            if (OnError != null) { OnError(e); }
        }
    }
}
