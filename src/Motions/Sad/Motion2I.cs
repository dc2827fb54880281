/*
 * Shows a lyric line as at most two parts placed at the lower left. The first part's elements
 * slide in from the left in reverse order; the second part's slide in from the right in forward
 * order. Both are staggered by MOVE_DELAY per element. Alongside, drawn horizontal lines retract
 * toward their start points, and a container holding a rectangle set and a morph element grows.
 * Remove flies every lyric element and that container upward and destroys the object once the exit
 * time has passed. Remove reads effectContainer, which only AddEffect sets, so a line must have
 * started first.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using LyricSpeaker.Util;

using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    class Motion2I : Motion
    {
        /// <summary>
        /// Stagger in seconds between successive elements; the fifth element to move waits 0.4 s.
        /// </summary>
        const float MOVE_DELAY = 0.1f;
        /// <summary>
        /// Holds the effects built by the latest AddEffect call, so Remove can move them as one
        /// group; cleared in OnDestroy.
        /// </summary>
        Transform effectContainer;

        public override IEnumerator Remove(float duration)
        {
            // The exit takes 30% of the duration, capped at 2 s; a 10 s duration gives 2 s, and 4
            // s gives 1.2 s.
            var time = Mathf.Min(duration * 0.3f, 2);
            foreach (var lyricMesh in gameObject.GetComponentsInChildren<LyricTextMesh>())
            {
                if (IsJapanese(lyricMesh.Element.Data))
                {
                    foreach (LyricTextMeshElement lineMesh in lyricMesh)
                    {
                        foreach (LyricTextMeshElement moraMesh in lineMesh)
                        {
                            // This local variable hides the component's gameObject, so the tweens
                            // target only the mora.
                            var gameObject = moraMesh.gameObject;
                            // Each element waits a random delay of up to 30% of the exit time,
                            // then moves for 70% of it, so every move ends by the time the wait
                            // below finishes.
                            var startTime = Random.Range(0, time * 0.3f);
                            // The target is between 0.9 and 1.3 screen heights above the element's
                            // current local y.
                            var goalY = gameObject.transform.localPosition.y + Screen.height * Random.Range(0.9f, 1.3f);
                            LeanTween.moveLocalY(gameObject, goalY, time * 0.7f)
                                .setDelay(startTime)
                                .setEase(LeanTweenType.easeInCubic);
                            // Each mora also gets a random integer tilt from -40 to 39 degrees
                            // over a fixed 4 s.
                            LeanTween.rotateZ(gameObject, Random.Range(-40, 40), 4)
                                .setEase(LeanTweenType.easeInCubic);
                        }
                    }
                }
                else
                {
                    foreach (LyricTextMeshElement lineMesh in lyricMesh)
                    {
                        var gameObject = lineMesh.gameObject;
                        var startTime = Random.Range(0, time * 0.3f);
                        var goalY = gameObject.transform.localPosition.y + Screen.height * Random.Range(0.9f, 1.3f);
                        LeanTween.moveLocalY(gameObject, goalY, time * 0.7f)
                            .setDelay(startTime)
                            .setEase(LeanTweenType.easeInCubic);
                    }
                }
            }

            // The container is tweened to an absolute local y of 1.5 screen heights over the whole
            // exit time.
            LeanTween.moveLocalY(effectContainer.gameObject, Screen.height * 1.5f, time)
                .setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(time);
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            effectContainer = null;
            base.OnDestroy();
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var lines = line.SplitElement(2);
            AddFirstLine(lines[0], atlas);
            // The retracting lines last at most 3 s, and the effect lasts until the next line
            // after the first part. Both parts are created in the same frame; the single yield
            // only makes this method an iterator.
            AddLine1(Mathf.Min(line.DurationUntilNextLine(), 3.0f));
            AddEffect(lines[0].DurationUntilNextLine());
            if (lines.Length > 1)
            {
                AddLine2(Mathf.Min(line.DurationUntilNextLine(), 3.0f));
                AddSecondLine(lines[1], atlas);
            }

            yield return null;
        }

        LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Bottom);
            {
                var transform = mesh.transform;
                transform.localScale *= GetAspect(mesh, 0.5f, 0.25f);
                transform.Translate(Screen.width * -0.1f, Screen.height * -0.1f, 0);

                // The first part fades in over its own duration, capped at 1 s.
                Motion.FadeIn(mesh, 0, Mathf.Min(1, line.Duration), LeanTweenType.notUsed);
            }

            var deltaX = -Screen.width * 0.3f;
            // The slide time is 20% of the whole line's duration, capped at 0.8 s; for example, a
            // 3 s line gives 0.6 s.
            var moveTime = Mathf.Min(line.Parent.Duration * 0.2f, 0.8f);

            // Line animation
            if (isJapanese)
            {
                // The index counts down from the data length minus one, so the last mora moves
                // first. With four characters, the delays are 0.3, 0.2, 0.1 and 0 s.
                var index = line.Data.Length - 1;
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    foreach (LyricTextMeshElement moraMesh in lineMesh)
                    {
                        var gameObject = moraMesh.gameObject;
                        var delay = index * MOVE_DELAY;
                        var pos = gameObject.transform.localPosition.x;

                        // deltaX is negative, so each mora starts 30% of the width to the left and
                        // slides back to its recorded x.
                        gameObject.transform.Translate(deltaX, 0, 0);
                        LeanTween.moveLocalX(gameObject, pos, moveTime)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        index--;
                    }
                }
            }
            else
            {
                // For non-Japanese text, the countdown starts from the child count, so the last
                // element moves first.
                var index = line.Children.Length - 1;
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    var gameObject = lineMesh.gameObject;
                    var delay = index * MOVE_DELAY;
                    var pos = gameObject.transform.localPosition.x;

                    gameObject.transform.Translate(deltaX, 0, 0);
                    LeanTween.moveLocalX(gameObject, pos, moveTime)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                    index--;
                }
            }

            return mesh;
        }

        LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // This is the second part's offset from the whole line's start. It sets the fade-in
            // length, capped at 1 s, while the fade itself starts at once.
            var offsetTime = line.Start - line.Parent.Start;
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Bottom);
            {
                var transform = mesh.transform;
                transform.localScale *= GetAspect(mesh, 0.4f, 0.15f);
                transform.Translate(Screen.width * -0.35f, Screen.height * -0.3f, 0);

                Motion.FadeIn(mesh, 0, Mathf.Min(1, offsetTime), LeanTweenType.notUsed);
            }

            // deltaX is positive here, so the elements enter from the right instead of the left.
            var deltaX = Screen.width * 0.3f;
            var moveTime = Mathf.Min(line.Parent.Duration * 0.2f, 0.8f);

            // Line animation
            if (isJapanese)
            {
                // The index counts up, so the first element moves first; this is the reverse of
                // the first part.
                var index = 0;
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    foreach (LyricTextMeshElement moraMesh in lineMesh)
                    {
                        var gameObject = moraMesh.gameObject;
                        var delay = index * MOVE_DELAY;
                        var pos = gameObject.transform.localPosition.x;

                        gameObject.transform.Translate(deltaX, 0, 0);
                        LeanTween.moveLocalX(gameObject, pos, moveTime)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        index++;
                    }
                }
            }
            else
            {
                var index = 0;
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    var gameObject = lineMesh.gameObject;
                    var delay = index * MOVE_DELAY;
                    var pos = gameObject.transform.localPosition.x;

                    gameObject.transform.Translate(deltaX, 0, 0);
                    LeanTween.moveLocalX(gameObject, pos, moveTime)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                    index++;
                }
            }

            return mesh;
        }

        void AddLine1(float duration)
        {
            // The line spans from +60% to +10% of the width at 28% of the height. Because the
            // tween runs from 1 to 0, it retracts from full length back to its start point.
            var start = new Vector2(Screen.width * +0.6f, Screen.height * +0.28f);
            var goal = new Vector2(Screen.width * +0.1f, Screen.height * +0.28f);
            var shape1 = Shape.Create<Shape>(transform, color: ForegroundColor);
            LeanTween.value(shape1.gameObject, 1, 0, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value => shape1.DrawLine(start, start + (goal - start) * value, 2));
        }

        void AddLine2(float duration)
        {
            // The two lines end at -60% of the width but start at different x positions. Both
            // retract toward their starts as the value falls from 1 to 0, and the lower line is
            // dashed.
            var goal1 = new Vector2(Screen.width * -0.6f, Screen.height * -0.32f);
            var goal2 = new Vector2(Screen.width * -0.6f, Screen.height * -0.34f);
            var start1 = new Vector2(Screen.width * +0.2f, Screen.height * -0.32f);
            var start2 = new Vector2(Screen.width * +0.05f, Screen.height * -0.34f);
            var shape1 = Shape.Create<Shape>(transform, color: ForegroundColor);
            var shape2 = Shape.Create<Shape>(transform, color: ForegroundColor);
            shape2.builder.LineDash = Param.LineDash;
            LeanTween.value(shape1.gameObject, 1, 0, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value =>
                {
                    shape1.DrawLine(start1, start1 + (goal1 - start1) * value, 2);
                    shape2.DrawLine(start2, start2 + (goal2 - start2) * value, 2);
                });
        }

        void AddEffect(float duration)
        {
            // Each call replaces effectContainer, so Remove moves only the most recent container.
            effectContainer = Shape.Create(transform).transform;

            var shape1 = Shape.Create<ConcentricRectangles>(effectContainer, color: EffectColor);
            shape1.transform.Translate(
                Screen.width * +0.3f,
                Screen.height * -0.2f,
                0);
            shape1.size = 150;
            shape1.SetDefaultProp();

            var shape2 = Shape.Create<MorphElement>(effectContainer, color: EffectColor);
            shape2.transform.Translate(
                Screen.width * -0.3f,
                Screen.height * 0.2f,
                0);
            shape2.AnimateIn(duration, 200);

            // The whole container grows to 1.2 times its size over the effect duration, carrying
            // both shapes with it.
            LeanTween.scale(effectContainer.gameObject, Vector3.one * 1.2f, duration)
                .setEase(Param.EaseBasic);
        }
    }
}
