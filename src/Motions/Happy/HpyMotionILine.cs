using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionILine{
		private int _id;
		private string _data;
		private Happy _hpy;
		private GameObject _parent;
		private GameObject _container;
		private List<SDFTextMesh> _mesh;
		private List<HpyMotionICharacter> _chara;
		private float _delay;
		private Rect _sdfFontSize;
		private float _time;
		private Rect _size;
		public float time{get{return _time;}}
		public float width{get{return _size.width * _container.transform.localScale.x;}}
		public float height{get{return _size.height * _container.transform.localScale.y;}}
		private onStart _onStart;
		public delegate void onStart(int id);
		public Rect rect{get{return new Rect(_container.transform.localPosition.x, _container.transform.localPosition.y, width, height);}}
		public Transform transform{get{return _container.transform;}}
		private bool _startFlg;
		private int _shadowNum = 5;
		public HpyMotionILine(int id, string data, float delay, GameObject parent, Happy hpy, Rect sdfFontSize, float time){
			_id = id;
			_data = data;
			_delay = delay;
			_parent = parent;
			_hpy = hpy;
			_sdfFontSize = sdfFontSize;
			_time = time;
		}

		public void Dispose(){
			if(_container != null){
				GameObject.Destroy(_container);
				_container = null;
			}
			if(_chara != null){
				foreach(HpyMotionICharacter chara in _chara){
					chara.Dispose();
				}
				_chara = null;
			}
			_onStart = null;
			_mesh = null;
			_parent = null;
			_hpy = null;
		}

		public void Start(HpyMotionILine.onStart callback){
			_onStart += callback;
			_chara = new List<HpyMotionICharacter>();
			_mesh = new List<SDFTextMesh>();
			_container = new GameObject();
			_container.layer = _parent.layer;
			_container.transform.SetParent(_parent.transform);
			_container.AddComponent<HpyAutoDispose>();

			int maxNum = 350;
			// At 70 or more characters (70 × 5 ≥ 350) the line drops to one shadow per character.
			// At 350 or more, the text is also cut to 349 characters.
			if(_data.Length * _shadowNum >= maxNum){
				_shadowNum = 1;
				if(_data.Length * _shadowNum >= maxNum){
					_data = _data.Substring(0, maxNum-1);
				}
			}

			SDFTextMesh size = HpyUtil.SDFText(_data, _hpy.atlas, _sdfFontSize.height, _container, _hpy.tracking);
			_sdfFontSize.height = size.Size;

			_size.width = size.Bounds.size.x;
			_size.height = size.Bounds.size.y;

			GameObject.Destroy(size.gameObject);

			Vector3 pos = new Vector3();
			for(int i = 0; i < _data.Length; i++){
				SDFTextMesh mesh = HpyUtil.SDFText(_data.Substring(i, 1), _hpy.atlas, _sdfFontSize.height, _container, _hpy.tracking);
				mesh.transform.localPosition = pos;
				// Tracking is per thousand of font size, added after each character's width.
				pos.x += mesh.MaxWidth + _hpy.tracking/1000f*mesh.Size;
				_mesh.Add(mesh);
			}
			_SetCharaAnimation();
		}

		private void _SetCharaAnimation(){
			int type = _id%2;
			// Even lines use the line width as the arc reference and odd lines use 0, so the arc
			// radius is the distance to the right end or to the left start respectively.
			Vector2 firstPosition = new Vector2(type != 0 ? 0f : width, 0f);
			// The count is taken before the loop because shadows are appended to _mesh, so the
			// loop covers only the original characters.
			int num2 = _mesh.Count;
			int shadowNum = _shadowNum;
			HpyMotionTime time = new HpyMotionTime(_time*0.5f, 0.9f, shadowNum);
			for(int j = 0; j < num2; j++){
				SDFTextMesh mesh = _mesh[j];
				for(int i = 0; i < shadowNum; i++){
					SDFTextMesh mesh2 = HpyUtil.SDFText(mesh.Text, _hpy.atlas, _sdfFontSize.height, _container, _hpy.tracking);
					mesh2.transform.localPosition = mesh.transform.localPosition;
					_mesh.Add(mesh2);
					// Shadows are drawn at alpha 0.15, and shadow i starts (i + 1) stagger steps
					// after its character, so the shadows trail behind it.
					mesh2.SharedMaterial.SetFloat("_Alpha", 0.15f);
					HpyMotionICharacter _mes = new HpyMotionICharacter(_id, j, mesh2, firstPosition, _hpy, _id, _time, num2);
					_mes.Start(_delay+(i+1)*time.delay);
					_chara.Add(_mes);
				}
				HpyMotionICharacter chara = new HpyMotionICharacter(_id, j, mesh, firstPosition, _hpy, _id, _time, num2);
				chara.Start(_delay);
				_chara.Add(chara);
			}

			// Animates a throwaway value only so that _OnStart fires once the line's delay has
			// passed.
			LeanTween.value(_container, 0f, 1f, 1f)
				.setDelay(_delay)
				.setOnStart(_OnStart);
		}

		private void _OnStart(){
			if(!_startFlg){
				_startFlg = true;
				_onStart(_id);
			}
		}

		/// <summary>
		/// Returns the world position of the first character, or zero if the mesh has no
		/// characters.
		/// </summary>
		private Vector2 _FirstPos(LyricTextMesh mesh){
			foreach(LyricTextMeshElement line in mesh){
				foreach(LyricTextMeshElement chara in line){
					return new Vector2(chara.transform.position.x, chara.transform.position.y);
				}
			}
			return new Vector2();
		}

		/// <summary>
		/// Returns the width of the first character, or 0 when there is none.
		/// </summary>
		private float _CharaWidth(LyricTextMesh mesh){
			foreach(LyricTextMeshElement line in mesh){
				foreach(LyricTextMeshElement chara in line){
					return chara.Width;
				}
			}
			return 0f;
		}

		/// <summary>
		/// Keeps overwriting the buffer, so it ends with the world position of the last character,
		/// or zero if the mesh is empty.
		/// </summary>
		private Vector2 _EndPos(LyricTextMesh mesh){
			Vector2 buffer = new Vector2();
			foreach(LyricTextMeshElement line in mesh){
				foreach(LyricTextMeshElement chara in line){
					buffer = new Vector2(chara.transform.position.x, chara.transform.position.y);
				}
			}
			return buffer;
		}
	}
}
