/*
 * On destruction, cancels tweens on this object and its direct children, destroys the renderer's
 * material immediately, and destroys each direct child.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
    public class AutoDispose : MonoBehaviour
    {
        void Start () {}

        void OnDestroy ()
        {
            LeanTween.cancel (gameObject);

            MeshRenderer m = gameObject.GetComponent<MeshRenderer> ();
            if (m != null && m.material != null)
                DestroyImmediate (m.material);

            foreach (Transform t in transform) {
                LeanTween.cancel (t.gameObject);
                Destroy (t.gameObject);
            }
        }
    }
}
