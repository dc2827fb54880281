/*
 * Draws a dashed strip between two points as a single mesh with an unlit white material. Init
 * creates the mesh and renderer. Each UpdateVertex call stores the new endpoints and width, clears
 * the old geometry and rebuilds vertices and quad indices. Update does nothing, so the line only
 * changes when UpdateVertex is called, and Init must come first because the rebuild clears the
 * mesh that Init creates.
 */
using UnityEngine;
using System.Collections.Generic;
namespace LyricSpeaker.Motions.Cycle
{
    public class PrimitiveDashLine : BaseLine
    {
        /// <summary>
        /// Replaced on every UpdateVertex call; the edges sit half of this value on either side of
        /// the center line.
        /// </summary>
        private float _lineWidth = 4f;

        /// <summary>
        /// Step length along the segment; each dash and each gap spans one step.
        /// </summary>
        private float _dashMargin = 15f;

        private Mesh _dashLineMesh;
        private List<int> _dashLineIndices = new List<int>();

        private List<Vector3> _dashVertices = new List<Vector3>();

        private Material _dashLineMaterial;

        public Vector3 Start = new Vector3(300, 200, 0);

        public Vector3 End = new Vector3(-300, -300, 0);

        public Vector3 Translate = new Vector3(0, 0, 0);

        public Vector3 RotateEuler = new Vector3(0, 0, 0);

        public Vector3 MoveVec = Vector3.zero;

        public float MainLineScale = 0.5f;

        public float LineLength = 100;

        public void Init()
        {
            this._dashLineMesh = new Mesh();
            this._dashLineMesh.MarkDynamic();

            // 点線
            this.gameObject.AddComponent<MeshFilter>().sharedMesh = this._dashLineMesh;

            MeshRenderer meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

            this._dashLineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            this._dashLineMaterial.SetColor("_Color", Color.white);
            this._dashLineMaterial.SetInt("_ZWrite", 0); // Off
            meshRenderer.sharedMaterial = this._dashLineMaterial;
        }
        private void Clear()
        {
            this._dashVertices.Clear();
            this._dashLineIndices.Clear();
            this._dashLineMesh.Clear();
        }
        /// <summary>
        /// 頂点情報を更新する
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        public override void UpdateVertex(Vector3 start, Vector3 end, float lineWidth = 3f)
        {
            this._lineWidth = lineWidth;
            this.Start = start;
            this.End = end;

            // Clearing first lets the new vertex array be shorter than the old index list without
            // leaving indices past its end.
            this.Clear();

            this.InitVertex();
            this.InitIndex();
            this.UpdateDashLine(this._dashVertices, this._dashLineIndices);
        }

        // ダッシュ線のためのベクトル
        private void InitVertex()
        {

            // Rotating by 90 degrees about Z turns the line direction into its left normal in the
            // XY plane.
            Matrix4x4 leftRotateMatrix = Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, 90f));

            // 始点と終点を入れておく
            Vector3 startVector = this.End - this.Start; // 始点から終点のベクトル
            startVector = startVector.normalized; // 今回の線の向きのベクトル

            Vector3 currentVector = this.Start;

            float distance = Vector3.Distance(this.Start, this.End);
            bool loop = true;
            // Adds an edge pair every _dashMargin units from Start and stops after the pair at
            // End. Example: Start (0,0,0), End (40,0,0) and margin 15 give pairs at x 0, 15, 30,
            // 45 and then 40. If Start equals End, a single pair is added with both vertices at
            // Start, since the direction normalizes to zero.
            while (loop)
            {
                if (this.End == currentVector) loop = false;
                // 以降のベクトルをすべて dashMargin ずつずらして作っていく
                // 始点を今の点にして、終点が margin 分ずれた先になるように float をずらしていく
                Vector3 start = currentVector;
                Vector3 end = currentVector + this._dashMargin * startVector;
                Vector3 dirVec = end - start; // 終点から始点を引くと，それが向きになる
                dirVec = dirVec.normalized;

                this._dashVertices.Add(currentVector + leftRotateMatrix.MultiplyPoint3x4(dirVec) * -this._lineWidth / 2);
                this._dashVertices.Add(currentVector + leftRotateMatrix.MultiplyPoint3x4(dirVec) * this._lineWidth / 2);

                // 途中までが指定の距離を超えた値になったら，それが終点
                float distFromStart = Vector3.Distance(currentVector, this.End);
                currentVector = end;

                float distFromEnd = Vector3.Distance(end, this.End);
                // Comparing the distance before and after the step catches an overshoot and snaps
                // the next point to End; the equality test at the loop's top ends the loop once a
                // point lands on End.
                if (distFromStart < distFromEnd)
                {
                    currentVector = this.End;
                }
            }
        }

        private void InitIndex()
        {
            // One quad per even pair index k joins pair k to pair k+1, and the odd gaps stay
            // empty, which makes the dashes. In the 40-unit example, ten vertices give quads from
            // 0 to 15 and from 30 to 45. Corners are ordered i, i+1, i+3, i+2 so they run around
            // the edge.
            for (int i = 0; i < this._dashVertices.Count - 2; i += 4)
            {
                this._dashLineIndices.Add(i);
                this._dashLineIndices.Add(i + 1);
                this._dashLineIndices.Add(i + 3);
                this._dashLineIndices.Add(i + 2);
            }
        }

        public void UpdateDashLine(List<Vector3> vertices, List<int> indices)
        {
            this._dashLineMesh.vertices = vertices.ToArray();
            this.SetDashLineIndices(indices);
        }

        public void SetDashLineIndices(List<int> indices)
        {
            // Quads topology consumes indices four at a time.
            this._dashLineMesh.SetIndices(indices.ToArray(), MeshTopology.Quads, 0);
        }
        /// <summary>
        /// This parameterless overload rotates the stored dash vertices by RotateEuler about the
        /// origin and adds Translate. It sets MoveVec to the rotated Start-to-End direction and
        /// uploads the result as the dash mesh.
        /// </summary>
        private void UpdateVertex()
        {
            Matrix4x4 rotateMatrix = Matrix4x4.Rotate(Quaternion.Euler(this.RotateEuler.x, this.RotateEuler.y, this.RotateEuler.z));

            Vector3 start = rotateMatrix.MultiplyPoint3x4(this.Start);
            Vector3 end = rotateMatrix.MultiplyPoint3x4(this.End);
            this.MoveVec = (end - start).normalized;

            // モデルのスケールを 1 1 1 にして動かしていることを計算をズラしている
            List<Vector3> revisedDashVertices = new List<Vector3>();
            List<Vector3> revisedLineVertices = new List<Vector3>();

            foreach (Vector3 vec in this._dashVertices)
            {
                Vector3 currentVec = new Vector3();
                currentVec = rotateMatrix.MultiplyPoint3x4(vec);
                currentVec += this.Translate;

                revisedDashVertices.Add(currentVec);
            }

            revisedLineVertices.Add(Vector3.Lerp(revisedDashVertices[revisedDashVertices.Count - 2], revisedDashVertices[0], this.MainLineScale));
            revisedLineVertices.Add(Vector3.Lerp(revisedDashVertices[revisedDashVertices.Count - 1], revisedDashVertices[1], this.MainLineScale));
            revisedLineVertices.Add(revisedDashVertices[revisedDashVertices.Count - 1]);
            revisedLineVertices.Add(revisedDashVertices[revisedDashVertices.Count - 2]);

            this.UpdateDashLine(revisedDashVertices, this._dashLineIndices);
        }
        void Update()
        {
        }
    }
}
