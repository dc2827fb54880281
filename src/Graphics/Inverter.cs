/*
 * Passes each camera image through a material made from the Hidden/Inverter shader on its way to
 * the destination.
 */
using UnityEngine;

namespace LyricSpeaker.Graphics {
    public class Inverter : MonoBehaviour {
        Material mat;

        void Awake() {
            mat = new Material( Shader.Find("Hidden/Inverter") );
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest) {
            UnityEngine.Graphics.Blit(src, dest, mat);
        }
    }
}
