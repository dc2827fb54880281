/*
 * Draws a horizontal wave 2400 units wide with a LineRenderer and rebuilds its points every frame
 * from the public fields, so changes to them show at once. The wave is a sine scaled by a
 * sharpened |sin| envelope and by a parabola that pins both ends to zero. In debug mode a second
 * line draws the envelope alone. Init creates the renderers, and Update reads them, so Init must
 * come first.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{

    public class SpringLine : MonoBehaviour
    {
        float _maxWaveWidth = 2400f;
        [Range(0, 400)]
        public float AmpHeight;
        [Range(-1, 1)]
        public float OffsetPoint;
        public float Scale = 2f;
        [Range(0, 1)]
        public float DropPosX;
        public int Segment = 50;
        public int DebugSegment = 20;
        public float OffsetRad = Mathf.PI;
        [Range(0, Mathf.PI * 3)]
        public float OffsetPeriod = 1f;
        public float Pow = 6f;
        public int Index;
        public Vector3 OffsetLinePosition;
        public bool DebugMode = true;
        LineRenderer _debugLine;
        LineRenderer _line;
        public Material Material;
        public Vector3 Translate;
        public Color Color;
        public float MoveWidth = Graphics.Screen.width * 0.8f / 2;
        public float SummitX;
        public void Init()
        {

            if (DebugMode)
            {
                _debugLine = gameObject.AddComponent<LineRenderer>();
                _debugLine.startWidth = 3f;
                _debugLine.endWidth = 3f;
                _debugLine.positionCount = DebugSegment;
                _debugLine.material = Resources.Load("Motions/Ripple/SimpleColorMat") as Material;
                _debugLine.name = "debug line";
            }

            var obj = new GameObject();
            obj.transform.SetParent(transform);
            obj.layer = this.gameObject.layer;
            _line = obj.AddComponent<LineRenderer>();
            _line.startWidth = 3f;
            _line.endWidth = 3f;
            _line.name = "line";
            _line.positionCount = Segment;
            _line.material = Resources.Load("Motions/Ripple/SimpleColorMat") as Material;
            _line.GetOrAddComponent<TrailRenderer>();
            // The line's material is exposed so callers can change it directly; Update also sets
            // its _Color from Color every frame.
            Material = _line.material;
        }

        public void Update()
        {
            Vector3[] linePoint = new Vector3[Segment];
            float spaceWidth = _maxWaveWidth / (linePoint.Length - 1);
            float th = 0;
            // Phase step per point: with Scale 2 and 50 segments the sine advances 2π/49 per
            // point, one full period across the line.
            float Speed = Mathf.PI * Scale / (linePoint.Length - 1);
            for (int u = 0; u < linePoint.Length; u++)
            {
                th = 1f / (linePoint.Length) * u;
                var dropPosX = (-_maxWaveWidth / 2f) + (spaceWidth * u);
                var amp = Mathf.Sin(Speed * u + OffsetPeriod) * GetAmp(th);
                // p is the point's distance from the centre as a fraction of the full width: 0 at
                // the middle and 0.5 at the ends.
                var p = Mathf.Abs(Mathf.Clamp(dropPosX / _maxWaveWidth, -MoveWidth, MoveWidth));
                // (0.25 − p²)·4 gives 1 at the centre and 0 at both ends; the first point, x =
                // −1200, has p = 0.5 and drops to zero.
                var x = (-Mathf.Pow(p, 2) + 0.25f) * 4;//[0.25,0] to [0,1]
                amp *= x;
                linePoint[u] = new Vector3(dropPosX, amp, 0) + Translate + OffsetLinePosition;
            }
            _line.material.SetColor("_Color", Color);
            _line.SetPositions(linePoint);

            if (DebugMode)
            {
                Vector3[] debugLinePoint = new Vector3[DebugSegment];
                spaceWidth = _maxWaveWidth / (debugLinePoint.Length - 1);
                th = 0;
                for (int u = 0; u < debugLinePoint.Length; u++)
                {
                    th = 1f / (debugLinePoint.Length) * u;
                    var amp = GetAmp(th);
                    var dropPosX = (-_maxWaveWidth / 2f) + (spaceWidth * u);
                    var z = 0;
                    debugLinePoint[u] = new Vector3(dropPosX, amp, z);
                }
                _debugLine.material.SetColor("_Color", new Color(1, 0.5f, 1f, 1));
                _debugLine.SetPositions(debugLinePoint);
            }
        }

        private float GetAmp(float th)
        {
            // th runs from 0 to just under 1, so with OffsetRad = π and OffsetPoint 0 the envelope
            // is a single hump peaking mid-line. A larger Pow narrows the hump, and AmpHeight sets
            // its peak.
            return Mathf.Pow(Mathf.Abs(Mathf.Sin(OffsetPoint + th * OffsetRad)), Pow) * AmpHeight;
        }
    }
}
