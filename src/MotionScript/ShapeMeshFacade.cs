using System;
using LyricSpeaker.Graphics;
using UnityEngine;
using LibTessDotNet;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// Script-facing wrapper over a ShapeMeshBuilder and a Material. Init must run before any
    /// property or drawing call, since they all dereference these fields. OnDestroy destroys the
    /// builder's mesh and the material.
    /// </summary>
    public class ShapeMeshFacade : TransformFacade
    {
        protected ShapeMeshBuilder _builder;
        protected Material _material;
        
        string _scriptDirectory;


        public ShapeMeshBuilder Builder => _builder;
        public Material Material => _material;

        // Fill property
        public bool Filled {
            get => _builder.Filled;
            set => _builder.Filled = value;
        }

        // LineWidth property
        public float LineWidth {
            get => _builder.LineWidth;
            set => _builder.LineWidth = value;
        }

        /// <summary>
        /// Fill rule.
        /// </summary>
        public WindingRule Winding {
            get => _builder.WindingMode;
            set => _builder.WindingMode = value;
        }

        /// <summary>
        /// RenderQueue
        /// </summary>
        public int Layer {
            // A higher renderQueue draws later, so larger Layer values appear over lower ones.
            get => _material.renderQueue;
            set => _material.renderQueue = value;
        }

        // Alpha property
        public float Alpha {
            get => _material.color.a;
            // Material.color returns a Color struct copy, so the color is rebuilt with the old RGB
            // and reassigned. Setting only .a on the getter's result would have no effect.
            set {
                var c = new Color(_material.color.r, _material.color.g, _material.color.b, value);
                _material.color = c;
            }
        }

        // Visible property (for showing/hiding the MeshRenderer)
        public bool Visible {
            // Looks up the MeshRenderer on every access. Without one, the access throws.
            get => GetComponent<MeshRenderer>().enabled;
            set => GetComponent<MeshRenderer>().enabled = value;
        }

        public int CurveResolution {
            get => _builder.CurveResolution;
            set => _builder.CurveResolution = value;
        }

        public ShapeMeshBuilder.LineJoins LineJoin {
            get => _builder.LineJoin;
            set => _builder.LineJoin = value;
        }

        public ShapeMeshBuilder.LineCaps LineCap {
            get => _builder.LineCap;
            set => _builder.LineCap = value;
        }

        /// <summary>
        /// Line Dash array (e.g, [0, 10, 5, 5])
        /// </summary>
        public float[] LineDash {
            get => _builder.LineDash;
            set => _builder.LineDash = value;
        }

        /// <summary>
        /// Stencil buffer mask value.
        /// </summary>
        /// <value>Default is 0.</value>
        public int Mask {
            // Falls back to the documented default of 0 if reading the stencil value throws.
            get {
                try {
                    return (int) _material.GetFloat("_Stencil");
                }
                catch (Exception e) {
                    return 0;
                }
            }
            // 0 draws regardless of the stencil buffer. Any other value draws only where the
            // buffer equals that value.
            set {
                _material.SetFloat("_Stencil", value);
                _material.SetFloat("_StencilComp", value == 0 ? 8 : 3); // Always or Equal
            }
        }

        public void Init(ShapeMeshBuilder builder, Material material, string scriptDirectory="") {
            _builder = builder;
            _material = material;
            _scriptDirectory = scriptDirectory;
        }

        /// <summary>Starts a new sub-path.</summary>
        public void NewSubPath() {
            _builder.NewSubPath();
        }

        /// <summary>Clear current path.</summary>
        public void Clear() {
            _builder.Clear();
        }

        /// <summary>Adds a straight line segment from the current point to the given coordinates (x, y).</summary>
        public void LineTo(float x, float y) {
            _builder.LineTo(x, y);
        }

        /// <summary>Moves current point to (x, y).</summary>
        public void MoveTo(float x, float y) {
            _builder.MoveTo(x, y);
        }

        /// <summary>Connect current point and (x, y) with a curve (similar to HTML5 Canvas 2D)</summary>
        /// <param name="x">The x coordinate to which to draw the line.</param>
        /// <param name="y">The y coordinate to which to draw the line.</param>
        public void CurveTo(float x, float y) {
            _builder.CurveTo(x, y);
        }

        public void BezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            _builder.BezierTo(cx1, cy1, cx2, cy2, x, y);
        }

        public void QuadBezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            _builder.QuadBezierTo(cx1, cy1, cx2, cy2, x, y);
        }

        public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd,
            bool clockwise) {
            _builder.Arc(x, y, radiusX, radiusY, angleBegin, angleEnd, clockwise);
        }

        /// <summary>Draw a triangle with three points.</summary>
        public void Triangle(float x1, float y1, float x2, float y2, float x3, float y3) {
            _builder.Triangle(x1, y1, x2, y2, x3, y3);
        }

        /// <summary>Draw a circle with center (x, y) and radius(r).</summary>
        /// <param name="x">The x coordinate</param>
        /// <param name="y">The y coordinate</param>
        /// <param name="r">The radius.</param>
        public void Circle(float x, float y, float r) {
            _builder.Circle(x, y, r);
        }

        /// <summary>Draw an ellipse inside the rectangle starting at (x,y) with the width (w) and height (h).</summary>
        /// <param name="x">The x coordinate</param>
        /// <param name="y">The y coordinate</param>
        /// <param name="width">The width of the ellipse.</param>
        /// <param name="height">The height of the ellipse.</param>
        public void Ellipse(float x, float y, float width, float height) {
            _builder.Ellipse(x, y, width, height);
        }

        /// <summary>Create a rectangle at (x, y) with width(w) and height(h).</summary>
        public void Rectangle(float x, float y, float w, float h) {
            _builder.Rectangle(x, y, w, h);
        }

        /// <summary>Close current sub-path.</summary>
        public void Close() {
            _builder.Close();
        }

        // Do update at the end of the frame
        void LateUpdate() {
            _builder.Update();
        }
        
        void OnDestroy() {
            // Destroy manually created objects.
            Destroy(_builder.Mesh);
            _builder = null;
            Destroy(_material);
            _material = null;
        }
    }
}
