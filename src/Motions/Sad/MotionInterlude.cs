/*
 * Fills the time between sung lines with a repeating series of short abstract animations, or
 * "cuts". Start shuffles a fixed list of cut builders and shows the first one. Next then destroys
 * the shapes of the current cut and builds the following one. Update triggers Next every 5 seconds
 * of real time until a beat arrives, and after that OnBeat triggers it at the start of a bar. Each
 * cut gets a duration and schedules all of its LeanTween animations inside it. Remove blocks
 * further changes, may play a closing circle transition, and then destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using UnityEngine;
using UnityEngine.UI;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    class MotionInterlude : Motion
    {
        /// <summary>
        /// Shortest gap in seconds between beat-driven changes. A bar start that arrives sooner
        /// than this is ignored.
        /// </summary>
        const float MIN_CHANGE_TIME = 2.5f;
        /// <summary>
        /// Seconds between changes when no beat has been received. It is also the duration each cut
        /// gets in that mode.
        /// </summary>
        const float MAX_CHANGE_TIME = 5f;

        /// <summary>
        /// Real-time timestamp of the last completed Next call. ElapsedFromLastChange measures from
        /// this value.
        /// </summary>
        float lastChangeTime;

        /// <summary>
        /// Shapes built by the current cut. Next destroys each one before building the next cut.
        /// </summary>
        List<Shape> shapes;
        List<Cut> cuts;
        /// <summary>
        /// Counter that only increases and is taken modulo the cut count, so the shuffled order
        /// repeats. With 7 cuts, values 0 to 6 are used in order and 7 maps back to the first.
        /// </summary>
        int effectIndex;
        /// <summary>
        /// Turned on by the first beat and never turned off. From then on Update stops driving
        /// changes and OnBeat takes over.
        /// </summary>
        bool useBeat = false;
        /// <summary>
        /// Guards Next. It is false before Start has built the lists and false again once Remove
        /// begins, so late Update or beat calls do nothing.
        /// </summary>
        bool initialized = false;

        /// <summary>
        /// Pairs a cut builder with a bg flag, which is true for the moon and morph cuts. Next
        /// invokes only the builder.
        /// </summary>
        struct Cut
        {
            public CutDelegate cut;
            public bool bg;

            public Cut(CutDelegate cut, bool bg)
            {
                this.cut = cut;
                this.bg = bg;
            }
        }

        /// <summary>
        /// Signature shared by every cut builder. Its argument is the number of seconds the cut
        /// should last.
        /// </summary>
        protected delegate void CutDelegate(float duration);

        public override void Start()
        {
            base.Start();

            shapes = new List<Shape>();

            cuts = new List<Cut>
                {
                    new Cut(MakeCircles,false),
                    new Cut(MakeRects,false),
                    new Cut(MakeCircles2,false),
                    new Cut(MakeRects2,false),
                    new Cut(MakeMoon,true),
                    new Cut(MakeRectAndCircle,false),
                    new Cut(MakeMorph,true),
                };
            // Randomizes which cut plays first and the cycle order for this instance. After this
            // the order stays fixed.
            cuts.Shuffle();

            // Must be set before the call below, because Next returns early while this is false.
            initialized = true;

            Next();
        }

        public override IEnumerator Remove(float duration)
        {
            // Cleared first so that Update and OnBeat cannot start a new cut while the object is
            // being removed.
            initialized = false;

            if (BackgroundFill)
            {
                // The transition takes half the removal time, capped at one second. A duration of
                // 4 gives 1, and a duration of 1 gives 0.5.
                var tweenDuration = Mathf.Min(duration * 0.5f, 1.0f);
                BackgroundFill = false;
                TransitionCircle(tweenDuration, new Vector3(-400f, 0f, 100f), BackgroundColor, 6);
                yield return new WaitForSeconds(tweenDuration);
            }
            else
            {
                // With no fill to close, the object is destroyed on the next frame.
                yield return null;
            }
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            shapes?.Clear();
            shapes = null;
            cuts?.Clear();
            cuts = null;
        }

        void Update()
        {
            if (useBeat)
            {
                return;
            }

            // In time-based mode, moves to the next cut once more than MAX_CHANGE_TIME has passed
            // since the last one.
            if (ElapsedFromLastChange > MAX_CHANGE_TIME)
            {
                Next();
            }
        }

        public override void OnBeat(BeatInfo beat)
        {
            useBeat = true;

            // Changes only on the first count of a bar. With 4 counts per bar, counts 1, 5 and 9
            // leave remainder 1. The elapsed check stops bars shorter than 2.5 seconds from
            // changing the cut on every bar.
            if (beat.Count % beat.CountsInBar == 1 && ElapsedFromLastChange > MIN_CHANGE_TIME)
            {
                Next();
            }
        }

        float ElapsedFromLastChange
        {
            // Uses realtimeSinceStartup, so pausing or scaling Unity's game time does not delay
            // changes.
            get { return Time.realtimeSinceStartup - lastChangeTime; }
        }

        void Next()
        {
            if (!initialized)
            {
                return;
            }

            // Stops tweens registered on this object, including MakeMorph's timers, so they do not
            // call into shapes that are about to be destroyed.
            LeanTween.cancel(gameObject);
            foreach (var shape in shapes)
            {
                Destroy(shape.gameObject);
            }
            shapes.Clear();

            // Post-increment, so the first call uses index 0.
            var cut = cuts[effectIndex++ % cuts.Count];

            Debug.LogFormat("next cut {0}", cut);
            BackgroundFill = false;

            // In beat mode the new cut gets the time the previous cut lasted, read before
            // lastChangeTime is reset. For example, a change at 10.0 s followed by one at 13.2 s
            // gives the new cut 3.2 seconds.
            if (useBeat)
            {
                cut.cut(ElapsedFromLastChange);
            }
            else
            {
                cut.cut(MAX_CHANGE_TIME);
            }

            lastChangeTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Three random placements centred on the screen origin. x is within ±45% of the screen
        /// width, y within ±20% of its height, and size is between 130 and 400. Screen here is the
        /// project's alias, not UnityEngine.Screen.
        /// </summary>
        Parameter.SpeakerUnit[] GetRandomuUnits()
        {
            var units = new Parameter.SpeakerUnit[3];
            for (var i = 0; i < units.Length; i++)
            {
                units[i] = new Parameter.SpeakerUnit(
                    UnityEngine.Random.Range(-Screen.width * 0.45f, Screen.width * 0.45f),
                    UnityEngine.Random.Range(-Screen.height * 0.2f, Screen.height * 0.2f),
                    UnityEngine.Random.Range(130f, 400f)
                );
            }
            return units;
        }

        void MakeCircles(float duration)
        {
            var units = GetRandomuUnits();
            foreach (var unit in units)
            {
                var shape = Shape.Create<ConcentricCircles>(transform, EffectColor);
                shape.transform.localPosition = new Vector3(unit.position.x, unit.position.y, 0f);
                shape.size = unit.size;
                shape.AnimateIn(duration, BackgroundColor);
                shapes.Add(shape);
            }
        }

        void MakeCircles2(float duration)
        {
            // The circles animate over 90% of the cut while the added RectAndCircle uses the full
            // duration. A 5 s cut gives 4.5 s and 5 s.
            MakeCircles(duration * 0.9f);

            var shape = Shape.Create<RectAndCircle>(transform, EffectColor);
            // The int overload of Random.Range gives a whole-degree tilt from -60 to 59.
            shape.transform.Rotate(0f, 0f, UnityEngine.Random.Range(-60, 60));
            shape.Rotation = 0.1f;
            shape.AnimateInOut(duration);
            shapes.Add(shape);
        }

        void MakeRects(float duration)
        {
            var units = GetRandomuUnits();
            foreach (var unit in units)
            {
                var shape = Shape.Create<ConcentricRectangles>(transform, EffectColor);
                shape.transform.localPosition = new Vector3(unit.position.x, unit.position.y, 0f);
                // Rectangles are drawn at 80% of the unit size, so the random size range of
                // 130–400 becomes 104–320.
                shape.size = unit.size * 0.8f;
                shape.AnimateIn(duration);
                shapes.Add(shape);
            }
        }

        void MakeRects2(float duration)
        {
            MakeRects(duration * 0.9f);

            var shape = Shape.Create<RectAndCircle>(transform, EffectColor);
            shape.transform.Rotate(0f, 0f, UnityEngine.Random.Range(-60, 60));
            shape.Rotation = 0.1f;
            shape.AnimateInOut(duration);
            shapes.Add(shape);
        }

        void MakeMoon(float duration)
        {
            // Half the screen size, so Vector3.Scale below turns fractions into offsets from the
            // centre. On a screen 1680 wide, -0.3 gives x = -252.
            var screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            var color = new Color(0.8f, 0.8f, 0.8f, 1f);

            Fireworks[] stars =
                {
                    Shape.Create<Fireworks>(transform, color),
                    Shape.Create<Fireworks>(transform, color),
                    Shape.Create<Fireworks>(transform, color),
                };
            stars[0].transform.localPosition = Vector3.Scale(new Vector3(-0.3f, 0.6f), screenCenter);
            stars[1].transform.localPosition = Vector3.Scale(new Vector3(-0.1f, -0.1f), screenCenter);
            stars[2].transform.localPosition = Vector3.Scale(new Vector3(-0.7f, -0.5f), screenCenter);

            for (var i = 0; i < stars.Length; i++)
            {
                var star = stars[i];
                star.Radius = 10f;
                star.LineWidth = 1f;
                star.lineDir = new Vector2(1f, 1f).normalized;

                var pos = star.transform.localPosition;
                // Each star starts 1500 units up and to the right of its target. It flies back
                // over 30% of the cut after a random delay of up to 20%, then pulses over 40%, so
                // it finishes by 90% of the duration.
                star.transform.localPosition += new Vector3(1f, 1f, 0f) * 1500f;

                LeanTween.moveLocal (star.gameObject, pos, duration * 0.3f)
                    .setEase (Sad.Param.EaseBasic)
                    .setDelay(UnityEngine.Random.Range(0f, duration * 0.2f))
                        .setOnComplete(() => {
                    star.Pulse(100f, duration * 0.4f, new Color(0.3f, 0.3f, 0.3f, 1f));
                });
            }
            shapes.AddRange(stars);

            var moon = Shape.Create<Shape>(transform, EffectColor);
            // Moon and mask are equal circles with the same stencil reference of 1. The moon's
            // material also sets a stencil comparison, so where the moon shows depends on the mask
            // drawn in front at z -2.
            moon.DrawCircle(150f, 2, true);
            moon.material.SetFloat("_Stencil", 1);
            moon.material.SetFloat("_StencilComp", 6f);

            var mask = Shape.Create<Shape>(transform, Color.white, Shader.Find("Lyric Speaker/Mask"));
            mask.DrawCircle(150f, 2, true);
            mask.material.SetFloat("_Stencil", 1);
            mask.transform.localPosition = Vector3.forward * -2f;

            moon.transform.localPosition = Vector3.Scale(new Vector3(0.46f, -0.53f), screenCenter);
            // The mask sits slightly right of and below the moon. Over the cut the moon rises 40
            // units while the mask shrinks to 0.8 scale, which changes how much they overlap.
            mask.transform.localPosition = Vector3.Scale(new Vector3(0.48f, -0.55f), screenCenter);

            LeanTween.moveLocalY(moon.gameObject, moon.transform.localPosition.y + 40f, duration);
            LeanTween.scale(mask.gameObject, Vector3.one * 0.8f, duration);

            shapes.Add(moon);
        }

        void MakeRectAndCircle(float duration)
        {
            var shape = Shape.Create<RectAndCircle>(transform, EffectColor);
            // insideUnitCircle scaled by (500, 50) spreads the shape wide and flat: x within ±500
            // and y within ±50.
            shape.transform.localPosition = Vector3.Scale(UnityEngine.Random.insideUnitCircle, new Vector3(500f, 50f));
            shape.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-90, 90));
            // Slow random spin rate in either direction.
            shape.Rotation = UnityEngine.Random.Range(-0.2f, 0.2f);
            shape.RectRaduis = 70f;
            shape.CircleRadius = 100f;
            shape.AnimateInOut(duration);
            shapes.Add(shape);
        }

        void MakeMorph(float duration)
        {
            var units = GetRandomuUnits();
            foreach (var unit in units)
            {
                var shape = Shape.Create<MorphElement>(transform, EffectColor);
                shape.transform.localPosition = new Vector3(unit.position.x, unit.position.y, 0f);
                shape.size = 0f;
                // Random start offset for each shape, within the first 20% of the cut.
                var startDelay = duration * UnityEngine.Random.value * 0.2f;

                var size = unit.size * 0.8f;
                // This value tween serves only as a timer: when it completes after startDelay, the
                // grow-in starts.
                LeanTween.value(gameObject, 0f, 1f, startDelay)
                    .setOnComplete(() => shape.AnimateIn(duration * 0.3f, size));

                // Timeline in fractions of duration after startDelay: grow from 0 to 0.3, morph up
                // from 0.3 to 0.6, morph down from 0.6 to 0.9. With duration 5 and startDelay 0.5,
                // the shape grows at 0.5–2.0 s, morphs to 1 at 2.0–3.5 s and back to 0 at 3.5–5.0
                // s. These tweens sit on this object, so Next's LeanTween.cancel stops them.
                LeanTween.value(gameObject, 0f, 1f, duration * 0.3f)
                    .setDelay(startDelay + duration * 0.3f)
                    .setEase(LeanTweenType.easeInOutSine)
                   .setOnUpdate((float value) => shape.morph = value);
                LeanTween.value(gameObject, 1f, 0f, duration * 0.3f)
                    .setDelay(startDelay + duration * 0.6f)
                    .setEase(LeanTweenType.easeInOutSine)
                   .setOnUpdate((float value) => shape.morph = value);



                shapes.Add(shape);
            }
        }

        /// <summary>
        /// The grid is randomized halfway through while it accelerates toward z 200 over the whole
        /// duration. These tweens are registered on the shape's own object.
        /// </summary>
        void MakeFractals(float duration)
        {
            var shape = Shape.Create<FractalGrids>(transform, EffectColor);
            shapes.Add(shape);
            LeanTween.value(shape.gameObject, 0f, 1f, duration * 0.5f)
                .setOnComplete(() => shape.Randomize());
            LeanTween.moveLocalZ(shape.gameObject, 200f, duration)
                .setEase(LeanTweenType.easeInQuart);
        }

        /// <summary>
        /// Same timing as MakeFractals, but the halfway step rotates the grid by 45 degrees and the
        /// grid moves toward z -100.
        /// </summary>
        void MakeFractals2(float duration)
        {
            var shape = Shape.Create<FractalGrids>(transform, EffectColor);
            shapes.Add(shape);
            LeanTween.value(shape.gameObject, 0f, 1f, duration * 0.5f)
                .setOnComplete(() => shape.transform.Rotate(0f, 0f, 45f));
            LeanTween.moveLocalZ(shape.gameObject, -100f, duration)
                .setEase(LeanTweenType.easeInQuart);
        }
    }
}
