/*
 * Places each new lyric line at the end of the previous one, turned a quarter turn left or right
 * in the screen plane, so the lines snake away from the camera. Each line is scaled to fit the
 * screen and given a short look-at turn through the parent. Later it is dimmed, then faded out,
 * removed from the shared list and destroyed. The base call runs last and registers the line.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace LyricSpeaker.Motions.Relax
{
    /// <summary>
	/// ラインを奥から二次元的に並べる
	/// </summary>
	public class Motion2D : SubMotion
    {
        public Motion2D(RelaxBase parent) : base(parent) { }

        public override void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            // fit to screen
            Vector3 targetSize = _parent.LayoutTile(text);
            if (text.VisibleWidth > 0f)
            {
                // Scale by the tighter of the width and height ratios, times 0.8, so the tile
                // fills 80% of the screen on its limiting axis; e.g. a 2000×500 tile on a
                // 1000×1000 screen gets min(0.5, 2)×0.8 = 0.4.
                text.transform.localScale *= Mathf.Min(Graphics.Screen.width / targetSize.x, Graphics.Screen.height / targetSize.y) * 0.8f;
            }
            text.UpdateBounds();

            Transform trans = text.transform;
            // _texts holds only earlier lines here, because base.OnLineStart appends the current
            // text at the end of this method; calling it earlier would make Last() return this
            // text itself.
            if (_texts.Count == 0)
            {
                trans.rotation = _parent.CameraContainer.rotation;
                trans.position = _parent.GetRelativePosition(new Vector3(0.5f, 0.5f, 5000f));
            }
            else
            {
                var prev = _texts.Last();
                var prevTrans = prev.transform;
                var p = GetTail(prev);
                if (Random.Range(0, 2) == 0)
                {

                    trans.position = p;
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(0, 0, -90);
                }
                else
                {
                    trans.position = p;
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(0, 0, 90);
                }
            }

            var lookAt = new Vector3(
                targetSize.x * 0.5f * trans.localScale.x,
                -targetSize.y * 0.5f * trans.localScale.y,
                -1000f
            );
            var lookRotation = trans.rotation * Quaternion.Euler(LimitedRandomRotation(-35f, 35f));
            float turnTime = Mathf.Min(line.Duration, 0.5f);
            _parent.TweenLookAt(trans, lookAt, lookRotation, turnTime);

            foreach (var child in _parent.Mesh)
            {
                // initialize all element to untouched
                child.Alpha = 0f;
            }
            // Fade-out start: a 2-second line dims to 0.6 after 2s, starts its final fade at
            // 2×2.5+3 = 8s and is gone at 9s.
            float duration = line.Duration * 2.5f + 3f;

            LeanTween.value(text.gameObject, 1f, 0.6f, 1f).setDelay(line.Duration).setOnUpdate((float value) =>
            {
                text.Alpha = value;
            });
            LeanTween.value(text.gameObject, 0.6f, 0f, 1f).setDelay(duration).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float value) =>
            {
                text.Alpha = value;
            }).setOnComplete(() =>
            {
                // Dispose sets _texts to null, and this callback can still fire after that.
                if (_texts != null)
                {
                    _texts.Remove(text);
                }
                Destroy(text.gameObject);
            });
            base.OnLineStart(line, text);
        }
    }
}
