/*
 * Draws a ripple effect that shows lyric text through a stencil mask. MaskCircle builds a filled
 * ellipse mesh that can be rotated and carries a mask material. RotateLine draws an ellipse
 * outline with a LineRenderer. AlphaMaskCircle owns one mask and three outlines: its Init loads
 * eight curve prefabs, creates the mask and the outlines, and points the text's shared material at
 * the mask's stencil setup. Each frame its Update maps Timeline through the curves to each
 * outline's scale, angle, radius and alpha, and copies the mask line's scale and angle onto the
 * mask. FadeIn, FadeOut and FadeInOut tween Radius and the outline alphas, and the _isFadeOut flag
 * stops the per-frame alpha writes during a fade-out.
 */
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// Filled ellipse drawn as a triangle fan around the origin and rebuilt every frame from
    /// Radius, Scale and Angle. Its material gets a _Stencil value of 1, the same value
    /// AlphaMaskCircle sets on the text material.
    /// </summary>
    internal class MaskCircle : MonoBehaviour
    {
        const int CircleSegmentCount = 64;
        /// <summary>
        /// One centre vertex plus 65 rim vertices. Rim vertex vi sits at vi * 5.625 degrees, so
        /// vertex 64 lands on 360 degrees and vertex 65 repeats the first step past it, which
        /// closes the fan.
        /// </summary>
        const int CircleVertexCount = CircleSegmentCount + 2;
        /// <summary>
        /// 64 triangles of 3 indices each. The loop fills them exactly for vi = 2..65.
        /// </summary>
        const int CircleIndexCount = CircleSegmentCount * 3;

        private Mesh _mesh;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        public Material Material;

        public float Radius;
        public float Angle;

        /// <summary>
        /// Must run before the first Update, because UpdateEllipse uses _mesh and _meshFilter,
        /// which are only created here.
        /// </summary>
        public void init()
        {
            _mesh = new Mesh();
            _meshFilter = gameObject.AddComponent<MeshFilter>();
            _meshRenderer = gameObject.AddComponent<MeshRenderer>();

            Material circleMat = new Material(Shader.Find("Lyric Speaker/Mask"));

            circleMat.SetFloat("_Stencil", 1f);

            circleMat.SetColor("_Color", Color.white);
            _meshRenderer.material = circleMat;

            Material = circleMat;

            UpdateEllipse();
        }

        public Vector2 Scale = new Vector2(1f, 1f);

        public void Update()
        {
            UpdateEllipse();
        }
        /// <summary>
        /// Each rim point is the Radius circle stretched by Scale and placed at z = -2, then
        /// rotated about the z axis by Angle using Rodrigues' rotation formula. Because r x c is
        /// used rather than c x r, a positive Angle turns the shape clockwise: at Angle = pi/2 the
        /// point (1,0) maps to (0,-1). The z part is the dot product with c, so it stays at -2.
        /// </summary>
        private void UpdateEllipse()
        {
            _mesh.Clear();

            var vertices = new List<Vector3>(CircleVertexCount);
            var indices = new int[CircleIndexCount];

            var edge = Mathf.PI * 2f / CircleSegmentCount;
            float initialZ = 0f;

            vertices.Add(Vector3.zero);
            for (var vi = 1; vi < CircleVertexCount; ++vi)
            {
                var theta = Mathf.Deg2Rad * (vi * 360f / CircleSegmentCount);
                Vector3 c = new Vector3(0, 0, 1); //cross target
                Vector3 r = new Vector3(Mathf.Sin(theta) * Radius * Scale.x, Mathf.Cos(theta) * Radius * Scale.y, -2f); //rotatee position vector
                Vector3 v =
                    Mathf.Sin(Angle) * Vector3.Cross(r, c) +
                    Mathf.Cos(Angle) * (r - Vector3.Dot(r, c) * c) + Vector3.Dot(r, c) * c;
                vertices.Add(v);
                initialZ -= edge;

                // Triangle (0, vi-1, vi) joins the centre to each pair of neighbouring rim
                // vertices. vi = 2 writes indices 0..2 and vi = 65 writes 189..191.
                if (vi > 1)
                {
                    int index = (vi - 2) * 3;
                    indices[index] = 0;
                    indices[index + 1] = vi - 1;
                    indices[index + 2] = vi;
                }
            }

            _mesh.SetVertices(vertices);
            _mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            // Recomputed so renderer culling uses the current radius, scale and angle.
            _mesh.RecalculateBounds();
            _meshFilter.mesh = _mesh;
        }
    }

    /// <summary>
    /// Outline counterpart of MaskCircle. It draws the same scaled, rotated ellipse at z = -2, and
    /// its Alpha goes into the material colour on each rebuild.
    /// </summary>
    class RotateLine : MonoBehaviour
    {
        private LineRenderer _line;

        public float Alpha = 1f;
        public float Radius;
        public float Angle;
        private int _segments = 60;

        public Material Material;

        /// <summary>
        /// When false, Update no longer rebuilds, so later changes to Radius, Scale, Angle or Alpha
        /// do not show.
        /// </summary>
        public bool EnableOutUpdate = true;

        public void init()
        {
            _line = gameObject.AddComponent<LineRenderer>();
            _line.startWidth = 3f;
            _line.endWidth = 3f;
            // The extra position closes the loop: point 60 falls at 360 degrees, the same spot as
            // point 0.
            _line.positionCount = _segments + 1;
            _line.material = Resources.Load("Motions/Ripple/SimpleColorMat") as Material;
            // Renderer.material returns this renderer's own material instance, so the alpha that
            // UpdateEllipse writes affects only this line.
            Material = _line.material;
            UpdateEllipse();
        }

        public Vector2 Scale = new Vector2(1f, 1f);

        public void Update()
        {
            if (EnableOutUpdate)
                UpdateEllipse();
        }
        /// <summary>
        /// Same rotation as MaskCircle.UpdateEllipse, in 6-degree steps. Alpha reaches the screen
        /// only here, so tweens on Alpha depend on Update calling this each frame.
        /// </summary>
        private void UpdateEllipse()
        {
            Vector3[] points = new Vector3[_segments + 1];
            for (int i = 0; i < points.Length; i++)
            {
                var theta = Mathf.Deg2Rad * ((float)i * 360 / _segments);
                Vector3 c = new Vector3(0, 0, 1); //cross target
                Vector3 r = new Vector3(Mathf.Sin(theta) * Radius * Scale.x, Mathf.Cos(theta) * Radius * Scale.y, -2f); //rotatee position vector
                Vector3 v =
                    Mathf.Sin(Angle) * Vector3.Cross(r, c) +
                    Mathf.Cos(Angle) * (r - Vector3.Dot(r, c) * c) + Vector3.Dot(r, c) * c;

                points[i] = v;
            }
            Material.SetColor("_Color", new Color(1, 1, 1, Alpha));
            _line.SetPositions(points);
        }
    }

    /// <summary>
    /// Radius is the base radius the three outlines are scaled from. FadeIn tweens it to 377, the
    /// mask's fixed radius, and a finished FadeOut sets it back to 0.
    /// </summary>
    class AlphaMaskCircle : MonoBehaviour
    {
        LyricTextMesh _text;
        private MaskCircle _maskCircle;

        [SerializeField, UnityEngine.Range(0f, 3f)]
        public float Timeline;
        public float Radius;
        private bool _isFadeOut;

        /// <summary>
        /// Each curve object is parented under this transform. The text's shared material gets the
        /// mask's stencil setup and _Stencil 1, matching the mask material; because the material is
        /// shared, this reaches every renderer that uses it.
        /// </summary>
        public void Init(LyricTextMesh text)
        {
            var curveScaleObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaCircleScale"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveScale = curveScaleObj.GetComponent<AnimationCurveManager>();
            _curveScale.transform.SetParent(transform);
            var curveRotateObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaCircleRotate"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveRotate = curveRotateObj.GetComponent<AnimationCurveManager>();
            _curveRotate.transform.SetParent(transform);
            var curveRadiusObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaCircleRadius"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveRadius = curveRadiusObj.GetComponent<AnimationCurveManager>();
            _curveRadius.transform.SetParent(transform);

            var curveMskScaleObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaMaskCircleScale"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveMskScale = curveMskScaleObj.GetComponent<AnimationCurveManager>();
            _curveMskScale.transform.SetParent(transform);
            var curveMskRotateObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaMaskCircleRotate"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveMskRotate = curveMskRotateObj.GetComponent<AnimationCurveManager>();
            _curveMskRotate.transform.SetParent(transform);
            var curveMskRadiusObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaMaskCircleRadius"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveMskRadius = curveMskRadiusObj.GetComponent<AnimationCurveManager>();
            _curveMskRadius.transform.SetParent(transform);

            var curveFrameMmRadiusObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_FrameCircleRadius"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveFrameRadius = curveFrameMmRadiusObj.GetComponent<AnimationCurveManager>();
            _curveFrameRadius.transform.SetParent(transform);

            var curveFadeInOutObj = GameObject.Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_AlphaMaskCIrlceFadeInOut"), Vector3.zero, Quaternion.identity) as GameObject;
            _curveFadeInOut = curveFadeInOutObj.GetComponent<AnimationCurveManager>();
            _curveFadeInOut.transform.SetParent(transform);

            // The mask has to exist before the text material is set up, since GetMask is read from
            // the mask's material.
            _maskCircle = CreateMaskCircle();
            _text = text;
            _text.SharedMaterial.SetMask(_maskCircle.Material.GetMask());
            _text.SharedMaterial.SetFloat("_Stencil", 1f);

            // Each outline takes this object's layer, as the mask does in CreateMaskCircle.
            var lineObj = new GameObject();
            lineObj.transform.SetParent(transform);
            lineObj.layer = transform.gameObject.layer;
            lineObj.name = "line01";
            _rotateLine = lineObj.AddComponent<RotateLine>();
            _rotateLine.init();
            _lines.Add(_rotateLine);

            var lineObj02 = new GameObject();
            lineObj02.transform.SetParent(transform);
            lineObj02.layer = transform.gameObject.layer;
            lineObj02.name = "line02";
            _rotateMskLine = lineObj02.AddComponent<RotateLine>();
            _rotateMskLine.init();
            _lines.Add(_rotateMskLine);

            var lineObj03 = new GameObject();
            lineObj03.transform.SetParent(transform);
            lineObj03.layer = transform.gameObject.layer;
            lineObj03.name = "line03";
            _frameLine = lineObj03.AddComponent<RotateLine>();
            _frameLine.init();
            _lines.Add(_frameLine);
        }

        List<RotateLine> _lines = new List<RotateLine>();

        private AnimationCurveManager _curveScale;
        private AnimationCurveManager _curveRotate;
        private AnimationCurveManager _curveRadius;

        private AnimationCurveManager _curveMskScale;
        private AnimationCurveManager _curveMskRotate;
        private AnimationCurveManager _curveMskRadius;

        private AnimationCurveManager _curveFrameRadius;

        private AnimationCurveManager _curveFadeInOut;

        private RotateLine _rotateLine, _rotateMskLine, _frameLine;

        public float Duration = 1.5f;

        /// <summary>
        /// Radius reaches 377 after 80% of duration with easeOutCubic. Each outline's Alpha tweens
        /// from its current value to 1 over the full duration. While _isFadeOut is false,
        /// Animation01 also writes each Alpha every frame from the radii.
        /// </summary>
        public void FadeIn(float duration)
        {
            _isFadeOut = false;
            LeanTween.value(gameObject, 0f, 377f, duration * 0.8f)
                .setOnUpdate((float v) =>
                {
                    Radius = v;
                })
                .setEase(LeanTweenType.easeOutCubic);

            foreach (var line in _lines)
            {
                LeanTween.value(gameObject, line.Alpha, 1f, duration)
                .setOnUpdate((float a) => line.Alpha = a)
                .setOnComplete(() => { _isFadeOut = false; });
            }
        }

        /// <summary>
        /// Example with duration 2: fade-in over 0.6 s (Radius tween 0.48 s), then FadeOut starts
        /// at 1.4 s and lasts 0.5 s, with each line taking 0.4 to 0.5 s.
        /// </summary>
        public void FadeInOut(float duration)
        {
            FadeIn(duration * 0.3f);
            LeanTween.delayedCall(gameObject, duration * 0.7f, () => FadeOut(duration * 0.25f));
        }

        private MaskCircle CreateMaskCircle()
        {
            MaskCircle circle = new GameObject().AddComponent<MaskCircle>();
            circle.transform.SetParent(transform);

            circle.gameObject.layer = transform.gameObject.layer;
            // 377 equals Radius after FadeIn and is the radius at which an outline's alpha reaches
            // 1 in Animation01.
            circle.Radius = 377f;
            circle.name = "mask circle";
            circle.init();
            return circle;
        }

        /// <summary>
        /// Init must have run first, since Animation01 reads the curve managers and outlines it
        /// creates.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Timeline += 0.04f;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Timeline -= 0.04f;
            }

            // Kept within 0..3, the same range as the inspector slider.
            Timeline = Mathf.Clamp(Timeline, 0f, 3f);
            Animation01(Timeline);
        }

        /// <summary>
        /// Drives Timeline from 0 to 1. StartAnimationB continues it from 1 to 2 over 3 s. Update
        /// clamps and applies the value each frame.
        /// </summary>
        private void StartAnimationA(float duration = 1.5f)
        {
            LeanTween.value(gameObject, 0f, 1f, duration)
               .setOnUpdate((float v) =>
               {
                   Timeline = v;
               });
        }

        private void StartAnimationB(float duration = 3f)
        {
            LeanTween.value(gameObject, 1f, 2f, duration)
               .setOnUpdate((float v) =>
               {
                   Timeline = v;
               });
        }

        /// <summary>
        /// _isFadeOut is set first so Animation01 stops overwriting the alphas these tweens drive.
        /// Each outline fades over a random 80 to 100% of duration, so they vanish at slightly
        /// different times. The first to finish sets Radius to 0, which collapses all three radii
        /// on the next Update.
        /// </summary>
        public void FadeOut(float duration)
        {
            _isFadeOut = true;
            foreach (var line in _lines)
            {
                float durationR = duration * UnityEngine.Random.Range(0.8f, 1f);
                float a = line.Alpha;
                LeanTween.value(line.gameObject, a, 0f, durationR)
                .setOnUpdate((float t) => line.Alpha = t)
                .setOnComplete(() =>
                {
                    Radius = 0f;
                });
            }
        }

        /// <summary>
        /// Every curve reads the remapped time rather than Timeline itself, so _curveFadeInOut sets
        /// the pacing of the whole effect.
        /// </summary>
        private void Animation01(float time)
        {
            time = _curveFadeInOut.GetEvaluate(time);

            float scale;
            float rotate;
            float radius;
            float mskScale;
            float mskRotate;
            float mskRadius;
            float desiredScaleL;
            float frameRadius;

            scale = _curveScale.GetEvaluate(time);
            // Curve value 0 gives horizontal scale 1, 0.5 flattens the ellipse to a vertical line,
            // and 1 gives -1, a mirrored ellipse. This gives a flip-like turn.
            desiredScaleL = 1f - scale * 2;
            _rotateLine.Scale = new Vector2(desiredScaleL, 1f);
            // Curve value 0 gives 0.4 rad and 1 gives pi + 0.4 rad.
            rotate = _curveRotate.GetEvaluate(time) * Mathf.PI + 0.4f;
            _rotateLine.Angle = rotate;

            mskScale = _curveMskScale.GetEvaluate(time);
            desiredScaleL = 1f - mskScale * 2;
            _rotateMskLine.Scale = new Vector2(desiredScaleL, 1f);
            // The mask takes the absolute horizontal scale, so its fan is never mirrored and its
            // triangle winding is kept. It shares the mask line's angle but keeps its fixed 377
            // radius.
            _maskCircle.Scale.x = Mathf.Abs(desiredScaleL);
            mskRotate = _curveMskRotate.GetEvaluate(time) * Mathf.PI + 0.4f;
            _rotateMskLine.Angle = mskRotate;
            _maskCircle.Angle = mskRotate;

            mskRadius = _curveMskRadius.GetEvaluate(time) * Radius;
            _rotateMskLine.Radius = mskRadius;
            if (!_isFadeOut)
                _rotateMskLine.Alpha = Mathf.Min(mskRadius, 377f) / 377f;

            radius = _curveRadius.GetEvaluate(time) * Radius;
            _rotateLine.Radius = radius;
            if (!_isFadeOut)
                _rotateLine.Alpha = Mathf.Min(radius, 377f) / 377f;

            frameRadius = _curveFrameRadius.GetEvaluate(time) * Radius;
            _frameLine.Radius = frameRadius;
            if (!_isFadeOut)
                _frameLine.Alpha = Mathf.Min(frameRadius, 377f) / 377f;
        }
    }
}
