/*
 * Base for the Wind sub-motions. StartMotion stores the parent and the lyric element and creates
 * the child container _con on the same layer, which subclasses fill with meshes. Subclasses call
 * base.StartMotion before using these fields and call base.OnDestroy when they override it. The
 * helpers build single-text SDF meshes at size 100 and measure rows of a LyricTextMesh.
 */
namespace LyricSpeaker.Motions.Wind
{
    using LyricSpeaker.Core;
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindSubMotion : MonoBehaviour
    {
        protected int _key;
        protected Wind _parent;
        protected LyricElement _el;
        protected GameObject _con;

        public virtual void StartMotion(Wind parent, LyricElement el, int key)
        {
            this._parent = parent;
            this._el = el;
            _con = new GameObject();
            // _con is parented here, so scaling this object also scales everything placed in it.
            _con.transform.SetParent(base.transform);
            _con.gameObject.layer = base.gameObject.layer;
        }

        protected SDFTextMesh _GetMeshOne(string text, SDFFontSubsetAtlas atlas)
        {
            SDFTextMesh sTextMesh = SDFTextMesh.Build(atlas);
            sTextMesh.Tracking = 0f;
            sTextMesh.Text = text;
            sTextMesh.Size = 100f;
            sTextMesh.BuildMesh();
            return sTextMesh;
        }

        protected float _GetMeshHeight(LyricTextMeshElement m)
        {
            // Uses the smaller of the visible height and the mesh bounds height, scaled by the
            // element's local y scale.
            return Mathf.Min(m.VisibleHeight, m.MeshBounds.size.y) * m.transform.localScale.y;
        }

        /// <summary>
        /// Height is the tallest element on the row; width is taken from the row's last element.
        /// </summary>
        protected Rect _GetLineSize(LyricTextMesh mesh, int[][] info, int line)
        {
            Rect  ret = new Rect();
            for (int i = 0; i < info[line].Length; i++)
            {
                int num3 = info[line][i];
                LyricTextMeshElement lyricTextMeshElement = mesh[num3];
                if(i == 0){
                    ret.height = _GetMeshHeight(lyricTextMeshElement);
                }else{
                    ret.height = Mathf.Max(ret.height, _GetMeshHeight(lyricTextMeshElement));
                }
            }

            var ass = info[line][info[line].Length - 1];
            var ass2 = mesh[ass];
            // Example: last element at x 600 with glyph-bounds centre 40 gives a width of 680.
            ret.width = Mathf.Abs(ass2.transform.localPosition.x) + (ass2.VisibleGlyphBounds.center.x * 2f);
            return ret;
        }

        public virtual void OnDestroy()
        {
            _parent = null;
            _el = null;
        }
    }
}
