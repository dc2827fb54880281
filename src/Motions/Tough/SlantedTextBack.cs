/*
 * Shows each lyric line as tilted text seen through a camera rig that takes a new random rotation
 * per line, with everything masked by stencil value 3. Init nests the camera under a rotating base
 * and a drifting Z node, and sets up the mask, frame, backdrop and particles. Each OnLineStart
 * waits 0.5 s, replaces the previous text, re-aims the rig and pulls the camera back. OnWordStart
 * spawns a Diamond every fourth line. Update keeps moving the Z node backward, and Cleanup closes
 * the mask before destroying the motion.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class SlantedTextBack : BaseMotion
	{
		/// <summary>
		/// Shared stencil value for the particles, mask, frame, backdrop, text and diamonds.
		/// </summary>
		const int STENCIL_ID = 3;

		Camera _camera;

		float _cameraZ;
		GameObject _cameraBase;
		GameObject _cameraZMove;

		float _viewportWidth;
		float _viewportHeight;

		GameObject _particle;
		Material _particleMaterial;

		GameObject _mask;
		Material _maskMaterial;
		Material _bgMaterial;
		MaskFrame _frame;

		LyricTextMesh _text;
		int _lineCount;

		public override void Init()
		{
			_cameraBase = NewGameObject("CameraBase");
			_cameraBase.transform.localPosition = Vector3.zero;

			_cameraZMove = NewGameObject("ZMove");
			_cameraZMove.transform.SetParent(_cameraBase.transform, false);
			_cameraZMove.transform.localPosition = Vector3.zero;

			_camera = NewCamera(10f, 10000f);
			_camera.transform.SetParent(_cameraZMove.transform);

			_cameraZ = 540f / Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
			// Text is placed at −4500 + _cameraZ, so the camera ends up _cameraZ behind it, where
			// the viewport is 1080 units tall.
			_camera.transform.localPosition = new Vector3(0f, 0f, -4500f + _cameraZ);

			_viewportHeight = _cameraZ * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2f;
			_viewportWidth = _viewportHeight * _camera.aspect;

			var particlePrefab = Resources.Load<GameObject>("Motions/Tough/Dots for Slated");
			_particle = Object.Instantiate(particlePrefab);
			_particle.layer = Layer;
			// The particles hang off the motion itself and not the rotated base, so each new rig
			// angle shows them from a different direction.
			_particle.transform.SetParent(transform, false);
			_particle.transform.localPosition = Vector3.zero;
			var renderer = _particle.GetComponent<ParticleSystemRenderer>();
			_particleMaterial = new Material(renderer.sharedMaterial);
			_particleMaterial.SetFloat("_Stencil", STENCIL_ID);
			_particleMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			renderer.sharedMaterial = _particleMaterial;

			var mb = new ShapeMeshBuilder();
			mb.Filled = true;
			mb.Rectangle(-_viewportWidth * 0.5f, -_viewportHeight * 0.5f, _viewportWidth, _viewportHeight);
			mb.Update();

			_mask = NewGameObject("Mask");
			_mask.AddComponent<MeshFilter>().sharedMesh = mb.Mesh;
			var mr = _mask.AddComponent<MeshRenderer>();
			_maskMaterial = new Material(Shader.Find("Lyric Speaker/Mask"));
			_maskMaterial.SetFloat("_Stencil", STENCIL_ID);
			mr.sharedMaterial = _maskMaterial;

			_mask.transform.SetParent(_camera.transform, false);
			_mask.transform.localPosition = new Vector3(0f, 0f, _cameraZ);
			// Stays hidden until the first line activates it.
			_mask.SetActive(false);

			var maskFrame = NewGameObject("MaskFrame");
			_frame = maskFrame.AddComponent<MaskFrame>();
			_frame.StencilID = STENCIL_ID;
			maskFrame.transform.SetParent(_camera.transform, false);
			maskFrame.transform.localPosition = new Vector3(0f, 0f, _cameraZ - 1f);

			var mb2 = new ShapeMeshBuilder();
			mb2.Filled = true;
			mb2.Rectangle(-1000f, -1000f, 2000f, 2000f);
			mb2.Update();

			var bg = NewGameObject("White");
			bg.AddComponent<MeshFilter>().sharedMesh = mb2.Mesh;
			var bgMr = bg.AddComponent<MeshRenderer>();
			_bgMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
			_bgMaterial.SetColor("_Color", Color.white);
			_bgMaterial.SetFloat("_Stencil", STENCIL_ID);
			_bgMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			_bgMaterial.SetInt("_ZWrite", 0);
			bgMr.sharedMaterial = _bgMaterial;

			bg.transform.SetParent(_camera.transform, false);
			bg.transform.localPosition = new Vector3(0f, 0f, _cameraZ);
		}

		public override void OnLineStart(LyricElement el)
		{
			LeanTween.delayedCall(gameObject, 0.5f, () =>
			{
				_mask.SetActive(true);

				// The camera, text and diamonds all live under this base, so they keep their
				// relative layout, and only the particles appear to turn.
				_cameraBase.transform.localEulerAngles = new Vector3(
					x: Random.Range(-90f, 90f),
					y: Random.Range(-90f, 90f),
					z: Random.Range(-90f, 90f));

				// Undoes the drift that Update built up during the previous line.
				_cameraZMove.transform.localPosition = Vector3.zero;

				if (_text != null)
				{
					// The old text's tweens are cancelled first, so its scale tween no longer
					// touches destroyed characters.
					LeanTween.cancel(_text.gameObject);
					Destroy(_text.gameObject);
					_text = null;
				}

				_text = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.Center);
				_text.gameObject.layer = Layer;
				_text.transform.SetParent(_cameraBase.transform, false);
				_text.SharedMaterial.SetFloat("_Stencil", STENCIL_ID);
				_text.SharedMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);

				Layout.PackIntoRect(_text, 7f, HorizontalAlign.Left, float.NaN);
				// Fits the text to the viewport width, capped at 2×. Text 3840 wide against 1920
				// gets 0.5.
				float sc = Mathf.Min(2f, _viewportWidth / _text.VisibleWidth);
				_text.transform.localPosition = new Vector3(0f, 0f, -4500f + _cameraZ);
				_text.transform.localEulerAngles = new Vector3(0f, 0f, 20f);
				_text.transform.localScale = Vector3.one * sc;

				var b = _text.VisibleGlyphBounds;
				var chars = new List<LyricTextMeshElement>();
				foreach (var word in _text)
				{
					word.transform.localPosition -= b.center;

					foreach (var ch in word)
					{
						chars.Add(ch);
					}
				}

				// The camera starts halfway to the text and eases back to −4500 over 1 s.
				_camera.transform.localPosition = new Vector3(0f, 0f, -4500f + _cameraZ * 0.5f);
				LeanTween.moveLocalZ(_camera.gameObject, -4500f, 1f)
					.setEase(LeanTweenType.easeOutExpo);

				// This tween targets the text object, so the cancel at the start of the next line
				// stops it.
				LeanTween.value(_text.gameObject, 1f, 0.7f, 1f)
					.setEase(LeanTweenType.easeOutCubic)
					.setOnUpdate((float v) =>
					{
						var scale = Vector3.one * v;
						foreach (var ch in chars) ch.transform.localScale = scale;
					});
			});
		}

		public override void OnWordStart(LyricElement el)
		{
			if (el.Index == 1)
			{
				if (_lineCount++ % 4 == 0)
				{
					LeanTween.delayedCall(1f, () =>
					{
						if (this == null) return;
						var d = NewGameObject("Diamond");
						var diamond = d.AddComponent<Diamond>();
						diamond.StencilID = STENCIL_ID;
						d.transform.SetParent(_cameraBase.transform, false);
						// The diamond sits 10 units nearer the camera than the text plane.
						d.transform.localPosition = new Vector3(0f, 0f, -4500f + _cameraZ - 10f);
					});
				}
			}
		}

		void Update()
		{
			var p = _cameraZMove.transform.localPosition;
			// Moves 0.5 units per frame, so the drift rate depends on the frame rate.
			p.z -= 0.5f;
			_cameraZMove.transform.localPosition = p;
		}

		public override void Cleanup()
		{
			// The mask and frame shrink to nothing over 0.2 s after a 0.5 s delay, then the motion
			// destroys itself.
			LeanTween.value(gameObject, 1f, 0f, 0.2f)
				.setDelay(0.5f)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate((float t) =>
				{
					_mask.transform.localScale = Vector3.one * t;
					_frame.Draw(_viewportWidth, _viewportHeight, Mathf.Max(0f, (t - 0.5f) / 0.5f));
				})
				.setOnComplete(() => Destroy(gameObject));
		}

		void OnDestroy()
		{
			Object.Destroy(_particleMaterial);
			_particleMaterial = null;
			Object.Destroy(_maskMaterial);
			_maskMaterial = null;
			Object.Destroy(_bgMaterial);
			_bgMaterial = null;
		}
	}
}
