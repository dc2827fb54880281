/*
 * Cleanup component for spawned motion objects. On destroy it cancels their LeanTween tweens and
 * frees the material instances of every MeshRenderer beneath them.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Hover {
    public class HoverAutoDispose : MonoBehaviour {


        void Start() {
        }

        void OnDestroy()
        {
            LeanTween.cancel(gameObject);

            var renders = gameObject.GetComponentsInChildren<MeshRenderer>();
            for (var i = 0; i < renders.Length; i++)
            {
                if (renders[i].material != null)
                {
                    // Freed immediately rather than at frame end, so the material is gone before
                    // the objects themselves are destroyed.
                    DestroyImmediate(renders[i].material);
                }
            }


            var all = gameObject.GetComponentsInChildren<Transform>();
            for (var i = 0; i < all.Length; i++)
            {
                LeanTween.cancel(all[i].gameObject);
                Destroy(all[i].gameObject);
            }
        }
    }

}
