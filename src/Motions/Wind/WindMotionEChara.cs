/*
 * Animates one glyph of WindMotionE. SetMotion fixes its slot in the row and gives it a random
 * vertical jitter, scale and tilt, then parks it far off-screen, so it must be called before Show.
 * After Show starts, each frame moves x from two screen widths right toward the slot as _showRate
 * rises. Hide's _hideRate sends it two screen widths left while fading it. An accelerating
 * leftward drift and a slow rotation are added throughout.
 */
namespace LyricSpeaker.Motions.Wind
{
    using LyricSpeaker.Core;
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindMotionEChara : MonoBehaviour
    {
        private float _alpha = 1f;
        protected Wind _parent;
        private Vector2 _fixPos;
        private Vector2 _offset;

        private float _showRate = 0f;
        private float _hideRate = 0f;
        private float _speed = 0.0f;
        private float _speed2 = 0.0f;
        private bool _isStart = false;
        private float _rot = 0f;
        private int _key;
        private SDFTextMesh _mesh;
        private bool _isJa;

        public void SetMotion(SDFTextMesh mesh, int key, float allScale, float baseWidth, Wind parent, float letterSpace = 120f)
        {
            _parent = parent;
            _mesh = mesh;
            _key = key;
            // Any language other than "en" takes the non-English branch.
            _isJa = _parent.lyricData.Language != "en";
            _speed = 0.075f;
            _speed2 = 0.025f;
            var langRate = _isJa ? 1f : 0.7f;
            langRate = 1f;

            baseWidth = baseWidth * langRate;
            var screenW = WindUtils.ScreenSize().width;
            var screenH = WindUtils.ScreenSize().height;
            var rate1 = 0.04f;
            if (!_isJa)
            {
                rate1 = rate1 * 0.4f;
            }
            // Example: spacing 120, key 3, baseWidth 1200 give x = 360 − 480 = −120; y jitter is
            // ±43.2 on the 1080 reference height, or ±17.28 for English.
            _fixPos = new Vector2(((float)letterSpace * langRate * _key) - (baseWidth * 0.4f), UnityEngine.Random.Range(-screenH * rate1, screenH * rate1));

            var scaleBase = UnityEngine.Random.Range(0.95f, 1f) * langRate;
            this.gameObject.transform.localScale = new Vector3(scaleBase, scaleBase, scaleBase);

            // Tilt within ±20 degrees, halved to ±10 for English.
            _rot = UnityEngine.Random.Range(-40f, 40f) * 0.5f;
            if (!_isJa)
            {
                _rot = _rot * 0.5f;
            }
            base.gameObject.transform.localRotation = Quaternion.Euler(0, 0, _rot);
            // Keeps the glyph out of view until Update starts positioning it.
            base.gameObject.transform.localPosition = new Vector3(-9999, 0f, 0f);
        }

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if (_isStart)
            {
                Rect ss = WindUtils.ScreenSize();
                var moveX = Mathf.Lerp(ss.width * 2f, this._fixPos.x, _showRate);
                moveX = Mathf.Lerp(moveX, -(ss.width * 2f), _hideRate);
                var moveY = this._fixPos.y;
                // Speed starts at 0.075 and grows 0.025 per frame, so the offset goes −0.1,
                // −0.225, −0.375 and keeps accelerating.
                _speed += _speed2;
                this._offset.x -= _speed;
                moveX += this._offset.x;
                this.gameObject.transform.localPosition = new Vector3(moveX, moveY, 0f);
                _rot += _speed2;
                base.gameObject.transform.localRotation = Quaternion.Euler(0, 0, _rot);
                // _alpha stays 1, so the fade comes only from _hideRate; it is fully transparent
                // at 1.
                SetAlpha(_alpha * Mathf.Lerp(1f, 0f, _hideRate));
            }
        }

        public LTDescr Show(float time = 1F, float delay = 0F, LeanTweenType ease = LeanTweenType.easeOutExpo)
        {
            LTDescr d = LeanTween.value(this.gameObject, 0, 1, time).setDelay(delay).setEase(ease).
                setOnStart(() =>
                {
                    _isStart = true;
                }).setOnUpdate((float v) =>
                {
                    _showRate = v;
                }).setOnComplete(() =>
                {
                });

            return d;
        }

        public LTDescr Hide(float time = 1F, float delay = 0F, LeanTweenType ease = LeanTweenType.easeInOutExpo)
        {
            LTDescr d = LeanTween.value(this.gameObject, 0, 1, time).setDelay(delay).setEase(ease).
                setOnStart(() =>
                {
                }).setOnUpdate((float v) =>
                {
                    _hideRate = v;
                }).setOnComplete(() =>
                {
                });

            return d;
        }

        public void SetAlpha(float alpha)
        {
            _mesh.SharedMaterial.SetFloat("_Alpha", alpha);
        }

        private void OnDestroy()
        {
            // Cancels this glyph's show and hide tweens before its references are dropped.
            LeanTween.cancel(this.gameObject);
            _parent = null;
            _mesh = null;
        }
    }
}
