using System;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using Random = UnityEngine.Random;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Depressed
{
    /// <summary>
    /// Material of the shapes that the sub motions draw.
    /// </summary>
    internal enum ShaderType
    {
        Color,
        Invert
    }

    /// <summary>
    /// One way of showing lyric lines in Depressed. Depressed keeps one at a time and disposes it when it switches.
    /// </summary>
    internal abstract class SubMotion : IDisposable
    {
        /// <summary>
        /// Depth in front of the camera at which sub motions place their text and their full-view
        /// shapes.
        /// </summary>
        protected const float CameraZ = 1000f;

        // Lowercase letters without ascenders or descenders: their tops give the x-height.
        private const string XHeightLetters = "acemnorsuvwxz";

        protected Depressed _parent;
        protected LyricTextMesh _mesh;

        /// <summary>
        /// Reads _parent, so it is only usable between Init and Dispose.
        /// </summary>
        protected bool CharacterAnimation
        {
            get
            {
                return _parent.CharecterAnimation;
            }
        }

        /// <summary>
        /// Must run before OnLineStart, because CreateMesh reads _parent for the layer and the
        /// transform parent.
        /// </summary>
        public virtual void Init(Depressed parent, Vector2 prevDirection)
        {
            _parent = parent;
        }

        /// <summary>
        /// Leaves the shapes and text of this motion to their own tweens; callbacks that test _parent or _mesh stop.
        /// </summary>
        public virtual void Dispose()
        {
            _parent = null;
            _mesh = null;
        }

        /// <summary>
        /// Disposed when the next motion comes from <paramref name="direction"/>.
        /// </summary>
        public virtual void Dispose(Vector2 direction)
        {
            Dispose();
        }

        public virtual void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            _mesh = CreateMesh(line, atlas);
        }

        public virtual void OnWordStart(LyricElement word)
        {
        }

        public virtual void OnCharacterStart(LyricElement character)
        {
        }

        public virtual void OnBeat(BeatInfo beat)
        {
        }

        protected LyricTextMesh CreateMesh(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = LyricTextMesh.Create(line, atlas, 100f, LyricTextMeshOrigin.TopLeft, 0f);
            mesh.gameObject.layer = _parent.ID;
            mesh.transform.SetParent(_parent.transform, false);
            mesh.Color = Color.black;
            return mesh;
        }

        /// <summary>
        /// Scale at which the element fills the screen on its tighter axis. On a 1920×1080 screen,
        /// an 800×200 element gives min(2.4, 5.4) = 2.4. An empty element gives 0, and a scale
        /// multiplied by that collapses to zero.
        /// </summary>
        protected float GetAspect(LyricTextMeshElement m)
        {
            if (m.VisibleWidth <= 0f || m.VisibleHeight <= 0f)
            {
                return 0f;
            }
            return Mathf.Min(Screen.width / m.VisibleWidth, Screen.height / m.VisibleHeight);
        }

        /// <summary>
        /// Centres the text horizontally, and vertically on the middle of its x-height
        /// (on the middle of its visible glyphs when it has no lowercase letters to measure).
        /// </summary>
        protected void AlighnXHeightMiddle(LyricTextMesh mesh)
        {
            // The x-height is measured as a height above y = 0, so the baseline alignment and the
            // refreshed bounds must come first.
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Baseline);
            mesh.UpdateBounds();

            // the baseline is at y = 0 now
            var xHeight = 0f;
            foreach (var word in mesh)
            {
                foreach (var character in word)
                {
                    var data = character.Element.Data;
                    // Skips empty characters and anything outside XHeightLetters, so capitals and
                    // digits do not raise the measure.
                    if (data.Length == 0 || XHeightLetters.IndexOf(data[0]) < 0)
                    {
                        continue;
                    }
                    // The glyph top goes through world space into the mesh's space, so word
                    // offsets and character scales are included.
                    var top = character.transform.TransformPoint(character.MeshBounds.max);
                    xHeight = Mathf.Max(xHeight, mesh.transform.InverseTransformPoint(top).y);
                }
            }

            // With an x-height of 50, every word moves down by 25, which puts the middle of the
            // x-height on y = 0.
            var middle = xHeight > 0f ? xHeight * 0.5f : mesh.VisibleGlyphBounds.center.y;
            foreach (var word in mesh)
            {
                // Words are moved instead of the mesh, which leaves the mesh transform free for
                // scaling and tweens.
                var pos = word.transform.localPosition;
                pos.y -= middle;
                word.transform.localPosition = pos;
            }
            mesh.UpdateBounds();
        }

        /// <summary>
        /// Brings the line in: it drifts from a little further away and turned aside back to where it is now
        /// over <paramref name="duration"/>.
        /// </summary>
        protected void SwayIn(GameObject go, float duration)
        {
            var trans = go.transform;
            var endPos = trans.localPosition;
            var endRot = trans.localRotation;
            // The offset is in the frame of the end rotation: up to 20 sideways, up to 10
            // vertically, and always 80 along local z.
            var startPos = endPos + endRot * new Vector3(Random.Range(-20f, 20f), Random.Range(-10f, 10f), 80f);
            var startRot = endRot * Quaternion.Euler(Random.Range(-4f, 4f), Random.Range(-8f, 8f), Random.Range(-2f, 2f));

            trans.localPosition = startPos;
            trans.localRotation = startRot;
            // A zero or negative duration still gives a 0.1 s tween. The tween belongs to go, so
            // cancelling go's tweens stops it.
            LeanTween.value(go, 0f, 1f, Mathf.Max(duration, 0.1f))
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float value) =>
                {
                    trans.localPosition = Vector3.Lerp(startPos, endPos, value);
                    trans.localRotation = Quaternion.Slerp(startRot, endRot, value);
                });
        }

        protected LyricTextMeshElement WordMesh(LyricElement word)
        {
            return _mesh[word.Index];
        }

        protected LyricTextMeshElement CharMesh(LyricElement character)
        {
            // Indexes by the parent word's index, so the character must come from the line the
            // current _mesh was built from.
            return _mesh[character.Parent.Index][character.Index];
        }

        /// <summary>
        /// Puts a shape mesh on <paramref name="go"/> (on the layer of Depressed) and returns its builder.
        /// </summary>
        protected ShapeMeshBuilder MakeShape(GameObject go, Color color, ShaderType type)
        {
            go.layer = _parent.ID;
            var builder = new ShapeMeshBuilder();
            go.AddComponent<MeshFilter>().sharedMesh = builder.Mesh;
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // For Invert, the colour argument is ignored.
            renderer.sharedMaterial = type == ShaderType.Invert ? MaterialLibrary.CreateInvert() : MaterialLibrary.CreateColor(color);
            return builder;
        }

        /// <summary>
        /// Fades all the meshes out together; the returned tween completes when they are invisible.
        /// </summary>
        protected LTDescr FadeOutAll(List<LyricTextMeshElement> meshes, float duration, float delay, LeanTweenType easing)
        {
            // The list is copied, so later changes to it do not change what fades. The tween
            // belongs to Depressed and can outlive the meshes, which is why destroyed ones are
            // skipped.
            var targets = meshes.ToArray();
            return LeanTween.value(_parent.gameObject, 1f, 0f, duration)
                .setDelay(delay)
                .setEase(easing)
                .setOnUpdate((float value) =>
                {
                    foreach (var mesh in targets)
                    {
                        if (mesh != null)
                        {
                            LowerAlpha(mesh, value);
                        }
                    }
                });
        }

        protected void FadeIn(LyricTextMeshElement mesh, float duration, float delay, LeanTweenType easing)
        {
            // Hidden at once, including during the delay.
            mesh.Alpha = 0f;
            LeanTween.value(mesh.gameObject, 0f, 1f, duration)
                .setDelay(delay)
                .setEase(easing)
                .setOnUpdate((float value) => mesh.Alpha = value);
        }

        protected void FadeOut(LyricTextMeshElement mesh, float duration, float delay, LeanTweenType easing)
        {
            // Goes through LowerAlpha, so glyphs that are already fainter are never brightened.
            LeanTween.value(mesh.gameObject, 1f, 0f, duration)
                .setDelay(delay)
                .setEase(easing)
                .setOnUpdate((float value) => LowerAlpha(mesh, value));
        }

        /// <summary>
        /// Bounds (in the mesh's space) of the words of one group of <paramref name="groups"/>,
        /// made wider by <paramref name="paddingH"/> of its width.
        /// </summary>
        protected Bounds GetLineBounds(LyricTextMesh mesh, int[][] groups, int line, float paddingH)
        {
            var group = groups[line];
            // An empty group leaves a zero-size box at the origin.
            var bounds = new Bounds();
            for (var i = 0; i < group.Length; i++)
            {
                var word = mesh[group[i]];
                // Each word's glyph box is moved from the word's space into the mesh's space
                // before merging.
                var wordBounds = word.VisibleGlyphBounds.TransformBounds(word.transform, mesh.transform);
                if (i == 0)
                {
                    bounds = wordBounds;
                }
                else
                {
                    bounds.Encapsulate(wordBounds);
                }
            }
            // Expand adds to the full size, so half goes on each side. A 400-wide group with
            // paddingH 0.1 becomes 440 wide, 20 more on each side.
            bounds.Expand(new Vector3(bounds.size.x * paddingH, 0f, 0f));
            return bounds;
        }

        // Lowers the alpha of every glyph of the element to value at most, leaving glyphs that are fainter already.
        private static void LowerAlpha(LyricTextMeshElement mesh, float value)
        {
            // Only leaves carry alpha here; groups recurse to their characters.
            if (mesh.ChildCount == 0)
            {
                if (mesh.Alpha > value)
                {
                    mesh.Alpha = value;
                }
                return;
            }
            foreach (var child in mesh)
            {
                LowerAlpha(child, value);
            }
        }
    }
}
