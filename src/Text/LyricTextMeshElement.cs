using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Text
{
  /// <summary>
  /// Wrapper of existence and spacing between character or word to be drawn in LyricTextMesh.
  /// The LyricTextMeshElement can have childrens as much as the LyricElement has children.
  /// </summary>
  public class LyricTextMeshElement : MonoBehaviour, IEnumerable<LyricTextMeshElement>
  {
    /// <summary>
    /// Forwards to Element, so reading Type before Element is assigned throws.
    /// </summary>
    public LyricSpeaker.Core.LyricElementType Type {
      get {
        return Element.Type;
      }
    }

    public virtual LyricSpeaker.Core.LyricElement Element { get; set; }

    public Vector3[] Vertices { get; set; }

    public Bounds MeshBounds { get; set; }

    public Bounds GlyphBounds { get; set; }

    public Bounds VisibleGlyphBounds { get; set; }

    /// <summary>
    /// Calculated width of element.
    /// This width is affected by the height that the glyph can stand.
    /// </summary>
    public float Width {
      get {
        return GlyphBounds.size.x;
      }
    }

    /// <summary>
    /// Calculated height of element.
    /// </summary>
    public float Height {
      get {
        return GlyphBounds.size.y;
      }
    }

    /// <summary>
    /// Visible width of element that was calculated by mesh.
    /// </summary>
    public float VisibleWidth {
      get {
        return VisibleGlyphBounds.size.x;
      }
    }

    /// <summary>
    /// Visible height of element that was calculated by mesh.
    /// </summary>
    public float VisibleHeight {
      get {
        return VisibleGlyphBounds.size.y;
      }
    }

    /// <summary>
    /// Sums only the children's Width and ignores this element's own GlyphBounds. Children 1.5 and
    /// 2 wide give 3.5, and an element with no children gives 0.
    /// </summary>
    public float OriginalWidth {
      get {
        float width = 0;
        for (int i = 0; i < ChildCount; i++) {
          width += this[i].Width;
        }
        return width;
      }
    }

    protected Color _color = Color.black;
    /// <summary>
    /// Color of element.
    /// When this is updated, childrens are updated recursively.
    /// </summary>
    public Color Color {
      get {
        return _color;
      }
      // Propagates to every descendant and flags each with HasColorChanged. A child without this
      // component is skipped, along with everything below it.
      set {
        _color = value;
        HasColorChanged = true;
        for (int i = 0; i < ChildCount; i++) {
          var child = this[i];
          if (child != null) {
            child.Color = value;
          }
        }
      }
    }
    public float Alpha {
      get {
        return _color.a;
      }
      // Changes only the alpha channel, so each element keeps its own RGB.
      set {
        _color.a = value;
        HasColorChanged = true;
        for (int i = 0; i < ChildCount; i++) {
          var child = this[i];
          if (child != null) {
            child.Alpha = value;
          }
        }
      }
    }
    /// <summary>
    /// Only the Color and Alpha setters set this, and nothing in this class clears it.
    /// </summary>
    public bool HasColorChanged { get; set; }

    public int ChildCount {
      get {
        return transform.childCount;
      }
    }

    /// <summary>
    /// Returns null when the child GameObject lacks this component. The enumerator yields null in
    /// the same case.
    /// </summary>
    public LyricTextMeshElement this[int i] {
      get {
        return transform.GetChild(i).GetComponent<LyricTextMeshElement>();
      }
    }

    public IEnumerator<LyricTextMeshElement> GetEnumerator()
    {
      // The child count is read once, so children added during enumeration are not visited.
      for (int n = transform.childCount, i = 0; i < n; i++) {
        yield return transform.GetChild(i).GetComponent<LyricTextMeshElement>();
      }
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public override string ToString()
    {
      return string.Format("[LyricTextMeshElement name={0}, GlyphBounds={1}, VisibleGlyphBounds={2}]", name, GlyphBounds, VisibleGlyphBounds);
    }

    private static readonly Color[] COLORS = new Color[] {
      new Color(1f, 0, 0, 0.5f),
      new Color(0, 1f, 0, 0.5f),
      new Color(0, 0, 1f, 0.5f)
    };
    public void OnDrawGizmosSelected()
    {
      // 何段目か調べる
      int depth = 0;
      var t = transform;
      // Counts the steps up to the LyricTextMesh, which is 0 when it is on this object. COLORS has
      // three entries, so elements must sit at most two levels below the mesh.
      while (t.GetComponent<LyricTextMesh>() == null) {
        t = t.parent;
        depth++;
      }

      Gizmos.color = COLORS[depth];

      var minX = GlyphBounds.min.x;
      var maxX = GlyphBounds.max.x;
      var minY = GlyphBounds.min.y;
      var maxY = GlyphBounds.max.y;
      // Draws the box in the min-z plane, converting local bounds to world space.
      var z = GlyphBounds.min.z;

      var p0 = transform.TransformPoint(minX, minY, z);
      var p1 = transform.TransformPoint(maxX, minY, z);
      var p2 = transform.TransformPoint(maxX, maxY, z);
      var p3 = transform.TransformPoint(minX, maxY, z);

      Gizmos.DrawLine(p0, p1);
      Gizmos.DrawLine(p1, p2);
      Gizmos.DrawLine(p2, p3);
      Gizmos.DrawLine(p3, p0);
    }
  }
}
