/*
 * Slides one character sideways by summing several tween-driven terms in Update. Show starts a
 * LeanTween value tween that drives _rateA from start to end x, and a second tween twice as long
 * that drives _rateB, which decays a random offset to zero. Hide reads _startX, _endX and
 * _speedFlg as Show left them, so Show must run first. Hide then drives _rateC toward _hideX while
 * fading alpha, and runs _rateB back from 1 to 0 so a fresh ±100 offset grows in. Nothing moves
 * until Show's tween has actually started.
 */
namespace LyricSpeaker.Motions.Wind
{
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindMotionBCahara : MonoBehaviour
    {
        private float _startX = 0.0f;
        private float _endX = 0.0f;
        private float _hideX = 0.0f;
        private float _offsetX = 0.0f;
        /// <summary>
        /// Added to every frame after the start and never reset, so the drift keeps growing until
        /// the object is destroyed.
        /// </summary>
        private float _zureX = 0.0f;
        private float _zureSpeed = 0.0f;
        private bool _speedFlg = false;

        private float _rateA = 0.0f;
        private float _rateB = 0.0f;
        private float _rateC = 0.0f;

        private bool _isStart = false;
        private bool _isHide = false;
        public LyricTextMeshElement mesh;

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if (_isStart)
            {
                _zureX += _zureSpeed;
                // Example: start 0, end 500, _rateA 0.5 gives 250; _offsetX 75 at _rateB 0.5 adds
                // 37.5; the drift and the hide term are added on top.
                var moveX = Mathf.Lerp(_startX, _endX, _rateA) + Mathf.Lerp(_offsetX, 0f, _rateB) + _zureX + Mathf.Lerp(0f, _hideX, _rateC);
                this.gameObject.transform.localPosition = new Vector3(moveX, this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z);
                if (_isHide)
                {
                    // Fading only begins once Hide's tween has started; at _rateC 1 the alpha is
                    // 0.
                    SetAlpha(Mathf.Lerp(1f, 0f, _rateC));
                }
            }
        }

        public LTDescr Show(float startX, float endX, float time = 1F, float delay = 0F, LeanTweenType ease = LeanTweenType.easeOutExpo, bool speedFlg = false)
        {
            _startX = startX;
            _endX = endX;
            // Range(-200,200) scaled by 0.75 gives an offset in [-150,150].
            _offsetX = UnityEngine.Random.Range(-200f, 200f) * 0.75f;
            _speedFlg = speedFlg;
            // Drift of 0.02 units per frame only when speedFlg is set; its sign is flipped to
            // positive when the offset is positive.
            _zureSpeed = speedFlg ? -0.02f : 0f;
            if (_offsetX > 0f)
            {
                _zureSpeed *= -1f;
            }
            LTDescr d = LeanTween.value(this.gameObject, 0, 1, time).setDelay(delay).setEase(ease).
                setOnStart(() =>
                {
                    _isStart = true;
                }).setOnUpdate((float v) =>
                {
                    _rateA = v;
                });
            // Not returned, so callers can only chain onto the main slide, not this longer offset
            // settle.
            var d2 = LeanTween.value(this.gameObject, 0, 1, time * 2).setDelay(delay).setEase(ease).
                setOnUpdate((float v) =>
                {
                    _rateB = v;
                });
            return d;
        }

        public LTDescr Hide(float startX, float endX, float time = 1F, float delay = 0F, LeanTweenType ease = LeanTweenType.easeOutExpo)
        {
            // Negative when Show moved the character leftward, so the returning offset pushes it
            // further in its travel direction.
            _offsetX = 100f;
            if (_startX > _endX)
            {
                _offsetX *= -1f;
            }
            // With startX 800 this adds -800 at full hide; with speedFlg set the sign flips and it
            // adds +800 instead.
            _hideX = _startX * -1f;
            if (_speedFlg)
            {
                _hideX *= -1f;
            }
            LTDescr d = LeanTween.value(this.gameObject, 0, 1, time).setDelay(delay).setEase(ease).
                setOnStart(() =>
                {
                    _isHide = true;
                }).setOnUpdate((float v) =>
                {
                    _rateC = v;
                });
            var d2 = LeanTween.value(this.gameObject, 1, 0, time * 3).setDelay(delay).setEase(LeanTweenType.linear).
                setOnUpdate((float v) =>
                {
                    _rateB = v;
                });

            return d;
        }

        public void SetAlpha(float alpha)
        {
            // mesh must be assigned before Hide's tween runs, because Update calls this every
            // frame while hiding.
            mesh.Alpha = alpha;
        }

        private void OnDestroy()
        {
            // Stops pending tweens so their callbacks no longer write fields of a destroyed
            // object.
            LeanTween.cancel(this.gameObject);

            mesh = null;
        }
    }
}
