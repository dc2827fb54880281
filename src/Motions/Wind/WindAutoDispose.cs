/*
 * When the object is destroyed, this cancels its LeanTween tweens and immediately destroys the
 * materials of active child MeshRenderers. It then cancels tweens on every active descendant,
 * itself included, and schedules each one for destruction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LyricSpeaker.Motions.Wind
{
	public class WindAutoDispose : MonoBehaviour
	{
		void Start()
		{
		}

		void OnDestroy()
		{
			LeanTween.cancel (this.gameObject);
			var meshList = this.gameObject.GetComponentsInChildren<MeshRenderer> ();
			for (int i = 0; i < meshList.Length; i++) {
				if (meshList [i].material != null) {
					GameObject.DestroyImmediate (meshList [i].material);
				}
			}

			var t = this.gameObject.GetComponentsInChildren<Transform> ();
			for (int i = 0; i < t.Length; i++) {
				LeanTween.cancel (t [i].gameObject);
				GameObject.Destroy (t [i].gameObject);
			}
		}
	}
}
