/*
 * Runs a lyric layer whose setup waits on a composite SDF font that loads asynchronously. Once it
 * loads, the layer adds a blur-source camera, a background camera and a waiting background. Each
 * new lyric line gets its own object carrying one of sub-motions B to E, chosen by _GetMotionType.
 * The waiting background is shown or hidden by motion type and by the gap to the next line.
 * _nowElement drops repeated starts, _nowType and _eCnt keep type E running, and _isShowBg guards
 * show and hide.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Wind
{
	/// <summary>
	/// Demo motion "Wind" for "What's in the box?"
	/// </summary>
	public class Wind : LyricLayer
	{
		LyricData _data;
		Sequencer _sequencer;
		SDFFontSubsetAtlas _atlas;
		float _tracking;
		GameObject _wait;
		LyricElement _nowElement;
		WindMotionType _nowType;
		GameObject _bgCameraGo;
		bool _isShowBg;
		GameObject _makeCamera;
		/// <summary>
		/// _motionCnt starts at 1 and is passed to each sub-motion before being incremented. _eCnt
		/// counts the lines shown in a row with type E.
		/// </summary>
		int _motionCnt = 1;
		int _eCnt = 1;
		
		public float edgeOffset = 112f;
		
		public LyricData lyricData {
			get {
				return _data;
			}
		}
		
		public Sequencer sequencer {
			get {
				return _sequencer;
			}
		}
		
		public SDFFontSubsetAtlas atlas {
			get {
				return _atlas;
			}
		}
		
		public float tracking {
			get {
				return _tracking;
			}
		}
		
		public int motionCnt {
			get {
				return _motionCnt;
			}
			set {
				_motionCnt = value;
			}
		}
		
		public int backObjID { 
			get {
				return ID - 1;
			}
		}
	
		public int makeObjId { 
			get {
				return ID - 2;
			}
		}
		
		public override float CurrentTime {
			set {
				_sequencer.CurrentTime = value;
			}
		}
		
		// レイヤーが生成された時に呼ばれます
		public override void Init (LyricData data)
		{
			base.Init ();
			_data = data;
			
			// tracking(字間)の調整
			_tracking = _data.Language == "ja" ? 50f : 25f;
			
			_sequencer = new Sequencer (data);
			_sequencer.Offset = 0.5f;
			_sequencer.LineStart += OnLineStart;
			_sequencer.LineEnd += OnLineEnd;
			_sequencer.WordStart += OnWordStart;
			_sequencer.WordEnd += OnWordEnd;
			_sequencer.SegmentStart += OnSegmentStart;
			_sequencer.SegmentEnd += OnSegmentEnd;
			
			// カメラの調整
			Camera.clearFlags = CameraClearFlags.Depth;
			// The main camera clears depth only, culls everything except this layer's ID and sits
			// at depth -1. The extra cameras below use depth -1.1, so they render first.
			Camera.backgroundColor = Color.black;
			Camera.depth = -1.0f;
			Camera.depthTextureMode = DepthTextureMode.Depth;
			Camera.cullingMask = 1 << ID;
			Camera.gameObject.AddComponent<Inverter>();
			
			// テキストの読込設定
			var options = new Dictionary<string, CompositeFontOption[]>();
			// For ja, default characters, letters and digits each get their own font, with letters
			// and digits scaled up slightly. The * entry holds a single font.
			options.Add("ja", new[] {
				new CompositeFontOption() {
					CharType = CharType.Default,
					FontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD
				},
				new CompositeFontOption() {
					CharType = CharType.Alphabet,
					FontName = FontNames.CS_SERIF_BANNER_M,
					BaseScale = 1.07f,
					BaseLine = 0
				},
				new CompositeFontOption() {
					CharType = CharType.Number,
					FontName = FontNames.CS_SERIF_BANNER_M,
					BaseScale = 1.08f,
					BaseLine = 0
				}
			});
			options.Add("*", new[] {
				new CompositeFontOption() {
					FontName = FontNames.CS_SERIF_BANNER_M
				}
			});
			
			SDFFontLoader.Load(options, _data.AllText).Then((SDFFontSubsetAtlas atlas) => {
				// The load completes later. If this component was destroyed meanwhile, Unity's
				// null comparison is true and the atlas is released at once. Until this callback
				// runs, _atlas stays null, so line starts and SetWaitBg return early.
				if (this == null) { atlas.Destroy(); return; }
				_atlas = atlas;
				
				// ゲームオブジェクトの名前を変更
				gameObject.name = "Wind";
				
				// Make ボケ
				_makeCamera = new GameObject ("MakeCamera");
				_makeCamera.transform.SetParent(gameObject.transform);
				_makeCamera.AddComponent<WindAutoDispose>();
				_makeCamera.transform.position = Camera.transform.position;
				_makeCamera.layer = makeObjId;
				Camera cam = _makeCamera.AddComponent<Camera>();
				cam.backgroundColor = Color.clear;
				cam.clearFlags =  CameraClearFlags.SolidColor;
				cam.cullingMask = 1 << makeObjId;
				// A transparent clear colour leaves only what the blur-source layer draws. Its
				// WindMakeBlurTex texts later feed the waiting background.
				cam.depth = Camera.depth - 0.1f;
				cam.fieldOfView = Camera.fieldOfView;
				cam.nearClipPlane =  Camera.nearClipPlane;
				cam.farClipPlane = Camera.farClipPlane;
				cam.allowHDR = Camera.allowHDR;
				_makeCamera.AddComponent<WindMakeBlurTex>().Setup(this);
				
				// bgの背景カメラを追加
				_bgCameraGo = new GameObject ("BgCamera");
				_bgCameraGo.transform.SetParent (gameObject.transform);
				_bgCameraGo.AddComponent<WindAutoDispose>();
				_bgCameraGo.transform.position = Camera.transform.position;
				_bgCameraGo.layer = backObjID;
				Camera camBack = _bgCameraGo.AddComponent<Camera> ();
				camBack.backgroundColor = Color.black;
				camBack.clearFlags =  CameraClearFlags.SolidColor;
				camBack.cullingMask = 1 << backObjID;
				camBack.depth = Camera.depth - 0.1f;
				camBack.fieldOfView = Camera.fieldOfView;
				camBack.nearClipPlane =  Camera.nearClipPlane;
				camBack.farClipPlane = Camera.farClipPlane;
				camBack.allowHDR = Camera.allowHDR;
				camBack.targetTexture = Camera.targetTexture;
				
				// 待ち画面のセットアップ
				SetWaitBg();
			});
		}
		
		// 待ち画面のセットアップ
		void SetWaitBg() {
			// The first call builds the background object and its WindMotionA from the blur-source
			// texts; later calls only show it again.
			if (_isShowBg || _atlas == null) {
				return;
			}
			_isShowBg = true;
			if (_wait != null) {
				_wait.GetComponent<WindMotionA>().Show();
				return;
			}
			
			// bgのWindMotionAを追加する
			_wait = new GameObject ("bg");
			_wait.transform.SetParent(transform);
			_wait.layer = backObjID;
			_wait.AddComponent<WindAutoDispose>();
			var wMotionA = _wait.AddComponent<WindMotionA>();
			wMotionA.SetTextImages(_makeCamera.GetComponent<WindMakeBlurTex>().texts);
			wMotionA.StartMotion(this, null, 0);
			
			// 待ち画面を表示
			_wait.GetComponent<WindMotionA>().Show();
		}
		
		// 待ち画面を非表示
		void HideWaitBg() {
			if (!_isShowBg || _wait == null) {
				return;
			}
			_isShowBg = false;
			// 待ち画面を非表示
			_wait.GetComponent<WindMotionA>().Hide();
		}
		
		
		// 次の行が始まる時
		void OnLineStart (object sender, LyricEventArgs ev) {
			if (_atlas == null || WindUtils.IsLyric(ev.Element.Data) == false) {
				return;
			}
			if (_nowElement != null) {
				bool isHit = _nowElement == ev.Element;
				if (isHit) {
					return;
				}
			}
			_nowElement = ev.Element;
			
			// テキストオブジェクト生成
			var go = new GameObject ("motion" + ev.Element.Data);
			go.transform.SetParent (transform);
			go.layer = _id;
			go.AddComponent<WindAutoDispose>();
			
			// _GetMotionType reads _nowType before it is overwritten, so it sees the previous
			// line's type.
			_nowType = _GetMotionType(ev);
			
			if (_nowType == WindMotionType.E) {
				SetWaitBg();
				if (_bgCameraGo != null) {
					_wait.GetComponent<WindMotionA>().isWait = false;
				}
			}
			
			WindSubMotion subMotion;
			if (_nowType == WindMotionType.B) {
				subMotion = go.AddComponent<WindMotionB>();
			} else if (_nowType == WindMotionType.C) {
				subMotion = go.AddComponent<WindMotionC>();
			} else if (_nowType == WindMotionType.D) {
				subMotion = go.AddComponent<WindMotionD>();
			} else {
				subMotion = go.AddComponent<WindMotionE>();
			}
			
			subMotion.StartMotion(this, ev.Element, _motionCnt);
			_motionCnt++;
			
			// bgの制御
			if (!_isShowBg && ev.Element.Next == null || !_isShowBg && NextLineTime() > 4f || !_isShowBg && ev.Element.Next != null && ev.Element.Next.Duration <= 0f) {
				if (_nowType != WindMotionType.E) {
					LeanTween.delayedCall(ev.Element.Duration, () => {
						SetWaitBg();
						if (_bgCameraGo != null) {
							_wait.GetComponent<WindMotionA>().isWait = true;
						}
					});
				} else {
					LeanTween.delayedCall(ev.Element.Duration, () => {
						if (_bgCameraGo != null) {
							_wait.GetComponent<WindMotionA>().isWait = true;
						}
					});
				}
			} else {
				if (_nowType != WindMotionType.E) {
					HideWaitBg();
				}
				if (_nowType == WindMotionType.E) {
					// A type E line followed by no line, or by one without children, enters the
					// waiting state 0.75 s after its own duration.
					if (ev.Element.Next == null || ev.Element.Next.Children.Length <= 0f) {
						LeanTween.delayedCall(ev.Element.Duration + 0.75f, () => {
							if (_bgCameraGo != null) {
								_wait.GetComponent<WindMotionA>().isWait = true;
							}
						});
					}
				}
			}
		}
		
		// タイプを取得(条件が追加された場合は都度追加)
		WindMotionType _GetMotionType(LyricEventArgs ev) {
			// Choosing E sets _eCnt to 0, and each later line increments it while it is at most 3.
			// E therefore holds for the chosen line and the next four, at counts 1, 2, 3 and 4,
			// before a new draw.
			if (_nowType == WindMotionType.E && _eCnt <= 3) {
				_eCnt++;
				return WindMotionType.E;
			}
			
			// rnd is 0 to 3. 0 gives B, and 1 gives C unless the line lasts 4 s or more. 2 gives D
			// only when CheckMotionD passes, and 3 gives E only when WindUtils.Hit(3) and
			// CheckMotionE both pass. Every fallback is B.
			int rnd = Random.Range(0, 4);
			if (rnd == 0) {
				return WindMotionType.B;
			} else if (rnd == 1) {
				// 4秒以上表示する行はタイプBのみ
				if (ev.Element.Duration >= 4.0f) {
					return WindMotionType.B;
				} else {
					return WindMotionType.C;
				}
			} else if (rnd == 2) {
				if (CheckMotionD(ev)) {
					return WindMotionType.D;
				} else {
					return WindMotionType.B;
				}
			} else if (rnd == 3) {
				if (WindUtils.Hit(3) && CheckMotionE(ev)) {
					_eCnt = 0;
					return WindMotionType.E;
				} else {
					return WindMotionType.B;
				}
			} else {
				return WindMotionType.B;
			}
		}
		
		// 行の終了
		void OnLineEnd (object sender, LyricEventArgs ev) {
		}
		
		// ワードの開始
		void OnWordStart (object sender, LyricEventArgs ev) {
		}
		
		// ワードの終了
		void OnWordEnd(object sender, LyricEventArgs ev) {
		}
		
		// セグメント(行の中でのひとまとまり)の開始
		void OnSegmentStart(object sender, LyricEventArgs ev) {
		}
		
		// セグメントの終了
		void OnSegmentEnd(object sender, LyricEventArgs ev) {
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (_sequencer != null && _pausing == false) {
				_sequencer.Update ();
			}
		}
		
		public bool CheckMotionD(LyricEventArgs ev) {
			// D needs more than one child, and each child's trimmed text must be longer than one
			// character; a child of ab with a child of c fails.
			if (ev.Element.Children == null || ev.Element.Children.Length == 1) {
				return false;
			}
			int itemCnt = ev.Element.Children.Length;
			for (int i = 0; i < itemCnt; i++) {
				if (ev.Element.Children[i].Data.Trim().Length <= 1) {
					return false;
				}
			}
			return true;
		}
		
		public bool CheckMotionE(LyricEventArgs ev) {
			float duration = 1f;
			if (ev.Element.Duration < duration) {
				return false;
			}
			// E needs this line and the next three to exist, each lasting at least 1 s; a third
			// following line of 0.8 s rejects it.
			if (ev.Element.Next == null || ev.Element.Next != null && ev.Element.Next.Duration < duration) {
				return false;
			}
			if (ev.Element.Next.Next == null || ev.Element.Next.Next != null && ev.Element.Next.Next.Duration < duration) {
				return false;
			}
			if (ev.Element.Next.Next.Next == null || ev.Element.Next.Next.Next != null && ev.Element.Next.Next.Next.Duration < duration) {
				return false;
			}
			return true;
		}
		
		public float NextLineTime() {
			if (_nowElement == null || _nowElement.Next == null) {
				return 0f;
			}
			// The gap runs from the current line's end to the next line's start. It is 0 when
			// either line is missing, which never exceeds the 4 s threshold.
			return _nowElement.Next.Start - _nowElement.End;
		}
		
		public override void OnDestroy ()
		{
			// Destroys every child, then the cameras and the background. It then unhooks all six
			// sequencer handlers and releases the atlas if it loaded.
			foreach (Transform child in transform) {
				Destroy(child.gameObject);
			}
			if (_wait != null) {
				Destroy(_wait);
			}
			_wait = null;
			if (_bgCameraGo != null) {
				Destroy(_bgCameraGo);
			}
			_bgCameraGo = null;
			if (_makeCamera != null) {
				Destroy(_makeCamera);
			}
			_makeCamera = null;
			
			_data = null;
			if (_sequencer != null) {
				_sequencer.LineStart -= OnLineStart;
				_sequencer.LineEnd -= OnLineEnd;
				_sequencer.WordStart -= OnWordStart;
				_sequencer.WordEnd -= OnWordEnd;
				_sequencer.SegmentStart -= OnSegmentStart;
				_sequencer.SegmentEnd -= OnSegmentEnd;
				_sequencer = null;
			}
			if (_atlas != null) {
				_atlas.Destroy ();
				_atlas = null;
			}
			base.OnDestroy();
		}
	}
}
