/*
 * Builds one line of words for the H motion as a vertical stack of copies. The first copy is
 * opaque and rests at the line's own y, and the rest are faint (alpha 0.2–0.3) and spread above
 * and below, with each word sliding vertically into place. Start measures the joined words at the
 * given width to fix the font size and line bounds, builds the copies, and parks the container
 * (id+1) screen widths to the right. The first word tween to start fires the callback once with
 * the line's id.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionHLine{
		private int _id;
		private List<string> _words;
		private Happy _hpy;
		private GameObject _parent;
		private GameObject _container;
		private Rect _fontSize, _baseSize;
		public float time{get{return _time;}}
		private float _time, _delay;
		public float width{get{return _baseSize.width;}}
		public float height{get{return _baseSize.height;}}
		private onStart _onStart;
		private bool _startFlg;
		public delegate void onStart(int id);

		public HpyMotionHLine(int id, Rect fontSize, List<string> words, float time, float delay, GameObject parent, Happy hpy){
			_id = id;
			_words = words;
			_fontSize = fontSize;
			_time = time;
			_delay = delay;
			_parent = parent;
			_hpy = hpy;
		}

		public void Dispose(){
			if(_container != null){
				GameObject.Destroy(_container);
				_container = null;
			}
			_onStart = null;
			_parent = null;
			_hpy = null;
		}

		public void Start(HpyMotionHLine.onStart callback){
			_onStart += callback;
			_container = new GameObject();
			_container.layer = _parent.layer;
			_container.transform.SetParent(_parent.transform);
			_container.AddComponent<HpyAutoDispose>();

			// Fitting the joined text to the target width yields the font size used for every word
			// copy; the temporary mesh is destroyed after measuring.
			SDFTextMesh size = HpyUtil.SDFTextFromWidth(string.Join("", _words.ToArray()), _hpy.atlas, _fontSize.width, _container, _hpy.tracking);
			_baseSize.width = size.Bounds.size.x;
			_baseSize.height = size.Bounds.size.y;
			_fontSize.height = size.Size;
			GameObject.Destroy(size.gameObject);

			// Copies = floor(screen height / line height) + 2, for example 1080 / 150 → 7 + 2 = 9.
			// If copies × words reaches 350, only one copy is built, which caps the mesh count.
			int num = Mathf.FloorToInt(HpyUtil.ScreenSize().y/_baseSize.height)+2;
			int maxNum = 350;
			if(num * _words.Count >= maxNum){
				num = 1;
			}
			HpyMotionTime time = new HpyMotionTime(_time*0.75f, 0.9f, num);
			List<float> posList = new List<float>();
			List<float> negaList = new List<float>();
			for(int i = 0; i < num; i++){
				GameObject con = _MakeTextMesh((i == 0)? 1f : Random.Range(0.2f, 0.3f));
				con.transform.localPosition = new Vector3(-width*0.5f, 0f, 0f);
				int k = 0;
				foreach(Transform child in con.transform){
					if(posList.Count <= k){
						posList.Add(0f);
						negaList.Add(0f);
					}
					// Copy 0 stays at offset 0. Odd copies use the upward accumulator, even copies
					// the downward one, and each copy then pushes its own side by the line height
					// plus up to 20% of screen height. The offsets run 0, 0, −a, +b, −(a+c), and
					// so on.
					float digit = (i%2 == 0)? posList[k] : negaList[k];
					if(i == 0)digit = 0f;
					child.localPosition = new Vector3(child.localPosition.x, 0f, 0f);
					// Each word is reset to y 0 and then tweens to its offset over 40% of the line
					// time, delayed by the line start, up to 0.1 s of jitter and the copy's
					// stagger.
					LeanTween.moveLocalY(child.gameObject, child.localPosition.y + digit, _time*0.4f)
						.setEase(LeanTweenType.easeInOutExpo)
						.setDelay(_delay+Random.Range(0f, 0.1f)+time.delay*i)
						.setOnStart(_OnStart);

					float k2 = height + Random.Range(0f, HpyUtil.ScreenSize().y*0.2f);
					if(i%2 != 0){
						posList[k] += k2;
					}else{
						negaList[k] -= k2;
					}
					k++;
				}
			}
			_container.transform.localPosition = new Vector3((_id+1) * HpyUtil.ScreenSize().x + HpyUtil.ScreenSize().x * 0.6f, -HpyUtil.ScreenSize().y * 0.5f);
		}

		private GameObject _MakeTextMesh(float alpha=1f){
			GameObject con = new GameObject();
			con.layer = _container.layer;
			con.transform.SetParent(_container.transform);
			con.AddComponent<HpyAutoDispose>();

			Vector3 pos = new Vector3();
			foreach(string _text in _words){
				var mesh = HpyUtil.SDFText(_text, _hpy.atlas, _fontSize.height, con, _hpy.tracking);
				mesh.transform.localPosition = pos;
				mesh.SharedMaterial.SetFloat("_Alpha", alpha);
				mesh.Color = Color.white;
				// Tracking is per thousand of font size, added after each word's width.
				pos.x += mesh.MaxWidth + _hpy.tracking/1000f*mesh.Size;
			}
			return con;
		}

		private void _OnStart(){
			if(!_startFlg){
				_startFlg = true;
				// Every word tween calls this, and the flag lets only the first call reach the
				// callback.
				_onStart(_id);
			}
		}
	}
}
