/*
 * Drives the lyric motions for one layer by turning Sequencer timing events into a chain of motion
 * components. Init normalizes the lyric data, builds the Sequencer and starts an asynchronous font
 * load. OnFontLoaded subscribes to the events and starts an Interlude, and Update advances the
 * Sequencer only after that. On line starts, a new motion is picked from the candidates that fit
 * the timing, using a per-type table and a two-entry history of recent picks. A line followed by a
 * long gap hands control back to an Interlude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibTessDotNet;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Motions.Common;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using Layout = LyricSpeaker.Text.Layout;

namespace LyricSpeaker.Motions.Spark
{
    /// <summary>
    /// NumLines is how many line starts one motion instance handles before it is replaced. Pre is
    /// compared with the silence before a line when choosing a motion, and the same info is passed
    /// to the outgoing motion's Cleanup.
    /// </summary>
    internal class MotionInfo {
      public float Pre;
      public float Post;
      public int NumLines;
    }

    /// <summary>
    /// スパークフォントを使ったもーションを担当する。
    /// </summary>
    public class Spark : LyricLayer
    {
        /// <summary>
        /// LyricElementが保持するデータ
        /// </summary>
        private LyricData _data;

        /// <summary>
        /// LyricElementを順次通知するSequencerクラスのインスタンス
        /// </summary>
        private Sequencer _sequencer;

        /// <summary>
        /// 使用しているフォント
        /// </summary>
        private SDFFontSubsetAtlas _atlas;

        /// <summary>
        /// 現在実行しているモーション
        /// </summary>
        private BaseMotion _currentMotion;

        /// <summary>
        /// 現在実行しているモーションの行数
        /// </summary>
        private int _lineCount;

        /// <summary>
        /// 利用するモーション一覧と情報
        /// </summary>
        private readonly Dictionary<Type, MotionInfo> _motionInfo = new Dictionary<Type, MotionInfo> {
          { typeof(BlackBlockCircleMask), new MotionInfo { NumLines = 1, Pre = 0.3f, Post = 0.65f } },
          { typeof(BlackWhiteThreeLines), new MotionInfo { NumLines = 1, Pre = 0.3f, Post = 0.05f } },
          { typeof(DiagonalMaskOpenClose), new MotionInfo { NumLines = 1, Pre = 0.7f, Post = 0.0f } },
          { typeof(DiagonalMaskRTL), new MotionInfo { NumLines = 2, Pre = 0.2f, Post = 0.1f } },
          { typeof(LargeTextFill), new MotionInfo { NumLines = 1, Pre = 0.1f, Post = 0.2f } },
          { typeof(OneLastBigWord), new MotionInfo { NumLines = 1, Pre = 0.3f, Post = 0.3f } },
          { typeof(OpeningInvertedDia), new MotionInfo { NumLines = 1, Pre = 0.1f, Post = 0.1f } },
          { typeof(PerspectiveSideBySide), new MotionInfo { NumLines = 2, Pre = 0.2f, Post = 0.0f } },
          { typeof(PerspectiveTwoLines), new MotionInfo { NumLines = 1, Pre = 0.2f, Post = 0.0f } },
          { typeof(RotateSpotlight), new MotionInfo { NumLines = 1, Pre = 0.7f, Post = 0.05f } },
          { typeof(StripeMaskWithTriangles), new MotionInfo { NumLines = 1, Pre = 0.3f, Post = 0.05f } },
          { typeof(ThreeAreaSplit), new MotionInfo { NumLines = 1, Pre = 0.0f, Post = 0.5f } },
          { typeof(ThreeLinesWithRipples), new MotionInfo { NumLines = 1, Pre = 0.4f, Post = 0.13f } },
          { typeof(TwoLinesCeilAndFloor), new MotionInfo { NumLines = 2, Pre = 0.4f, Post = 0.25f } },
          { typeof(TwoLinesMaskOutFromCenter), new MotionInfo { NumLines = 1, Pre = 0.2f, Post = 0.15f } },
          { typeof(TwoLinesZoomUp), new MotionInfo { NumLines = 1, Pre = 0.1f, Post = 0.0f } },
        };

        /// <summary>
        /// モーションの履歴
        /// </summary>
        private List<string> _motionHistory;

        /// <summary>
        /// 現在実行しているモーションの情報
        /// </summary>
        private MotionInfo _currentMotionInfo;

        /// <summary>
        /// 初期化を行う
        /// </summary>
        /// <param name="data">LyricData</param>
        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;

            // Empty lines are removed and the text is upper-cased before the Sequencer is built
            // and before AllText is passed to the font loader.
            _data.RemoveEmptyLines();
            _data.ToUpper();
            _sequencer = new Sequencer(_data) {Offset = 0.7f};

            // Lyrics with Language "ja" get one font and every other language gets the other.
            var ll = _data.Language == "ja" ? FontNames.A_OTF_RYUMIN_PRO_R_KL : FontNames.VIBE_COMPRESSED_BOLD;

            // フォントをロード
            SDFFontLoader.Load(ll, _data.AllText).Then(OnFontLoaded);
            // The history exists before the font finishes loading, and SelectNextMotion can only
            // run from handlers that are attached after the load.
            _motionHistory = new List<string>();
        }

        /// <summary>
        /// フォントのロードが完了したときに呼ばれる
        /// </summary>
        /// <param name="atlas">フォント</param>
        private void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            _atlas = atlas;

            // タイミング通知のイベントを登録
            _sequencer.LineStart += OnLineStart;
            // Handlers are attached only once the atlas exists, because every motion they create
            // is given Font = _atlas.
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
            _sequencer.Beat += OnBeat;

            // ひとまずインターリュード
            _currentMotion = NewMotion<Interlude>();
        }

        /// <summary>
        /// 行のタイミングで呼ばれる
        /// </summary>
        /// <param name="sender">呼び出し元(not used!)</param>
        /// <param name="ev">イベント引数</param>
        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            // _lineCount starts at 0, so the first line always picks a motion. After that, a
            // motion with NumLines 2 is kept for one more line: the count is set to 2, the next
            // line start decrements it to 1 and keeps the motion, and the one after reaches 0 and
            // swaps.
            if (--_lineCount <= 0)
            {
                // The outgoing motion is held so it can be cleaned up after its successor exists
                // and is told the successor's info.
                var prevMotion = _currentMotion;

                // Lyricの次の行格納を元にモーションを選ぶ
                var nextMotionType = SelectNextMotion(ev.Element);
                // Every type SelectNextMotion can return has an entry in the table, so this lookup
                // finds one.
                _currentMotionInfo = _motionInfo[nextMotionType];

                _currentMotion = NewMotion(nextMotionType);

                // 歌詞が日本語の場合はサイズを調整
                if (_data.Language == "ja")
                {
                    // These overrides come after Init, so they only affect values the motion reads
                    // later, such as H in its delayed line setup.
                    _currentMotion.T = 7f;
                    _currentMotion.H = 86f;
                }

                _lineCount = _currentMotionInfo.NumLines;

                if (prevMotion != null)
                {
                    // The outgoing motion gets the incoming one's info so it can time its exit
                    // against that Pre. For example, StripeMaskWithTriangles waits max(0, 0.2 −
                    // Pre).
                    prevMotion.Cleanup(_currentMotionInfo);
                }
            }

            // Every line start reaches the current motion, whether it was just created or is
            // continuing.
            _currentMotion.OnLineStart(ev.Element);
        }

        /// <summary>
        /// Builds a candidate list from the line's child count and the gaps around it, drops
        /// recently used types, shuffles, and returns the first type whose Pre fits in the silence
        /// before this line.
        /// </summary>
        private Type SelectNextMotion(LyricElement el) {
          // With no previous or next line the gap counts as 10 s, which passes every threshold
          // below.
          var timeFromPrevEnd = el.Previous != null ? el.Start - el.Previous.End : 10f;
          var timeToNextStart = el.Next != null ? el.Next.Start - el.End : 10f;

          var types = new List<Type> {
            typeof(DiagonalMaskOpenClose),
            typeof(LargeTextFill),
            typeof(RotateSpotlight),
            typeof(ThreeAreaSplit),
            typeof(StripeMaskWithTriangles),
            typeof(OpeningInvertedDia),
          };

          // BlackBlockCircleMask is offered only when more than 0.2 s of silence follows the line.
          if (timeToNextStart > 0.2f) {
            types.Add(typeof(BlackBlockCircleMask));
          }

          // Lines with at least two child elements gain the two-line motions, and at least three
          // add the three-line ones.
          if (el.Children.Length >= 2) {
            types.Add(typeof(TwoLinesMaskOutFromCenter));
            types.Add(typeof(TwoLinesZoomUp));
            types.Add(typeof(PerspectiveTwoLines));
          }

          if (el.Children.Length >= 3) {
            types.Add(typeof(BlackWhiteThreeLines));
            types.Add(typeof(ThreeLinesWithRipples));
            types.Add(typeof(OneLastBigWord));
          }

          // These three types are the ones whose NumLines is 2. They are offered only when a next
          // line exists and follows within 0.5 s.
          if (el.Next != null && timeToNextStart < 0.5f) {
            types.Add(typeof(DiagonalMaskRTL));
            types.Add(typeof(PerspectiveSideBySide));
            types.Add(typeof(TwoLinesCeilAndFloor));
          }

          // The history holds at most two names, so at least four of the six base types survive
          // and the list is never empty.
          types.RemoveAll(t => _motionHistory.Contains(t.Name));
          types.Shuffle();

          // This takes the first shuffled type whose Pre is below the gap. For example, with a
          // 0.25 s gap only types with Pre 0.0–0.2 qualify.
          var nextType = types.FirstOrDefault(t => timeFromPrevEnd > _motionInfo[t].Pre);
          // This fallback runs when no Pre is below the gap, for example when the gap is 0 or the
          // lines overlap. Sorting by Pre − gap keeps the three candidates with the smallest Pre,
          // and one of them is chosen at random.
          if (nextType == null) {
            types = types
              .OrderBy(t => {
                var ti = _motionInfo[t];
                return -(timeFromPrevEnd - ti.Pre);
              })
              .Take(3)
              .ToList();
            types.Shuffle();
            nextType = types[0];
          }

          // Adding the pick and then trimming the oldest entry keeps exactly the last two picks,
          // so this type is excluded from the next two selections.
          _motionHistory.Add(nextType.Name);
          if (_motionHistory.Count > 2) {
            _motionHistory.RemoveAt(0);
          }
          return nextType;
        }

        /// <summary>
        /// Creates a child object named after the motion type and adds the component. Data, layer
        /// ID, camera and font are assigned before Init is called.
        /// </summary>
        private BaseMotion NewMotion<T>() where T : BaseMotion
        {
            var obj = NewGameObject(typeof(T).Name);
            var com = obj.AddComponent<T>();

            com.LyricData = _data;
            com.Layer = ID;
            com.DefaultCamera = _camera;
            com.Font = _atlas;

            com.Init();
            return com;
        }

        /// <summary>
        /// Performs the same setup as the generic overload, but for a type chosen at run time.
        /// </summary>
        private BaseMotion NewMotion(Type type) {
            var obj = NewGameObject(type.Name);
            var com = (BaseMotion)obj.AddComponent(type);

            com.LyricData = _data;
            com.Layer = ID;
            com.DefaultCamera = _camera;
            com.Font = _atlas;

            com.Init();
            return com;
        }

        /// <summary>
        /// 行の終了タイミングで呼ばれる
        /// </summary>
        /// <param name="sender">呼び出し元(not used!)</param>
        /// <param name="ev">イベント引数</param>
        protected void OnLineEnd(object sender, LyricEventArgs ev)
        {
            if (_currentMotion != null)
            {
                _currentMotion.OnLineEnd(ev.Element);
            }

            // On the last line, or when the next line starts more than 2 s later, the motion is
            // cleaned up with null info and an Interlude covers the gap.
            if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 2.0f)
            {
                _currentMotion.Cleanup(null);
                _currentMotion = NewMotion<Interlude>();
            }
        }

        /// <summary>
        /// ワードの開始タイミングで呼ばれる
        /// </summary>
        /// <param name="sender">呼び出し元(not used!)</param>
        /// <param name="ev">イベント引数</param>
        protected void OnWordStart(object sender, LyricEventArgs ev)
        {
            if (_currentMotion != null)
            {
                _currentMotion.OnWordStart(ev.Element);
            }
        }

        /// <summary>
        /// 拍のタイミングで呼ばれる
        /// </summary>
        /// <param name="sender">呼び出し元(not used!)</param>
        /// <param name="ev">イベント引数</param>
        protected void OnBeat(object sender, LyricEventArgs ev)
        {
            // Beats are forwarded only while the current motion is the Interlude, matched by type
            // name.
            if (_currentMotion.GetType().Name == "Interlude")
            {
                _currentMotion.OnBeat(ev.Beat);
            }
        }

        protected void Update()
        {
            // フォントが読み込まれていない場合は何もしない
            if (_atlas == null)
            {
                return;
            }

            // The Sequencer is advanced only while the layer is not paused, so no timing events
            // fire during a pause.
            if (!_pausing)
            {
                _sequencer.Update();
            }
        }

        /// <summary>
        /// 破棄された時の処理
        /// </summary>
        public override void OnDestroy()
        {
            // 歌詞データを解除する
            _data = null;

            // Sequencerのサブスクを解除する
            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;
            _sequencer.WordStart -= OnWordStart;
            _sequencer = null;

            // フォントを破棄する
            _atlas?.Destroy();
            // The null-conditional handles a layer destroyed before its font finished loading.
            _atlas = null;

            base.OnDestroy();
        }

        /// <summary>
        /// 現在の再生時間 (Setter Only)
        /// </summary>
        public override float CurrentTime
        {
            set
            {
                // This forwards straight to the Sequencer created in Init, so it needs Init to
                // have run first.
                _sequencer.CurrentTime = value;
            }
        }
    }
}
