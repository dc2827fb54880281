/*
 * Shows one lyric line as a tilted, centred block of words that fade in and are removed after the
 * line ends. Init builds and lays out the text, derives its duration and scale, adds a scaled line
 * wrapper beside it, and attaches a FadeInOutWordMotion to each word. Half the time every word
 * starts together; otherwise the first paragraph's words start first and later paragraphs wait for
 * that paragraph's duration. A delayed call to OnComplete hides and destroys everything, and
 * Update forwards each frame to the registered completion objects.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using LyricSpeaker.Motions.BlurText;
using Screen = LyricSpeaker.Graphics.Screen;


namespace LyricSpeaker.Motions.Tilt
{
    public class TiltTextLine : BaseMotion
    {
        private TiltType _tiltType;

        private bool isFadeInOnLine = true;

        public override void Init(LyricElement line, SDFFontSubsetAtlas font, TiltType type)
        {
            _tiltType = type;
            
            _text = LyricTextMesh.Create(line, font, 300f, LyricTextMeshOrigin.Center);
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);

            var wordLayout = Layout.PackIntoRect(
                _text,
                Screen.width / (Screen.height / 3),
                horizontalAlign: HorizontalAlign.Center);

            Layout.Align(
                _text,
                HorizontalAlign.Center,
                VerticalAlign.Middle);
            
            
            _text.Color = new Color(0f, 0f, 0f, 0.1f);
            
            

            // A line lasts until the next one starts, capped at 16 s; the last line uses its own
            // duration.
            Duration = line.Next != null ? Mathf.Min(line.Next.Start - line.Start, 16f) : line.Duration;
            
            // Extra hold of 18% of the next line's duration, clamped to 0–1.3 s. For example, a
            // next line starting 10 s later and lasting 5 s gives Duration 10, a hold of 0.9 and
            // completion after 12.9 s.
            float scroll2Line = line.Next != null ? Mathf.Clamp(line.Next.Duration * 0.18f, 0f, 1.3f) : 0f;
            LeanTween.delayedCall(gameObject, Duration + scroll2Line + 2f, OnComplete);

            // Fits the text into 90% of the screen width and into the height minus 540, whichever
            // is tighter.
            _scale = Mathf.Min(Screen.width * 0.9f / _text.VisibleWidth, (Screen.height - 540f) / _text.VisibleHeight);
            float offset = ((Screen.height - 240f) - (_text.VisibleHeight * _scale)) / 2f * 0.05f;

            RestyleTextLine(
                _text,
                _scale,
                offset,
                line,
                wordLayout);
            _text.transform.localScale = Vector3.one * _scale;


            //line
            _linesWrapper = new GameObject(_text.name + "_line");
            _linesWrapper.transform.SetParent(transform);
            _linesWrapper.transform.localScale = Vector3.one * _scale;
            var position = _text.transform.localPosition;
            _linesWrapper.transform.localPosition = position;
            _linesWrapper.layer = gameObject.layer;






            int index = 0;
            // Half of the lines fade in paragraph by paragraph; the rest start every word at once
            // in the loop below.
            isFadeInOnLine = Random.Range(0f, 1f) < 0.5f ? true : false;

            List<FadeInOutWordMotion> motions = new List<FadeInOutWordMotion>();
            // The child transforms must be the words in paragraph order, since motions is later
            // indexed by a running count of paragraph words.
            foreach (Transform word in _text.transform)
                    {
                        FadeInOutWordMotion wordController = word.GetOrAddComponent<FadeInOutWordMotion>();
                        wordController.Setup(Duration, Duration, word, _linesWrapper, _onAnimationCompletedWord);

                motions.Add(wordController);


                        if (!isFadeInOnLine)
                            wordController.StartFadeInAnimtion(0f, scroll2Line);
                        index++;

                
                    }

            if(_tiltType == TiltType.LEFTUP)
                    {
                        transform.localEulerAngles = LEFTUP_TILT_ANGLE;
                    } 
            else 
                    {
                        transform.localEulerAngles = RIGHTUP_TILT_ANGLE;
                    }



            //フェードイン
            int p = 0;
            if (isFadeInOnLine)
            {
                int paragraphindex = 0;

                foreach (Paragraph paragraph in _paragraphs)
                {
                    foreach (var word in paragraph.Words)
                    {
                        if (paragraphindex > 0)
                        {
                            // Words after the first paragraph wait for its duration and have their
                            // duration shortened by the same amount. This needs at least as many
                            // motions as there are paragraph words.
                            motions[p].textsduration = Duration - _paragraphs[0].Duration;
                            motions[p].StartFadeInAnimtion(_paragraphs[0].Duration, scroll2Line);
                        }
                        else
                        {
                            motions[p].StartFadeInAnimtion(0f, scroll2Line);
                        }
                        

                        p++;
                    }
                    paragraphindex++;
                }
            }

        }

        public override void OnWordStart(LyricElement word)
        {
        }

        private void OnComplete()
        {
            float wait = 0f;
            // Setting alpha to zero hides every element at once; the object is destroyed 0.1 s
            // later.
            foreach (LyricTextMeshElement textelement in _text)
            {
                textelement.Alpha = 0f;
            }
            wait = 0.1f;

            LeanTween.delayedCall(gameObject, wait, () =>
            {
                Destroy(gameObject);
                Destroy(_linesWrapper);
            });
        }

        public override void Update()
        {
            // Forwards the per-frame tick to each registered completion object.
            foreach (OnAnimationComoletedWord onAnimationObj in _onAnimationCompletedWord)
            {
                onAnimationObj.Update();
            }
        }
    }
}
