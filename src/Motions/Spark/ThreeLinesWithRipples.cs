/*
 * Shows a lyric line as up to three packed rows inside a "Rotate" group tilted 19 degrees, with
 * every word parked 2000 units to the right until its word start slides it back, plus inverted
 * ripples spawned behind the text. OnWordStart reads the _text and _rotate that OnLineStart's
 * delayed callback creates, and both use the same 0.3 s delay. Update drifts the text left every
 * frame. Cleanup wipes the text with two black masks, destroys the group, sweeps a screen-sized
 * black rectangle up and then destroys the motion object.
 */
using System.Linq;
using MathF = UnityEngine.Mathf;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LyricSpeaker.Motions.Spark
{
    internal class ThreeLinesWithRipples : BaseMotion
    {
        GameObject _rotate;
        LyricTextMesh _text;
        /// <summary>
        /// Row count from the packing, or 1 when PackIntoRect returns null; Cleanup uses it to
        /// place the wipe below the rows.
        /// </summary>
        int _numLines;
        /// <summary>
        /// Time.time of the last ripple; it starts at 0, so no ripple is emitted during the first
        /// second of play.
        /// </summary>
        float _lastRippleEmit;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                _rotate = NewGameObject("Rotate");

                _text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft, 0);
                SetParent(_text.gameObject, _rotate.transform);
                var breaks = Layout.PackIntoRect(_text, 3, HorizontalAlign.Left, H * 1.3f);
                _numLines = breaks?.Length ?? 1;

                // Fits the text into a 972-high box whose width follows the camera aspect, taking
                // the smaller factor; e.g. text 2000 wide and 300 high at aspect 16/9 gives s1 =
                // 0.864 and s2 = 3.24, so s = 0.864.
                var s1 = 972 * DefaultCamera.aspect / _text.Width;
                var s2 = 972 / _text.Height;
                var s = MathF.Min(s1, s2);
                _text.transform.localScale = Vector3.one * s;
                _text.transform.localPosition = -_text.MeshBounds.center * s - new Vector3(-100f, 0, 0);

                // Parks each word 2000 local units right; OnWordStart subtracts the same 2000 to
                // bring it home.
                foreach (var w in _text)
                {
                    var x = (Component) w;
                    var p = x.transform.localPosition;
                    p.x += 2000;
                    x.transform.localPosition = p;
                }

                _rotate.transform.localEulerAngles = new Vector3(0, 0, 19);
            });
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                // The tween target is read now, while the word still carries its +2000 offset, so
                // it lands on its laid-out position.
                var word = _text[el.Index];
                LeanTween.moveLocalX(word.gameObject, word.transform.localPosition.x - 2000, 0.4f).setEase(LeanTweenType.easeOutSine);

                var time = Time.time;
                // Limits ripples to at most one per second however fast words arrive.
                if (time - _lastRippleEmit > 1)
                {
                    EmitRipple();
                    _lastRippleEmit = time;
                }
            });
        }

        void EmitRipple()
        {
            // These local constants hide the inherited H inside this method.
            const float L = 700f;
            const float H = 500f;

            const int MaxRetry = 10;
            var bounds = new Bounds(Vector3.zero, new Vector3(L, H));
            var pos = new Vector3();
            // Samples up to ten points in a 1600 x 1000 area and stops at the first outside the
            // central 700 x 500 box (|x| > 350 or |y| > 250); if all ten land inside, the last
            // sample is used.
            for (var i = 0; i < MaxRetry; i++)
            {
                pos.x = Random.Range(-800f, 800f);
                pos.y = Random.Range(-500f, 500f);
                if (!bounds.Contains(pos)) break;
            }

            var rippleMesh = NewShapeMesh("Ripple", MaterialLibrary.CreateInvert(0));
            // Under _rotate the ripple shares the tilt and is destroyed with the group.
            SetParent(rippleMesh.gameObject, _rotate.transform);
            rippleMesh.gameObject.AddComponent<Ripple>();
            rippleMesh.transform.localPosition = pos;
            rippleMesh.transform.localScale = Vector3.one * Random.Range(2f, 6f);
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            // The wipe waits 0.37 s minus the next motion's Pre, clamped at 0; e.g. Pre = 0.1
            // gives 0.27 s, no next motion gives 0.37 s.
            var next = nextMotionInfo?.Pre ?? 0;
            var d = Mathf.Max(0, 0.37f - next);
            LeanTween.delayedCall(gameObject, d, () =>
            {
                var m1 = NewShapeMesh("Mask1");
                SetParent(m1.gameObject, _rotate.transform);
                m1.Color = Color.black;
                m1.Filled = true;
                m1.Rectangle(-1500, 0, 3000, 1000);

                var s = _text.transform.localScale.x;
                // The edge sits below the text by ceil(rows / 2) + 0.15 rows of H plus T, scaled
                // by s: 2.15 H + T for 3 rows, 1.15 H + T for 1 row.
                var p = new Vector3(
                    // X
                    0,

                    _text.transform.localPosition.y
                    - ((H * (MathF.Ceil(_numLines / 2f) + 0.15f) + T) * s),

                    // Z
                    0
                );

                m1.transform.localPosition = p;
                // From zero Y scale Mask1 grows upward from p.y, since its rectangle lies above
                // its origin.
                m1.transform.localScale = new Vector3(1, 0, 1);
                LeanTween.scaleY(m1.gameObject, 1, 0.25f);

                var m2 = NewShapeMesh("Mask2");
                SetParent(m2.gameObject, _rotate.transform);
                m2.Color = Color.black;
                m2.Filled = true;
                m2.Rectangle(-1500, -1000, 3000, 1000);
                // Mask2 covers the 1000 units below p.y, raised 5 units to overlap Mask1's edge,
                // and slides in from the left.
                m2.transform.localPosition = new Vector3(-3000, p.y + 5, 0);
                LeanTween.moveLocalX(m2.gameObject, 0, 0.25f).setOnComplete(() =>
                {
                    // Destroying _rotate removes the text, ripples and both masks; Mask3 is
                    // created afterwards, so it is not under the group.
                    Object.Destroy(_rotate.gameObject);
                    var m3 = NewShapeMesh("Mask3");
                    m3.Color = Color.black;
                    m3.Filled = true;
                    var width = 1080f * DefaultCamera.aspect;
                    m3.Rectangle(-width * 0.5f, -540f, width, 1080f);
                    LeanTween.moveLocalY(m3.gameObject, 1080f, 0.08f).setOnComplete(() =>
                    {
                        Object.Destroy(gameObject);
                    });
                });
            });
            // Runs immediately, before the delayed wipe.
            base.Cleanup(nextMotionInfo);
        }

        void Update()
        {
            // _text stays null until OnLineStart's delayed callback runs.
            if (_text == null) return;
            var p = _text.transform.localPosition;
            // 0.15 units per frame, so the drift speed follows the frame rate.
            p.x -= 0.15f;
            _text.transform.localPosition = p;
        }
    }
}
