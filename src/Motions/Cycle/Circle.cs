/*
 * Draws a filled white disc as a triangle fan. Init creates a dynamic mesh, a renderer with
 * shadows and probes turned off, and a material on the "Lyric Speaker/Color" shader, then builds
 * the geometry. Setting Radius rebuilds the geometry. Before Init, the radius is stored but
 * nothing is drawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    /// 塗りつぶしの円。transform の位置を中心にする
    public class Circle : MonoBehaviour
    {
        /// <summary>
        /// Segments is read only when the disc is rebuilt. A change takes effect on the next
        /// UpdateCircle call or the next Radius assignment.
        /// </summary>
        public int Segments = 40;

        private float _radius = 0f;
        public float Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                UpdateCircle();
            }
        }

        private Mesh _mesh;
        private Material _material;

        public void Init()
        {
            _mesh = new Mesh();
            _mesh.MarkDynamic();

            gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;

            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.white);
            meshRenderer.sharedMaterial = _material;

            UpdateCircle();
        }

        // 中心と円周の点で扇形を並べる（カメラから見て時計回り）
        public void UpdateCircle()
        {
            if (_mesh == null)
            {
                return;
            }

            var vertices = new List<Vector3>();
            var indices = new List<int>();

            vertices.Add(Vector3.zero);
            for (var i = 0; i < Segments; i++)
            {
                // Outer vertex i sits at angle 2πi/Segments in the local XY plane. With 40
                // segments, each step is 9 degrees.
                var theta = 2f * Mathf.PI * i / Segments;
                vertices.Add(new Vector3(Mathf.Cos(theta) * _radius, Mathf.Sin(theta) * _radius, 0f));
            }
            for (var i = 0; i < Segments; i++)
            {
                indices.Add(0);
                // Index 0 is the center, so outer vertices are shifted by one. The modulo wraps
                // the last triangle back to vertex 1, which closes the fan.
                indices.Add((i + 1) % Segments + 1);
                indices.Add(i + 1);
            }

            // Clear comes first so the old triangles never point past a smaller new vertex array
            // when Segments has shrunk.
            _mesh.Clear();
            _mesh.vertices = vertices.ToArray();
            _mesh.triangles = indices.ToArray();
            _mesh.RecalculateBounds();
        }
    }
}
