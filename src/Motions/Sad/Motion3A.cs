/*
 * Shows a lyric line as up to three staggered text blocks on an unfilled background. The first
 * block is built at once, and coroutines build the second and third after waiting for their own
 * start time relative to the whole line. Each block is scaled from GetAspect and positioned.
 * LeanTween moves, rotations and fades then animate it, delayed by each word's or character's
 * offset from the block's start. The first and second blocks also create Fireworks and
 * DashedCircles shapes with this motion's transform, timed by the block's Duration. Remove
 * destroys the GameObject one frame after it is called.
 */
using System; // 数式・乱数
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Parameter;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
	// 上上回転スライド
	class Motion3A : Motion
	{
		/// <summary>
		/// Yields once, so the destruction happens on the following frame rather than inside the
		/// caller's step.
		/// </summary>
		public override IEnumerator Remove(float duration)
		{
			yield return null;
			Destroy(gameObject);
		}




		public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			// 背景はフィルしない
			BackgroundFill = false;
			// BackgroundFill is assigned before the base call, so the base method already sees
			// false while it runs.
			base.OnLineStart(line, atlas);

			// 各文に分割
			LyricElement[] lines = line.SplitElement(3);

			// どこまで1文目で表示するか
			float next = lines.Length > 1 ? lines[1].Start : lines[0].End;
			// lines[0]を最後までアニメーションさせると1文かぶるので
			AddFirstLine(lines[0], atlas, next);

			// Delays are measured from the whole line's start: line.Start 10.0 and lines[1].Start
			// 12.5 give a 2.5 s wait before the second block is built. A one-element split starts
			// neither coroutine.
			if(lines.Length > 1) StartCoroutine(AddSecondLine(lines[1], atlas, lines[1].Start - line.Start));
			if(lines.Length > 2) StartCoroutine(AddThirdLine(lines[2], atlas, lines[2].Start - line.Start));
		}

		#region Lines
		void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float next)
		{
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			// 初期化
			Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
			if(kana) ResizeKana(mesh, 0.8f);

			// 位置・大きさ調整
			Transform t = mesh.transform;
			// とりあえず表示画面の30%に収まるようにする
			t.localScale *= GetAspect(mesh) * 0.3f;
			// 左端に配置
			t.localPosition += new Vector3(-Screen.width * 0.3f, 0, 0);

			// Text judged Japanese is animated per character, other text per word.
			if(kana)
			{
				foreach(var word in mesh)
				{
					foreach(var _char in word)
					{
						var element = _char.Element;
						// Offset of this character within the block: a character at 11.2 s in a
						// block starting at 10.0 s waits 1.2 s. The rise and straightening use the
						// enclosing word's duration, not the character's.
						float start = element.Start - line.Start;
						float duration = word.Element.Duration;
						_char.transform.localPosition += new Vector3(0, -10, 0);
						// Random.Range with int arguments returns -10 to 9, so each character
						// starts with a whole-degree tilt that the rotateLocal tween below returns
						// to zero.
						_char.transform.localEulerAngles += new Vector3(0, 0, UnityEngine.Random.Range(-10, +10));
						FadeIn(_char, start, duration);
						LeanTween
							.moveLocalY(_char.gameObject, 0, duration)
							.setEase(Param.EaseBasic)
							.setDelay(start);
						LeanTween
							.rotateLocal(_char.gameObject, Vector3.zero, duration)
							.setEase(Param.EaseBasic)
							.setDelay(start);
						// The fade-out is scheduled for the end of the word, at its start offset
						// plus the word's duration.
						FadeOut(_char, duration + start, 1);
					}
				}
			}
			else
			{
				foreach(var word in mesh)
				{
					var element = word.Element;
					float start = element.Start - line.Start;
					float duration = word.Element.Duration;
					// Each word is dropped 20 units and then tweened to local Y 0, starting at its
					// own offset.
					word.transform.localPosition += new Vector3(0, -20, 0);
					FadeIn(word, start, duration);
					LeanTween
						.moveLocalY(word.gameObject, 0, duration)
						.setEase(Param.EaseBasic)
						.setDelay(start);
					FadeOut(word, duration + start, 1);
				}
			}


			// 最初の波
			{
				Fireworks shape = Shape.Create<Fireworks>(transform, ForegroundColor);
				shape.Radius = 20;
				shape.lineDir = new Vector2(1, 0);
				shape.LineLength = 1000;
				// The wave travels from 0.4 of the screen width to -0.3, the x the text block was
				// moved to, over the block's duration. It then calls Pulse with a copy of
				// ForegroundColor whose alpha is 0.
				shape.transform.localPosition = new Vector3(Screen.width * 0.4f, -20, 0);
				LeanTween
					.moveLocalX(shape.gameObject, -Screen.width * 0.3f, line.Duration)
					.setEase(Param.EaseBasic)
					.setOnComplete(()=>
					{
						Color color = ForegroundColor;
						color.a = 0;
						shape.Pulse(100, 2, color);
					});
			}

			// 円
			{
				// The circle sits at the first speaker unit's position and is sized to 70% of that
				// unit.
				var unit = Param.SpeakerUnits[0];
				DashedCircles shape = Shape.Create<DashedCircles>(transform, EffectColor);
				shape.transform.localPosition = new Vector3(unit.position.x, unit.position.y);
				shape.size = unit.size * 0.7f;
				shape.AnimateInOut(line.Duration);
			}
		}

		// 真ん中
		IEnumerator AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
		{
			yield return new WaitForSeconds(delay);
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			if(kana) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
			Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

			// 位置・大きさ調整
			Transform t = mesh.transform;
			// 垂直で表示
			t.localScale *= GetAspect(mesh) * 0.2f;
			// まず表示領域外に配置
			t.localPosition += new Vector3(-100, +Screen.height * 0.5f, 0);
			// Z rotation of 90 degrees. The block starts half a screen height up, and the tween
			// below brings its local Y down to 0 over the block's duration.
			t.localEulerAngles = new Vector3(0, 0, 90);

			LeanTween
				.moveLocalY(mesh.gameObject, 0, line.Duration)
				.setEase(Param.EaseBasic);

			// This block has no per-character fade-in; each character only gets a fade-out at the
			// end of its word.
			foreach(var word in mesh)
			{
				foreach(var _char in word)
				{
					var element = _char.Element;
					float start = element.Start - line.Start;
					float duration = word.Element.Duration;
					FadeOut(_char, duration + start, 1);
				}
			}

			// 第1波
			{
				Fireworks shape = Shape.Create<Fireworks>(transform, ForegroundColor);
				shape.Radius = 20;
				shape.lineDir = new Vector2(0, 1);
				shape.LineLength = 500;
				shape.transform.localPosition = new Vector3(-90, Screen.height * 0.6f, 0);
				LeanTween
					.moveLocalY(shape.gameObject, 0, line.Duration * 0.8f)
					.setEase(Param.EaseBasic)
					.setOnComplete(()=>
					{
						Color color = ForegroundColor;
						color.a = 0;
						shape.Pulse(50, 2, color);
					});
			}

			// 第2波
			{
				Shape shape2 = Shape.Create<Shape>(transform, EffectColor);
				Shape shape3 = Shape.Create<Shape>(transform, EffectColor);
				shape2.builder.Filled = false;
				shape2.builder.LineWidth = 4;
				shape3.builder.Filled = false;
				shape3.builder.LineWidth = 2;
				// One value from 0 to 1 drives both lines. In the first half they grow downward
				// from the top, and in the second half their top ends are pulled down to the fixed
				// bottom ends.
				LeanTween
					.value(gameObject, 0, 1, line.Duration)
					.setEase(LeanTweenType.easeOutCubic)
					.setOnUpdate((value)=>
					{
						float HALF_HEIGHT = Screen.height * 0.5f;
						// Example with value 0.25: value*2 is 0.5, so the thick line ends at
						// Lerp(H, -0.8H, 0.5) = 0.1H, where H is half the screen height.
						if(value < 0.5)
						{
							shape2.DrawLine(
								new Vector2(-10, HALF_HEIGHT),
								new Vector2(-10, Mathf.Lerp(HALF_HEIGHT, -HALF_HEIGHT * 0.8f, value*2)),
								4
							);
							shape3.DrawLine(
								new Vector2(-30, HALF_HEIGHT),
								new Vector2(-30, Mathf.Lerp(HALF_HEIGHT, -HALF_HEIGHT, value * 2)),
								2
							);
						}
						else
						{
							// Remaps 0.5..1 to 1..0. At 0.75 the top end sits at Lerp(-0.8H, H,
							// 0.5) = 0.1H, and at 1 both ends meet, so each line has zero length.
							value = (1 - value) * 2;
							shape2.DrawLine(
								new Vector2(-10, Mathf.Lerp(-HALF_HEIGHT * 0.8f, HALF_HEIGHT, value)),
								new Vector2(-10, HALF_HEIGHT * -0.8f),
								4
							);
							shape3.DrawLine(
								new Vector2(-30, Mathf.Lerp(-HALF_HEIGHT, HALF_HEIGHT, value)),
								new Vector2(-30, -HALF_HEIGHT),
								2
							);
						}
					});
			}

			// 円
			{
				DashedCircles outer = Shape.Create<DashedCircles>(transform, EffectColor);
				// Created with outer's transform rather than this motion's, and turned 180 degrees
				// about Y and 45 about Z so it differs from outer.
				DashedCircles inner = Shape.Create<DashedCircles>(outer.transform, EffectColor);
				outer.transform.localPosition = new Vector3(Screen.width * 0.2f, Screen.height * -0.2f, 0);
				inner.transform.Rotate(0, 180, 45);
				outer.size = 150;
				inner.size = 200;
				// The circles run 1.8 and 2 times the block's duration, longer than the text's own
				// motion.
				outer.AnimateInOut(line.Duration*1.8f);
				inner.AnimateInOut(line.Duration*2);
				LeanTween
					.scale(outer.gameObject, Vector3.one * 1.3f, line.Duration * 0.2f)
					.setEase(Param.EaseBasic);
			}
		}




		// 下段
		IEnumerator AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
		{
			yield return new WaitForSeconds(delay);
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			if(kana) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
			Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

			// 位置・大きさ調整
			Transform t = mesh.transform;
			t.localScale *= GetAspect(mesh) * 0.2f;
			// まず表示領域外に配置
			t.localPosition += new Vector3(-100, 100, 0);

			// Slides the third block to local X -50 over its duration. Like the second block, it
			// only fades out per character.
			LeanTween
				.moveLocalX(mesh.gameObject, -50, line.Duration)
				.setEase(Param.EaseBasic);

			foreach(var word in mesh)
			{
				foreach(var _char in word)
				{
					var element = _char.Element;
					float start = element.Start - line.Start;
					float duration = word.Element.Duration;
					FadeOut(_char, duration + start, 1);
				}
			}
		}
		#endregion
	}
}
