/*
 * Floats each lyric line upward across the middle of the screen, from 30% to 70% of the parent's
 * relative height, and fades it out once its own duration has passed. Only the first line of a run
 * is pushed 5000 units deep and turned toward a look-at point. Later lines start at screen depth
 * with the camera's rotation.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Relax
{
	public class MotionUp : SubMotion
    {
        public MotionUp(RelaxBase parent) : base(parent) { }

        public override void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            // fit to screen
            Vector3 targetSize = _parent.LayoutTile(text);
            if (text.VisibleWidth > 0f)
            {
                text.transform.localScale *= Mathf.Min(Graphics.Screen.width / targetSize.x, Graphics.Screen.height / targetSize.y) * 0.8f;
            }
            // Every glyph is shifted half a tile left and half a tile up inside the line.
            float offsetX = -targetSize.x * 0.5f;
            float offsetY = targetSize.y * 0.5f;
            foreach (LyricTextMeshElement child in text)
            {
                Transform trans = child.transform;
                Vector3 localPos = trans.localPosition;
                localPos.x += offsetX;
                localPos.y += offsetY;
                trans.localPosition = localPos;
            }
            text.UpdateBounds();

            // Travel time is the line duration, floored at 0.1s, plus one second; a 0.05s line
            // still moves for 1.1s.
            float duration = Mathf.Max(line.Duration, 0.1f) + 1f;

            Vector3 enter = _parent.GetRelativePosition(new Vector3(0.5f, 0.3f, 0f));
            Vector3 leave = _parent.GetRelativePosition(new Vector3(0.5f, 0.7f, 0f));
            Vector3 lookAt = Vector3.zero;
            if (_texts.Count == 0)
            {
                enter.z -= 5000f; // 距離を離すと近づく時間も長くなるので、animationの速度に反映される
                leave.z -= 5000f;
                lookAt.z = -1500f;
            }
            text.transform.rotation = _parent.Camera.transform.rotation;
            text.transform.position = enter;
            // lookAt.z is nonzero only when the first-line branch set it, so only that line gets
            // the look-at turn.
            if (!(lookAt.z.Equals(0f)))
            {
                var transform = text.transform;
                var turnTime = Mathf.Min(line.Duration, 1f);
                _parent.TweenLookAt(transform, lookAt, transform.rotation, turnTime);
            }
            foreach (var child in _parent.Mesh)
            {
                // initialize all element to untouched
                child.Alpha = 0f;
            }
            LeanTween.moveLocal(text.gameObject, leave, duration);
            // The fade starts when the line's time ends and lasts one second; setDestroyOnComplete
            // removes the line's GameObject afterwards.
            LeanTween.value(text.gameObject, 1f, 0f, 1f).setDelay(line.Duration).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float value) =>
            {
                text.Alpha = value;
            }).setDestroyOnComplete(true);
            base.OnLineStart(line, text);
        }
    }
}
