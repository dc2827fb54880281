/*
 * Shows a two-part line as two rows of separate characters, built on the first two word starts;
 * later words are ignored. The first row sits in the upper left, drifting down, and the second in
 * the lower right, drifting up. Each character enters through an HpyMotionACharacter placed with a
 * HpyPositionTable. After the second row, HpyShapeBox covers slide over both rows and the whole
 * container recedes along Z by the camera's far clip distance. Dispose tears down covers,
 * characters and row containers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using RSG;
using MoonSharp.Interpreter;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionA : HpySubMotion
    {
        private List<SDFTextMesh> _listA;
        private List<SDFTextMesh> _listB;
        private Rect _sizeA;
        private Rect _sizeB;
        private GameObject _lineContainerA;
        private GameObject _lineContainerB;
        private HpyPositionTable _table;
        private List<HpyMotionACharacter> _charas;
        private List<HpyShapeBox> _shapes;

        public HpyMotionA(Happy parent) : base(parent)
        {
            _typp = HpyMotionType.A;
            // All rows, covers and tweens hang under this centre-origin container.
            _container = this._CreateContainer(HpyOrigin.CENTER);
            _charas = new List<HpyMotionACharacter>();
            _shapes = new List<HpyShapeBox>();
            _listA = new List<SDFTextMesh>();
            _listB = new List<SDFTextMesh>();
        }

        /// <summary>
        /// Nothing is drawn yet; it only stores the event and clears the parent's black-background
        /// flag. Rows appear on word starts.
        /// </summary>
        public override void StartAnimation(LyricEventArgs ev)
        {
            _ev = ev;
            _parent.IsBgBlack = false;
        }

        public override void OnWordStart(LyricEventArgs ev)
        {
            // Word starts that arrive before StartAnimation has stored an event are ignored.
            if (_ev == null) {
                return;
            }
            _StartAnimation2(ev);
        }

        private void _StartAnimation2(LyricEventArgs ev)
        {
            // _num counts the rows built; it is also what Happy._GetMotion reads to keep this
            // motion through the second word.
            if (_num >= 2) {
                return;
            }
            _num++;

            float minLineWidth = HpyUtil.ScreenSize().x * 0.4f;
            // This full-word mesh is used only to measure width and height and take its text; it
            // is destroyed once the per-character meshes exist.
            SDFTextMesh targetText = HpyUtil.SDFTextFromWidth(ev.Element.Data, _parent.atlas, minLineWidth, _container, _parent.tracking);
            Vector2 parentPos = new Vector2(HpyUtil.ScreenSize().x * 0.05f, HpyUtil.ScreenSize().y * 0.1f);
            List<SDFTextMesh> charList;
            Vector2 offsetPos = new Vector2(0f, HpyUtil.ScreenSize().y * 0.1f);
            // Drift lasts twice LineTime: with the next line starting 3 s later, the rows move for
            // 6 s.
            float totalTime = _parent.LineTime() * 2f;

            if (_num == 1) {
                _sizeA.width = targetText.MaxWidth;
                _sizeA.height = targetText.Bounds.size.y;
                // A new table is built for each row from 1.5 × that row's height; first-row
                // characters keep the earlier table.
                _table = new HpyPositionTable(_sizeA.height * 1.5f);

                // 行をページ内の適切な位置へセット
                _lineContainerA = _CreateGameObject(_container.layer, _container);
                // Centres the row on 25 % of screen width. On 1920×1080 with width 600 and height
                // 80: x = 480 − 300 = 180, y = 540 − 80 − 108 = 352.
                _lineContainerA.transform.localPosition = new Vector3(
                    HpyUtil.ScreenSize().x * 0.25f - _sizeA.width * 0.5f,
                    HpyUtil.ScreenSize().y * 0.5f - _sizeA.height - parentPos.y,
                    0f
                );

                _CreateChara(targetText.Text, targetText.Size, _lineContainerA, _listA);
                charList = _listA;
                LeanTween.moveLocal(
                    _lineContainerA,
                    new Vector3(
                        _lineContainerA.transform.localPosition.x,
                        _lineContainerA.transform.localPosition.y - offsetPos.y,
                        _lineContainerA.transform.localPosition.z
                    ),
                    totalTime
                );
            } else {
                _sizeB.width = targetText.MaxWidth;
                _sizeB.height = targetText.Bounds.size.y;
                _table = new HpyPositionTable(_sizeB.height * 1.5f);

                // 行をページ内の適切な位置へセット
                _lineContainerB = _CreateGameObject(_container.layer, _container);
                targetText.transform.SetParent(_lineContainerB.transform);
                // Mirror of the first row: on 1920×1080 with width 600, x = −480 − 300 = −780 and
                // y = −540 + 108 = −432.
                _lineContainerB.transform.localPosition = new Vector3(
                    -HpyUtil.ScreenSize().x * 0.25f - _sizeB.width * 0.5f,
                    -HpyUtil.ScreenSize().y * 0.5f + parentPos.y,
                    0f
                );

                _CreateChara(targetText.Text, targetText.Size, _lineContainerB, _listB);
                charList = _listB;
                LeanTween.moveLocal(
                    _lineContainerB,
                    new Vector3(
                        _lineContainerB.transform.localPosition.x,
                        _lineContainerB.transform.localPosition.y + offsetPos.y,
                        _lineContainerB.transform.localPosition.z
                    ),
                    totalTime
                );
            }

            GameObject.Destroy(targetText.gameObject);

            int num = 0;
            int len = charList.Count;
            // idx[num] becomes each character's id, which sets its entrance delay, so characters
            // enter in idx order rather than reading order.
            int[] idx = HpyUtil.RandomIDList(len);
            foreach (SDFTextMesh x in charList) {
                int type = idx[num];
                HpyMotionDir dir = (HpyUtil.Hit(3)) ? HpyMotionDir.BOTTOM : HpyMotionDir.TOP;
                // (_num − 1) gives the row index, 0 or 1.
                var m = new HpyMotionACharacter(type, len, (_num - 1), x, dir, this._parent, this, _table);
                m.Start();
                num++;
                _charas.Add(m);
            }

            if (_num == 2) {
                _CreateShape();
                // Pushes the container back by farClipPlane after one WordTime, taking
                // NextLineTime but at most 2 s: a gap of 0.8 s gives 0.8 s, and one of 5 s gives 2
                // s.
                LeanTween.moveLocalZ(
                    _container,
                    _container.transform.localPosition.z - _parent.Camera.farClipPlane,
                    Mathf.Min(_parent.NextLineTime(), 2f)
                ).setEase(LeanTweenType.easeInOutExpo).setDelay(_parent.WordTime() * 1f);
            }
        }

        /// <summary>
        /// Lays one mesh per character left to right, advancing by glyph width plus tracking / 1000
        /// × size: tracking 160 at size 50 adds 8 units per gap.
        /// </summary>
        private void _CreateChara(string text, float size, GameObject parent, List<SDFTextMesh> list)
        {
            var pos = new Vector3();
            int len = text.Length;
            for (int x = 0; x < len; x++)
            {
                var t = HpyUtil.SDFText(text.Substring(x, 1), _parent.atlas, size, parent, _parent.tracking);
                t.transform.localPosition = pos;
                pos.x += t.MaxWidth + _parent.tracking / 1000f * t.Size;
                list.Add(t);
            }
        }

        /// <summary>
        /// Each cover is as wide as its row and one screen high, starts one screen height further
        /// out and slides into place after half a WordTime, over 0.3 of a WordTime.
        /// </summary>
        private void _CreateShape()
        {
            float animationTime = this._parent.WordTime() * 0.3f;
            float delayTime = this._parent.WordTime() * 0.5f;
            float marginRate = 1.5f;
            float margin = HpyUtil.ScreenSize().y * 0.05f;

            // テキストを隠すシェイプ
            HpyShapeBox a = new HpyShapeBox(
                new Rect(0, 0, this._sizeA.width, HpyUtil.ScreenSize().y),
                this._lineContainerA,
                HpyShapeColorType.GRD_TOP_BOTTOM,
                HpyOrigin.CENTER,
                1f,
                marginRate
            );

            // Final spot for the first row's cover: below the row by half its height plus a margin
            // of 5 % of screen height.
            Vector3 pos = new Vector3(
                a.width * 0.5f,
                (-a.height * 0.5f) - margin,
                0f
            );

            LeanTween.moveLocal(
                a.gameObject,
                pos,
                animationTime
            ).setEase(LeanTweenType.easeInOutExpo).setDelay(delayTime);

            a.transform.localPosition = new Vector3(pos.x, pos.y - HpyUtil.ScreenSize().y, 0f);
            _shapes.Add(a);

            HpyShapeBox b = new HpyShapeBox(
                new Rect(0, 0, this._sizeB.width, HpyUtil.ScreenSize().y),
                this._lineContainerB,
                HpyShapeColorType.GRD_BOTTOM_TOP,
                HpyOrigin.CENTER,
                1f,
                marginRate
            );

            // Final spot for the second row's cover: above the row by half its height plus the row
            // height plus the margin.
            Vector3 pos2 = new Vector3(
                b.width * 0.5f,
                b.height * 0.5f + this._sizeB.height + margin,
                0f
            );

            LeanTween.moveLocal(
                b.gameObject,
                pos2,
                animationTime
            ).setEase(LeanTweenType.easeInOutExpo).setDelay(delayTime);

            b.transform.localPosition = new Vector3(pos2.x, pos2.y + HpyUtil.ScreenSize().y, 0f);
            _shapes.Add(b);
        }

        /// <summary>
        /// Covers and characters are disposed before the row containers are destroyed; the
        /// character meshes are children of those containers.
        /// </summary>
        public override void Dispose()
        {
            if (_shapes != null) {
                foreach (HpyShapeBox x in _shapes) {
                    x.Dispose();
                }
                _shapes = null;
            }

            if (_charas != null) {
                foreach (HpyMotionACharacter x in _charas) {
                    x.Dispose();
                }
                _charas = null;
            }

            if (_lineContainerA != null) {
                GameObject.Destroy(_lineContainerA);
                _lineContainerA = null;
            }
            if (_lineContainerB != null) {
                GameObject.Destroy(_lineContainerB);
                _lineContainerB = null;
            }
            _listA = null;
            _listB = null;

            base.Dispose();
        }
    }
}
