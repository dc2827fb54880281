/*
 * Draws a white circular arc with a LineRenderer and a vertical dash line, and animates both once
 * StartRotateAnimation is called after Init. The tweens only change the StartAngle and EndAngle
 * fields and the material alpha, and Update rebuilds the arc vertices from those fields every
 * frame. The dash line's two ends move separately from top to bottom, and its main-line scale
 * follows after a delay.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    /// <summary>
    /// 回転する白い円
    /// </summary>
    internal class RotateLineCircle : MonoBehaviour
    {
        private LineRenderer _lineRenderer;
        private Material _material;
        public int Segments = 50; // 円の補間度
        /// <summary>
        /// 40% of screen height, so 432 on a 1080-high screen.
        /// </summary>
        public float Radius = Graphics.Screen.height * 0.8f / 2f;
        private Color _color = Color.white;
        public float StartAngle;
        public float EndAngle;
        public float StartAngle_Start;
        public float EndAngle_Start;
        /// <summary>
        /// Both angles end at -450 degrees, one and a quarter turns anticlockwise from the top.
        /// They follow different curves to get there, and the gap between them at any moment is the
        /// visible arc.
        /// </summary>
        public float StartAngle_End = -450;
        public float EndAngle_End = -450;

        public AnimationCurve StartAngleAnimationCurve;
        public AnimationCurve EndAngleAnimationCurve;
        public AnimationCurve AlphaCurve;
        public AnimationCurve LineStartAnimationCurve;
        public AnimationCurve LineEndAnimationCurve;
        public AnimationCurve LineMainScaleAnimationCurve;

        private DashLine _dashLine;

        public void Init()
        {
            _dashLine = MotionCycleGraphics.CreateDashLine(transform);
            // Both ends sit at (-999, -999) so nothing shows until StartRotateAnimation sets them.
            _dashLine.Init(new Vector3(-999, -999), new Vector3(-999, -999));

            var lineStartData = new List<List<float>>();
            lineStartData.Add(new[] { 0f, 0f, 0f, 1f, 1f }.ToList());
            lineStartData.Add(new[] { 0f, 0.3994141f, 1f, 7.193669f, 7.193669f }.ToList());

            var lineEndData = new List<List<float>>();
            lineEndData.Add(new[] { 0f, 0f, 0f, 10.06769f, 10.06769f }.ToList());
            lineEndData.Add(new[] { 0f, 0.1551341f, 0.8270326f, 1.558065f, 1.558065f }.ToList());
            lineEndData.Add(new[] { 0f, 0.4501953f, 1f, 0.05811481f, 0.05811481f }.ToList());

            var lineScaleData = new List<List<float>>();
            lineScaleData.Add(new[] { 0f, 0f, 0.003234863f, 0f, 0f }.ToList());
            lineScaleData.Add(new[] { 0f, 1f, 0.003234863f, 0f, 0f }.ToList());

            LineStartAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(lineStartData);
            LineEndAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(lineEndData);
            LineMainScaleAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(lineScaleData);

            var startAngleData = new List<List<float>>();
            startAngleData.Add(new[] { 0f, 0.5250359f, 0f, 1f, 1f }.ToList());
            startAngleData.Add(new[] { 0f, 1f, 1f, 3.100776f, 3.100776f }.ToList());

            var endAngleData = new List<List<float>>();
            endAngleData.Add(new[] { 0f, 0f, 0f, 1.431844f, 1.431844f }.ToList());
            endAngleData.Add(new[] { 0f, 0.543178f, 0.709781f, 0.9343278f, 0.9343278f }.ToList());
            endAngleData.Add(new[] { 0f, 1f, 1f, 0.4602384f, 0.4602384f }.ToList());

            var alphaData = new List<List<float>>();
            alphaData.Add(new[] { 0f, 0.7865639f, 1f, 0f, 0f }.ToList());
            alphaData.Add(new[] { 0f, 1f, -0.1083352f, -9.259942f, -9.259942f }.ToList());

            AlphaCurve = MotionCycleGraphics.CreateAnimationCurve(alphaData);
            StartAngleAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(startAngleData);
            EndAngleAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(endAngleData);

            _color.a = 1f;
            _lineRenderer = gameObject.AddComponent<LineRenderer>();
            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _lineRenderer.material = _material;
            _material.SetColor("_Color", _color);
            // Segments + 1 points make both the start angle and the end angle become vertices.
            _lineRenderer.positionCount = Segments + 1;
            _lineRenderer.startWidth = 4;
            _lineRenderer.endWidth = 4;
            UpdateVertex();
        }

        /// <summary>
        /// Each tween runs from 0 to 1 and is mapped through one of the curves built in Init, so
        /// the curves alone set the shape of the motion over time.
        /// </summary>
        public void StartRotateAnimation(float duration)
        {
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(v =>
            StartAngle = Mathf.Lerp(StartAngle_Start, StartAngle_End, StartAngleAnimationCurve.Evaluate(v)));
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(v =>
            EndAngle = Mathf.Lerp(EndAngle_Start, EndAngle_End, EndAngleAnimationCurve.Evaluate(v)));
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(v =>
            _material.SetColor("_Color", new Color(1f, 1f, 1f, AlphaCurve.Evaluate(v))));

            // Both ends start at y 400. End follows its faster curve downward and Start trails
            // behind, so a visible segment sweeps down toward y -400 and then shrinks.
            var lineStart = new Vector3(0, 400, 0);
            var lineEnd = new Vector3(0, -400, 0);
            _dashLine.Start = new Vector3(0, 400, 0);
            _dashLine.End = new Vector3(0, 400, 0);
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(value =>
            {
                _dashLine.End = Vector3.Lerp(lineStart, lineEnd, LineEndAnimationCurve.Evaluate(value));
            });
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(value =>
            {
                _dashLine.Start = Vector3.Lerp(lineStart, lineEnd, LineStartAnimationCurve.Evaluate(value));
            });

            // The main-line scale waits for the first 20% of the duration and runs over the
            // remaining 80%.
            LeanTween.value(gameObject, 0, 1, duration * 0.8f).setOnUpdate(value =>
            {
                _dashLine.MainLineScale = LineMainScaleAnimationCurve.Evaluate(value);
            }).setDelay(duration * 0.2f);
        }

        private void Update()
        {
            // Rebuilding every frame picks up the angles the tweens change.
            UpdateVertex();
        }

        private void UpdateVertex()
        {
            float x, y;
            var z = 0f;

            var angle = StartAngle;

            for (int i = 0; i < Segments + 1; i++)
            {
                // Sine for x and cosine for y put angle 0 at the top, with positive angles turning
                // clockwise. For example, StartAngle -90 and EndAngle -360 draw a 270-degree arc
                // in steps of -5.4 degrees. Equal angles collapse all points onto one.
                x = Mathf.Sin(Mathf.Deg2Rad * angle) * Radius;
                y = Mathf.Cos(Mathf.Deg2Rad * angle) * Radius;
                _lineRenderer.SetPosition(i, new Vector3(x, y, z) + transform.localPosition);
                angle += (EndAngle - StartAngle) / Segments;
            }
        }
    }
}
