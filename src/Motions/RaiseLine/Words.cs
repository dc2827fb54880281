/*
 * Animates one word. SetUpMotion gives about half the words an upward drift (slower for multi-line
 * text) and lowers them to compensate. It also sets a random depth and a small Y spin, and enables
 * the drift after the delay. Update applies the drift and spin each frame, and SetFadeOut tweens
 * the mesh alpha to zero.
 */
using DG.Tweening;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
	public class Words : MonoBehaviour
	{
		Vector3 _speed;
		bool _isMove;
		bool _isMoveRot = true;
		public bool isMove { set { _isMove = value; } }
		public bool isMoveRot { set { _isMoveRot = value; } }

		Vector3 _rot;

		LTDescr _zId;
		public LTDescr zId { get { return _zId; } set { _zId = value; } }

		LTDescr _rotId;
		public LTDescr rotId { get { return _rotId; } set { _rotId = value; } }

		Text.LyricTextMeshElement _mesh;

		Vector3 _startPos;
		public Vector3 startPos { get { return _startPos; } }

		public void SetUpMotion(float delay, bool isMultiLine)
		{
			_mesh = gameObject.GetComponent<Text.LyricTextMeshElement>();
			// A 0.1-second dummy tween used only to switch drift on once the delay has passed.
			LeanTween.value(gameObject, 0f, 1f, 0.1f).setDelay(delay).setOnStart(() =>
				{
					_isMove = true;
				});

			if (Utils.Hit())
			{
				// For example, a random 0.75 on a single line gives a step of 0.6 per frame and a
				// drop of about 54 units.
				var res = isMultiLine ? 0.25f : 0.8f;
				_speed = new Vector3(0, Random.Range(0.5f, 1f) * res, 0);
				var pos = transform.localPosition;
				pos.y -= Random.Range(80f, 100f) * _speed.y;
				transform.localPosition = pos;
			}
			else
			{
				_speed = new Vector3();
			}

			var sc = Utils.ScreenSize();
			var itenity = sc.height * 1.0f;

			_startPos = transform.localPosition;
			_startPos.z = Random.Range(-itenity, itenity);
			transform.localPosition = _startPos;

			// A spin of up to ±0.08 degrees per frame around Y.
			_rot.y = Random.Range(-0.1f, 0.1f) * 0.8f;
		}

		public void SetFadeOut(float duration, float delay)
		{
			if (_mesh != null)
			{
				LeanTween.value(gameObject, 1f, 0f, duration).setOnUpdate(
				(float val) =>
				{
					_mesh.Alpha = val;
				}).setDelay(delay);
			}
		}

		void Start()
		{
		}

		void Update()
		{
			if (_isMove)
			{
				transform.localPosition = new Vector3(transform.localPosition.x,
													  transform.localPosition.y + _speed.y,
													  transform.localPosition.z);
			}

			if (_isMoveRot)
			{
				transform.Rotate(_rot);
			}
		}

		void OnDestroy()
		{
			_mesh = null;
			_zId = null;
			_rotId = null;
		}
	}
}
