/*
 * Tears down a spawned object when it is destroyed: it cancels tweens on the object and every
 * descendant, frees child renderers' materials at once, and destroys each descendant object.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Slit{
    public class SlitAutoDispose : MonoBehaviour
    {
        void Start()
        {

        }
         void OnDestroy()
        {
               LeanTween.cancel(this.gameObject);
            
            var meshRenderers = this.gameObject.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                // Frees the material instances that the slit code assigns per renderer.
                if(meshRenderers[i].material != null)
                DestroyImmediate(meshRenderers[i].material);
            }
            var transforms = this.gameObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                LeanTween.cancel(transforms[i].gameObject);
                UnityEngine.Object.Destroy(transforms[i].gameObject);
            }
        }
    }
}
