/*
 * Shows a lyric line as separate text meshes, built from the parts returned by SplitElement(3);
 * only the first three parts are used. The first part zooms in at the centre, and a coroutine adds
 * the second and third parts after waiting out each preceding part. When a second part follows,
 * the first part rises and fades out. The later parts animate element by element from offset
 * positions back to their laid-out height. Remove fades everything and then destroys the object,
 * and MakeRects builds a set of rotated squares parented to this motion.
 */
using System.Collections;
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
    ///   「黒の星屑」風モーション
    /// </summary>
    class Motion3D : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // The removal window is half the given duration, capped at 0.8 s, and the fade uses
            // half of that window before destruction. For duration 1 the fade lasts 0.25 s and the
            // object is destroyed after 0.5 s; for duration 4 the values are 0.4 s and 0.8 s.
            float removeDuration = Mathf.Min(0.8f, duration / 2);
            FadeOutAll(gameObject, 0, removeDuration / 2);
            yield return new WaitForSeconds(removeDuration);
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricElement[] lines = line.SplitElement(3);

            // An empty split adds nothing. A single part is added without a follow-up duration, so
            // it stays on screen instead of rising away.
            if (lines.Length == 1)
                AddFirstLine(lines[0], atlas);
            else if (lines.Length > 1)
            {
                // d is how long the first part lasts before the next one; it drives the first
                // part's exit animation and also schedules the second part.
                float d = lines[0].DurationUntilNext();

                AddFirstLine(lines[0], atlas, d);

                yield return new WaitForSeconds(d);

                AddSecondLine(lines[1], atlas);
            }
            if (lines.Length > 2)
            {
                // This wait starts only after the second part was added, so the delays accumulate
                // along the lyric timing.
                yield return new WaitForSeconds(lines[1].DurationUntilNext());
                AddThirdLine(lines[2], atlas);
            }
        }

        /// <summary>
        ///   最初の行を追加する
        /// </summary>
        void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float nextDuration = 0)
        {
            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);

            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            Transform trans = mesh.transform;

            float duration = line.Duration;
            // The target scale is read before the next statement shrinks the transform. With
            // aspect 4 the text grows from 0.2 to 1.6 times its base scale; with aspect 10 the
            // target is capped at 3.2 while the start is 0.5.
            Vector3 scale = trans.localScale * Mathf.Min(GetAspect(mesh), 8) * 0.4f;
            trans.localScale *= GetAspect(mesh) * 0.05f;

            LeanTween.scale(mesh.gameObject, scale, Mathf.Min(0.5f, duration)).setEase(EaseBasic);

            FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

            // Only when another part follows does the first part move to 0.3 of the screen height,
            // starting after its own duration and taking the whole gap to the next part. It fades
            // out during the first 30% of that gap.
            if (nextDuration > 0)
            {
                LeanTween.moveLocalY(mesh.gameObject, Screen.height * 0.3f, nextDuration).setDelay(duration).setEase(EaseBasic);
                FadeOut(mesh, duration, nextDuration * 0.3f);
            }
        }

        /// <summary>
        ///   2行目を追加する
        /// </summary>
        void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0);
            bool isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            if(isJapanese)
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

            Transform trans = mesh.transform;

            // Offsets the centred layout right by a tenth of the screen width and up by 0.3 of its
            // height.
            trans.Translate(Screen.width * 0.1f, Screen.height * 0.3f, 0);
            trans.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.5f;

            // Each element remembers its laid-out height, starts 100 units lower and rises back,
            // beginning at its own start offset within the line. Its fade-in lasts at least one
            // second, even for short elements.
            foreach (LyricTextMeshElement element in mesh)
            {
                LyricElement elem2 = element.Element;
                float y = element.transform.localPosition.y;
                float delay = element.Element.Start - line.Start;
                float duration = Mathf.Max(elem2.Duration, 1);

                element.transform.Translate(0, -100, 0);

                LeanTween.moveLocalY(element.gameObject, y, elem2.DurationUntilNextLine()).setEase(EaseBasic).setDelay(delay);

                FadeIn(element, delay, duration, LeanTweenType.easeInOutQuad);
            }
            // The fade-out begins once the line's time span has elapsed and lasts one second, with
            // LyricElementType.Word passed as its element type.
            FadeOut(mesh, line.End - line.Start, 1, LeanTweenType.notUsed, LyricElementType.Word);
        }

        /// <summary>
        ///   3行目を追加する
        /// </summary>
        void AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0);
            bool isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);

            if (isJapanese)
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

            Transform trans = mesh.transform;

            trans.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.4f;
            // The offset is added after scaling and moves the left-aligned text 0.4 of the width
            // left and 0.3 of the height down.
            trans.localPosition += new Vector3(Screen.width * -0.4f, Screen.height * -0.3f, 0);

            foreach (LyricTextMeshElement element in mesh)
            {
                LyricElement elem2 = element.Element;
                float y = element.transform.localPosition.y;
                float delay = element.Element.Start - line.Start;
                float duration = Mathf.Max(elem2.Duration, 1);

                // Unlike the second part, these elements start 40 units above their layout
                // position and settle downward; this part has no fade-out of its own.
                element.transform.Translate(0, 40, 0);

                LeanTween.moveLocalY(element.gameObject, y, elem2.DurationUntilNextLine()).setEase(EaseBasic).setDelay(delay);

                FadeIn(element, delay, duration, LeanTweenType.easeInOutQuad);
            }

        }

        /// <summary>
        ///   背景にあるエフェクトを作る
        /// </summary>
        Shape MakeRects()
        {
            Shape shapeObj = Shape.Create<Shape>(transform, EffectColor);
            Shape[] shapes = new[]
            {
                shapeObj,
                Shape.Create<Shape>(shapeObj.transform, EffectColor),
                Shape.Create<Shape>(shapeObj.transform, EffectColor),
                Shape.Create<Shape>(shapeObj.transform, EffectColor)
            };

            // Only the third square gets the dash pattern from Param.LineDash.
            shapes[2].builder.LineDash = LineDash;
            // Squares are sized from the shorter screen side: on a 1920 by 1080 screen the inner
            // square is 864 wide and the three outer ones about 1123.
            float size = Mathf.Min(Screen.width, Screen.height) * 0.8f;
            shapes[0].DrawRect(size, size, 0);
            shapes[1].DrawRect(size * 1.3f, size * 1.3f, 1, false);
            shapes[2].DrawRect(size * 1.3f, size * 1.3f, 1, false);
            shapes[3].DrawRect(size * 1.3f, size * 1.3f, 1, false);

            // Rotations are 0, 15, 30 and 45 degrees. The children inherit the root's rotation,
            // which is zero, so each angle is also their on-screen angle.
            for (int i = 0; i < shapes.Length; i++)
                shapes[i].transform.Rotate(0, 0, i * 15);
            return shapeObj;
        }
    }
}
