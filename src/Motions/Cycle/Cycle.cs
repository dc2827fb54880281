/*
 * Drives one lyric display mode. Init makes the camera clear to solid black, adds an Inverter to
 * it, trims empty lyric lines, creates a sequencer and starts loading a font atlas for all lyric
 * text. When the atlas arrives, the sequencer's line and word events are hooked up, and Update
 * advances the sequencer each frame while feeding microphone loudness to the active line. Each
 * line start picks a random eligible motion type, removes children named "paragraph" and adds the
 * chosen motion to a new container. An intro animation fills the time before a late first line and
 * the time after lines whose unclamped duration runs well past their clamped one.
 */
using LyricSpeaker.Rendering;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Audio;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LyricSpeaker.Motions.Cycle
{
	public class Cycle : LyricLayer
	{
		private Type _pastMotionType;
		private LyricData _data;
		private Sequencer _sequencer;
		private SDFFontSubsetAtlas _atlas;
		private BaseMotion _currentLine;
		private IntroManager _introManager;
		/// <summary>
		/// True at start and again after the intro restarts following a long line; while true,
		/// MotionE is never a candidate.
		/// </summary>
		private bool _isFirstLine = true;

        /// <summary>
        /// Created empty in Init; pressing "d" in Update logs its keys in the literal form that
        /// CreateAnimationCurve reads.
        /// </summary>
        public AnimationCurve AnimationCurvePlayGround;

		public override void Init(LyricData data)
		{
            this.AnimationCurvePlayGround = new AnimationCurve();
            
			base.Init();

			Camera.clearFlags = CameraClearFlags.SolidColor;
			Camera.backgroundColor = Color.black;

			Camera.gameObject.AddComponent<Inverter>();

			this._data = data;
			// Lines[0] below and the sequencer both see the trimmed list, so at least one
			// non-empty line must remain.
			this._data.RemoveEmptyLines();

			this._sequencer = new Sequencer(this._data);
			this._sequencer.Offset = 0.1f;

			// Font choices keyed by "ja" and by "*", each mapping to a single composite font
			// option.
			Dictionary<string, CompositeFontOption[]> options = new Dictionary<string, CompositeFontOption[]> {
				{"ja", new[] {
					new CompositeFontOption {
						FontName = FontNames.A_OTF_REIMIN_PRO_R
					}
				}},
				{"*", new[] {
					new CompositeFontOption {
						FontName = FontNames.CS_SERIF_BANNER_M
					}
				}}
			};

			// Loading is asynchronous: until this callback sets the atlas, Update returns early
			// and no sequencer events are subscribed, so no line is built without glyphs.
			SDFFontLoader.Load(options, this._data.AllText).Then(atlas =>
			{
				this.OnFontLoaded(atlas);
			});

			this._introManager = MotionCycleGraphics.CreateIntroManager(this.transform);

			// 最初の歌詞が開始から一定時間経過したら，Intro を開始する
			if (this._data.Lines[0].Start > 3f)
			{
				this._introManager.StartAnimation(0, 0);
			}
		}

		private void OnFontLoaded(SDFFontSubsetAtlas atlas)
		{
			this._atlas = atlas;

			this._sequencer.LineStart += this.OnLineStart;
			this._sequencer.LineEnd += this.OnLineEnd;
			this._sequencer.WordStart += this.OnWordStart;
		}

		/// <summary>
		/// Builds a throwaway text mesh of the line at size 100, centered, and asks each motion's
		/// check whether the line fits. It returns one passing type chosen uniformly at random, and
		/// withholds MotionE while _isFirstLine is true. At least one check must pass, since an
		/// empty list leaves no index to pick.
		/// </summary>
		private Type SelectMotionType(LyricEventArgs ev)
		{
			List<Type> candidates = new List<Type>();

			LyricTextMesh textMesh = LyricTextMesh.Create(ev.Element, this._atlas, 100f, LyricTextMeshOrigin.Center, 0f);

			if (Constants.CheckEnableMotionA(this.transform, textMesh, this._data.Language == "ja"))
			{
				candidates.Add(typeof(MotionA));
			}
			if (Constants.CheckEnableMotionB(this.transform, textMesh, this._data.Language == "ja"))
			{
				candidates.Add(typeof(MotionB));
			}
			if (Constants.CheckEnableMotionC(this.transform, textMesh, this._data.Language == "ja"))
			{
				candidates.Add(typeof(MotionC));
			}
			if (Constants.CheckEnableMotionE(this.transform, textMesh, this._data.Language == "ja") && this._isFirstLine == false)
			{
				candidates.Add(typeof(MotionE));
			}
			if (Constants.CheckEnableMotionF(this.transform, textMesh, this._data.Language == "ja"))
			{
				candidates.Add(typeof(MotionF));
			}
			if (Constants.CheckEnableMotionG(this.transform, textMesh, this._data.Language == "ja"))
			{
				candidates.Add(typeof(MotionG));
			}

			// Random.Range with int bounds excludes the upper bound, so with three candidates the
			// index is 0, 1 or 2.
			Type type = candidates[UnityEngine.Random.Range(0, candidates.Count)];

			// Only the checks needed the mesh, so it is removed once the type is chosen.
			UnityEngine.Object.Destroy(textMesh.gameObject);

			return type;
		}

		private void OnLineStart(object sender, LyricEventArgs ev)
		{
			// A new line takes over the screen, so any running intro is paused first.
			this._introManager.Pause();

			// The container is named after the line text, put on this layer's ID, and keeps local
			// coordinates under this object.
			GameObject container = new GameObject(ev.Element.Data);
			container.layer = this.ID;
			container.transform.SetParent(this.transform, false);

			Type type = this.SelectMotionType(ev);

			// 前のモーションを削除
			foreach (Transform t in this.gameObject.transform)
			{
				// Destroy is deferred to the end of the frame, so removing children while
				// iterating this transform does not disturb the loop.
				if (t.name == "paragraph")
				{
					UnityEngine.Object.Destroy(t.gameObject);
				}
			}

			// AddComponent with the runtime type chosen above; the cast relies on every candidate
			// deriving from BaseMotion.
			BaseMotion motion = container.AddComponent(type) as BaseMotion;
			motion.Init(ev.Element, this._atlas, this._data.Language == "ja");

			// When the unclamped duration exceeds the clamped one by more than 6 seconds, the
			// intro is scheduled to return one second after the clamped motion ends. Example:
			// Duration 12 and ClampedDuration 4 give a gap of 8, so 5 seconds later the intro
			// restarts and the next line is treated as a first line.
			if (motion.Duration - motion.ClampedDuration > 6f)
			{
				LeanTween.delayedCall(this.gameObject, motion.ClampedDuration + 1f, () =>
				{
					this._isFirstLine = true;
					this._introManager.StartAnimation(0, -1);
				});
			}

			// Cleared at once; only the delayed callback above sets it back to true.
			this._isFirstLine = false;
			this._currentLine = motion;
		}

		private void OnWordStart(object sender, LyricEventArgs ev)
		{
			// Word events that arrive before any line has started find no motion and are dropped.
			if (this._currentLine != null)
			{
				this._currentLine.OnWordStart(ev.Element);
			}
		}

		private void OnLineEnd(object sender, LyricEventArgs ev)
		{
		}

		public void Update()
		{
			if (this._atlas == null)
			{
				return;
			}

			// _pausing comes from the base layer; while it is set, neither loudness nor lyric time
			// moves forward.
			if (!this._pausing)
			{
				if (this._currentLine != null)
				{
					this._currentLine.SetLevel(MicrophoneInput.Loudness);
				}
				this._sequencer.Update();
			}
			

			if (Input.GetKeyDown("d"))
			{
				MotionCycleGraphics.DebugLogAnimationCurve(AnimationCurvePlayGround, "playground");
			}
		}

		public override float CurrentTime
		{
			set
			{
				// Setting the time only moves the sequencer; this layer keeps no clock of its own.
				this._sequencer.CurrentTime = value;
			}
		}
	}
}
