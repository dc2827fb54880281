/*
 * Builds a jittered, flat-shaded triangle grid behind the sprint text and deforms its depth every
 * frame. Start lays out columns of four-triangle fans whose shared corners are copied from earlier
 * cells, gives each triangle one random color, and keeps a copy of the rest positions. Update
 * rebuilds every vertex from that copy and pulls depth toward zero near the Modifier boxes, while
 * EnableModifier and DisableModifier tween the strength and reach of that pull. LateUpdate passes
 * the mirror camera's visible rectangle and texture to the material, and OnDestroy cancels tweens
 * before releasing the mesh, material and texture.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;






namespace LyricSpeaker.Motions.TextSprint
{
    class TextNoiseMesh : MonoBehaviour
    {
        /// <summary>
        /// MAX_DEPTH and FOV_X_PI only size the cells: r = 0.6 × tan(π/6) ≈ 0.346 is how far a
        /// cell's corners sit above or below its centre, and the row pitch 2r is about 0.693.
        /// </summary>
        private const float MAX_DEPTH = 0.6f;

        private const float FOV_X_PI = Mathf.PI / 6f;

        private const float TRIANGLE_WIDTH = 1.2f;

        private const int TRIANGLES_PER_ROW = 4;

        /// <summary>
        /// Each cell is a fan of four unindexed triangles around its centre, so each cell adds
        /// exactly twelve vertices.
        /// </summary>
        private const int VERTICES_PER_ROW = TRIANGLES_PER_ROW * 3;

        /// <summary>
        /// Index of a cell's last vertex, its upper-right corner; the next column reads it, and
        /// index 9 (the lower-right corner), so that its left corners reuse the same jittered
        /// points.
        /// </summary>
        private const int END_OFFSET = 11;

        private Mesh _mesh;

        private List<Vector3> _vertices;

        /// <summary>
        /// Rest positions captured in Start; Update rebuilds from these each frame, so deformations
        /// never accumulate.
        /// </summary>
        private List<Vector3> _originalVertices;

        private List<Color> _colors;

        private Material _material;

        private SphereCollider _areaCollider;

        public Camera MirrorCamera { get; set; }

        public RenderTexture MirrorTexture { get; set; }

        public bool Inverted { get; set; }

        public bool MeshEnabled { get; set; }

        public Rigidbody RootModifier { get; set; }

        public List<BoxCollider> Modifier { get; set; }

        private Texture2D _modifyTexture;

        private float _modifierStrength;

        private float _noiseStrength;

        private float _waveRotation;

        private readonly float _falloff = 3f;
        private readonly float _peak = -1.5f;
        private readonly float _areaRange = 7f;
        private float _waveWidth = 5f;
        /// <summary>
        /// Length of one wave cycle; Update rerolls the wave parameters each time Time.time wraps
        /// past a multiple of it.
        /// </summary>
        public float _waveIntervalSecs = 2f;
        private float _waveMoningRange = 20f;
        private float _waveStrength = 1f;
        private float _waveAmplifer = 1f;
        private AnimationCurve _waveCurve;
        /// <summary>
        /// Starts at float.MinValue so the first frame never counts as a wrap.
        /// </summary>
        private float prevT = float.MinValue;


        /// <summary>
        /// Valid only after Start has built the mesh.
        /// </summary>
        public Bounds Bounds
        {
            get { return _mesh.bounds; }
        }

        void Start()
        {
            MeshEnabled = false;
            _waveRotation = UnityEngine.Random.value * Mathf.PI;
            _vertices = new List<Vector3>();
            _colors = new List<Color>();
            _areaCollider = gameObject.AddComponent<SphereCollider>();
            _areaCollider.radius = 1f;

            // MirrorTexture must be assigned before Start runs, because its size is read here.
            _modifyTexture = new Texture2D(MirrorTexture.width, MirrorTexture.height);
            float r = MAX_DEPTH * Mathf.Tan(FOV_X_PI);
            float height = r * 2f;
            // Pads the world bounds by 6 units and rounds up; for example, a width of 18 gives
            // ceil(24 / 1.2) = 20 columns. startX and startY then centre the grid on the origin.
            int countX = Mathf.CeilToInt((TextSprint.WORLD_BOUNDS.size.x + 6f) / TRIANGLE_WIDTH);
            int countY = Mathf.CeilToInt((TextSprint.WORLD_BOUNDS.size.y + 6f) / height);
            float startX = -(countX - 1) * TRIANGLE_WIDTH * 0.5f;
            float startY = -(countY - 1) * height * 0.5f;

            // Vertices per column, so start - step points at the same row in the previous column.
            int step = countY * VERTICES_PER_ROW;
            for (int x = 0; x < countX; x++)
            {
                for (int y = 0; y < countY; y++)
                {
                    int start = _vertices.Count;
                    // Vertex 0 is the upper-left corner. Past the first column it is the previous
                    // column's upper-right corner, which lies at the same x because columns are
                    // one TRIANGLE_WIDTH apart.
                    if (x == 0)
                    {
                        _vertices.Add(NewVertex(startX + x * TRIANGLE_WIDTH - TRIANGLE_WIDTH / 2f, startY + y * height + r));
                    }
                    else
                    {
                        _vertices.Add(_vertices[start - step + END_OFFSET]);
                    }
                    _vertices.Add(NewVertex(startX + x * TRIANGLE_WIDTH, startY + y * height));
                    // Vertex 2, the lower-left corner, comes from the row below's upper-left
                    // corner when there is one: that point's y is (y - 2r) + r = y - r.
                    if (y == 0)
                    {
                        if (x == 0)
                        {
                            _vertices.Add(NewVertex(startX + x * TRIANGLE_WIDTH - TRIANGLE_WIDTH / 2f, startY + y * height - r));
                        }
                        else
                        {
                            _vertices.Add(_vertices[start - step + END_OFFSET - 2]);
                        }
                    }
                    else
                    {
                        _vertices.Add(_vertices[start - VERTICES_PER_ROW]);
                    }
                    // Each triangle repeats the previous triangle's outer vertex and the centre,
                    // so the four triangles fan from upper-left, round the bottom, to upper-right.
                    _vertices.Add(_vertices[start + 2]);
                    _vertices.Add(_vertices[start + 1]);
                    if (y == 0)
                    {
                        _vertices.Add(NewVertex(startX + x * TRIANGLE_WIDTH, startY + y * height - height));
                    }
                    else
                    {
                        // The row below's vertex 10 is its centre, which sits exactly one row
                        // height under this cell's centre.
                        _vertices.Add(_vertices[start - 2]);
                    }
                    _vertices.Add(_vertices[start + 5]);
                    _vertices.Add(_vertices[start + 4]);
                    if (y == 0)
                    {
                        _vertices.Add(NewVertex(startX + x * TRIANGLE_WIDTH + TRIANGLE_WIDTH / 2f, startY + y * height - r));
                    }
                    else
                    {
                        // The row below's vertex 11 is its upper-right corner, which coincides
                        // with this cell's lower-right.
                        _vertices.Add(_vertices[start - 1]);
                    }
                    _vertices.Add(_vertices[start + 8]);
                    _vertices.Add(_vertices[start + 7]);
                    _vertices.Add(NewVertex(startX + x * TRIANGLE_WIDTH + TRIANGLE_WIDTH / 2f, startY + y * height + r));
                    
                    // Three copies of one color give each triangle a solid fill, since no vertex
                    // is shared between triangles.
                    for (int i = 0; i < TRIANGLES_PER_ROW; i++)
                    {
                        var color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 1f);
                        _colors.Add(color);
                        _colors.Add(color);
                        _colors.Add(color);
                    }
                }
            }

            // Identity indices keep every triangle's vertices separate, so RecalculateNormals
            // yields one face normal per triangle and the shading stays faceted.
            var Indices = new int[_vertices.Count];
            for (int i = 0; i < _vertices.Count; i++)
            {
                Indices[i] = i;
            }

            _originalVertices = new List<Vector3>(_vertices);
            
            _mesh = new Mesh();
            _mesh.SetVertices(_vertices);
            _mesh.SetIndices(Indices, MeshTopology.Triangles, 0);
            _mesh.SetColors(_colors);
            _mesh.MarkDynamic();
            _mesh.OptimizeIndexBuffers();
            _mesh.RecalculateBounds();
            _mesh.RecalculateNormals();
            
            var meshfilter = gameObject.AddComponent<MeshFilter>();
            meshfilter.sharedMesh = _mesh;

            _material = new Material(Shader.Find("Lyric Speaker/Motions/Sprint/TextReflection"));
            _material.SetFloat("_Inverted", Convert.ToSingle(Inverted));
            _material.SetFloat("_Peak", _peak);
            // Fades the material's alpha in over one second.
            LeanTween.value(gameObject, 0f, 1f, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) =>
            {
                _material.SetFloat("_Alpha", v);
            });
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = _material;
            
            _waveCurve = new AnimationCurve();
            _waveCurve.AddKey(new Keyframe(0f, 0f, 0f, 0f));
            _waveCurve.AddKey(new Keyframe(0.2088f, 0.9981f, 0f, 0f));
            _waveCurve.AddKey(new Keyframe(0.4406f, 0.071f, -2.5336f, -2.5336f));
            _waveCurve.AddKey(new Keyframe(1f, 0f, -0.0239f, -0.0239f));

            _noiseStrength = 1f;
        }

        private Vector3 NewVertex(float x, float y)
        {
            // Every new vertex sits at depth _peak with up to ±0.2 of random jitter on x and y.
            // Copied vertices keep that same jitter, so neighbouring triangles still meet.
            return new Vector3(x + UnityEngine.Random.Range(-0.2f, 0.2f), y + UnityEngine.Random.Range(-0.2f, 0.2f), _peak);
        }
        
        public void EnableModifier()
        {
            // Starts from the current strength, so a call partway through DisableModifier reverses
            // smoothly. MeshEnabled turns true only after the full two-second rise, and the area
            // sphere grows to _areaRange = 7.
            LeanTween.value(gameObject, _modifierStrength, 1f, 2f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) =>
            {
                _modifierStrength = v;
                _waveStrength = 1f - v;
                _areaCollider.radius = v * _areaRange;
            }).setOnComplete(() => MeshEnabled = true);
        }

        public void DisableModifier()
        {
            // MeshEnabled drops at once, while the strength and the area radius ease back to zero
            // over two seconds.
            MeshEnabled = false;
            LeanTween.value(gameObject, _modifierStrength, 0f, 2f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) =>
            {
                _modifierStrength = v;
                _waveStrength = 1f - v;
                _areaCollider.radius = v * _areaRange;
            });
        }

        void Update()
        {
            var bounds = new List<Bounds>();
            // Modifier must be assigned before the first Update. Only boxes whose local y lies
            // within ±7 take part.
            foreach (var collider in Modifier)
            {
                if (Mathf.Abs(collider.transform.localPosition.y) < 7f)
                {
                    bounds.Add(collider.bounds);
                }
            }

            var falloffSqr = _falloff * _falloff;

            // t runs from -0.5 up to just under 0.5 in each cycle. For example, with a 2 s
            // interval, time 3.9 gives 0.45 and time 4.1 gives -0.45; that drop marks a new cycle.
            var t = Time.time % _waveIntervalSecs / _waveIntervalSecs - 0.5f;

            if (t < prevT)
            {
                _waveAmplifer = UnityEngine.Random.Range(0.5f, 1.5f);
                _waveRotation += UnityEngine.Random.Range(-0.5f, 0.5f);
                _waveWidth = UnityEngine.Random.Range(5f, 10f);
            }

            prevT = t;


            var cos = Mathf.Cos(_waveRotation);
            var sin = Mathf.Sin(_waveRotation);
            for (int i = 0; i < _originalVertices.Count; i++)
            {
                var v = _originalVertices[i];

                // Calc bound
                if (_modifierStrength > 0f)
                {
                    // ratio is 1 inside the area sphere's bounding box and falls with squared
                    // distance from it. It goes negative beyond one unit away, and such vertices
                    // are skipped.
                    var ratio = 1f - _areaCollider.bounds.SqrDistance(v);

                    if (ratio >= 0f) // test only proceed with square around the pos
                    {
                        var mn = float.MaxValue;
                        // With no boxes in range, mn stays float.MaxValue and the vertex keeps its
                        // depth.
                        foreach (var bound in bounds)
                        {
                            float d = bound.SqrDistance(v);
                            if (d < mn)
                            {
                                mn = d;
                            }
                        }

                        if (mn <= falloffSqr)
                        {
                            // Scales depth by 1 - (1 - d/3) × ratio. With ratio 1, a vertex inside
                            // a box (d = 0) goes flat to 0, one at d = 1.5 keeps half its depth
                            // (-0.75), and one at d = 3 is untouched.
                            v.z *= 1f - (1f - Mathf.Sqrt(mn) / _falloff) * ratio;
                        }
                    }
                }

                // Noise
                v.z *= _noiseStrength;

                // Clear the green channel
                var c = _colors[i];
                c.g = 0f;


                // _colors is written back in place, so the cleared green channel also stays zero
                // on later frames.
                _vertices[i] = v;
                _colors[i] = c;
            }

            _mesh.SetVertices(_vertices);
            _mesh.SetColors(_colors);
            _mesh.RecalculateNormals();
        }

        void LateUpdate()
        {
            // Runs only on frames where the mirror camera's transform changed, and clears the flag
            // afterwards.
            if (MirrorCamera.transform.hasChanged)
            {
                var p = MirrorCamera.transform.position;
                // Half-extents of the view at the camera's distance |z|. For example, a 60° field
                // of view at z = -10 gives a half-height of 10 × tan 30° ≈ 5.77 and, at 16:9, a
                // half-width of about 10.26. The vector holds min x, min y, max x and max y.
                var height = Mathf.Tan(Mathf.Deg2Rad * MirrorCamera.fieldOfView / 2f) * Mathf.Abs(p.z);
                var width = height * MirrorCamera.aspect;
                _material.SetVector("_TexRange", new Vector4(p.x - width, p.y - height, p.x + width, p.y + height));
                _material.SetTexture("_MirrorTex", MirrorTexture);
                MirrorCamera.transform.hasChanged = false;
            }
        }

        void OnDestroy()
        {
            // Tweens are cancelled first so that no callback writes to the material after it is
            // destroyed.
            LeanTween.cancel(gameObject);
            Destroy(_material);
            _material = null;
            Destroy(_mesh);
            _mesh = null;
            Destroy(_modifyTexture);
            _modifyTexture = null;
        }
    }
}
