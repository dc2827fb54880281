/*
 * When its GameObject is destroyed, cancels that object's tweens, destroys its renderer's material
 * and cancels tweens on each direct child before destroying it.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
    public class HpyAutoDispose : MonoBehaviour
    {
        void Start ()
        {
        }
        
        void OnDestroy()
        {
            LeanTween.cancel(this.gameObject);

            MeshRenderer renderer = this.gameObject.GetComponent<MeshRenderer>();
            if (renderer != null && renderer.material != null)
            {
                DestroyImmediate(renderer.material);
            }

            foreach (Transform obj in this.transform)
            {
                LeanTween.cancel(obj.gameObject);
                Destroy(obj.gameObject);
            }
        }
    }
}
