// Stand-in for LibTessDotNet (not served by any registry here): fills contours by a winding rule and triangulates them with Clipper2.
using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace LibTessDotNet {
    public enum WindingRule {
        EvenOdd,
        NonZero,
        Positive,
        Negative,
        AbsGeqTwo
    }

    public enum ElementType {
        Polygons,
        ConnectedPolygons,
        BoundaryContours
    }

    public enum ContourOrientation {
        Original,
        Clockwise,
        CounterClockwise
    }

    public struct Vec3 {
        public float X, Y, Z;

        public override string ToString() {
            return string.Format("{0}, {1}, {2}", X, Y, Z);
        }
    }

    public struct ContourVertex {
        public Vec3 Position;
        public object Data;
    }

    public class Tess {
        // Decimal places kept by Clipper's integer grid.
        private const int Precision = 5;

        private PathsD _contours = new PathsD();

        public ContourVertex[] Vertices { get; private set; }
        public int VertexCount { get; private set; }
        public int[] Elements { get; private set; }
        public int ElementCount { get; private set; }

        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation = ContourOrientation.Original) {
            var path = new PathD(vertices.Length);
            foreach (var v in vertices) {
                path.Add(new PointD(v.Position.X, v.Position.Y));
            }
            // Counter-clockwise (positive area, y up) counts +1 for the winding rules.
            double area = Clipper.Area(path);
            if ((forceOrientation == ContourOrientation.CounterClockwise && area < 0)
                || (forceOrientation == ContourOrientation.Clockwise && area > 0)) {
                path.Reverse();
            }
            _contours.Add(path);
        }

        // Only triangles are made (ElementType.Polygons with polySize 3); the contours added so far are used up.
        public void Tessellate(WindingRule windingRule = WindingRule.EvenOdd, ElementType elementType = ElementType.Polygons, int polySize = 3) {
            if (elementType != ElementType.Polygons || polySize != 3) {
                throw new NotSupportedException("Only triangles (ElementType.Polygons, polySize 3) are made");
            }
            var contours = _contours;
            _contours = new PathsD();

            // Clipper's triangulation loops for ever (or throws) on some shapes once its integer grid nears 1e8 (a
            // triangle 3000 wide at 5 places): large shapes get fewer decimal places, keeping the grid within 1e6.
            int places = Precision;
            double extent = 0;
            foreach (var c in contours) foreach (var p in c) extent = Math.Max(extent, Math.Max(Math.Abs(p.x), Math.Abs(p.y)));
            while (places > 0 && extent * Math.Pow(10, places) > 1e6) places--;
            var filled = Clipper.BooleanOp(ClipType.Union, contours, null, ToFillRule(windingRule), places);
            PathsD triangles = null;
            if (filled.Count > 0 && Clipper.Triangulate(filled, places, out triangles, true) != TriangulateResult.success) {
                triangles = null;
            }

            var vertices = new List<ContourVertex>();
            var elements = new List<int>();
            var indexOf = new Dictionary<PointD, int>();
            if (triangles != null) {
                foreach (var tri in triangles) {
                    if (tri.Count != 3) {
                        continue;
                    }
                    foreach (var p in tri) {
                        int index;
                        if (!indexOf.TryGetValue(p, out index)) {
                            index = vertices.Count;
                            indexOf.Add(p, index);
                            vertices.Add(new ContourVertex { Position = new Vec3 { X = (float)p.x, Y = (float)p.y, Z = 0f } });
                        }
                        elements.Add(index);
                    }
                }
            }
            Vertices = vertices.ToArray();
            VertexCount = Vertices.Length;
            Elements = elements.ToArray();
            ElementCount = Elements.Length / 3;
        }

        private static FillRule ToFillRule(WindingRule rule) {
            switch (rule) {
                case WindingRule.EvenOdd:
                    return FillRule.EvenOdd;
                case WindingRule.Positive:
                    return FillRule.Positive;
                case WindingRule.Negative:
                    return FillRule.Negative;
                default:
                    // NonZero; Clipper has no |winding| >= 2 rule, so AbsGeqTwo fills as NonZero.
                    return FillRule.NonZero;
            }
        }
    }
}
