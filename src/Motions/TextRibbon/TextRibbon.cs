/*
 * Lays out non-empty lyric lines as sheared text on a 5° upward slope, either continuing the
 * previous row or starting a new row lower down. Ribbon meshes are threaded through the ends of
 * the texts. A camera parented to a target object follows playback time down the layout, with
 * smoothing and a noise-driven tilt. The layout runs only after the asynchronous font load, and
 * Update does nothing until then.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.TextRibbon
{
	public class TextRibbon : LyricLayer
	{
		private const float MAX_WIDTH = 1500f;
		private LyricData _data;
		private SDFFontSubsetAtlas _atlas;
		private GameObject _lines;
		private GameObject _ribbons;
		private Material _ribbonMainMaterial;
		private Material _ribbonStrokeMaterial;
		private int _offsetId;
		private float _ribbonOffset;
		private GameObject _cameraTarget;
		private Vector3 _cameraTargetPos;
		private float _lastTimestamp;
		private float _originTime;
		private float _tStart;
		private float _tEnd;
		private float _yStart;
		private float _yEnd;
		private float[] _random;

		public override void Init(LyricData data)
		{
			this.Init();

			this._data = data;

			this._lines = base.NewGameObject("Lines");

			this._ribbons = base.NewGameObject("Ribbons");
			this._ribbons.transform.localPosition = new Vector3(0f, -10f);
			this._ribbonMainMaterial = new Material(Shader.Find("Lyric Speaker/Motions/TextRibbon/Ribbon"));
			this._ribbonStrokeMaterial = new Material(Shader.Find("Lyric Speaker/Motions/TextRibbon/RibbonStroke"));

			this._cameraTarget = base.NewGameObject("CameraTarget");
			// Update eases the target toward this position; its y follows playback time once the
			// font has loaded.
			this._cameraTargetPos = new Vector3(700f, 0f);
			this._cameraTarget.transform.localPosition = new Vector3(700f, 200f);

			_camera.transform.SetParent(_cameraTarget.transform, false);
			_camera.transform.localPosition = new Vector3(0f, 0f, -3000f);
			_camera.fieldOfView = 20f;

			this._tStart = 8f;
			this._tEnd = this._data.Duration - 11f;

			this._random = new float[]
			{
				Random.value * 1000f,
				Random.value * 1000f,
				Random.value * 1000f,
				Random.value * 1000f
			};

			SDFFontLoader.Load(FontNames.A_OTF_GOTHIC_MB101_PRO_DB, this._data.AllText).Then(this.OnFontLoaded);
		}

		private void OnFontLoaded(SDFFontSubsetAtlas atlas)
		{
			this._atlas = atlas;

			var theta = Mathf.Tan(5.0f * Mathf.Deg2Rad);
			// tan 5° ≈ 0.0875, so the first row starts near -30 - 131 = -161 and each text's y
			// rises 0.0875 per unit of x.
			var nextY = -30f - (TextRibbon.MAX_WIDTH * theta);

			// Starting at MAX_WIDTH keeps the first line out of the same-row branch, so prev is
			// set whenever that branch runs.
			var prevPos = TextRibbon.MAX_WIDTH;
			var offset = 0f;

			SDFTextMesh prev = null;
			var ribbonMod = 2;
			var points = new List<Vector3>();

			foreach (var line in this._data.Lines)
			{
				if (line.Data.Trim().Length == 0)
				{
					continue;
				}

				var text = SDFTextMesh.Build(atlas);
				text.name = line.Data;
				text.gameObject.layer = this.ID;
				text.transform.SetParent(this._lines.transform);

				text.Size = 30.0f;
				text.Text = line.Data;
				text.Color = Color.black;
				text.Shearing = 5.0f * Mathf.Deg2Rad;
				text.BuildMesh();

				// 常に見えるように
				text.SharedMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

				var width = text.Bounds.size.x;
				// The scale never enlarges, fits the text into MAX_WIDTH and may shrink it by up
				// to 20%; a width of 2000 gives at most 0.75.
				var scale = Mathf.Min(Mathf.Min(1f, TextRibbon.MAX_WIDTH / width), Random.Range(0.8f, 1.2f));
				text.transform.localScale = Vector3.one * scale;
				width *= scale;

				// Continues the previous row when 100 units plus this width still fit and a 60%
				// roll passes; adding back the last drop puts the text on that row.
				if (TextRibbon.MAX_WIDTH - (prevPos + 100f) > width && Random.value < 0.6f)
				{
					var pos = prev.transform.localPosition;
					pos.x = prevPos + Random.Range(50f, 150f);

					nextY += offset;
					pos.y = nextY + pos.x * theta;

					// After the first two continued lines, and then every three or four, the row
					// steps down by 20–50.
					if (--ribbonMod == 0)
					{
						var o = Random.Range(20f, 50f);
						nextY -= o;
						pos.y -= o;
						ribbonMod = Random.Range(3, 5);
					}

					text.transform.localPosition = pos;
				}
				else
				{
					// New rows start within 300 units of the left edge, at a random depth up to
					// 150 back.
					var x = Random.Range(0f, Mathf.Min(300f, TextRibbon.MAX_WIDTH - width));
					text.transform.localPosition = new Vector3(x, nextY + x * theta, Random.Range(0f, -150f));
				}

				text.transform.localEulerAngles = new Vector3(0f, 0f, 5f);

				if (nextY > -1000f)
				{
					var _alpha = Shader.PropertyToID("_Alpha");
					text.SharedMaterial.SetFloat(_alpha, 0f);
					// Only rows above -1000 fade in, and lower rows start later; nextY = -500
					// waits 2.2 s.
					LeanTween.value(text.gameObject, 0f, 1f, 0.5f).setDelay(1.2f + (-nextY / 500f)).
						setEase(LeanTweenType.easeOutSine).
						setOnUpdate((float a) =>
						{
							text.SharedMaterial.SetFloat(_alpha, a);
						});
				}

				// The points are the text's left and right ends in world space; the unscaled width
				// is used because TransformPoint applies the scale.
				points.Add(text.transform.TransformPoint(Vector3.zero));
				points.Add(text.transform.TransformPoint(new Vector3(text.Bounds.size.x, 0f)));

				prevPos = text.transform.localPosition.x + width;
				offset = Random.Range(50f, 120f);
				nextY -= offset;

				// Every tenth text closes a ribbon segment; the last two points are kept so the
				// next segment starts where this one ended.
				if (this._lines.transform.childCount % 10 == 0)
				{
					this.BuildRibbon(points);
					points.RemoveRange(0, points.Count - 2);
				}

				prev = text;
			}

			if (points.Count > 2)
			{
				this.BuildRibbon(points);
				points.RemoveRange(0, points.Count - 2);
			}

			var terminator = NewGameObject("Ribbon");
			terminator.transform.SetParent(this._ribbons.transform, false);
			Ribbon.BuildEnd(terminator, points, this._ribbonMainMaterial, this._ribbonStrokeMaterial);

			this._offsetId = Shader.PropertyToID("_Offset");

			var camNear = 200f;

			this._yStart = -camNear;
			// The camera's y travels from 200 above the top to 200 below the last row.
			this._yEnd = nextY + camNear;

			this.AnimateRibbon();

			var _start = Shader.PropertyToID("_Start");
			LeanTween.value(this.gameObject, 0f, 50000f, 10f).
				setOnUpdate((float v) =>
				{
					this._ribbonMainMaterial.SetFloat(_start, v);
					this._ribbonStrokeMaterial.SetFloat(_start, v);
				}).
				setOnComplete(() =>
				{
					this._ribbonMainMaterial.SetFloat(_start, Ribbon.Distance);
					this._ribbonStrokeMaterial.SetFloat(_start, Ribbon.Distance);
				});
		}

		private void BuildRibbon(List<Vector3> points)
		{
			var ribbon = NewGameObject("Ribbon");
			ribbon.transform.SetParent(this._ribbons.transform, false);
			Ribbon.Build(ribbon, points, this._ribbonMainMaterial, this._ribbonStrokeMaterial, this._ribbons.transform.childCount == 1);
		}

		private void AnimateRibbon()
		{
			var delay = Random.Range(1f, 2f);
			// The from-value is read before += adds 10000–18000, so each tween runs from the old
			// offset to the new one. onComplete restarts this method, looping until the tweens are
			// cancelled.
			LeanTween.value(this.gameObject, this._ribbonOffset, this._ribbonOffset += Random.Range(10000f, 18000f), 2f).
				setDelay(delay).
				setEase(LeanTweenType.easeInOutQuart).
				setOnUpdate((float v) =>
				{
					this._ribbonMainMaterial.SetFloat(this._offsetId, v);
				}).
				setOnComplete(this.AnimateRibbon);

			var _COLOR = Shader.PropertyToID("_BlackRatio");
			var prevColor = this._ribbonMainMaterial.GetFloat(_COLOR);
			LeanTween.value(this.gameObject, prevColor, Random.Range(0.1f, 0.45f), 3f + delay).
				setEase(LeanTweenType.easeInOutQuart).
				setOnUpdate((float v) =>
				{
					this._ribbonMainMaterial.SetFloat(_COLOR, v);
				});
		}

		private void Update()
		{
			if (this._atlas == null)
			{
				return;
			}

			if (!this._pausing)
			{
				var timestamp = this._lastTimestamp + (Time.time - this._originTime) + 5.0f;
				this._cameraTargetPos.y = MathUtils.Map(timestamp, this._tStart, this._tEnd, this._yStart, this._yEnd);
			}
			// Eases 3% of the remaining distance per frame, even while paused.
			this._cameraTarget.transform.localPosition = Vector3.Lerp(this._cameraTarget.transform.localPosition, this._cameraTargetPos, 0.03f);

			var t = Time.time;
			this._cameraTarget.transform.localEulerAngles = new Vector3(
				(Mathf.PerlinNoise(this._random[0], this._random[1] + (t * 0.0534f)) - 0.5f) * 20f,
				(Mathf.PerlinNoise(this._random[2], this._random[3] + (t * 0.0623f)) - 0.5f) * 70f
			);
		}

		public override void OnDestroy()
		{
			this._data = null;
			if (this._atlas != null)
			{
				this._atlas.Destroy();
			}
			this._atlas = null;
			Object.Destroy(this._ribbonMainMaterial);
			Object.Destroy(this._ribbonStrokeMaterial);
			base.OnDestroy();
		}

		public override float CurrentTime
		{
			set
			{
				this._lastTimestamp = value;
				this._originTime = Time.time;
			}
		}
	}
}
