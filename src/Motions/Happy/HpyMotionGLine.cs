/*
 * Animates one lyric line as a text mesh inside a container that two white parallelogram masks
 * reveal and then cover again by sweeping horizontally, while two tilted gradient boxes on a
 * separate front layer follow the masks' edges. Start builds the container, slides each character
 * back to its original x, creates the masks and the front shapes, and schedules every tween.
 * Update must then run each frame to keep the front boxes pinned to the mask edges. A line's
 * reveal is staggered by its id times the reveal duration, and the last line (id equals total
 * minus one) is placed and covered differently.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionGLine{
		private int _id;
		private Happy _hpy;
		private LyricTextMesh _mesh;
		public LyricTextMesh mesh{get{return _mesh;}}
		private int _total;
		private GameObject _parent;
		private GameObject _container, _shapeCon;
		private HpyParallelogram _maskShape1, _maskShape2;
		private HpyShape _shape1, _shape2;
		private List<HpyShape> _shapes;
		private GameObject _frontContainer;
		public float width{get{return HpyUtil.TextSize(_mesh).width;}}
		public float height{get{return HpyUtil.TextSize(_mesh).height;}}
		public bool isLast{get{return _id == _total-1;}}
		private float _time, _delay;
		private float _shapeZ = -10f;
		public HpyMotionGLine(int id, LyricTextMesh mesh, GameObject parent, Happy hpy, int total){
			_id = id;
			_mesh = mesh;
			_parent = parent;
			_hpy = hpy;
			_total = total;
			_shapes = new List<HpyShape>();
		}

		/// <summary>
		/// Each field is checked for null and then cleared, so a second call does nothing further.
		/// Character tweens are cancelled by game object, so tweens on the meshes stop along with
		/// the shapes and containers.
		/// </summary>
		public void Dispose(){
			if(_shapes != null){
				foreach(HpyShape shape in _shapes){
					shape.Dispose();
				}
				_shapes = null;
			}
			if(_container != null){
				GameObject.Destroy(_container);
				_container = null;
			}
			if(_frontContainer != null){
				GameObject.Destroy(_frontContainer);
				_frontContainer = null;
			}
			if(_mesh != null){
				foreach(LyricTextMeshElement line in _mesh){
					foreach(LyricTextMeshElement chara in line){
						LeanTween.cancel(chara.gameObject);
					}
				}
				_mesh = null;
			}
			_maskShape1 = null;
			_maskShape2 = null;
			_shape1 = null;
			_shape2 = null;
			_parent = null;
			_hpy = null;
		}

		public void Start(){
			_container = new GameObject("G_container");
			_container.layer = _parent.layer;
			_container.transform.SetParent(_parent.transform);
			_container.AddComponent<HpyAutoDispose>();
			_container.transform.localPosition = new Vector3((_id == _total-1)? HpyUtil.ScreenSize().x * 0.15f * 0.5f : this.width*Random.Range(0.3f, 0.5f), Random.Range(-HpyUtil.ScreenSize().y * 0.4f + this.height, HpyUtil.ScreenSize().y * 0.4f - this.height), 0f);
			_mesh.transform.SetParent(_container.transform);
			// Shifts the text left by 47% of its width and up by half its height, which puts it
			// roughly over the container origin where the masks are centred.
			_mesh.transform.localPosition = new Vector3(-width * 0.47f, height * 0.5f, 0f);

			int num = HpyUtil.CharaNum(_mesh);
			float pram = HpyUtil.ScreenSize().x * 0.05f;
			int k = 0;
			foreach(LyricTextMeshElement line in _mesh){
				foreach(LyricTextMeshElement chara in line){
					Vector3 pos = chara.transform.localPosition;
					// Each character starts shifted right by an amount HpyUtil.Map derives from
					// its index k and pram (5% of screen width), then tweens back to its own x
					// over LineTime3(2f).
					chara.transform.localPosition = new Vector3(pos.x + HpyUtil.Map(k, 0f, pram, (num-1)*0.5f, num-1), pos.y, pos.z);
					LeanTween.moveLocalX(chara.gameObject, pos.x, _hpy.LineTime3(2f));
					k++;
				}
			}

			// Both masks are two screen widths wide and three line heights tall, and sit at z -10
			// in front of the text. Both begin centred over it.
			_maskShape1 = new HpyParallelogram(new Rect(0f, 0f, HpyUtil.ScreenSize().x*2f, height*3f), 25f, _parent, HpyShapeColorType.WHITE, HpyOrigin.CENTER, 1f);
			_maskShape1.gameObject.layer = _parent.layer;
			_maskShape1.transform.SetParent(_container.transform);
			_maskShape1.transform.localPosition = new Vector3(0f, 0f, _shapeZ);
			_shapes.Add(_maskShape1);

			_maskShape2 = new HpyParallelogram(new Rect(0f, 0f, HpyUtil.ScreenSize().x*2f, height*3f), 25f, _parent, HpyShapeColorType.WHITE, HpyOrigin.CENTER, 1f);
			_maskShape2.gameObject.layer = _parent.layer;
			_maskShape2.transform.SetParent(_container.transform);
			_maskShape2.transform.localPosition = new Vector3(0f, 0f, _shapeZ);
			_shapes.Add(_maskShape2);

			_SetFrontShape();

			_time = Mathf.Min(0.75f, _hpy.LineTime3(2f) * 0.4f);
			_delay = _id*_time;

			float x = HpyUtil.ScreenSize().x * 6f;
			// The container stays hidden through the delay and is shown only when mask 1 starts
			// sliding six screen widths to the left.
			_container.SetActive(false);
			LeanTween.moveLocalX(_maskShape1.gameObject, -x, _time)
				.setEase(LeanTweenType.easeInOutExpo)
				.setDelay(_delay)
				.setOnStart(()=>{
					_container.SetActive(true);
					_frontContainer.SetActive(true);
				});

			// For the last line, mask 2 waits until near the end of the line time. With _delay
			// 0.8, LineTime3 1 and _time 0.4, it waits 0.8 + 0.9 − 0.8 = 0.9 s. Mask 2 starts six
			// screens to the right and slides back to centre to cover the text. When it arrives,
			// the container is hidden and the mask slides on one screen width to the left.
			float delay = (isLast)? _delay + _hpy.LineTime3(2f)*0.9f - _time*2f : _delay;
			_maskShape2.transform.localPosition = new Vector3(x, 0f, _shapeZ);
			LeanTween.moveLocalX(_maskShape2.gameObject, 0f, _time)
				.setEase(LeanTweenType.easeInOutExpo)
				.setDelay(delay)
				.setOnComplete(()=>{
					_container.SetActive(false);

					LeanTween.moveLocalX(_maskShape2.gameObject, -HpyUtil.ScreenSize().x, _time)
						.setEase(LeanTweenType.easeInOutExpo);
				});

			// Both containers drift left by pram over the line time plus 1.5 s, so text and front
			// shapes move together.
			float moveTime = _hpy.LineTime3(2f) + 1.5f;
			LeanTween.moveLocalX(_frontContainer, _frontContainer.transform.localPosition.x - pram, moveTime);
			LeanTween.moveLocalX(_container, _container.transform.localPosition.x - pram, moveTime);
		}

		/// <summary>
		/// The front container uses the Happy front layer id and stays hidden until the mask 1
		/// tween starts. Its boxes get random widths of 15–50% and 15–40% of screen width, are
		/// twice the screen height, and are tilted −25°.
		/// </summary>
		private void _SetFrontShape(){
			_frontContainer = new GameObject("G_frontContainer");
			_frontContainer.transform.SetParent(_parent.transform);
			_frontContainer.layer = _hpy.frontObjID;
			_frontContainer.AddComponent<HpyAutoDispose>();
			_frontContainer.SetActive(false);

			_shape1 = new HpyShapeBox(new Rect(0f, 0f, HpyUtil.ScreenSize().x*(Random.Range(0.15f, 0.5f)), HpyUtil.ScreenSize().y*2f), _frontContainer, HpyShapeColorType.GRD_TOP_BOTTOM, HpyOrigin.CENTER, 1f, 0.5f);
			_shapes.Add(_shape1);
			_shape1.transform.rotation = Quaternion.Euler(0f, 0f, -25f);

			_shape2 = new HpyShapeBox(new Rect(0f, 0f, HpyUtil.ScreenSize().x*(Random.Range(0.15f, 0.4f)), HpyUtil.ScreenSize().y*2f), _frontContainer, HpyShapeColorType.GRD_TOP_BOTTOM, HpyOrigin.CENTER, 1f, 0.5f);
			_shapes.Add(_shape2);
			_shape2.transform.rotation = Quaternion.Euler(0f, 0f, -25f);
		}

		public void Update(){
			if(_shape1 != null){
				// Box 1 follows the right edge of mask 1 and box 2 the left edge of mask 2, in
				// world x at y 0. The null check skips this before Start and after Dispose.
				_shape1.transform.position = new Vector3(_maskShape1.transform.position.x + _maskShape1.width*0.5f, 0f, 0f);
				_shape2.transform.position = new Vector3(_maskShape2.transform.position.x - _maskShape2.width*0.5f, 0f, 0f);
			}
		}
	}
}
