/*
 * Plays one lyric line at a time behind a stencil mask that slides in from the right. Init builds
 * a camera-parented rig once: a particle system, a mask quad, a frame and a white backdrop.
 * OnLineStart lays out the line's words, OnWordStart flies each word in, and OnLineEnd blinks them
 * out and destroys the text. The particle, backdrop and text materials draw only where the stencil
 * equals 2, the same value given to the mask material and the frame. While the rig is active,
 * Update drifts the camera backward and rolls both camera and text. Cleanup shrinks the mask away
 * and destroys the object, and OnDestroy then releases the three materials Init created.
 */
using System.Linq;

using UnityEngine;

using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Tough {
  /// <summary>
  /// Each hook below reuses the single `_text` field, so only one lyric line is on screen at a
  /// time.
  /// </summary>
  class FlyBackMotion : BaseMotion {
    const int STENCIL_ID = 2;

    /// <summary>
    /// Either -1 or 1, picked once in Init, so camera and text always roll the same way within one
    /// run.
    /// </summary>
    int _rotateDirection = 1;

    Camera _camera;
    float _viewportWidth, _viewportHeight;

    GameObject _particle;
    Material _particleMaterial;

    GameObject _mask;
    Material _maskMaterial;
    Material _bgMaterial;
    MaskFrame _frame;

    GameObject _textBase;
    LyricTextMesh _text;

    public override void Init() {
      _camera = NewCamera(100, 100000f);
      _rotateDirection = Random.value < 0.5f ? -1 : 1;

      // The distance at which the camera sees exactly 1080 units vertically. With a 60° field of
      // view, tan(30°) ≈ 0.577, so distance ≈ 1080 / 0.577 / 2 ≈ 935.3.
      float distance = 1080f / Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad / 2) / 2;
      _camera.transform.localPosition = new Vector3(0, 0, -distance);
      // This inverts the previous formula, so the height comes back as 1080 and the width as 1080
      // times the aspect, for example 1920 at 16:9.
      _viewportHeight = distance * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2;
      _viewportWidth = _viewportHeight * _camera.aspect;

      _particle = GameObject.Instantiate(Resources.Load<GameObject>("Motions/Tough/Dots for FlyBack"));
      // Kept hidden until OnLineEnd switches it on.
      _particle.SetActive(false);
      _particle.layer = Layer;
      _particle.transform.SetParent(_camera.transform, false);
      _particle.transform.localPosition = new Vector3(0, 0, 6000f);
      var render = _particle.GetComponent<ParticleSystemRenderer>();
      // A copy of the shared material, so the stencil settings don't leak into other users of the
      // prefab's material; OnDestroy frees it.
      _particleMaterial = new Material(render.sharedMaterial);
      _particleMaterial.SetFloat("_Stencil", 2f);
      _particleMaterial.SetFloat("_StencilComp", (float) UnityEngine.Rendering.CompareFunction.Equal);
      render.sharedMaterial = _particleMaterial;

      ShapeMeshBuilder maskShape = new ShapeMeshBuilder();
      maskShape.Filled = true;
      maskShape.Rectangle(-_viewportWidth * 0.5f, -_viewportHeight * 0.5f, _viewportWidth, _viewportHeight);
      maskShape.Update();
      _mask = NewGameObject("Mask");
      _mask.AddComponent<MeshFilter>().sharedMesh = maskShape.Mesh;
      var maskRenderer = _mask.AddComponent<MeshRenderer>();
      _maskMaterial = new Material(Shader.Find("Lyric Speaker/Mask"));
      _maskMaterial.SetFloat("_Stencil", 2f);
      maskRenderer.sharedMaterial = _maskMaterial;
      _mask.transform.SetParent(_camera.transform, false);
      // Starts one full viewport width to the right, fully out of view; OnLineStart slides it to x
      // = 0 to reveal the stencilled content.
      _mask.transform.localPosition = new Vector3(_viewportWidth, 0f, distance);

      GameObject frame = NewGameObject("MaskFrame");
      _frame = frame.AddComponent<MaskFrame>();
      _frame.StencilID = STENCIL_ID;
      frame.transform.SetParent(_camera.transform, false);
      // One unit nearer the camera than the mask and backdrop planes.
      frame.transform.localPosition = new Vector3(0, 0, distance - 1);

      // Background color
      ShapeMeshBuilder bgShape = new ShapeMeshBuilder();
      bgShape.Filled = true;
      // A 2000×2000 quad, far larger than the mask, so the mask outline alone bounds the white
      // area.
      bgShape.Rectangle(-1000, -1000, 2000, 2000);
      bgShape.Update();
      GameObject bg = NewGameObject("White");
      bg.AddComponent<MeshFilter>().sharedMesh = bgShape.Mesh;
      var bgRenderer = bg.AddComponent<MeshRenderer>();
      _bgMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
      _bgMaterial.SetColor("_Color", Color.white);
      _bgMaterial.SetFloat("_Stencil", 2f);
      _bgMaterial.SetFloat("_StencilComp", (float) UnityEngine.Rendering.CompareFunction.Equal);
      _bgMaterial.SetInt("_ZWrite", 0);
      bgRenderer.sharedMaterial = _bgMaterial;
      bg.transform.SetParent(_camera.transform, false);
      bg.transform.localPosition = new Vector3(0, 0, distance);

      _textBase = NewGameObject("TextBase");
    }

    /// <summary>
    /// Builds the text, lays it out, hides it, and starts the mask slide. Words become visible only
    /// later through OnWordStart.
    /// </summary>
    public override void OnLineStart(LyricElement el) {
      _text = LyricTextMesh.Create(
        el, Font, 100f, LyricTextMeshOrigin.Center
      );
      _text.gameObject.layer = Layer;
      _text.transform.SetParent(_textBase.transform, false);
      _text.SharedMaterial.SetFloat("_Stencil", 2f);
      _text.SharedMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);

      // Each inner array holds the word indices of one packed row. When packing fails (null),
      // every word goes into a single row.
      int[][] lines = _text.PackIntoRect(3, HorizontalAlign.Left, 130);
      if (lines == null) {
        lines = new int[][] { _text.Select((w, n) => n).ToArray() };
      }
      // Each row gets its own horizontal jitter in [-30, 30] times the width ratio. For example, a
      // viewport 1920 wide and text 960 wide give ratio 2, so a shift of up to ±60 local units.
      float ratio = _viewportWidth / _text.VisibleWidth;
      foreach (int[] line in lines) {
        float shiftx = Random.Range(-30f, 30f) * ratio;
        for (int n = 0; n < line.Length; n++) {
          Vector3 pos = _text[line[n]].transform.localPosition;
          pos.x += shiftx;
          _text[line[n]].transform.localPosition = pos;
        }
      }
      _text.UpdateBounds();

      // The jitter changed the visible width, so bounds and ratio are recomputed before fitting.
      ratio = _viewportWidth / _text.VisibleWidth;
      // Scales the visible width to the full viewport width, and offsets by the scaled
      // glyph-bounds center so the text sits centered on its parent.
      _text.transform.localPosition = -_text.VisibleGlyphBounds.center * ratio;
      _text.transform.localScale = Vector3.one * ratio;

      foreach (var it in _text) {
        it.Alpha = 0;
      }
      // After a 0.3 s delay, the mask eases from x = viewport width to 0 over 0.5 s.
      LeanTween.moveLocalX(_mask.gameObject, 0, 0.5f)
        .setDelay(0.3f)
        .setEase(LeanTweenType.easeOutCubic);
    }

    /// <summary>
    /// Offsets the word by one visible text width to the right, then tweens it back to its laid-out
    /// x over 1 s. Meanwhile its alpha eases in from 0 to 1.
    /// </summary>
    public override void OnWordStart(LyricElement el) {
      LyricTextMeshElement word = _text[el.Index];
      Vector3 pos = word.transform.localPosition;
      float copy = pos.x;
      pos.x += _text.VisibleWidth;
      word.transform.localPosition = pos;

      LeanTween.moveLocalX(word.gameObject, copy, 1f).setEase(LeanTweenType.easeOutCubic);
      LeanTween.value(word.gameObject, 0f, 1f, 1f)
        .setEase(LeanTweenType.easeInCubic).setOnUpdate((float v) => word.Alpha = v);
    }

    public override void OnLineEnd(LyricElement el) {
      // Waits 2 s, then starts the particles and blink-hides every element inside every word.
      // After 0.4 s more, the particle emission rate is set to 3 and the text is destroyed, so
      // `_text` is null until the next OnLineStart.
      LeanTween.delayedCall(gameObject, 2f, () => {
        _particle.SetActive(true);

        foreach (LyricTextMeshElement w in _text) {
          foreach (LyricTextMeshElement e in w) {
            BlinkHide(e);
          }
        }

        LeanTween.delayedCall(_text.gameObject, 0.4f, () => {
          var em = _particle.GetComponent<ParticleSystem>().emission;
          var curve = em.rateOverTime;
          curve.constant = 3;
          em.rateOverTime = curve;

          GameObject.Destroy(_text);
          _text = null;
        });
      });
    }

    /// <summary>
    /// For 0.2 s, after a random delay of up to 0.2 s, each tween update sets the alpha to 0 or 1
    /// at random, which makes the element flicker. On completion it always ends at 0.
    /// </summary>
    void BlinkHide(LyricTextMeshElement word) {
      LeanTween.value(word.gameObject, 0f, 1f, 0.2f)
        .setDelay(Random.Range(0, 0.2f))
        .setOnUpdate((float v) => {
          word.Alpha = Random.value < 0.5f ? 0 : 1;
        }).setOnComplete(() => {
          word.Alpha = 0f;
        });
    }

    /// <summary>
    /// All steps are per frame, not scaled by time: the camera moves 3 units back per frame.
    /// </summary>
    void Update() {
      var pos = _camera.transform.localPosition;
      pos.z -= 3;
      _camera.transform.localPosition = pos;

      var angle = _camera.transform.localEulerAngles;
      angle.z -= 0.02f * _rotateDirection;
      _camera.transform.localEulerAngles = angle;

      angle = _textBase.transform.localEulerAngles;
      // The text base rolls at 0.035° per frame against the camera's 0.02°, so the text slowly
      // turns relative to the view.
      angle.z -= 0.035f * _rotateDirection;
      _textBase.transform.localEulerAngles = angle;
    }

    /// <summary>
    /// After 0.5 s, t falls from 1 to 0 over 0.2 s and scales the mask down with it. The frame
    /// value is max(0, (t − 0.5) / 0.5): 1 at t = 1, 0.5 at t = 0.75, and 0 from t = 0.5 on. When
    /// the tween completes, the whole object is destroyed.
    /// </summary>
    public override void Cleanup() {
      LeanTween.value(gameObject, 1f, 0f, 0.2f)
        .setDelay(0.5f)
        .setEase(LeanTweenType.easeOutCubic)
        .setOnUpdate((float t) => {
          _mask.transform.localScale = Vector3.one * t;
          _frame.Draw(_viewportWidth, _viewportHeight, Mathf.Max(0f, (t - 0.5f) / 0.5f));
        }).setOnComplete(() => GameObject.Destroy(gameObject));
    }

    /// <summary>
    /// Frees the three materials Init created with `new Material`.
    /// </summary>
    void OnDestroy() {
      GameObject.Destroy(_particleMaterial);
      _particleMaterial = null;
      GameObject.Destroy(_maskMaterial);
      _maskMaterial = null;
      GameObject.Destroy(_bgMaterial);
      _bgMaterial = null;
    }
  }
}
