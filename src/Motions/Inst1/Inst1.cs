/*
 * Audio visualizer. Each frame, microphone band levels become a decibel curve, which is simplified
 * and pushed into a 60-frame history. A mesh is then stitched between five child transforms, each
 * showing the curve from a point further back in that history. Children 1–3 drift and stretch
 * through PlaneAnimator noise, which makes the ribbon between them bend. The camera orbits slowly
 * around the object with noisy distance, height and look target. The object needs a MeshFilter, a
 * MeshRenderer and at least five children.
 */
using System.Collections.Generic;
using LyricSpeaker.Audio;
using UnityEngine;
using UnityEngine.Rendering;

namespace LyricSpeaker.Motions.Inst1 {
    /// <summary>
    /// Moves one child between two noisy points. The starting world points at local x 0 and x 1 are
    /// captured once, so all later motion is offset from the initial placement.
    /// </summary>
    class PlaneAnimator {
        readonly Transform _target;
        readonly Vector3 _min, _max;
        Vector3 _p0, _p1, _up;
        readonly float[] _scale;
        readonly Vector2[] _offset;

        public PlaneAnimator(Transform transform, Vector3 min, Vector3 max) {
            _target = transform;
            _min = min;
            _max = max;
            _p0 = _target.TransformPoint(Vector3.zero);
            _p1 = _target.TransformPoint(new Vector3(1, 0, 0));
            _up = _target.TransformVector(Vector3.up);

            _scale = new float[6];
            _offset = new Vector2[6];

            for (var i = 0; i < 6; i++) {
                // Each of the six noise channels gets its own slow speed and random offset, so the
                // axes move independently.
                _scale[i] = Random.Range(0.03f, 0.05f);
                _offset[i] = new Vector2(Random.value * 1000, Random.value * 1000);
            }
        }

        /// <summary>
        /// The first three channels move the plane's origin and the last three move its far end,
        /// each offset mapped from 0..1 noise onto the min..max range.
        /// </summary>
        public void Update() {
            float noise;

            // Display position
            var pos = _p0;
            noise = Mathf.PerlinNoise(Time.time * _scale[0] + _offset[0].x, _offset[0].y);
            pos.x += MathUtils.Map(noise, 0, 1, _min.x, _max.x, true);
            noise = Mathf.PerlinNoise(Time.time * _scale[1] + _offset[1].x, _offset[1].y);
            pos.y += MathUtils.Map(noise, 0, 1, _min.y, _max.y, true);
            noise = Mathf.PerlinNoise(Time.time * _scale[2] + _offset[2].x, _offset[2].y);
            pos.z += MathUtils.Map(noise, 0, 1, _min.z, _max.z, true);

            _target.position = pos;

            // Display direction
            var dir = _p1;
            noise = Mathf.PerlinNoise(Time.time * _scale[3] + _offset[3].x, _offset[3].y);
            dir.x += MathUtils.Map(noise, 0, 1, _min.x, _max.x, true);
            noise = Mathf.PerlinNoise(Time.time * _scale[4] + _offset[4].x, _offset[4].y);
            dir.y += MathUtils.Map(noise, 0, 1, _min.y, _max.y, true);
            noise = Mathf.PerlinNoise(Time.time * _scale[5] + _offset[5].x, _offset[5].y);
            dir.z += MathUtils.Map(noise, 0, 1, _min.z, _max.z, true);

            // Display! (world-space)
            var to = Vector3.Cross(dir - pos, _up);
            _target.LookAt(_target.position + to, _up);

            // Pane width
            var local = _target.localScale;
            // The local x scale equals the span length, so the plane stretches to reach the moving
            // far point.
            local.x = Vector3.Distance(pos, dir);
            _target.localScale = local;
        }
    }

    [RequireComponent(typeof(MeshFilter))]
    public class Inst1 : Rendering.Layer {
        /// <summary>
        /// Curves from past frames, read by BuildMesh at indices 0, -5, -10, -15 and -20.
        /// </summary>
        History<List<Vector3>> _history;
        Mesh _mesh;
        float[] _noiseOffset;
        PlaneAnimator[] _planes;

        /// <summary>
        /// About -90.3 dB. Levels at or below it map to height 0.
        /// </summary>
        readonly float MIN_DB = 20 * Mathf.Log10(0.00003051851f); // = 1 / (1 << 15)

        public override void Init() {
            base.Init();

            _history = new History<List<Vector3>>(60);

            _mesh = new Mesh();
            _mesh.MarkDynamic();
            GetComponent<MeshFilter>().sharedMesh = _mesh;
            _noiseOffset = new [] {
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
            };
            // Only children 1–3 are animated; children 0 and 4 keep their placement.
            _planes = new [] {
                new PlaneAnimator(transform.GetChild(1).transform,
                                  new Vector3(-0.2f, -0.1f, -0.2f), new Vector3(0.1f, 0.1f, 0.2f)),
                new PlaneAnimator(transform.GetChild(2).transform,
                                  new Vector3(-0.5f, -0.1f, -0.2f), new Vector3(0.2f, 0.1f, 0.2f)),
                new PlaneAnimator(transform.GetChild(3).transform,
                                  new Vector3(-0.1f, -0.1f, -0.2f), new Vector3(0.2f, 0.1f, 0.2f))
            };

            // Keeps the camera's horizontal distance and height but moves it to a random angle
            // around the y axis.
            var pos = _camera.transform.position;
            var rad = Random.value * Mathf.PI * 2;
            var d = Mathf.Sqrt(pos.x * pos.x + pos.z * pos.z);
            pos.x = Mathf.Sin(rad) * d;
            pos.z = Mathf.Cos(rad) * d;
            _camera.transform.position = pos;
            _camera.nearClipPlane = 0.3f;
            _camera.farClipPlane = 1000;
            _camera.fieldOfView = 20;

            MicrophoneInput.BandType = BandType.ThirtyOneBand;
            MicrophoneInput.Sensibility = 2.76f;

            var mat = GetComponent<MeshRenderer>().sharedMaterial;
            var pID = Shader.PropertyToID("_White");
            // Fades the shader's _White value from 1 to 0 over 2 s.
            LeanTween.value(gameObject, 1f, 0f, 2f).setEase(LeanTweenType.easeInOutSine)
                .setOnUpdate((float v) => { mat.SetFloat(pID, v); });
        }

        public override void OnDestroy() {
            _history = null;
            Destroy(_mesh);
            _mesh = null;
            _noiseOffset = null;
            _planes = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Logs each of the first five children's matrix relative to this object, reading the 16
        /// elements in Matrix4x4 index order.
        /// </summary>
        void DumpMatrices() {
            for (var i = 0; i < 5; i++) {
                var m = transform.worldToLocalMatrix * transform.GetChild(i).localToWorldMatrix;
                var arr = new string[16];
                for (var j = 0; j < 16; j++)
                    arr[j] = m[j].ToString("###0.0####");
                Debug.Log(string.Join(", ", arr));
            }
        }

        /// <summary>
        /// The planes move first, so the mesh is built against this frame's child transforms.
        /// </summary>
        void Update() {
            for (var i = 0; i < _planes.Length; i++)
                _planes[i].Update();
            BuildVertices();
            BuildMesh();
            UpdateCamera();
        }

        /// <summary>
        /// The last two bands are dropped. x runs over 0..1 by band index, and y maps dB from
        /// MIN_DB..0 onto 0..0.5; a full-scale level of 1 gives 0 dB, so y = 0.5. Douglas-Peucker
        /// with tolerance 0.003 removes near-collinear points, so the point count changes from
        /// frame to frame.
        /// </summary>
        void BuildVertices() {
            var data = MicrophoneInput.MeanLevels;
            var width = data.Length - 2;

            var vec = new List<Vector3>(width);
            for (var i = 0; i < width; i++)
                vec.Add(new Vector3((float) i / width, MathUtils.Map(20 * Mathf.Log10(data[i]), MIN_DB, 0, 0, 0.5f, true)));

            vec = Simplify.DouglasPeuckerReduction(vec, 0.003f);

            _history.Add(vec);
        }

        /// <summary>
        /// For each pair of neighbouring children, two curves of possibly different lengths are
        /// zipped into triangles. Each triangle uses the current point of each curve plus the next
        /// point with the smaller x. Curves of 3 and 2 points give (3-1)+(2-1) = 3 triangles.
        /// </summary>
        void BuildMesh() {
            var vertices = new List<Vector3>();
            var indices = new List<int>();

            for (var i = 0; i < 4; i++) {
                var xf = transform.GetChild(i);
                var xt = transform.GetChild(i + 1);
                // Combining these matrices gives the child-to-this-object transform, because the
                // mesh vertices are in this object's local space.
                var mf = transform.worldToLocalMatrix * xf.localToWorldMatrix;
                var mt = transform.worldToLocalMatrix * xt.localToWorldMatrix;
                var vf = _history[i *  -5];
                var vt = _history[(i + 1) * -5];

                var fi = 0;
                var ti = 0;

                while (fi < vf.Count - 1 || ti < vt.Count - 1) {
                    indices.Add(vertices.Count);
                    vertices.Add(mf.MultiplyPoint(vf[fi]));

                    indices.Add(vertices.Count);
                    vertices.Add(mt.MultiplyPoint(vt[ti]));

                    Vector3 nextVector;

                    // Once one curve reaches its last point, only the other curve advances.
                    if (fi == vf.Count - 1) {
                        nextVector = mt.MultiplyPoint(vt[++ti]);
                    } else if (ti == vt.Count - 1) {
                        nextVector = mf.MultiplyPoint(vf[++fi]);
                    } else {
                        var nf = vf[fi + 1];
                        var nt = vt[ti + 1];
                        // On equal x, the later curve advances.
                        if (nf.x < nt.x) {
                            nextVector = mf.MultiplyPoint(nf);
                            fi++;
                        } else {
                            nextVector = mt.MultiplyPoint(nt);
                            ti++;
                        }
                    }

                    // No vertices are shared, so RecalculateNormals gives flat-shaded faces.
                    indices.Add(vertices.Count);
                    vertices.Add(nextVector);
                }
            }

            // Clearing first stops the old triangle list from pointing past the new vertex array.
            _mesh.Clear();
            _mesh.vertices = vertices.ToArray();
            _mesh.triangles = indices.ToArray();
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
        }

        /// <summary>
        /// The orbit angle decreases by 0.0007 rad per frame. The distance 4 − noise × 3 ranges
        /// from about 1 to 4, and the height from 0.5 to 1.7. The look target wanders up to ±1.5 in
        /// x, ±0.15 in y and ±1 in z.
        /// </summary>
        void UpdateCamera() {
            var pos = _camera.transform.position;
            var rad = Mathf.Atan2(pos.x, pos.z);
            var dist = 4 - Mathf.PerlinNoise(Time.time * 0.03f + _noiseOffset[0], 0.7f) * 3;
            rad -= 0.0007f;
            pos.x = Mathf.Sin(rad) * dist;
            pos.y = 0.5f + Mathf.PerlinNoise(Time.time * 0.04f + _noiseOffset[1], 0.22f) * 1.2f;
            pos.z = Mathf.Cos(rad) * dist;
            _camera.transform.position = pos;

            var targ = transform.position;
            targ.x += (Mathf.PerlinNoise(Time.time * 0.02f + _noiseOffset[2], 0.123f) - 0.5f) * 3;
            targ.y += (Mathf.PerlinNoise(Time.time * 0.02f + _noiseOffset[3], 0.593f) - 0.5f) * 0.3f;
            targ.z += (Mathf.PerlinNoise(Time.time * 0.02f + _noiseOffset[4], 0.789f) - 0.5f) * 2;
            _camera.transform.LookAt(targ);
        }
    }
}
