/*
 * Animates a lyric line as the parts returned by SplitElement(3), adding the first part
 * immediately and the second and third after waiting out each preceding part. Each part is laid
 * out as its own text mesh with its own entry effect. The first part slides its characters inward
 * and later fades them out in their original order; the second tilts Japanese characters back
 * upright; the third slides characters in from the left. Concentric rectangles accompany the first
 * part, and concentric circles placed at a speaker unit accompany the second. Remove ignores its
 * duration and clears everything within a frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using static LyricSpeaker.Motions.Sad.Param;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    /// <summary>
    ///   「退紅の影Ⅱ」風モーション
    /// </summary>
    class Motion3E : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // The requested duration is ignored: the fade lasts 0.05 s and the object is destroyed
            // on the next frame.
            FadeOutAll(gameObject, 0, 0.05f);
            yield return null;
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricElement[] lines = line.SplitElement(3);

            // The first part is added before any length check, so the split must produce at least
            // one part.
            AddFirstLine(lines, atlas);
            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(lines[0].DurationUntilNext());
                AddSecondLine(lines, atlas);
            }
            if (lines.Length > 2)
            {
                yield return new WaitForSeconds(lines[1].DurationUntilNext());
                AddThirdLine(lines, atlas);
            }
        }


        /// <summary>
        ///   最初の行を追加する
        /// </summary>
        void AddFirstLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            LyricElement line = lines[0];

            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);

            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            if(isJapanese)
                ResizeKana(mesh, 0.8f, VerticalAlign.Middle);

            Transform trans = mesh.transform;

            float duration = line.Duration;
            // The target uses 0.3 of the clamped aspect and is read before the transform is shrunk
            // to 0.05 of the raw aspect, so the text zooms up from that small start.
            Vector3 scale = trans.localScale * Mathf.Min(GetAspect(mesh), 8) * 0.3f;
            trans.localScale *= GetAspect(mesh) * 0.05f;

            LeanTween.scale(mesh.gameObject, scale, Mathf.Min(0.5f, duration)).setEase(EaseBasic);

            FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

            // Each inner element is pushed 1.5 times farther from the centre horizontally and
            // slides back over the line's duration; an element at x 40 starts at 60.
            foreach (LyricTextMeshElement element in mesh)
                foreach (LyricTextMeshElement mi in element)
                {
                    Vector3 pos = mi.transform.localPosition;
                    float x = pos.x;
                    pos.x *= 1.5f;
                    mi.transform.localPosition = pos;

                    LeanTween.moveLocalX(mi.gameObject, x, duration).setEase(EaseBasic);
                    if (lines.Length > 1)
                    {
                        // The fade time is the last part's offset from this line plus the
                        // element's own offset within it. With the line at 10 s, the last part at
                        // 14 s and an element at 10.5 s, the element fades at 4.5 s, so elements
                        // vanish in the order they appeared.
                        float outTime = lines.Last().Start + mi.Element.Start - line.Start*2;
                        FadeOut(mi, outTime, 0.5f);
                    }
                }

            ConcentricRectangles rects = Shape.Create<ConcentricRectangles>(transform, EffectColor);
            // The rectangles sit up and to the left of centre and animate in over the first part's
            // duration.
            rects.transform.localPosition = new Vector3(-Screen.width * 0.3f, Screen.height * 0.15f, 0);
            rects.size = 250;
            rects.AnimateIn(duration);
        }

        /// <summary>
        ///   2行目を追加する
        /// </summary>
        void AddSecondLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            LyricElement line = lines[1];

            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            Transform trans = mesh.transform;

            trans.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.3f;
            trans.Translate(Screen.width * 0.2f, Screen.height * 0.2f, 0);

            foreach (LyricTextMeshElement element in mesh)
            {
                LyricElement elem2 = element.Element;
                float delay = element.Element.Start - line.Start;
                float duration = Mathf.Max(elem2.Duration, 1);

                FadeIn(element, delay, duration, LeanTweenType.easeInOutQuad);

                // Only Japanese text gets a random tilt for each inner element. The tilt is an
                // integer from -20 to 19 degrees, because the integer Random.Range excludes its
                // maximum. The tilt is undone over the time until the next line, starting after
                // the element's delay.
                if (isJapanese)
                    foreach (LyricTextMeshElement mi in element)
                    {
                        Component component = mi;
                        component.transform.Rotate(0, 0, Random.Range(-20, 20));

                        LeanTween.rotate(component.gameObject, Vector3.zero, elem2.DurationUntilNextLine()).setEase(EaseBasic).setDelay(delay);
                    }
            }
            // The circles take the position of speaker unit 2 from Param.SpeakerUnits, so that
            // array must hold at least three entries.
            int shapeIndex = 2;
            Parameter.SpeakerUnit info = Sad.Param.SpeakerUnits[shapeIndex];

            ConcentricCircles circles = Shape.Create<ConcentricCircles>(transform, EffectColor);
            circles.transform.localPosition = new Vector3(info.position.x, info.position.y, 0);
            circles.size = 200;
            circles.AnimateIn(line.DurationUntilNextLine(), BackgroundColor);
        }

        /// <summary>
        ///   3行目を追加する
        /// </summary>
        void AddThirdLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            LyricElement line = lines[2];

            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            mesh.transform.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.4f;

            foreach (LyricTextMeshElement element in mesh)
                foreach (LyricTextMeshElement mi in element)
                {
                    // Inner elements start 20 units left of their layout position and move back
                    // after their own start offset, fading in over at least 0.5 s.
                    float x = mi.transform.localPosition.x;
                    float delay = mi.Element.Start - line.Start;
                    float duration = Mathf.Max(mi.Element.Duration, 0.5f);

                    mi.transform.Translate(-20, 0, 0);

                    LeanTween.moveLocalX(mi.gameObject, x, mi.Element.DurationUntilNextLine()).setEase(EaseBasic).setDelay(delay);

                    FadeIn(mi, delay, duration);
                }
        }
    }
}
