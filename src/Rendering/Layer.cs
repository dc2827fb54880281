// One layer of the picture: its own Unity layer ID, camera and render texture, composited by Compositor.
using System.Collections;
using RSG;
using UnityEngine;

namespace LyricSpeaker.Rendering {
    /// <summary>
    /// Compositor.Add calls Attach, and the caller's Init runs after it; from then on the camera
    /// renders only objects on this layer's Unity layer into its own transparent render texture.
    /// </summary>
    public class Layer : MonoBehaviour {
        // The camera sits where 1 unit = 1 px of the 1920x1080 output on the z = 0 plane.
        const float DEFAULT_FIELD_OF_VIEW = 60f;

        protected Camera _camera;
        /// <summary>
        /// This is 0 until Attach assigns it, so objects created before Attach sit on Unity layer
        /// 0.
        /// </summary>
        protected int _id;

        Compositor _compositor;
        RenderTexture _renderTexture;

        public Camera Camera {
            get { return _camera; }
        }

        // The Unity layer this layer's objects are on; ID-2, ID-1 and ID+1 are kept free for its extra cameras.
        public int ID {
            get { return _id; }
        }

        public RenderTexture RenderTexture {
            get { return _renderTexture; }
        }

        public CompositeMethod Method { get; private set; }

        public float Priority { get; private set; }

        // Multiplies the layer when composited; FadeOut brings it to 0.
        public float Opacity { get; private set; } = 1f;

        /// <summary>
        /// The camera is created here only when Attach has not already made one.
        /// </summary>
        public virtual void Init() {
            if (_camera == null) {
                CreateCamera();
            }
        }

        /// <summary>
        /// The new object gets this layer's ID so only this layer's camera draws it, and false
        /// keeps its local transform as given.
        /// </summary>
        public GameObject NewGameObject(string name) {
            var go = new GameObject(name);
            go.layer = _id;
            go.transform.SetParent(transform, false);
            return go;
        }

        /// <summary>
        /// When the duration is zero or less, or the layer is inactive and cannot run a coroutine,
        /// opacity drops at once and the promise resolves immediately.
        /// </summary>
        public IPromise FadeOut(float duration) {
            var promise = new Promise();
            if (duration <= 0f || !isActiveAndEnabled) {
                Opacity = 0f;
                promise.Resolve();
            } else {
                StartCoroutine(Fade(duration, promise));
            }
            return promise;
        }

        public virtual void OnDestroy() {
            if (_compositor != null) {
                _compositor.Remove(this);
            }
            if (_renderTexture != null) {
                Destroy(_renderTexture);
                _renderTexture = null;
            }
        }

        // Called by Compositor.Add before the caller's Init, so that subclasses may use the camera before base.Init().
        internal void Attach(Compositor compositor, int id, CompositeMethod method, float priority) {
            _compositor = compositor;
            _id = id;
            Method = method;
            Priority = priority;
            // Children that already exist are moved to the new ID as well, because SetLayer walks
            // the whole hierarchy.
            SetLayer(transform, id);
            if (_camera == null) {
                CreateCamera();
            } else {
                // An existing camera is kept and only pointed at the new ID.
                _camera.cullingMask = 1 << id;
            }
        }

        internal void Detach() {
            _compositor = null;
        }

        void CreateCamera() {
            var go = new GameObject("Camera");
            go.layer = _id;
            go.transform.SetParent(transform, false);
            // Distance is half the screen height divided by tan(30°); for a height of 1080 that is
            // 540 / 0.577, about 935, so the z = 0 plane spans exactly the output height.
            var distance = LyricSpeaker.Graphics.Screen.height * 0.5f / Mathf.Tan(DEFAULT_FIELD_OF_VIEW * 0.5f * Mathf.Deg2Rad);
            go.transform.localPosition = new Vector3(0f, 0f, -distance);

            _renderTexture = new RenderTexture(LyricSpeaker.Graphics.Screen.width, LyricSpeaker.Graphics.Screen.height, 24, RenderTextureFormat.ARGB32);

            _camera = go.AddComponent<Camera>();
            _camera.clearFlags = CameraClearFlags.SolidColor;
            // A clear background leaves transparent pixels where nothing is drawn, so the
            // Compositor can blend layers over one another.
            _camera.backgroundColor = Color.clear;
            _camera.cullingMask = 1 << _id;
            _camera.fieldOfView = DEFAULT_FIELD_OF_VIEW;
            _camera.nearClipPlane = 1f;
            // Objects are visible up to one distance behind the z = 0 plane.
            _camera.farClipPlane = distance * 2f;
            _camera.targetTexture = _renderTexture;
        }

        /// <summary>
        /// Opacity fades linearly from its current value on unscaled time, so time scaling does not
        /// slow it; for example from 1 over 2 s it is 0.75 after 0.5 s, and it is set exactly to 0
        /// before the promise resolves.
        /// </summary>
        IEnumerator Fade(float duration, Promise promise) {
            var start = Time.unscaledTime;
            var from = Opacity;
            while (Time.unscaledTime - start < duration) {
                Opacity = Mathf.Lerp(from, 0f, (Time.unscaledTime - start) / duration);
                yield return null;
            }
            Opacity = 0f;
            promise.Resolve();
        }

        static void SetLayer(Transform t, int id) {
            t.gameObject.layer = id;
            foreach (Transform child in t) {
                SetLayer(child, id);
            }
        }
    }
}
