/*
 * Drives a lyric layer from a Sequencer, whose events shape the scene. A line start builds a glyph
 * mesh centred on the camera, with each glyph set far back. A word start pulls its glyph to the
 * camera's depth. A line end followed by a long gap spawns two expanding rings. Update advances
 * the sequencer unless paused, and drifts the camera. Word events index into _text, which holds
 * the line most recently started.
 */
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions
{
	/// <summary>
	/// Demo motion "Mellow" for "What's in the box?"
	/// </summary>
	public class Mellow : LyricLayer
	{
		override public float CurrentTime {
			set {
				_sequencer.CurrentTime = value;
			}
		}
		
		LyricData _data;
		Sequencer _sequencer;
		SDFFontSubsetAtlas _atlas;
		/// <summary>
		/// Perlin sample coordinates, each random in 0 to 1000. Entries 0 and 1 drive camera x,
		/// entries 2 and 3 drive y, and only entries 0 and 2 advance.
		/// </summary>
		float[] _offset;
		ParticleSystem _particles;
		LyricTextMesh _text;
		
		public override void Init (LyricData data)
		{
			base.Init();
			_data = data;
			_sequencer = new Sequencer (data);
			_sequencer.Offset = 0.5f;
			_sequencer.LineStart += OnLineStart;
			_sequencer.LineEnd += OnLineEnd;
			_sequencer.WordStart += OnWordStart;
			// Languages other than ja use the second font. The atlas is built once from all lyric
			// text, so every later line can be meshed from it.
			var name = _data.Language == "ja" ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.HOEFLER_TXT_ROMAN;
			_atlas = new SDFFontSubsetAtlas (name, _data.AllText);
			
			_offset = new [] {
				Random.value * 1000f,
				Random.value * 1000f,
				Random.value * 1000f,
				Random.value * 1000f
			};
		}
		
		void OnLineStart (object sender, LyricEventArgs ev)
		{
			var text = LyricTextMesh.Create (ev.Element, _atlas, 100f, LyricTextMeshOrigin.TopLeft, 0);
			text.gameObject.layer = _id;
			text.transform.SetParent (transform);
			var pos = _camera.transform.position;
			// The mesh origin is its top-left corner, so shifting left by half the width and up by
			// half the height centres it on the camera.
			pos.x -= text.Width * 0.5f;
			pos.y += text.Height * 0.5f;
			text.transform.position = pos;
			// The fade waits out the line's duration, runs alpha from 1 to 0 over 2 seconds, then
			// destroys the mesh. The closure holds this line's mesh, so the fade finishes even
			// after _text moves on.
			LeanTween.value (text.gameObject, 1f, 0f, 2f)
				.setDelay (ev.Element.Duration)
				.setEase (LeanTweenType.easeInOutSine)
				.setOnUpdate ((float value) => {
					text.Alpha = value;
				})
				.setOnComplete (() => {
					Destroy (text.gameObject);
				});
			foreach(var elm in text) {
				var trans = elm.transform;
				pos = trans.localPosition;
				pos.y += (Random.value - 0.5f) * 50;
				// Each glyph waits at local z -10000, with a random vertical jitter of up to 25
				// units, until OnWordStart moves it.
				pos.z = -10000;
				trans.localPosition = pos;
			}
			_text = text;
		}
	
		void OnLineEnd (object sender, LyricEventArgs ev)
		{
			// Rings appear after the last line, or when the next line starts more than 0.6 s
			// later. A line ending at 10.0 with the next starting at 10.8 qualifies.
			if(ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 0.6f) {
				var v = Random.value < 0.5f;
				AddRingEffect (0f, v);
				AddRingEffect (0.2f, v);
			}
		}
		
		void OnWordStart (object sender, LyricEventArgs ev)
		{
			var zdepth = _text.transform.InverseTransformPoint(_camera.transform.position).z;
			var elm = _text [ev.Element.Index];
			var trans = elm.transform;
			var pos = trans.localPosition;
			pos.z = zdepth;
			trans.localPosition = pos;
		}
		
		void AddRingEffect(float delay, bool left) {
			var go = new GameObject ("Ring");
			go.layer = _id;
			go.transform.SetParent (_camera.transform, false);
			go.transform.localPosition = left ?
				new Vector3 (-360, 160, 1000) :
					new Vector3 (300, -120, 1000);
			var material = new Material (Shader.Find ("Lyric Speaker/Color"));
			material.SetColor ("_Color", Color.black);
			var ren = go.AddComponent<MeshRenderer> ();
			ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			ren.receiveShadows = false;
			ren.sharedMaterial = material;
			ren.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			ren.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			var shape = new ShapeMeshBuilder ();
			go.AddComponent<MeshFilter>().sharedMesh = shape.Mesh;
			LeanTween.value (go, 0f, 1f, 0.6f)
				.setDelay (delay)
					.setEase (LeanTweenType.easeOutCubic)
					.setOnUpdate ((float value) => {
						shape.Clear ();
						shape.Filled = false;
						// Over the 0.6 s tween the ring grows while its stroke thins: at value 0.5
						// the width is 75 and the radius 200. Once the width drops below 2, the
						// black colour's alpha becomes width times 0.5, reaching 0 at the end.
						var w = (1 - value) * 150f;
						shape.LineWidth = w;
						if(w < 2) {
							material.SetColor ("_Color", new Color(0,0,0, w * 0.5f));
						}
						shape.Circle (0f, 0, value * 400f);
						shape.Update ();
					})
					.setOnComplete (() => {
						Destroy (go);
					});

		}
		
		void Start ()
		{
			var prefab = Resources.Load<GameObject>("Motions/Mellow/Particles");
			var go = Instantiate(prefab) as GameObject;
			go.layer = _id;
			_particles = go.GetComponent<ParticleSystem>();
			_particles.transform.SetParent(_camera.transform);
			_particles.transform.localPosition = Vector3.zero;
		}
		
		void Update ()
		{
			if (!_pausing) {
				_sequencer.Update ();
			}
			var pos = _camera.transform.position;
			// Only the first coordinate of each pair advances, by 0.003 per frame, so x and y
			// wander smoothly within about ±150 and ±125. Meanwhile z decreases by 10 every frame.
			pos.x = (Mathf.PerlinNoise (_offset [0], _offset [1]) - 0.5f) * 300;
			_offset [0] += 0.003f;
			pos.y = (Mathf.PerlinNoise (_offset [2], _offset [3]) - 0.5f) * 250;
			_offset [2] += 0.003f;
			pos.z -= 10;
			_camera.transform.position = pos;
		}
		
		public override void OnDestroy ()
		{
			_data = null;
			_sequencer.LineStart -= OnLineStart;
			_sequencer = null;
			Destroy (_particles.gameObject);
			_particles = null;
			_text = null;
			_atlas.Destroy ();
			_atlas = null;
			base.OnDestroy();
		}
	}
}
