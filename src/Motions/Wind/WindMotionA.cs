/*
 * This sub-motion layers sharp floating text meshes with planes that show pre-blurred text images.
 * SetTextImages must be called before StartMotion, which builds one plane per image right after
 * creating the text meshes under _con; if there are no images, no planes exist. Each text mesh and
 * each plane holder carries WindMotionAChara, which makes it drift, and WindAutoDispose. Update
 * cross-fades the two groups through offsetAlpha according to isWait. Show and Hide run per-object
 * entry and exit tweens, and Hide deactivates the object when the last text's tween completes.
 */
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Wind
{
	public class WindMotionA : WindSubMotion
	{
		List<SDFTextMesh> _normalTexts = new List<SDFTextMesh>();
		List<GameObject> _blurTexts = new List<GameObject>();
		List<RenderTexture> _images = new List<RenderTexture>();
		public bool isWait = true;
		public override void StartMotion (Wind parent, Core.LyricElement el, int key)
		{
			base.StartMotion (parent, el, key);
			// Only "en" takes the word path; every other language, Japanese included, uses single
			// characters.
			if (_parent.lyricData.Language == "en") {
				_MakeTextMeshEn ();
			} else {
				_MakeTextMesh ();
			}
			_MakePlane();
		}

		void Update()
		{
			// While waiting, sharp text fades toward 1 and blurred planes toward 0. Otherwise
			// sharp text goes to 0 and planes go to 1.4, a factor above 1 that WindMotionAChara
			// multiplies into its alpha.
			float nT = 1f;
			float bT = 0f;
			float speedT = 0.1f;
			if (isWait == false) {
				nT = 0f;
				bT = 1.4f;
			}

			int l1 = _normalTexts.Count;
			for (int i = 0; i < l1; i++) {
				var c = _normalTexts [i].gameObject.GetComponent<WindMotionAChara> ();
				// Eases 10% of the remaining gap per frame; for example, from 0 toward 1.4 the
				// values run 0.14, 0.266, and so on.
				c.offsetAlpha += ((nT - c.offsetAlpha) * speedT);
			}

			int l2 = _blurTexts.Count;
			for (int i = 0; i < l2; i++) {
				var c = _blurTexts [i].GetComponent<WindMotionAChara> ();
				c.offsetAlpha += ((bT - c.offsetAlpha) * speedT);
			}
		}
			

		public void SetTextImages(List<RenderTexture> imageList)
		{
			// Stores the caller's list reference; the planes read it only when StartMotion runs.
			_images = imageList;
		}
		void _MakePlane()
		{
			for (int i = 0; i < _images.Count; i++) {
				
				var t = _images [i];

				// Each plane gets an empty holder carrying WindMotionAChara and WindAutoDispose,
				// so drift and rotation apply to the holder while the primitive child keeps its
				// own scale and orientation.
				var c = new GameObject ("plane"+i);
				c.transform.SetParent (this.transform);
				c.layer = this.gameObject.layer;
				var wc = c.AddComponent<WindMotionAChara> ();
				c.AddComponent<WindAutoDispose> ();

				var p1 = GameObject.CreatePrimitive(PrimitiveType.Plane);
				p1.transform.SetParent (c.transform);
				p1.transform.localPosition = new Vector3 (0f, 0f, 0f);

				float ss = 0.1f;
				float x = t.width;
				float y = t.height;
				// Unity's built-in plane is 10 by 10 units, so the 0.1 factor gives one unit per
				// texel; a 480x270 texture yields a 480x270-unit plane. The 90-degree X rotation
				// stands the horizontal primitive upright.
				p1.transform.localScale = new Vector3 (x*ss, 1f, y*ss);
				p1.transform.eulerAngles = new Vector3 (90f, 180f, 0f);

				p1.layer = this.gameObject.layer;

				var mr = p1.GetComponent<MeshRenderer> ();
				// Each plane gets its own material, so SetAlpha on this renderer changes only this
				// plane. Setting offsetAlpha to 0 keeps the plane invisible until Update raises
				// it.
				mr.material = new Material (Shader.Find ("Wind/WindImg"));
				mr.material.SetFloat ("_Alpha", 1f);
				mr.material.SetTexture ("_MainTex", t);

				wc.mesh = mr;
				wc.offsetAlpha = 0f;

				_blurTexts.Add (c);
			}
		}
		void _MakeTextMesh()
		{
			var sText = _parent.lyricData.AllText;
			// Creates 40 single-character meshes, parented to _con, whereas the planes sit
			// directly under this object.
			int l = 40;
			for (int i = 0; i < l; i++) {
				var t = sText.Substring (Random.Range (0, sText.Length - 1), 1);
				var m = _GetMeshOne (t, _parent.atlas);
				m.transform.SetParent (_con.transform);
				m.gameObject.layer = this.gameObject.layer;
				m.Color = Color.white;
				var chara = m.gameObject.AddComponent<WindMotionAChara> ();
				chara.textMesh = m;
				m.gameObject.AddComponent<WindAutoDispose> ();
				_normalTexts.Add (m);
			}
		}

		void _MakeTextMeshEn()
		{
			var sList = new List<string> ();

			for (int i = 0; i < _parent.lyricData.Lines.Length; i++) {
				var el = _parent.lyricData.Lines [i];
				for (int j = 0, l2 = el.Children.Length; j < l2; j++) {
					var child = el.Children [j];
					var data = child.Data;
					if (data.Length >= 4 && data.Length <= 8) {
						data = data.Replace ("(", "");
						data = data.Replace (")", "");
						data = data.Replace (",", "");
						sList.Add (data);
					}
				}
			}

			var sText = _parent.lyricData.AllText;
			// Creates 20 word meshes here; if no word of 4 to 8 characters exists, it falls back
			// to single characters.
			for (int i = 0; i < 20; i++) {
				string sRet;
				if (sList.Count == 0) {
					sRet = sText.Substring (Random.Range (0, sText.Length - 1), 1);
				} else {
					sRet = sList [Random.Range (0, sList.Count - 1)];
				}

				var m = _GetMeshOne (sRet, _parent.atlas);
				m.transform.SetParent (_con.transform);
				m.gameObject.layer = this.gameObject.layer;
				m.Color = Color.white;
				var chara = m.gameObject.AddComponent<WindMotionAChara> ();
				chara.textMesh = m;
				m.gameObject.AddComponent<WindAutoDispose> ();
				_normalTexts.Add (m);
			}

		}

		public void Show()
		{
			this.gameObject.SetActive (true);
			for (int i = 0; i < _normalTexts.Count; i++) {
				var c = _normalTexts [i].gameObject.GetComponent<WindMotionAChara> ();
				// Random delays of up to 0.5 s stagger the entries.
				c.Show (1f, Random.Range (0f, 0.5f), LeanTweenType.easeOutSine);
			}
			for (int i = 0; i < _blurTexts.Count; i++) {
				var c = _blurTexts [i].gameObject.GetComponent<WindMotionAChara> ();
				c.Show (1f, Random.Range (0f, 0.5f), LeanTweenType.easeOutSine);
			}
		}
		public void Hide()
		{
			// Blurred planes start their exits first in loop order, then the sharp texts. Only the
			// tween of the last sharp text in the list triggers _eHided.
			for (int i = 0; i < _blurTexts.Count; i++) {
				var c = _blurTexts [i].gameObject.GetComponent<WindMotionAChara> ();
				c.Hide (1f, Random.Range (0f, 0.5f), LeanTweenType.easeInSine);
			}
			for (int i = 0; i < _normalTexts.Count; i++) {
				var c = _normalTexts [i].gameObject.GetComponent<WindMotionAChara> ();
					var l = c.Hide (1f, Random.Range (0f, 0.5f), LeanTweenType.easeInSine);
				if (i == _normalTexts.Count-1) {
					l.setOnComplete (_eHided);
				}
			}
		}
		void _eHided()
		{
			this.gameObject.SetActive (false);
		}
		/// <summary>
		/// The lists are only cleared; the objects themselves carry WindAutoDispose.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy ();
			if (_normalTexts != null) {
				_normalTexts.Clear ();
			}
			_normalTexts = null;
			if (_blurTexts != null) {
				_blurTexts.Clear ();
			}
			_blurTexts = null;
			_images = null;
		}
	}
}
