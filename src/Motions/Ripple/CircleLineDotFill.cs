/*
 * Keeps an outline circle and a filled centre dot in step under one transform. Init builds both
 * through CircleMesh. Each Update moves this object by MoveVec, copies its local position onto the
 * outline, then pushes Radius, Scale and Alpha down to both children and has them rebuild.
 */
using LyricSpeaker.Motions.Ripple;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class CircleLineDotMesh : BaseCircle
    {
        public CircleLineMsh CircleLineMsh;
        public CircleFillMesh CircleCenterDotMesh;
        public float CenterDotRadius;

        public override void Init(Transform parent, float radius, float alpha, float scale = 1.0f)
        {
            Scale = scale;
            Radius = radius;
            Alpha = alpha;
            transform.SetParent(parent);
            CircleLineMsh = CircleMesh.CreateLineCircleMsh(transform, radius, alpha);
            CenterDotRadius = 10.0f;
            // The dot's radius stays at CenterDotRadius, 10, whatever Radius is; only Scale, which
            // it shares with the outline, resizes it.
            CircleCenterDotMesh = CircleMesh.CreateFillCircle(transform, CenterDotRadius, alpha);
            UpdateVertex();
            UpdateStyle();
        }

        private void Update()
        {
            transform.localPosition += MoveVec;
            if (CircleLineMsh != null)
            {
                CircleLineMsh.transform.localPosition = transform.localPosition;
            }

            if (EnableDestroy)
            {
                // Destruction happens at the end of the frame, so the updates below still run this
                // frame.
                Destroy(gameObject);
            }
            UpdateVertex();
            UpdateStyle();
        }

        public override void UpdateStyle()
        {
            CircleLineMsh.Alpha = Alpha;
            CircleCenterDotMesh.Alpha = Alpha;
            CircleLineMsh.UpdateStyle();
            CircleCenterDotMesh.UpdateStyle();
        }

        public override void UpdateVertex()
        {
            CircleLineMsh.Scale = Scale;
            CircleCenterDotMesh.Scale = Scale;
            CircleLineMsh.Radius = Radius;
            CircleCenterDotMesh.Radius = CenterDotRadius;
            CircleLineMsh.UpdateVertex();
            CircleCenterDotMesh.UpdateVertex();
        }
    }
}
