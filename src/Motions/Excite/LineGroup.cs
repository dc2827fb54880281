/*
 * Builds and animates one lyric line. The text is wrapped into rows, and each row gets a random
 * sideways shift. A line strip runs from a far start vertex through a random point inside each
 * visible letter, and one or two faint triangles reach from letters out to distant points. Init
 * must run before Update or OnLineStart. A randomly tilted child transform drifts vertically while
 * the line plays and carries the Motion reference that the camera follows. Close fades everything
 * out and then destroys the object.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace LyricSpeaker.Motions.Excite
{
    class LineGroup : MonoBehaviour
    {
        public LyricElement Element => _text.Element;
        public Transform MotionReference => _motionReference;
        public float Width => _text.Width;
        public float Height => _text.Height;

        /// <summary>
        /// Static, so one easing curve is shared by every group; OnLineStart builds it on first
        /// use.
        /// </summary>
        private static AnimationCurve YMotionCurve;
        private LyricTextMesh _text;
        private Mesh _lineMesh;
        /// <summary>
        /// Indices 0..n for the strip: index 0 is _firstVertex and each following index is one
        /// letter anchor.
        /// </summary>
        private int[] _lineIndices;
        private List<Anchor> _lineAnchors;
        private Vector3 _firstVertex;
        private Material _lineMaterial;
        private Mesh _triangleMesh;
        private int[] _triangleIndices;
        private List<Anchor> _triangleAnchors;
        private Material _triangleMaterial;
        private Color[] _triangleColors;
        private Transform _yMotion;
        private float _vy;
        private Transform _motionReference;

        public void Init(SDFFontSubsetAtlas atlas, LyricElement element, float maxLineWidth)
        {
            _lineAnchors = new List<Anchor>();
            _text = LyricTextMesh.Create(element, atlas, 100, LyricTextMeshOrigin.Center, 0f);
            _text.gameObject.layer = gameObject.layer;
            _text.transform.SetParent(transform, false);

            // Row count is ceil(width / maxLineWidth). For example, a 2300-wide text gives 3 rows
            // at 1000 and 4 rows at 600.
            var lines = Layout.BreakToLines(_text, Mathf.CeilToInt(_text.Width / maxLineWidth), 150);
            foreach (var line in lines)
            {
                // One shift per row, drawn from [-100, 100], applied to every word in that row.
                var shift = UnityEngine.Random.Range(-100f, 100f);
                foreach (var index in line)
                {
                    var child = _text[index];
                    var pos = child.transform.localPosition;
                    pos.x += shift;
                    child.transform.localPosition = pos;
                    child.gameObject.AddComponent<WordMotion>();
                    for (int i = 0; i < child.ChildCount; i++)
                    {
                        var letter = child.transform.GetChild(i);
                        // Letters that are only whitespace get no anchor, so the strip and the
                        // triangles only touch visible glyphs.
                        if (string.IsNullOrEmpty(letter.GetComponent<LyricTextMeshElement>().Element.Data.Trim())) continue;
                        _lineAnchors.Add(new Anchor { transform = letter });
                    }
                }
            }

            _text.UpdateBounds();
            // Re-centres the text horizontally on its glyph bounds after the random row shifts.
            _text.transform.localPosition = new Vector3(-_text.GlyphBounds.center.x, 0);
            // A strip needs at least two anchors, and each triangle takes two distinct letters, so
            // meshes are built only for two or more anchors.
            if (_lineAnchors.Count > 1)
            {
                BuildLineMesh();
                BuildTriangles();
            }

            // Y Motion
            _yMotion = new GameObject("Y-Motion").transform;
            _yMotion.SetParent(transform, false);
            // Vertical speed is the text height minus 50 over the line duration, with at least 200
            // downward. For example, a height of 450 over a duration of 4 gives -100, which is
            // raised to -200. The holder starts at +200.
            _vy = Mathf.Min(-(_text.Height - 50) / element.Duration, -200);
            _yMotion.localPosition = new Vector3(0, -_vy);

            // The int overload returns 15 to 29, and the sign is then flipped at random, giving a
            // tilt of 15 to 29 degrees either way on each axis.
            var xRot = UnityEngine.Random.Range(15, 30);
            if (UnityEngine.Random.value < 0.5f) xRot *= -1;
            var yRot = UnityEngine.Random.Range(15, 30);
            if (UnityEngine.Random.value < 0.5f) yRot *= -1;
            _yMotion.localEulerAngles = new Vector3(xRot, yRot);

            _motionReference = new GameObject("Motion").transform;
            _motionReference.SetParent(_yMotion, false);
            // Backs the reference off so that half the padded width, (width+200)/2, fits the fixed
            // angle. A width of 600 gives 400/tan(0.2075), about 1900.
            var d = ((_text.Width + 200) * 0.5f) / Mathf.Tan(0.20751266f);
            _motionReference.localPosition = new Vector3(0, 0, -d);
            _motionReference.localRotation = Quaternion.identity;
        }

        private void BuildLineMesh()
        {
            _lineMesh = new Mesh();
            // Marked dynamic because Update rewrites the vertices every frame.
            _lineMesh.MarkDynamic();
            gameObject.AddComponent<MeshFilter>().sharedMesh = _lineMesh;
            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            // Starts fully transparent and fades to opaque black over 1.5.
            _lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            _lineMaterial.SetColor("_Color", Color.clear);
            // Turns depth writes off for the strip.
            _lineMaterial.SetInt("_ZWrite", 0);
            meshRenderer.sharedMaterial = _lineMaterial;
            LeanTween.value(gameObject, 0f, 1f, 1.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(value =>
            {
                _lineMaterial.SetColor("_Color", new Color(0f, 0f, 0f, value));
            });

            // The strip starts from a random point 1500 above the text, anywhere within ±1500
            // horizontally.
            _firstVertex = new Vector3(UnityEngine.Random.Range(-1500f, 1500f), 1500, 0);
            // Each anchor gets a random point inside its letter's mesh bounds.
            for (int i = 0; i < _lineAnchors.Count; i++)
            {
                var bounds = _lineAnchors[i].transform.GetComponent<LyricTextMeshElement>().MeshBounds;
                _lineAnchors[i].position = new Vector3(
                    UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                    UnityEngine.Random.Range(bounds.min.y, bounds.max.y));
            }

            _lineIndices = new int[_lineAnchors.Count + 1];
            for (int i = 0; i < _lineIndices.Length; i++)
                _lineIndices[i] = i;
        }

        private void BuildTriangles()
        {
            var go = new GameObject("Triangles") { layer = gameObject.layer };
            go.transform.SetParent(transform, false);
            _triangleMesh = new Mesh();
            _triangleMesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = _triangleMesh;
            var meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            _triangleMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            _triangleMaterial.SetColor("_Color", Color.clear);
            _triangleMaterial.SetInt("_ZWrite", 0);
            meshRenderer.sharedMaterial = _triangleMaterial;
            // Triangles fade up to 0.3 alpha only, staying fainter than the strip.
            LeanTween.value(go, 0f, 0.3f, 1.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(value =>
            {
                _triangleMaterial.SetColor("_Color", new Color(0f, 0f, 0f, value));
            });

            var list = new List<int>(_lineAnchors.Count);
            for (int i = 0; i < _lineAnchors.Count; i++)
                list.Add(i);
            // Fisher–Yates shuffle, so the triangles draw distinct letters taken from the front of
            // a random order.
            for (int i = 0; i < _lineAnchors.Count; i++)
            {
                var swap = UnityEngine.Random.Range(i, list.Count);
                var temp = list[swap];
                list[swap] = list[i];
                list[i] = temp;
            }
            // One triangle per 20 anchors, clamped to 1 or 2: 15 anchors give 1, and 45 give 2.
            // Each triangle uses two shuffled entries, so two anchors are enough.
            var triCount = Mathf.Max(1, Mathf.Min(2, _lineAnchors.Count / 20));
            _triangleAnchors = new List<Anchor>();
            _triangleIndices = new int[triCount * 3];
            _triangleColors = new Color[triCount * 3];
            int j1 = 0;
            int k1 = 0;

            for (int i = 0; i < triCount; i++)
            {
                _triangleAnchors.Add(GetAnchor(list[j1++]));
                _triangleIndices[k1] = k1;
                _triangleColors[k1++] = new Color(0f, 0f, 0f, UnityEngine.Random.value);
                _triangleAnchors.Add(GetAnchor(list[j1++]));
                _triangleIndices[k1] = k1;
                _triangleColors[k1++] = new Color(0f, 0f, 0f, UnityEngine.Random.value);

                var angle = UnityEngine.Random.value * Mathf.PI * 2;
                // The third corner is a random point 1500 from the centre. It has no transform, so
                // Update uses its position unchanged.
                _triangleAnchors.Add(new Anchor { position = new Vector3(Mathf.Cos(angle) * 1500, Mathf.Sin(angle) * 1500) });
                _triangleIndices[k1] = k1;
                // The far corner's vertex color has zero alpha; the two letter corners get random
                // alpha.
                _triangleColors[k1++] = new Color(0f, 0f, 0f, 0f);
            }
        }

        private Anchor GetAnchor(int index)
        {
            // Clones the strip's anchor and picks a fresh random point, so the triangle corner
            // differs from the strip's point on the same letter.
            var anchor = _lineAnchors[index].Clone();
            var bounds = anchor.transform.GetComponent<LyricTextMeshElement>().MeshBounds;
            anchor.position = new Vector3(
                UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                UnityEngine.Random.Range(bounds.min.y, bounds.max.y));
            return anchor;
        }

        void Update()
        {
            // Meshes are rebuilt every frame. Anchor points are converted into this object's local
            // space because both renderers sit under this transform.
            if (_lineMesh != null)
            {
                _lineMesh.Clear();
                var vertices = new List<Vector3>(_lineAnchors.Count + 1);
                vertices.Add(_firstVertex);
                for (int i = 0; i < _lineAnchors.Count; i++)
                    vertices.Add(transform.InverseTransformPoint(_lineAnchors[i].Current));
                _lineMesh.vertices = vertices.ToArray();
                _lineMesh.SetIndices(_lineIndices, MeshTopology.LineStrip, 0);
            }
            if (_triangleMesh != null)
            {
                _triangleMesh.Clear();
                var vertices = new Vector3[_triangleAnchors.Count];
                for (int i = 0; i < _triangleAnchors.Count; i++)
                {
                    var anchor = _triangleAnchors[i];
                    vertices[i] = anchor.transform == null
                        ? anchor.position
                        : transform.InverseTransformPoint(anchor.Current);
                }
                _triangleMesh.vertices = vertices;
                _triangleMesh.triangles = _triangleIndices;
                _triangleMesh.colors = _triangleColors;
            }
        }

        public void OnLineStart()
        {
            if (YMotionCurve == null)
            {
                YMotionCurve = new AnimationCurve();
                YMotionCurve.AddKey(new Keyframe(0, 0, 1.1125f, 1.1125f));
                YMotionCurve.AddKey(new Keyframe(0.8019f, 0.8921f, 1.081f, 1.081f));
                YMotionCurve.AddKey(new Keyframe(1f, 1f, 0, 0));
            }
            // Moves the holder from -_vy to -(height-50)+_vy/2 over the duration plus 2, after a 1
            // delay. With a height of 450 and _vy of -200, it goes from 200 to -500.
            LeanTween.moveLocalY(_yMotion.gameObject, -(_text.Height - 50) + (_vy * 0.5f), _text.Element.Duration + 2)
                .setDelay(1)
                .setEase(YMotionCurve);
        }

        public void OnWordStart(LyricElement word)
        {
            // The previous group can still be alive during the camera blend, so words from other
            // lines are ignored.
            if (word.Parent == Element)
            {
                _text[word.Index].GetComponent<WordMotion>().Open(word.Parent.Duration);
            }
        }

        public void Close()
        {
            // Waits 2, then fades over 1: the text and the strip go to 0, and the triangles to 30%
            // of that. The group destroys itself when the fade ends.
            LeanTween.value(gameObject, 1f, 0f, 1f)
                .setDelay(2)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnUpdate(value =>
                {
                    _text.Alpha = value;
                    // The triangle material is created together with the line material, so
                    // checking one covers both.
                    if (_lineMaterial != null)
                    {
                        _lineMaterial.SetColor("_Color", new Color(0f, 0f, 0f, value));
                        _triangleMaterial.SetColor("_Color", new Color(0f, 0f, 0f, value * 0.3f));
                    }
                })
                .setOnComplete(() => Destroy(gameObject));
        }

        void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            // The meshes and materials were created at runtime and are not freed with the object,
            // so they are destroyed here explicitly.
            Destroy(_text.gameObject);
            _text = null;
            if (_lineMesh != null)
            {
                Destroy(_lineMesh);
                _lineMesh = null;
                _lineIndices = null;
                _lineAnchors = null;
                Destroy(_lineMaterial);
                _lineMaterial = null;
            }
            if(_triangleMesh != null)
            {
                Destroy(_triangleMesh);
                _triangleMesh = null;
                _triangleIndices = null;
                _triangleAnchors = null;
                Destroy(_triangleMaterial);
                _triangleMaterial = null;
                _triangleColors = null;
            }
        }
    }
}
