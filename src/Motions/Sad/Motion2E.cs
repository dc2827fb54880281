/*
 * Shows a line split into up to two parts. The first part sits near the top, its glyphs springing
 * up from below with an elastic ease while five vertical strokes grow and shrink across its width.
 * When the second part's time comes, three meshes drop downward to increasing depths: a random
 * character mix at 30% toward the second part, one at 60%, and the real second part. Both mixes
 * are faint and fade away. Every created mesh goes into meshes, which Remove uses to scatter and
 * fade them before destroying the object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    internal class Motion2E : Motion
    {
        /// <summary>
        /// Filled in creation order: the first line, the 30% mix, the 60% mix, then the second
        /// line. Remove relies on these indices.
        /// </summary>
        private List<LyricTextMesh> meshes;

        public override IEnumerator Remove(float duration)
        {
            var totalExitTime = Mathf.Min(duration, 0.5f);
            // With only the first line there is no movement, just the fade below.
            if (meshes.Count > 1)
            {
                for (var i = 0; i < meshes.Count; ++i)
                {
                    var mesh = meshes[i];
                    var y = mesh.transform.position.y;
                    // Indices 0 and 1 (the first line and the 30% mix) rise by 200. The 60% mix
                    // and the real second part sink by 200. The target x and z are set to 0.
                    if (i < 2)
                    {
                        LeanTween.move(mesh.gameObject, new Vector3(0, y + 200, 0),
                            totalExitTime);
                    }
                    else
                    {
                        LeanTween.move(mesh.gameObject, new Vector3(0, y - 200, 0),
                            totalExitTime);
                    }
                }
            }

            foreach (var m in meshes)
            {
                FadeOut(m, 0, totalExitTime, fadeType: LyricElementType.Line);
            }

            yield return new WaitForSeconds(totalExitTime);
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            meshes.Clear();
            meshes = null;
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // The list is created before StartCoroutine, because the coroutine adds the first mesh
            // before its first yield.
            meshes = new List<LyricTextMesh>();
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;
            var lines = line.SplitElement(2);
            meshes.Add(AddFirstLine(lines[0], atlas));

            if (lines.Length > 1)
            {
                // Waits until the second part's own start time, measured from the start of the
                // line.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                var duration = Mathf.Min(lines[1].DurationUntilNextLine(), 1.5f);
                // The three meshes target one third, two thirds and all of half the screen height
                // downward. With a height of 1080 that is about −178.2, −356.4 and −540.
                var yMove = -Screen.height * 0.5f;
                var text1 = lines[0].Data.Trim();
                var text2 = lines[1].Data.Trim();
                meshes.Add(AddSecondLine(Lerp(text1, text2, 0.3f), atlas, duration, yMove * 0.33f, isBetweenText: true));
                meshes.Add(AddSecondLine(Lerp(text1, text2, 0.6f), atlas, duration, yMove * 0.66f, isBetweenText: true));
                meshes.Add(AddSecondLine(lines[1], atlas, duration, yMove));
            }
        }

        private LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJapanese = IsJapanese(line.Data);
            var t = CreateMesh(line, atlas, relativeScale: 100.0f, spread: isJapanese ? 400 : 0);
            t.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            var transform = t.transform;
            // Scales the mesh to fit, then lifts it 32% of the screen height.
            transform.localScale *= GetAspect(t, desiredRate: 0.8f, desiredHeight: 0.11f);
            transform.Translate(0, Screen.height * 0.32f, 0);

            var durationNextLine = line.DurationUntilNextLine();
            if (isJapanese)
            {
                foreach (LyricTextMeshElement c in t)
                {
                    foreach (LyricTextMeshElement e in c)
                    {
                        var image = e as Component;
                        var y = image.transform.localPosition.y;
                        // Each glyph starts 1 to 1.5 screen heights below its rest position, so
                        // the glyphs arrive at different moments under the elastic ease.
                        // Non-Japanese glyphs use 0.7 to 1.3 heights.
                        image.transform.Translate(0,
                            -Screen.height * Random.Range(1, 1.5f), 0);

                        LeanTween.moveLocalY(image.gameObject, y, durationNextLine)
                            .setEase(LeanTweenType.easeOutElastic)
                            .setOvershoot(0.05f)
                            .setPeriod(0.5f);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement c in t)
                {
                    var image = c as Component;
                    var y = image.transform.localPosition.y;
                    image.transform.Translate(0,
                        -Screen.height * Random.Range(0.7f, 1.3f), 0);

                    LeanTween.moveLocalY(image.gameObject, y, durationNextLine)
                        .setEase(LeanTweenType.easeOutElastic)
                        .setOvershoot(0.05f)
                        .setPeriod(0.5f);
                }
            }

            // Stroke timing is capped at 1 s. The width is the text's visible width converted by
            // the mesh's scale, so the strokes span the scaled text.
            AddEffect(Mathf.Min(line.DurationUntilNext(), 1), t.VisibleWidth*transform.localScale.x);
            return t;
        }

        private LyricTextMesh AddSecondLine(string text, SDFFontSubsetAtlas atlas, float duration, float yMove, bool isBetweenText = false)
        {
            // Wraps the mixed string as a Line element so it goes through the same layout as a
            // real lyric line.
            var element = LyricElementExtension.CreateFromString(text,
                LyricElementType.Line, 0);
            return AddSecondLine(element, atlas, duration, yMove, isBetweenText);
        }

        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas, float duration, float yMove, bool isBetweenText = false)
        {
            var isJapanese = IsJapanese(line.Data);
            var t = CreateMesh(line, atlas, relativeScale: 100.0f, spread: isJapanese ? 500 : 0);
            t.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            var transform = t.transform;
            transform.localScale *= GetAspect(t, desiredRate: 0.8f, desiredHeight: 0.11f);
            // Every second-line mesh starts 28% of the height up. The tweens below then move its
            // elements to the local y given by yMove.
            transform.Translate(0, Screen.height *0.28f,
                0);

            foreach (LyricTextMeshElement c in t)
            {
                // Japanese text moves nested glyphs. Other text moves the top-level elements of t.
                if (isJapanese)
                {
                    foreach (LyricTextMeshElement e in c)
                    {
                        LeanTween.moveLocalY(e.gameObject, yMove, duration)
                            .setEase(Param.EaseBasic);
                    }
                }
                else
                {
                    foreach (LyricTextMeshElement e in t)
                    {
                        LeanTween.moveLocalY(e.gameObject, yMove, duration)
                            .setEase(Param.EaseBasic);
                    }
                }
            }

            if (isBetweenText)
            {
                foreach (LyricTextMeshElement c in t)
                {
                    foreach (LyricTextMeshElement e in c)
                    {
                        // The in-between mixes start at a random faint alpha per glyph, from 0.1
                        // to 0.4.
                        e.Alpha = Random.Range(0.1f, 0.4f);
                    }
                }
                // After the slide ends, a value falling from 1 to 0 over at least 0.5 s caps each
                // glyph's alpha. A glyph at 0.3 stays unchanged until the value drops below 0.3,
                // then fades with it.
                LeanTween.value(t.gameObject, 1, 0, Mathf.Max(0.5f, duration * 0.5f))
                    .setDelay(duration)
                    .setEase(Param.EaseBasic)
                    .setOnUpdate(value =>
                    {
                        foreach (LyricTextMeshElement c in t)
                        {
                            foreach (LyricTextMeshElement e in c)
                            {
                                if (e.Alpha > value)
                                {
                                    e.Alpha = value;
                                }
                            }
                        }
                    });
            }

            return t;
        }

        /// <summary>
        /// Takes floor(len × (1 − n)) characters of a and floor(len × n) of b after Shuffle, then
        /// joins them. For 10 and 8 characters with n = 0.3, that gives 7 + 2 = 9 characters. If
        /// both counts floor to zero, the whole nearer string is returned instead.
        /// </summary>
        private static string Lerp(string aStr, string bStr, float n)
        {
            var a = aStr.ToArray();
            var b = bStr.ToArray();
            a.Shuffle();
            b.Shuffle();
            a = a.Take(Mathf.FloorToInt(a.Length * (1 - n))).ToArray();
            b = b.Take(Mathf.FloorToInt(b.Length * n)).ToArray();

            if (a.Length == 0 && b.Length == 0)
            {
                return n < 0.5 ? aStr : bStr;
            }
            return new string(a.Concat(b).ToArray());
        }

        private void AddEffect(float duration, float width)
        {
            // Draws five vertical strokes across the text. x runs from −0.4 × width (i = 0) to
            // +0.4 × width (i = 4), with up to ±0.1 × width of jitter.
            for (var i = 0; i < 5; i++)
            {
                var shape = Shape.Create<Shape>(transform, ForegroundColor);
                if (Random.value > 0.7f)
                {
                    shape.builder.LineDash = Param.LineDash;
                }
                // Each stroke waits a random delay of up to 35% of the duration, so all strokes
                // finish by 1.35 × duration.
                var delay = Random.Range(0, duration * 0.35f);
                var x = (i / 5f - 0.4f + Random.Range(-0.1f, 0.1f)) * width;
                var y = Screen.height * 0.15f
                    + Random.Range(-100, 100);
                var height = Screen.height * 0.5f;
                // The stroke grows from its bottom end (y − height) up to y over half the
                // duration. The second tween then shrinks it from the bottom back toward y.
                LeanTween.value(gameObject, 1, 0, duration / 2)
                    .setEase(Param.EaseBasic)
                    .setDelay(delay)
                    .setOnUpdate(value =>
                    {
                        shape.DrawLine(
                            new Vector2(x, y - height * value),
                            new Vector2(x, y - height),
                            2);
                    });
                LeanTween.value(gameObject, 1, 0, duration / 2)
                    .setEase(LeanTweenType.easeInOutCubic)
                    .setDelay(delay + duration / 2)
                    .setOnUpdate(value =>
                    {
                        shape.DrawLine(
                            new Vector2(x, y),
                            new Vector2(x, y - height * value),
                            2);
                    });
            }
        }
    }
}
