/*
 * Moves one word vertically in two chained tweens plus a constant drift. Show snaps the word to
 * startY and tweens _rateA to bring it to endY. When that completes, Show starts Hide with the
 * same duration. Hide tweens _rateB, which carries the word a further full rise distance upward,
 * and runs the callback at the end. From the first tween start, Update also adds one unit per
 * frame.
 */
namespace LyricSpeaker.Motions.Wind
{
    using LyricSpeaker.Motions;
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindMotionDWord : MonoBehaviour
    {
        private float _startYA = 0.0f;
        private float _endYA = 0.0f;
        private float _endDist = 0f;
        private float _offset = 0.0f;

        private float _rateA = 0.0f;
        private float _rateB = 0.0f;

        private bool _isStart = false;

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if (_isStart)
            {
                // One unit per frame, so the drift speed follows the frame rate.
                _offset ++;
                // Example: startY −1000, endY 80 gives _endDist 1080; at _rateA 1 and _rateB 0.5
                // the y is 80 + 540 + _offset.
                var moveY = Mathf.Lerp(_startYA, _endYA, _rateA)+ Mathf.Lerp(0f, _endDist, _rateB) + _offset;
                this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, moveY, this.gameObject.transform.localPosition.z);
            }
        }

        public LTDescr Show(float startY, float endY, float time = 1F, float delay = 0F, LeanTweenType ease = LeanTweenType.easeOutExpo, System.Action callback = null)
        {
            _startYA = startY;
            _endYA = endY;
            _endDist = Mathf.Abs(_endYA - _startYA) * 1f;
            // Update does nothing until the delay ends, so this snap keeps the word at its start
            // height in the meantime.
            this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, _startYA, this.gameObject.transform.localPosition.z);
            LTDescr d = LeanTween.value(this.gameObject, 0, 1, time).setDelay(delay).setEase(ease).
                setOnStart(() =>
                {
                    _isStart = true;
                }).setOnUpdate((float v) =>
                {
                    _rateA = v;
                }).setOnComplete(() =>
                {
                    // The follow-on rise has no delay and eases in and out.
                    Hide(time, 0f, LeanTweenType.easeInOutExpo, callback);
                });

            return d;
        }

        public LTDescr Hide(float time = 1F, float delay = 0F, LeanTweenType ease = LeanTweenType.easeOutExpo, System.Action callback = null)
        {
            LTDescr d = LeanTween.value(this.gameObject, 0, 1, time).setDelay(delay).setEase(ease).
                setOnStart(() =>
                {
                    _isStart = true;
                }).setOnUpdate((float v) =>
                {
                    _rateB = v;
                });
            // Completion is attached only when a callback is given.
            if(callback != null)
            {
                d.setOnComplete(callback);
            }
            return d;
        }

        private void OnDestroy()
        {
            LeanTween.cancel(this.gameObject);
        }
    }
}
