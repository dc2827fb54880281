// Stand-in for UnityEngine's LineRenderer (Unity is not part of this build): points, widths and colours as data; nothing is drawn.
namespace UnityEngine {
    public sealed class LineRenderer : Renderer {
        // Unity's new line: two points, (0,0,0) and (0,0,1).
        private Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        // Points are world positions by default; otherwise they are in the transform's local space.
        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public float widthMultiplier { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        // New points are (0,0,0); extra ones are dropped.
        public int positionCount {
            get { return _positions.Length; }
            set {
                var copy = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(_positions, copy, Mathf.Min(copy.Length, _positions.Length));
                _positions = copy;
            }
        }

        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= _positions.Length) {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index) {
            if (index < 0 || index >= _positions.Length) {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return _positions[index];
        }

        // Sets the first positionCount points (fewer when the array is shorter).
        public void SetPositions(Vector3[] positions) {
            System.Array.Copy(positions, _positions, Mathf.Min(positions.Length, _positions.Length));
        }

        // Copies up to positionCount points into the array and returns how many.
        public int GetPositions(Vector3[] positions) {
            int count = Mathf.Min(positions.Length, _positions.Length);
            System.Array.Copy(_positions, positions, count);
            return count;
        }

        // The box around the points in world space.
        public override Bounds bounds {
            // Only the points count here, unlike Unity, whose bounds also cover the line's width.
            get {
                if (_positions.Length == 0) {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var result = new Bounds(WorldPoint(0), Vector3.zero);
                for (int i = 1; i < _positions.Length; i++) {
                    result.Encapsulate(WorldPoint(i));
                }
                return result;
            }
        }

        private Vector3 WorldPoint(int index) {
            return useWorldSpace ? _positions[index] : transform.TransformPoint(_positions[index]);
        }
    }
}
