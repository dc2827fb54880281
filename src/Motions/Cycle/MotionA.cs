/*
 * Builds one lyric line's cycle motion. The line is laid out and fitted to the screen, then
 * hidden. RotateMotion spins its first word, or first three words, into place, and then the other
 * elements ease back to their laid-out positions and fade in and out. A RotateLineCircle plays
 * alongside, and the object destroys itself after the clamped line duration. Init must run first;
 * StartAnimation only replays from the positions Init recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Unity.Threading;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace LyricSpeaker.Motions.Cycle
{
    /// <summary>
    /// Added to every top-level text element by MotionA.Init. RotateMotion.UpdateStyle sets
    /// IsFadeIn on the words it drives, so MotionA's fade-in tweens leave their alpha alone.
    /// </summary>
    public class AlphaManager : MonoBehaviour
	{
        public bool IsFadeIn;
    }

    public class MotionA : BaseMotion
    {
        private LyricTextMesh _text;
        private RotateMotion _rotateMotion;
        private float _maxWidth = Graphics.Screen.width * 0.9f;
        private float _maxHeight = 200;

        /// <summary>
        /// World positions of the text's elements, captured in Init in enumeration order. Both Init
        /// and StartAnimation use them as the end points of the settle tweens.
        /// </summary>
        private List<Vector3> _originalPositions = new List<Vector3>();

        private AnimationCurve _animationCurve;

        private RotateLineCircle _rotateLineCircle;

        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            var animationData = new List<List<float>>();
            animationData.Add(new[] { 0f, 0f, 0f, 3.970465f, 3.970465f }.ToList());
            animationData.Add(new[] { 1f, 0.2423972f, 0.8520122f, 1.369185f, 1.367368f }.ToList());
            animationData.Add(new[] { 1f, 0.275471f, 0.893272f, 0.954983f, 0.6839377f }.ToList());
            animationData.Add(new[] { 0f, 0.5960245f, 0.9695845f, 0.09476963f, 0.09476963f }.ToList());
            animationData.Add(new[] { 0f, 1f, 1f, 0.1380731f, 0.1380731f }.ToList());

            _animationCurve = MotionCycleGraphics.CreateAnimationCurve(animationData);

            name = "motionA";
            IsLangJa = isLangJa;
            _text = LyricTextMesh.Create(line, font, 200, LyricTextMeshOrigin.Center);
            _text.gameObject.layer = gameObject.layer;
            _text.transform.SetParent(transform);
            _text.Color = Color.white;

            // Takes the tighter of the two fit limits. For example, a 2000-wide, 100-high line in
            // a 1728-wide box gives min(0.864, 2.0) = 0.864.
            var scale = Mathf.Min(_maxWidth / _text.VisibleWidth, _maxHeight / _text.VisibleHeight);


            _text.transform.localPosition = new Vector3(0, 0);
            // Runs until the next line starts, or for the line's own duration if it is the last.
            // ClampedDuration caps this at 10 seconds.
            Duration = (line.Next != null) ? line.Next.Start - line.Start : line.Duration;
            ClampedDuration = Mathf.Min(Duration, 10);

            // Unsuitable lines destroy the object and return before any tween starts. Japanese
            // lines need at least two elements, more than three children in the first, and over
            // one second. Other lines need at least four elements and over one second, and none of
            // the first three elements may have more than five children.
            if (IsLangJa)
            {
                if (_text[0].ChildCount <= 3 || _text.ChildCount < 2 || !(ClampedDuration > 1))
                {
                    Destroy(gameObject);
                    return;
                }
            }
            else if(_text.ChildCount >= 4 && ClampedDuration > 1)
			{
                for(int i = 0; i < 3; i++)
				{
                    if (_text[i].ChildCount > 5) 
                    {
                        Destroy(gameObject);
                        return;
                    }
                }
			}
            else
			{
                Destroy(gameObject);
                return;
			}

            InitRotateMotion();

            // When RotateMotion picked three words, GetHeadWordScale divides by zero and returns
            // infinity, so Mathf.Min keeps the fit scale.
            scale = Mathf.Min(scale, GetHeadWordScale());


            _text.transform.localScale = new Vector3(scale, scale, scale);
            // The text is shifted by half its scaled size while world positions are captured.
            // After the reset below, InverseTransformPoint turns each stored point into a local
            // target that still includes this centring shift.
            _text.transform.localPosition = new Vector3(-_text.VisibleWidth * scale / 2f, _text.VisibleHeight * scale / 2f, 0);

            foreach (var word in _text)
            {
                word.Alpha = 0;

                word.GetOrAddComponent<AlphaManager>();

                _originalPositions.Add(word.transform.position);
            }

            _text.transform.localPosition = Vector3.zero;

            _rotateMotion.UpdateStyle();
            // ClampedDuration 5 gives a rotation of min(3, 1.5) = 1.5 seconds, leaving 3.5 seconds
            // for settling.
            var animationDuration = _rotateMotion.StartAnimation(ClampedDuration * 0.6f);
            var completeAnimationDuration = ClampedDuration - animationDuration;

            LeanTween.delayedCall(gameObject, animationDuration, new Action(() => {
                var i = 0;
                foreach (var character in _text)
                {
                    var startPos = character.transform.localPosition;
                    var endPos = _originalPositions[i];
                    var word = character;

                    // モーション内から取れるようにしてるの雑だけどまあいっか
                    var alphaManager = character.GetComponent<AlphaManager>();

                    // The start position is read when the delayed call fires, which is where
                    // RotateMotion left the element.
                    LeanTween.value(character.gameObject, 0, 1, completeAnimationDuration).setOnUpdate(v =>
                    {
                        word.transform.localPosition = Vector3.Lerp(startPos, _text.transform.InverseTransformPoint(endPos), _animationCurve.Evaluate(v));
                    });

                    var alphaDuration = Mathf.Min(completeAnimationDuration * 0.2f, 1);

                    LeanTween.value(character.gameObject, 0, 1, alphaDuration).setOnUpdate(v =>
                    {
						if (!alphaManager.IsFadeIn)
						{
                            word.Alpha = v;
                        }
                    });

                    // The fade-out applies to every element and starts at 90% of the time left
                    // after the fade-in. With 3.5 seconds of settling, the fade-in lasts 0.7
                    // seconds and the 0.56-second fade-out starts at 2.52 seconds.
                    LeanTween.value(character.gameObject, 1, 0, alphaDuration * 0.8f)
                        .setOnUpdate(v => { word.Alpha = v; })
                        .setDelay((completeAnimationDuration - alphaDuration) * 0.9f);
                    i++;
                }
            }));

            _rotateLineCircle = Constants.CreateGameObject(transform, "rotateLineCircle").AddComponent<RotateLineCircle>();
            _rotateLineCircle.Init();
            _rotateLineCircle.StartRotateAnimation(Mathf.Min(ClampedDuration * 0.6f, 1.5f));

			LeanTween.delayedCall(gameObject, ClampedDuration, new Action(()=>
			{
                Destroy(this.gameObject);
            }));
        }

        public float GetHeadWordScale()
		{
            float maxHeight = 0;
            // Adds the head word's full visible height once per child, so four children of height
            // 100 give 400 and a scale of 1.75. With three words the sum stays 0.
            if(_rotateMotion.Words.Count == 1)
			{
                foreach(var character in _rotateMotion.Words[0])
				{
                    maxHeight += _rotateMotion.Words[0].VisibleHeight;
                }
			}
            return 700f / maxHeight;
        }


        /// <summary>
        /// Hides every element and lays out the rotating words again. After the rotation time, the
        /// other elements move and fade in together over at most 1.5 seconds.
        /// </summary>
        public void StartAnimation()
		{
            foreach(var word in _text)
			{
                word.Alpha = 0;
            }
            _rotateMotion.UpdateStyle();
            var animationDuration = _rotateMotion.StartAnimation(ClampedDuration * 0.6f);
            var i = 0;
            foreach (var character in _text)
            {
                var startPos = character.transform.localPosition;
                var endPos = _originalPositions[i];
                var word = character;
                var alphaManager = character.GetComponent<AlphaManager>();

                LeanTween.value(character.gameObject, 0, 1, Mathf.Min(ClampedDuration * 0.4f, 1.5f)).setOnUpdate(v =>
                {
                    if (!alphaManager.IsFadeIn)
                    {
                        word.Alpha = v;
                    }
                    word.transform.localPosition = Vector3.Lerp(startPos, _text.transform.InverseTransformPoint(endPos), _animationCurve.Evaluate(v));
                }).setDelay(animationDuration);
                i++;
            }
            _rotateLineCircle.StartRotateAnimation(Mathf.Min(ClampedDuration * 0.6f, 1.5f));
        }

        public void InitRotateMotion()
        {
            _rotateMotion = new RotateMotion();
            _rotateMotion.Init(_text, IsLangJa);
        }

        private void Update()
		{
			if (Input.GetKeyDown("s"))
			{
                StartAnimation();
            }
        }

        public void OnExWordStart(LyricElement el)
        {
        }
    }
}
