// Stand-in for the Standard Assets image effect Invert (not part of this build): a camera component that is only switched on and off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
    [RequireComponent(typeof(Camera))]
    public class Invert : MonoBehaviour {
    }
}
