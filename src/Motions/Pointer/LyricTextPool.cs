/*
 * Builds one LyricTextMesh per lyric fragment from a shared SDF atlas and parents it under the
 * given transform, on the same layer. Rent creates a fresh mesh on every call and Return destroys
 * it, so no instance is kept for reuse. This object owns the atlas and destroys it in Dispose.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
    public class LyricTextPool : System.IDisposable
    {
        public Transform _parent;

        private SDFFontSubsetAtlas _atlas;

        public bool isJapanese;

        public LyricTextPool(Transform parent, SDFFontSubsetAtlas atlas, bool japanese)
        {
            _parent = parent;
            _atlas = atlas;
            isJapanese = japanese;
        }

        public void Dispose()
        {
            if (_parent != null)
            {
                _parent = null;
            }
            if (_atlas != null)
            {
                _atlas.Destroy();
                _atlas = null;
            }
        }

        private LyricTextMesh CreateInstance(Core.LyricElement line)
        {
            // Japanese text gets 100 units of leading; other languages get none.
            var leading = isJapanese ? 100 : 0;
            var origin = LyricTextMeshOrigin.TopLeft;
            var mesh = LyricTextMesh.Create(line, _atlas, 100, origin, leading);
            mesh.gameObject.layer = _parent.gameObject.layer;
            mesh.transform.SetParent(_parent, false);
            mesh.Color = Color.white;

            var m = mesh.SharedMaterial;
            // The stencil reference is 1 with a NotEqual comparison, so glyphs draw only where the
            // stencil buffer does not hold 1. This pairs with the mask id 1 that MaskPool passes
            // to Shape.CreateMask.
            m.SetFloat("_Stencil", 1);
            m.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.NotEqual);
            return mesh;
        }

        public LyricTextMesh Rent(LyricElement line)
        {
            return CreateInstance(line);
        }

        public void Return(LyricTextMesh mesh)
        {
            UnityEngine.Object.Destroy(mesh.gameObject);
        }
    }
}
