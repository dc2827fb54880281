/*
 * This drives one floating glyph or plane. Start randomizes its speed, acceleration, resting
 * position, scale, rotation and base alpha. Update moves it each frame from the right screen edge
 * toward its resting x by the show rate, then toward two screen widths left by the hide rate, and
 * adds an accelerating leftward drift. Show and Hide only tween these two rates; the alpha is
 * combined with offsetAlpha and written to whichever material reference is set.
 */
using UnityEngine;
using UnityEngine.UI;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Wind
{
	public class WindMotionAChara : MonoBehaviour
	{
		Vector2 _fixPos;
		Vector2 _offset;
		float _showRate;
		float _hideRate;
		float _speed;
		float _speed2;
		float _rot;
		public SDFTextMesh textMesh;
		public MeshRenderer mesh;
		bool _isFlash;
		int _flashCnt;
		float _alpha = 1f;
		public float offsetAlpha = 1f;
		void Start()
		{
			_speed = Random.Range (0.2f, 1f);
			_speed2 = Random.Range (0.01f, 0.1f);
			var s = WindUtils.ScreenSize ();
			float x = Random.Range (-s.width*0.5f, s.width*1.5f);
			float y = Random.Range (-s.height*0.1f, s.height*0.1f);
			_fixPos = new Vector2 (x, y);
			float scale = Random.Range (0.5f, 1.5f)*0.75f;
			this.gameObject.transform.localScale = new Vector3 (scale, scale, scale);
			_rot = Random.Range (-90f, 90f);
			this.gameObject.transform.localRotation = Quaternion.Euler (0f, 0f, _rot);
			_alpha = Random.Range (0.4f, 1f);
		}

		void Update()
		{
			var s = WindUtils.ScreenSize ();
			float x = Mathf.Lerp (s.width, _fixPos.x, _showRate);
			// The show and hide blends apply in sequence: at _showRate 1 and _hideRate 0.5, x is
			// halfway between _fixPos.x and minus two widths.
			x = Mathf.Lerp (x, -s.width*2f, _hideRate);
			float y = _fixPos.y;
			// _speed grows by _speed2 every frame; for example, 0.5 plus 0.05 per frame reaches
			// 1.0 after ten frames.
			_speed += _speed2;
			_offset.x -= _speed;
			x += _offset.x;

			// Wraps only while not hiding: once past the left edge, the drift restarts one screen
			// width to the right with a fresh speed.
			if (x < -s.width && _hideRate <= 0f) {
				_offset.x = s.width;
				_speed = Random.Range (0.2f, 1f);
			}

			this.gameObject.transform.localPosition = new Vector3 (x, y, 0f);

			_rot += _speed2;
			this.gameObject.transform.localRotation = Quaternion.Euler (0f, 0f, _rot);

			// A flicker re-randomizes _alpha for six frames, counting the frame it starts on.
			if (WindUtils.Hit (100) && _isFlash == false) {
				_isFlash = true;
				_flashCnt = 0;
			}
			if (_isFlash) {
				_alpha = Random.Range (0.4f, 1f);
				_flashCnt ++;
				if (_flashCnt >= 6) {
					_isFlash = false;
				}
			}
			// For example, _alpha 0.8, _hideRate 0.25 and offsetAlpha 1.4 give 0.8 * 0.75 * 1.4 =
			// 0.84.
			SetAlpha (_alpha * Mathf.Lerp(1f, 0f, _hideRate) * offsetAlpha);
		}

		public LTDescr Show(float time=1f, float delay=0f, LeanTweenType ease = LeanTweenType.easeOutSine)
		{
			_hideRate = 0f;
			_showRate = 0f;
			_offset.x = 0f;
			_speed = Random.Range (0.2f, 1f);
			_rot = Random.Range (-90f, 90f);
			// Cancelling first keeps a running Hide tween from overwriting _hideRate after it has
			// been reset.
			LeanTween.cancel (this.gameObject);
			return LeanTween.value (this.gameObject, 0f, 1f, time).setDelay (delay).setEase (ease).setOnStart (() => {
			}).setOnUpdate ((float v) => {
				_showRate = v;
			}).setOnComplete (() => {
			});
		}

		public LTDescr Hide(float time=1f, float delay=0f, LeanTweenType ease = LeanTweenType.easeInSine)
		{
			// _showRate is left as it is, so the hide blend starts from wherever the entry
			// reached.
			LeanTween.cancel (this.gameObject);
			return LeanTween.value (this.gameObject, 0f, 1f, time).setDelay (delay).setEase (ease).setOnStart (() => {
			}).setOnUpdate ((float v) => {
				_hideRate = v;
			}).setOnComplete (() => {
			});
		}

		public void SetAlpha(float alpha)
		{
			if (textMesh != null) {
				textMesh.SharedMaterial.SetFloat ("_Alpha", alpha);
			}
			if (mesh != null) {
				mesh.material.SetFloat("_Alpha", alpha);
			}
		}

		void OnDestroy()
		{
			LeanTween.cancel (this.gameObject);
			mesh = null;
			textMesh = null;
		}
	}
}
