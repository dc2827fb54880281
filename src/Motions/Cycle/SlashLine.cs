/*
 * Draws a line whose two ends slide along the same diagonal path from (600, 600) toward (-450,
 * -450), each end timed by its own curve, so the visible segment changes length as it travels.
 * Init must run before StartAnimation, because it creates the line and both curves.
 */
using DarkTonic.MasterAudio;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Parsers;
using LyricSpeaker.Text;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class SlashLine : MonoBehaviour
    {
        PrimitiveLine _primitiveLine;
        public AnimationCurve StartCurve;
        public AnimationCurve EndCurve;

        Vector3 _startPos;
        Vector3 _endPos;

        public SlashLine Init()
        {
            // These are the fixed path endpoints, and both line ends interpolate between them.
            _startPos = new Vector3(1, 1, 0) * 600;
            _endPos = new Vector3(-1, -1, 0) * 450;
            _primitiveLine = MotionCycleGraphics.CreatePrimitiveLine(transform);
            // Both vertices start at _startPos, so the line has zero length until StartAnimation
            // moves them.
            _primitiveLine.UpdateVertex(_startPos, _startPos, 2.5f);
            var start = new List<List<float>>
            {
                new List<float>
                {
                    0, 0, 0, 12.5284f, 12.5284f
                },
                new List<float>
                {
                    0, 0.07081998f,  0.7232963f,  4.245444f,  4.245444f
                },
                new List<float>
                {
                    0, 0.2183697f,  0.9980683f,  0.09792674f,  0.09792674f
                }
            };
            var end = new List<List<float>>
                {
                    new List<float>
                    {
                        0, 0.0320099f, 0, 6.404791f, 6.404791f
                    },
                    new List<float>
                    {
                        0, 0.2133884f,  0.9119399f,  1.653023f,  1.653023f
                    },
                    new List<float>
                    {
                        0, 0.3414298f,  1f,  0.1490818f,  0.1490818f
                    }
                };
            StartCurve = MotionCycleGraphics.CreateAnimationCurve(start);
            EndCurve = MotionCycleGraphics.CreateAnimationCurve(end);
            return this;
        }

        public void StartAnimation(float duration)
        {
            // v runs from 0 to 1 over duration, and each end is placed by evaluating its own curve
            // at v; an end whose curve gives 0.5 sits at the path midpoint (75, 75, 0).
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(v =>
            {
                var start = Vector3.Lerp(_startPos, _endPos, StartCurve.Evaluate(v));
                var end = Vector3.Lerp(_startPos, _endPos, EndCurve.Evaluate(v));
                _primitiveLine.UpdateVertex(start, end);
            });
        }

        /// <summary>
        /// Pressing D logs both curves for inspection.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(StartCurve, "start");
                MotionCycleGraphics.DebugLogAnimationCurve(EndCurve, "end");
            }
        }
    }
}
