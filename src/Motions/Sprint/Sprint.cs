/*
 * Shows lyrics phrase by phrase in 3D. Each line becomes white glyphs placed above or below the
 * previous phrase. A camera rig and a box-shaped modifier region, used by NoiseMesh, follow each
 * phrase. Build, called from a subclass Init, merges close lines, loads the font atlas
 * asynchronously, and creates the modifier, a mirror camera that renders MIRROR_LAYER into a
 * texture, the noise mesh and the camera rig. Update drives the Sequencer, which calls OnLineStart
 * and OnLineEnd, only once the atlas exists. Each frame Update places the camera by blending two
 * reference objects by _motionBlendValue, and OnLineStart swaps them whenever a blend ends.
 */
using System;
using System.Collections.Generic;
using Stateless;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Rendering;
using LyricSpeaker.Graphics;
using RSG;
using System.Linq;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Sprint {
    /// <summary>
    /// 単語ごとに画面が切り替わるモード
    /// </summary>
    public class Sprint : LyricLayer {

		/// <summary>
		/// Placements are accepted only if both corners fall within ±10 on each axis.
		/// </summary>
		public static readonly Bounds WORLD_BOUNDS = new Bounds(Vector3.zero, Vector3.one * 20);
		/// <summary>
		/// A checker returns true and writes the candidate box into position when a box of the
		/// given size, kept marginY from _lastBounds, fits in WORLD_BOUNDS.
		/// </summary>
		private delegate bool Checker(Vector3 size, float marginY, ref Bounds position);

        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private LyricTextMesh _lastLine;
        /// <summary>
        /// _lastLine and _lastBounds (world space) describe the newest shown phrase; the checkers
        /// place the next phrase relative to _lastBounds.
        /// </summary>
        private Bounds _lastBounds;
        private GameObject _focus;
        /// <summary>
        /// A blend from 0 to 1 between _previousCameraReference and _nextCameraReference, read by
        /// Update.
        /// </summary>
        private float _motionBlendValue;
        private GameObject _nextCameraReference;
        private GameObject _previousCameraReference;
        private AnimationCurve _cameraMotionCurve;
        private NoiseMesh _mesh;
        private BoxCollider _modifier;
        private RenderTexture _mirrorTexture;
        private Camera _mirrorCamera;
        private static readonly int MIRROR_LAYER = 25;
        /// <summary>
        /// Weight of the NoisedPosition jitter. The exact value 1 makes OnLineStart fade it to 0,
        /// and OnLineEnd fades it back to 1 after the last line or a long gap.
        /// </summary>
        private float _cameraMotionNoise = 1;

		public override void Init(LyricData data) {
            // LightSide か DarkSide どちらかでインスタンス化してください
            throw new UnityException("Do not use Sprint class directly. Use SprintDarkside or SprintLightside class instead.");
		}

        /// <summary>
        /// Must run before Update can do anything; inverted goes straight to NoiseMesh.Inverted.
        /// </summary>
        protected void Build(LyricData data, bool inverted) {

            _data = data;

            _data.CombineLines((prev, next) => {
                // A line merges into the previous one when IsLowerOrConjunctions holds or the
                // starts are under 1.5 s apart; e.g. starts 10.0 and 11.2 merge, 10.0 and 11.6 do
                // not.
                return LyricData.IsLowerOrConjunctions(prev, next) || (next.Start - prev.Start) < 1.5f;
            }, true);
            _data.ToUpper();

            _sequencer = new Sequencer(data);
            // OnLineStart adds this Offset of 1 to CurrentTime when it measures how much of a line
            // is left.
            _sequencer.Offset = 1;
            
            _sequencer.LineStart += OnLineStart;
			_sequencer.LineEnd += OnLineEnd;

            SDFFontLoader.Load(new[] {
                new CompositeFontOption() { CharType = CharType.Alphabet, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B},
                new CompositeFontOption() { CharType = CharType.Number, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B},
                new CompositeFontOption() { CharType = CharType.Default, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB},
            },
			_data.AllText)
            .Then(atlas => {
                // Until this promise resolves, Update returns early, so no line events fire and no
                // glyphs are built without a font.
                _atlas = atlas;
            });

            // 矩形のエフェクティブエリア
            var modifierGameObject = NewGameObject("Modifier");
            _modifier = modifierGameObject.AddComponent<BoxCollider>();
            _modifier.center = Vector3.zero;
            _modifier.size = Vector3.one;
            // A unit box scaled to 8×3×10; OnLineStart later tweens its position and scale to
            // follow each phrase.
            _modifier.transform.localScale = new Vector3(8, 3, 10);

            // 変調用にテクスチャをあらかじめ作っておく
            const int TEX_WIDTH = 1650;
            const int TEX_HEIGHT = 1080;
            _mirrorTexture = new RenderTexture(TEX_WIDTH, TEX_HEIGHT, 24, RenderTextureFormat.ARGB32);
            _mirrorTexture.wrapMode = TextureWrapMode.Repeat;
            _mirrorTexture.filterMode = FilterMode.Bilinear;

            // 変調切り抜き＝カメラで対象を反射して撮って、それを変調したいところに貼り付けて表示する
            var mirrorCameraGameObject = NewGameObject("MirrorCamera");
            _mirrorCamera = mirrorCameraGameObject.AddComponent<Camera>();
            _mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
            _mirrorCamera.backgroundColor = Color.black;
            // Only objects on layer 25 are rendered, and OnLineStart puts every phrase's glyphs
            // there.
            _mirrorCamera.cullingMask = 1 << MIRROR_LAYER;
            _mirrorCamera.fieldOfView = 25;
            _mirrorCamera.nearClipPlane = 0.1f;
            _mirrorCamera.farClipPlane = 50;
            // A lower depth renders before the main camera, so _mirrorTexture is filled before the
            // main camera draws that frame.
            _mirrorCamera.depth = _camera.depth - 1;
            _mirrorCamera.targetTexture = _mirrorTexture;
            _mirrorCamera.transform.localPosition = new Vector3(0, 0, 13);
            // Placed at z 13 and turned 180°, it looks back toward the origin along -z.
            _mirrorCamera.transform.localEulerAngles = new Vector3(0, 180, 0);

            // 変調用メッシュ。変調する場所に乗せる is Inverted に指定してるのは背景反射用ビーム的なやつを切り抜くかどうか
            var meshGameObject = NewGameObject("Mesh");
            _mesh = meshGameObject.AddComponent<NoiseMesh>();
            _mesh.Modifier = _modifier;
            _mesh.MirrorCamera = _mirrorCamera;
            _mesh.MirrorTexture = _mirrorTexture;
            _mesh.Inverted = inverted;
            
            // 拍間隔計算
            if (_data.Beats != null) {
                var lastTime = 0f;
                var count = 0;
                var intervals = 0f;
                for (int i = 0, l = Mathf.Min(50, _data.Beats.Length); i < l; i++) {
                    var beat = _data.Beats[i];
                    if (i > 0) {
                        intervals += beat.Time - lastTime;
                        count++;
                    }
                    lastTime = beat.Time;
                }
                // Averages the gaps between the first 50 beats at most; e.g. beats at 0, 0.5 and
                // 1.0 give 0.5 s, which doubles to 1.0 and then 2.0.
                var average = intervals / count;

                while (average < 1.5f) {
                    average *= 2;
                }
                _mesh._waveIntervalSecs = average;
            }

            // カメラの基準座標は new GameObject で作成しないといけない。何でかは知らないが
            _focus = NewGameObject("Focus");
            _focus.transform.localEulerAngles = new Vector3(-20, 30, -20);
            _camera.transform.SetParent(_focus.transform, false);
            _camera.fieldOfView = 25;
            _camera.nearClipPlane = 1;
            _camera.farClipPlane = 30;
            // 以下はHFOV 60度になるようにFOVを調整してFOV25度としている分を補正する値
            var correct = 4.0f / (Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad)) / 2;
            _camera.transform.localPosition = new Vector3(0, 0, -correct);
            
            // 前後のカメラ参照ポイントのワーク
            _motionBlendValue = 0;
            _nextCameraReference = NewGameObject("CameraRefA");
            _previousCameraReference = NewGameObject("CameraRefB");
            // Both references start at the camera offset with one shared random tilt, so the first
            // blend does not jump.
            _nextCameraReference.transform.position = _previousCameraReference.transform.position = _camera.transform.localPosition;
            _nextCameraReference.transform.rotation = _previousCameraReference.transform.rotation = Quaternion.Euler(
                UnityEngine.Random.Range(-10f, 10f),
                UnityEngine.Random.Range(-10f, 10f),
                UnityEngine.Random.Range(-10f, 10f));
            // A custom ease from (0,0) to (1,1) with steep middle keys, used for the camera blend.
            _cameraMotionCurve = new AnimationCurve();
            _cameraMotionCurve.AddKey(new Keyframe(0, 0));
            _cameraMotionCurve.AddKey(new Keyframe(0.2746f, 0.3459f, 3.8392f, 3.8392f));
            _cameraMotionCurve.AddKey(new Keyframe(0.5151f, 0.8376f, 0.9566f, 0.9566f));
            _cameraMotionCurve.AddKey(new Keyframe(1, 1));
            // 0 サイズ矩形
            _lastBounds.size = Vector3.zero;
            // With zero size at y 10, the upper checkers start at y 11, outside WORLD_BOUNDS, so
            // only the lower checkers can place the first phrase.
            _lastBounds.center = new Vector3(0, 10, 0);        // ちょっと上に持っていく
        }

        void OnLineStart(object sender, LyricEventArgs ev) {

            // ブレスっぽい文節は表示まわりの制御をせず弾く
            var restDuration = ev.Element.Duration - (_sequencer.CurrentTime + _sequencer.Offset - ev.Element.Start);
            if (restDuration / ev.Element.Duration < 0.5f) {
                return;
            }

            _mesh.EnableModifier();
            // 最初の１発はカメラ揺らさない
            if (_cameraMotionNoise.Equals(1)) {
                // Fades the jitter out over 1 s, so Update's camera stops shaking while phrases
                // are shown.
                LeanTween
                    .value(gameObject, 1, 0, 1)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setOnUpdate(v => _cameraMotionNoise = v);
            }
            
            // 一手前のグリフを差し替え
            var prevLine = _lastLine;
            var prevBounds = _lastBounds;
            if (prevLine != null) {
                LeanTween.delayedCall(gameObject, 1.5f, () => {
                    HideLine(prevLine, (prevBounds.center - _lastBounds.center).normalized * 2);
                });
            }
            
            // この文節で使用する文節→グリフ作成
            var line = LyricTextMesh.Create(ev.Element, _atlas, 0.5f, LyricTextMeshOrigin.Bottom);
            // MIRROR_LAYER makes the mirror camera render these glyphs.
            line.gameObject.layer = MIRROR_LAYER;
            RandomBoxLayout.Layout(line, 5f);
            line.transform.SetParent(transform, false);
            foreach (var word in line) {
                word.Color = Color.white;
                foreach (var ch in word) {
                    ch.Color = Color.white;
                }
            }
            _lastLine = line;

            // 配置
            var ele = ev.Element;
            // Missing neighbours count as a 1 s gap before and 5 s after. The first phrase is
            // never combined, and the last gets the longer modifier phase.
            var prevInterval = ele.Previous != null ? ele.Start - ele.Previous.End : 1;
            var nextInterval = ele.Next != null ? ele.Next.Start - ele.End : 5;

            var combinePrevious = prevInterval < 0.5f;
			line.transform.localPosition = FindNextPosition(line, combinePrevious);

            // 各文字のモーション
            var dir = line.transform.localPosition;
            // Each word starts 4 units further toward the origin in XY than its final spot and
            // slides out to it.
            dir.z = 0;
            dir.Normalize();
            dir *= -4;
            
            // e.g. 1.2 s over 4 words gives 0.3, capped to 0.15, so the word with Index 2 starts
            // at 2 * 0.15 + 0.6 = 0.9 s.
            var staggerDelay = Mathf.Min(0.15f, line.Element.Duration / line.Element.Children.Length);
            foreach (var word in line) {
                var pos = word.transform.localPosition;
                word.transform.localPosition = pos + dir;
                LeanTween.moveLocal(word.gameObject, pos, 0.4f).setEase(LeanTweenType.easeOutCubic).setDelay(word.Element.Index * staggerDelay + 0.6f);
                var scale = word.transform.localScale;
                word.transform.localScale = Vector3.zero;
                LeanTween.scale(word.gameObject, scale, 0.25f).setEase(LeanTweenType.easeOutCubic).setDelay(word.Element.Index * staggerDelay + 0.6f);
            }

            // 矩形位置決め時の参考用に文節の raw なバウンダリを求めておく
            {
                var lineTransform = line.transform;
                var p0 = lineTransform.TransformPoint(line.GlyphBounds.min);
                var p1 = lineTransform.TransformPoint(line.GlyphBounds.max);
                // World-space corners, the same space the checkers test against WORLD_BOUNDS.
                _lastBounds.SetMinMax(p0, p1);
            }

            // 速めに目的矩形座標に移動するためのフェーズと、もうしばらくしたら下方に矩形を降ろすフェーズへ
            // ひとつ前の単語が近いときは、 effective area なシェーダのノイズの強さを弱めたりしてる
            {
                // Cancelling first stops the previous phrase's modifier tweens so they cannot
                // override these.
                LeanTween.cancel(_modifier.gameObject);
                var firstDuration = ele.Duration - 0.2f;
                var secondDuration = Mathf.Min(4f, nextInterval - 0.5f);
                var D = firstDuration + secondDuration;
                var size = new Vector3(_lastBounds.size.x + 2, Mathf.Max(_lastBounds.size.y + 0.5f, 2), 10);
                if (D > 0.2f) {
                    var moveTo = _lastBounds.center;
                    moveTo.y = _lastBounds.max.y;
                    var secondMove = moveTo;
                    if (secondDuration > 0) {
                        // e.g. a 1.2 s element followed by a 2 s gap gives first 1.0, second 1.5,
                        // D 2.5, so the box later sinks 2.5 phrase heights from the top centre.
                        secondMove.y -= _lastBounds.size.y * (D / firstDuration);
                    }
                    else {
                        secondMove = _lastBounds.center;
                    }
                    LeanTween.move(_modifier.gameObject, moveTo, 0.7f).setEase(LeanTweenType.easeOutSine).setDelay(0.5f).setOnComplete(() => {
                        LeanTween.move(_modifier.gameObject, secondMove, D).setEase(LeanTweenType.easeInOutSine);
                    });
                }
                else {
                    // When D ≤ 0.2 the box just centres on the phrase and is made 1 unit taller,
                    // with no descent.
                    LeanTween.move(_modifier.gameObject, _lastBounds.center, 0.7f).setEase(LeanTweenType.easeOutSine).setDelay(0.5f);
                    size.y += 1;
                }
                LeanTween.scale(_modifier.gameObject, size, 1f + restDuration * 0.5f).setEase(LeanTweenType.easeOutSine);
            }

            // 前後のカメラ参照ポイント間をブレンドする
            {
                // Shortens from 1.5 s when lines come close; e.g. next gap 0.5 and 0.5 s left give
                // 1.5 - 0.6 = 0.9 s.
                var motionDuration = 1.5f - Mathf.Max(1 - nextInterval + 0.5f - restDuration + 0.1f, 0);
                LeanTween
                    .value(line.gameObject, 0, 1, motionDuration)
                    .setEase(_cameraMotionCurve)
                    .setOnUpdate(value => _motionBlendValue = value)
                    .setOnComplete(() => {
                        // The reference just reached becomes the previous one and the blend resets
                        // to 0, so Update holds the same pose until the next phrase moves the
                        // other reference.
                        var temp = _nextCameraReference;
                        _nextCameraReference = _previousCameraReference;
                        _previousCameraReference = temp;
                        _motionBlendValue = 0;
                    });
            }

            // 事前にカメラ動かす
            {
                LeanTween.cancel(_nextCameraReference);
                var direction = (_lastBounds.center - prevBounds.center).normalized;
                // Pulls back so 1.2 times the phrase width fits the horizontal view, never nearer
                // than -2.5; e.g. width 4 at a 60° HFOV gives -2.4 / 0.577 ≈ -4.16.
                var targetCameraZ = Mathf.Min(-2.5f, -_lastBounds.size.x * 0.5f * 1.2f / Mathf.Tan(_camera.GetHFOV() * 0.5f * Mathf.Deg2Rad));
                Vector3 cameraMotionPrevPosition, cameraMotionNextPosition;
                if (direction.x > 0 && direction.y < 0 && UnityEngine.Random.value < 0.3f) {
                    // 差分ベクトルがキャラ右下に向かう場合は、右上始まり→（右上にちょっと行って）→戻ってくる、という動きにする
                    cameraMotionPrevPosition = Vector3.Lerp(_lastBounds.TopLeft(), _lastBounds.center, 0.6f);
                    cameraMotionPrevPosition.z = targetCameraZ * UnityEngine.Random.Range(0.5f, 0.7f);
                    cameraMotionNextPosition = _lastBounds.center;
                    cameraMotionNextPosition.z = targetCameraZ;
                }
                else {
                    // Otherwise the reference drifts 1 unit along the travel direction, through
                    // the phrase centre.
                    cameraMotionPrevPosition = _lastBounds.center - direction * 0.5f;
                    cameraMotionPrevPosition.z = targetCameraZ;
                    cameraMotionNextPosition = _lastBounds.center + direction * 0.5f;
                    cameraMotionNextPosition.z = targetCameraZ;
                }
                _nextCameraReference.transform.position = cameraMotionPrevPosition;
                LeanTween.move(_nextCameraReference, cameraMotionNextPosition, restDuration + 2).setEase(LeanTweenType.easeInOutSine);

                var rot = new Vector3(UnityEngine.Random.Range(-30, -15), UnityEngine.Random.Range(-30, 30), UnityEngine.Random.Range(-20, 5));
                // The reference starts 5 units back along the unit Euler delta from its current
                // angles toward rot and turns to 5 past rot, a slow sweep through the random
                // target.
                var delta = (rot - _nextCameraReference.transform.eulerAngles).normalized;
                _nextCameraReference.transform.eulerAngles = rot - delta * 5;
                LeanTween.rotate(_nextCameraReference, rot + delta * 5, restDuration + 2).setEase(LeanTweenType.easeInOutSine);

                // The last phrase has no later line to hide it, so it hides itself 3 +
                // restDuration seconds later.
                if (ele.Next == null) {
                    LeanTween.delayedCall(gameObject, 1 + restDuration + 2, () => {
                        HideLine(line, direction.normalized * 2);
                    });
                }
            }

            if (prevLine != null) {
                LeanTween.delayedCall(gameObject, 1.5f, () => {
                    HideLine(prevLine, (prevBounds.center - _lastBounds.center).normalized * 2);
                });
            }
        }

        void OnLineEnd(object sender, LyricEventArgs ev) {
            var current = ev.Element;
            var next = ev.Element.Next;
            // After the last line, or before a gap over 4 s, this waits 2 s, hides the newest
            // phrase in place, turns the modifier off and restores jitter to 1. That lets the next
            // OnLineStart fade it out again.
            if (next == null || next.Start - current.End > 4) {
                LeanTween.delayedCall(gameObject, 2, () => {
                    if (_lastLine != null) {
                        HideLine(_lastLine, Vector3.zero);
                    }
                    _mesh.DisableModifier();
                    LeanTween
                        .value(gameObject, _cameraMotionNoise, 1, 1)
                        .setEase(LeanTweenType.easeInOutSine)
                        .setOnUpdate(v => _cameraMotionNoise = v);
                });
            }
        }

        /// <summary>
        /// Shrinks each child to zero over 0.5 s while moving the whole line by v in world space,
        /// then destroys it; a null line is ignored.
        /// </summary>
        void HideLine(LyricTextMesh line, Vector3 v) {
            if (line == null) {
                return;
            }
            foreach(var ch in line) {
                LeanTween.scale(ch.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInSine);
            }
            LeanTween.move(line.gameObject, line.transform.position + v, 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(() => {
                UnityEngine.Object.Destroy(line.gameObject);
            });
        }
        
        /// <summary>
        /// Returns a world position that moves the line's glyph-bounds min corner onto the first
        /// fitting box's min. With no fit it returns the origin.
        /// </summary>
        Vector3 FindNextPosition(LyricTextMesh text, bool combinePrevious) {

            // 探索関数の優先順位リスト
            var checkers = new List<Checker>() {
                IsPlaceableAtLowerLeft,
                IsPlaceableAtLowerRight,
                IsPlaceableAtUpperLeft,
                IsPlaceableAtUpperRight
            };

            // With combinePrevious the order stays fixed, so lower-left is tried first, then
            // lower-right.
            if (!combinePrevious) {
                // 今回の文節を前文節と結構してない場合は、組み合わせを毎回ランダムにする
                checkers.Shuffle();
            }
            var size = text.GlyphBounds.size;
            var scale = text.transform.localScale;
            size.x *= scale.x;
            size.y *= scale.y;

            var newBounds = new Bounds();
            foreach (var checker in checkers) {
                if (checker(size, 1, ref newBounds)) {
                    // 矩形が水平線にいい感じに揃うように
                    var transformed = text.transform.TransformPoint(text.GlyphBounds.min);
                    return text.transform.position + (newBounds.min - transformed);
                }
            }
            return Vector3.zero;
        }

        bool IsPlaceableAtUpperRight(Vector3 size, float marginY, ref Bounds bounds) {
            // The box sits marginY above _lastBounds, with its left edge a random 30–80% across
            // it; a and b are the min and max corners.
            var a = new Vector3(_lastBounds.min.x + _lastBounds.size.x * UnityEngine.Random.Range(0.3f, 0.8f), _lastBounds.max.y + marginY);
            var b = a + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(a) && WORLD_BOUNDS.Contains(b);
            if (result) {
                bounds.SetMinMax(a, b);
            }
            return result;
        }

        bool IsPlaceableAtUpperLeft(Vector3 size, float marginY, ref Bounds bounds) {
            // Subtracting size.x puts the new box's right edge 20–70% across the old box.
            var a = new Vector3(_lastBounds.min.x - size.x + _lastBounds.size.x * UnityEngine.Random.Range(0.2f, 0.7f), _lastBounds.max.y + marginY);
            var b = a + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(a) && WORLD_BOUNDS.Contains(b);
            if (result) {
                bounds.SetMinMax(a, b);
            }
            return result;
        }

        bool IsPlaceableAtLowerRight(Vector3 size, float marginY, ref Bounds bounds) {
            // The box's top is marginY below the old bottom, with its left edge 40–90% across.
            var a = new Vector3(_lastBounds.min.x + _lastBounds.size.x * UnityEngine.Random.Range(0.4f, 0.9f), _lastBounds.min.y - size.y - marginY);
            var b = a + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(a) && WORLD_BOUNDS.Contains(b);
            if (result) {
                bounds.SetMinMax(a, b);
            }
            return result;
        }

        bool IsPlaceableAtLowerLeft(Vector3 size, float marginY, ref Bounds bounds) {
            // Below, with the right edge landing 20–70% across the old box.
            var a = new Vector3(_lastBounds.min.x - size.x + _lastBounds.size.x * UnityEngine.Random.Range(0.2f, 0.7f), _lastBounds.min.y - size.y - marginY);
            var b = a + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(a) && WORLD_BOUNDS.Contains(b);
            if (result) {
                bounds.SetMinMax(a, b);
            }
            return result;
        }
        
        void Update() {
            // Nothing runs before Build and the atlas load. While paused, the sequencer holds but
            // the camera still follows its references.
            if (_sequencer == null || _atlas == null) {
                return;
            }
            if (!_pausing) {
                _sequencer.Update();
            }
            var prev = _previousCameraReference.transform.position;
            var next = _nextCameraReference.transform.position;
            var jitters = _cameraMotionNoise > 0 ? NoisedPosition.Current : Vector3.zero;
            var centerPos = Vector3.Lerp(prev, next, _motionBlendValue);
            // The jitter's XY is scaled by _cameraMotionNoise, so it vanishes once OnLineStart has
            // faded the weight to 0.
            centerPos.x += jitters.x * _cameraMotionNoise;
            centerPos.y += jitters.y * _cameraMotionNoise;

            var pos = centerPos;
            pos.z = 0;
            _focus.transform.position = pos;
            // e.g. a blended z of -4 puts the mirror camera at z 6.
            pos.z = -centerPos.z * 1.5f; // 被写界深度を考慮した補正が必要。あまり自信はないが 1.5 倍くらいの前方で合焦してほしい
            _mirrorCamera.transform.position = pos;
            pos = _camera.transform.localPosition;
            // At weight 1 the camera's z is the jitter's z alone; at 0 it is the blended reference
            // z.
            pos.z = Mathf.Lerp(centerPos.z, jitters.z, _cameraMotionNoise);
            _camera.transform.localPosition = pos;

            var rotPrev = _previousCameraReference.transform.rotation;
            var rotNext = _nextCameraReference.transform.rotation;
            _focus.transform.rotation = Quaternion.Slerp(rotPrev, rotNext, _motionBlendValue);
        }

		public override void OnDestroy() {

            // Cancels tweens on this object and all children so no delayed call runs after the
            // fields below are cleared.
            LeanTween.cancel(gameObject);
            foreach (var obj in GetComponentsInChildren<Transform>()) {
                LeanTween.cancel(obj.gameObject);
            }

            _data = null;
            
            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;
            _sequencer = null;

            // The atlas may still be null if loading never finished.
            _atlas?.Destroy();
            _atlas = null;

            _mirrorTexture.DiscardContents();
            _mirrorTexture.Release();
            
            UnityEngine.Object.Destroy(_mirrorTexture);
            _mirrorTexture = null;

            base.OnDestroy();
		}

        public override float CurrentTime {
            set {
                // Setting time jumps the sequencer, which then fires the line events for the new
                // position.
                _sequencer.CurrentTime = value;
            }
        }
    }
}
