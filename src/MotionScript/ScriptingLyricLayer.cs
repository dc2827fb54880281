/*
 * Plays a lyric layer from a motion script. Init builds a Sequencer over the lyric data and a
 * ScriptingBridge for the script folder. Each frame, Update advances the sequencer only when the
 * layer is not paused and the bridge reports its fonts loaded. The bridge itself updates every
 * frame.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;

namespace LyricSpeaker.MotionScript {
    /// <summary>
    /// A lyric layer played by a motion script (main.lua in the script folder) through ScriptingBridge.
    /// </summary>
    public class ScriptingLyricLayer : LyricLayer {
        private Sequencer _seq;
        private ScriptingBridge _bridge;

        /// <summary>
        /// Until this runs, _bridge is null and Update returns at once.
        /// </summary>
        public void Init(LyricData data, string scriptDirectoryPath) {
            base.Init();

            _seq = new Sequencer(data);
            _bridge = new ScriptingBridge(scriptDirectoryPath);
            _bridge.Init(_seq, data, _camera, ID);
        }

        /// <summary>
        /// Before Init, reads come from the base layer. After Init they come from the sequencer,
        /// and writes go to both.
        /// </summary>
        public override float CurrentTime {
            get { return _seq != null ? _seq.CurrentTime : base.CurrentTime; }
            set {
                base.CurrentTime = value;
                if (_seq != null) {
                    _seq.CurrentTime = value;
                }
            }
        }

        void Update() {
            if (_bridge == null) {
                return;
            }
            if (!_pausing && _bridge.IsFontLoaded) {
                _seq.Update();
            }
            _bridge.Update();
        }

        public override void OnDestroy() {
            // The bridge is cleaned up and cleared before the base teardown runs, so any later
            // Update returns early.
            if (_bridge != null) {
                _bridge.Cleanup();
                _bridge = null;
            }
            _seq = null;

            base.OnDestroy();
        }
    }
}
