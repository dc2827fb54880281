/*
 * Drives three child circles under one transform as one shape: an outline, a filled disc and a
 * small centre dot. Init creates the children through CircleMesh and pushes values down to them.
 * Each Update moves this object by MoveVec, copies its local position onto the outline and
 * rebuilds all three children from this object's Scale, Radius and Alpha.
 */
using LyricSpeaker.Motions.Ripple;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class CircleFillDotMesh : BaseCircle
    {
        public CircleLineMsh CircleLineMsh;
        public CircleFillMesh CircleFillMesh;
        public CircleFillMesh CircleCenterDotMesh;
        public float CenterDotRadius;
        public float CenterDotAlpha = 1.0f;
        public float FillAlpha = 0.5f;
        public float LineAlpha = 1.0f;

        public override void Init(Transform parent, float radius, float alpha, float scale = 1.0f)
        {
            Scale = scale;
            Radius = radius;
            Alpha = alpha;
            transform.SetParent(parent);
            CircleLineMsh = CircleMesh.CreateLineCircleMsh(transform, Radius, 1);
            CenterDotRadius = 10.0f;
            // The radius passed here is replaced by CenterDotRadius when UpdateVertex runs at the
            // end of Init.
            CircleCenterDotMesh = CircleMesh.CreateFillCircle(transform, CenterDotRadius * 0.1f, 1);
            CircleFillMesh = CircleMesh.CreateFillCircle(transform, Radius, 0.5f);
            // Fill and outline alpha are this object's Alpha times their own factors; for Alpha
            // 0.8 the fill gets 0.4 and the outline 0.8.
            CircleFillMesh.Alpha = FillAlpha * Alpha;
            CircleLineMsh.Alpha = LineAlpha * Alpha;
            CircleCenterDotMesh.Alpha = Alpha;
            UpdateStyle();
            UpdateVertex();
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
                Destroy(gameObject);
            }
            UpdateVertex();
            UpdateStyle();
        }

        /// <summary>
        /// All three children are dereferenced here, so this may only run after Init has created
        /// them.
        /// </summary>
        public override void UpdateStyle()
        {
            CircleFillMesh.Alpha = FillAlpha * Alpha;
            CircleLineMsh.Alpha = LineAlpha * Alpha; 
            CircleCenterDotMesh.Alpha = Alpha;
            CircleLineMsh.UpdateStyle();
            CircleFillMesh.UpdateStyle();
            CircleCenterDotMesh.UpdateStyle();
        }

        public override void UpdateVertex()
        {
            CircleFillMesh.Scale = Scale;
            CircleLineMsh.Scale = Scale;
            CircleCenterDotMesh.Scale = Scale;
            CircleLineMsh.Radius = Radius;
            CircleFillMesh.Radius = Radius;
            CircleCenterDotMesh.Radius = CenterDotRadius;
            CircleLineMsh.UpdateVertex();
            CircleFillMesh.UpdateVertex();
            CircleCenterDotMesh.UpdateVertex();
        }
    }
}
