/*
 * Draws a thin bar on a UI canvas and animates it in a loop. The bar grows from zero to full width
 * over one second; after 0.8 s its alpha fades from 1 to 0 over 1.2 s, and when the fade completes
 * the cycle restarts. Stop makes the current fade end quickly, after which the object destroys
 * itself. Setting Width resizes the rect and flags a redraw, which Update performs once by
 * rebuilding the rectangle mesh.
 */
using UnityEngine;
using UnityEngine.UI;

using LyricSpeaker.UI.Components;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;

namespace LyricSpeaker.UI.Element
{
    class Underline : MonoBehaviour
    {
        private float _width = 100;
        private bool _needsRedraw;

        private RectTransform _transform;
        private ShapeMeshBuilder _shape;
        private Material _material;
        private CanvasRenderer _renderer;
        private bool _stop;

        public float Y
        {
            get { return _transform.anchoredPosition.y; }
            // Setting Y also pins the x offset to 0.
            set { _transform.anchoredPosition = new Vector2(0, value); }
        }

        public float Width
        {
            get { return _width; }
            set
            {
                if (!_width.Equals(value))
                {
                    _width = value;
                    _needsRedraw = true;
                    var offsetMax = _transform.offsetMax;
                    offsetMax.x = _width;
                    _transform.offsetMax = offsetMax;
                }
            }
        }

        private float Alpha
        {
            get { return _material.GetColor("_Color").a; }
            // Only alpha varies; the colour channels stay white.
            set { _material.SetColor("_Color", new Color(1, 1, 1, value)); }
        }

        private LTDescr _alphaTween;

        private void Awake()
        {
            _transform = gameObject.AddComponent<RectTransform>();
            _transform.anchorMin = new Vector2(0, 1);
            _transform.anchorMax = new Vector2(0, 1);
            _transform.pivot = new Vector2(0, 1);
            // Top-left anchors and pivot with these offsets give a bar 3 units tall hanging below
            // the anchor. Its width stays 1 until Width changes it.
            _transform.offsetMin = new Vector2(0, -3);
            _transform.offsetMax = new Vector2(1, 0);

            _shape = new ShapeMeshBuilder(null);
            _material = new Material(Shader.Find("Lyric Speaker/Invert"));
            _renderer = gameObject.AddComponent<CanvasRenderer>();
            _renderer.materialCount = 1;
            _renderer.SetMaterial(_material, null);
            _transform.localScale = new Vector3(0, 1, 1);
        }

        private void Start()
        {
            Animate();
        }

        private void Animate()
        {
            // Each cycle restarts from zero width, so one cycle lasts 2 s: the growth ends at 1 s
            // and the fade at 2 s.
            transform.localScale = new Vector3(0, 1, 1);
            LeanTween.scaleX(gameObject, 1, 1).setEase(LeanTweenType.easeInOutExpo);
            Alpha = 1;
            _alphaTween = LeanTween.value(gameObject, 1, 0, 1.2f)
                .setDelay(0.8f)
                .setEase(LeanTweenType.easeInQuad)
                .setOnUpdate(value => { Alpha = value; })
                .setOnComplete(() =>
                {
                    // Whether the loop continues is decided only when the fade ends, so Stop takes
                    // effect at that point.
                    if (_stop)
                        Destroy(gameObject);
                    else
                        Animate();
                });
        }

        public void Stop()
        {
            _stop = true;
            _alphaTween.setDelay(0); // Remove Delay
            _alphaTween.setTime(0.5f); // Fast Forward
        }

        private void Update()
        {
            if (_needsRedraw)
            {
                _needsRedraw = false;
                Draw();
            }
        }

        private void Draw()
        {
            _shape.Filled = true;
            // Uses the same 3-unit height and downward offset as the rect set in Awake.
            _shape.Rectangle(0, -3, _width, 3);
            _shape.Update();
            _renderer.SetMesh(_shape.Mesh);
        }

        private void OnDestroy()
        {
            Destroy(_shape.Mesh);
            _shape = null;
            Destroy(_material);
            _material = null;
        }
    }
}
