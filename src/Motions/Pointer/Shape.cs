/*
 * Base for the motion's mesh-drawn shapes. Create builds a GameObject under a parent, with a
 * MeshRenderer using the given material and a MeshFilter bound to a fresh ShapeMeshBuilder's mesh.
 * The Draw methods rebuild that mesh in place and return the shape for chaining. OnDestroy cancels
 * the shape's tweens and destroys its material and mesh. Switch does nothing here; subclasses
 * override it to animate.
 */
using LyricSpeaker.Graphics;
using UnityEngine;
using LineJoins = LyricSpeaker.Graphics.ShapeMeshBuilder.LineJoins;

namespace LyricSpeaker.Motions.Pointer
{
    public class Shape : MonoBehaviour
    {
        public static readonly Color WHITE = Color.white;
        public static readonly Color LIGHT_GRAY = new Color(0.55f, 0.55f, 0.55f, 1f);
        public static readonly Color DARK_GRAY = new Color(0.23f, 0.23f, 0.23f, 1f);

        protected const LineJoins LINE_JOIN = LineJoins.Miter;
        protected Material material;
        protected ShapeMeshBuilder builder;

        public Color Color
        {
            // Reads and writes the material's _Color property; with no material, it reads as
            // transparent and ignores writes.
            get { return material != null ? material.GetColor("_Color") : Color.clear; }
            set
            {
                if (material != null)
                {
                    material.SetColor("_Color", value);
                }
            }
        }

        public virtual void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            if (material != null)
            {
                Destroy(material);
                material = null;
            }

            if (builder.Mesh != null)
            {
                Destroy(builder.Mesh);
            }

            builder = null;
        }

        public static T Create<T>(Transform parent, Material material)
            where T : Shape
        {
            GameObject go = new GameObject();
            go.transform.SetParent(parent, false);
            go.layer = parent.gameObject.layer;

            var instance = go.AddComponent<T>();
            instance.material = material;
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The renderer uses the same material object that the Color property edits, so colour
            // changes show immediately.
            renderer.sharedMaterial = instance.material;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            instance.builder = new ShapeMeshBuilder();
            // The filter holds the builder's mesh, so later Draw calls become visible without
            // reassigning it.
            go.AddComponent<MeshFilter>().sharedMesh = instance.builder.Mesh;
            return instance;
        }

        public static Shape Create(Transform parent, Material material)
        {
            return Create<Shape>(parent, material);
        }

        public static Shape CreateMask(Transform parent, int maskId)
        {
            var material = MaterialLibrary.CreateMask(maskId);
            return Shape.Create(parent, material);
        }

        public Shape DrawRect(float x, float y, float width, float height, float lineWidth = 2f, bool filled = false)
        {
            builder.Clear();
            builder.LineJoin = LineJoins.Miter;
            builder.Filled = filled;
            if (!filled)
            {
                // Line width applies only to outlines; filled rectangles ignore it.
                builder.LineWidth = lineWidth;
            }
            builder.Rectangle(x, y, width, height);
            builder.Update();
            return this;
        }

        public Shape DrawCircle(float x, float y, float r)
        {
            builder.Clear();
            builder.LineJoin = LineJoins.Miter;
            builder.Filled = true;
            builder.Circle(x, y, r);
            builder.Update();
            return this;
        }

        public Shape SetName(string name)
        {
            this.name = name;
            return this;
        }

        /// <summary>
        /// The base version is a no-op, so callers may switch any Shape.
        /// </summary>
        public virtual Shape Switch(float duration = 0.4f)
        {
            return this;
        }
    }
}
