/*
 * Animates an icosahedron mesh whose vertices wobble outward by Perlin noise, and overlays a
 * wireframe of half-edges that draw and erase themselves. Awake welds duplicate vertices and
 * builds the edge graph. Update then deforms the welded vertices, copies them back to the mesh,
 * and rebuilds the line segments from each edge's draw fractions. SetStyle queues a switch between
 * the Hidden, Stroke and Fill styles, and only one transition runs at a time. When a transition
 * ends on the requested style, OnComplete fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using log4net;

using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

using RSG;

namespace LyricSpeaker.Motions.Waiting {
  public class FlabbyIcosa : MonoBehaviour {
    private static readonly ILog log = LogManager.GetLogger(typeof(FlabbyIcosa));

    private Mesh _fillMesh;
    /// <summary>
    /// 24 random noise seeds. Update reads `_offsets[n]` and `_offsets[n + 12]` per welded vertex,
    /// so the mesh may have at most 12 unique vertices.
    /// </summary>
    private readonly List<float> _offsets = new List<float>();
    private List<Vector3> _uniqueVertices;
    private List<int> _indices;
    private List<Vector3> _deformed;
    private Vector3[] _vertices;
    private Material _fillMaterial;

    private GameObject _stroke;
    private Mesh _strokeMesh;
    private List<HalfEdge> _edges;
    private List<int>[] _connections;
    private Material _strokeMaterial;

    private int _whiteId, _colorId;

    private float _noiseStrength;

    /// <summary>
    /// Counts edges between Start and the resolve of their promise; StartNextEdge uses it to limit
    /// branching.
    /// </summary>
    private int _movingEdgeCount;
    private bool _inTransition;
    private DrawingStyle _currentStyle, _nextStyle;
    private float _nextDelay, _nextDuration;

    public event Action<DrawingStyle> OnComplete = (DrawingStyle a) => {};

    /// <summary>
    /// Backed by the shader's `_White` float. Init sets it to 1, hiding the fill tweens it toward
    /// 1, and showing the fill tweens it to 0.
    /// </summary>
    private float FillAlpha {
      get { return _fillMaterial.GetFloat(_whiteId); }
      set { _fillMaterial.SetFloat(_whiteId, value); }
    }
    private float StrokeAlpha {
      get { return _strokeMaterial.GetColor(_colorId).a; }
      set { _strokeMaterial.SetColor(_colorId, new Color(0, 0, 0, value)); }
    }

    private void Awake() {
      for (int n = 0; n < 24; n++)
        _offsets.Add(UnityEngine.Random.value * 1000f);

      InitFill();
      InitStroke();
    }

    private void InitFill() {
      // `mesh` gives this object its own mesh instance, so the per-frame vertex writes don't alter
      // the prefab's shared mesh.
      _fillMesh = GetComponent<MeshFilter>().mesh;
      _fillMesh.MarkDynamic();

      _uniqueVertices = new List<Vector3>();
      _indices = new List<int>();

      int i;
      // Positions closer than 0.001 are welded into one entry. `_indices[i]` maps mesh vertex i to
      // its welded vertex, so split corners of neighbouring faces move together.
      for (i = 0; i < _fillMesh.vertices.Length; i++) {
        Vector3 v = _fillMesh.vertices[i];
        int k = _uniqueVertices.FindIndex((w) => Vector3.Distance(v, w) < 0.001f);
        if (k < 0) {
          _indices.Add(_uniqueVertices.Count);
          _uniqueVertices.Add(v);
        } else {
          _indices.Add(k);
        }
      }

      // Every triangle gets one random UV, shared by all three of its corners.
      int[] triangles = _fillMesh.triangles;
      Vector2[] uv = new Vector2[triangles.Length];
      for (i = 0; i < triangles.Length; i += 3) {
        Vector2 v = new Vector2(UnityEngine.Random.value, UnityEngine.Random.value);
        uv[triangles[i + 0]] = v;
        uv[triangles[i + 1]] = v;
        uv[triangles[i + 2]] = v;
      }
      _fillMesh.uv = uv;

      _deformed = new List<Vector3>(_uniqueVertices);
      _vertices = _fillMesh.vertices;

      _noiseStrength = 0;

      // Each instance starts at a random orientation in ±90° on every axis.
      transform.localRotation = Quaternion.Euler(
        UnityEngine.Random.Range(-90f, 90f),
        UnityEngine.Random.Range(-90f, 90f),
        UnityEngine.Random.Range(-90f, 90f)
      );

      _fillMaterial = GetComponent<MeshRenderer>().sharedMaterial;
      _whiteId = Shader.PropertyToID("_White");
      FillAlpha = 1f;
    }

    private void InitStroke() {
      _edges = new List<HalfEdge>();
      Dictionary<int, HalfEdge> map = new Dictionary<int, HalfEdge>();

      // Each triangle yields three half-edges in winding order. They store the raw mesh vertex
      // indices, but pairing uses the welded indices.
      int[] triangles = _fillMesh.GetIndices(0);
      for (int n = 0; n < triangles.Length; n += 3) {
        for (int k = 0; k < 3; k++) {
          int i0 = triangles[n + k];
          int i1 = triangles[n + (k + 1) % 3];
          AddEdge(ref map, _indices[i0], _indices[i1], new HalfEdge(i0, i1));
        }
      }

      // One list per welded vertex, holding the indices of the half-edges that start there.
      _connections = Enumerable.Range(1, _uniqueVertices.Count).Select((i) => new List<int>()).ToArray();
      for (int n = 0; n < _edges.Count; n++) {
        HalfEdge e = _edges[n];
        _connections[_indices[e.StartVertexIndex]].Add(n);
      }

      // Two vertices per half-edge, drawn as line topology with indices 0, 1, 2, …; Update fills
      // in the positions.
      Vector3[] verts = new Vector3[_edges.Count * 2];
      int[] inds = Enumerable.Range(0, verts.Count()).Select((v, i) => i).ToArray();

      _strokeMesh = new Mesh();
      _strokeMesh.MarkDynamic();
      _strokeMesh.vertices = verts;
      _strokeMesh.SetIndices(inds, MeshTopology.Lines, 0);

      _stroke = new GameObject("Wireframe");
      _stroke.AddComponent<MeshFilter>().sharedMesh = _strokeMesh;
      _strokeMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
      _strokeMaterial.SetInt("_ZWrite", 0);
      // ZTest Always, queue 3000 and no ZWrite let the wireframe draw over the fill regardless of
      // depth.
      _strokeMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
      _strokeMaterial.renderQueue = 3000;
      _colorId = Shader.PropertyToID("_Color");
      _strokeMaterial.SetColor(_colorId, Color.black);
      MeshRenderer renderer = _stroke.AddComponent<MeshRenderer>();
      renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      renderer.receiveShadows = false;
      renderer.sharedMaterial = _strokeMaterial;
      renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
      renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
    }

    /// <summary>
    /// Every half-edge is appended to `_edges`. The key orders the pair so the larger index comes
    /// first, which makes both directions map to the same key. For example, 3→7 and 7→3 both give
    /// (7 &lt;&lt; 16) | 3. The second half-edge to arrive is then linked as the first one's
    /// Opposite. The key assumes indices stay below 65536.
    /// </summary>
    private void AddEdge(ref Dictionary<int, HalfEdge> dupcheck, int i0, int i1, HalfEdge edge) {
      _edges.Add(edge);
      if (i1 > i0) {
        int temp = i0;
        i0 = i1;
        i1 = temp;
      }
      int key = (i0 << 16) | i1;

      if (!dupcheck.ContainsKey(key)) {
        dupcheck.Add(key, edge);
      } else {
        edge.Opposite = dupcheck[key];
        dupcheck[key].Opposite = edge;
      }
    }

    private void Start() {
      _stroke.transform.SetParent(transform, false);
      // The wireframe is created without a parent, so it takes this object's parent's layer here,
      // once the object is parented.
      _stroke.layer = transform.parent.gameObject.layer;

      AnimateNoiseStrength();
    }

    private void Update() {
      for (int n = 0; n < _deformed.Count; n++) {
        // n1 is noise × 3 × strength, and the vertex is scaled by (1 + n1) along its direction
        // from the origin. At strength 0 the shape is unchanged; at strength 1 a vertex can reach
        // about 4 times its rest distance.
        float n1 = Mathf.PerlinNoise(_offsets[n] + Time.time * 0.153f, _offsets[n + 12]) * 3f * _noiseStrength;
        _deformed[n] = _uniqueVertices[n] + _uniqueVertices[n] * n1;
      }
      // Writes each welded result back to every split copy of that vertex.
      for (int n = 0; n < _vertices.Length; n++) {
        _vertices[n] = _deformed[_indices[n]];
      }
      _fillMesh.vertices = _vertices;
      _fillMesh.RecalculateNormals();

      Vector3[] strokeVertices = _strokeMesh.vertices;
      for (int n = 0; n < _edges.Count; n++) {
        HalfEdge e = _edges[n];
        Vector3 v0 = _vertices[e.StartVertexIndex];
        Vector3 v1 = _vertices[e.EndVertexIndex];
        // Each segment spans between the DrawStart and DrawEnd fractions of its edge; at 0 and 0
        // it has zero length and is invisible.
        strokeVertices[n * 2] = Vector3.Lerp(v0, v1, e.DrawStart);
        strokeVertices[n * 2 + 1] = Vector3.Lerp(v0, v1, e.DrawEnd);
      }
      _strokeMesh.vertices = strokeVertices;

      // Small noisy increments are added to the current rotation each frame, so the object drifts
      // in orientation instead of oscillating around a fixed pose.
      transform.localRotation *= Quaternion.Euler(
        (Mathf.PerlinNoise(_offsets[0] + Time.time * 0.23f, _offsets[1]) - 0.5f) * 0.3f,
        (Mathf.PerlinNoise(_offsets[2] + Time.time * 0.13f, _offsets[3]) - 0.5f) * 0.2f,
        (Mathf.PerlinNoise(_offsets[4] + Time.time * 0.19f, _offsets[5]) - 0.5f) * 0.1f
      );
    }

    /// <summary>
    /// Repeats endlessly: wait 3 s, rise 0→1 over 4 s, wait 5 s, fall 1→0 over 12 s, for a 24 s
    /// cycle.
    /// </summary>
    private void AnimateNoiseStrength() {
      LeanTween.value(this.gameObject, 0, 1, 4f)
        .setDelay(3f)
        .setEase(LeanTweenType.easeInOutSine)
        .setOnUpdate(
          (float value) => {
            _noiseStrength = value;
          }
        ).setOnComplete(() => {
          LeanTween.value(this.gameObject, 1, 0, 12f)
            .setDelay(5f)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnUpdate(
              (float value) => {
                _noiseStrength = value;
              }
            ).setOnComplete(AnimateNoiseStrength);
        });
    }

    /// <summary>
    /// Draws one edge. When its head reaches the end vertex, the chain spreads to edges leaving
    /// that vertex whose own edge and opposite are both idle. The immediate reverse and busy edges
    /// are excluded, so chains don't retrace themselves.
    /// </summary>
    private void StartNextEdge(int edgeIndex) {
      _movingEdgeCount++;
      HalfEdge edge = _edges[edgeIndex];
      edge.Start(this.gameObject).Done(() => {
        _movingEdgeCount--;
        // 状態が切り替わってたら中止
        if (_currentStyle != DrawingStyle.Stroke)
          return;
        // 終点の頂点から新たに始まる線分で、かつ、移動中ではない辺の列挙
        var next = _connections[_indices[edge.EndVertexIndex]].Where(
          (i) => i != edgeIndex && !_edges[i].Moving && !_edges[i].Opposite.Moving
        ).ToArray();
        // The chain branches when at least 3 candidates exist, or when fewer than 5 edges are
        // moving. Otherwise it stops, which keeps the wireframe sparse.
        if (next.Length >= 3 || _movingEdgeCount < 5) {
          foreach (var n in next) {
            StartNextEdge(n);
          }
        }
      });
    }

    /// <summary>
    /// 表示スタイルを切り替えます。
    /// </summary>
    /// <param name="nextStyle">切り替え先スタイル</param>
    /// <param name="delay">切り替え開始までの時間</param>
    /// <param name="duration">切り替えにかける時間</param>
    public void SetStyle(DrawingStyle nextStyle, float delay = 0f, float duration = 1f) {
      _nextStyle = nextStyle;
      _nextDelay = delay;
      _nextDuration = duration;
      UpdateStyle();
    }

    /// <summary>
    /// While a transition runs, a new request only updates the `_next*` fields.
    /// OnTransitionComplete calls this again, so the last requested style wins. For example,
    /// requesting Stroke and then Fill mid-transition runs Fill after the Stroke timer ends.
    /// </summary>
    private void UpdateStyle() {
      log.DebugFormat("inTransition={0}, current={1}, next={2}", _inTransition, _currentStyle, _nextStyle);
      if (_inTransition || _nextStyle == _currentStyle) return;
      _inTransition = true;

      DrawingStyle prevStyle = _currentStyle;
      _currentStyle = _nextStyle;

      // Hide the Fill
      if (prevStyle == DrawingStyle.Fill) {
        // Tweens the fill toward its hidden value 1 after the requested delay; it runs alongside
        // whichever new style starts below.
        LeanTween.value(this.gameObject, 0f, 1f, _nextDuration)
          .setDelay(_nextDelay)
          .setEase(LeanTweenType.easeInOutQuad)
          .setOnUpdate(
            (float value) => {
              FillAlpha = value;
            }
          );
      }

      log.DebugFormat("delay={0}, duration={1}", _nextDelay, _nextDuration);

      switch (_currentStyle) {
      case DrawingStyle.Hidden:
        Timer.SetTimeout(_nextDelay + _nextDuration, OnTransitionComplete);
        break;

      case DrawingStyle.Stroke:
        // Show additional edges
        StrokeAlpha = 1f;
        // Clears every edge, then seeds 5 chains at random edges. The chains continue after the
        // transition completes, until the style changes away from Stroke.
        foreach (HalfEdge e in _edges) {
          e.DrawStart = e.DrawEnd = 0f;
        }
        for (int n = 0; n < 5; n++) {
          StartNextEdge(UnityEngine.Random.Range(0, _edges.Count));
        }

        Timer.SetTimeout(_nextDelay + _nextDuration, OnTransitionComplete);
        break;

      case DrawingStyle.Fill:
        // After the delay, a switch from Stroke first grows every edge to full length over 1 s.
        // The stroke then fades out while the fill fades in, both over 1.7 s starting 1.5 s in.
        // From any other style, the fill fades in at once. Completion follows the fill tween.
        Timer.SetTimeout(_nextDelay, () => {
          float delay = 0f;
          if (prevStyle == DrawingStyle.Stroke) {
            foreach (HalfEdge e in _edges) {
              e.Start(this.gameObject, dontErase: true);
            }
            delay += 1.5f;
            LeanTween.value(this.gameObject, 1, 0, 1.7f)
              .setDelay(delay)
              .setEase(LeanTweenType.easeInOutSine)
              .setOnUpdate(
                (float value) => {
                  StrokeAlpha = value;
                }
              );
          }

          LeanTween.value(this.gameObject, 1f, 0f, 1.7f)
            .setDelay(delay)
            .setOnUpdate(
              (float value) => {
                FillAlpha = value;
              }
            ).setOnComplete(OnTransitionComplete);
        });
        break;
      }

    }

    /// <summary>
    /// Either reports the settled style or starts the transition that was requested while this one
    /// ran.
    /// </summary>
    private void OnTransitionComplete() {
      _inTransition = false;
      if (_currentStyle == _nextStyle) {
        OnComplete(_currentStyle);
      } else {
        UpdateStyle();
      }
    }
  }

  /// <summary>
  /// One direction of a mesh edge. The visible segment runs from the DrawEnd fraction to the
  /// DrawStart fraction along it.
  /// </summary>
  class HalfEdge {
    public int StartVertexIndex { get; private set; }
    public int EndVertexIndex { get; private set; }
    public float DrawStart { get; set; }
    public float DrawEnd { get; set; }
    public HalfEdge Opposite { get; set; }
    /// <summary>
    /// Stays true through the erase phase as well, so StartNextEdge won't pick an edge that is
    /// still visible.
    /// </summary>
    public bool Moving { get; private set; }

    public HalfEdge(int startVertexIndex, int endVertexIndex) {
      this.StartVertexIndex = startVertexIndex;
      this.EndVertexIndex = endVertexIndex;
      this.DrawStart = this.DrawEnd = 0;
    }

    /// <summary>
    /// DrawStart grows from 0 to 1, and the promise resolves when the edge is fully drawn. Unless
    /// dontErase is set, DrawEnd then follows from 0 to 1, erasing the segment from its start. With
    /// dontErase the edge stays fully drawn and the growth takes exactly 1 s.
    /// </summary>
    public IPromise Start(GameObject go, bool dontErase = false) {
      Promise promise = new Promise();

      DrawStart = DrawEnd = 0f;
      Moving = true;

      LeanTween.value(go, 0f, 1f, dontErase ? 1 : UnityEngine.Random.Range(0.3f, 0.4f))
        .setDelay(UnityEngine.Random.Range(0.1f, 0.35f))
        .setEase(LeanTweenType.easeOutSine)
        .setOnUpdate(
          (float v) => DrawStart = v
        ).setOnComplete(
          () => {
            promise.Resolve();
            if (!dontErase) {
              LeanTween.value(go, 0f, 1f, UnityEngine.Random.Range(0.3f, 0.4f))
                .setDelay(UnityEngine.Random.Range(0f, 0.5f))
                .setEase(LeanTweenType.easeOutSine)
                .setOnUpdate(
                  (float v) => DrawEnd = v
                ).setOnComplete(
                  () => Moving = false
                );
            } else {
              Moving = false;
            }
          }
        );

      return promise;
    }

    public override string ToString() {
      return string.Format("[HalfEdge s={0}, e={1}]", StartVertexIndex, EndVertexIndex);
    }
  }
}
