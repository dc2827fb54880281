/*
 * Swings one character mesh along a half circle into its resting position, turning from 90° to
 * upright as it goes. Start sets the radius to the horizontal distance between centerBase and the
 * mesh, and places the circle centre one radius to the side. It then tweens the angle on that
 * circle along with the rotation. The mesh stays hidden until its tween starts, and the tween is
 * delayed by the given delay plus the character index times the HpyMotionTime stagger.
 */
using UnityEngine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionICharacter{
		private int _parentLineId;
		private int _charaId;
		private SDFTextMesh _mesh;
		public SDFTextMesh mesh{get{return _mesh;}}
		private Vector2 _centerBase;
		private Vector2 _center;
		private float _radius;
		private float _time;
		
		private Vector3 _p;
		private int _total;
		public HpyMotionICharacter(int lineId, int charaId, SDFTextMesh mesh, Vector2 centerBase, Happy hpy, int parentLineId, float time, int total){
			
			_charaId = charaId;
			_mesh = mesh;
			_centerBase = centerBase;
			
			_parentLineId = parentLineId;
			_time = time;
			_total = total;
		}

		public void Dispose(){
			if(_mesh != null){
				LeanTween.cancel(_mesh.gameObject);
				_mesh = null;
			}
		}

		public void Start(float delay = 0f){
			float x = _centerBase.x - _mesh.transform.localPosition.x;
			int y = 0;
			_radius = Mathf.Sqrt(x*x + y*y);
			// For even lines the centre is x + r and the angle goes 90° → 270°: sin 90° puts it at
			// x + 2r, it passes below the centre at 180°, and it ends at x. For odd lines the
			// centre is x − r and the angle goes −90° → 90°, passing above at 0° and ending at x.
			float center = (_parentLineId%2 != 0) ? -_radius : _radius;
			_center = new Vector2(_mesh.transform.localPosition.x + center, _mesh.transform.localPosition.y);
			
			float startPos = (_parentLineId%2 != 0)? 90f : 270f;
			float endPos = (_parentLineId%2 != 0)? -90f : 90f;

			HpyMotionTime time = new HpyMotionTime(Mathf.Max(_time*0.5f, 0.5f), 0.5f, _total);
			_mesh.gameObject.SetActive(false);
			float rot = 90f;
			_SetPos(endPos, rot, 0f);
			LeanTween.value(_mesh.gameObject, new Vector3(endPos, rot, 0f), new Vector3(startPos, 0f, 0.25f), time.anm)
				.setEase(LeanTweenType.easeOutExpo)
				.setDelay(delay + _charaId*time.delay)
				.setOnStart(()=>{
					_mesh.gameObject.SetActive(true);
				})
				.setOnUpdate((Vector3 v)=>{_OnUpdate1(v);});
		}

		private void _OnUpdate1(Vector3 value){
			_SetPos(value.x, value.y, value.z);
		}

		/// <summary>
		/// The angle is measured from +y, using sin for x and cos for y. The alpha argument is not
		/// applied here.
		/// </summary>
		private void _SetPos(float degPos=0f, float defRot = 0f, float alpha = 0f){
			float rad = degPos * Mathf.Deg2Rad;
			_p.x = _center.x + Mathf.Sin(rad) * _radius;
			_p.y = _center.y + Mathf.Cos(rad) * _radius;
			_p.z = _mesh.transform.localPosition.z;
			_mesh.transform.localPosition = _p;
			_mesh.transform.localRotation = Quaternion.Euler(0f, 0f, defRot);
		}
	}
}
