/*
 * A lyric layer that loads one font for the whole lyric text and, once the atlas arrives, advances
 * its own sequencer each frame unless paused. The sequencer starts with an offset of 2.0. Its line
 * and word handlers are subscribed but empty. OnDestroy unsubscribes them and destroys the atlas
 * if it loaded.
 */
using LyricSpeaker.Core;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using LibTessDotNet;

namespace LyricSpeaker.Motions
{
    public class Hoge : LyricSpeaker.Rendering.LyricLayer
    {

        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;

        public override void Init(LyricData data)
        {
            base.Init();
            _data = data;

            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 2.0f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.WordStart += OnWordStart;

            SDFFontLoader.Load(FontNames.A_OTF_A1_MINCHO_STD_BOLD, _data.AllText).Then(OnFontLoaded);
        }


        void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            _atlas = atlas;
        }

        void OnLineStart(object sender, LyricEventArgs ev)
        {
        }

        void OnWordStart(object sender, LyricEventArgs ev)
        {
        }

        void Update()
        {
            // Nothing advances until the atlas has loaded, so sequencer events cannot fire before
            // a font exists.
            if (_atlas == null) return;
            if (!_pausing)
                _sequencer.Update();
        }

        public override void OnDestroy()
        {
            _data = null;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.WordStart -= OnWordStart;
            _sequencer = null;
            // _atlas is still null when the font load never finished, and then there is nothing to
            // destroy.
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Seeking passes the time straight to the sequencer, even before the font has loaded.
        /// </summary>
        public override float CurrentTime
        {
            set
            {
                _sequencer.CurrentTime = value;
            }
        }
    }

}
