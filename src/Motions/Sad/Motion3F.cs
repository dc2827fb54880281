/*
 * Animates a lyric line by first flashing a full-line clone of the text at random positions and
 * scales for a few frames. It then adds the parts returned by SplitElement(3) at their lyric start
 * offsets. The coroutine finishes the flash effect before the first part appears. The second and
 * third parts wait by start-time differences, so the frames spent beforehand delay every part
 * equally. Each part is its own mesh starting fully transparent: the first moves in along the z
 * axis, the second tilts Japanese characters upright alongside rectangles, and the third fades in
 * word by word. Remove destroys the object after one frame without fading.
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
    ///  「过飾の概念Ⅱ」風モーション
    /// </summary>
	class Motion3F : Motion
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

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Six frames pass before anything is shown.
            for (int i = 0; i < 3*2; i++)
                yield return null;

            var lines = line.SplitElement(3);

            // Waiting on the nested coroutine keeps the first part hidden until the clone effect
            // has run its 12 frames and been destroyed.
            yield return StartCoroutine(AddFirstEffect(line, atlas));

            AddFirstLine(lines, atlas);
            if (lines.Length > 1)
            {
                // Waits use start-time differences: with parts at 10, 12 and 15 s, the second
                // appears 2 s after the first and the third 3 s after that.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                AddSecondLine(lines, atlas);
            }
            if (lines.Length > 2)
            {
                yield return new WaitForSeconds(lines[2].Start - lines[1].Start);
                AddThirdLine(lines, atlas);
            }
        }

        IEnumerator AddFirstEffect(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            MeshCloner cloner = MeshCloner.Create(line, atlas, transform);
            cloner.Tile(false);
            Transform trans = cloner.transform;
            for (int i = 0; i < 3; i++)
            {
                yield return null;
                yield return null;
                // Each of the three jumps spans four frames. The position lies within 500 units of
                // the parent's origin, and the scale is an integer from 2 to 9 because the integer
                // Random.Range excludes 10.
                trans.localPosition = Random.insideUnitCircle*500;
                trans.localScale = Vector3.one*Random.Range(2, 10);
                yield return null;
                yield return null;
            }
            Destroy(cloner.gameObject);
        }

        /// <summary>
        ///   最初の行を追加する
        /// </summary>
        void AddFirstLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            LyricElement line = lines[0];

            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            mesh.Alpha = 0;
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            Transform trans = mesh.transform;
            
            // The entry animation is capped at one second, even for long lines.
            float duration = Mathf.Min(line.Duration, 1);
            trans.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.3f;

            FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

            foreach (var element in mesh)
                foreach (var mi in element)
                {
                    Component component = mi;
                    Vector3 pos = component.transform.localPosition;

                    // Each inner element is moved by -_cameraZ along its own z axis, then tweened
                    // back to its recorded position over the capped duration.
                    component.transform.Translate(0, 0, -_cameraZ);

                    LeanTween.moveLocal(component.gameObject, pos, duration).setEase(EaseBasic);
                }

            // A lone part stays visible; otherwise it fades over 0.3 s once its duration has
            // passed.
            if (lines.Length > 1)
                FadeOut(mesh, line.Duration, 0.3f);
        }

        /// <summary>
        ///   2行目を追加する
        /// </summary>
        void AddSecondLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            LyricElement line = lines[1];

            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            mesh.Alpha = 0;
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            mesh.transform.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.6f;

            foreach (LyricTextMeshElement element in mesh)
            {
                LyricElement elem2 = element.Element;
                float delay = element.Element.Start - line.Start;
                float duration = Mathf.Max(elem2.Duration, 1);

                FadeIn(element, delay, duration, LeanTweenType.easeInOutQuad);

                if(isJapanese)
                    foreach (LyricTextMeshElement mi in element)
                    {
                        Component component = mi;
                        // The tilt is an integer from -20 to 19 degrees and is undone over the
                        // element's fade-in time, starting at the same delay.
                        component.transform.Rotate(0, 0, Random.Range(-20, 20));

                        LeanTween.rotate(component.gameObject, Vector3.zero, duration).setEase(EaseBasic).setDelay(delay);
                    }
            }
            // The exit is quicker, 0.1 s, when exactly two parts exist, and takes 0.5 s when a
            // third follows.
            FadeOut(mesh, line.Duration, lines.Length == 2 ? 0.1f : 0.5f);

            // Rectangles of size 300 are created at this motion's origin and animate in until the
            // next line.
            var rects = Shape.Create<ConcentricRectangles>(transform, EffectColor);
            rects.size = 300;
            rects.AnimateIn(line.DurationUntilNextLine());
        }

        /// <summary>
        ///   3行目を追加する
        /// </summary>
        void AddThirdLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            LyricElement line = lines[2];

            bool isJapanese = IsJapanese(line.Data);
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            mesh.Alpha = 0;
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);
            Transform trans = mesh.transform;

            trans.localScale *= Mathf.Min(GetAspect(mesh), 8) * 0.3f;
            trans.Translate(Screen.width * 0.1f, Screen.height * 0.25f, 0);

            foreach (LyricTextMeshElement element in mesh)
                FadeIn(element, element.Element.Start - line.Start, element.Element.Duration);
        }
	}
}
