/*
 * Provides the base for Spark lyric motions: a MonoBehaviour holding lyric data, layer, camera and
 * font for subclasses, with virtual line, word and beat hooks that do nothing here. Its helpers
 * create child objects on the motion's layer under its own transform, and Cleanup schedules the
 * motion's own destruction.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class BaseMotion : MonoBehaviour
    {
        public float T = 18;
        public float H = 80;

        public Core.LyricData LyricData { get; set; }

        public int Layer { get; set; }

        public Camera DefaultCamera { get; set; }

        public Text.SDFFontSubsetAtlas Font { get; set; }

        /// <summary>
        /// Width is derived from a fixed height of 1080: an aspect of 16/9 gives 1920.
        /// DefaultCamera must be set before this is read.
        /// </summary>
        public float DefaultScreenWidth => DefaultCamera.aspect * 1080;
        public float DefaultScreenHeight => 1080;

        public virtual void Init() { }

        public virtual void OnLineStart(Core.LyricElement el) { }

        public virtual void OnWordStart(Core.LyricElement el) { }

        public virtual void OnLineEnd(Core.LyricElement el) { }

        public virtual void OnBeat(Core.BeatInfo beatInfo) { }

        /// <summary>
        /// Only lengthens the wait when there is no next motion; subclasses may change it.
        /// </summary>
        protected float _overflow = 0.5f;

        public virtual void Cleanup(MotionInfo nextMotionInfo)
        {
            // Example: with no next motion the delay is 0.7 + 0.5 = 1.2 s; a next motion with Pre
            // 0.2 gives 0.5 s.
            var a = nextMotionInfo == null ? 0.7f + _overflow : 0.7f - nextMotionInfo.Pre;
            // Destroying the game object also removes every child that was parented through
            // SetParent.
            LeanTween.delayedCall(gameObject, a, () => { Destroy(gameObject); });
        }

        /// <summary>
        /// Set name and other info and parent **act like Unity.GameObject.Instantiate**
        /// </summary>
        protected GameObject SetParent(GameObject go, Transform parent = null)
        {
            go.layer = Layer;
            // Passing false keeps the local position, rotation and scale as they are rather than
            // the world pose; the parent defaults to this motion's transform.
            go.transform.SetParent(parent ?? transform, false);
            return go;
        }

        /// <summary>
        /// Crate a new game object, default to be transform's child
        /// </summary>
        protected GameObject NewGameObject(string goName = "GameObject")
        {
            return SetParent(new GameObject(goName));
        }

        /// <summary>
        /// <param name="goName">Use as GameObject's name</param>
        /// <param name="material">If null, "Lyric Speaker/Color" will be used</param>
        /// </summary>
        protected Graphics.ShapeMesh NewShapeMesh(string goName = "ShapeMesh", Material material = null)
        {
            if (material == null)
                material = new Material(Shader.Find("Lyric Speaker/Color"));
            var shapeMesh = Graphics.ShapeMesh.Create(material);
            shapeMesh.gameObject.name = goName;
            SetParent(shapeMesh.gameObject);
            return shapeMesh;
        }

        public string TypeName
        {
            get { return GetType().Name; }
        }
    }
}
