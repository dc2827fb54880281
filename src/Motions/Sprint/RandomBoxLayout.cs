/*
 * Lays out a lyric text mesh's words left to right into lines no wider than maxWidth, alternating
 * words between full and half scale and indenting each new line further. Single-character elements
 * are held back and placed together with the next longer word, so no line break falls between
 * them. All state is static and reset by Init, so Layout calls must not interleave.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Sprint
{
	internal static class RandomBoxLayout
	{
		/** ランダムで大きくs */
		private static bool _isLarge;

		/** 一つ前の単語が大きかったか */
		private static bool _prevLarge;

		/** 改行しないグループ */
		private static List<LyricTextMeshElement> _sizeGroup;

		/** 座標 */
		private static Vector3 _currentPosition;

		/** offset */
		private static float _offsetX;

		/** 高さMAX */
		private static float _maxHeight;

		/// <summary>
		/// A word following one of these starts a new line, and a word from this list is placed
		/// small.
		/// </summary>
		private static readonly string[] CR_WORD = { "IS", "ON", "AND", "OF", "TO", "IN" };

		private static float _spaceWidth;

		private static float _maxWidth;

		private static void Init()
		{
			RandomBoxLayout._isLarge = RandomBoxLayout._prevLarge = Random.value < 0.5f;
			RandomBoxLayout._sizeGroup = new List<LyricTextMeshElement>();
			RandomBoxLayout._currentPosition = Vector3.zero;
			RandomBoxLayout._offsetX = 0.0f;
			RandomBoxLayout._maxHeight = 0.0f;
		}

		private static void Cleanup()
		{
			RandomBoxLayout._sizeGroup = null;
		}

		public static void Layout(LyricTextMesh text, float maxWidth = 5)
		{
			RandomBoxLayout.Init();
			RandomBoxLayout._spaceWidth = 0.333f;
			RandomBoxLayout._maxWidth = maxWidth;

			foreach (LyricTextMeshElement subtext in text) // enumerate text
			{
				var temp = subtext.Element.Data.Trim();
				if (temp.Length == 1)
				{
					RandomBoxLayout._sizeGroup.Add(subtext);
				}
				else
				{
					// add text to currentGroup
					RandomBoxLayout._sizeGroup.Add(subtext);

					var placeToNextLine = false;
					if (subtext.Element.Previous != null)
					{
						var prev = subtext.Element.Previous.Data.Trim();
						placeToNextLine = System.Array.IndexOf(RandomBoxLayout.CR_WORD, prev) != (-1);
					}
					RandomBoxLayout._isLarge &= System.Array.IndexOf(RandomBoxLayout.CR_WORD, temp) == (-1);

					RandomBoxLayout.PlaceWord(placeToNextLine);

					var wasLarge = RandomBoxLayout._prevLarge;
					RandomBoxLayout._prevLarge = RandomBoxLayout._isLarge;
					// The next size must differ when this word matched the one before it;
					// otherwise it flips with 70% chance. A CR_WORD can still force it small.
					if ((Random.value < 0.7f) || (wasLarge == RandomBoxLayout._isLarge))
					{
						RandomBoxLayout._isLarge = !RandomBoxLayout._isLarge;
					}
				}
			}
			if (RandomBoxLayout._sizeGroup.Count > 0)
				RandomBoxLayout.PlaceWord(false);

			text.UpdateBounds();
			RandomBoxLayout.Cleanup();
		}

		private static void PlaceWord(bool forceNextLine = false)
		{
			// 次の配置する文字度
			var a = RandomBoxLayout._isLarge ? 1.0f : 0.5f;
			// Gap after each word: 0.1998 when large, 0.0999 when small.
			var space = RandomBoxLayout._spaceWidth * a * 0.6f;

			// On a size change, the gap left after the previous word is replaced by a fixed
			// 0.0999; going from large to small, for example, removes 0.1998 and adds 0.0999.
			if (RandomBoxLayout._isLarge != RandomBoxLayout._prevLarge)
			{
				RandomBoxLayout._currentPosition.x -= RandomBoxLayout._spaceWidth * 0.6f * (RandomBoxLayout._prevLarge ? 1f : 0.5f);
				RandomBoxLayout._currentPosition.x += RandomBoxLayout._spaceWidth * 0.3f;
			}
			if (forceNextLine)
			{
				RandomBoxLayout.NextLine();
			}
			else
			{
				// The whole group is measured at once, inner gaps included, against maxWidth
				// counted from this line's own start.
				var prospectiveWidth = (RandomBoxLayout._sizeGroup.Count - 1) * space;
				foreach (var text in RandomBoxLayout._sizeGroup)
				{
					prospectiveWidth += text.MeshBounds.size.x * a;
				}

				if (RandomBoxLayout._currentPosition.x - RandomBoxLayout._offsetX + prospectiveWidth > RandomBoxLayout._maxWidth)
				{
					RandomBoxLayout.NextLine();
				}
			}

			/***** 配置 ! ****/

			foreach (var text in RandomBoxLayout._sizeGroup)
			{

				text.transform.localScale = Vector3.one * a;

				/// メモ :: GlyphBoundsを参照する場合、一度もオブジェクトが (z軸の回転以外)レンダリングされた事がない場合、
				/// 0になってしまう。その間迂回するため、一度meshBoundsをローカル変数にキャッシュして利用する。

				var glyphBounds = text.MeshBounds;
				var width = glyphBounds.size.x * a;
				var ascent = 0.3958334f * a;
				var topLeft = glyphBounds.TopLeft() * a;

				// Words shorter than the line's tallest so far are lowered by the difference; a
				// small word after a large one has ascent 0.198 against 0.396 and drops 0.198.
				var offsetY = -Mathf.Max(0f, RandomBoxLayout._maxHeight - ascent);
				text.transform.localPosition = new Vector3(RandomBoxLayout._currentPosition.x - topLeft.x, RandomBoxLayout._currentPosition.y + offsetY - (0.4558334f * a));
				RandomBoxLayout._currentPosition.x += width + space;

				if (ascent > RandomBoxLayout._maxHeight)
				{
					RandomBoxLayout._maxHeight = ascent;
				}
			}
			RandomBoxLayout._sizeGroup.Clear();
		}

		private static void NextLine()
		{
			// Random.Range(1, 3) on ints gives 1 or 2, so each line starts 0.35 or 0.7 further
			// right and moves down by its tallest ascent plus 0.0999.
			RandomBoxLayout._offsetX += Random.Range(1, 3) * 0.35f;
			RandomBoxLayout._currentPosition.x = RandomBoxLayout._offsetX;
			RandomBoxLayout._currentPosition.y -= RandomBoxLayout._maxHeight + RandomBoxLayout._spaceWidth * 0.3f;
			RandomBoxLayout._maxHeight = 0.0f;
		}
	}
}
