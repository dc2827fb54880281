/*
 * Shows a short lyric line as one centred row scaled to the screen, brings its characters in one
 * at a time from alternately above and below, grows an underline from the left, and closes the
 * screen with four white bands near the line's end. StartAnimation sizes the container, then
 * passes the line time to the three builders; Update keeps enlarging the container and Dispose
 * cancels character tweens and releases shapes and the front layer.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    // 短い行: 1文字ずつ上下から大きく入ってきて、下線が伸び、最後に白い帯が画面を閉じる
    class HpyMotionC : HpySubMotion
    {
        private LyricTextMesh _text;
        private GameObject _frontContainer;
        private List<HpyShape> _shapes;
        private float _scale = 1f;

        public HpyMotionC(Happy parent) : base(parent)
        {
            _typp = HpyMotionType.C;
            _container = this._CreateContainer(HpyOrigin.CENTER);
            _shapes = new List<HpyShape>();
        }

        public override void StartAnimation(LyricEventArgs ev)
        {
            _ev = ev;
            _num++;
            _parent.IsBgBlack = false;

            Vector2 screenSize = HpyUtil.ScreenSize();

            // 1行のまま画面の中央に大きく置く
            _text = this.CreateText(ev, LyricTextMeshOrigin.TopLeft, 100f);
            Bounds bounds = _text.VisibleGlyphBounds;
            _text.transform.localPosition = new Vector3(-bounds.center.x, -bounds.center.y, 0f);

            // Fits within 85% of the screen width or 45% of its height: 1920x1080 with a 2000x200
            // line gives min(0.816, 2.43) = 0.816.
            _scale = Mathf.Min(screenSize.x * 0.85f / bounds.size.x, screenSize.y * 0.45f / bounds.size.y);
            // An empty line makes the ratios infinite or NaN, so the scale falls back to 1.
            if (float.IsInfinity(_scale) || float.IsNaN(_scale)) {
                _scale = 1f;
            }
            _container.transform.localScale = new Vector3(_scale, _scale, 1f);

            float lineTime = _parent.LineTime3();
            _SetCharaAnimation(lineTime);
            _CreateUnderline(bounds, lineTime);
            _CreateEndShape(lineTime);
        }

        private void _SetCharaAnimation(float lineTime)
        {
            // Counts characters across all words for the staggered timing.
            int total = 0;
            foreach (LyricTextMeshElement word in _text) {
                total += word.ChildCount;
            }

            HpyMotionTime time = new HpyMotionTime(Mathf.Min(lineTime * 0.4f, 1.5f), 0.5f, total);
            int k = 0;
            foreach (LyricTextMeshElement word in _text) {
                foreach (LyricTextMeshElement chara in word) {
                    Vector3 pos = chara.transform.localPosition;
                    // Even-numbered characters start above and tilted +30°, odd ones below and
                    // tilted -30°, counting across word boundaries.
                    float dir = (k % 2 == 0) ? 1f : -1f;

                    chara.transform.localPosition = new Vector3(pos.x, pos.y + chara.Height * 1.5f * dir, pos.z);
                    chara.transform.localEulerAngles = new Vector3(0f, 0f, 30f * dir);
                    // Hidden until its move starts after k * time.delay, so waiting characters
                    // don't show at their offset.
                    chara.Alpha = 0;

                    LeanTween.moveLocal(
                        chara.gameObject,
                        pos,
                        time.anm
                    ).setEase(LeanTweenType.easeOutExpo).setDelay(k * time.delay).setOnStart(() => {
                        chara.Alpha = 1;
                    });
                    LeanTween.rotateLocal(
                        chara.gameObject,
                        Vector3.zero,
                        time.anm
                    ).setEase(LeanTweenType.easeOutExpo).setDelay(k * time.delay);
                    k++;
                }
            }
        }

        // 文字の下に左から伸びる線
        private void _CreateUnderline(Bounds bounds, float lineTime)
        {
            HpyShapeBox line = new HpyShapeBox(
                new Rect(0, 0, bounds.size.x, bounds.size.y * 0.06f),
                _container,
                HpyShapeColorType.BLACK,
                HpyOrigin.LEFT,
                1f
            );
            // With a left-edge origin it sits at the text's left end, 15% of its height below its
            // bottom, so scaling x from 0 grows it rightwards.
            line.transform.localPosition = new Vector3(-bounds.size.x * 0.5f, -bounds.size.y * 0.5f - bounds.size.y * 0.15f, 0f);
            line.transform.localScale = new Vector3(0f, 1f, 1f);
            // Grows over half the line (at most 1.5 s) after a fifth of it (at most 0.5 s).
            LeanTween.scale(
                line.gameObject,
                Vector3.one,
                Mathf.Min(lineTime * 0.5f, 1.5f)
            ).setEase(LeanTweenType.easeInOutExpo).setDelay(Mathf.Min(lineTime * 0.2f, 0.5f));
            _shapes.Add(line);
        }

        // 行の終わりに白い帯が左右から入って閉じる
        private void _CreateEndShape(float lineTime)
        {
            _frontContainer = _CreateGameObject(_parent.frontObjID);

            Vector2 screenSize = HpyUtil.ScreenSize();
            int num = 4;
            // Two bands per row, so each row is half the screen high.
            float height = screenSize.y / (num / 2);
            float delay = lineTime * 0.85f;
            HpyMotionTime time = new HpyMotionTime(Mathf.Min(lineTime * 0.15f, 0.5f), 0.5f, num);

            for (int i = 0; i < num; i++) {
                HpyShapeBox box = new HpyShapeBox(
                    new Rect(0, 0, screenSize.x * 1.2f, height),
                    _frontContainer,
                    HpyShapeColorType.WHITE,
                    HpyOrigin.CENTER,
                    i % 2 == 0 ? 0.4f : 1f
                );
                // Even bands start 1.2 screen widths left, odd ones right; i / 2 picks the row, so
                // on a 1080-high screen bands 0 and 1 sit at y = 270 and bands 2 and 3 at y =
                // -270.
                box.transform.localPosition = new Vector3(
                    i % 2 == 0 ? -screenSize.x * 1.2f : screenSize.x * 1.2f,
                    screenSize.y * 0.5f - height * Mathf.FloorToInt(i / 2) - height * 0.5f,
                    0f
                );
                // All slide to x = 0 from 85% of the line, each i * time.delay later.
                LeanTween.moveLocalX(box.gameObject, 0f, time.anm)
                    .setEase(LeanTweenType.easeOutExpo)
                    .setDelay(delay + i * time.delay);
                _shapes.Add(box);
            }
        }

        public override void Update()
        {
            if (_container == null) {
                return;
            }
            // ゆっくり寄っていく
            _scale += _scale * 0.03f * Time.deltaTime;
            _container.transform.localScale = new Vector3(_scale, _scale, 1f);
        }

        public override void Dispose()
        {
            if (_shapes != null) {
                foreach (HpyShape x in _shapes) {
                    x.Dispose();
                }
                _shapes = null;
            }

            if (_text != null) {
                foreach (LyricTextMeshElement word in _text) {
                    // Tweens run on characters, not words, so each character is cancelled.
                    foreach (LyricTextMeshElement chara in word) {
                        LeanTween.cancel(chara.gameObject);
                    }
                }
                _text = null;
            }

            if (_frontContainer != null) {
                GameObject.Destroy(_frontContainer);
                _frontContainer = null;
            }

            base.Dispose();
        }
    }
}
