// Stand-in for UnityEngine's Camera (Unity is not part of this build): settings and projection maths; nothing is rendered (no OnRenderImage).
namespace UnityEngine {
    public enum CameraClearFlags {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [System.Flags]
    public enum DepthTextureMode {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public enum TransparencySortMode {
        Default,
        Perspective,
        Orthographic,
        CustomAxis
    }

    public sealed class Camera : Behaviour {
        private bool _aspectSet;
        private float _aspect;

        // Unity's defaults for a camera added by script.
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public RenderTexture targetTexture { get; set; }

        public bool useOcclusionCulling { get; set; } = true;

        public TransparencySortMode transparencySortMode { get; set; }

        public bool allowHDR { get; set; } = true;

        public DepthTextureMode depthTextureMode { get; set; }

        // Normalised viewport rectangle on the target.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // The enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main {
            get {
                var cameras = FindObjectsOfType<Camera>();
                foreach (var camera in cameras) {
                    if (camera.gameObject.tag == "MainCamera") {
                        return camera;
                    }
                }
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        // The target texture, else the screen.
        public Rect pixelRect {
            get {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                var r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin);
                float x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        public int pixelWidth {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight {
            get { return (int)pixelRect.height; }
        }

        // Width over height of the pixel rectangle until set; ResetAspect goes back to that.
        public float aspect {
            get {
                if (_aspectSet) {
                    return _aspect;
                }
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set {
                _aspect = value;
                _aspectSet = true;
            }
        }

        public void ResetAspect() {
            _aspectSet = false;
        }

        // OpenGL-style projection, as Unity reports it.
        public Matrix4x4 projectionMatrix {
            get {
                if (orthographic) {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        // View space is right-handed (the camera looks down -Z), so Z is flipped; the transform's scale is ignored.
        public Matrix4x4 worldToCameraMatrix {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Matrix4x4 cameraToWorldMatrix {
            get { return worldToCameraMatrix.inverse; }
        }

        public void Render() {
        }

        // x, y in 0..1 across the view; z is the distance in world units in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            var view = worldToCameraMatrix.MultiplyPoint(position);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            return new Vector3(clip.x / clip.w * 0.5f + 0.5f, clip.y / clip.w * 0.5f + 0.5f, -view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            float halfHeight = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            var view = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, -position.z);
            return cameraToWorldMatrix.MultiplyPoint(view);
        }

        // Screen points are pixels of the target (the Screen without a target texture).
        public Vector3 WorldToScreenPoint(Vector3 position) {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            var r = pixelRect;
            float x = r.width > 0f ? (position.x - r.x) / r.width : 0f;
            float y = r.height > 0f ? (position.y - r.y) / r.height : 0f;
            return ViewportToWorldPoint(new Vector3(x, y, position.z));
        }
    }
}
