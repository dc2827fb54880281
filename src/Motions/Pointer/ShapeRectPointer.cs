/*
 * Pointer built from two stacked filled rectangles. It creeps right at baseXMove units per second
 * whenever no tween runs on it. Switch plays a three-phase morph over duration (25%, 50%, 25%)
 * that narrows the rectangles, swaps their rows and widens them back into the starting square.
 */
using System.Collections;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
  public class ShapeRectPointer : Shape
  {
    public static ShapeRectPointer Create(Transform parent, Color color) {
      var mat = MaterialLibrary.CreateColor(color, 0);
      var sc = Create<ShapeRectPointer>(parent, mat);

      sc.SetName("Effect - Rect Pointer");
      // Rectangle pairs are given as (x1, y1), (x2, y2), width and height. Here they form a 1×1
      // square of two halves at y 0.5 and y 0.
      sc.Draw(0, 0.5f, 0, 0, 1, 0.5f);

      sc.transform.localScale = Vector3.one * 100;

      return sc;
    }

    public float baseXMove = 5f;

    public override Shape Switch(float duration = 0.4f) {
      StartCoroutine(_Switch(duration));
      return this;
    }

    private void Update() {
      // Drift pauses while a Switch tween is running.
      if (LeanTween.isTweening(gameObject)) return;
      transform.Translate(baseXMove * Time.deltaTime, 0, 0);
    }

    /// <summary>
    /// With the default 0.4 s, the phases last 0.1, 0.2 and 0.1 s. After phase one both halves are
    /// 0.5 wide, with the top half at x 0.5. After phase two the halves have traded rows. Phase
    /// three widens both to 1 at x 0.
    /// </summary>
    private IEnumerator _Switch(float duration) {
      var first = duration * 0.25f;
      //右に外に移動
      var tween1 = LeanTween.value(gameObject, 0.0f, 0.5f, first).setEase(LeanTweenType.easeOutQuad).setOnUpdate(
        (float n) => {
          this.Draw(n, 0.5f, 0.0f, 0.0f, 1 - n, 0.5f);
        });
      yield return new WaitForTweenComplete(tween1);
      var secnod = duration * 0.5f;
      var tween2 = LeanTween.value(gameObject, 0.0f, 0.5f, secnod).setEase(LeanTweenType.easeInOutQuad).setOnUpdate(
        (float n) => {
          this.Draw(0.5f, 0.5f - n, 0.0f, n, 0.5f, 0.5f);
        });
      yield return new WaitForTweenComplete(tween2);
      var third = duration * 0.25f;
      var tween3 = LeanTween.value(gameObject, 0.0f, 0.5f, third).setEase(LeanTweenType.easeOutQuad).setOnUpdate(
        (float n) => {
          this.Draw(0.5f - n, 0, 0, 0.5f, 0.5f + n, 0.5f);
        });
      yield return new WaitForTweenComplete(tween3);
    }

    /// <summary>
    /// Clears and rebuilds the mesh every call, drawing two same-sized filled rectangles.
    /// </summary>
    private void Draw(float x1, float y1, float x2, float y2, float w, float h = 0.5f) {
      builder.Clear();

      builder.LineJoin = ShapeMeshBuilder.LineJoins.Miter;
      builder.Filled = true;

      builder.Rectangle(x1, y1, w, h);
      builder.Rectangle(x2, y2, w, h);

      builder.Update();
    }
  }
}
