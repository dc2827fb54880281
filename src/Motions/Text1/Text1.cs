/*
 * Shows the lyrics as a vertical stack of centred text lines, each turned about the vertical axis
 * by a smooth noise angle, with a spinning ladder of faint line segments behind them. Init starts
 * an asynchronous font load, and the text and the ladder are built only in its callback. Update
 * scrolls both with playback time and sways the camera, but only once that build has finished and
 * while not paused.
 */
using UnityEngine;
using System.Timers;

using LyricSpeaker.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Text1
{
	public class Text1 : LyricLayer
	{
		private LyricData _data;
		private GameObject _lines;
		private GameObject _lyrics;

		private float _lastTimestamp;
		private float _originTime;

		private Vector3 _initialCamera;
		private bool _isBuildedLines = false;

		public override void Init(LyricData data)
		{
			this.Init();
			this._data = data;
			// A failure while starting the build is logged, and Init still records the start time
			// and camera position.
			try {
			this.BuildLyrics();
			}catch(System.Exception e) {
				Debug.LogException(e);
			}
			this._originTime = Time.time;
			this._initialCamera = _camera.transform.position;
		}

		private void BuildLyrics()
		{
			this._lyrics = new GameObject("Lyrics");
			this._lyrics.transform.parent = transform;
			this._lyrics.layer = _id;
			var font = SDFFontLoader.Load(FontNames.A_OTF_GOTHIC_MB101_PRO_B, _data.AllText);
			font.Then(atlas => {
				atlas.Material.SetColor("_Color", Color.black);
				var _rnd = new[] { Random.value * 1000f, Random.value * 1000f };

				for (int i = 0; i < _data.Lines.Length; ++i)
				{
					var line = new GameObject(_data.Lines[i].Data);
					line.transform.parent = _lyrics.transform;
					line.transform.localPosition = new Vector3(0, i * -150, 0);
					// Perlin steps of 0.06 per line keep neighbouring angles close; the range is
					// about ±47° (15π degrees).
					float angle = (Mathf.PerlinNoise(i * 0.06f + _rnd[0], _rnd[1]) - 0.5f) * Mathf.PI * 30f;
					line.transform.localEulerAngles = new Vector3(0, angle, 0);
					line.layer = _id;
					var meshFilter = line.AddComponent<MeshFilter>();
					var meshRend = line.AddComponent<MeshRenderer>();
					meshRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					meshRend.receiveShadows = false;
					meshRend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
					meshRend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

					var textMesh = line.AddComponent<SDFTextMesh>();
					textMesh.Atlas = atlas;
					textMesh.Size = 100f;
					textMesh.HorizontalAlign = HorizontalAlign.Center;
					textMesh.Text = _data.Lines[i].Data;

				}
				this._lyrics.transform.localScale = Vector3.one * 0.7f;
				this.BuildLines();
			});
		}

		private void BuildLines()
		{
			this._lines = new GameObject("Lines");
			this._lines.transform.parent = transform;
			this._lines.layer = _id;
			var mesh = new Mesh();
			// One segment per 10 units of scaled lyric height (150 per line at 0.7), so 20 lines
			// give 210 segments, each 1600 wide through the vertical axis.
			int count = Mathf.RoundToInt(_data.Lines.Length * 150f* 0.7f / 10f);
			var verts = new Vector3[count * 2];
			var indices = new int[count * 2];

			var _rnd = new[] { Random.value * 1000f, Random.value * 1000f };
			var startAngle = Random.value * Mathf.PI * 2f;
			for (int i = 0; i < count; i++)
			{
				var index = i * 2;
				var y = i * -10;
				var x = Mathf.Cos(startAngle) * 800f;
				var z = Mathf.Sin(startAngle) * 800f;
				verts[index] = new Vector3(x, y, z);
				verts[index + 1] = new Vector3(-x, y, -z);
				indices[index] = index;
				indices[index + 1] = index + 1;
				// A drift of at most ±0.05 rad per step twists the segments into a slow spiral.
				startAngle += (Mathf.PerlinNoise(i * 0.008f + _rnd[0], _rnd[1]) - 0.5f) * 0.1f;
			}
			mesh.vertices = verts;
			mesh.SetIndices(indices, MeshTopology.Lines, 0);
			mesh.RecalculateBounds();
			this._lines.AddComponent<MeshFilter>().sharedMesh = mesh;
			var mat = new Material(Shader.Find("Hidden/Internal-Colored"));
			mat.SetColor("_Color", new Color(0.0f, 0.0f, 0.0f, 0.35f));
			mat.SetInt("_ZWrite", 0);
			var rend = this._lines.AddComponent<MeshRenderer>();
			rend.material = mat;
			rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			rend.receiveShadows = false;
			rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			rend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			this._isBuildedLines = true;
		}

		private void Update()
		{
			if (!this._pausing && this._isBuildedLines)
			{
				// CurrentTime is taken in milliseconds here, and the seconds since it was set are
				// added.
				var timestamp = this._lastTimestamp / 1000f + (Time.time - this._originTime);
				float start = -200;
				float end = this._data.Lines.Length * 150 * this._lyrics.transform.localScale.y - 200;
				// The stack rises from -200 to its scaled height minus 200 between 5% and 90% of
				// the duration; the ladder rises its full height over the whole duration.
				float height = MathUtils.Map(timestamp, this._data.Duration * 0.05f, this._data.Duration * 0.9f, start, end);
				_lyrics.transform.localPosition = new Vector3(0, height, 0);
				height = MathUtils.Map(timestamp, 0, this._data.Duration, 0, this._data.Lines.Length * 150 * .7f);
				_lines.transform.localPosition = new Vector3(0, height, 500);
				this._lines.transform.localEulerAngles = new Vector3(0f, Time.time * 10f, 0f);

				// The camera returns to its starting pose before rotating about the origin, so
				// rotations do not build up. The axis lies in the XY plane and the angle stays
				// within ±45°.
				this._camera.transform.position = this._initialCamera;
				this._camera.transform.eulerAngles = Vector3.zero;
				float degree = (Mathf.PerlinNoise((Time.time * 0.025f) + 1129.34f, 792.94f) - 0.5f) * Mathf.PI;
				Vector3 axis = new Vector3(Mathf.Cos(degree), Mathf.Sin(degree), 0f);
				this._camera.transform.RotateAround(Vector3.zero, axis, (Mathf.PerlinNoise((Time.time * 0.02f) + 283.333f, 8888.23f) - 0.5f) * 90f);
			}
		}

		public override void OnDestroy()
		{
			this._data = null;
			base.OnDestroy();
		}

		public override float CurrentTime
		{
			set
			{
				// Seeking stores the new position and restarts the elapsed-time count from now.
				this._lastTimestamp = value;
				this._originTime = Time.time;
			}
		}
	}
}
