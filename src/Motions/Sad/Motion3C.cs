/*
 * Shows a lyric line as up to three text blocks. The first grows from a small scale in the centre,
 * and the later ones rise word by word. A coroutine starts a DashedCircles effect sized from 80%
 * of the line, builds the first block, then waits lines[0].DurationUntilNext and
 * lines[1].DurationUntilNext in turn before building the second and third. When a second block
 * exists, the first moves up to 0.3 of the screen height after its own duration, leaving the
 * centre where the second is laid out.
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
	// 表示拡大(単語強調)
	class Motion3C : Motion
	{
		public override IEnumerator Remove(float duration)
		{
			// Capped at 0.4 s: a duration of 0.6 gives 0.3 s, while any duration of 0.8 or more
			// gives 0.4 s.
			float DELAY = Mathf.Min(0.4f, duration / 2);
			FadeOutAll(gameObject, 0, DELAY);

			yield return new WaitForSeconds(DELAY);
			Destroy(gameObject);
		}

		public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			StartCoroutine(_OnLineStart(line, atlas));
		}

		IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			LyricElement[] lines = line.SplitElement(3);
			AddEffect(line.Duration * 0.8f);

			// With a single block, nextDuration is 0, which skips the upward move in AddFirstLine.
			if(lines.Length == 1)
			{
				AddFirstLine(lines[0], atlas, 0);
			}
			if(lines.Length > 1)
			{
				// The first block's upward move lasts as long as the second block's
				// DurationUntilNextLine.
				AddFirstLine(lines[0], atlas, lines[1].DurationUntilNextLine());
				yield return new WaitForSeconds(lines[0].DurationUntilNext());
				AddSecondLine(lines[1], atlas);
			}
			if(lines.Length > 2)
			{
				yield return new WaitForSeconds(lines[1].DurationUntilNext());
				AddThirdLine(lines[2], atlas, lines[2].Start - line.Start);
			}
		}

		#region Lines
		void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float nextDuration)
		{
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			// 初期化
			Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
			if(kana) ResizeKana(mesh, 0.8f);

			// 位置・大きさ調整
			Transform t = mesh.transform;
			float duration = line.Duration;
			// GetAspect is capped at 8 for the target but not for the starting scale. With aspect
			// 10 and scale s, the block grows from 0.5s to 2.4s within at most 0.5 s.
			Vector3 target = (t.localScale
							  * Mathf.Min(GetAspect(mesh), 8.0f));
			// ないものから目指す
			target *= 0.3f;
			t.localScale = (t.localScale
							* (GetAspect(mesh)) * 0.05f);
			LeanTween
				.scale(mesh.gameObject, target, Mathf.Min(0.5f, duration))
				.setEase(Param.EaseBasic);
			FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

			// 生存時間我慢すればテキストが見せられる状態になるが、生存時間全体を通してテキストは見づらいのであんまり意味はない
			if(nextDuration > 0)
				LeanTween
					.moveLocalY(	
						mesh.gameObject,
						Screen.height*0.3f,
						nextDuration)
					.setDelay(duration)
					.setEase(Param.EaseBasic);
		}




		void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
			if(kana) ResizeKana(mesh, 0.8f);


			Transform t = mesh.transform;
			t.localScale *= Mathf.Min(GetAspect(mesh), 8.0f) * 0.5f;


			foreach(var word in mesh)
			{
				LyricElement element = word.Element;
				// 位置情報
				float y = word.transform.localPosition.y;

				float diff = word.Element.Start - line.Start;
				// The fade-in lasts at least 1 s, so a 0.4 s word still fades over 1 s, while the
				// rise uses the word's DurationUntilNextLine.
				float duration = Mathf.Max(element.Duration, 1);
				word.transform.Translate(0, -100, 0);  // 縦位置を100下げる
				// Returns the word to the y recorded before the 100-unit drop, starting at its
				// offset from the block's start.
				LeanTween
					.moveLocalY(word.gameObject, y, element.DurationUntilNextLine())
					.setEase(Param.EaseBasic)
					.setDelay(diff);
				FadeIn(word, diff, duration, LeanTweenType.easeInOutQuad);  // とりあえず内容把握可能なギリギリまで明らかになる
			}
		}




		void AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
		{
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
			if(kana) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);


			Transform t = mesh.transform;
			t.localScale *= Mathf.Min(GetAspect(mesh), 8.0f) * 0.4f;
			// Same word animation as the second block, but at 0.4 scale and shifted 0.3 of the
			// screen height below centre.
			t.localPosition += new Vector3(0, Screen.height * -0.3f, 0);


			foreach(var word in mesh)
			{
				LyricElement element = word.Element;
				// 位置情報
				float y = word.transform.localPosition.y;

				float diff = word.Element.Start - line.Start;
				float duration = Mathf.Max(element.Duration, 1);
				word.transform.Translate(0, -100, 0);  // 縦位置を100下げる
				LeanTween
					.moveLocalY(word.gameObject, y, element.DurationUntilNextLine())
					.setEase(Param.EaseBasic)
					.setDelay(diff);
				FadeIn(word, diff, duration, LeanTweenType.easeInOutQuad);  // とりあえず内容把握可能なギリギリまで明らかになる
			}
		}

		// 歌詞領域背景エフェクト
		void AddEffect(float duration)
		{
			// 自動削除
			float DELAY = duration / 2;
			// With a 5 s line, AddEffect gets 4 s, so both the scale tween to 1.1 and AnimateInOut
			// get 2 s.
			DashedCircles circle = Shape.Create<DashedCircles>(transform, ForegroundColor);
			circle.size = 150;
			circle.transform.Translate(Screen.width * -0.3f, Screen.height * 0.2f, 0);
			LeanTween.scale(circle.gameObject, Vector3.one * 1.1f, DELAY);  // 画面外出しを隠す
			circle.AnimateInOut(DELAY);  // 丸外しは早いとだめ
		}
		#endregion
	}
}
