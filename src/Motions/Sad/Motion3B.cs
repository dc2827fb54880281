/*
 * Shows a lyric line as up to three text blocks on an unfilled background, each built when the
 * previous block's time runs out. A coroutine first builds a large, fading copy of the first block
 * as an effect, then the first block. It waits lines[0].DurationUntilNext before building the
 * second, then lines[1].DurationUntilNext before the third, so the waits add up. Each block fades
 * in and slides left over its DurationUntilNextLine, and Japanese text also untwists every
 * character. Each block also adds one or two AddLine streaks that fly in from the right, lengthen,
 * shrink and thin out.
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
    // 交差円出現 (直線版)
	class Motion3B : Motion
	{
		public override IEnumerator Remove(float duration)
		{
			// FadeOutAll gets DELAY / 2, and the destroy waits DELAY: with duration 2 these are
			// 0.5 s and 1 s.
			float DELAY = duration * 0.5f;
			FadeOutAll(gameObject, 0, DELAY / 2);

			yield return new WaitForSeconds(DELAY);
			Destroy(gameObject);
		}

		public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			// Runs as a coroutine because the second and third blocks are built only after waits.
			StartCoroutine(_OnLineStart(line, atlas));
		}

		IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			LyricElement[] lines = line.SplitElement(3);
			// The effect copy of the first block is built before BackgroundFill is set. Everything
			// up to the first yield runs inside the StartCoroutine call.
			AddFirstEffect(lines[0], atlas);

			// 背景はフィルしない
			BackgroundFill = false;
			AddFirstLine(lines[0], atlas);
			if(lines.Length > 1)
			{
				// Waits are relative: the third block waits lines[1].DurationUntilNext after the
				// second was built, not from the line's start.
				yield return new WaitForSeconds(lines[0].DurationUntilNext());
				AddSecondLine(lines[1], atlas);
			}
			if(lines.Length > 2)
			{
				yield return new WaitForSeconds(lines[1].DurationUntilNext());
				AddThirdLine(lines[2], atlas);
			}
		}

		#region Lines
		void AddFirstEffect(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			// 初期化
			Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
			if(kana) ResizeKana(mesh, 0.8f);

			// 位置・大きさ調整
			Transform t = mesh.transform;
			// テキストが見えづらいのが嫌なのであえて縮小しない
			t.localScale *= GetAspect(mesh) * 1f;
			// 中心に配置
			t.localPosition = Vector3.zero;

			// The copy keeps its full GetAspect scale (multiplier 1, against 0.3 for the visible
			// blocks). Its slide to -0.5 of the screen width and its fade share 80% of the line's
			// duration.
			float duration = line.Duration * 0.8f;
			LeanTween
				.moveLocalX(mesh.gameObject, -Screen.width * 0.5f, duration)
				.setEase(Param.EaseBasic);
			// easeInExpo keeps alpha near 1 for most of the window and drops it sharply near the
			// end.
			LeanTween.value(mesh.gameObject, 1, 0, duration)
				.setEase(LeanTweenType.easeInExpo)
				.setOnUpdate((value) =>
				{
					mesh.Alpha = value;
				});
		}




		void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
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
			// 上下中央より左に配置
			t.localPosition += new Vector3(-Screen.width * 0.1f, 0, 0);
			// The fade-in and the slide share this one length.
			float duration = line.DurationUntilNextLine();
			FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

			// Both branches apply the same slide. Japanese text also gives each character a random
			// tilt of -30 to 29 degrees that rotates back to zero over the same duration.
			if(kana)
			{
				// ふりがなつきの場合は文ごとに移動を開始するが
				// ここで足並みをそろえる
				// 左端まで残り_duration
				LeanTween
					.moveLocalX(mesh.gameObject, -Screen.width*0.2f, duration)
					.setEase(Param.EaseBasic);
				foreach(var word in mesh)
				{
					foreach(var _char in word)
					{
						var character = _char.transform;
						character.localEulerAngles += new Vector3(0, 0, UnityEngine.Random.Range(-30, 30));
						LeanTween
							.rotateLocal(character.gameObject, Vector3.zero, duration)
							.setEase(Param.EaseBasic);
					}
				}
            }
            else
            {
                LeanTween
                    .moveLocalX(mesh.gameObject, -Screen.width * 0.2f, duration)
                    .setEase(Param.EaseBasic);
            }

			// Each block adds streaks at fixed screen-relative goals, all with z 2, and each lasts
			// the block's full Duration.
			AddLine(
				new Vector3(Screen.width * -0.3f, Screen.height * -0.3f, 2),
				line.Duration
			);
			AddLine(
				new Vector3(Screen.width * -0.1f, Screen.height * 0.45f, 2),
				line.Duration
			);

		}


		void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			LyricTextMesh mesh = CreateMesh(line, atlas);
			bool kana = IsJapanese(line.Data);

			// 初期化
			Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
			if(kana) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

			// 位置・大きさ調整
			Transform t = mesh.transform;
			// とりあえず表示画面の30%に収まるようにする
			t.localScale *= GetAspect(mesh) * 0.3f;
			// 中央より右上に配置
			t.localPosition += new Vector3(Screen.width * 0.1f, Screen.height * 0.3f, 0);
			float duration = line.DurationUntilNextLine();
			FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

			if(kana)
			{
				// ふりがなつきの場合は文ごとに移動を開始するが
				// ここで足並みをそろえる
				// 左端まで残り_duration
				LeanTween
					.moveLocalX(mesh.gameObject, -Screen.width*0.1f, duration)
					.setEase(Param.EaseBasic);
				foreach(var word in mesh)
				{
					foreach(var _char in word)
					{
						var character = _char.transform;
						character.localEulerAngles += new Vector3(0, 0, UnityEngine.Random.Range(-30, 30));
						LeanTween
							.rotateLocal(character.gameObject, Vector3.zero, duration)
							.setEase(Param.EaseBasic);
					}
				}
            }
            else
            {
                LeanTween
                    .moveLocalX(mesh.gameObject, -Screen.width * 0.1f, duration)
                    .setEase(Param.EaseBasic);
            }

			AddLine(
				new Vector3(Screen.width * -0.2f, Screen.height * -0.45f, 2),
				line.Duration
			);
			AddLine(
				new Vector3(Screen.width * -0.4f, Screen.height * 0.3f, 2),
				line.Duration
			);
		}




		void AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas);
            bool kana = IsJapanese(line.Data);

            // 初期化
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
            if(kana) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

            // 位置・大きさ調整
            Transform t = mesh.transform;
            // とりあえず表示画面の40%に収まるようにする
            t.localScale *= GetAspect(mesh) * 0.4f;
            // 中央より左下に配置
            t.localPosition += new Vector3(Screen.width * -0.3f, Screen.height * -0.3f, 0);
			float duration = line.DurationUntilNextLine();
			FadeIn(mesh, 0, duration, LeanTweenType.easeInOutQuad);

            if(kana)
            {
                // ふりがなつきの場合は文ごとに移動を開始するが
                // ここで足並みをそろえる
                // 左端まで残り_duration
                LeanTween
                    .moveLocalX(mesh.gameObject, Screen.width*-0.4f, duration)
                    .setEase(Param.EaseBasic);
                foreach(var word in mesh)
                {
                    foreach(var _char in word)
                    {
                        var character = _char.transform;
                        character.localEulerAngles += new Vector3(0, 0, UnityEngine.Random.Range(-30, 30));
                        LeanTween
                            .rotateLocal(character.gameObject, Vector3.zero, duration)
                            .setEase(Param.EaseBasic);
                    }
                }
			}
            else
            {
				LeanTween
					.moveLocalX(mesh.gameObject, Screen.width*-0.4f, duration)
					.setEase(Param.EaseBasic);
			}

			AddLine(
				new Vector3(Screen.width * -0.1f, Screen.height * -0.25f, 2),
				line.Duration
			);
		}
		#endregion

		// 線 自動解放
		void AddLine(Vector3 goal, float duration)
		{
			Fireworks shape = Shape.Create<Fireworks>(transform, EffectColor);
			// The streak starts 1000 units along its own right axis past the goal, the same figure
			// as the maximum LineLength below.
			shape.transform.Translate(goal + Vector3.right*1000);
			shape.Radius = 15;
			shape.lineDir = Vector2.right;
			shape.LineLength = 0;

			// 実行?
			float DURATION = duration * 0.8f;
			float LAST = duration * 0.2f;
			var curve = Param.EaseBasic;  // 加速曲線
			LeanTween
				.moveLocal(shape.gameObject, goal, DURATION)
				.setEase(curve);
			LeanTween
				.value(shape.gameObject, 0, 1, DURATION)  // <- 生存時間の8割
				.setEase(curve)
				.setOnUpdate((value) =>
				{
					// LineLength grows from 0 to 1000 on the same curve and timing as the move, so
					// length and position advance together.
					shape.LineLength = value * 1000;
				});
		
			// 終了?
			LeanTween
				.value(shape.gameObject, 1, 0, LAST)  // <- 残りの2割
				.setDelay(DURATION)
				.setEase(curve)
				.setOnUpdate((value) =>
				{
					shape.LineLength = value * 1000;
				}).setOnComplete(()=>
				{
					// ThinOut is called only after the second tween has brought LineLength back to
					// 0.
					shape.ThinOut(0.3f, true);
				});
		}
	}
}
