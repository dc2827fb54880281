// Stand-in for UnityEngine's Mesh (Unity is not part of this build): vertex and index data kept as data, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum MeshTopology {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class Mesh : Object {
        private class SubMesh {
            public int[] Indices;
            public MeshTopology Topology;
        }

        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Color[] _colors = new Color[0];
        private Vector2[][] _uvs = new Vector2[8][];
        private List<SubMesh> _subMeshes = new List<SubMesh>();
        private Bounds _bounds;

        // Set by MeshFilter.mesh on the copy it made, so that it is not copied again.
        internal object InstanceOwner;

        public Mesh() {
            _subMeshes.Add(new SubMesh { Indices = new int[0], Topology = MeshTopology.Triangles });
        }

        public int vertexCount {
            get { return _vertices.Length; }
        }

        public int subMeshCount {
            get { return _subMeshes.Count; }
        }

        public Bounds bounds {
            get { return _bounds; }
            set { _bounds = value; }
        }

        // Arrays are copied in and out, as in Unity.
        public Vector3[] vertices {
            get { return (Vector3[])_vertices.Clone(); }
            set { SetVertexArray(value == null ? new Vector3[0] : (Vector3[])value.Clone()); }
        }

        public Vector3[] normals {
            get { return (Vector3[])_normals.Clone(); }
            set { SetAttribute(ref _normals, value, "normals"); }
        }

        public Color[] colors {
            get { return (Color[])_colors.Clone(); }
            set { SetAttribute(ref _colors, value, "colors"); }
        }

        public Vector2[] uv {
            get { return GetUVChannel(0); }
            set { SetUVChannel(0, value); }
        }

        // All triangle-topology indices, submesh after submesh.
        public int[] triangles {
            get {
                var all = new List<int>();
                foreach (var sub in _subMeshes) {
                    if (sub.Topology == MeshTopology.Triangles) {
                        all.AddRange(sub.Indices);
                    }
                }
                return all.ToArray();
            }
            set {
                var indices = value == null ? new int[0] : (int[])value.Clone();
                if (!CheckIndices(indices, MeshTopology.Triangles, "triangles")) {
                    return;
                }
                _subMeshes.Clear();
                _subMeshes.Add(new SubMesh { Indices = indices, Topology = MeshTopology.Triangles });
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) {
            SetVertexArray(inVertices == null ? new Vector3[0] : inVertices.ToArray());
        }

        public void SetColors(List<Color> inColors) {
            SetAttribute(ref _colors, inColors == null ? null : inColors.ToArray(), "colors");
        }

        // Fill the lists with copies of the data, as Unity does.
        public void GetVertices(List<Vector3> vertices) {
            vertices.Clear();
            vertices.AddRange(_vertices);
        }

        public void GetColors(List<Color> colors) {
            colors.Clear();
            colors.AddRange(_colors);
        }

        public void SetUVs(int channel, List<Vector2> uvs) {
            SetUVChannel(channel, uvs == null ? null : uvs.ToArray());
        }

        public void SetTriangles(List<int> inTriangles, int submesh) {
            SetIndices(inTriangles == null ? new int[0] : inTriangles.ToArray(), MeshTopology.Triangles, submesh);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
            SetIndices(indices, topology, submesh, true);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) {
            if (submesh < 0) {
                Debug.LogError("Failed setting indices. Submesh index is out of bounds.");
                return;
            }
            var copy = indices == null ? new int[0] : (int[])indices.Clone();
            if (!CheckIndices(copy, topology, "indices")) {
                return;
            }
            // A submesh index past the end adds empty triangle submeshes up to it, so setting
            // submesh 2 on a one-submesh mesh leaves subMeshCount at 3; Unity instead logs an
            // out-of-bounds error unless subMeshCount was raised first.
            while (_subMeshes.Count <= submesh) {
                _subMeshes.Add(new SubMesh { Indices = new int[0], Topology = MeshTopology.Triangles });
            }
            _subMeshes[submesh] = new SubMesh { Indices = copy, Topology = topology };
            if (calculateBounds) {
                RecalculateBounds();
            }
        }

        public int[] GetIndices(int submesh) {
            if (submesh < 0 || submesh >= _subMeshes.Count) {
                Debug.LogError("Failed getting indices. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])_subMeshes[submesh].Indices.Clone();
        }

        // Clears vertex data and indices (Unity keeps the vertex layout, which has no meaning here).
        public void Clear() {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored, so both values clear the same data; in Unity, false also
        /// resets the vertex attribute layout to its default.
        /// </summary>
        public void Clear(bool keepVertexLayout) {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _colors = new Color[0];
            _uvs = new Vector2[8][];
            _subMeshes.Clear();
            _subMeshes.Add(new SubMesh { Indices = new int[0], Topology = MeshTopology.Triangles });
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds() {
            if (_vertices.Length == 0) {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            for (int i = 1; i < _vertices.Length; i++) {
                min = Vector3.Min(min, _vertices[i]);
                max = Vector3.Max(max, _vertices[i]);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            _bounds = b;
        }

        // Each vertex gets the normalised sum of the (area-weighted) normals of the faces that use it.
        // Unity's faces are clockwise seen from the front, so the face normal is Cross(b - a, c - a).
        public void RecalculateNormals() {
            var sums = new Vector3[_vertices.Length];
            foreach (var sub in _subMeshes) {
                var ind = sub.Indices;
                if (sub.Topology == MeshTopology.Triangles) {
                    for (int i = 0; i + 2 < ind.Length; i += 3) {
                        AddFace(sums, ind[i], ind[i + 1], ind[i + 2]);
                    }
                } else if (sub.Topology == MeshTopology.Quads) {
                    for (int i = 0; i + 3 < ind.Length; i += 4) {
                        AddFace(sums, ind[i], ind[i + 1], ind[i + 2]);
                        AddFace(sums, ind[i], ind[i + 2], ind[i + 3]);
                    }
                }
            }
            for (int i = 0; i < sums.Length; i++) {
                sums[i] = sums[i].normalized;
            }
            _normals = sums;
        }

        /// <summary>
        /// Empty here; in Unity it marks the mesh as often updated, so its GPU buffers are set up
        /// for frequent changes.
        /// </summary>
        public void MarkDynamic() {
        }

        // Unity may reorder data for the GPU; the data here stays as it is.
        public void Optimize() {
        }

        // Unity reorders the indices for the GPU's cache, the vertices stay; here the indices stay too.
        public void OptimizeIndexBuffers() {
        }

        // The copy MeshFilter.mesh makes (Unity names it "<name> Instance").
        internal Mesh Copy() {
            var copy = new Mesh();
            copy.name = name + " Instance";
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._normals = (Vector3[])_normals.Clone();
            copy._colors = (Color[])_colors.Clone();
            copy._uvs = new Vector2[8][];
            for (int i = 0; i < _uvs.Length; i++) {
                copy._uvs[i] = _uvs[i] == null ? null : (Vector2[])_uvs[i].Clone();
            }
            copy._subMeshes = new List<SubMesh>();
            foreach (var sub in _subMeshes) {
                copy._subMeshes.Add(new SubMesh { Indices = (int[])sub.Indices.Clone(), Topology = sub.Topology });
            }
            copy._bounds = _bounds;
            return copy;
        }

        private void AddFace(Vector3[] sums, int a, int b, int c) {
            var n = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
            sums[a] += n;
            sums[b] += n;
            sums[c] += n;
        }

        private Vector2[] GetUVChannel(int channel) {
            var data = _uvs[channel];
            return data == null ? new Vector2[0] : (Vector2[])data.Clone();
        }

        private void SetUVChannel(int channel, Vector2[] value) {
            if (channel < 0 || channel >= _uvs.Length) {
                Debug.LogError("The uv index is invalid. Must be in the range 0 to 7.");
                return;
            }
            var data = _uvs[channel] ?? new Vector2[0];
            SetAttribute(ref data, value, "uv");
            _uvs[channel] = data.Length == 0 ? null : data;
        }

        // Unity rejects a vertex array smaller than the indices need; a new vertex count resizes the other attributes.
        private void SetVertexArray(Vector3[] value) {
            int needed = 0;
            foreach (var sub in _subMeshes) {
                foreach (var i in sub.Indices) {
                    needed = Math.Max(needed, i + 1);
                }
            }
            if (value.Length < needed) {
                Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                return;
            }
            if (value.Length != _vertices.Length) {
                Resize(ref _normals, value.Length);
                Resize(ref _colors, value.Length);
                for (int c = 0; c < _uvs.Length; c++) {
                    if (_uvs[c] != null) {
                        Resize(ref _uvs[c], value.Length);
                    }
                }
            }
            _vertices = value;
        }

        private static void Resize<T>(ref T[] data, int length) {
            if (data.Length > 0) {
                Array.Resize(ref data, length);
            }
        }

        // A per-vertex attribute must match the vertex count (or be empty), else Unity logs an error and ignores it.
        private void SetAttribute<T>(ref T[] field, T[] value, string what) {
            if (value == null || value.Length == 0) {
                field = new T[0];
                return;
            }
            if (value.Length != _vertices.Length) {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            field = (T[])value.Clone();
        }

        private bool CheckIndices(int[] indices, MeshTopology topology, string what) {
            int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % per != 0) {
                Debug.LogError("Failed setting " + what + ". The number of supplied indices must be a multiple of " + per + ".");
                return false;
            }
            foreach (var i in indices) {
                if (i < 0 || i >= _vertices.Length) {
                    Debug.LogError("Failed setting " + what + ". Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + _vertices.Length);
                    return false;
                }
            }
            return true;
        }
    }
}
