/*
 * This pre-renders a set of blurred text images. Setup builds text meshes from the lyric data
 * under this object, allocates 35 quarter-resolution render textures and sets IsRender. On each
 * later OnRenderImage, only the mesh whose index matches the current key is active: the camera
 * output is blurred horizontally into a buffer, then vertically into that key's texture, shown,
 * and the key advances. After the last texture is filled, IsRender is cleared and every mesh is
 * deactivated, leaving the textures readable through texts or GetTextImage.
 */
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace LyricSpeaker.Motions.Wind
{
	using Graphics = UnityEngine.Graphics;
	public class WindMakeBlurTex : MonoBehaviour
	{
		protected Wind _parent;
		List<SDFTextMesh> _mesh = new List<SDFTextMesh> ();
		int _textNum = 35;
		[SerializeField][Range(1f, 10f)]
		float _offset = 1.27f;
		float _blur = 180f;
		float[] _weights = new float[10];
		List<RenderTexture> _texts = new List<RenderTexture>();

		Material _material;
		RenderTexture _bufferT;
		int _nowRenderTextKey;
		public List<RenderTexture> texts {
			get {
				return _texts;
			}
		}
		public bool IsVisible;
		public bool IsWait;
		public bool IsRender;

		void Start()
		{
		}

		void Update()
		{
		}

		public void Setup(Wind parent)
		{
			_parent = parent;
			// Any language other than "ja" takes the word path; Japanese lyrics use single random
			// characters.
			if (_parent.lyricData.Language != "ja") {
				_MakeTextMeshEn ();
			} else {
				_MakeTextMesh ();
			}
			var v = WindUtils.ScreenSize ();
			int sample = 4;
			for (int i = 0; i < _textNum; i++) {
				var rt = new RenderTexture ((int)v.width/sample, (int)v.height/sample, 0, RenderTextureFormat.ARGB32);
				_texts.Add (rt);
			}
			_bufferT = new RenderTexture ((int)v.width/sample, (int)v.height/sample, 0, RenderTextureFormat.ARGB32);
			_material = new Material(Shader.Find("Wind/WindBgBlur")){ hideFlags = HideFlags.HideAndDontSave};
			_MakeText ();
			IsRender = true;
		}

		/// <summary>
		/// Activates only the mesh at _nowRenderTextKey. When the key is past the last mesh, all
		/// meshes are inactive, as after the final render or for textures beyond the 30 meshes the
		/// word path builds.
		/// </summary>
		void _MakeText()
		{
			for (int i = 0; i < _mesh.Count; i++) {
				_mesh [i].gameObject.SetActive (i == _nowRenderTextKey);
			}
		}

		protected void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (IsRender) {
				var texture = _texts [_nowRenderTextKey];
				if (texture == null) {
					return;
				}
				// A fixed strength of 320 gives coeff 102.4, a wider kernel than 180 would give.
				_blur = 320f;
				UpdateWeights (_blur);
				_material.SetFloatArray ("_Weights", _weights);
				float offset = _offset / _bufferT.width;
				float offset2 = _offset / _bufferT.height;
				_material.SetVector ("_Offsets", new Vector4 (offset, 0f, 0f, 0f));
				Graphics.Blit (source, _bufferT, _material);
				_material.SetVector ("_Offsets", new Vector4 (0f, offset2, 0f, 0f));
				Graphics.Blit (_bufferT, texture, _material);

				// The freshly filled texture is also passed to the screen, and the next mesh is
				// activated so it is what the camera draws on the next frame.
				Graphics.Blit (texture, destination);

				_nowRenderTextKey++;
				_MakeText ();

				// One texture is filled per frame, so with 35 textures rendering stops on the 35th
				// render after Setup.
				if (_nowRenderTextKey >= _texts.Count) {
					IsRender = false;
					_MakeText ();
				}
			}
		}
		public RenderTexture GetTextImage(int textKey)
		{
			return _texts [textKey];
		}
		protected SDFTextMesh _GetMeshOne(string text,  SDFFontSubsetAtlas atlas)
		{
			var mesh = SDFTextMesh.Build (atlas);
			mesh.Tracking = 0;
			mesh.Text = text;
			mesh.Size = 400;
			mesh.BuildMesh ();
			return mesh;
		}

		private void UpdateWeights(float blur)
		{
			float sum = 0.0f;
			float coeff = blur * blur * 0.001f;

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
		void _MakeTextMesh()
		{
			var sText = _parent.lyricData.AllText;
			for (int i = 0; i < _textNum; i++) {
				// The integer Random.Range excludes its upper bound, so indices run from 0 to
				// Length-2 and the final character of AllText is never picked.
				var t = sText.Substring (Random.Range (0, sText.Length - 1), 1);
				var m = _GetMeshOne (t, _parent.atlas);
				m.transform.SetParent (this.transform);
				m.gameObject.layer = this.gameObject.layer;
				m.Color = Color.white;
				m.gameObject.AddComponent<WindAutoDispose> ();
				_mesh.Add (m);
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
					// Length is checked before parentheses and commas are removed; for example
					// "(wind," (length 6) passes and is stored as "wind".
					if (data.Length >= 4 && data.Length <= 8) {
						data = data.Replace ("(", "");
						data = data.Replace (")", "");
						data = data.Replace (",", "");
						sList.Add (data);
					}
				}
			}

			var sText = _parent.lyricData.AllText;
			// Builds 30 meshes here against 35 render textures; if no word qualified, it falls
			// back to single characters.
			for (int i = 0; i < 30; i++) {
				string sRet;
				if (sList.Count == 0) {
					sRet = sText.Substring (Random.Range (0, sText.Length - 1), 1);
				} else {
					// Because the upper bound is exclusive, the last collected word is never
					// chosen.
					sRet = sList [Random.Range (0, sList.Count - 1)];
				}

				var m = _GetMeshOne (sRet, _parent.atlas);
				m.transform.SetParent (this.transform);
				m.gameObject.layer = this.gameObject.layer;
				m.Color = Color.white;
				m.gameObject.AddComponent<WindAutoDispose> ();
				_mesh.Add (m);
			}

		}

		/// <summary>
		/// Destroys the material and every render texture. The mesh list is only cleared, because
		/// the mesh objects are children of this transform and carry WindAutoDispose.
		/// </summary>
		void OnDestroy()
		{
			_weights = null;
			if (_material != null) {
				DestroyImmediate (_material);
			}
			_material = null;

			if (_mesh != null) {
				_mesh.Clear ();
				_mesh = null;
			}

			if (_texts != null) {
				for (int i = 0; i < _texts.Count; i++) {
					Destroy (_texts [i]);
				}
				_texts.Clear ();
				_texts = null;
			}
			if (_bufferT != null) {
				Destroy (_bufferT);
			}
			_bufferT = null;
		}
	}
}
