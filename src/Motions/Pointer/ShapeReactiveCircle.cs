/*
 * Circle that pulses with the microphone's first and last of eight band peaks. Its scale moves
 * between 0.9 and 1.05 of its starting size against the loudest sum seen so far, jumps up at once
 * and eases down.
 */
using LyricSpeaker.Audio;
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
  public class ShapeReactiveCircle : Shape
  {
    private Vector3 _initialScale;

    private float _max;

    private float _loudness;

    private void Awake() {
      MicrophoneInput.BandType = BandType.EightBand;
    }

    private void OnDisable() {
      _initialScale = Vector3.zero;
    }

    private void Update() {
      // Freezes if another object has switched the microphone to a different band layout.
      if (MicrophoneInput.BandType != BandType.EightBand) return;

      // A zero vector marks an unset scale; OnDisable resets it so the scale is captured again
      // after re-enabling.
      if (_initialScale == Vector3.zero)
        _initialScale = transform.localScale;

      var value = MicrophoneInput.PeakLevels[0] + MicrophoneInput.PeakLevels[7];

      _max = Mathf.Max(_max, value);

      const float minScale = 0.9f;
      const float maxScale = 1.05f;
      var scale = Mathf.Lerp(minScale, maxScale, Mathf.InverseLerp(0, _max, value));

      if (scale > _loudness) {
        _loudness = scale;
      } else {
        // The scale decays 40% of the way per frame. For example, 1.05 falling toward 0.9 becomes
        // 0.99.
        _loudness += (scale - _loudness) * 0.4f;
      }

      transform.localScale = _initialScale * _loudness;
    }

    public static ShapeReactiveCircle Create(Transform parent, Color color) {
      var mat = MaterialLibrary.CreateColor(color, 0);
      var sc = Create<ShapeReactiveCircle>(parent, mat);
      sc.SetName("Effect - Circle");
      sc.transform.localScale = Vector3.one * 100;
      sc.DrawCircle(0, 0, 1);
      return sc;
    }
  }
}
