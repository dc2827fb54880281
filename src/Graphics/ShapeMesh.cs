/*
 * Unity component that shows a shape built by a ShapeMeshBuilder. The builder owns the Mesh, the
 * MeshFilter points at that Mesh, and the MeshRenderer draws it with the material given to Create.
 * Path calls and style properties pass straight through to the builder, while Color and Mask
 * change the material itself. Builder.Update is called in every LateUpdate, after all Update calls
 * of the frame, and UpdateShape calls it on demand. OnDestroy destroys both the mesh and the
 * material, so a material passed to Create belongs to this shape from then on.
 */
using UnityEngine;
using LibTessDotNet;

namespace LyricSpeaker.Graphics
{
    public class ShapeMesh : MonoBehaviour
    {
        protected ShapeMeshBuilder Builder;
        protected Material Material;

        public static ShapeMesh Create(Material material)
        {
            var go = new GameObject("ShapeMesh");
            // AddComponent runs Awake at once on this new active object, so Builder already exists
            // when its Mesh is handed to the MeshFilter below.
            var mesh = go.AddComponent<ShapeMesh>();
            var mr = go.AddComponent<MeshRenderer>();
            // The material object is shared rather than copied, so Color and Mask changes reach
            // every renderer that uses it.
            mr.sharedMaterial = material;
            mesh.Material = material;

            var mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh.Builder.Mesh;

            return mesh;
        }

        /// <summary>
        /// Returns the exact material given to Create, which is the one OnDestroy destroys.
        /// </summary>
        public Material SharedMaterial {
            get {
                return this.Material;
            }
        }

        public Color Color
        {
            get
            {
                // Reads and writes the material's main color, so every shape sharing this material
                // changes together.
                return this.Material.color;
            }
            set
            {
                this.Material.color = value;
            }
        }

        public int Mask
        {
            get
            {
                // Stencil reference from the material; setting 0 turns the stencil test off
                // through SetMask.
                return this.Material.GetMask();
            }
            set
            {
                this.Material.SetMask(value);
            }
        }

        public bool Filled
        {
            get
            {
                // This property and the style properties after it keep no state here; they read
                // and write the builder.
                return this.Builder.Filled;
            }
            set
            {
                this.Builder.Filled = value;
            }
        }

        public float LineWidth
        {
            get
            {
                return this.Builder.LineWidth;
            }
            set
            {
                this.Builder.LineWidth = value;
            }
        }

        public WindingRule Winding
        {
            get
            {
                return this.Builder.WindingMode;
            }
            set
            {
                this.Builder.WindingMode = value;
            }
        }

        public int CircleResolution
        {
            get
            {
                return this.Builder.CircleResolution;
            }
            set
            {
                this.Builder.CircleResolution = value;
            }
        }

        public int CurveResolution
        {
            get
            {
                return this.Builder.CurveResolution;
            }
            set
            {
                this.Builder.CurveResolution = value;
            }
        }

        public ShapeMeshBuilder.LineJoins LineJoin
        {
            get
            {
                return this.Builder.LineJoin;
            }
            set
            {
                this.Builder.LineJoin = value;
            }
        }

        public ShapeMeshBuilder.LineCaps LineCap
        {
            get
            {
                return this.Builder.LineCap;
            }
            set
            {
                this.Builder.LineCap = value;
            }
        }

        public float[] LineDash
        {
            get
            {
                return this.Builder.LineDash;
            }
            set
            {
                this.Builder.LineDash = value;
            }
        }

        void Awake() 
        {
            // Builder exists only after Awake, so the pass-through members need an object whose
            // Awake has run.
            this.Builder = new ShapeMeshBuilder();
        }

        public void NewSubPath() 
        {
            Builder.NewSubPath();
        }

        public void Clear() 
        {
            Builder.Clear();
        }

        public void LineTo(float x, float y) 
        {
            Builder.LineTo(x, y);
        }

        public void MoveTo(float x, float y) 
        {
            Builder.MoveTo(x, y);
        }

        public void CurveTo(float x, float y) 
        {
            Builder.CurveTo(x, y);
        }

        public void BezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) 
        {
            Builder.BezierTo(cx1, cy1, cx2, cy2, x, y);
        }

        public void QuadBezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) 
        {
            Builder.QuadBezierTo(cx1, cy1, cx2, cy2, x, y);
        }

        public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd, bool clockwise)
        {
            Builder.Arc(x, y, radiusX, radiusY, angleBegin, angleEnd, clockwise);
        }

        public void Triangle(float x1, float y1, float x2, float y2, float x3, float y3) 
        {
            Builder.Triangle(x1, y1, x2, y2, x3, y3);
        }

        public void Circle(float x, float y, float r) 
        {
            Builder.Circle(x, y, r);
        }

        public void Ellipse(float x, float y, float width, float height) 
        {
            Builder.Ellipse(x, y, width, height);
        }

        public void Rectangle(float x, float y, float w, float h) 
        {
            Builder.Rectangle(x, y, w, h);
        }

        public void Close() 
        {
            Builder.Close();
        }

        public void UpdateShape() 
        {
            // Lets callers rebuild the shape at once instead of waiting for LateUpdate.
            Builder.Update();
        }

        void LateUpdate() 
        {
            Builder.Update();
        }

        void OnDestroy() 
        {
            // The Mesh and Material are separate Unity objects that are not destroyed with the
            // GameObject, so they are destroyed here. A material shared with other shapes is
            // destroyed for them as well.
            Destroy(Builder.Mesh);
            Builder = null;
            Destroy(this.SharedMaterial);
        }
    }
}
