using LyricSpeaker.Core;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// The lyric sequencer as seen by the motion script (global "sequencer").
    /// </summary>
    public class SequencerFacade
    {
        private readonly Sequencer _sequencer;

        public SequencerFacade(Sequencer sequencer) {
            _sequencer = sequencer;
        }

        // Playback time of the song in seconds.
        public float current_time => _sequencer.CurrentTime;

        // Shifts the lyric events against the song (seconds).
        public float offset {
            get => _sequencer.Offset;
            set => _sequencer.Offset = value;
        }
    }
}
