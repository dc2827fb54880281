/*
 * Generates ribbon-shaped meshes that follow a path of points, each with a line-strip outline as a
 * child. Build and BuildEnd turn the input points into a dense polyline by sampling cubic Hermite
 * spans in RNS. BuildMesh then extrudes that polyline along +z into a strip of quads, and
 * BuildStroke draws its base edge as a line strip. The static _distance carries accumulated arc
 * length across calls, so texture u coordinates continue from one ribbon to the next. Passing
 * firstRibbon = true to Build is what resets it, so the ribbons of a path must be built in order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.TextRibbon
{
    public static class Ribbon
    {
        /// <summary>
        /// Running arc length written into u by BuildMesh. It is shared by every ribbon built since
        /// the last reset, so each later mesh starts where the previous one's u ended.
        /// </summary>
        private static float _distance = 0;
        /// <summary>
        /// Number of samples RNS takes per span between two control points; the span's own end
        /// point is not sampled here.
        /// </summary>
        private static readonly int SEGMENTS_PER_SPLINE = 10;
        /// <summary>
        /// Extrusion distance along +z that turns the polyline into a strip of quads.
        /// </summary>
        private static readonly float RIBBON_WIDTH = 50;

        public static float Distance
        {
            get { return _distance; }
        }

        public static void Build(GameObject go, List<Vector3> points, Material mainMaterial, Material strokeMaterial, bool firstRibbon)
        {
            // Only the first ribbon of a path restarts u at zero; later calls continue the
            // coordinate from the previous mesh.
            if (firstRibbon)
            {
                _distance = 0;
            }
 
            var filter = go.AddComponent<MeshFilter>();
            // BuildMesh reads and advances _distance, so this must run after the reset above.
            filter.sharedMesh = BuildMesh(BuildSplines(points, firstRibbon));
            go.AddComponent<MeshRenderer>().sharedMaterial = mainMaterial;

            BuildStroke(go, filter.sharedMesh, strokeMaterial);
        }

        /// <summary>
        /// Adds a tail that leaves points[1] heading in the direction from points[0], then bends
        /// down and away to 2000 units below. Only the first two points are read, and _distance is
        /// not reset, so u continues from the previous ribbon.
        /// </summary>
        public static void BuildEnd(GameObject go, List<Vector3> points, Material mainMaterial, Material strokeMaterial)
        {
            var vertices = new List<Vector3>(128);

            var mid = points[1];
            RNS(new Vector3[] {
                mid,
                mid + new Vector3(70, -30),
                mid + new Vector3(-70, -100),
                mid + new Vector3(-200, -200),
                mid + new Vector3(-200, -500),
                mid + new Vector3(-100, -2000),
            }, ref vertices, (mid - points[0]).normalized, Vector3.down);

            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = BuildMesh(vertices);
            go.AddComponent<MeshRenderer>().sharedMaterial = mainMaterial;

            BuildStroke(go, filter.sharedMesh, strokeMaterial);
        }

        /// <summary>
        /// Turns the path into a dense polyline. Points are consumed in pairs starting at index 1:
        /// each pass curves from points[a] to points[a+1], using the incoming direction from
        /// points[a-1] and the outgoing direction to points[a+2]. The list therefore needs an even
        /// count so the last pair finds its outgoing point. Consecutive passes, and the final
        /// point, are joined by a single straight step.
        /// </summary>
        static List<Vector3> BuildSplines(List<Vector3> points, bool firstRibbon)
        {
            var vertices = new List<Vector3>(256 * 8);

            // The first ribbon gets a lead-in that drops from 2000 units above the first point and
            // arrives with its tangent aimed at points[1].
            if (firstRibbon)
            {
                var start = points[0];
                RNS(new Vector3[] {
                    start + new Vector3(300, 2000),
                    start + new Vector3(200, 500),
                    start + new Vector3(200, 200),
                    start + new Vector3(70, 100),
                    start + new Vector3(-70, 30),
                    start,
                }, ref vertices, Vector3.down, (points[1] - points[0]).normalized);
                
                vertices.Add(points[0]);
            }

            for (var a = 1; a < points.Count - 1; a += 2)
            {
                var p0 = points[a];
                var m0 = (points[a] - points[a - 1]).normalized;
                var p1 = points[a + 1];
                var m1 = (points[a + 2] - points[a + 1]).normalized;

                // When p1 lies to the right, one Hermite span suffices. The random 1.5–3 factor
                // lengthens both end tangents, so each connector bows by a different amount.
                if (p0.x < p1.x)
                {
                    RNS(new Vector3[] { p0, p1 }, ref vertices, m0 * UnityEngine.Random.Range(1.5f, 3), m1 * UnityEngine.Random.Range(1.5f, 3));
                }
                else
                {
                    // Otherwise the connector doubles back leftward: it drops below p0 by
                    // leftOffset, wanders across to a point rightOffset above p1, and hooks into
                    // p1 from its left.
                    var temp = new List<Vector3>();

                    var leftOffset = UnityEngine.Random.Range(30, 70);
                    var rightOffset = UnityEngine.Random.Range(30, 70);

                    var left = p0 + new Vector3(0, -leftOffset);
                    var right = p1 + new Vector3(0, rightOffset);

                    // This gives roughly one jittered waypoint per 200 units. A 650-unit gap gives
                    // count 3 and waypoints at 1/3 and 2/3, while a gap under 400 units gives
                    // none.
                    var count = Mathf.FloorToInt(Vector3.Distance(left, right) / 200);

                    temp.Add(p0);
                    temp.Add(p0 + new Vector3(leftOffset, -leftOffset * 0.4f));
                    temp.Add(left);

                    for (var i = 1; i < count; ++i)
                    {
                        // Integer Range excludes its maximum, so each axis moves by -50 to 49.
                        var offset = new Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50));
                        temp.Add(Vector3.Lerp(left, right, (float)i / count) + offset);
                    }

                    temp.Add(right);
                    temp.Add(p1 + new Vector3(-rightOffset * 0.6f, rightOffset * 0.4f));
                    temp.Add(p1);

                    // If the point below p0 sits higher than the next point, it is pulled down to
                    // 70% of the next point's height plus 30% of temp[1]'s. For example, with
                    // temp[1].y = -20 and temp[3].y = -100, temp[2].y becomes -76.
                    var delta = temp[2];
                    if (delta.y > temp[3].y)
                    {
                        delta.y = temp[3].y * 0.7f + temp[1].y * 0.3f;
                        temp[2] = delta;
                    }

                    count = temp.Count;
                    // The same check runs at the other end: if the point above p1 sits lower than
                    // the point before it, it is lifted to a 70/30 blend of that point and the
                    // hook point temp[count-2].
                    delta = temp[count - 3];
                    if (delta.y < temp[count - 4].y)
                    {
                        delta.y = temp[count - 4].y * 0.7f + temp[count - 2].y * 0.3f;
                        temp[count - 3] = delta;
                    }

                    // m0 and m1 are passed at unit length here, so RNS scales them only by the
                    // first and last span lengths.
                    RNS(temp.ToArray(), ref vertices, m0, m1);
                }
            }

            vertices.Add(points[points.Count - 1]);

            return vertices;
        }

        /// <summary>
        /// Samples a cubic Hermite curve through all points into vertices. Interior tangents point
        /// along the normalized difference of the directions to the next and previous points. Every
        /// tangent is multiplied by the length of the span it bounds. Each span adds
        /// SEGMENTS_PER_SPLINE samples at f = 0, 0.1 … 0.9, and the last point is added once at the
        /// end. So n points yield 10(n-1)+1 vertices, for example 51 for six points.
        /// </summary>
        static void RNS(Vector3[] points, ref List<Vector3> vertices, Vector3 startVector, Vector3 endVector)
        {
            var lastIndex = points.Length - 1;

            var distances = new float[lastIndex];
            for (var i = 0; i < lastIndex; i++)
            {
                distances[i] = Vector3.Distance(points[i], points[i + 1]);
            }

            var normalTangents = new List<Vector3>(points.Length);
            normalTangents.Add(startVector);

            for (var i = 1; i < lastIndex; i++)
            {
                var pt1 = (points[i - 1] - points[i]).normalized;
                var pt2 = (points[i + 1] - points[i]).normalized;

                normalTangents.Add((pt2 - pt1).normalized);
            }

            normalTangents.Add(endVector);

            for (var i = 0; i < lastIndex; i++)
            {
                var p0 = points[i];
                var m0 = normalTangents[i] * distances[i];
                var p1 = points[i + 1];
                var m1 = normalTangents[i + 1] * distances[i];

                for (int j = 0; j < SEGMENTS_PER_SPLINE; j++)
                {
                    var f = (float)j / SEGMENTS_PER_SPLINE;
                    var f2 = f * f;
                    var f3 = f2 * f;
                    // Hermite basis weights for p0, m0, p1 and m1 respectively.
                    var num = 2f * f3 - 3f * f2 + 1f;
                    var num2 = f3 - 2f * f2 + f;
                    var num3 = -2f * f3 + 3f * f2;
                    var num4 = f3 - f2;

                    var pt = p0 * num + m0 * num2 + p1 * num3 + m1 * num4;
                    vertices.Add(pt);
                }
            }

            vertices.Add(points[lastIndex]);
        }

        /// <summary>
        /// Extrudes the polyline: each point gives a vertex on the path and a twin RIBBON_WIDTH
        /// further along z. Both vertices get u equal to the running arc length and v equal to
        /// zero. _distance is advanced by the polyline's total length.
        /// </summary>
        static Mesh BuildMesh(List<Vector3> points)
        {
            var vertices = new List<Vector3>(points.Count * 2);
            var indices = new List<int>((points.Count - 1) * 6);
            var uvs = new List<Vector2>(points.Count * 2);

            var uv = new Vector2(_distance, 0);
            uvs.Add(uv);
            uvs.Add(uv);

            for (var i = 0; i < points.Count; i++)
            {
                var p = points[i];

                vertices.Add(p);

                if (i > 0)
                {
					_distance += Vector3.Distance(points[i - 1], p);

					uv = new Vector2(_distance, 0);
                    uvs.Add(uv);
                    uvs.Add(uv);
                }

                p.z += RIBBON_WIDTH;
                vertices.Add(p);

                // From the second point on, the last four vertices are previous, previous+z,
                // current and current+z; the two triangles cover that quad.
                var index = vertices.Count;
                if (index >= 4)
                {
                    indices.Add(index - 4);
                    indices.Add(index - 3);
                    indices.Add(index - 1);
                    indices.Add(index - 4);
                    indices.Add(index - 1);
                    indices.Add(index - 2);
                }
            }

            var mesh = new Mesh();

            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            return mesh;
        }

        /// <summary>
        /// Outlines the ribbon with a child line strip through the even-indexed vertices, which are
        /// the path points rather than their z-offset twins. Sharing the ribbon's uv lets the
        /// stroke material use the same arc-length coordinate.
        /// </summary>
        static void BuildStroke(GameObject ribbon, Mesh ribbonMesh, Material strokeMaterial)
        {
            var go = new GameObject("Stroke");
            // The child copies the ribbon's layer, so layer-based camera culling treats both
            // alike.
            go.layer = ribbon.layer;

            go.transform.SetParent(ribbon.transform, false);

            var vertexCount = ribbonMesh.vertices.Length;

            var verts = ribbonMesh.vertices;
            var uvs = ribbonMesh.uv;
            var indices = new List<int>(vertexCount / 2);

            for (var i = 0; i < vertexCount; i += 2)
            {
                indices.Add(i);
            }

            var outlineMesh = new Mesh();
            outlineMesh.vertices = verts;
            outlineMesh.uv = uvs;
            outlineMesh.SetIndices(indices.ToArray(), MeshTopology.LineStrip, 0);
            outlineMesh.RecalculateBounds();

            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = outlineMesh;

            go.AddComponent<MeshRenderer>().sharedMaterial = strokeMaterial;
        }
    }
}
