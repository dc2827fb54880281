/*
 * Shows three tilted gradient bars on the front layer that sweep across the screen in random,
 * repeating tweens while the wait motion is shown. The constructor creates each HpyMotionWaitShape
 * and calls its Start, which builds the bar hidden. StartAnimation calls Show on every bar,
 * EndAnimation calls Hide, and Update shifts each bar's container left. Each bar's tween chain
 * restarts itself on completion for as long as its _isShow flag stays true. Dispose releases the
 * bars before calling base.Dispose.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionWait: HpySubMotion
    {
        /// <summary>
        /// Set to null by Dispose, which is why Update and Dispose check for null first.
        /// </summary>
        private System.Collections.Generic.List<HpyMotionWaitShape> _shapes;
        public HpyMotionWait(Happy parent): base(parent)
        {
            _typp = HpyMotionType.WAIT;
            _shapes = new System.Collections.Generic.List<HpyMotionWaitShape>();

            for (var i = 0; i < 3; i++)
            {
                var shape = new HpyMotionWaitShape(i, _parent);
                shape.Start();
                _shapes.Add(shape);
            }
        }

        public override void StartAnimation(LyricSpeaker.Core.LyricEventArgs ev)
        {
            foreach (var shape in _shapes)
            {
                shape.Show();
            }
        }

        /// <summary>
        /// Bars vanish at once; a tween chain still running ends at its next completion instead of
        /// restarting, because _isShow is now false.
        /// </summary>
        public void EndAnimation()
        {
            foreach (var shape in _shapes)
            {
                shape.Hide();
            }
        }

        public override void Update()
        {
            if(_shapes != null)
                foreach (var shape in _shapes)
                {
                    shape.Update();
                }
        }

        public override void Dispose()
        {
            if(_shapes != null)
            {
                foreach (var shape in _shapes)
                {
                    shape.Dispose();
                }

                _shapes = null;
            }
            
            base.Dispose();
        }
    }

    class HpyMotionWaitShape
    {
        private HpyShapeBox _shape;
        private GameObject _frontContainer;
        private Happy _hpy;

        /// <summary>
        /// _scale is the bar's x-scale at the start of a cycle (0.1 to 0.75), and _speed is how far
        /// Update moves the container left per call (1 to 10 units); both are re-rolled every
        /// cycle.
        /// </summary>
        private float _scale = 1f;
        private float _speed = 1f;

        private bool _isShow;

        public HpyMotionWaitShape(int id, Happy hpy)
        {
            _hpy = hpy;
        }

        public void Dispose()
        {
            if(_shape != null)
            {
                _shape.Dispose();
                _shape = null;
            }

            if(_frontContainer != null)
            {
                GameObject.Destroy(_frontContainer);
                _frontContainer = null;
            }

            _hpy = null;
        }

        /// <summary>
        /// The layer has to be set before HpyShapeBox is built, because HpyShape copies its
        /// parent's layer when created. The bar is half a screen wide and two screens tall, dark at
        /// the top and grey 0.5 at the bottom.
        /// </summary>
        public void Start()
        {
            _frontContainer = new GameObject("WAIT_frontContainer");
            _frontContainer.transform.SetParent(_hpy.transform);
            _frontContainer.layer = _hpy.frontObjID;
            _frontContainer.AddComponent<HpyAutoDispose>();

            _shape = new HpyShapeBox(
                new Rect(0, 0, HpyUtil.ScreenSize().x * 0.5f, HpyUtil.ScreenSize().y * 2.0f), 
                _frontContainer, 
                HpyShapeColorType.GRD_TOP_BOTTOM, 
                HpyOrigin.CENTER, 
                1f, 
                0.5f);

            _frontContainer.SetActive(false);
        }

        public void Show()
        {
            _isShow = true;
            _frontContainer.SetActive(true);
            // Cancelling the old chain first keeps a repeated Show from running two loops on the
            // same bar.
            LeanTween.cancel(_shape.gameObject);
            _SetAnimation();
        }

        public void Hide()
        {
            _isShow = false;
            _frontContainer.SetActive(false);
        }

        /// <summary>
        /// Each cycle puts the container back at its local origin and re-rolls everything. With a
        /// 1920-wide screen and rolls of 0.3 and 0.5, tg1.x is 576, tg2.x is -960 and the bar
        /// starts at 2496. It eases to 576, then on to -960 while its x-scale falls from _scale to
        /// 0, and then loops or hides its container.
        /// </summary>
        private void _SetAnimation()
        {
            _frontContainer.transform.localPosition = Vector3.zero;

            var screenSize = HpyUtil.ScreenSize();
            var tg1 = new Vector3(screenSize.x * Random.Range(0f, 1f), 0, 0);
            var tg2 = new Vector3(-screenSize.x * Random.Range(0f, 1f), 0, 0);
            var strPos = new Vector3(tg1.x + screenSize.x, 0, 0);
            var time = Random.Range(0.75f, 2f);
            var delay = Random.Range(0f, 0.5f);

            _scale = Random.Range(0.1f, 0.75f);
            _speed = Random.Range(1f, 10f);

            // The bar stays inactive during the random delay so it is not seen waiting at the
            // start position; setOnStart turns it on.
            _shape.gameObject.SetActive(false);
            _shape.transform.rotation = Quaternion.Euler(0, 0, -25);
            _shape.transform.position = strPos;
            _shape.transform.localScale = new Vector3(_scale, 1f, 1f);

            LeanTween.moveX(_shape.gameObject, tg1.x, Mathf.Max(0, time))
                     .setEase(LeanTweenType.easeInOutExpo)
                     .setDelay(delay)
                     .setOnStart(() => { _shape.gameObject.SetActive(true); })
                     .setOnComplete(() =>
                     {
                        LeanTween.value(_shape.gameObject, new Vector2(tg1.x, _scale), new Vector2(tg2.x, 0f), Mathf.Max(0, time))
                                 .setEase(LeanTweenType.easeInOutExpo)
                                 .setOnUpdate((Vector2 value) =>
                                 {
                                    _shape.transform.position = new Vector3(value.x, 0, 0);
                                    _shape.transform.localScale = new Vector3(value.y, 1f, 1f);
                                 })
                                 .setOnComplete(() =>
                                 {
                                    if(_isShow)
                                        _SetAnimation();
                                    else
                                        _frontContainer.SetActive(false);
                                 });
                     });
        }

        /// <summary>
        /// Moves the container by a fixed amount per call, not scaled by elapsed time.
        /// </summary>
        public void Update()
        {
            _frontContainer.transform.localPosition = new Vector3(_frontContainer.transform.localPosition.x - _speed, 
                                                                  _frontContainer.transform.localPosition.y, 
                                                                  _frontContainer.transform.localPosition.z);
        }
    }

}
