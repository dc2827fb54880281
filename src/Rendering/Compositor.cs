// Stacks the layers: gives each its Unity layer IDs and blends their render textures into one by priority.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Rendering {
    public enum CompositeMethod {
        Blend,
        Overlay
    }

    public class Compositor : MonoBehaviour {
        // Unity layers from MAX_LAYER_ID to MAX_LAYER_ID + 3 are left to the motions' own cameras (Tough, ShapeRenderer).
        public const int MAX_LAYER_ID = 26;

        // A layer uses ID-2 .. ID+1, so these IDs take Unity layers 8..23 (0..7 are Unity's; 25 is the mirror layer of Sprint).
        static readonly int[] LAYER_IDS = { 10, 14, 18, 22 };

        readonly List<Layer> _layers = new List<Layer>();
        readonly Dictionary<CompositeMethod, Material> _materials = new Dictionary<CompositeMethod, Material>();
        RenderTexture _renderTexture;

        public RenderTexture RenderTexture {
            get { return _renderTexture; }
        }

        void Awake() {
            // One screen-sized texture with a 24-bit depth buffer receives every layer.
            _renderTexture = new RenderTexture(LyricSpeaker.Graphics.Screen.width, LyricSpeaker.Graphics.Screen.height, 24, RenderTextureFormat.ARGB32);
        }

        void Start() {
            // Runs until this object is destroyed.
            StartCoroutine(CompositeEachFrame());
        }

        void OnDestroy() {
            foreach (var material in _materials.Values) {
                Destroy(material);
            }
            Destroy(_renderTexture);
        }

        public T Add<T>(string name, CompositeMethod method = CompositeMethod.Blend, float priority = 0) where T : Layer {
            return (T)Add(typeof(T), name, method, priority);
        }

        public Layer Add(Type type, string name, CompositeMethod method = CompositeMethod.Blend, float priority = 0) {
            if (!typeof(Layer).IsAssignableFrom(type)) {
                throw new ArgumentException(type + " is not a Layer");
            }
            // The ID is taken before the GameObject is made, so with all four IDs in use this
            // throws and nothing is created.
            var id = FreeID();
            var go = new GameObject(name);
            go.layer = id;
            go.transform.SetParent(transform, false);
            var layer = (Layer)go.AddComponent(type);
            Insert(layer, id, method, priority);
            return layer;
        }

        // For a layer made elsewhere (an instantiated prefab).
        public Layer Add(Layer layer, CompositeMethod method = CompositeMethod.Blend, float priority = 0) {
            var id = FreeID();
            layer.transform.SetParent(transform, false);
            Insert(layer, id, method, priority);
            return layer;
        }

        // Frees the layer's IDs; the caller destroys it.
        public void Remove(Layer layer) {
            // Removing a layer that is not held does nothing, so Detach runs at most once.
            if (_layers.Remove(layer)) {
                layer.Detach();
            }
        }

        int FreeID() {
            foreach (var id in LAYER_IDS) {
                // An ID is free when no held layer has it, so at most four layers can be held at
                // once.
                if (!_layers.Exists(l => l.ID == id)) {
                    return id;
                }
            }
            throw new InvalidOperationException("No free layer ID: " + _layers.Count + " layers in use");
        }

        // Lower priority first, so higher priority ends on top; equal priorities keep the order they came in.
        void Insert(Layer layer, int id, CompositeMethod method, float priority) {
            layer.Attach(this, id, method, priority);
            // Inserts before the first layer with a higher priority. E.g. into priorities [0, 1,
            // 1], a new 1 goes last and a new 0.5 goes second.
            var index = _layers.FindIndex(l => l.Priority > priority);
            _layers.Insert(index < 0 ? _layers.Count : index, layer);
        }

        // Runs after the frame's cameras have rendered into the layers' textures.
        IEnumerator CompositeEachFrame() {
            while (true) {
                yield return new WaitForEndOfFrame();
                Composite();
            }
        }

        void Composite() {
            // Clears the composite to transparent, then restores whatever render texture was
            // active.
            var previous = UnityEngine.RenderTexture.active;
            UnityEngine.RenderTexture.active = _renderTexture;
            GL.Clear(true, true, Color.clear);
            UnityEngine.RenderTexture.active = previous;
            foreach (var layer in _layers) {
                // Destroyed, disabled and textureless layers are skipped but keep their ID until
                // removed.
                if (layer == null || !layer.isActiveAndEnabled || layer.RenderTexture == null) {
                    continue;
                }
                var material = MaterialFor(layer.Method);
                // Layers with the same method share one material, so opacity is set again before
                // each blit.
                material.SetFloat("_Opacity", layer.Opacity);
                UnityEngine.Graphics.Blit(layer.RenderTexture, _renderTexture, material);
            }
        }

        Material MaterialFor(CompositeMethod method) {
            Material material;
            if (!_materials.TryGetValue(method, out material)) {
                // Shader name is built from the enum, e.g. "Lyric Speaker/Composite Overlay"; a
                // new CompositeMethod needs a matching shader.
                material = new Material(Shader.Find("Lyric Speaker/Composite " + method));
                _materials.Add(method, material);
            }
            return material;
        }
    }
}
