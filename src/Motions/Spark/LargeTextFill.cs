/*
 * Shows one lyric line as a single large black text block and wipes it away at line end.
 * OnLineStart waits 0.6s, then lays out and scales the text to fill the screen and drops it in
 * from the top. OnLineEnd waits 0.5s, then sweeps three black panels across from the right,
 * removes the text while they cover it, and destroys the motion when the last panel ends. Update
 * slowly grows the whole motion every frame.
 */
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
internal class LargeTextFill : BaseMotion
{
    /// <summary>
    /// Set by OnLineStart's delayed callback and destroyed by OnLineEnd, so a line must start
    /// before it ends.
    /// </summary>
    private LyricTextMesh _blackText;

    public override void OnLineStart(LyricElement el)
    {
        LeanTween.delayedCall(gameObject, 0.6f, () =>
        {
            _blackText = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
            SetParent(_blackText.gameObject, null);
            Layout.PackIntoRect(_blackText, 1.6f, HorizontalAlign.Left, H * 1.05f);

            var pad = DefaultScreenHeight * 0.07f;
            // Takes the smaller of the width and height ratios, so the text fits inside the screen
            // minus a 7%-of-height margin on each side.
            var size = Mathf.Min((DefaultScreenWidth - pad * 2) / _blackText.MeshBounds.size.x, (DefaultScreenHeight - pad * 2) / _blackText.MeshBounds.size.y);
            _blackText.transform.localScale = Vector3.one * size;
            foreach (Component transform in _blackText)
                transform.transform.localPosition -= _blackText.MeshBounds.center;
            _blackText.transform.localPosition = new Vector3(0, DefaultScreenHeight);
            LeanTween.moveLocalY(_blackText.gameObject, 0, 0.15f);
        });
    }

    public override void OnLineEnd(LyricElement el)
    {
        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            var outBlack0 = NewShapeMesh();
            outBlack0.Color = Color.black;
            outBlack0.Filled = true;
            outBlack0.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth * 0.3f, DefaultScreenWidth);
            outBlack0.transform.localPosition = new Vector3(DefaultScreenWidth * 0.5f, 0f);
            LeanTween.moveLocalX(outBlack0.gameObject, -DefaultScreenWidth * 0.6f, 0.25f).setEase(LeanTweenType.easeOutSine);
            LeanTween.scaleX(outBlack0.gameObject, 0f, 0.25f);

            var outBlack1 = NewShapeMesh();
            outBlack1.Color = Color.black;
            outBlack1.Filled = true;
            outBlack1.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth * 0.5f, DefaultScreenWidth);
            outBlack1.transform.localPosition = new Vector3(DefaultScreenWidth * 0.5f, 0f);
            LeanTween.moveLocalX(outBlack1.gameObject, -DefaultScreenWidth * 0.6f, 0.25f).setDelay(0.13f).setEase(LeanTweenType.easeOutSine);
            LeanTween.scaleX(outBlack1.gameObject, 0f, 0.25f).setDelay(0.13f);

            var outBlack2 = NewShapeMesh();
            outBlack2.Color = Color.black;
            outBlack2.Filled = true;
            outBlack2.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenWidth);
            outBlack2.transform.localPosition = new Vector3(DefaultScreenWidth, 0f);
            // Only this last, full-width panel ends the motion, once it has crossed to one screen
            // width left.
            LeanTween.moveLocalX(outBlack2.gameObject, -DefaultScreenWidth, 0.4f).setDelay(0.22f).setOnComplete(() => Destroy(gameObject));

            // Fires 0.42s after the panels begin, halfway through the big panel's 0.4s move that
            // starts at 0.22s.
            LeanTween.delayedCall(gameObject, 0.42f, () =>
            {
                Destroy(_blackText.gameObject);
            });
        });
    }

    private void Update()
    {
        var scale = transform.localScale;
        // Frame-based growth: at 60 frames per second this is about 1.0001^60 ≈ 1.006 per second.
        scale *= 1.0001f;
        transform.localScale = scale;
    }
}
}
