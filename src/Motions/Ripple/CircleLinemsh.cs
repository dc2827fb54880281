/*
 * Draws a ripple circle as an outline with a LineRenderer. Init adds the renderer and a material
 * of its own. Each frame, Update moves the object by MoveVec, rebuilds the 61 outline points from
 * Radius and Scale, and writes Alpha into the material colour. Once EnableDestroy is raised the
 * object destroys itself, and OnDestroy then destroys the material it created.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class CircleLineMsh : BaseCircle
    {
        public LineRenderer LineRnderer;
        public float LineWidth = 3f;

        public override void Init(Transform parent, float radius, float alpha, float scale = 1f)
        {
            Scale = 1f;
            transform.SetParent(parent);
            Radius = radius;
            Alpha = alpha;
            // 60 segments place the points 6 degrees apart.
            Segments = 60;

            LineRnderer = gameObject.AddComponent<LineRenderer>();

            LineRnderer.material = new Material(Shader.Find("Lyric Speaker/Motions/Ripple/SimpleColor"));
            Material = LineRnderer.material;

            UpdateVertex();
            UpdateStyle();
        }

        private void Update()
        {
            transform.localPosition += MoveVec;
            UpdateVertex();
            UpdateStyle();
            if (EnableDestroy)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (Material != null)
            {
                Destroy(Material);
            }
        }

        public override void UpdateStyle()
        {
            Material.SetColor("_Color", new Color(1, 1, 1, Alpha));
        }

        public override void UpdateVertex()
        {
            LineRnderer.startWidth = LineWidth;
            LineRnderer.endWidth = LineWidth;
            // One extra point repeats the first, so the outline closes.
            LineRnderer.positionCount = Segments + 1;
            Vector3[] positions = new Vector3[Segments + 1];

            for (int i = 0; i < positions.Length; i++)
            {
                var rad = Mathf.Deg2Rad * (i * 360f / Segments);
                // Sine on x and cosine on y put point 0 at the top, at (0, Radius·Scale), and run
                // clockwise; each point is offset by the object's local position.
                var v = new Vector3(Mathf.Sin(rad) * Radius * Scale, Mathf.Cos(rad) * Radius * Scale, 0f) +
                        transform.localPosition;
                positions[i] = v;
            }

            LineRnderer.SetPositions(positions);
        }
    }
}
