// Stand-in for Klak Syphon's SyphonServer (the Syphon plugin is not part of this build): keeps the texture it would publish; nothing is shared.
using UnityEngine;

namespace Klak.Syphon {
    public class SyphonServer : MonoBehaviour {
        public RenderTexture sourceTexture { get; set; }
    }
}
