/*
 * Plays a fixed, looping list of full-screen transition animations: wipes, expanding ripples, a
 * triangle burst and stripes. Each animation ends by calling OnComplete, which queues the next
 * list entry. DoNext starts the queued entry only once _ready has been set by a tick. Ticks come
 * from beats via OnBeat or, if the lyric data has no beats, from a one-second coroutine. If a tick
 * arrives while an animation is still running, _ready stays set and the next entry starts as soon
 * as that animation finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Spark
{
internal class Interlude : BaseMotion
{
    /// <summary>
    /// Ripple origins in screen units, picked by the three DoubleRipple wrappers and at random
    /// (indices 0 to 2) by Triangles and Stripes.
    /// </summary>
    private readonly Vector3[] _rippleCenter = {
        new Vector3(-538f, 243f),
        new Vector3(644f, 338f),
        new Vector3(538f, -243f),
    };

    /// <summary>
    /// _count is the index of the next entry to queue; it is taken modulo the array length, so the
    /// list repeats.
    /// </summary>
    private Action[] _sequence;
    private int _count;

    /// <summary>
    /// _ready is set by a tick and cleared when a motion starts; _nextMotion is set by OnComplete
    /// and cleared when it starts, and a motion runs only when both are set.
    /// </summary>
    private bool _ready;
    private Action _nextMotion;
    /// <summary>
    /// Time of the last accepted beat; starts at 0, so the first beat after one second of play is
    /// accepted.
    /// </summary>
    private float _prevTime;

    private void Start()
    {
        _sequence = new Action[]
        {
            LeftToUpRect,
            HalfRectPassingX,
            LeftToUpRect,
            BottomLeftDoubleRipple,
            BottomLeftDoubleRipple,
            TopLeftDoubleRipple,
            TopLeftDoubleRipple,
            TopRightDoubleRipple,
            TopRightDoubleRipple,
            Triangles,
            BottomLeftDoubleRipple,
            TopLeftDoubleRipple,
            TopRightDoubleRipple,
            Stripes,
        };

        _ready = true;
        _nextMotion = _sequence[0];
        // Entry 0 is already queued, so the next OnComplete takes entry 1.
        _count = 1;
        LeanTween.delayedCall(gameObject, 1f, () =>
        {
            // Without beat data no OnBeat ticks arrive, so the coroutine supplies one tick per
            // second instead.
            if (LyricData.Beats == null)
                StartCoroutine(OneSecInterval());

            DoNext();
        });
    }

    private IEnumerator OneSecInterval()
    {
        while (gameObject != null)
        {
            yield return new WaitForSeconds(1f);
            _ready = true;
            DoNext();
        }
    }

    private void OnComplete()
    {
        // For example, after Stripes (index 13) _count is 14, and 14 % 14 = 0 queues LeftToUpRect
        // again.
        _nextMotion = _sequence[_count++ % _sequence.Length];
        DoNext();
    }

    private void DoNext()
    {
        // A tick that arrives mid-animation leaves _ready true and returns here, so the pending
        // OnComplete starts the next motion at once.
        if (!_ready || _nextMotion == null)
            return;

        // The fields are reset after the call returns, so every motion must reach OnComplete
        // through a later callback; a call made during _nextMotion() would have its queued entry
        // cleared.
        _nextMotion();
        _nextMotion = null;
        _ready = false;
    }

    public override void OnBeat(BeatInfo beatInfo)
    {
        LeanTween.delayedCall(gameObject, 0.7f, () =>
        {
            // Beats closer than one second apart are ignored, so at most one motion starts per
            // second.
            if (Time.time - _prevTime > 1f)
            {
                _prevTime = Time.time;
                _ready = true;
                DoNext();
            }
        });
    }

    public override void Cleanup(MotionInfo nextMotionInfo)
    {
        // The delay is shortened by the next motion's Pre value, so this object is destroyed 0.7s
        // after the next motion's own lead-in point.
        LeanTween.delayedCall(gameObject, 0.7f - nextMotionInfo.Pre, () =>
        {
            Destroy(gameObject);
        });
    }

    private void LeftToUpRect()
    {
        var shape = NewShapeMesh();
        shape.Color = Color.black;
        shape.Filled = true;
        shape.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenHeight);
        // Starts one screen width to the right, slides in over 0.1s, holds for 0.25s, then slides
        // up off the screen before completing.
        shape.transform.position = new Vector3(DefaultScreenWidth, 0);
        LeanTween.moveLocalX(shape.gameObject, 0f, 0.1f).setOnComplete(() => {
            LeanTween.moveLocalY(shape.gameObject, DefaultScreenHeight, 0.1f).setDelay(0.25f).setOnComplete(() => {
                Destroy(shape.gameObject);
                OnComplete();
            });
        });
    }

    private void HalfRectPassingX()
    {
        var shape = NewShapeMesh();
        shape.Color = Color.black;
        shape.Filled = true;
        shape.Rectangle(0, -DefaultScreenHeight * 0.5f, DefaultScreenWidth * 0.4f, DefaultScreenHeight);
        shape.transform.localPosition = new Vector3(DefaultScreenWidth * 0.5f, 0);
        // The bar's left edge starts at the right screen edge (0.5W). At -0.9W its right edge is
        // at -0.9W + 0.4W = -0.5W, just past the left edge.
        LeanTween.moveLocalX(shape.gameObject, -DefaultScreenWidth * 0.9f, 0.2f).setOnComplete(() => {
            Destroy(shape.gameObject);
            OnComplete();
        });
    }

    private void TopLeftDoubleRipple()
    {
        DoubleRipple(_rippleCenter[0]);
    }

    private void TopRightDoubleRipple()
    {
        DoubleRipple(_rippleCenter[1]);
    }

    private void BottomLeftDoubleRipple()
    {
        DoubleRipple(_rippleCenter[2]);
    }

    private void DoubleRipple(Vector3 center)
    {
        // Any screen point lies within half the screen diagonal of the origin, so a circle of this
        // radius around the center covers the whole screen.
        float r = center.magnitude + new Vector3(DefaultScreenWidth * 0.5f, DefaultScreenHeight * 0.5f).magnitude;
        var circle0 = SingleRipple(center, r, Color.black, 0f);
        // The second ripple sits 0.1 lower in z, so it does not share a depth with the first.
        center.z -= 0.1f;
        var circle1 = SingleRipple(center, r, Color.white, 0.33f);
        // 0.61 = 0.33 white delay + 0.03 inner delay + 0.25 scale time, the moment the white disc
        // fully covers the screen.
        LeanTween.delayedCall(gameObject, 0.61f, () =>
        {
            Destroy(circle0.gameObject);
            Destroy(circle1.gameObject);
            OnComplete();
        });
    }

    private ShapeMesh SingleRipple(Vector3 center, float r, Color color, float delay)
    {
        var outer = NewShapeMesh("Outer");
        outer.Color = color;
        outer.Filled = false;
        // A 250-wide ring whose radius is offset by half its line width (125); it scales up 0.03s
        // ahead of the disc as a leading edge.
        outer.LineWidth = 250f;
        outer.CircleResolution = 100;
        outer.Circle(0f, 0f, r + 125f);
        outer.transform.localPosition = center;
        outer.transform.localScale = Vector3.zero;
        // The ring destroys itself when its tween ends; only the inner disc is returned for the
        // caller to destroy.
        LeanTween.scale(outer.gameObject, Vector3.one, 0.25f).setDelay(delay).setDestroyOnComplete(true);

        var inner = NewShapeMesh("Inner");
        inner.Color = color;
        inner.Filled = true;
        inner.CircleResolution = 100;
        inner.Circle(0f, 0f, r);
        inner.transform.localPosition = center;
        inner.transform.localScale = Vector3.zero;
        LeanTween.scale(inner.gameObject, Vector3.one, 0.25f).setDelay(delay + 0.03f);

        return inner;
    }

    private void Triangles()
    {
        // An equilateral triangle with circumradius r (60° steps): rc = 0.5r, rs ≈ 0.866r, and y =
        // 0.25r shifts it so its vertical extent runs from -0.75r to 0.75r.
        const float angle = Mathf.PI * 2f / 6f;
        var r = DefaultScreenHeight * 0.2f;
        var rc = Mathf.Cos(angle) * r;
        var rs = Mathf.Sin(angle) * r;
        var y = (r - rc) * 0.5f;

        var t0 = NewShapeMesh();
        t0.Color = Color.black;
        t0.Filled = true;
        t0.MoveTo(0f, -r + y);
        t0.LineTo(-rs, rc + y);
        t0.LineTo(rs, rc + y);
        t0.Close();

        const int count = 6;
        var p = t0.transform.position;
        var cp = DefaultCamera.transform.position;
        for (var i = 0; i < count; i++)
        {
            var rand = Random.Range(0.25f, 0.6f);
            // Six copies are spread one per sixth of a turn, each jittered by up to half a step.
            var theta = (i + Random.value * 0.5f) / count * Mathf.PI * 2f;
            var t1 = NewShapeMesh();
            SetParent(t1.gameObject, t0.transform);
            t1.Color = Color.black;
            t1.Filled = true;
            t1.MoveTo(0f, -r + y);
            t1.LineTo(-rs, rc + y);
            t1.LineTo(rs, rc + y);
            t1.Close();
            if (Random.value < 0.5f)
                t1.transform.localEulerAngles = new Vector3(0, 0, 180f);

            var dz = Random.Range(-800, 300);
            // The radius is scaled by the ratio of camera distances, so copies pushed deeper by dz
            // land farther out and still project to about the chosen fraction of the screen.
            rand *= (cp.z - (p.z + dz)) / (cp.z - p.z);
            t1.transform.localPosition = new Vector3(
                Mathf.Cos(theta) * rand * DefaultScreenWidth,
                Mathf.Sin(theta) * rand * DefaultScreenHeight,
                dz);
        }

        t0.transform.localPosition = new Vector3(0f, DefaultScreenHeight, 0f);
        LeanTween.moveLocalY(t0.gameObject, DefaultScreenHeight * 0.03f, 0.13f).setOnComplete(() =>
        {
            LeanTween.moveLocalY(t0.gameObject, 0f, 1f).setOnComplete(() =>
            {
                LeanTween.rotateZ(t0.gameObject, 90f, 0.15f);
                // s = 2rc / H = r / H = 0.2. Moving to s times the camera distance enlarges the
                // triangle about fivefold, so its 2rc height fills the screen height.
                var s = rc * 2f / DefaultScreenHeight;
                p.x -= r * 0.2f;
                p.z = cp.z + (p.z - cp.z) * s;
                LeanTween.move(t0.gameObject, p, 0.15f).setOnComplete(() =>
                {
                    t0.Rectangle(-rs, rc + y, rs * 2f, DefaultScreenWidth * s);
                    LeanTween.moveX(t0.gameObject, DefaultScreenWidth * 0.5f * s + rc + y, 0.1f).setDelay(0.2f).setOnComplete(() =>
                    {
                        LeanTween.delayedCall(t0.gameObject, 0.25f, () =>
                        {
                            Destroy(t0.gameObject);
                            // Triangles never calls OnComplete itself; the follow-up ripple does.
                            RippleBlackStart(_rippleCenter[Random.Range(0, 3)]);
                        });
                    });
                });
            });
        });
    }

    private void RippleBlackStart(Vector3 center)
    {
        var black = NewShapeMesh();
        black.Color = Color.black;
        black.Filled = true;
        black.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenHeight);

        float r = center.magnitude + new Vector3(DefaultScreenWidth * 0.5f, DefaultScreenHeight * 0.5f).magnitude;
        center.z -= 0.1f;
        var circle = SingleRipple(center, r, Color.white, 0f);

        // 0.28 = 0.25 scale time + 0.03 inner-disc delay, when the white disc has covered the
        // screen.
        LeanTween.delayedCall(gameObject, 0.28f, () =>
        {
            Destroy(black.gameObject);
            Destroy(circle.gameObject);
            OnComplete();
        });
    }

    private void Stripes()
    {
        var center = _rippleCenter[Random.Range(0, 3)];
        var r = center.magnitude + new Vector3(DefaultScreenWidth * 0.5f, DefaultScreenHeight * 0.5f).magnitude;
        var circle = SingleRipple(center, r, Color.black, 0f);
        LeanTween.delayedCall(gameObject, 0.28f, () =>
        {
            Destroy(circle.gameObject);

            var size = DefaultScreenWidth;
            var w = size * 0.5f;
            var x = -w;
            var y = -w;

            var count = 0;
            var d = 0f;
            // Only even-numbered stripes advance x, each by 0.08 to 0.2 of the width, so about 5
            // to 13 vertical stripes are made, with horizontal ones between them.
            while (x < w)
            {
                var stripe = NewShapeMesh();
                stripe.transform.localPosition = new Vector3(x, y);
                stripe.Color = Color.black;
                stripe.Filled = true;
                var distNext = Random.Range(0.08f, 0.2f) * size;
                var distPrev = distNext * Random.value;
                // Later stripes start later, with up to 0.4s of jitter either way, so the first
                // delays can be negative.
                var delay = count * 0.1f + Random.Range(-0.4f, 0.4f);
                if (count % 2 == 0)
                {
                    // The height is chosen so the top edge always sits at `size` whatever the
                    // current y, and the bottom reaches distPrev below y.
                    stripe.Rectangle(0, -distPrev, distNext, size - y + distPrev);
                    LeanTween.moveLocalY(stripe.gameObject, y + size, 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutSine).setDestroyOnComplete(true);
                    x += distNext;
                }
                else
                {
                    stripe.Rectangle(-distPrev, 0, size - x + distPrev, distNext);
                    LeanTween.moveLocalX(stripe.gameObject, x + size, 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutSine).setDestroyOnComplete(true);
                    y += distNext;
                }

                if (d < delay)
                    d = delay;
                count++;
            }

            // The whole motion turns -90° partway through. After d, the largest stripe delay, the
            // rotation is reset before the next motion starts.
            LeanTween.rotateZ(gameObject, -90f, 0.17f).setDelay(d * 0.3f);
            LeanTween.delayedCall(gameObject, d, () =>
            {
                transform.localEulerAngles = Vector3.zero;
                OnComplete();
            });
        });
    }
}
}
