/*
 * Every frame, the component overwrites its object's local Z rotation with smoothly wandering
 * Perlin noise centered on Offset. Setup adds the component and replaces the defaults set in
 * Awake.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Tough {
  class RotZNoise : MonoBehaviour {
    float _speed;
    float _strength;
    float _offset;
    float[] _random;

    public float Speed { get { return _speed; } set { _speed = value; } }
    public float Strength { get { return _strength; } set { _strength = value; } }
    public float Offset { get { return _offset; } set { _offset = value; } }

    void Awake() {
      _speed = 0.1f;
      _strength = 10;
      _random = new float[] {
        Random.value * 1000, Random.value * 1000,
        Random.value * 1000, Random.value * 1000
      };
    }

    void Update() {
      Vector3 angle = transform.localEulerAngles;
      // The angle is (noise − 0.5) × Strength + Offset. With the default strength of 10, noise
      // near 0..1 gives a swing of about ±5° around Offset. The first two random seeds keep
      // separate instances out of step.
      angle.z = (Mathf.PerlinNoise(_random[0] + Time.time * _speed, _random[1]) - 0.5f) * _strength + _offset;
      transform.localEulerAngles = angle;
    }

    public static RotZNoise Setup(GameObject go, float strength = 10f, float speed = 0.1f, float offset = 0) {
      RotZNoise result = go.AddComponent<RotZNoise>();
      result.Strength = strength;
      result.Speed = speed;
      result.Offset = offset;
      return result;
    }
  }
}
