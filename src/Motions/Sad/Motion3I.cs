/*
 * Splits one lyric line into up to three timed segments and reveals each at its own screen
 * position, with its words sliding vertically and fading in. OnLineStart starts a coroutine that
 * places the first segment at once, then waits for each later segment's start before placing it.
 * The second and third segment meshes are kept in fields so Remove can slide them apart while
 * everything fades. Alongside the text it draws growing guide lines and a ring of randomly
 * jittered circles, all as Shape children of this object, so Remove can find and destroy them.
 */
namespace LyricSpeaker.Motions.Sad
{
    using System.Collections;
    using System.Collections.Generic;
    using LyricSpeaker.Core;
    using LyricSpeaker.Graphics;
    using LyricSpeaker.Text;
    using LyricSpeaker.Util;
    using UnityEngine;
    using Screen = LyricSpeaker.Graphics.Screen;

    internal class Motion3I : Motion
    {
        private LyricTextMesh mesh2;
        private LyricTextMesh mesh3;

        /// <summary>
        /// Exit time is a fifth of the given duration, capped at half a second: 1 s gives 0.2 s, 5
        /// s gives 0.5 s. The second mesh slides right and the third slides left by 10% of screen
        /// width while all children fade out over that time.
        /// </summary>
        public override IEnumerator Remove(float duration)
        {
            var d = Mathf.Min(duration * 0.2f, 0.5f);
            if (this.mesh2 != null)
            {
                var x = this.mesh2.transform.localPosition.x + Screen.width * 0.1f;
                LeanTween.moveLocalX(this.mesh2.gameObject, x, d).setEase(LeanTweenType.easeInCubic);
            }

            if (this.mesh3 != null)
            {
                var x = this.mesh3.transform.localPosition.x + Screen.width * -0.1f;
                LeanTween.moveLocalX(this.mesh3.gameObject, x, d).setEase(LeanTweenType.easeInCubic);
            }

            FadeOutAll(this.gameObject, 0.0f, d, LeanTweenType.easeInCubic);

            // Shapes are not faded; after one frame every Shape child is destroyed outright,
            // including the stencil guide rectangles, guide lines and circles. The object itself
            // goes once the fade time has passed.
            yield return null;
            foreach (var shape in this.gameObject.GetComponentsInChildren<Shape>())
            {
                Object.Destroy(shape.gameObject);
            }

            yield return new WaitForSeconds(d);
            Destroy(this.gameObject);
        }

        public override void OnDestroy()
        {
            // The segment meshes are only referenced, not owned, so the fields are just cleared
            // before the base cleanup runs.
            this.mesh2 = null;
            this.mesh3 = null;
            base.OnDestroy();
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            this.StartCoroutine(this._OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // The three handlers are consumed in order, one per segment. With fewer than three
            // segments the first-line layout is dropped, so two segments use the second and third
            // layouts and a single segment uses only the second.
            var lines = line.SplitElement(3, false);
            var actions = new List<System.Func<LyricElement, SDFFontSubsetAtlas, LyricTextMesh>>();
            actions.Add(this.AddFirstLine);
            actions.Add(this.AddSecondLine);
            actions.Add(this.AddThirdLine);

            if (lines.Length < 3)
            {
                actions.RemoveAt(0);
            }

            // The returned mesh is ignored. The first guide line and the circles are always driven
            // by the first segment's timing, whichever layout that segment got; the line's growth
            // is capped at 1 s.
            actions[0](lines[0], atlas);
            this.AddLine1(Mathf.Min(lines[0].DurationUntilNext(), 1.0f));
            this.AddEffect(lines[0].DurationUntilNextLine());

            if (lines.Length > 1)
            {
                // Waits are relative to the previous segment, so the total elapsed time equals
                // each segment's offset from the line start. For a line at 10.0 s with segments at
                // 10.0, 11.5 and 13.0, the coroutine waits 1.5 s and then another 1.5 s.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                actions[1](lines[1], atlas);
                this.AddLine2(Mathf.Min(lines[1].DurationUntilNextLine(), 1.0f));
            }

            if (lines.Length > 2)
            {
                yield return new WaitForSeconds(lines[2].Start - lines[1].Start);
                actions[2](lines[2], atlas);
            }
        }

        /// <summary>
        /// Places the segment so that after left/bottom alignment its anchor sits 10% of screen
        /// width right and 30% of screen height up. Only this layout times words with
        /// DurationUntilNext rather than DurationUntilNextLine.
        /// </summary>
        private LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var ja = IsJapanese(line.Data);
            var mesh = this.CreateMesh(line, atlas, 100.0f, ja ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Bottom);

            var trans = mesh.transform;
            trans.localScale *= GetAspect(mesh, 0.36f, 0.1f);
            trans.Translate(Screen.width * 0.1f, Screen.height * 0.3f, 0.0f);
            var meshMat = mesh.GetComponent<MeshRenderer>().material;
            // Stencil reference 1 with comparison 6, which is NotEqual in Unity's CompareFunction,
            // so the text is not drawn where the stencil buffer holds 1. The black mask shape
            // below uses the same reference.
            meshMat.SetFloat("_Stencil", 1);
            meshMat.SetFloat("_StencilComp", 6);

            var guide = Shape.Create<Shape>(this.transform, Color.black, Shader.Find("Lyric Speaker/Mask"));
            guide.material.SetFloat("_Stencil", 1);

            var size = Vector3.Scale(mesh.VisibleGlyphBounds.size, trans.localScale);
            // The rectangle is centred so that it spans from the text's left edge across its
            // scaled visible width, with its top edge at 28% of height, just under the text's 30%
            // anchor. Its height equals the text's. Words that start displaced below the anchor
            // are hidden wherever they overlap it.
            guide.transform.localPosition = new Vector3(Screen.width * 0.1f + size.x * 0.5f, Screen.height * 0.28f - size.y * 0.5f);
            guide.DrawRect(size.x, size.y, 0);

            if (ja)
            {
                // Japanese text is enumerated as rows and then words; other text is enumerated as
                // elements directly. Each word waits for its own start relative to the segment
                // start, which is also when this handler runs.
                foreach (LyricTextMeshElement row in mesh)
                {
                    foreach (LyricTextMeshElement word in row)
                    {
                        var delay = word.Element.Start - line.Start;
                        var duration = word.Element.DurationUntilNext();
                        var goal = word.transform.localPosition.y;
                        word.transform.Translate(0.0f, -50.0f, 0.0f);
                        // The integer overload of Random.Range excludes the maximum, so the tilt
                        // is a whole number of degrees from -20 to 19. It is tweened back to zero
                        // as the word rises.
                        word.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        FadeIn(word, delay, duration, LeanTweenType.notUsed);
                        LeanTween.moveLocalY(word.gameObject, goal, duration).setEase(Param.EaseBasic).setDelay(delay);
                        LeanTween.rotateLocal(word.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic).setDelay(delay);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    var delay = element.Element.Start - line.Start;
                    var duration = element.Element.DurationUntilNext();
                    var goal = element.transform.localPosition.y;
                    // Non-Japanese words in this layout start 50 units above their slot and drop
                    // into place. All other layouts start words 50 units below and lift them.
                    element.transform.Translate(0.0f, 50.0f, 0.0f);
                    FadeIn(element, delay, duration, LeanTweenType.notUsed);
                    LeanTween.moveLocalY(element.gameObject, goal, duration).setEase(Param.EaseBasic).setDelay(delay);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Left/bottom aligned and shifted 35% of width left and 10% of height down. It is the only
        /// layout without a stencil guide, and it stores its mesh for Remove.
        /// </summary>
        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var ja = IsJapanese(line.Data);
            var mesh = this.CreateMesh(line, atlas, 100.0f, ja ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Bottom);

            var trans = mesh.transform;
            trans.localScale = trans.localScale * GetAspect(mesh, 0.6f, 0.25f);
            trans.Translate(Screen.width * -0.35f, Screen.height * -0.1f, 0.0f);

            if (ja)
            {
                foreach (LyricTextMeshElement row in mesh)
                {
                    foreach (LyricTextMeshElement word in row)
                    {
                        var delay = word.Element.Start - line.Start;
                        var duration = word.Element.DurationUntilNextLine();
                        var goal = word.transform.localPosition.y;
                        word.transform.Translate(0.0f, -50.0f, 0.0f);
                        word.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        FadeIn(word, delay, duration, LeanTweenType.notUsed);
                        LeanTween.moveLocalY(word.gameObject, goal, duration).setEase(Param.EaseBasic).setDelay(delay);
                        LeanTween.rotateLocal(word.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic).setDelay(delay);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    var delay = element.Element.Start - line.Start;
                    var duration = element.Element.DurationUntilNextLine();
                    var goal = element.transform.localPosition.y;
                    element.transform.Translate(0.0f, -50.0f, 0.0f);
                    FadeIn(element, delay, duration, LeanTweenType.notUsed);
                    LeanTween.moveLocalY(element.gameObject, goal, duration).setEase(Param.EaseBasic).setDelay(delay);
                }
            }

            this.mesh2 = mesh;
            return mesh;
        }

        /// <summary>
        /// Right/bottom aligned and shifted 20% of width right and 30% of height down. Like the
        /// first layout, it draws through a stencil guide rectangle whose top sits at -32% of
        /// height, on the same row as the solid guide line drawn by AddLine2.
        /// </summary>
        private LyricTextMesh AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var ja = IsJapanese(line.Data);
            var mesh = this.CreateMesh(line, atlas, 100.0f, ja ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Right, VerticalAlign.Bottom);

            var trans = mesh.transform;
            trans.localScale *= GetAspect(mesh, 0.5f, 0.15f);
            trans.Translate(Screen.width * 0.2f, Screen.height * -0.3f, 0.0f);
            var meshMat = mesh.GetComponent<MeshRenderer>().material;
            meshMat.SetFloat("_Stencil", 1);
            meshMat.SetFloat("_StencilComp", 6);

            var guide = Shape.Create<Shape>(this.transform, Color.black, Shader.Find("Lyric Speaker/Mask"));
            guide.material.SetFloat("_Stencil", 1);

            var size = Vector3.Scale(mesh.VisibleGlyphBounds.size, trans.localScale);
            guide.transform.localPosition = new Vector3(Screen.width * 0.2f + size.x * 0.5f, Screen.height * -0.32f - size.y * 0.5f);
            guide.DrawRect(size.x, size.y, 0);

            if (ja)
            {
                foreach (LyricTextMeshElement row in mesh)
                {
                    foreach (LyricTextMeshElement word in row)
                    {
                        var delay = word.Element.Start - line.Start;
                        var duration = word.Element.DurationUntilNextLine();
                        var goal = word.transform.localPosition.y;
                        word.transform.Translate(0.0f, -50.0f, 0.0f);
                        word.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        FadeIn(word, delay, duration, LeanTweenType.notUsed);
                        LeanTween.moveLocalY(word.gameObject, goal, duration).setEase(Param.EaseBasic).setDelay(delay);
                        LeanTween.rotateLocal(word.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic).setDelay(delay);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    var delay = element.Element.Start - line.Start;
                    var duration = element.Element.DurationUntilNextLine();
                    var goal = element.transform.localPosition.y;
                    element.transform.Translate(0.0f, -50.0f, 0.0f);
                    FadeIn(element, delay, duration, LeanTweenType.notUsed);
                    LeanTween.moveLocalY(element.gameObject, goal, duration).setEase(Param.EaseBasic).setDelay(delay);
                }
            }

            this.mesh3 = mesh;
            return mesh;
        }

        private void AddLine1(float duration)
        {
            // Stays at height 0.28, the top edge of the first segment's mask. The line is redrawn
            // every update from the start point to an interpolated endpoint, so it grows leftward.
            // At a tween value of 0.5 the endpoint is at 35% of width.
            var start = new Vector2(Screen.width * 0.6f, Screen.height * 0.28f);
            var goal = new Vector2(Screen.width * 0.1f, Screen.height * 0.28f);
            var shape = Shape.Create<Shape>(this.transform, this.ForegroundColor);
            LeanTween.value(shape.gameObject, 0.0f, 1.0f, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                    shape.DrawLine(start, start + (goal - start) * value, 2.0f);
                });
        }

        private void AddLine2(float duration)
        {
            // Two parallel lines start off the left side. The solid one reaches 20% of width at
            // height -0.32, and the dashed one reaches 5% at height -0.34. A single tween on the
            // first shape redraws both, so they grow together.
            var start1 = new Vector2(Screen.width * -0.6f, Screen.height * -0.32f);
            var start2 = new Vector2(Screen.width * -0.6f, Screen.height * -0.34f);
            var goal1 = new Vector2(Screen.width * 0.2f, Screen.height * -0.32f);
            var goal2 = new Vector2(Screen.width * 0.05f, Screen.height * -0.34f);
            var shape1 = Shape.Create<Shape>(this.transform, this.ForegroundColor);
            var shape2 = Shape.Create<Shape>(this.transform, this.ForegroundColor);
            shape2.builder.LineDash = Param.LineDash;

            LeanTween.value(shape1.gameObject, 0.0f, 1.0f, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                    shape1.DrawLine(start1, start1 + (goal1 - start1) * value, 2.0f);
                    shape2.DrawLine(start2, start2 + (goal2 - start2) * value, 2.0f);
                });
        }

        private void AddEffect(float duration)
        {
            var shape = Shape.Create<Shape>(this.transform, this.EffectColor);
            {
                var builder = shape.builder;
                builder.Filled = false;
                builder.LineWidth = 2;
                builder.CircleResolution = 36;
                // Two concentric-radius rings sit near the upper left and two near the lower
                // right. Each centre is jittered independently by whole numbers, -100 to 99
                // horizontally and -50 to 49 vertically, so the pairs are seldom exactly
                // concentric.
                builder.Circle(Screen.width * -0.3f + Random.Range(-100, 100), Screen.height * 0.3f + Random.Range(-50, 50), 100);
                builder.Circle(Screen.width * -0.3f + Random.Range(-100, 100), Screen.height * 0.3f + Random.Range(-50, 50), 120);
                builder.Circle(Screen.width * 0.3f + Random.Range(-100, 100), Screen.height * -0.3f + Random.Range(-50, 50), 100);
                builder.Circle(Screen.width * 0.3f + Random.Range(-100, 100), Screen.height * -0.3f + Random.Range(-50, 50), 120);
                builder.Update();
            }

            // The colour is copied with zero alpha. The copy is captured by the update callback
            // below and its alpha is rewritten each frame.
            var startColor = this.EffectColor;
            startColor.a = 0.0f;
            shape.transform.localScale = Vector3.one * 0.9f;
            shape.color = startColor;
            // The circles grow from 90% to full size over the whole duration. The fade-in is
            // capped at one second, so for a 3 s duration they are fully opaque after 1 s and keep
            // growing for 2 s more.
            LeanTween.scale(shape.gameObject, Vector3.one, duration)
                .setEase(Param.EaseBasic);

            LeanTween.value(shape.gameObject, 0.0f, 1.0f, Mathf.Min(duration, 1.0f))
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float value) =>
                {
                    startColor.a = value;
                    shape.color = startColor;
                });
        }
    }
}
