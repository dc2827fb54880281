/*
 * Chains lyric lines in 3D: the first line sits straight ahead of the camera, and each later one
 * is attached at the tail of the previous line with one of six random quarter-turn orientations,
 * so the chain bends up, down and sideways. As in the 2D variant, each line is fitted to the
 * screen and turned toward a look-at target with a random tilt. It is dimmed after its duration,
 * then faded, unregistered and destroyed.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace LyricSpeaker.Motions.Relax
{
    /// <summary>
	/// ラインを3次元的に並べる
	/// </summary>
	public class Motion3D : SubMotion
    {

        public Motion3D(RelaxBase parent) : base(parent) { }

        public override void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            Vector3 tile = _parent.LayoutTile(text);
            if (text.VisibleWidth > 0f)
            {
                // Fit to 80% of the screen on the limiting axis, as in the 2D motion.
                text.transform.localScale *= Mathf.Min(Graphics.Screen.width / tile.x, Graphics.Screen.height / tile.y) * 0.8f;
            }
            text.UpdateBounds();

            Transform trans = text.transform;
            Quaternion startRotation;

            if (_texts.Count == 0)
            {
                trans.rotation = _parent.CameraContainer.rotation;
                trans.position = _parent.GetRelativePosition(new Vector3(0.5f, 0.5f, 5000f));
                // The first line keeps the camera orientation as its turn target, with no random
                // tilt.
                startRotation = trans.rotation;
            }
            else
            {
                var prev = _texts.Last();
                var prevTrans = prev.transform;
                Vector3 trailPosition = GetTail(prev);
                // The previous line's visible size in its local axes after scaling, used to step
                // past its height.
                Vector3 trailScaledSize = Vector3.Scale(prev.VisibleGlyphBounds.size, prevTrans.localScale);

                // Random.Range with ints excludes the maximum, so select is 0 to 5 with equal
                // odds.
                int select = Random.Range(0, 6);
                if (select == 0)
                {
                    // Cases 0 and 1 start one scaled line-height past the tail along the previous
                    // line's local Y and yaw 90° either way; the other four cases sit exactly at
                    // the tail.
                    trans.position = trailPosition + prevTrans.rotation * new Vector3(0, trailScaledSize.y, 0);
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(0f, 90f, 0);
                    // The turn target adds up to ±30° of pitch and roll around the placed
                    // orientation; case 3 also adds 0 to 30° of yaw, and cases 4 and 5 leave pitch
                    // alone and vary yaw instead.
                    startRotation = trans.rotation * Quaternion.Euler(Random.Range(-30f, 30f), 0, Random.Range(-30f, 30f));
                }
                else if (select == 1)
                {
                    trans.position = trailPosition + prevTrans.rotation * new Vector3(0, trailScaledSize.y, 0);
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(0f, -90f, 0);
                    startRotation = trans.rotation * Quaternion.Euler(Random.Range(-30f, 30f), 0, Random.Range(-30f, 30f));
                }
                else if (select == 2)
                {
                    trans.position = trailPosition + prevTrans.rotation * new Vector3(0, 0, 0);
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(90f, 90f, 0);
                    startRotation = trans.rotation * Quaternion.Euler(Random.Range(-30f, 30f), 0, Random.Range(-30f, 30f));
                }
                else if (select == 3)
                {
                    trans.position = trailPosition + prevTrans.rotation * new Vector3(0, 0, 0);
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(-90f, -90f, 0);
                    startRotation = trans.rotation * Quaternion.Euler(Random.Range(-30f, 30f), Random.Range(0f, 30f), Random.Range(-30f, 30f));
                }
                else if (select == 4)
                {
                    trans.position = trailPosition + prevTrans.rotation * new Vector3(0, 0, 0);
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(0f, 90f, 90f);
                    startRotation = trans.rotation * Quaternion.Euler(0, Random.Range(-30f, 30f), Random.Range(-30f, 30f));
                }
                else
                {
                    trans.position = trailPosition + prevTrans.rotation * new Vector3(0, 0, 0);
                    trans.rotation = prevTrans.rotation * Quaternion.Euler(0f, -90f, 90f);
                    startRotation = trans.rotation * Quaternion.Euler(0, Random.Range(-30f, 30f), Random.Range(-30f, 30f));
                }
            }

            // The look-at offset is the scaled tile centre (x right, y down), pulled 500 units
            // toward negative z.
            Vector3 lookAt = new Vector3(
                tile.x * 0.5f * trans.localScale.x,
                -tile.y * 0.5f * trans.localScale.y,
                -500f
            );
            // The turn takes the line's duration, capped at half a second.
            float turnTime = Mathf.Min(line.Duration, 0.5f);
            _parent.TweenLookAt(trans, lookAt, startRotation, turnTime);

            foreach (var child in _parent.Mesh)
            {
                // initialize all element to untouched
                child.Alpha = 0f;
            }

            // There is no 3-second extension here: a 2-second line dims at 2s and begins its final
            // fade at 5s, so it is gone by 6s.
            float duration = line.Duration * 2.5f;

            LeanTween.value(text.gameObject, 1f, 0.6f, 1f).setDelay(line.Duration).setOnUpdate((float value) =>
            {
                text.Alpha = value;
            });
            LeanTween.value(text.gameObject, 0.6f, 0f, 1f).setDelay(duration).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float value) =>
            {
                text.Alpha = value;
            }).setOnComplete(() =>
            {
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
