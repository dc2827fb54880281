/*
 * Moves chosen lyric words around the centre in two phases. RotateMotion.Init picks either the
 * first word of the line or its first three words. UpdateStyle stacks them vertically and gives
 * each RotateWordMotion a start point and signed radii. StartAnimation then fades each one in and
 * swings it a quarter turn onto the horizontal axis. UpdateStyle must run before StartAnimation
 * because it creates the RotateWordMotion list. MotionA reads the returned duration to time the
 * rest of the line.
 */
using System;
using System.Collections.Generic;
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
    /// 回転させて文字を出現させるモーション
    /// </summary>
    internal class RotateWordMotion : MonoBehaviour
    {
        /// <summary>
        /// The position the element sits at before fading in. UpdateStyle gives every element the
        /// same value, the top element's stacked position.
        /// </summary>
        public Vector3 StartPosition = Vector3.zero;
        /// <summary>
        /// Signed radii: a positive radius ends on the top or left side, a negative one on the
        /// bottom or right.
        /// </summary>
        public float StartDistance;
        public float EndDistance;
        public Vector3 FadeInToPosition = Vector3.zero;

        private float _distance;
        private LyricTextMeshElement _lyricTextMeshElement;

        /// <summary>
        /// フェードイン回るアニメーション
        /// </summary>
        /// <param name="duration"></param>
        public void StartFadeInAnimation(float duration)
        {
            transform.localPosition = StartPosition;

            _lyricTextMeshElement = GetComponent<LyricTextMeshElement>();
            _lyricTextMeshElement.Alpha = 0;
            LeanTween.value(gameObject, 0, 1, duration).setOnUpdate(v =>
            _lyricTextMeshElement.Alpha = v).setEase(LeanTweenType.easeInQuad);

            // At 90 degrees cosine is about 0, so the fade-in ends at (0, StartDistance), which is
            // the element's own stacked position.
            var angle = Mathf.Deg2Rad * 90;
            var rightX = (float)Math.Cos(angle) * StartDistance;
            var rightY = (float)Math.Sin(angle) * StartDistance;
            FadeInToPosition = new Vector3(rightX, rightY);

            LeanTween.moveLocal(gameObject, FadeInToPosition, duration).setEase(LeanTweenType.easeOutCubic);
        }

        public void StartRotateAimation(float duration, float delay)
        {
            LeanTween.delayedCall(gameObject, delay, new Action(()=>
            {
                // _distance is shared with the angle tween below. Both tweens use the same
                // duration and ease, so the radius and the angle change together.
                _distance = StartDistance;
                LeanTween.value(gameObject, StartDistance, EndDistance, duration).setOnUpdate(v =>
                _distance = v).setEase(LeanTweenType.easeOutQuint);

                // Sweeping from 90 to 180 degrees ends at (-EndDistance, ~0), so a negative
                // EndDistance lands on the right.
                LeanTween.value(gameObject, Mathf.Deg2Rad * 90, Mathf.Deg2Rad * 180, duration).setOnUpdate(v =>
                {
                    var rightX = (float)Math.Cos(v) * _distance;
                    var rightY = (float)Math.Sin(v) * _distance;
                    transform.localPosition = new Vector3(rightX, rightY);
                }).setEase(LeanTweenType.easeOutQuint);
            }));
        }
    }

    /// <summary>
    /// 回転させて文字を出現させるモーション
    /// </summary>
    internal class RotateMotion
    {
        private LyricTextMesh _text;
        /// <summary>
        /// The words to rotate. MotionA's checks leave one word for short Japanese lines and three
        /// otherwise, and the three-word layout indexes exactly Words[0] to Words[2].
        /// </summary>
        public List<LyricTextMeshElement> Words;
        private float _maxHeight = 700f;
        private List<RotateWordMotion> _rotateWords = new List<RotateWordMotion>();

        /// <summary>
        /// 回転させて文字を出現させるモーションを初期化する
        /// <param name="text">テキスト</param>
        /// <param name="isLangJa">日本語か</param>
        /// </summary>
        public void Init(LyricTextMesh text, bool isLangJa)
        {
            _text = text;
            Words = new List<LyricTextMeshElement>();

            if (isLangJa)
			{
                if (text.ChildCount > 4)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        AddWord(text[i]);
                    }
                }
                else if (text[0].ChildCount >= 3)
                {
                    AddWord(text[0]);
                }
            }
            else
			{
                for(int i = 0; i < 3; i++)
				{
                    AddWord(text[i]);
                }
			}
        }

        /// <summary>
        /// 回転させて文字を出現させるモーションで動かす文字を増やす
        /// </summary>
        /// <param name="word">対象の文字</param>
        public void AddWord(LyricTextMeshElement word)
        {
            Words.Add(word);
        }

        public void UpdateStyle()
        {
            foreach (var word in _text)
                word.transform.localPosition = Vector3.zero;

            // This flag makes MotionA's fade-in tweens skip these words.
            foreach (var word in Words)
				word.GetComponent<AlphaManager>().IsFadeIn = true;

            // With a single word, each of its children is rotated separately.
            if (Words.Count == 1)
            {
                // 1行固定

                int i = 0;
                Vector3 startPosition = Vector3.zero;

                var y = 0f;

                Words[0].transform.localPosition = Vector3.zero;
                foreach (var character in Words[0])
                {
                    var rotateWord = character.GetOrAddComponent<RotateWordMotion>();
                    _rotateWords.Add(rotateWord);

                    // EndDistance is taken from the child's horizontal layout position before
                    // stacking, so the child returns to that distance on its own side.
                    var pos = character.transform.localPosition;
                    var distance = Vector3.Distance(pos, Vector3.zero);
                    float right = (pos.x > 0) ? -1 : 1;
                    distance = distance * right;
                    rotateWord.EndDistance = distance;

                    // Children are stacked downward by the word's height, scaled by each child's
                    // scale.
                    y -= Words[0].VisibleHeight * character.transform.localScale.x;
                    character.transform.localPosition = new Vector3(0, y);
                }

                i = 0;
                foreach (var character in Words[0])
                {
                    // Shifts the stack so it is centred. For example, four children of height 100
                    // stacked at -100 to -400 are raised by 250, giving 150, 50, -50 and -150.
                    character.transform.localPosition += new Vector3(0,
                        Mathf.Abs(y / 2f) + Words[0].VisibleHeight * Words[0].transform.localScale.x/ 2f);

                    var distance = Vector3.Distance(character.transform.localPosition, Vector3.zero);
                    distance = distance * ((character.transform.localPosition.y > 0) ? 1 : -1);
                    _rotateWords[i].StartDistance = distance;
                    if (i == 0)
                    {
                        startPosition = character.transform.localPosition;
                    }
                    _rotateWords[i].StartPosition = startPosition;

                    i++;
                }
            }
            else
            {
                // Adds up the scaled height of each word, even though the variable is named width.
                var width = 0f;
                var scale = _text.transform.localScale.x;
                foreach (var word in Words)
                {
                    word.transform.localPosition = Vector3.zero;
                    width += _text.VisibleHeight * scale;
                }
                // For example, three words with scaled height 100 at scale 0.5 give h = (700 -
                // 300) / 2 = 200, which becomes 400 in local units. The outer words then sit at
                // ±450.
                var h = (_maxHeight - width) / (Words.Count - 1);
                h *= 1f / scale;
                var i = 0;
                foreach (var word in Words)
                {
                    word.Alpha = 1;
                }
                var space = _text.VisibleHeight * scale;

                Words[0].transform.localPosition = new Vector3(0, h + (space / 2), 0);
                Words[1].transform.localPosition = new Vector3(0, 0, 0);
                Words[2].transform.localPosition = new Vector3(0, -h - (space / 2), 0);
                i = 0;

                foreach (var character in Words)
                {
                    var word = character;
                    var rotateWord = word.GetOrAddComponent<RotateWordMotion>();
                    _rotateWords.Add(rotateWord);

                    var pos = word.transform.localPosition;
                    if (i == 0)
					{
                        // The outer words are offset by half the middle word's width, left for the
                        // top word and right for the bottom one, so their end radii reach past the
                        // middle word.
                        pos += new Vector3(-Words[1].VisibleWidth * (1f / scale) / 2f, 0);
                    }
                    if(i == 2)
					{
                        pos += new Vector3(Words[1].VisibleWidth * (1f / scale) / 2f, 0);
                    }
                    var distance = Vector3.Distance(pos, Vector3.zero);
                    // Only the first word gets a positive radius and ends on the left. The third
                    // word ends on the right, and the middle word, at the origin, has radius 0.
                    float right = -1;
                    if (i == 0)
                    {
                        right *= -1;
                    }
                    distance = distance * right;
                    rotateWord.EndDistance = distance;

                    i++;
                }
                i = 0;
                var startPosition = Vector3.zero;
                
                foreach (var word in Words)
                {
                    var distance = Vector3.Distance(word.transform.localPosition, Vector3.zero);
                    distance = distance * ((word.transform.localPosition.y > 0) ? 1 : -1);
                    _rotateWords[i].StartDistance = distance;
                    if(i == 0)
					{
                        startPosition = word.transform.localPosition;
                    }
                    _rotateWords[i].StartPosition = startPosition;
                    i++;
                }
            }
        }

        /// <summary>
        /// Caps the total at 1.5 seconds and returns that cap. Each word's delay plus rotation
        /// always equals the total, so every word finishes together. For example, with 1.5 seconds
        /// the fade-in is 0.45 and the first word rotates for 0.66 after waiting 0.84.
        /// </summary>
        public float StartAnimation(float duration)
        {
            duration = Mathf.Min(duration, 1.5f);

            var startDuration = duration * 0.3f;
            var moveDuration = startDuration;
            var riseDuration = duration - moveDuration;
            var divideDuration = riseDuration * 0.2f;

            foreach (var rotateWord in _rotateWords)
            {
                rotateWord.StartFadeInAnimation(startDuration);
                rotateWord.StartRotateAimation(moveDuration + divideDuration, riseDuration - divideDuration);
                // Later words get a shorter share: 0.21, then 0.105, then 0.0525. They start later
                // and rotate faster.
                divideDuration -= divideDuration / (_rotateWords.Count - 1f);
            }

            return duration;
        }
    }
}
