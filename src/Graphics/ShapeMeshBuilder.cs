/*
 * Builds a Unity mesh from 2D vector paths. Drawing calls such as MoveTo, LineTo, curves, arcs and
 * the shape helpers append points to a list of Polyline subpaths and set _needsRedraw, and Update
 * later rebuilds Mesh once for all changes made since the last rebuild. The last polyline receives
 * new points, and once it is closed the next command gets a fresh subpath. Filled paths are
 * tessellated by LibTessDotNet into triangles under the chosen winding rule. Unfilled paths are
 * optionally cut into dash pieces, then emitted as a line-topology mesh for widths up to 1, or as
 * a triangle stroke mesh with caps and joins otherwise; every rebuild clears Mesh and writes
 * unshared vertices with sequential indices.
 */
using LibTessDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Graphics
{
    /// <summary>
    /// shape builder(also stroke)
    /// </summary>
    public class ShapeMeshBuilder
    {
        /// <summary>
        /// Line caps
        /// </summary>
        public enum LineCaps
        {
            Butt,
            Round,
            Square,
        }
        /// <summary>
        /// Bevel only fills the triangle across the outer gap at a corner. Round adds an arc fan
        /// around the vertex. Miter extends to the point where the outer edges meet, flattened when
        /// that point exceeds MiterLimit.
        /// </summary>
        public enum LineJoins
        {
            Bevel,
            Round,
            Miter
        }
        /// <summary>
        /// Subpaths in drawing order. Commands go to the last one through LastPolyline, and the
        /// build steps may remove empty entries or replace the whole list.
        /// </summary>
        protected List<Polyline> _polylines;
        /// <summary>
        /// One tessellator instance is reused for every fill rebuild.
        /// </summary>
        protected Tess _tessellator;
        /// <summary>
        /// Whether or not a redraw is required.
        /// </summary>
        protected bool _needsRedraw;

        /// <summary>
        /// Resolution of the circle (quality).
        /// </summary>
        protected int _circleResolution = 50;
        /// <summary>
        /// Resolution of the curve (quality).
        /// </summary>
        protected int _curveResolution = 10;
        /// <summary>
        /// Fill mesh or line mesh.
        /// </summary>
        protected bool _isFill = true;

        /// <summary>
        /// Full stroke width: the stroke extends half of it to each side of the path, and a value
        /// of 1 or less switches Update to the line mesh.
        /// </summary>
        protected float _lineWidth = 10.0f;

        /// <summary>
        /// Sets the winding mode.
        /// </summary>
        protected WindingRule _windingMode = WindingRule.Positive;
        

        /// <summary>
        /// Gets or sets the stroke miter.
        /// </summary>
        /// <returns>The miter.</returns>
        protected float _miterLimit = 2.0f;
        /// <summary>
        /// Gets or sets the line join.
        /// </summary>
        /// <returns>The line join.</returns>
        protected LineJoins _lineJoin = LineJoins.Miter;
        /// <summary>
        /// Gets or sets the line cap.
        /// </summary>
        /// <returns>The line cap.</returns>
        protected LineCaps _lineCap;
        /// <summary>
        /// Gets or sets the line dash.
        /// </summary>
        public float[] LineDash { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="LyricSpeaker.Graphics.ShapeMeshBuilder"/> class.
        /// </summary>
        /// <param name="mesh">The mesh or shape.</param>
        public ShapeMeshBuilder(Mesh mesh = null)
        {
            // A supplied mesh is overwritten on every rebuild. The list starts with one empty
            // polyline so the first command has a target, and _needsRedraw starts true so the
            // first Update writes the mesh even for an empty path.
            Mesh = mesh ?? new Mesh();
            _polylines = new List<Polyline>();
            _polylines.Add(new Polyline());
            _tessellator = new Tess();
            _needsRedraw = true;
        }
        #region mesh
        /// <summary>
        /// target Mesh or Shape
        /// </summary>
        public Mesh Mesh { get; set; }
        /// <summary>
        /// Resolution of the circle(arc).
        /// </summary>
        public int CircleResolution
        {
            get
            {
                return _circleResolution;
            }
            set
            {
                // Clamped to at least 2, so setting 1 stores 2. Stroke caps and round joins step
                // 360 / CircleResolution degrees, so 50 gives 7.2-degree steps.
                _circleResolution = Mathf.Max(2, value);
                _needsRedraw = true;
            }
        }
        /// <summary>
        /// Resolution of the curve(quadCurveTo, bezierCurveTo).
        /// </summary>
        public int CurveResolution
        {
            get
            {
                return _curveResolution;
            }
            set
            {
                // Clamped to at least 2, like CircleResolution. CurveTo, BezierToFast and
                // QuadBezierTo pass it to the polyline, while BezierTo passes 0.
                _curveResolution = Mathf.Max(2, value);
                _needsRedraw = true;
            }
        }
        /// <summary>
        /// Fill Mesh or not
        /// </summary>
        public bool Filled
        {
            get
            {
                return _isFill;
            }
            set
            {
                _isFill = value;
                _needsRedraw = true;
            }
        }
        /// <summary>
        /// stroke width
        /// </summary>
        /// <value>The width.</value>
        public float LineWidth
        {
            get
            {
                return _lineWidth;
            }
            set
            {
                _lineWidth = value;
                _needsRedraw = true;
            }
        }
        /// <summary>
        /// tess.WindingRule
        /// </summary>
        public WindingRule WindingMode
        {
            get
            {
                return _windingMode;
            }
            set
            {
                _windingMode = value;
                _needsRedraw = true;
            }
        }
        #endregion
        #region polyline
        /// <summary>
        /// Gets the last polyline.
        /// </summary>
        /// <value>The last polyline.</value>
        protected Polyline LastPolyline
        {
            get
            {
                // The getter has a side effect: when the list is empty or the last subpath is
                // closed, it appends a fresh polyline. Commands after Close therefore start a new
                // subpath instead of extending the closed one.
                if (_polylines.Count == 0 || (0 < _polylines.Count && _polylines[_polylines.Count - 1].isClosed()))
                {
                    _polylines.Add(new Polyline());
                }
                return _polylines[_polylines.Count - 1];
            }
        }

        /// <summary>
        /// Gets or sets the stroke miter.
        /// </summary>
        /// <returns>The miter.</returns>
        public float MiterLimit
        {
            get
            {
                return _miterLimit;
            }
            set
            {
                // Zero or negative values are ignored and the previous limit stays.
                // BuildStrokeMesh compares the limit against r / LineWidth.
                if (0.0f < value)
                {
                    _miterLimit = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the line join.
        /// </summary>
        /// <returns>The line join.</returns>
        public LineJoins LineJoin
        {
            get
            {
                return _lineJoin;
            }
            set
            {
                _lineJoin = value;
            }
        }
        /// <summary>
        /// Gets or sets the line cap.
        /// </summary>
        /// <returns>The line cap.</returns>
        public LineCaps LineCap
        {
            get
            {
                return _lineCap;
            }
            set
            {
                _lineCap = value;
            }
        }
        #endregion

        /// <summary>
        /// Clear shape/mesh and Path(Polyline).
        /// </summary>
        public void Clear()
        {
            // The list is replaced with one holding a single empty polyline, matching the
            // constructor state. The mesh itself keeps its old content until the next Update.
            _polylines.Clear();
            _polylines = new List<Polyline>();
            _polylines.Add(new Polyline());
            _needsRedraw = true;
        }
        /// <summary>
        /// add path(Polyline)
        /// </summary>
        public void NewSubPath()
        {
            // Unlike the drawing commands, this does not set _needsRedraw. An empty polyline added
            // here is dropped by ClearEmptyPolyline before building.
            _polylines.Add(new Polyline());
        }
        #region polyline
        /// <summary>
        /// Adds the line.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public void LineTo(float x, float y)
        {
            // If the last subpath is closed, LastPolyline opens a new one, so a LineTo after Close
            // begins a fresh subpath at this point.
            LastPolyline.LineTo(x, y);
            _needsRedraw = true;
        }
        /// <summary>
        /// Adds the line.
        /// </summary>
        /// <param name="p">coordinate.</param>
        public void LineTo(Vector2 p)
        {
            LineTo(p.x, p.y);
        }
        /// <summary>
        /// Moves the pen.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public void MoveTo(float x, float y)
        {
            // A new subpath starts only if the current one already has points. On an empty or
            // freshly created polyline, the point becomes its first vertex, added through
            // Polyline.LineTo.
            if (0 < LastPolyline.NumPoints)
            {
                NewSubPath();
            }
            LastPolyline.LineTo(x, y);
            _needsRedraw = true;
        }
        /// <summary>
        /// Moves the pen.
        /// </summary>
        /// <param name="p">coordinate.</param>
        public void MoveTo(Vector2 p)
        {
            MoveTo(p.x, p.y);
        }
        /// <summary>
        /// Adds a curve.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public void CurveTo(float x, float y)
        {
            LastPolyline.CurveTo(new Vector2(x, y), _curveResolution);
            _needsRedraw = true;
        }
        /// <summary>
        /// Adds a cubic bezier curve.
        /// </summary>
        public void BezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y)
        {
            // Passes 0 as the resolution argument, where BezierToFast passes CurveResolution.
            LastPolyline.BezierTo(new Vector2(cx1, cy1), new Vector2(cx2, cy2), new Vector2(x, y), 0);
            _needsRedraw = true;
        }
        /// <summary>
        /// Adds a cubic bezier curve with the curve resolution.
        /// </summary>
        public void BezierToFast(float cx1, float cy1, float cx2, float cy2, float x, float y)
        {
            LastPolyline.BezierTo(new Vector2(cx1, cy1), new Vector2(cx2, cy2), new Vector2(x, y), _curveResolution);
            _needsRedraw = true;
        }
        /// <summary>
        /// Adds a quadratic bezier curve.
        /// </summary>
        public void QuadBezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y)
        {
            LastPolyline.QuadBezierTo(new Vector2(cx1, cy1), new Vector2(cx2, cy2), new Vector2(x, y), _curveResolution);
            _needsRedraw = true;
        }
        /// <summary>
        /// Draws the arc.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="radiusX">The radius X.</param>
        /// <param name="radiusY">The radius Y.</param>
        /// <param name="angleBegin">The angle begin.</param>
        /// <param name="angleEnd">The angle end.</param>
        /// <param name="clockwise">If set to <c>true</c> clockwise.</param>
        public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd, bool clockwise)
        {
            // A non-empty current subpath is left as it is, so the arc's points are not appended
            // to the previous path.
            if (0 < LastPolyline.NumPoints)
            {
                NewSubPath();
            }
            LastPolyline.Arc(x, y, radiusX, radiusY, angleBegin, angleEnd, clockwise, _circleResolution);
            _needsRedraw = true;
        }
        /// <summary>
        /// path as triangle.
        /// </summary>
        public void Triangle(float x1, float y1, float x2, float y2, float x3, float y3)
        {
            // If the previous subpath is closed, MoveTo lands on the fresh polyline that
            // LastPolyline creates, so shapes can be chained without calling NewSubPath.
            MoveTo(x1, y1);
            LineTo(x2, y2);
            LineTo(x3, y3);
            Close();
            _needsRedraw = true;
        }
        /// <summary>
        /// path as circle
        /// </summary>
        public void Circle(float x, float y, float r)
        {
            if (0 < LastPolyline.NumPoints)
            {
                NewSubPath();
            }
            // A full 0 to 360 sweep at CircleResolution, then closed, so the next command starts a
            // new subpath.
            LastPolyline.Arc(x, y, r, r, 0, 360, true, _circleResolution);
            Close();
            _needsRedraw = true;
        }
        /// <summary>
        /// path as ellipse
        /// </summary>
        public void Ellipse(float x, float y, float width, float height)
        {
            if (0 < LastPolyline.NumPoints)
            {
                NewSubPath();
            }
            // Width and height are halved into radii: a width of 20 and a height of 10 give radii
            // 10 and 5 around (x, y).
            LastPolyline.Arc(x, y, width * 0.5f, height * 0.5f, 0, 360, true, _circleResolution);
            Close();
            _needsRedraw = true;
        }
        /// <summary>
        /// path as rectangle
        /// </summary>
        public void Rectangle(float x, float y, float w, float h)
        {
            // Rectangle(0, 0, 4, 2) gives (0,0), (4,0), (4,2) and (0,2). The edge back to the
            // origin comes from the closed flag, not from a fifth point.
            MoveTo(x, y);
            LineTo(x + w, y);
            LineTo(x + w, y + h);
            LineTo(x, y + h);
            Close();
            _needsRedraw = true;
        }
        /// <summary>
        /// close the path
        /// </summary>
        public void Close()
        {
            // Only flags the last subpath. The stroke builder wraps indices to draw the closing
            // edge, and the dash and line builders append the first vertex.
            LastPolyline.SetClosed(true);
            _needsRedraw = true;
        }
        #endregion

        public void Update()
        {
            // Rebuilds at most once per batch of changes. With no Mesh, the pending change is
            // dropped rather than kept for later.
            if (_needsRedraw)
            {
                if (Mesh == null)
                {
                    _needsRedraw = false;
                    return;
                }
                // Empty polylines are removed first, because Build1pxLineMesh reads the first
                // vertex of every closed polyline and needs at least one point.
                ClearEmptyPolyline();
                if (_isFill)
                {
                    BuildFillMesh();
                }
                else
                {
                    if (LineDash != null && 0 < LineDash.Length)
                    {
                        // Replaces _polylines with one open subpath per dash piece, so the width
                        // check below builds from the pieces, not the original path. The MoveTo
                        // and LineTo calls it makes set _needsRedraw, which is reset at the end of
                        // Update.
                        BuildDottedVertex();
                    }
                    if (_lineWidth <= 1.0f)
                    {
                        // Widths of 1 or less use MeshTopology.Lines, which ignores the width
                        // entirely.
                        Build1pxLineMesh();
                    }
                    else
                    {
                        BuildStrokeMesh();
                    }
                }
                _needsRedraw = false;
            }
        }
        #region Mesh/Shape Building
        /// <summary>
        /// poly line empty Clear
        /// </summary>
        private void ClearEmptyPolyline()
        {
            for (int i = 0; i < _polylines.Count; i++)
            {
                if (_polylines[i].NumPoints == 0)
                {
                    // The i-- re-checks this index after RemoveAt shifts the next element down.
                    // Without it, two adjacent empty polylines would leave the second in place.
                    _polylines.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Fit the stroke to the mesh.
        /// </summary>
        public void BuildStrokeMesh()
        {
            // Each polyline gets its own triangle list, where every three entries form one
            // triangle. prevLeft and prevRight carry the left and right offset points where the
            // previous segment ends, so the next segment's quad can start from them.
            List<List<Vector3>> strokeList = new List<List<Vector3>>();
            var half = _lineWidth * 0.5f;
            var polylineCount = _polylines.Count;
            for (int i = 0; i < polylineCount; i++)
            {
                var vec = new List<Vector3>();
                var count = _polylines[i].NumPoints;
                var p = _polylines[i].GetVertices();
                Vector2? prevLeft = null;
                Vector2? prevRight = null;
                // For a closed polyline, the corner at the last vertex is computed up front.
                // Vertex 0 then finds the closing segment's start offsets in prevLeft and
                // prevRight, so the wrap-around segment gets its quad.
                if (_polylines[i].isClosed() && 3 <= count)
                {
                    int index = 0;
                    int last1 = count - 1;
                    int last2 = count - 2;
                    float cross = CrossProduct(p[last2], p[last1], p[index]);
                    var staightVecPrev = p[last1] - p[last2];
                    var staightVecNext = p[index] - p[last1];

                    // angle is the interior corner angle, and r is the distance from the vertex to
                    // where the two offset edges meet. For a right angle with half 5,
                    // Vector2.Angle gives 90, angle is 90 and r = 5 / sin 45 ≈ 7.07; a straight
                    // continuation gives angle 180 and r = half.
                    float angle = 180 - Vector2.Angle(staightVecPrev, staightVecNext);
                    var r = half / Mathf.Sin(angle * 0.5f * Mathf.Deg2Rad);
                    var perpStaightVecNextLeft = Rotate90(staightVecNext, true).normalized * half + p[last1];
                    var perpStaightVecNextRight = Rotate90(staightVecNext, false).normalized * half + p[last1];
                    // Rotating the sum of the two unit directions by 90 degrees gives the corner
                    // bisector. A left turn (cross > 0) rotates it left, toward the inner side, so
                    // this is the inner corner point.
                    var diagonalToPerpStaightVecYX = p[last1] + Rotate90(staightVecPrev.normalized + staightVecNext.normalized, (0.0f < cross)).normalized * r;
                    float d1 = Vector2.Distance(p[last2], p[last1]);
                    float d2 = Vector2.Distance(p[last1], p[index]);
                    // If either adjacent segment is no longer than r, the inner corner point would
                    // fall beyond a segment end, so the plain perpendicular offsets are used
                    // instead.
                    bool isLess = Mathf.Min(d1, d2) <= r;

                    prevRight = (cross < 0 && !isLess) ? diagonalToPerpStaightVecYX : perpStaightVecNextRight;
                    prevLeft = (0 <= cross && !isLess) ? diagonalToPerpStaightVecYX : perpStaightVecNextLeft;
                }

                // Open polylines with fewer than two points have no segment and produce no
                // triangles.
                if (!_polylines[i].isClosed() && count < 2)
                {
                    continue;
                }
                for (int j = 0; j < count; j++)
                {
                    if (!_polylines[i].isClosed())
                    {
                        // The two ends of an open polyline get caps instead of joins and skip the
                        // corner processing through continue.
                        if (j == 0 || j == count - 1)
                        {
                            Vector2 basePos = new Vector2();
                            Vector2 adjacentPos = new Vector2();
                            bool isStart = true;
                            if (j == 0)
                            {
                                basePos = p[0];
                                adjacentPos = p[1];
                                isStart = true;
                            }
                            else if (j == count - 1)
                            {
                                basePos = p[count - 1];
                                adjacentPos = p[count - 2];
                                isStart = false;
                            }
                            // staight points outward past the end. With the isStart flip, perp
                            // always lies to the right of the travel direction and perp2 to the
                            // left, both half a width away.
                            Vector2 staight = basePos - adjacentPos;
                            var perp = Rotate90(staight, isStart).normalized * half + basePos;
                            var perp2 = Rotate90(staight, !isStart).normalized * half + basePos;

                            switch (_lineCap)
                            {
                                case LineCaps.Square:
                                    // Square caps move both end offsets outward by half, so the
                                    // extension is drawn as part of the adjacent segment's quad
                                    // rather than as separate triangles.
                                    var addV = staight.normalized * half;
                                    perp2 += addV;
                                    perp += addV;
                                    break;
                                case LineCaps.Round:
                                    // Round caps sweep a half circle of radius half around the end
                                    // point, from -90 to 90 degrees relative to the outward
                                    // direction, fanning triangles from perp. With
                                    // CircleResolution 50 the step is 7.2 degrees, or 25 steps.
                                    // The first swept point only seeds prevVec, and the triangle
                                    // after the loop joins the last swept point to perp and perp2.
                                    var baseAngle = GetAngle(adjacentPos, basePos);
                                    var aSpanAngle = 360.0f / _circleResolution;
                                    var prevVec = new Vector2();
                                    for (var capAngle = -90.0f; capAngle <= 90.0f; capAngle += aSpanAngle)
                                    {
                                        Vector2 v;
                                        v.x = basePos.x + Mathf.Cos((baseAngle + capAngle) * Mathf.Deg2Rad) * half;
                                        v.y = basePos.y + Mathf.Sin((baseAngle + capAngle) * Mathf.Deg2Rad) * half;
                                        if (!Mathf.Approximately(capAngle, -90))
                                        {
                                            vec.Add(prevVec);
                                            vec.Add(perp);
                                            vec.Add(v);
                                        }
                                        prevVec = v;
                                    }
                                    vec.Add(prevVec);
                                    vec.Add(perp);
                                    vec.Add(perp2);
                                    break;
                                case LineCaps.Butt://nothing to do
                                default:
                                    break;
                            }

                            // The start cap only records its offsets. The end cap closes the last
                            // segment with two triangles from the recorded offsets to perp2 and
                            // perp.
                            if (isStart)
                            {
                                prevLeft = perp2;
                                prevRight = perp;
                                continue;
                            }
                            else
                            {
                                if(prevLeft.HasValue && prevRight.HasValue)
                                {
                                    //vertex list
                                    vec.Add(prevLeft.Value);
                                    vec.Add(perp2);
                                    vec.Add(prevRight.Value);
                                    vec.Add(perp2);
                                    vec.Add(perp);
                                    vec.Add(prevRight.Value);
                                }
                                continue;
                            }
                        }
                    }
                    //middle
                    Vector2 prevP, nextP;
                    // Indices wrap for closed polylines, so vertex 0 uses the last vertex as its
                    // predecessor. Open polylines reach here only for interior vertices, where no
                    // wrap occurs.
                    int nextPIndex = (j == count - 1) ? 0 : j + 1;
                    int prevPIndex = (j == 0) ? count - 1 : j - 1;
                    nextP = p[nextPIndex];
                    prevP = p[prevPIndex];
                    // cross < 0 is a right turn, whose outer side is the left. cross >= 0 is
                    // handled as a left turn or a straight line, with the outer side on the right.
                    float cross = CrossProduct(prevP, p[j], nextP);

                    var staightVecPrev = p[j] - prevP;
                    var staightVecNext = nextP - p[j];
                    float angle = 180 - Vector2.Angle(staightVecPrev, staightVecNext);
                    var r = half / Mathf.Sin(angle * 0.5f * Mathf.Deg2Rad);
                    var perpStaightVecPrevLeft = Rotate90(staightVecPrev, true).normalized * half + p[j];
                    var perpStaightVecPrevRight = Rotate90(staightVecPrev, false).normalized * half + p[j];
                    var perpStaightVecNextLeft = Rotate90(staightVecNext, true).normalized * half + p[j];
                    var perpStaightVecNextRight = Rotate90(staightVecNext, false).normalized * half + p[j];
                    var diagonalToPerpStaightVecYX = p[j] + Rotate90(staightVecPrev.normalized + staightVecNext.normalized, (0.0f < cross)).normalized * r;

                    float d1 = Vector2.Distance(prevP, p[j]);
                    float d2 = Vector2.Distance(p[j], nextP);
                    bool isLess = Mathf.Min(d1, d2) <= r;
                    // nextVecLeft and nextVecRight are the outer-side offsets of the incoming and
                    // outgoing segments, which bound the gap a join must fill. The incoming
                    // segment's inner offset is moved to the inner corner point unless a segment
                    // is too short.
                    Vector2 nextVecLeft, nextVecRight;

                    //vertex list
                    if (cross < 0)
                    {
                        nextVecLeft = perpStaightVecPrevLeft;
                        nextVecRight = perpStaightVecNextLeft;
                        if (!isLess)
                        {
                            perpStaightVecPrevRight = diagonalToPerpStaightVecYX;
                        }
                    }
                    else
                    {
                        nextVecLeft = perpStaightVecNextRight;
                        nextVecRight = perpStaightVecPrevRight;
                        if (!isLess)
                        {
                            perpStaightVecPrevLeft = diagonalToPerpStaightVecYX;
                        }
                    }

                    // This triangle, from the two outer offsets down to the vertex or to the inner
                    // corner point, is the whole bevel join, and the miter and round joins add to
                    // it.
                    vec.Add(nextVecLeft);
                    vec.Add(nextVecRight);
                    if (isLess)
                    {
                        vec.Add(p[j]);
                    }
                    else
                    {
                        vec.Add(diagonalToPerpStaightVecYX);
                    }
                    //bevel processing
                    //miter or round or bevel
                    switch (_lineJoin)
                    {
                        case LineJoins.Miter:
                            // miterPoint lies on the bisector at distance r on the outer side. The
                            // test divides r by the full width: with width 10, a right angle gives
                            // 7.07 / 10 ≈ 0.71 and is mitered under the default limit 2. A
                            // 20-degree corner gives r ≈ 28.8 and a ratio of 2.88, so it is
                            // flattened.
                            bool miterIsMinus = cross < 0;
                            var miterPoint = Rotate90(staightVecPrev.normalized + staightVecNext.normalized, miterIsMinus).normalized * r + p[j];
                            //miter
                            if ((r / _lineWidth) <= _miterLimit)
                            {
                                vec.Add(nextVecLeft);
                                vec.Add(miterPoint);
                                vec.Add(nextVecRight);
                            }
                            else
                            {
                                // For the flattened miter, miterP sits on the bisector at
                                // MiterLimit × LineWidth from the vertex. A line through it along
                                // the summed direction, perpendicular to the bisector, is
                                // intersected with both outer edges, and the resulting flat end is
                                // drawn as two triangles.
                                Vector2 miterP = Rotate90(staightVecPrev.normalized + staightVecNext.normalized, miterIsMinus).normalized * (_miterLimit * _lineWidth) + p[j];
                                Vector2 dir1 = cross < 0 ? staightVecPrev : staightVecNext;
                                Vector2 dir2 = cross < 0 ? staightVecNext : staightVecPrev;
                                Vector2 interP = LineIntersect(miterP, staightVecPrev.normalized + staightVecNext.normalized, nextVecLeft, dir1);
                                Vector2 interP2 = LineIntersect(miterP, staightVecPrev.normalized + staightVecNext.normalized, nextVecRight, dir2);
                                vec.Add(nextVecLeft);
                                vec.Add(interP);
                                vec.Add(interP2);
                                vec.Add(interP2);
                                vec.Add(nextVecRight);
                                vec.Add(nextVecLeft);
                            }
                            break;
                        case LineJoins.Round:
                            // The outer offsets' angles around the vertex are taken in degrees and
                            // moved into a positive range. angle2 gets 360 added only when it is
                            // negative and the sum stays below angle1: angle1 -10 becomes 350 and
                            // angle2 -20 becomes 340, so the sweep runs down from 350 to 340.
                            float angle1 = GetAngle(p[j], nextVecLeft);
                            float angle2 = GetAngle(p[j], nextVecRight);
                            angle1 = (angle1 < 0) ? 360 + angle1 : angle1;//positive angle
                            angle2 = (angle2 < 0 && angle2 + 360 < angle1) ? 360 + angle2 : angle2;//positive angle

                            int plus = angle1 <= angle2 ? 1 : -1;
                            float spanAngle = (360.0f / _circleResolution) * plus;
                            Vector2 prevVec = nextVecLeft;
                            // Points on the radius-half circle fan out from nextVecLeft. The
                            // triangle after the loop closes the fan at nextVecRight, covering the
                            // last partial step.
                            for (float joinAngle = angle1; plus == 1 ? joinAngle < angle2 : angle2 < joinAngle; joinAngle += spanAngle)
                            {
                                Vector2 v;
                                v.x = p[j].x + Mathf.Cos(joinAngle * Mathf.Deg2Rad) * half;
                                v.y = p[j].y + Mathf.Sin(joinAngle * Mathf.Deg2Rad) * half;
                                vec.Add(nextVecLeft);
                                vec.Add(prevVec);
                                vec.Add(v);
                                prevVec = v;
                            }
                            vec.Add(nextVecLeft);
                            vec.Add(prevVec);
                            vec.Add(nextVecRight);
                            break;
                        case LineJoins.Bevel://nothing
                        default:
                            break;
                    }
                    // Two triangles span the segment from the previous vertex's end offsets to
                    // this vertex's incoming offsets. This is skipped only when no previous
                    // offsets exist, which happens at the first vertex of a closed polyline with
                    // fewer than three points.
                    if (prevLeft.HasValue && prevRight.HasValue)
                    {
                        vec.Add(prevRight.Value);
                        vec.Add(prevLeft.Value);
                        vec.Add(perpStaightVecPrevLeft);

                        vec.Add(prevRight.Value);
                        vec.Add(perpStaightVecPrevLeft);
                        vec.Add(perpStaightVecPrevRight);
                    }
                    // When both adjacent segments are shorter than half the width, an extra
                    // triangle joins the inner-side offsets at the neighbouring vertices through
                    // this vertex.
                    if (Mathf.Max(d1, d2) < half)
                    {
                        Vector2 np1, np2;
                        if (cross < 0)
                        {
                            np1 = Rotate90(staightVecNext, false).normalized * half + p[nextPIndex];
                            np2 = Rotate90(staightVecPrev, false).normalized * half + p[prevPIndex];
                        }
                        else
                        {
                            np1 = Rotate90(staightVecPrev, true).normalized * half + p[prevPIndex];
                            np2 = Rotate90(staightVecNext, true).normalized * half + p[nextPIndex];
                        }
                        vec.Add(np1);
                        vec.Add(p[j]);
                        vec.Add(np2);
                    }
                    // The next segment starts from the outgoing offsets. Its inner side uses the
                    // inner corner point when the segments are long enough, matching where this
                    // vertex's incoming quad ended.
                    prevRight = (cross < 0) ? !isLess ? diagonalToPerpStaightVecYX : perpStaightVecNextRight : perpStaightVecNextRight;
                    prevLeft = (0 <= cross) ? !isLess ? diagonalToPerpStaightVecYX : perpStaightVecNextLeft : perpStaightVecNextLeft;
                }
                strokeList.Add(vec);
            }
            var points = new List<Vector3>();
            var indices = new List<int>();
            // Vertices are not shared: each stored vertex gets the next index, so three
            // consecutive indices form one triangle.
            int index2 = 0;
            for (int i = 0; i < strokeList.Count; i++)
            {
                for (int j = 0; j < strokeList[i].Count; j++)
                {
                    points.Add(strokeList[i][j]);
                    indices.Add(index2);
                    index2 += 1;
                }
            }
            Mesh.Clear();
            Mesh.vertices = points.ToArray();
            Mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            Mesh.RecalculateBounds();
            Mesh.RecalculateNormals();
            var uvlist = new List<Vector2>();
            {
                var count = points.Count;
                for (int i = 0; i < count; i++)
                {
                    // Both UV coordinates are divided by the bounds width, which RecalculateBounds
                    // must have set above, so the texture keeps its aspect ratio across the shape.
                    uvlist.Add(new Vector2(points[i].x / Mesh.bounds.size.x, points[i].y / Mesh.bounds.size.x));
                }
            }
            Mesh.uv = uvlist.ToArray();

            Mesh.Optimize();
        }
        /// <summary>
        /// Draws a dotted line.
        /// </summary>
        public void BuildDottedVertex()
        {
            // The current subpaths become the input, and _polylines is replaced by a list holding
            // one empty polyline, which the MoveTo and LineTo calls below fill with dash pieces.
            var polylines = _polylines;
            var count = polylines.Count;
            _polylines = new List<Polyline>();
            _polylines.Add(new Polyline());
            for (int i = 0; i < count; i++)
            {
                if (polylines[i].isClosed())
                {
                    // A closed input polyline gets its first vertex appended to itself, so the
                    // dash walk also covers the closing edge.
                    polylines[i].LineTo(polylines[i].GetVertices()[0]);
                }
                int index = 0;
                Vector2[] p = polylines[i].GetVertices();
                int numpoints = polylines[i].NumPoints;
                var isDraw = false;
                var points = new List<List<Vector2>>();
                var tmplist = new List<Vector2>();
                // dist is how far along the current segment the next on/off switch happens. The
                // remainder after a segment carries into the next one through dist -= len, so
                // dashes continue around corners.
                float dist = 0f;
                for (int j = 0; j < numpoints - 1; j++)
                {
                    var len = Vector2.Distance(p[j], p[j + 1]);
                    var angle = Mathf.Atan2(p[j + 1].y - p[j].y, p[j + 1].x - p[j].x);
                    if (isDraw)
                    {
                        // While a dash is on, each segment's start vertex is added, so the piece
                        // bends with the path.
                        tmplist.Add(p[j]);
                    }

                    // Each switch adds the point at dist and advances by the next LineDash entry,
                    // cycling through the array; the entries need to be positive for dist to pass
                    // len. With LineDash {4, 2} from (0,0) to (10,0), switches at 0, 4 and 6 give
                    // the pieces (0,0)-(4,0) and (6,0)-(10,0).
                    while (dist < len)
                    {
                        Vector2 tl;
                        tl.x = Mathf.Cos(angle) * dist + p[j].x;
                        tl.y = Mathf.Sin(angle) * dist + p[j].y;
                        tmplist.Add(tl);
                        if (isDraw)
                        {
                            points.Add(tmplist);
                            tmplist = new List<Vector2>();
                        }
                        isDraw = !isDraw;
                        dist += LineDash[index];
                        index = ((LineDash.Length - 1) <= index) ? 0 : index + 1;
                    }
                    dist -= len;
                }
                if (isDraw)
                {
                    // A dash that is still on at the end runs to the last vertex, as (6,0)-(10,0)
                    // does in the example above.
                    tmplist.Add(p[numpoints - 1]);
                    points.Add(tmplist);
                }
                // Each piece becomes its own open subpath, because MoveTo starts a new polyline
                // whenever the last one has points.
                for (int j = 0; j < points.Count; j++)
                {
                    for (int k = 0; k < points[j].Count; k++)
                    {
                        if (k == 0)
                        {
                            MoveTo(points[j][k]);
                        }
                        else
                        {
                            LineTo(points[j][k]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// polyline to mesh
        /// </summary>
        private void BuildFillMesh()
        {
            var pcount = _polylines.Count;
            for (int j = 0; j < pcount; j++)
            {
                // Every polyline, open or closed, becomes one contour. Its points are passed at z
                // 0, with CounterClockwise as the orientation argument.
                Vector2[] p = _polylines[j].GetVertices();
                int length = p.Length;
                var v = new ContourVertex[length];
                for (int i = 0; i < length; i++)
                {
                    v[i].Position = new Vec3 { X = p[i].x, Y = p[i].y, Z = 0.0f };
                }
                _tessellator.AddContour(v, ContourOrientation.CounterClockwise);
            }
            // A polygon size of 3 makes the tessellator output triangles, so Elements holds three
            // vertex indices per element. With no polylines, no contour is added and the mesh ends
            // up empty.
            _tessellator.Tessellate(_windingMode, ElementType.Polygons, 3);
            var points = new List<Vector3>();
            var indices = new List<int>();
            if (0 < pcount)
            {
                var elementCount = _tessellator.ElementCount;
                for (int i = 0; i < elementCount; i++)
                {
                    // Each triangle's corners are copied out as three new vertices, so shared
                    // tessellator vertices are duplicated and the indices simply count up.
                    var a = _tessellator.Vertices[_tessellator.Elements[i * 3]].Position;
                    var b = _tessellator.Vertices[_tessellator.Elements[i * 3 + 1]].Position;
                    var c = _tessellator.Vertices[_tessellator.Elements[i * 3 + 2]].Position;
                    points.Add(new Vector3(a.X, a.Y, a.Z));
                    points.Add(new Vector3(b.X, b.Y, b.Z));
                    points.Add(new Vector3(c.X, c.Y, c.Z));
                    indices.Add(i * 3);
                    indices.Add(i * 3 + 1);
                    indices.Add(i * 3 + 2);
                }
            }
            Mesh.Clear();
            Mesh.vertices = points.ToArray();
            Mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            Mesh.RecalculateBounds();
            Mesh.RecalculateNormals();
            var uvlist = new List<Vector2>();
            {
                var count = points.Count;
                for (int i = 0; i < count; i++)
                {
                    uvlist.Add(new Vector2(points[i].x / Mesh.bounds.size.x, points[i].y / Mesh.bounds.size.x));
                }
            }
            Mesh.uv = uvlist.ToArray();

            Mesh.Optimize();
        }
        /// <summary>
        /// polyline to line list
        /// </summary>
        private void Build1pxLineMesh()
        {
            var points = new List<Vector3>();
            var indices = new List<int>();
            var pcount = _polylines.Count;
            for (int i = 0; i < pcount; i++)
            {
                if (_polylines[i].isClosed())//close
                {
                    // A closed polyline gets its first vertex appended to itself, so the segment
                    // back to the start is emitted.
                    _polylines[i].LineTo(_polylines[i].GetVertices()[0]);
                }
                Vector2[] p = _polylines[i].GetVertices();
                int pc = p.Length;
                // Each consecutive pair becomes one line segment with two fresh vertices.
                // indices.Count is read before each Add, giving consecutive indices: 3 points give
                // 2 segments, 4 vertices and indices 0 to 3.
                for (int j = 0; j < pc - 1; j++)
                {
                    points.Add(p[j]);
                    points.Add(p[j + 1]);
                    indices.Add(indices.Count);
                    indices.Add(indices.Count);
                }
            }
            Mesh.Clear();
            Mesh.vertices = points.ToArray();
            Mesh.SetIndices(indices.ToArray(), MeshTopology.Lines, 0);
            Mesh.RecalculateBounds();
            var uvlist = new List<Vector2>();
            {
                var count = points.Count;
                for (int i = 0; i < count; i++)
                {
                    uvlist.Add(new Vector2(points[i].x / Mesh.bounds.size.x, points[i].y / Mesh.bounds.size.x));
                }
            }
            Mesh.uv = uvlist.ToArray();
            Mesh.Optimize();
        }
        #endregion
        #region geom
        /// <summary>
        /// outer product (cross)
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>cross product of the two edges. positive or negative value</returns>
        private float CrossProduct(Vector2 p0, Vector2 p1, Vector2 p2)
        {
            // Returns the z component of the 2D cross product of the edges p0→p1 and p1→p2:
            // positive for a counterclockwise (left) turn, negative for a right turn, and zero
            // when collinear. For (0,0), (1,0), (1,1), v1 is (1,0), v2 is (0,1) and the result is
            // 1.
            Vector2 v1 = p1 - p0;
            Vector2 v2 = p2 - p1;
            return (v1.x * v2.y) - (v1.y * v2.x);
        }
        /// <summary>
        /// Rotate point
        /// </summary>
        /// <param name="p">x,y</param>
        /// <param name="isPlus">true...Left, false...Right</param>
        /// <returns>rotate 90 p</returns>
        private Vector2 Rotate90(Vector2 p, bool isPlus)
        {
            // true rotates counterclockwise, turning (1,0) into (0,1); false rotates clockwise,
            // turning (1,0) into (0,-1). The length is unchanged.
            if(!isPlus)
            {
                return new Vector2(p.y, -p.x);
            }
            return new Vector2(-p.y, p.x);
        }
        /// <summary>
        /// angle between two vertices(Atan2). 
        /// </summary>
        /// <returns>The angle.</returns>
        /// <param name="p1">first</param>
        /// <param name="p2">second</param>
        private float GetAngle(Vector2 p1, Vector2 p2)
        {
            // Gives the direction from p1 to p2 in degrees from Atan2, in the range -180 to 180;
            // (0,0) to (0,1) gives 90.
            float dx = p2.x - p1.x;
            float result = Mathf.Atan2(p2.y - p1.y, dx) * Mathf.Rad2Deg;
            return result;
        }
        /// <summary>
        /// intersection
        /// </summary>
        /// <returns>The intersect.</returns>
        private Vector2 LineIntersect(Vector2 start1, Vector2 dir1, Vector2 start2, Vector2 dir2)
        {
            // Each line is rewritten as a·x + b·y = c from its start and start + dir, and the pair
            // is solved by Cramer's rule. For start (0,0) dir (1,0) and start (2,-1) dir (0,1): a1
            // 0, b1 -1, c1 0, a2 1, b2 0, c2 2, denominator 1, result (2,0).
            var end1 = start1 + dir1;
            var end2 = start2 + dir2;
            float a1 = end1.y - start1.y;
            float b1 = start1.x - end1.x;
            float c1 = a1 * start1.x + b1 * start1.y;
            float a2 = end2.y - start2.y;
            float b2 = start2.x - end2.x;
            float c2 = a2 * start2.x + b2 * start2.y;

            float denominator = a1 * b2 - a2 * b1;
            // Parallel or nearly parallel lines return Vector2.zero instead of dividing by a
            // near-zero denominator.
            if (Mathf.Approximately(denominator, 0.0f))
            {
                return Vector2.zero;
            }
            return new Vector2((b2 * c1 - b1 * c2) / denominator,
                (a1 * c2 - a2 * c1) / denominator);
        }
        #endregion
    }
}
