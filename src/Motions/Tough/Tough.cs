/*
 * Drives a lyric layer. Init starts loading a font for the lyric text, and sequencer events are
 * wired and the tiling motion is built only once the font arrives, so Update does nothing before
 * that. Each line start chooses either the tiling motion or an overlay motion, based on gaps
 * between lines and chorus state. Line end and word start go to whichever motion is active.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	public class Tough : LyricLayer
	{
		private LyricData _data;
		private Sequencer _sequencer;
		private SDFFontSubsetAtlas _atlas;

		private TilingMotion _tilingMotion;
		private BaseMotion _overlayMotion;

		private bool _autoChorusDetection;
		private bool _inChorus;
		private int _chorusCount;
		private int _layerCount = 1;

		#region Methods

		public override void Init(LyricData data)
		{
			base.Init();

			_data = data;
			_data.RemoveEmptyLines();
			// Without segments, chorus state is guessed from the gaps between lines.
			_autoChorusDetection = _data.Segments == null;

			// sequence
			_sequencer = new Sequencer(_data);
			_sequencer.Offset = 1;

			// load font
			SDFFontLoader.Load(_data.Language == "ja" ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.PIETRO_TEXT_REGULAR, _data.AllText).Then(OnFontLoaded);
		}

		private void OnFontLoaded(SDFFontSubsetAtlas atlas)
		{
			// The layer was destroyed while the font was loading, so the atlas is released instead
			// of kept.
			if (_sequencer == null) { atlas.Destroy(); return; }
			_atlas = atlas;

			// イベント登録
			_sequencer.LineStart += OnLineStart;
			_sequencer.LineEnd += OnLineEnd;
			_sequencer.WordStart += OnWordStart;

			// メインモーション初期化
			var motionObj = this.NewGameObject("Tiling");
			_tilingMotion = motionObj.AddComponent<TilingMotion>();
			_tilingMotion.Layer = this.ID;
			_tilingMotion.DefaultCamera = _camera;
			_tilingMotion.Font = _atlas;
			_tilingMotion.Init();
		}

		protected virtual void OnLineStart(object sender, LyricEventArgs ev)
		{
			// overlay モーション切り替え
			var prevChorus = _inChorus;
			if (_autoChorusDetection) {
				// A gap of more than 3 before this line toggles chorus state.
				if (ev.Element.Previous != null && ev.Element.Start - ev.Element.Previous.End > 3) {
					_inChorus = !_inChorus;
				}
			}
			else {
				_inChorus = ev.Element.IsChorus;

			}

			// 前の行が FlyBackMotion, あるいはコーラスが終わったので消す
			if (_overlayMotion != null && _overlayMotion.TypeName == "FlyBackMotion" || (prevChorus && !_inChorus)) {
				CleanupOverlayMotion();
			}

			// overlay モーションの選択
			if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 3) {
				// 後に空きが十分にある
				_overlayMotion = this.NewOverlayMotion<FlyBackMotion>();
			}
			else if (!prevChorus && _inChorus) {
				// コーラス開始
				if (_chorusCount++ % 2 == 0) {
					_overlayMotion = this.NewOverlayMotion<FlyDownMotion>();
				}
				else {
					_overlayMotion = this.NewOverlayMotion<SlantedTextBack>();
				}
			}

			// モーション開始
			if (_overlayMotion != null) {
				_overlayMotion.OnLineStart(ev.Element);
				// Tiling advances with a blank box so the chain keeps its place under the overlay.
				_tilingMotion.AddEmpty();
			}
			else {
				_tilingMotion.OnLineStart(ev.Element);
			}
		}

		private BaseMotion NewOverlayMotion<T>()
			where T : BaseMotion
		{
			// Replacing an overlay also clears all tiles.
			CleanupOverlayMotion();

			var motionObj = this.NewGameObject(typeof(T).Name);
			var motion = motionObj.AddComponent<T>();
			motion.LyricData = _data;
			// _layerCount starts at 1, so layers cycle through MAX_LAYER_ID+1, +2, +3 and +0,
			// giving each new overlay a different layer from the one before.
			motion.Layer = Compositor.MAX_LAYER_ID + (_layerCount++ % 4);
			motion.DefaultCamera = _camera;
			motion.Font = _atlas;
			motion.Init();

			return motion;
		}

		private void CleanupOverlayMotion()
		{
			if (_overlayMotion != null) {
				_overlayMotion.Cleanup();
				_overlayMotion = null;
				_tilingMotion.ClearAll();
			}
		}

		private void OnLineEnd(object sender, LyricEventArgs ev)
		{
			if (_overlayMotion != null) {
				_overlayMotion.OnLineEnd(ev.Element);
			}
			else {
				_tilingMotion.OnLineEnd(ev.Element);
			}
		}

		protected void OnWordStart(object sender, LyricEventArgs ev)
		{
			if (_overlayMotion != null) {
				_overlayMotion.OnWordStart(ev.Element);
			}
			else {
				_tilingMotion.OnWordStart(ev.Element);
			}
		}

		void Update()
		{
			// まだフォント読み込んでいないなら抜ける
			if (_atlas == null) {
				return;
			}

			// 一時停止中なら抜ける
			if (_pausing) {
				return;
			}

			_sequencer.Update();
		}

		public override void OnDestroy()
		{
			_data = null;
			_sequencer.LineStart -= OnLineStart;
			_sequencer.LineEnd -= OnLineEnd;
			_sequencer.WordStart -= OnWordStart;
			_sequencer = null;
			if (_atlas != null) _atlas.Destroy();
			_atlas = null;

			base.OnDestroy();
		}

		#endregion

		public override float CurrentTime
		{
			// Forwards seeks to the sequencer.
			set { _sequencer.CurrentTime = value; }
		}
	}
}
