/*
 * Drives a lyric display in the sad style. Init creates a Sequencer over the lyric data,
 * subscribes to its line and beat events, builds the motion transition table and loads a font
 * atlas asynchronously. Update advances the sequencer only once the atlas exists, and the atlas
 * callback creates the first motion, so every event handler can rely on _motion and _atlas being
 * set. Each line start switches to a new Motion type drawn from the selector based on the current
 * one. Blank lines, long gaps and the end of the lyrics switch to MotionInterlude instead. The
 * shared Parameter lives in a static property and is disposed when this layer is destroyed.
 */
using System.Collections.Generic;
using LyricSpeaker.Graphics;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using System.Linq;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Sad
{
	public class Sad : LyricLayer
    {
        /// <summary>
        /// Static, so every motion reads the same instance through Sad.Param. OnDestroy disposes it
        /// and clears the field, so the next access builds a new one.
        /// </summary>
        static Parameter _param;
        internal static Parameter Param
        {
            get
            {
                if (_param == null)
                {
                    _param = new Parameter();
                }
                return _param;
            }
        }

		LyricData _data;
		Sequencer _sequencer;

        SDFFontSubsetAtlas _atlas;

        /// <summary>
        /// The motion currently on screen. NextMotion replaces it, starting the old one's Remove
        /// coroutine.
        /// </summary>
        Motion _motion;

        /// <summary>
        /// Keyed by motion type, so a successor is chosen from the class of the running motion.
        /// </summary>
        MotionSelector<System.Type> _selector;

		public override void Init (LyricData data)
		{
            base.Init();
            _data = data;

			_sequencer = new Sequencer (data);
			_sequencer.Offset = 0.3f;
			_sequencer.SegmentStart += OnSegmentStart;
			_sequencer.LineStart += OnLineStart;
			_sequencer.LineEnd += OnLineEnd;
			// OnDestroy removes these four handlers.
			_sequencer.Beat += OnBeat;


            // The selector must exist before the atlas callback runs, because that callback calls
            // NextMotion.
            InitMotionSelector();

            // Font options keyed by "ja" and by "*", with one font listed for each key.
            var fontDict = new Dictionary<string, CompositeFontOption[]>{
                {
                    "ja",
                    new CompositeFontOption[]{
                        new CompositeFontOption(){ FontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD},
                    }
                },
                {
                    "*",
                    new CompositeFontOption[]{
                        new CompositeFontOption(){ FontName = FontNames.HOEFLER_TXT_ROMAN},
                    }
                },
            };

            // The full lyric text goes to the loader along with the font options.
            SDFFontLoader.Load(fontDict, _data.AllText)
                .Then((atlas) =>
                      {
                          // Unity's overloaded == makes a destroyed component compare equal to
                          // null. If the layer is gone before loading finishes, the atlas is
                          // released instead of stored.
                          if (this == null) { atlas.Destroy(); return; }
                          _atlas = atlas;
                          // The first motion. With no element, NextMotion picks MotionInterlude.
                          NextMotion();
                      });
        }

        void InitMotionSelector()
        {
            _selector = new MotionSelector<System.Type>();

            // Each call gives every listed successor a weight of 1, so Next picks among them
            // uniformly. Motion3E, Motion3G and Motion3I each have a single successor (Motion3F,
            // Motion2H and Motion2I), so each forms a fixed two-step pair. No list contains
            // MotionInterlude, so it is reached only through NextMotion's empty-line rule.
            _selector.AddSampleTree(typeof(MotionInterlude),
                                     1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion2G),
                                     typeof(Motion3A),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

            _selector.AddSampleTree(typeof(Motion2A),
                                     1,
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion2G),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

            _selector.AddSampleTree(typeof(Motion2B),
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion3B),
                                     typeof(Motion3C)
                                    );
            
            _selector.AddSampleTree(typeof(Motion2C),
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion2G),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

            _selector.AddSampleTree(typeof(Motion2D),
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion2G),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion2E), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2F),
                                     typeof(Motion3B),
                                     typeof(Motion3C),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );
                                    
            
            _selector.AddSampleTree(typeof(Motion2F),
                                    1,
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2G),
                                     typeof(Motion3A),
                                     typeof(Motion3E),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion2G),
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3A), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion2G),
                                     typeof(Motion3D),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3B), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion3C)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3C), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion3A),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );


            _selector.AddSampleTree(typeof(Motion3D),
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion3A),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3E), 
                                    1,
                                     typeof(Motion3F)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3F), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3G),
                                     typeof(Motion3H),
                                     typeof(Motion3I)
                                    );
            
            _selector.AddSampleTree(typeof(Motion3G), 
                                    1,
                                     typeof(Motion2H)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion2H), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3H)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3H), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion2B),
                                     typeof(Motion2C),
                                     typeof(Motion2D),
                                     typeof(Motion2E),
                                     typeof(Motion2F),
                                     typeof(Motion2G),
                                     typeof(Motion3A),
                                     typeof(Motion3D),
                                     typeof(Motion3E),
                                     typeof(Motion3G),
                                     typeof(Motion3I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion3I), 
                                    1,
                                     typeof(Motion2I)
                                    );

                                    
            _selector.AddSampleTree(typeof(Motion2I), 
                                    1,
                                     typeof(Motion2A),
                                     typeof(Motion3C)
                                    );

            // Only runs in the editor. It logs each successor that lacks its own list and does not
            // stop setup.
            if (Application.isEditor)
            {
                _selector.Validate();
            }
        }

        void Update()
        {
            // The sequencer does not advance until the atlas has loaded or while paused, so no
            // line or beat events fire in that time.
            if (_sequencer == null || _atlas == null || _pausing)
            {
                return;
            }
            _sequencer.Update();
        }

        public override void OnDestroy()
        {
            // Disposing the shared Parameter nulls its curve and dash pattern. Clearing _param
            // lets a later access create a new one.
            Param.Dispose();
            _param = null;
            _selector.Dispose();
            _selector = null;
            _data = null;
            // Unsubscribing before dropping the reference stops the sequencer from calling into a
            // destroyed layer.
            _sequencer.SegmentStart -= OnSegmentStart;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;
            _sequencer.Beat -= OnBeat;
            _sequencer = null;

            // The motion's object is destroyed only if one exists and Unity still reports its
            // object as alive.
            if (_motion != null && _motion.gameObject != null)
            {
                Destroy(_motion.gameObject);
                _motion = null;
            }

            // The atlas is present only if the load callback stored it.
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;
            base.OnDestroy();
        }

        public override float CurrentTime
        {
            // Seeking is forwarded to the sequencer. This layer exposes no getter.
            set { _sequencer.CurrentTime = value; }
        }

        void OnSegmentStart(object sender, LyricEventArgs ev)
        {

        }

        /// <summary>
        /// Chooses the motion for this line before handing it the line and the atlas. If the text
        /// is blank and an interlude is already running, that interlude receives the line.
        /// </summary>
        void OnLineStart(object sender, LyricEventArgs ev){
            NextMotion(ev.Element);
            _motion.OnLineStart(ev.Element,_atlas);
        }
        
        void OnLineEnd (object sender, LyricEventArgs ev)
        {
            // Switches to the interlude in three cases: there is no following line, the next line
            // starts more than 8 seconds after this one ends, or the next line has no children.
            // For example, an end at 20.0 and a next start at 29.5 gives a gap of 9.5.
            if(ev.Element.Next == null
               || ev.Element.Next.Start - ev.Element.End > 8f
               || ev.Element.Next.Children.Length == 0)
            {
                NextMotion();
            }
        }
        
        void OnBeat(object sender, LyricEventArgs ev){
            // _motion is set by the time beats arrive, because the sequencer runs only after the
            // first motion is created.
            _motion.OnBeat(ev.Beat);
        }

        void NextMotion(LyricElement element = null)
        {
            System.Type nextMotionType = null;
            // Whitespace-only text counts as empty.
            if (element == null || string.IsNullOrEmpty(element.Data.Trim()))
            {
                // An interlude that is already playing is kept rather than replaced.
                if(_motion != null && _motion is MotionInterlude){
                    return;
                }
                nextMotionType = typeof(MotionInterlude);
            }

            if (_motion != null)
            {
                // The outgoing motion gets the new line's duration for its exit, so both play at
                // once; with no line it gets 0. The coroutine runs on this layer, not on the
                // motion.
                var overlap = element != null ? element.Duration : 0f;
                StartCoroutine(_motion.Remove(overlap));
                if(nextMotionType == null){
                    // The successor is drawn from the outgoing motion's type.
                    nextMotionType = _selector.Next(_motion.GetType());
                }
                _motion = null;
            }
            // The first call comes from the atlas callback without an element, so the first motion
            // is always an interlude and _motion is set for every later call.
            _motion = Motion.Create(nextMotionType,_camera.transform);

            if (Application.isEditor)
            {
                // Editor-only log of the chosen type's short name and the line text.
                Debug.LogFormat("{0} : {1}", nextMotionType.ToString().Split('.').Last(), element != null ? element.Data : "");
            }
        }

    }
}
