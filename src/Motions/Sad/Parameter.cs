/*
 * Holds tuning values shared by the sad-style motions: an easing curve, three fixed speaker
 * placements, a dash pattern and a rotating stencil ID counter. Sad.Param creates one instance on
 * first access.
 */
using System;
using System.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
    [Serializable]
    public class Parameter : IDisposable
    {
        const float SCREEN_WIDTH = 1680f;
        const float SCREEN_HEIGHT = 1050f;

        /// <summary>
        /// Each read advances the counter before returning it, cycling 2, 3 … 31 and then 1,
        /// because the read that would reach 32 resets to 1 instead.
        /// </summary>
        static int _stencilID = 1;
        public static int StencilID
        {
            get
            {
                _stencilID++;
                if (_stencilID >= 32)
                {
                    _stencilID = 1;
                }
                return _stencilID;
            }
        }

        /// <summary>
        /// A position in screen-centred units plus a size. It is used for the fixed units here and
        /// for MotionInterlude's random ones.
        /// </summary>
        [Serializable]
        public struct SpeakerUnit
        {
            public Vector2 position;
            public float size;

            public SpeakerUnit(float x, float y, float size)
            {
                position = new Vector2(x, y);
                this.size = size;
            }
        }

        public AnimationCurve EaseBasic;

        public SpeakerUnit[] SpeakerUnits;

        public float[] LineDash {get;private set;}

        public Parameter()
        {
            EaseBasic = new AnimationCurve();
            // Ease curve that rises steeply: it is about 0.41 of the way at 8.5% of the time and
            // 0.69 at 24%, then flattens out to 1.
            var keyframes = new Keyframe[]
            {
                new Keyframe(0f, 0f, 0f, 0f),
                new Keyframe(0.08481823f, 0.4065295f, 2.72517f, 2.72517f),
                new Keyframe(0.2440696f, 0.6947551f, 0.8561864f, 0.8561864f),
                new Keyframe(1f, 1f, 0f, 0f),
            };
            foreach(var keyframe in keyframes){
                EaseBasic.AddKey(keyframe);
            }

            // Three fixed placements in the same centred units: two on the right half, one on the
            // left half.
            SpeakerUnits = new SpeakerUnit[]
            {
                new SpeakerUnit (
                    645f,
                    340f,
                    132f
                ),
                new SpeakerUnit(
                    -534f,
                    230f,
                    384f
                ),
                new SpeakerUnit(
                    543f,
                    -241f,
                    396f
                ),
            };

            LineDash = new float[] { 10f };
        }

        public void Dispose()
        {
            EaseBasic = null;
            LineDash = null;
        }

        /// <summary>
        /// Writes each keyframe of the current curve as a C# line in the same form as the keyframe
        /// initializer in the constructor.
        /// </summary>
        public string Stringify()
        {
            var builder = new StringBuilder();

            foreach (var key in EaseBasic.keys)
            {
                builder.AppendFormat("new Keyframe({0}f, {1}f, {2}f, {3}f),\n", key.time, key.value, key.inTangent, key.outTangent);
            }

            return builder.ToString();
        }

    }
}
