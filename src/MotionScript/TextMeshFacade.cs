/*
 * Wraps a lyric text mesh element for motion scripts, exposing its bounds, alpha, stencil mask,
 * children, layout and an alpha tween. Indexing creates child facades on demand and binds each one
 * to its child's element. The layout calls act only when the wrapped mesh is a whole lyric and
 * return null otherwise.
 */
using System;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Utility;
using UnityEngine;

namespace LyricSpeaker
{
    namespace MotionScript
    {
        public class TextMeshFacade : TransformFacade
        {
            /// <summary>
            /// Must be set before use; child_count and update_bounds are the members that also
            /// accept a null _mesh.
            /// </summary>
            public LyricTextMeshElement _mesh;

            public LyricElement element => _mesh.Element;

            // Bounds properties
            public Bounds bounds => _mesh.GlyphBounds;
            public Bounds visible_bounds => _mesh.VisibleGlyphBounds;
            public Bounds mesh_bounds => _mesh.MeshBounds;
            public float width => _mesh.Width;
            public float height => _mesh.Height;

            public float visible_width => _mesh.VisibleWidth;

            public float visible_height => _mesh.VisibleHeight;

            // Alpha property
            public float alpha {
                get => _mesh.Alpha;
                set => _mesh.Alpha = value;
            }

            /// <summary>
            /// Reads sharedMaterial, so Mask changes apply to every renderer sharing that material,
            /// not just this mesh.
            /// </summary>
            public Material Material => _mesh.GetComponent<MeshRenderer>().sharedMaterial;

            /// <summary>
            /// Stencil buffer mask value.
            /// </summary>
            /// <value>Default is 0.</value>
            public int Mask {
                // Falls back to 0 when reading _Stencil throws.
                get {
                    try {
                        return (int) Material.GetFloat("_Stencil");
                    }
                    catch (Exception e) {
                        return 0;
                    }
                }
                set {
                    Material.SetFloat("_Stencil", value);
                    Material.SetFloat("_StencilComp", value == 0 ? 8 : 3); // Always or Equal
                }
            }

            public int child_count => _mesh != null ? _mesh.transform.childCount : 0;

            /// <summary>
            /// Returns null for an index outside 0 to child_count - 1. Every access binds the
            /// child's facade to that child's LyricTextMeshElement, which leaves _mesh null on a
            /// child that has none.
            /// </summary>
            public TextMeshFacade this[int i] {
                get {
                    if (i < 0 || child_count <= i) return null; // Out of boundary.
                    var child = _mesh.transform.GetChild(i);
                    // get or create instance
                    var facade = child.GetOrAddComponent<TextMeshFacade>();
                    facade._mesh = child.GetComponent<LyricTextMeshElement>();
                    return facade;
                }
            }

            public void align(HorizontalAlign horizontal, VerticalAlign vertical) {
                // Apply only to whole lyric (not glyph)
                if (_mesh.Type != MeshType.Lyric) return;
                Layout.Align((LyricTextMesh) _mesh, horizontal, vertical);
            }

            /// <summary>
            /// Returns null for non-lyric meshes; the NaN default line height is passed to Layout
            /// unchanged.
            /// </summary>
            public int[][] break_to_lines(int numLines, float lineHeight = float.NaN) {
                if (_mesh.Type != MeshType.Lyric) return null;
                return Layout.BreakToLines((LyricTextMesh) _mesh, numLines, lineHeight);
            }

            public int[][] pack_in_rect(float targetAspectRatio, HorizontalAlign horizontalAlign = HorizontalAlign.Left, float lineHeight = float.NaN) {
                if (_mesh.Type != MeshType.Lyric) return null;
                return Layout.PackIntoRect((LyricTextMesh) _mesh, targetAspectRatio, horizontalAlign, lineHeight);
            }

            public void update_bounds() {
                var lyricTextMesh = _mesh as LyricTextMesh;
                if (lyricTextMesh != null)
                    lyricTextMesh.UpdateBounds();
            }

            /// <summary>
            /// The start value is the alpha at the moment of the call, and each step writes back
            /// through _mesh.Alpha. The tween is keyed to the mesh's game object, so
            /// LeanTween.cancel on that object stops it.
            /// </summary>
            public LTDescr tween_alpha(float to, float duration) {
                return LeanTween.value(_mesh.gameObject, _mesh.Alpha, to, duration)
                    .setOnUpdate((v) => { _mesh.Alpha = v; });
            }
        }
    }
}
