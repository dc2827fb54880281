/*
 * This camera image effect blurs each frame with a separable Gaussian while IsVisible is set: a
 * horizontal pass into a half-resolution texture, then a vertical pass into the destination.
 * Otherwise it copies the frame through unchanged. Update eases the blur strength according to
 * IsWait, and the weight table is rebuilt from that strength before every blurred frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LyricSpeaker.Motions.Wind
{
	using Graphics = UnityEngine.Graphics;
	public class WindBgCamera : MonoBehaviour
	{
		[SerializeField][Range(1f, 10f)]
		float _offset = 1.27f;

		float _blur = 180f;
		float[] _weights = new float[10];
		Material _material;
		RenderTexture _rt1;
		float _blurRate = 1f;
		public bool IsVisible;
		public bool IsWait;
		void Start()
		{
			_material = new Material(Shader.Find("Wind/WindBgBlur")){ hideFlags = HideFlags.HideAndDontSave};
			var v = WindUtils.ScreenSize ();
			int sample = 2;
			_rt1 = new RenderTexture((int)v.width/sample, (int)v.height/sample, 0, RenderTextureFormat.ARGB32);
		}

		void Update()
		{
			float t = 1f;
			if (IsWait) {
				t = 0f;
			}
			// Closes 10% of the gap each frame, so _blurRate drifts from 1 (blur 250) toward 0
			// (blur 10) while IsWait is set, and back again when it is cleared.
			_blurRate += ((t-_blurRate) * 0.1f);
			_blur = Mathf.Lerp (10f, 250f, _blurRate);
		}

		protected void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (IsVisible) {
				UpdateWeights (_blur);
				_material.SetFloatArray ("_Weights", _weights);
				// Offsets are UV steps of _offset texels, measured against the half-resolution
				// buffer size.
				float offset = _offset / _rt1.width;
				float offset2 = _offset / _rt1.height;
				_material.SetVector ("_Offsets", new Vector4 (offset, 0f, 0f, 0f));
				Graphics.Blit (source, _rt1, _material);
				_material.SetVector ("_Offsets", new Vector4 (0f, offset2, 0f, 0f));
				Graphics.Blit (_rt1, destination, _material);
			} else {
				Graphics.Blit (source, destination);
			}
		}
		private void UpdateWeights(float blur)
		{
			float sum = 0.0f;
			float coeff = blur * blur * 0.001f;

			// Samples at even offsets 0, 2, ..., 18, and side taps count twice in the sum, so
			// afterwards w0 + 2*(w1+...+w9) = 1. With blur 180, coeff is 32.4 and the raw weight
			// at t=2 is about 0.94.
			for(int i = 0; i < _weights.Length; ++i){
				float t = i * 2.0f;
				float w = Mathf.Exp(-0.5f * t * t / coeff);
				_weights [i] = w;

				if (i > 0) {
					w *= 2.0f;
				}
				sum += w;
			}
			for (int i = 0; i < _weights.Length; ++i) {
				_weights [i] /= sum;
			}
		}
		void OnDestroy()
		{
			_weights = null;
			if (_material != null) {
				DestroyImmediate (_material);
			}
			_material = null;
			if (_rt1 != null) {
				Destroy (_rt1);
			}
			_rt1 = null;
		}
	}
}
