/*
 * Shared base for the relax motions. It keeps the lines currently on screen in order and toggles
 * the parent's invert effect whenever a line arrives while that list is empty. As each word
 * starts, it slides the word from a small depth back to zero while fading it in. Subclasses place
 * a line first and then call OnLineStart here, so the new text is appended after they have read
 * the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Relax
{
    /// <summary>
    /// モーションの基礎クラス
    /// </summary>
    public abstract class SubMotion : IDisposable 
	{
		/// <summary>
		/// Live lines in arrival order; subclasses read Last() as the previous line and remove
		/// entries when a line is destroyed.
		/// </summary>
		protected List<LyricTextMesh> _texts;
		protected RelaxBase _parent;
			
		public SubMotion(RelaxBase parent)
		{
			_texts = new List<LyricTextMesh>();
			_parent = parent;
		}

		public void Dispose()
        {
            _texts.Clear();
            _texts = null;
            _parent = null;
        }

		/// <summary>
		/// ラインの始まりに発生するイベント
		/// </summary>
		public virtual void OnLineStart(LyricElement line, LyricTextMesh text)
		{
			if (_texts.Count == 0)
			{
				// The effect is flipped rather than set, so each run of lines that starts on an
				// empty list switches the inverted look.
				_parent.InvertEffect.enabled = !_parent.InvertEffect.enabled;
			}
            _texts.Add(text);
		}

		/// <summary>
		/// 単語の始まりに発生するイベント
		/// </summary>
		public virtual void OnWordStart(LyricElement word)
		{
            if (_parent.Mesh == null) return;
            LyricTextMeshElement wordObj = _parent.Mesh[word.Index];

            if (wordObj == null || wordObj.gameObject == null) return;

            // animate
            float duration;
			if (_parent.LyricType == LyricType.CharacterSync)
			{
				// vocaroid style word object
				duration = Mathf.Max(0.2f, word.Duration);
                wordObj.transform.localPosition += new Vector3(0f, 0f, -20f);
                LeanTween.moveLocalZ(wordObj.gameObject, 0f, duration).setEase(LeanTweenType.easeInOutSine);
                LeanTween.value(wordObj.gameObject, 0f, 1f, duration).setEase(LeanTweenType.easeInOutSine).setOnUpdate((value) => {
                    wordObj.Alpha = value;
                });
            }
			else
			{
				// general line object
				duration = Mathf.Max(0.5f, word.Parent.Duration * 0.15f);
				// Here the duration is 15% of the whole line, at least 0.5s: a 4s line gives 0.6s
				// and a 2s line gives 0.5s. Japanese text scatters each letter's depth separately,
				// while other text moves whole words.
				if (_parent.IsJapanese)
				{
					foreach (var letter in wordObj)
					{
						var letterTransform = letter.transform;
						letterTransform.localPosition += new Vector3(0f, 0f, UnityEngine.Random.Range(-100f, 0f));
						LeanTween.moveLocalZ(letterTransform.gameObject, 0f, duration).setEase(LeanTweenType.easeOutQuart);
					}
				}
				else
				{
					wordObj.transform.localPosition += new Vector3(0f, 0f, UnityEngine.Random.Range(-100f, 0f));
					LeanTween.moveLocalZ(wordObj.gameObject, 0f, duration).setEase(LeanTweenType.easeOutQuart);
				}
                LeanTween.value(wordObj.gameObject, 0f, 1f, duration).setEase(LeanTweenType.easeOutSine).setOnUpdate((value) => {
                    wordObj.Alpha = value;
                });
            }
        }

		protected Vector3 LimitedRandomRotation(float min, float max)
		{
			var r = UnityEngine.Random.Range(min, max);
			// Random.Range(0, 2) yields 0 or 1, so the angle lands on X or Y with even odds and
			// the other axes stay 0.
			if (UnityEngine.Random.Range(0, 2) == 0)
			{
				return new Vector3(r, 0, 0);
			}
			else
			{
				return new Vector3(0, r, 0);
			}
		}

        protected Vector3 GetTail(LyricTextMesh mesh)
        {
            // get last character
            if (mesh == null) return Vector3.zero;
            var last = mesh.ChildCount > 0 ? mesh.Last() : mesh;
            var trans = last.transform;
            // The offset is the element's visible width along local X and its visible height
            // downward along local Y, scaled by its world scale and rotated into world space; a
            // line with no children uses the line itself.
            Vector3 scaledSize = Vector3.Scale(trans.lossyScale, new Vector3(last.VisibleWidth, -last.VisibleHeight, 1f));
            Vector3 offset = trans.rotation * scaledSize;
            return trans.position + offset;
        }
        protected static void Destroy(UnityEngine.Object o) { UnityEngine.Object.Destroy(o); }
    }
}
