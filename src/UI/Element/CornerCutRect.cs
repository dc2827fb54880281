/*
 * Draws a square UI shape onto its own CanvasRenderer, either filled or as an outline of
 * LineWidth, keeping only the band between two cut lines that run parallel to the
 * top-right–bottom-left diagonal. The cuts are swept from the top-left corner (0) to the
 * bottom-right corner (1). Create builds the GameObject and sets size and style, and Start and End
 * pick the band. Each property setter raises a redraw flag only when its value changes, and Update
 * turns that flag into a call to Draw. Draw rebuilds the polygon with ShapeMeshBuilder and hands
 * the mesh and the black material made in Awake to the renderer, and OnDestroy releases that mesh
 * and material.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.UI.Element
{
    class CornerCutRect : MonoBehaviour
    {
        private float _size = 100f;
        private bool _filled = false;
        private float _lineWidth = 10f;
        private float _start = 0f;
        private float _end = 1f;
        /// <summary>
        /// Starts true so the first Update after creation draws the shape even if no property is
        /// changed.
        /// </summary>
        private bool _needsRedraw = true;

        public static CornerCutRect Create(string name, float size, bool filled, float lineWidth = 2f)
        {
            var obj = new GameObject(name);
            // Layer 5 is Unity's built-in UI layer.
            obj.layer = 5;
            var trans = obj.AddComponent<RectTransform>();
            // Anchors and pivot all sit at the parent's top-left, and the offsets make a
            // size-by-size rect hanging down from there; for size 100 it spans x 0..100 and y
            // -100..0.
            trans.anchorMin = new Vector2(0, 1);
            trans.anchorMax = new Vector2(0, 1);
            trans.pivot = new Vector2(0, 1);
            trans.offsetMin = new Vector2(0, -size);
            trans.offsetMax = new Vector2(size, 0);
            var component = obj.AddComponent<CornerCutRect>();
            component.Size = size;
            component.Filled = filled;
            component.LineWidth = lineWidth;
            return component;
        }
        
        public float Size
        {
            get => _size;
            set
            {
                if (!_size.Equals(value))
                {
                    _size = value;
                    _needsRedraw = true;
                }
            }
        }
        
        public bool Filled
        {
            get => _filled;
            set
            {
                if (_filled != value)
                {
                    _filled = value;
                    _needsRedraw = true;
                }
            }
        }
        
        public float LineWidth
        {
            get => _lineWidth;
            set
            {
                if (!_lineWidth.Equals(value))
                {
                    _lineWidth = value;
                    _needsRedraw = true;
                }
            }
        }
        
        public float Start
        {
            get { return _start; }
            set
            {
                if (!_start.Equals(value))
                {
                    _start = value;
                    _needsRedraw = true;
                }
            }
        }

        public float End
        {
            get { return _end; }
            set
            {
                if (!_end.Equals(value))
                {
                    _end = value;
                    _needsRedraw = true;
                }
            }
        }

        public Material Material { get; set; }

        ShapeMeshBuilder _shape;
        CanvasRenderer _renderer;

        void Awake()
        {
            _shape = new ShapeMeshBuilder(null);
            
            Material = new Material(Shader.Find("Lyric Speaker/Color"));
            Material.SetColor("_Color", Color.black);
            _renderer = gameObject.AddComponent<CanvasRenderer>();
            _renderer.materialCount = 1;
        }

        private void Update()
        {
            if (_needsRedraw)
            {
                _needsRedraw = true;
                Draw();
            }
        }

        private void Draw()
        {
            // Start and End may be given in either order; they are swapped so start is never
            // greater than end.
            var start = _start;
            var end = _end;

            if (start > end)
            {
                var t = start; start = end; end = t;
            }

            // Local coordinates run right in x and downward as negative y, matching the top-left
            // pivot set in Create.
            var x1 = 0f;
            var x2 = _size;

            var y1 = 0f;
            var y2 = -_size;
            
            var width = _size;
            
            if (!_filled)
            {
                var offset = _lineWidth * 0.5f;
                x1 = offset;
                x2 = _size - offset;
                y1 = -offset;
                y2 = -(_size - offset);
                width = _size - _lineWidth;
            }
            
            _renderer.Clear();
            _shape.Clear();
            _shape.Filled = _filled;
            _shape.LineWidth = _lineWidth;
            
            // A band of zero length, or one starting at the far corner or ending at the near one,
            // leaves an empty shape; the renderer was just cleared, so nothing is shown.
            if (start.Equals(1.0f) || end.Equals(0.0f) || start.Equals(end))
            {
                _shape.Update();
                return;
            }

            // A cut at t below 0.5 runs from the left edge at depth d to the top edge at x1+d,
            // with d = 2t·width; t from 0.5 to 1 cuts from the bottom edge to the right edge
            // instead, with d = 2(t-0.5)·width.
            if (start.Equals(0.0f))
            {
                _shape.MoveTo(x1, y1);
            }
            else if (start < 0.5f)
            {
                var d = start * 2.0f * width;
                _shape.MoveTo(x1, y1 - d);
                _shape.LineTo(x1 + d, y1);
            }
            else if (start < 1.0f)
            {
                var d = (start - 0.5f) * 2.0f * width;
                _shape.MoveTo(x1 + d, y2);
                _shape.LineTo(x2, y1 - d);
            }

            // The end cut is drawn in the reverse direction so the path winds round the band back
            // to its start.
            if (end < 0.5f)
            {
                var d = end * 2.0f * width;
                _shape.LineTo(x1 + d, y1);
                _shape.LineTo(x1,     y1 - d);
            }
            else
            {
                // When the band crosses the middle diagonal, the top-right and bottom-left corners
                // are added. Example with the outline above: start 0.25 and end 0.75 give d = 45
                // and the hexagon (5,-50), (50,-5), (95,-5), (95,-50), (50,-95), (5,-95).
                if (start < 0.5f) { _shape.LineTo(x2, y1); }
                
                // An end of exactly 1 reaches the bottom-right corner, so that single point closes
                // the far side.
                if (end.Equals(1.0f))
                {
                    _shape.LineTo(x2, y2);
                }
                else
                {
                    var d = (end - 0.5f) * 2.0f * width;
                    _shape.LineTo(x2, y1 - d);
                    _shape.LineTo(x1 + d, y2);
                }
                
                if (start < 0.5f) { _shape.LineTo(x1, y2); }
            }
            
            _shape.Close();
            _shape.Update();
            _renderer.SetMaterial(Material, null);
            _renderer.SetMesh(_shape.Mesh);
        }

        private void OnDestroy()
        {
            // The mesh and material were created by this component, so they are destroyed along
            // with it.
            Object.Destroy(_shape.Mesh);
            _shape = null;
            
            Object.Destroy(Material);
            Material = null;
        }
    }
}
