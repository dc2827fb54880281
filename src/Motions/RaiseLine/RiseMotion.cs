/*
 * Moves its object vertically each frame by a step between -0.5 and 0.5 units, picked once in
 * Start, but only while isUpdate is set.
 */
using DG.Tweening;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
	public class RiseMotion : MonoBehaviour
	{
		bool _isUpdate;
		public bool isUpdate { get { return _isUpdate; } set { _isUpdate = value; } }

		Vector3 _speed;

		void Start()
		{
			var max = 0.5f;
			_speed = new Vector3(0, Random.Range(-1f, 1f) * max, 0);
		}

		void Update()
		{
			if (_isUpdate)
			{
				transform.localPosition = new Vector3(transform.localPosition.x,
													  transform.localPosition.y + _speed.y,
													  transform.localPosition.z);
			}
		}
	}
}
