using UnityEngine;

namespace LyricSpeaker.Motions.Slit
{
    // Reflection camera of one SlitWipe mirror plane (a quad: its normal is its forward axis). Each frame it
    // stands at the main camera's mirror image across the plane, with the main camera's lens and target.
    // Its view is drawn with reflectedShader ("Unlit/SlitReflected {id}") and the font atlas; the plane's
    // material ("Custom/SlitMirror", _ID = id) marks the stencil, so the reflection shows only inside the plane.
    public class SlitMirrorCamera : MonoBehaviour
    {
        public GameObject mainCamera;
        public GameObject mirrorPlane;
        public Shader reflectedShader;
        public int id;
        public Texture fontTexture;

        private Camera _camera;
        private Camera _mainCamera;

        void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        /// <summary>
        /// _mainCamera is looked up only here. If mainCamera is assigned later, the pose still
        /// follows it but the lens settings are never copied.
        /// </summary>
        void Start()
        {
            if (mainCamera != null)
            {
                _mainCamera = mainCamera.GetComponent<Camera>();
            }

            UpdateReflection();
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the reflection uses the main camera's pose after
        /// it has moved this frame.
        /// </summary>
        void LateUpdate()
        {
            UpdateReflection();
        }

        void UpdateReflection()
        {
            if (mainCamera == null || mirrorPlane == null || _camera == null)
            {
                return;
            }

            var plane = mirrorPlane.transform;
            var point = plane.position;
            var normal = plane.forward;

            var main = mainCamera.transform;
            // The position is mirrored relative to the plane's point. Example: plane at the origin
            // with normal (0,0,1) and camera at (0,1,-5) gives (0,1,5).
            var position = Reflect(main.position - point, normal) + point;
            // Forward and up are directions, so they are reflected without the point offset.
            var forward = Reflect(main.forward, normal);
            var up = Reflect(main.up, normal);

            transform.position = position;
            transform.rotation = Quaternion.LookRotation(forward, up);

            if (_mainCamera != null)
            {
                _camera.fieldOfView = _mainCamera.fieldOfView;
                _camera.nearClipPlane = _mainCamera.nearClipPlane;
                _camera.farClipPlane = _mainCamera.farClipPlane;
                _camera.cullingMask = _mainCamera.cullingMask;
                // Both cameras render into the same target texture.
                _camera.targetTexture = _mainCamera.targetTexture;
            }
        }

        // v mirrored across the plane through the origin with the given normal
        static Vector3 Reflect(Vector3 v, Vector3 normal)
        {
            // Expects a unit normal; a quad's transform.forward is one.
            return v - 2f * Vector3.Dot(v, normal) * normal;
        }

        void OnDestroy()
        {
            mainCamera = null;
            mirrorPlane = null;
            fontTexture = null;
            _mainCamera = null;
        }
    }
}
