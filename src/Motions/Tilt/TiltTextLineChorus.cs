/*
 * Builds and animates one chorus lyric line. Init creates a centered text mesh, packs it into
 * rows, fits it to the screen and splits the rows into paragraphs. It then creates a line wrapper,
 * attaches a fade motion to each child and tilts the container. A delayed OnComplete, timed from
 * this line and the next, hides the text and destroys the line and its wrapper. Update drifts the
 * words that have finished their entrance.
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

    public class TiltTextLineChorus : BaseMotion
    {
        private TiltType _tiltType;
        public override void Init(LyricElement line, SDFFontSubsetAtlas font, TiltType type)
        {
            _tiltType = type;
            _text     = LyricTextMesh.Create(line, font, 500f, LyricTextMeshOrigin.Center);
            _text.gameObject.layer = this.gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(this.transform);
            // The row width is the screen aspect ratio times 2; for example, 1920x1080 gives about
            // 3.56.
            float innerWidth = Screen.width / (Screen.height / 2f);
            // A null packing result becomes a one-element array with a null entry, so lineLength
            // is 1 and RestyleTextLine takes its single-group path.
            int[][] paragraphInfo = Layout.PackIntoRect(_text, innerWidth, HorizontalAlign.Center) ?? new int[1][];
            lineLength = paragraphInfo.Length;
            Layout.Align(_text, HorizontalAlign.Center, VerticalAlign.Middle);
            _text.Color = new Color(0, 0, 0, 0);
            // Duration is the gap to the next line's start, capped at 16 s, or this line's own
            // duration when it is last. For example, starts at 10 and 14 with a next duration of 5
            // give Duration 4, a delay of 0.7 and cleanup at 6.7 s.
            Duration = line.Next == null ? line.Duration : Mathf.Min(line.Next.Start - line.Start, 16);
            float delay        = line.Next == null ? 0 : Mathf.Clamp(line.Next.Duration * 0.14f, 0f, 1.3f);
            LeanTween.delayedCall(this.gameObject, Duration + delay + 2 , OnComplete);
            // The scale fits the text to the screen width and to the height minus 420, whichever
            // is smaller. Multi-row text is then shrunk by a further 15%.
            _scale             = Mathf.Min(Screen.width / _text.VisibleWidth, 
                                        (Screen.height - 420) / _text.VisibleHeight);
            if(paragraphInfo.Length > 1)
            {
                _scale *= 0.85f;
            }
            // Right-tilted text is enlarged by 10%, but the lines wrapper below uses _scale alone.
            float s = _tiltType == TiltType.LEFTUP ? 1 : 1.1f;
            RestyleTextLine(_text, _scale, -0.05f, line, paragraphInfo);  
            // The scale is applied after RestyleTextLine, which moved the elements in the text's
            // unscaled local space.
            _text.transform.localScale    = new Vector3(_scale * s, _scale * s, 1);
            _linesWrapper                 = new GameObject(_text.name + "_line");
            _linesWrapper.transform.SetParent(this.transform);
            _linesWrapper.transform.localScale    = new Vector3(_scale, _scale, 1);
            var position                  = _text.transform.localPosition;
            _linesWrapper.transform.localPosition = position;
            _linesWrapper.layer           = this.gameObject.layer;
            int cnt                       = 0;
            List<FadeInOutWordMotionChorus> fadeInOutWords = new List<FadeInOutWordMotionChorus>();
            foreach(Transform item in _text.transform)
            {
                var iom = item.GetOrAddComponent<FadeInOutWordMotionChorus>();
                iom.Setup(Duration, Duration, _text.Height, item.transform, _linesWrapper, _onAnimationCompletedWord);
                fadeInOutWords.Add(iom);
                iom.StartFadeInAnimtion(0, delay, _scale);
                cnt++;
            }

            if (_tiltType == TiltType.LEFTUP)
            {
                transform.localEulerAngles = LEFTUP_TILT_ANGLE;
            }
            else 
            {
                transform.localEulerAngles = RIGHTUP_TILT_ANGLE;
            }
        }
        public override void OnWordStart(LyricElement word)
        {
        }

        public override void Update()
        {
            foreach (var item in _onAnimationCompletedWord)
            {
                item.Update();
            }
            
        }

        void OnComplete()
        {
            float delay = 0;
            // Every glyph is hidden at once, and the line and its wrapper are destroyed 0.1 s
            // later.
            foreach (var chr in _text)
            {
                chr.Alpha = 0;
            }
            delay = 0.1f;
            LeanTween.delayedCall(this.gameObject, delay, () =>
            {
                Destroy(this.gameObject);
                Destroy(_linesWrapper);
            });
        }
    }
}
