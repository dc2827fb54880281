/*
 * Wraps one shape GameObject and records its starting local position. It tweens the object's local
 * Z with LeanTween, each new tween cancelling the previous one. When the tween finishes, the
 * object is deactivated unless the parent rotation passed in is a multiple of 180 degrees.
 */
using DG.Tweening;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
	public class Shape
	{
		private LTDescr _rotUniId;

		GameObject _tg;
		public GameObject tg { get { return _tg; } }

		Vector3 _startPos;
		public Vector3 startPos { get { return _startPos; } }

		float _parentRot;

		public Shape(GameObject tg)
		{
			_tg = tg;
			_startPos = _tg.transform.localPosition;
		}

		public void SetRotAnimation(float z, float duration, float parentRot)
		{
			_parentRot = parentRot;
			_tg.SetActive(true);
			if (_rotUniId != null)
			{
				LeanTween.cancel(_tg, _rotUniId.uniqueId);
			}
			_rotUniId = LeanTween.moveLocalZ(_tg, z, duration).setEase(LeanTweenType.easeInOutExpo).setOnComplete(
				() =>
				{
					_eCompleteRotAnm();
				});
		}

		void _eCompleteRotAnm()
		{
			if (_tg != null)
			{
				// For example, a parent rotation of 90 hides the shape, while 180 or 0 leaves it
				// visible.
				if (_parentRot % 180 != 0)
				{
					_tg.SetActive(false);
				}
			}
		}

		public void Dispose()
		{
			_tg = null;
			_rotUniId = null;
		}
	}
}
