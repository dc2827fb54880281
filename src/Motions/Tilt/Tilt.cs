/*
 * Shows lyrics as tilted 3D text over a rain backdrop. Init sets up a black orthographic camera
 * with an Inverter, a Sequencer with a 0.5 s offset, the Rain object and a composite SDF font
 * load. Sequencer events are hooked only after the atlas arrives, and Update does nothing before
 * then. Each line start builds a new container holding a TiltTextLine or TiltTextLineChorus, which
 * becomes the current line that Update drives every frame while not paused.
 */
using System;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using LyricSpeaker.Graphics;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Tilt
{

    public class Tilt : LyricLayer
    {
        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private BaseMotion _currentLine;
        private Rain _rain;
        private int _lineCount;
        private TiltType _currentTiltType;
        private bool _isDebugChorus = false; 


        public override void Init(LyricData data)
        {
            Camera.clearFlags = CameraClearFlags.SolidColor;
            Camera.backgroundColor = Color.black;
            Camera.gameObject.AddComponent<Inverter>();
            _camera.orthographic = true;
            // An orthographic size of half the screen height makes the visible height equal
            // Screen.height world units.
            _camera.orthographicSize = (Screen.height / 2);
            base.Init();
            _data = data;
            _data.RemoveEmptyLines();
            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 0.5f;
            var con = new GameObject("rain");
            _rain = con.AddComponent<Rain>();
            _rain.gameObject.layer = gameObject.layer;
            _rain.transform.SetParent(transform);
            _rain.Init(this);
            _currentTiltType = TiltType.LEFTUP;
            // The "ja" entry uses one font for default characters and another for alphabet and
            // number characters, with numbers lowered by 0.01 on the baseline. The "*" entry is a
            // single-font fallback.
            var fonts = new Dictionary<string, CompositeFontOption[]>();
            var roles_ja = new CompositeFontOption[]
            {
                new CompositeFontOption()
                {
                    CharType = CharType.Default,
                    FontName = FontNames.A_OTF_REIMIN_PRO_R,
                },
                 new CompositeFontOption()
                {
                    CharType = CharType.Alphabet,
                    FontName = FontNames.PIETRO_TEXT_REGULAR,
                },
                 new CompositeFontOption()
                {
                    CharType = CharType.Number,
                    FontName = FontNames.PIETRO_TEXT_REGULAR,
                    BaseLine = -0.01f
                },
            };
            fonts.Add("ja", roles_ja);
            var roles_default = new CompositeFontOption[]
            {
                new CompositeFontOption()
                {
                    FontName = FontNames.CS_SERIF_BANNER_M,
                },
            };
            fonts.Add("*", roles_default);
            SDFFontLoader.Load(fonts, _data.AllText).Then(OnFontLoaded);
        }

        private void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            _atlas = atlas;
            // Subscribing only after loading ensures no line is built without an atlas.
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            _lineCount++;

            _rain.FadeOut();
            var container = new GameObject(ev.Element.Data) { layer = this.ID };
            container.transform.SetParent(this.transform, false);
            if (_lineCount % 2 == 0)
            {
                _currentTiltType = _currentTiltType == TiltType.LEFTUP ? TiltType.RIGHTUP : TiltType.LEFTUP;
            }
            var lineType = _isDebugChorus || ev.Element.IsChorus ? typeof(TiltTextLineChorus) : typeof(TiltTextLine);
           
            var line = container.AddComponent(lineType) as BaseMotion;
            // Disabling the component stops Unity from calling its Update; Tilt calls it itself
            // below so that pausing also stops it.
            line.enabled = false;
            line.Init(ev.Element, _atlas, _currentTiltType);
            _currentLine = line;
            // Right-tilted lines with two or more rows move down by 10% of half the free vertical
            // space. For example, a screen height of 1080 and a text height of 400 give 340, a
            // drop of 34.
            if (_currentTiltType == TiltType.RIGHTUP && line.lineLength >= 2)
            {
                float rect    = (Screen.height - line._text.VisibleHeight) / 2;
                line._text.transform.localPosition += 
                    new Vector3(0, -rect * 0.1f, 0);
            }
        }

        private void OnWordStart(object sender, LyricEventArgs ev)
        {
            if (_currentLine != null)
            {
                _currentLine.OnWordStart(ev.Element);
            }
        }

        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
        }

        void Update()
        {
            if (_atlas == null)
            {
                return;
            }
            if (!_pausing)
            {
                if (_currentLine != null)
                {
                    _currentLine.Update();
                }
                // The sequencer only advances, and so only fires line and word events, while not
                // paused.
                _sequencer.Update();
            }
        }

        public override float CurrentTime
        {
            set
            {
                _sequencer.CurrentTime = value;
            }
        }
    }
}
