/*
 * Shows a lyric line with its last word split off as one large word below the rest. Setup lays out
 * the line, hides the last word's small copy, and builds the big word. It fits both to 95% of the
 * screen and parks every other word one screen width to the right. Each OnWordStart slides its
 * word back into place. The last word's start drops the text block to its fitted position and
 * grows the big word. Cleanup covers the screen with seven mask strips that shrink away, then
 * destroys the motion.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Spark
{
internal class OneLastBigWord : BaseMotion
{
    /// <summary>
    /// _text is the packed line; _lastWord is the separate big copy of its final word.
    /// </summary>
    private LyricTextMesh _text;
    /// <summary>
    /// _lastPos holds the fitted, centered position; _scale is the fit factor applied to both
    /// meshes.
    /// </summary>
    private Vector3 _lastPos;
    private SDFTextMesh _lastWord;
    private float _scale;

    public override void OnLineStart(LyricElement el)
    {
        LeanTween.delayedCall(gameObject, 0.4f, () => { Setup(el); });
    }

    private void Setup(LyricElement el)
    {
        _text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
        SetParent(_text.gameObject, null);
        var arr = Layout.PackIntoRect(_text, 5f, HorizontalAlign.Left, H * 1.1f);
        // prev counts the packed lines above the big word. It defaults to 1 when packing returns
        // null and drops by one when the last line holds only the split-off word.
        var prev = 1;
        if (arr != null)
        {
            prev = arr.Length;
            if (arr.Last().Length == 1)
                prev -= 1;
        }

        var lastT = _text[_text.ChildCount - 1];
        // The small copy of the last word is collapsed to zero size at the bounds corner, and the
        // bounds are recomputed without it.
        lastT.transform.localPosition = _text.MeshBounds.min;
        lastT.transform.localScale = Vector3.zero;
        _text.UpdateBounds();

        _lastWord = SDFTextMesh.Build(Font);
        SetParent(_lastWord.gameObject, null);
        _lastWord.Color = Color.black;
        _lastWord.Text = _text[_text.ChildCount - 1].Element.Data;
        _lastWord.Size = 300f;
        _lastWord.HorizontalAlign = HorizontalAlign.Center;
        _lastWord.BuildMesh();
        // Places the big word prev + 3 line heights below the text top, with a horizontal offset
        // from its own bounds.
        _lastWord.transform.localPosition = new Vector3(_lastWord.Bounds.center.x - _lastWord.Bounds.min.x, -(prev + 3) * H * 1.1f);
        var bounds = _lastWord.Bounds;
        bounds.center += _lastWord.transform.localPosition;
        bounds.Encapsulate(_text.MeshBounds);
        // Uses the union of both meshes' bounds, so the smaller ratio keeps the text and the big
        // word together within 95% of the screen.
        _scale = Mathf.Min(DefaultScreenWidth * 0.95f / bounds.size.x, DefaultScreenHeight * 0.95f / bounds.size.y);
        _text.transform.localPosition -= bounds.center * _scale;
        _text.transform.localScale = Vector3.one * _scale;
        _lastPos = _text.transform.localPosition;
        _lastWord.transform.localPosition = (_lastWord.transform.localPosition - bounds.center) * _scale;
        _lastWord.transform.localScale = Vector3.zero;
        var pos = _text.transform.localPosition;
        pos.y = (H * 1.1f * prev * 0.5f + T - H * 0.05f) * _scale;
        _text.transform.localPosition = pos;

        {
            // Moves every word one screen width to the right in unscaled local units, so each
            // appears by sliding back left.
            var dest = DefaultScreenWidth / _scale;
            foreach (Component transform in _text)
            {
                pos = transform.transform.localPosition;
                pos.x += dest;
                transform.transform.localPosition = pos;
            }
        }
    }

    public override void OnWordStart(LyricElement el)
    {
        LeanTween.delayedCall(gameObject, 0.4f, () =>
        {
            // The element index is treated as the child index; the last one triggers the reveal
            // instead of a slide.
            if (el.Index == _text.ChildCount - 1)
            {
                LeanTween.moveLocalY(_text.gameObject, _lastPos.y, 0.3f).setEase(LeanTweenType.easeOutBack);
                LeanTween.scale(_lastWord.gameObject, Vector3.one * 1f * _scale, 0.3f).setEase(LeanTweenType.easeOutBack);
            }
            else
            {
                var transform = _text[el.Index];
                // localScale.x equals _scale here, so this undoes the screen-width shift made in
                // Setup.
                var dist = transform.transform.localPosition.x - DefaultScreenWidth / _text.transform.localScale.x;
                LeanTween.moveLocalX(transform.gameObject, dist, 0.1f).setDelay(0.2f);
            }
        });
    }

    public override void Cleanup(MotionInfo nextMotionInfo)
    {
        // A null next motion counts as zero lead-in, and the delay never goes below zero.
        var pre = nextMotionInfo?.Pre ?? 0f;
        var delay = Mathf.Max(0f, 0.4f - pre);
        LeanTween.delayedCall(gameObject, delay, () =>
        {
            var mask = MaterialLibrary.GetNextMaskId();
            var w = DefaultScreenWidth * 0.5f;
            var h = DefaultScreenHeight / 7f;
            // Seven strips, each 1/7 of the screen high, stack from the bottom edge to cover the
            // full height. Each covers the full width: odd strips sit at +W/2 and are mirrored by
            // a -1 x scale.
            for (var i = 0; i < 7; i++)
            {
                var dir = i % 2 == 0 ? 1 : -1;
                var mg = NewShapeMesh("Mask", MaterialLibrary.CreateMask(mask));
                mg.Filled = true;
                mg.Color = Color.yellow;
                mg.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, h);
                mg.transform.localPosition = new Vector3(-w * dir, i * h);
                mg.transform.localScale = new Vector3(dir, 1, 1);
                // Each strip collapses toward its own side over 0.15s after a random start of up
                // to 0.15s, so all are gone within 0.3s.
                LeanTween.scaleX(mg.gameObject, 0f, 0.15f).setDelay(Random.Range(0f, 0.15f));
            }

            _text.Mask = mask;
            _lastWord.Mask = mask;
            // 0.3s matches the latest strip finish, 0.15 + 0.15.
            LeanTween.delayedCall(gameObject, 0.3f, () => Destroy(gameObject));
        });

        base.Cleanup(nextMotionInfo);
    }
}
}
