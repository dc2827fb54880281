// A layer that shows a song's lyrics: the base of every built-in motion.
using LyricSpeaker.Core;

namespace LyricSpeaker.Rendering {
    public class LyricLayer : Layer {
        protected bool _pausing;

        float _currentTime;

        // Song time in seconds; motions forward it to their Sequencer.
        public virtual float CurrentTime {
            get { return _currentTime; }
            set { _currentTime = value; }
        }

        public virtual void Init(LyricData data) {
            base.Init();
        }

        public virtual void Pause() {
            _pausing = true;
        }

        public virtual void Unpause() {
            _pausing = false;
        }
    }
}
