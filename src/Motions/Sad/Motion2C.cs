/*
 * Shows a lyric line as up to two parts placed from the lower left. The first part rises into
 * place from 200 units below. The second, smaller part eases upward while each word or letter
 * rises at its own sung time. The coroutine adds the first part and, when there is a second, adds
 * it after 70% of the first part's duration. AddEffect builds five rectangles that grow, turn and
 * fade out. Remove ignores its duration and destroys the object one frame later.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    internal class Motion2C : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            yield return null;
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;
            LyricElement[] lines = line.SplitElement(2);
            AddFirstLine(lines[0], atlas);
            if (lines.Length > 1)
            {
                // Waits 70% of the first part's duration, so the parts overlap: a 4 s first part
                // brings the second in at 2.8 s.
                yield return new WaitForSeconds(lines[0].Duration * 0.7f);
                AddSecondLine(lines[1], atlas);
            }
        }

        private void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0);
            bool is_jp = IsJapanese(line.Data);

            LyricSpeaker.Text.Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);
            if (is_jp)
            {
                Motion.ResizeKana(mesh, 0.5f, VerticalAlign.Baseline);
            }

            Transform transform = mesh.transform;
            transform.localScale *= (GetAspect(mesh) * 0.7f);
            transform.Translate(Screen.width * -0.45f, Screen.height * -0.35f, 0);
            // Fades in starting 10% into the part and lasting 40% of it, e.g. 0.5 s and 2 s for a
            // 5 s part.
            FadeIn(mesh, line.Duration * 0.1f, line.Duration * 0.4f);

            // Both the rise and the untilt run until the next line, whatever the part's own
            // length.
            float circle_st = line.DurationUntilNextLine();
            if (is_jp)
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    foreach (LyricTextMeshElement letter in element)
                    {
                        Component comp = letter;
                        // y is read before the 200 unit drop, so each letter returns to its
                        // laid-out height.
                        float y = comp.transform.localPosition.y;
                        comp.transform.Translate(0, -200.0f, 0);
                        // The integer range gives a start tilt of -30 to 29 degrees, which eases
                        // back to zero rotation.
                        comp.transform.Rotate(0, 0, UnityEngine.Random.Range(-30, 30));
                        LeanTween.moveLocalY(comp.gameObject, y, circle_st).setEase(Param.EaseBasic);
                        LeanTween.rotateLocal(comp.gameObject, Vector3.zero, circle_st).setEase(Param.EaseBasic);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    Component comp = element;
                    float y = comp.transform.localPosition.y;
                    comp.transform.Translate(0, -200.0f, 0);
                    LeanTween.moveLocalY(comp.gameObject, y, circle_st).setEase(Param.EaseBasic);
                }
            }
        }
        private void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Language is checked before the mesh is created because Japanese text passes 1000
            // instead of 0 as the last CreateMesh argument.
            bool is_jp = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, is_jp ? 1000 : 0);
            mesh.Alpha = 0.0f;
            LyricSpeaker.Text.Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            Transform transform = mesh.transform;
            // Smaller than the first part: 0.4 of the aspect for Japanese, 0.3 otherwise; no kana
            // resize is done here.
            transform.localScale *= (GetAspect(mesh) * (is_jp ? 0.4f : 0.3f));
            transform.Translate(0, Screen.height * 0.1f, 0);
            // After a 0.1 screen height shift, the mesh eases to an absolute local y of 0.18
            // screen height until the next line.
            LeanTween
                .moveLocalY(mesh.gameObject, Screen.height * 0.18f, line.DurationUntilNextLine())
                .setEase(Param.EaseBasic);

            // Each piece rises and fades over the part's duration, but never for more than 2 s.
            float duration = Mathf.Min(line.Duration, 2.0f);
            if (is_jp)
            {
                foreach (var element in mesh)
                {
                    foreach (var letter in element)
                    {
                        float y = letter.transform.localPosition.y;
                        // The delay is the letter's start relative to the part's start, so it
                        // appears when sung: part start 20.0 and letter start 21.5 give 1.5 s.
                        float delay = letter.Element.Start - line.Start;
                        letter.transform.Translate(0, -20.0f, 0);
                        // The integer range gives -30 to -1 degrees, so letters always start
                        // tilted the same way.
                        letter.transform.Rotate(0, 0, UnityEngine.Random.Range(-30, 0));
                        LeanTween.moveLocalY(letter.gameObject, y, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        LeanTween.rotateLocal(letter.gameObject, Vector3.zero, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        FadeIn(letter, delay, duration);
                    }
                }
            }
            else
            {
                foreach (var element in mesh)
                {
                    float y = element.transform.localPosition.y;
                    float delay = element.Element.Start - line.Start;
                    element.transform.Translate(0, -20.0f, 0);
                    LeanTween.moveLocalY(element.gameObject, y, duration)
                         .setEase(Param.EaseBasic)
                         .setDelay(delay);
                    FadeIn(element, delay, duration);
                }
            }
        }

        private void AddEffect(float duration)
        {
            Shape[] rects = new Shape[]
            {
                Shape.Create<Shape>(transform, EffectColor),
                Shape.Create<Shape>(transform, EffectColor),
                Shape.Create<Shape>(transform, ForegroundColor),
                Shape.Create<Shape>(transform, ForegroundColor),
                Shape.Create<Shape>(transform, ForegroundColor)
            };
            // Only the fifth rectangle, the last outline, is dashed.
            rects[rects.Length - 1].builder.LineDash = Param.LineDash;

            // All five are 200 by 200; the last argument is true for the two effect-coloured ones
            // and false for the three foreground ones.
            rects[0].DrawRect(200, 200, 1, true);
            rects[1].DrawRect(200, 200, 1, true);
            rects[2].DrawRect(200, 200, 1, false);
            rects[3].DrawRect(200, 200, 1, false);
            rects[4].DrawRect(200, 200, 1, false);

            Vector3 pos = new Vector3(Screen.width * -0.3f, Screen.height * -0.3f, 60.0f);
            for (int i = 0; i < rects.Length; ++i)
            {
                Shape rect = rects[i];
                // Target scale grows with the square of 1 + 0.3i: 1, 1.69, 2.56, 3.61 and 4.84 for
                // i = 0 to 4, then index 1 is cut to about 1.18.
                float n = i * 0.3f + 1.0f;
                float s = n * n;
                // Index 1 sits at z 60 and the others at 50 minus the index: 50, 48, 47 and 46.
                if (i == 1)
                {
                    rect.transform.localPosition = pos;
                    s *= 0.7f;
                }
                else
                {
                    rect.transform.localPosition = new Vector3(pos.x, pos.y, 50 - i);
                }
                rect.transform.localScale = Vector3.one * 0.1f;
                // From 0.1, each rectangle scales to 1.3 s and turns to -18 s degrees over the
                // full duration, e.g. about -87 degrees for the last one.
                LeanTween.scale(rect.gameObject, Vector3.one * s * 1.3f, duration).setEase(Param.EaseBasic);
                LeanTween
                    .rotateLocal(rect.gameObject, new Vector3(0, 0, s * -18), duration)
                    .setEase(Param.EaseBasic);

                // The alpha fade runs on this object over the last 20% of the duration; rect is
                // declared inside the loop, so each closure changes its own rectangle's material.
                LeanTween.value(gameObject, 1.0f, 0.0f, duration * 0.2f)
                    .setDelay(duration * 0.8f)
                    .setOnUpdate(value =>
                    {
                        // Only alpha is replaced; the material's RGB is kept.
                        Color c = rect.material.color;
                        c.a = value;
                        rect.material.color = c;
                    });
            }
        }
    }
}
