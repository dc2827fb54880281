/*
 * Shows a level from 0 to 1 through the "_Volume" value on the RawImage's material. It pops up by
 * scaling its height when the value changes and collapses again after HideTimeout seconds without
 * a change. Value records the target, and Update moves the shown level a tenth of the way toward
 * it every frame. The hide tween is kept in _tween so a new value can cancel it and scale back up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LyricSpeaker.UI
{
    [RequireComponent(typeof(RawImage))]
    public class VolumeDisplay : MonoBehaviour
    {
        public float HideTimeout { get; set; }
        public bool BrightnessMode { get; set; }

        private Material _material;
        private int _volumeId;

        public float Value
        {
            get { return _target; }
            set
            {
                value = Mathf.Clamp01(value);
                // In normal mode an unchanged value is ignored; in BrightnessMode the same value
                // still re-shows the display.
                if (!BrightnessMode && value.Equals(_target)) { return; }
                _target = value;
                // _current starts at -1, so the first value is copied straight in without
                // animation and, outside BrightnessMode, without showing the display.
                if (_current < 0)
                {
                    _current = _target;
                    if (!BrightnessMode) { return; }
                }

                // Activating a hidden object runs OnEnable, which scales it back up; an object
                // that is still active mid-hide needs the explicit OnEnable call below.
                gameObject.SetActive(true);
                _lastChangeTime = Time.time;
                if (_tween != null)
                {
                    // LeanTween.cancel brings up error in Dispose method in Unity 2022
                    // Using cancel(id, false) is a workaround for it
                    LeanTween.cancel(_tween.id, false);
                    _tween = null;
                    OnEnable();
                }
            }
        }

        /// <summary>
        /// -1 marks that no value has been set yet; every value set afterwards is clamped into
        /// 0..1.
        /// </summary>
        private float _current = -1;
        private float _target = -1;

        public void Hide()
        {
            _tween = LeanTween.scaleY(gameObject, 0.0f, 0.2f)
                              .setEase(LeanTweenType.easeOutSine)
                              .setOnComplete(() =>
                              {
                                  gameObject.SetActive(false);
                                  _tween = null;
                              });
        }

        private void Awake()
        {
            // Starts hidden and flat, so the first shown value grows it through OnEnable.
            gameObject.SetActive(false);
            transform.localScale = new Vector3(1, 0, 1);
            HideTimeout = 2.0f;
            BrightnessMode = false;
        }

        private void OnEnable()
        {
            LeanTween.scaleY(gameObject, 1.0f, 0.2f)
                     .setEase(LeanTweenType.easeOutSine);
        }

        private LTDescr _tween;
        private float _lastChangeTime;

        private void Start()
        {
            _material = GetComponent<RawImage>().material;
            _volumeId = Shader.PropertyToID("_Volume");
        }

        private void Update()
        {
            // Example: current 0.2 and target 1 give 0.28 this frame, then 0.352; the gap shrinks
            // by 10% per frame.
            _current += (_target - _current) * 0.1f;
            _material.SetFloat(_volumeId, _current);

            // Only one hide tween starts at a time. Its completion deactivates the object, which
            // also stops Update until Value shows it again.
            if (_tween == null && Time.time - _lastChangeTime > HideTimeout)
            {
                _tween = LeanTween.scaleY(gameObject, 0.0f, 0.2f)
                                  .setEase(LeanTweenType.easeOutSine)
                                  .setOnComplete(() =>
                                  {
                                      gameObject.SetActive(false);
                                      _tween = null;
                                  });
            }
        }
    }
}
