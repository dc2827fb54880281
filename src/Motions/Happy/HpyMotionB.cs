/*
 * Lays out one lyric line as a few centred rows of words, scales the container to fit the screen
 * and gives each word its own tweens: a white parallelogram shrinks off it, the word slides in
 * from the left, a slanted gradient bar sweeps across it, and near the line's end it drops and
 * fades. Timings come from the parent's LineTime3. Update keeps enlarging the container, and
 * Dispose releases shapes, word tweens and the front layer before the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    // 単語ごとに白い平行四辺形のマスクが縮んで、単語が横からすべり込む
    class HpyMotionB : HpySubMotion
    {
        private LyricTextMesh _text;
        private GameObject _frontContainer;
        private List<HpyShape> _shapes;
        private float _scale = 1f;

        public HpyMotionB(Happy parent) : base(parent)
        {
            _typp = HpyMotionType.B;
            _container = this._CreateContainer(HpyOrigin.CENTER);
            _shapes = new List<HpyShape>();
        }

        public override void StartAnimation(LyricEventArgs ev)
        {
            _ev = ev;
            _num++;
            _parent.IsBgBlack = false;

            Vector2 screenSize = HpyUtil.ScreenSize();

            // 単語を数段に組んで、画面の中央に置く
            _text = this.CreateText(ev, LyricTextMeshOrigin.TopLeft, 100f);
            Layout.PackIntoRect(_text, 3f, HorizontalAlign.Center);
            Bounds bounds = _text.VisibleGlyphBounds;
            _text.transform.localPosition = new Vector3(-bounds.center.x, -bounds.center.y, 0f);

            // Fits the block into 80% of the screen width or 60% of its height, whichever is
            // tighter: 1920x1080 with a 1200x300 block gives min(1.28, 2.16) = 1.28.
            _scale = Mathf.Min(screenSize.x * 0.8f / bounds.size.x, screenSize.y * 0.6f / bounds.size.y);
            // An empty block makes the ratios infinite or NaN, so the scale falls back to 1.
            if (float.IsInfinity(_scale) || float.IsNaN(_scale)) {
                _scale = 1f;
            }
            _container.transform.localScale = new Vector3(_scale, _scale, 1f);

            _frontContainer = _CreateGameObject(_parent.frontObjID);

            float lineTime = _parent.LineTime3();
            int total = _text.ChildCount;
            HpyMotionTime time = new HpyMotionTime(Mathf.Min(lineTime * 0.5f, 2.0f), 0.5f, total);
            // Each word's reveal lasts between 0.2 and 0.6 seconds.
            float anmTime = Mathf.Max(Mathf.Min(time.anm, 0.6f), 0.2f);
            float endDelay = lineTime * 0.85f;

            int i = 0;
            foreach (LyricTextMeshElement word in _text) {
                // 単語の時間が取れない歌詞 (行同期) は順番にずらす
                float delay = word.Element != null ? word.Element.Start - ev.Element.Start : 0f;
                // A word starting with the line, or without timing, yields 0 and is staggered by
                // its index instead.
                if (delay <= 0f) {
                    delay = i * time.delay;
                }
                // Caps the entry delay at 60% of the line (2.4 s for a 4 s line), so every word
                // enters before the exit at 85%.
                delay = Mathf.Min(delay, lineTime * 0.6f);

                _SetWordAnimation(word, i, delay, anmTime, endDelay);
                i++;
            }
        }

        private void _SetWordAnimation(LyricTextMeshElement word, int id, float delay, float anmTime, float endDelay)
        {
            Bounds b = word.VisibleGlyphBounds;
            Vector3 pos = word.transform.localPosition;
            Vector3 center = _text.transform.localPosition + pos + b.center;

            // 単語を隠すマスク (右端を基準に縮む)
            HpyParallelogram mask = new HpyParallelogram(
                new Rect(0, 0, b.size.x * 1.3f, b.size.y * 1.4f),
                65f,
                _container,
                HpyShapeColorType.WHITE,
                HpyOrigin.RIGHT,
                1f
            );
            // The mask is 1.3 word widths wide; with its right-side origin 0.65 widths right of
            // the centre it covers the word evenly, then its x scale collapses toward that edge.
            mask.transform.localPosition = new Vector3(center.x + b.size.x * 0.65f, center.y, -10f);
            LeanTween.scale(
                mask.gameObject,
                new Vector3(0f, 1f, 1f),
                anmTime
            ).setEase(LeanTweenType.easeInOutExpo).setDelay(delay);
            _shapes.Add(mask);

            // 単語は少し左から入ってくる
            LeanTween.moveLocalX(
                word.gameObject,
                pos.x,
                anmTime * 1.5f
            ).setEase(LeanTweenType.easeOutExpo).setDelay(delay);
            // The offset is set before the delay runs out, so the word slides in from half its
            // height to the left.
            word.transform.localPosition = new Vector3(pos.x - b.size.y * 0.5f, pos.y, pos.z);

            // マスクが抜けるときに前を通る線
            Vector3 left = _container.transform.TransformPoint(new Vector3(center.x - b.size.x * 0.5f, center.y, 0f));
            Vector3 right = _container.transform.TransformPoint(new Vector3(center.x + b.size.x * 0.5f, center.y, 0f));
            HpyShapeBox bar = new HpyShapeBox(
                new Rect(0, 0, b.size.y * _scale * 0.2f, HpyUtil.ScreenSize().y * 2f),
                _frontContainer,
                HpyShapeColorType.GRD_TOP_BOTTOM,
                HpyOrigin.CENTER,
                1f,
                0.5f
            );
            bar.transform.rotation = Quaternion.Euler(0f, 0f, -25f);
            bar.transform.position = new Vector3(left.x, 0f, 0f);
            // The bar shows only while its tween sweeps it from the word's left edge to its right.
            bar.gameObject.SetActive(false);
            LeanTween.moveX(
                bar.gameObject,
                right.x,
                anmTime
            ).setEase(LeanTweenType.easeInOutExpo).setDelay(delay).setOnStart(() => {
                bar.gameObject.SetActive(true);
            }).setOnComplete(() => {
                bar.gameObject.SetActive(false);
            });
            _shapes.Add(bar);

            // 行の終わりに単語が下へ抜けて消える
            float outTime = Mathf.Max(_parent.LineTime3() - endDelay, 0.2f);
            LeanTween.moveLocalY(
                word.gameObject,
                pos.y - b.size.y * 0.5f,
                outTime
            ).setEase(LeanTweenType.easeInOutExpo).setDelay(endDelay + id * 0.03f);
            LeanTween.value(word.gameObject, 1f, 0f, outTime)
                .setEase(LeanTweenType.easeInOutExpo)
                .setDelay(endDelay + id * 0.03f)
                .setOnUpdate((float v) => {
                    word.Alpha = v;
                });
        }

        public override void Update()
        {
            if (_container == null) {
                return;
            }
            // ゆっくり寄っていく
            _scale += _scale * 0.02f * Time.deltaTime;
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
                    LeanTween.cancel(word.gameObject);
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
