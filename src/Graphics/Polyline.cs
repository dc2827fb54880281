/*
 * Accumulates a 2D path as a flat list of points and turns curves into straight-line samples as
 * they are added. LineTo appends one point. CurveTo keeps a sliding window of four Catmull-Rom
 * control points and emits a span only once four are buffered. The cubic Bézier, quadratic Bézier
 * and arc calls sample their curve and append the samples, and the two Bézier calls also empty the
 * Catmull-Rom window, so a run of CurveTo calls restarts after them. Closing only sets a flag, and
 * GetVertices returns a copy of the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Graphics
{
	// 線分
	public class Polyline {
		public int NumPoints => _points.Count;

		/// <summary>
		/// Finished path points in drawing order; every drawing call appends here.
		/// </summary>
		protected List<Vector2> _points;
		/// <summary>
		/// Up to four pending Catmull-Rom control points fed by CurveTo.
		/// </summary>
		protected List<Vector2> _curveVertices;
		/// <summary>
		/// Set by SetClosed and Close; it never adds or removes points.
		/// </summary>
		protected bool _isClosed;

		public Polyline()
		{
            _points = new List<Vector2>();
			_curveVertices = new List<Vector2>();
		}

        // 線分の頂点群を返す
        public Vector2[] GetVertices()
		{
			return _points.ToArray();
		}

        /// <summary>
        /// カーブを描く
        /// </summary>
        public void CurveTo(Vector2 to, int curveResolution)
		{
			_curveVertices.Add(to);
			// The first three calls only fill the window, and a span is drawn once four points are
			// present.
			if (_curveVertices.Count == 4)
			{
                float p0x = _curveVertices[0].x;
                float p0y = _curveVertices[0].y;
                float p1x = _curveVertices[1].x;
                float p1y = _curveVertices[1].y;
                float p2x = _curveVertices[2].x;
                float p2y = _curveVertices[2].y;
                float p3x = _curveVertices[3].x;
                float p3y = _curveVertices[3].y;

                // Samples the span between the 2nd and 3rd control points at t = i/(r-1), stopping
                // short of t = 1 because the next span starts there. For example, resolution 5
                // gives t = 0, .25, .5, .75, and resolution 1 or less adds nothing.
                for (var i = 0; i < curveResolution - 1; i++)
				{
                    float t = (float)i / (curveResolution - 1);
                    float t2 = t * t;
                    float t3 = t2 * t;
					var add_x = 0.5f * (2.0f * p1x + (-p0x + p2x) * t + (2.0f * p0x - 5.0f * p1x + 4 * p2x - p3x) * t2 + (-p0x + 3.0f * p1x - 3.0f * p2x + p3x) * t3);
					var add_y = 0.5f * (2.0f * p1y + (-p0y + p2y) * t + (2.0f * p0y - 5.0f * p1y + 4 * p2y - p3y) * t2 + (-p0y + 3.0f * p1y - 3.0f * p2y + p3y) * t3);
					_points.Add(new Vector2(add_x, add_y));
				}
				// Drops the oldest point, so the next call's span shares three control points with
				// this one.
				_curveVertices.RemoveAt(0);
			}
		}

		public void BezierTo(Vector2 cp1, Vector2 cp2, Vector2 to, int curveResolution = 0)
		{
			_curveVertices.Clear();
			// On an empty path the end point also becomes the start point.
			if (NumPoints == 0)
			{
				_points.Add(new Vector2(to.x, to.y));
			}

            float x0 = _points[NumPoints - 1].x;
            float y0 = _points[NumPoints - 1].y;

			// Resolution 0, the default, switches from fixed steps to adaptive subdivision.
			if (curveResolution.Equals(0))
			{
				TessalateBezier(new Vector2(x0, y0), cp1, cp2, to, 0, 1);
			}
			else
			{
                float _Cx, _Bx, _Ax;
                float px1, px2;

                // These are power-basis coefficients of the cubic: _Ax = 3(cp1−p0) multiplies t,
                // _Bx = 3(cp2−cp1)−_Ax multiplies t², and _Cx = to−p0−_Ax−_Bx multiplies t³, so p0
                // + _Ax·t + _Bx·t² + _Cx·t³ traces the Bézier.
                px1 = 3.0f * (cp1.x - x0);
                px2 = 3.0f * (cp2.x - cp1.x) - px1;
                _Cx = to.x - x0 - px1 - px2;
                _Bx = px2;
                _Ax = px1;

                float _Cy, _By, _Ay;
                float py1, py2;
                py1 = 3.0f * (cp1.y - y0);
                py2 = 3.0f * (cp2.y - cp1.y) - py1;
                _Cy = to.y - y0 - py1 - py2;
                _By = py2;
                _Ay = py1;

                // Starts at i = 1 because the start point is already in the path, and ends with t
                // = 1 exactly on 'to'. For example, resolution 4 adds t = 1/3, 2/3 and 1.
                for (var i = 1; i < curveResolution; i++)
				{
                    float t = (float)i / (curveResolution - 1);
                    float t2 = t * t;
                    float t3 = t2 * t;

					var add_x = (_Cx * t3 + _Bx * t2 + _Ax * t) + x0;
					var add_y = (_Cy * t3 + _By * t2 + _Ay * t) + y0;
					_points.Add(new Vector2(add_x, add_y));
				}
			}
		}

		protected void TessalateBezier(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, int level, int type)
		{
			const int maxLevel = 10;
			const float pathDistanceEpsilon = 1.0f;

			// Stops once level passes 10; such a call adds no point.
			if (maxLevel < level) return;

			// De Casteljau midpoints for splitting the curve at t = 0.5.
			var p12 = new Vector2((p1.x + p2.x) * 0.5f, (p1.y + p2.y) * 0.5f);
			var p23 = new Vector2((p2.x + p3.x) * 0.5f, (p2.y + p3.y) * 0.5f);
			var p34 = new Vector2((p3.x + p4.x) * 0.5f, (p3.y + p4.y) * 0.5f);
			var p123 = new Vector2((p12.x + p23.x) * 0.5f, (p12.y + p23.y) * 0.5f);
			var d = new Vector2(p4.x - p1.x, p4.y - p1.y);
            // Each cross product is a control point's distance from the chord p1–p4 times the
            // chord length. The test therefore passes when the two distances sum to under one
            // unit, and then only p4 is added, since p1 is already in the path. A curve whose ends
            // coincide has a zero chord, never passes, and subdivides to the depth limit.
            float d2 = Math.Abs((p2.x - p4.x) * d.y - (p2.y - p4.y) * d.x);
            float d3 = Math.Abs((p3.x - p4.x) * d.y - (p3.y - p4.y) * d.x);
			if ((d2 + d3) * (d2 + d3) < pathDistanceEpsilon * (d.x * d.x + d.y * d.y))
			{
				_points.Add(p4);
				return;
			}

			var p234 = new Vector2((p23.x + p34.x) * 0.5f, (p23.y + p34.y) * 0.5f);
			var p1234 = new Vector2((p123.x + p234.x) * 0.5f, (p123.y + p234.y) * 0.5f);

			// Left half first and right half second, so points come out in path order.
			TessalateBezier(p1, p12, p123, p1234, level + 1, 0);
			TessalateBezier(p1234, p234, p34, p4, level + 1, type);
		}

		public void QuadBezierTo(Vector2 p1, Vector2 p2, Vector2 p3, int curveResolution)
		{
			_curveVertices.Clear();
			// Adds r+1 points for t = 0..1 inclusive, starting with p1 itself rather than the
			// current path end.
			for (var i = 0; i <= curveResolution; i++)
			{
				var t = i / (double)curveResolution;
                // Bernstein weights (1−t)², 2t(1−t) and t², which sum to 1.
                double _Cx = (1 - t) * (1 - t);
                double _Bx = 2 * t * (1 - t);
                double _Ax = t * t;
                var add_x = (float)(_Cx * p1.x + _Bx * p2.x + _Ax * p3.x);
                var add_y = (float)(_Cx * p1.y + _Bx * p2.y + _Ax * p3.y);
				_points.Add(new Vector2(add_x, add_y));
			}
		}

		public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd, bool clockwise,
			int circleResolution = 20)
		{
            if (Mathf.Abs(angleBegin - angleEnd) < 1e-5f)
			{
				//弧の角度が＋－EPSILON以下で弧を作ると…
				//atan2で 0 と認識されちゃうみたいで弧じゃなくて円が描かれちゃうのを調整しとく
				return;
			}

			const float arc = 2 * Mathf.PI;

			var cullingPoint = new List<Vector2>();


			// Angle between neighbouring grid points on the full circle; resolution 20 gives 18°.
			var div = arc / circleResolution;

            // Both angles arrive in degrees and are wrapped into [0, 2π).
            var angleBeginAdjusted = Mathf.Repeat(angleBegin * Mathf.Deg2Rad, Mathf.PI * 2f);
            var angleEndAdjusted = Mathf.Repeat(angleEnd * Mathf.Deg2Rad, Mathf.PI * 2f);

			//オーバーフローしてたらオーバーフローしてる分を戻しとく
			while (angleEndAdjusted <= angleBeginAdjusted) angleEndAdjusted += arc;


			// 'clockwise' walks toward larger angles, with t increasing, and the other direction
			// walks toward smaller ones.
			var interAngle = clockwise ? (angleEndAdjusted - angleBeginAdjusted) : (angleBeginAdjusted - angleEndAdjusted);

			//角度の差が180度以上あったときに正しい値を求めるようにしている
            var interAngleAdjusted = Mathf.Atan2(Mathf.Sin(interAngle), Mathf.Cos(interAngle));
            var iaa = interAngleAdjusted;
            // iaa is the sweep still to cover, in (0, 2π]. For example, 0° to 90° gives π/2 when
            // clockwise and 3π/2 otherwise.
            if (interAngleAdjusted < 0 || Mathf.Abs(interAngleAdjusted) < 1e-5f) iaa = arc + interAngleAdjusted;

            var center = new Vector2(x, y);
			var radius = new Vector2(radiusX, radiusY);

			//はじめの点を計算
			Vector2 p;
			var t = 0;
			var flag = true;
			// Emits unit-circle points until the remaining sweep is used up.
			while (0 < iaa)
			{
				if (flag)
				{
					//最初は中途半端な位置から始める
					p = new Vector2(Mathf.Cos(angleBeginAdjusted), Mathf.Sin(angleBeginAdjusted));

                    var n = (circleResolution * angleBeginAdjusted / arc);
					// n is the start angle in grid steps, and rounding picks the first grid point
					// ahead in the direction of travel. For example, with resolution 20 and 27°
					// the start gives n = 1.5, so t = 2 (36°) when clockwise and t = 1 (18°)
					// otherwise.
					t = clockwise ? Convert.ToInt32(Mathf.Ceil(n)) : Convert.ToInt32(Mathf.Floor(n));	//次の点の番号を求めて

                    var nextAngle = t * div;
					//次の点から角度を求める
					var nextAngleDis = clockwise ? (nextAngle - angleBeginAdjusted) : (angleBeginAdjusted - nextAngle);
                    var nextAngleDisAdjusted = Mathf.Atan2(Mathf.Sin(nextAngleDis), Mathf.Cos(nextAngleDis));
                    if (Mathf.Abs(nextAngleDisAdjusted) < 1e-5f)
					{
						//0度だった場合は次の次の点を計算
						t = clockwise ? t + 1 : t - 1;
						nextAngleDisAdjusted = div;
					}
					//角度を計算
					iaa -= nextAngleDisAdjusted;
					flag = false;
				}
				else
				{
					//途中から始めて一周される時は正確に計算できるので簡単に
					p = new Vector2(Mathf.Cos(t * div), Mathf.Sin(t * div));

					// Emits the current grid point, then moves t one step and subtracts one full
					// step from the remaining sweep.
					if (clockwise)
					{
						t++;
						iaa -= div;
					}
					else
					{
						t--;
						iaa -= div;
					}
				}


				//一周以上回らないように制限
				if (clockwise)
				{
					t %= circleResolution;
				}
				else
				{
					if (t < 0) t = circleResolution + t;
				}

				cullingPoint.Add(p);


				//もし最後の点を通り過ぎてたらスキップして最後の点を追加
                if (iaa < 1e-5f && 1e-5f < Mathf.Abs(interAngleAdjusted))
				{
					// Once the sweep is used up, the exact end angle is added as the last point
					// and the loop ends. This is skipped when the wrapped sweep is zero, so a full
					// circle ends on a grid point.
					p = new Vector2(Mathf.Cos(angleEndAdjusted), Mathf.Sin(angleEndAdjusted));
					cullingPoint.Add(p);
					iaa = 0;
				}
			}

			//計算した点と移動させて追加
            var maxloop = cullingPoint.Count;
			// Scales x and y by their own radii, which makes ellipses possible, then shifts by the
			// center.
			for (var i = 0; i < maxloop; i++)
			{
				var x2 = cullingPoint[i].x * radius.x + center.x;
				var y2 = cullingPoint[i].y * radius.y + center.y;
				_points.Add(new Vector2(x2, y2));
			}
		}

		public void LineTo(float x, float y)
		{
			AddVertex(x, y);
		}

		public void LineTo(Vector2 v)
		{
			LineTo(v.x, v.y);
		}

		private void AddVertex(float x, float y)
		{
			_points.Add(new Vector2(x, y));
		}

		public void SetClosed(bool tf)
		{
			_isClosed = tf;
		}

		public bool isClosed()
		{
			return _isClosed;
		}

		/// <summary>
		/// Only flags the path as closed; no point back to the start is appended.
		/// </summary>
		public void Close()
		{
			SetClosed(true);
		}

		public void Clear()
		{
			// Empties the points only; the Catmull-Rom window and the closed flag keep their
			// values.
			_points.Clear();
		}
	}
}
