/*
 * Builds and animates a flat filled disc. Init creates the material, renderer, filter and mesh.
 * After that, each Update moves the object by MoveVec, rebuilds the triangle-fan vertices from
 * Radius times Scale and resets the material colour from Alpha. Because geometry and colour are
 * rebuilt every frame, changes to Radius, Scale or Alpha show on the next Update. OnDestroy
 * releases the mesh and material this component created.
 */
using LyricSpeaker.Motions.Ripple;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class CircleFillMesh : BaseCircle
    {
        public MeshRenderer MeshRenderer;
        public MeshFilter MeshFilter;
        public Mesh Mesh;

        public override void Init(Transform parent, float radius, float alpha, float scale = 1.0f)
        {
            Scale = scale;
            transform.SetParent(parent);

            Radius = radius;
            Alpha = alpha;
            Material = new Material(Shader.Find("Lyric Speaker/Motions/Ripple/SimpleColor"));
            MeshRenderer = gameObject.AddComponent<MeshRenderer>();
            MeshFilter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer.material = Material;
            // The mesh has to exist before UpdateVertex runs, since that call writes into it and
            // hands it to the MeshFilter.
            Mesh = new Mesh();
            UpdateVertex();
            UpdateStyle();
        }

        private void Update()
        {
            transform.localPosition += MoveVec;
            if (EnableDestroy)
            {
                // Destroy takes effect at the end of the frame, so the rebuild below still runs
                // once this frame.
                Destroy(gameObject);
            }
            UpdateVertex();
            UpdateStyle();
        }

        private void OnDestroy()
        {
            if (Mesh != null)
            {
                Destroy(Mesh);
            }
            if (Material != null)
            {
                Destroy(Material);
            }
        }

        public override void UpdateStyle()
        {
            Material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, Alpha));
        }


        public override void UpdateVertex()
        {
            Segments = 60;
            var rad = Radius * Scale;
            // With Segments 60 the step is 2π/59, so the 60 rim points run from angle 0 down to
            // −2π. The last rim point lands on the first, which closes the disc with 59 triangles
            // fanned from the centre vertex at index 0.
            var step = 2 * Mathf.PI / (Segments - 1);
            var theta = 0.0f;
            var vertices = new System.Collections.Generic.List<Vector3>();
            var indices = new System.Collections.Generic.List<int>();
            vertices.Add(new Vector3(0, 0, 0));
            var x = Mathf.Cos(theta) * rad;
            var y = Mathf.Sin(theta) * rad;
            vertices.Add(new Vector3(x, y, 0));
            theta -= step;
            x = Mathf.Cos(theta) * rad;
            y = Mathf.Sin(theta) * rad;
            vertices.Add(new Vector3(x, y, 0));
            theta -= step;
            indices.Add(0);
            indices.Add(1);
            indices.Add(2);
            for (var i = 3; i < Segments + 1; i++)
            {
                x = Mathf.Cos(theta) * rad;
                y = Mathf.Sin(theta) * rad;
                vertices.Add(new Vector3(x, y, 0));
                theta -= step;
                indices.Add(0);
                indices.Add(i - 1);
                indices.Add(i);
            }

            Mesh.vertices = vertices.ToArray();
            Mesh.triangles = indices.ToArray();
            Mesh.RecalculateNormals();
            MeshFilter.sharedMesh = Mesh;
        }
    }
}
