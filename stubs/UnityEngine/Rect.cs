// Stand-in for UnityEngine's Rect (Unity is not part of this build): a 2D rectangle from its corner (x, y) and size.
using System;
using System.Globalization;

namespace UnityEngine {
    [Serializable]
    public struct Rect : IEquatable<Rect> {
        private float _xMin;
        private float _yMin;
        private float _width;
        private float _height;

        public Rect(float x, float y, float width, float height) {
            _xMin = x;
            _yMin = y;
            _width = width;
            _height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) {
        }

        public Rect(Rect source) : this(source._xMin, source._yMin, source._width, source._height) {
        }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public void Set(float x, float y, float width, float height) {
            _xMin = x;
            _yMin = y;
            _width = width;
            _height = height;
        }

        public float x {
            get => _xMin;
            set => _xMin = value;
        }

        public float y {
            get => _yMin;
            set => _yMin = value;
        }

        public float width {
            get => _width;
            set => _width = value;
        }

        public float height {
            get => _height;
            set => _height = value;
        }

        public Vector2 position {
            get => new Vector2(_xMin, _yMin);
            set {
                _xMin = value.x;
                _yMin = value.y;
            }
        }

        public Vector2 size {
            get => new Vector2(_width, _height);
            set {
                _width = value.x;
                _height = value.y;
            }
        }

        // Moving the centre keeps the size.
        public Vector2 center {
            get => new Vector2(_xMin + _width / 2f, _yMin + _height / 2f);
            set {
                _xMin = value.x - _width / 2f;
                _yMin = value.y - _height / 2f;
            }
        }

        // Setting one edge keeps the opposite edge.
        public float xMin {
            get => _xMin;
            set {
                float oldMax = xMax;
                _xMin = value;
                _width = oldMax - _xMin;
            }
        }

        public float yMin {
            get => _yMin;
            set {
                float oldMax = yMax;
                _yMin = value;
                _height = oldMax - _yMin;
            }
        }

        public float xMax {
            get => _width + _xMin;
            set => _width = value - _xMin;
        }

        public float yMax {
            get => _height + _yMin;
            set => _height = value - _yMin;
        }

        public Vector2 min {
            get => new Vector2(xMin, yMin);
            set {
                xMin = value.x;
                yMin = value.y;
            }
        }

        public Vector2 max {
            get => new Vector2(xMax, yMax);
            set {
                xMax = value.x;
                yMax = value.y;
            }
        }

        public bool Contains(Vector2 point) {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point) => Contains(new Vector2(point.x, point.y));

        public bool Overlaps(Rect other) {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public static bool operator ==(Rect lhs, Rect rhs) {
            return lhs._xMin == rhs._xMin && lhs._yMin == rhs._yMin && lhs._width == rhs._width && lhs._height == rhs._height;
        }

        public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);

        /// <summary>
        /// Equals compares with ==, so in this stub a rect with a NaN coordinate is not equal to
        /// itself and cannot be found again as a dictionary key. In Unity, Rect.Equals compares
        /// each value with float.Equals, which counts NaN as equal to NaN.
        /// </summary>
        public bool Equals(Rect other) => this == other;
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => _xMin.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_yMin.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1);

        public override string ToString() {
            var c = CultureInfo.InvariantCulture;
            return "(x:" + _xMin.ToString("F2", c) + ", y:" + _yMin.ToString("F2", c) + ", width:" + _width.ToString("F2", c) + ", height:" + _height.ToString("F2", c) + ")";
        }
    }
}
