/*
 * Hosts the waiting animation as a singleton layer with a white camera background. Init
 * instantiates the icosahedron prefab and hides the layer. SetStyle activates the layer for any
 * visible style, and it is deactivated again only when the icosahedron reports it has finished
 * hiding.
 */
using UnityEngine;

using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

using RSG;

namespace LyricSpeaker.Motions.Waiting {
  public class WaitingLayer : Layer {
    private static WaitingLayer _instance;
    public static WaitingLayer Instance { get { return _instance; } }

    public FlabbyIcosa _icosa;

    private float[] _offsets;

    public override void Init() {
      base.Init();

      // Set on every Init, so the most recently initialised layer is the one Instance returns.
      _instance = this;

      _offsets = new float[] {
        UnityEngine.Random.value * 1000f,
        UnityEngine.Random.value * 1000f,
        UnityEngine.Random.value * 1000f,
        UnityEngine.Random.value * 1000f
      };

      GameObject template = Resources.Load<GameObject>("Motions/Waiting/Icosahedron");
      GameObject icosa = GameObject.Instantiate(template);
      icosa.transform.SetParent(this.transform);
      icosa.layer = ID;
      _icosa = icosa.GetComponent<FlabbyIcosa>();
      // Only a finished Hidden transition is acted on; completions of Stroke and Fill change
      // nothing here.
      _icosa.OnComplete += (DrawingStyle style) => {
        switch (style) {
        case DrawingStyle.Hidden:
          gameObject.SetActive(false);
          break;
        }
      };

      _camera.backgroundColor = Color.white;
      _camera.fieldOfView = 45f;
      _camera.nearClipPlane = 0.01f;
      _camera.farClipPlane = 10f;

      gameObject.SetActive(false);
    }

    public void SetStyle(DrawingStyle nextStyle, float delay = 0f, float duration = 1f) {
      // Hidden: OnComplete deactivates the layer once the icosahedron has gone.
      if (nextStyle != DrawingStyle.Hidden) {
        gameObject.SetActive(true);
      }
      _icosa.SetStyle(nextStyle, delay, duration);
    }
  }
}
