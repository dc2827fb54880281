/*
 * Builds flat four-vertex quads with per-vertex gradient colours for the Happy motions. Each shape
 * is two objects: an outer container, exposed as gameObject and transform and used as the pivot
 * and tween target, and an inner child holding the MeshFilter and MeshRenderer. A subclass
 * computes four vertices, sets _size and calls CreateMesh. CreateMesh builds the mesh and shifts
 * the inner child so the chosen origin sits on the container. _CreateColor supplies the colours in
 * the same vertex order. Dispose cancels tweens and destroys both objects.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
    class HpyShape
    {
        private GameObject _parent;
        /// <summary>
        /// _con is the outer object that callers move and tween; _gameObject is the inner mesh
        /// object that CreateMesh offsets from it.
        /// </summary>
        private GameObject _con;
        protected GameObject _gameObject;
        private Mesh _mesh;
        /// <summary>
        /// Subclasses must assign _size before CreateMesh, because the origin offset is read from
        /// it.
        /// </summary>
        protected Rect _size;
        protected HpyOrigin _origin;

        public GameObject gameObject
        {
            get { return _con; }
        }

        public Transform transform
        {
            get { return _con.transform; }
        }

        public float width
        {
            get { return _size.width; }
        }

        public float height
        {
            get { return _size.height; }
        }

        public HpyOrigin origin
        {
            get { return _origin; }
        }

        private float _alpha = 1f;

        public HpyShape(GameObject parent, HpyOrigin o = HpyOrigin.CENTER, float alpha = 1f)
        {
            _parent = parent;
            _origin = o;
            _alpha = alpha;

            // Both objects copy the parent's layer at this point, so a later layer change on the
            // parent does not reach them.
            _con = new GameObject();
            _con.layer = _parent.layer;
            _con.transform.SetParent(_parent.transform);
            _con.AddComponent<HpyAutoDispose>();

            _gameObject = new GameObject();
            _gameObject.AddComponent<MeshRenderer>();
            _gameObject.AddComponent<MeshFilter>();
            _gameObject.AddComponent<HpyAutoDispose>();
            _gameObject.layer = _con.layer;
            _gameObject.transform.SetParent(_con.transform);
        }

        /// <summary>
        /// Expects four vertices ordered top-left, top-right, bottom-left, bottom-right, and four
        /// colours in that same order.
        /// </summary>
        protected void CreateMesh(Vector3[] vertices, Color[] colors)
        {
            _mesh = new Mesh();
            _mesh.vertices = vertices;
            // Two triangles, (TL, TR, BL) and (TR, BR, BL), both wound clockwise when seen with x
            // right and y up, which Unity treats as front-facing.
            _mesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };
            _mesh.colors = colors;
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
            _mesh.MarkDynamic();

            _gameObject.GetComponent<MeshFilter>().sharedMesh = _mesh;

            // Every shape creates its own Material instance.
            var mat = new Material(Shader.Find("Happy/VertexColor"));
            _gameObject.GetComponent<MeshRenderer>().material = mat;

            // Moves the quad so the named edge lies on the container. Example: height 200 with TOP
            // puts the inner child at y -100, so the quad spans 0 to -200 below the container.
            // Centre and corner origins are not listed here and leave the quad centred.
            switch (_origin)
            {
                case HpyOrigin.TOP: _gameObject.transform.localPosition = new Vector3(0, -_size.height * 0.5f); break;
                case HpyOrigin.BOTTOM: _gameObject.transform.localPosition = new Vector3(0, _size.height * 0.5f); break;
                case HpyOrigin.RIGHT: _gameObject.transform.localPosition = new Vector3(-_size.width * 0.5f, 0); break;
                case HpyOrigin.LEFT: _gameObject.transform.localPosition = new Vector3(_size.width * 0.5f, 0); break;
            }
        }

        /// <summary>
        /// Every colour carries the shape's alpha. Gradients run between black and grey minWhite.
        /// The diagonal types put 0 at one corner, minWhite at the opposite corner and half of
        /// minWhite on the other two. Types not listed fall back to red.
        /// </summary>
        protected Color[] _CreateColor(HpyShapeColorType colorType, float minWhite = 0.5f)
        {
            var mn = minWhite;

            switch (colorType)
            {
                // With minWhite 0.5, the two top vertices are black and the two bottom ones are
                // (0.5, 0.5, 0.5).
                case HpyShapeColorType.GRD_TOP_BOTTOM:
                    return new Color[]{
                        new Color(0, 0, 0, _alpha),
                        new Color(0, 0, 0, _alpha),
                        new Color(mn, mn, mn, _alpha),
                        new Color(mn, mn, mn, _alpha)
                    };
                case HpyShapeColorType.GRD_BOTTOM_TOP:
                    return new Color[]{
                        new Color(mn, mn, mn, _alpha),
                        new Color(mn, mn, mn, _alpha),
                        new Color(0, 0, 0, _alpha),
                        new Color(0, 0, 0, _alpha)
                    };
                case HpyShapeColorType.GRD_TOP_RIGHT:
                    return new Color[]{
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha),
                        new Color(0, 0, 0, _alpha),
                        new Color(mn, mn, mn, _alpha),
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha)
                    };
                case HpyShapeColorType.GRD_TOP_LEFT:
                    return new Color[]{
                        new Color(0, 0, 0, _alpha),
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha),
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha),
                        new Color(mn, mn, mn, _alpha)
                    };
                case HpyShapeColorType.GRD_BOTTOM_LEFT:
                    return new Color[]{
                        new Color(mn, mn, mn, _alpha),
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha),
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha),
                        new Color(0, 0, 0, _alpha)
                    };
                case HpyShapeColorType.GRD_BOTTOM_RIGHT:
                    return new Color[]{
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha),
                        new Color(mn, mn, mn, _alpha),
                        new Color(0, 0, 0, _alpha),
                        new Color(mn * 0.5f, mn * 0.5f, mn * 0.5f, _alpha)
                    };
                case HpyShapeColorType.BLACK:
                    return new Color[]{
                        new Color(0, 0, 0, _alpha),
                        new Color(0, 0, 0, _alpha),
                        new Color(0, 0, 0, _alpha),
                        new Color(0, 0, 0, _alpha)
                    };
                 case HpyShapeColorType.WHITE:
                    return new Color[]{
                        new Color(1, 1, 1, _alpha),
                        new Color(1, 1, 1, _alpha),
                        new Color(1, 1, 1, _alpha),
                        new Color(1, 1, 1, _alpha)
                    };
                default:
                    return new Color[]{
                        new Color(1, 0, 0, _alpha),
                        new Color(1, 0, 0, _alpha),
                        new Color(1, 0, 0, _alpha),
                        new Color(1, 0, 0, _alpha)
                    };
            }
        }

        /// <summary>
        /// Tweens are cancelled on the outer object, the one HpyMotionWaitShape animates, before it
        /// is destroyed. The outer object is destroyed only inside the inner-object check, and a
        /// second call finds both fields null and does nothing more.
        /// </summary>
        public void Dispose()
        {
            if(_mesh != null)
            {
                _mesh.Clear();
                _mesh = null;
            }

            if(_gameObject != null)
            {
                LeanTween.cancel(this.gameObject);
                GameObject.Destroy(_gameObject);
                _gameObject = null;

                GameObject.Destroy(_con);
                _con = null;
            }

            _parent = null;
        }
    }

    class HpyShapeBox: HpyShape
    {
        /// <summary>
        /// Only rect's width and height are used: the quad is centred on the inner object, and
        /// origin then shifts it.
        /// </summary>
        public HpyShapeBox(Rect rect, GameObject parent, 
                            HpyShapeColorType colorType = HpyShapeColorType.WHITE, 
                            HpyOrigin o = HpyOrigin.CENTER, 
                            float alpha = 1f,
                            float minWhite = 0.5f): 
                            
            base(parent, o, alpha)
        {
            var vertices = new Vector3[]{
                new Vector3(-rect.width * 0.5f, rect.height * 0.5f), 
                new Vector3(rect.width * 0.5f, rect.height * 0.5f), 
                new Vector3(-rect.width * 0.5f, -rect.height * 0.5f), 
                new Vector3(rect.width * 0.5f, -rect.height * 0.5f)
            };

            var colors = _CreateColor(colorType, minWhite);

            _size = rect;

            CreateMesh(vertices, colors);
        }
    }

    class HpyParallelogram: HpyShape
    {
        public HpyParallelogram(Rect rect, float degree, GameObject parent, 
                            HpyShapeColorType colorType = HpyShapeColorType.WHITE, 
                            HpyOrigin o = HpyOrigin.CENTER, 
                            float alpha = 1f): 
                            
            base(parent, o, alpha)
        {
            // dif is height over the sine of degree, and each edge is shifted by an eighth of it.
            // Example: height 100 at 30 degrees gives dif 200, so the top edge moves right by 25
            // and the bottom edge moves left by 25.
            var dif = rect.height / Mathf.Sin(degree * Mathf.Deg2Rad);

            var vertices = new Vector3[]{
                new Vector3(-rect.width * 0.5f + dif * 0.125f, rect.height * 0.5f), 
                new Vector3(rect.width * 0.5f + dif * 0.125f, rect.height * 0.5f), 
                new Vector3(-rect.width * 0.5f - dif * 0.125f, -rect.height * 0.5f), 
                new Vector3(rect.width * 0.5f - dif * 0.125f, -rect.height * 0.5f)
            };

            var colors = _CreateColor(colorType);

            _size = rect;

            CreateMesh(vertices, colors);
        }
    }
}
