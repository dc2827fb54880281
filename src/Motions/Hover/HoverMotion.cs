/*
 * Builds one animated lyric caption: a text mesh for the lyric element, a fill mask for each
 * wrapped line, and thin bars under each word, all placed under one container child. StartMotion
 * lays everything out, scales and places it in one of six screen regions, then chains _Show and
 * _Hide, and the object destroys itself when the last hide tween ends. The lyric may wrap to two
 * lines. In that case a second mesh is built, and each mesh shows only its own line, drawn through
 * the mask with the matching stencil value. OnDestroy cancels the tweens on every created object
 * and destroys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Screen = LyricSpeaker.Graphics.Screen;

using LyricSpeaker.Core;
using LyricSpeaker.Text;

using UnityEngine;

namespace LyricSpeaker.Motions.Hover
{
	/// <summary>
	/// Timing fields come from the parent's sequencer offset and from the gap to the next lyric
	/// element, and they are set in StartMotion before any tween uses them.
	/// </summary>
	public class HoverMotion : MonoBehaviour
	{
		private int _key;
		private Hover _parent;
		private LyricElement _el;
		private GameObject _con;
		private float _initScale;
		private Rect _size;
		private List<LyricTextMesh> _texts = new List<LyricTextMesh>();
		private List<GameObject> _lines = new List<GameObject>();
		private List<GameObject> _masks = new List<GameObject>();
		private LeanTweenType _ease = LeanTweenType.easeInOutExpo;
		private float _lineMargin = 3;
		private int[][] _info;
		private float _dx;
		private float _showTime;
		private float _nextInterval;
		private float _objShowTime;
		private float _startOffset;

		public int lineTypeKey
		{
			get
			{
				// Cycles placements through six slots. 0, 2 and 4 lean left, 1, 3 and 5 lean
				// right, and keys 1 and 4 sit at mid height and get double scale.
				return _key % 6;
			}
		}

		public virtual void StartMotion(Hover parent, LyricElement el, int key)
		{
			this._parent = parent;
			this._el = el;
			this._key = key;
			// _showTime is the gap times 0.4, clamped to the range 0.5 to 0.9. A 1.5 s gap gives
			// 0.6, and the fallback 3 s gap gives 0.9.
			this._objShowTime = this._parent.sequencer.Offset * 0.4f;
			this._nextInterval = this._el.Next != null ? (this._el.Next.Start - this._el.Start) : 3;
			this._showTime = Mathf.Max(Mathf.Min(this._nextInterval * 0.4f, 0.9f), 0.5f);
			this._startOffset = this._showTime * 0.5f;

			// Container for masks, bars and meshes; it is shifted so the text block is centred on
			// this object.
			_con = new GameObject();
			_con.transform.SetParent(transform);
			_con.gameObject.layer = gameObject.layer;

			this._MakeTextMesh();
			// _info is reassigned by the second _MakeTextMesh call, so the layout of both meshes
			// is taken to match.
			if (_info.Length >= 2)
			{
				this._MakeTextMesh();
				this._SetLayoutLine();
			}

			// Fit the block to half the margin width and 30% of its height, enlarge by 1.4, then
			// clamp to the full margin. With a 1800x960 margin and a 440x100 block: 900/440≈2.05,
			// times 1.4≈2.86. For key 1, doubling gives 5.73, which clamps to 1800/440≈4.09.
			Rect marginSize = HoverUtils.ScreenSize();
			marginSize.width -= this._parent.edgeOffset * 2;
			marginSize.height -= this._parent.edgeOffset * 2;
			Rect orgMarginSize = marginSize;
			orgMarginSize.width *= 0.5f;
			orgMarginSize.height *= 0.3f;
			float scale = orgMarginSize.width / _size.width;
			if (_size.height * scale > orgMarginSize.height)
			{
				scale = orgMarginSize.height / _size.height;
			}
			scale *= 1.4f;

			if (this.lineTypeKey == 1 || this.lineTypeKey == 4)
			{
				scale *= 2;
			}
			if (_size.width * scale > marginSize.width)
			{
				scale = marginSize.width / _size.width;
			}
			if (_size.height * scale > marginSize.height)
			{
				scale = marginSize.height / _size.height;
			}
			
			transform.localScale = new Vector3(scale, scale, scale);
			_con.transform.localPosition = new Vector3(-_size.width * 0.5f, _texts[0].Height * 0.5f, 0);

			// Left slots get x in [-0.25W, 0] and right slots get [0, 0.25W]. Top and bottom slots
			// sit at ±30% of the margin height, pulled inward by up to 1%.
			float rangeX, offsetX = 0, offsetY = 0;
			rangeX = marginSize.width * 0.25f;
			float rangeY = marginSize.height * 0.01f;
			switch (this.lineTypeKey)
			{
				case 0:
					offsetX = -marginSize.width * 0.25f + UnityEngine.Random.Range(0, rangeX);
					offsetY = orgMarginSize.height - UnityEngine.Random.Range(0, rangeY);
					break;

				case 1:
					offsetX = marginSize.width * 0.25f - UnityEngine.Random.Range(0, rangeX);
					offsetY = 0;
					break;

				case 2:
					offsetX = -marginSize.width * 0.25f + UnityEngine.Random.Range(0, rangeX);
					offsetY = -orgMarginSize.height + UnityEngine.Random.Range(0, rangeY);
					break;

				case 3:
					offsetX = marginSize.width * 0.25f - UnityEngine.Random.Range(0, rangeX);
					offsetY = orgMarginSize.height - UnityEngine.Random.Range(0, rangeY);
					break;

				case 4:
					offsetX = -marginSize.width * 0.25f + UnityEngine.Random.Range(0, rangeX);
					offsetY = 0;
					break;

				case 5:
					offsetX = marginSize.width * 0.25f - UnityEngine.Random.Range(0, rangeX);
					offsetY = -orgMarginSize.height + UnityEngine.Random.Range(0, rangeY);
					break;
			}

			// Half the scaled width; x is then pushed back so the block's edges stay inside the
			// margin.
			float extentW = _size.width * scale * 0.5f;

			if (offsetX + extentW >= marginSize.width * 0.5f)
			{
				offsetX = marginSize.width * 0.5f - extentW;
			}

			if (offsetX - extentW <= marginSize.width * -0.5f)
			{
				offsetX = marginSize.width * -0.5f + extentW;
			}

			transform.localPosition = new Vector3(offsetX, offsetY, 0);

			// One mask per wrapped line, sized from the line rectangle and anchored at the
			// top-left of the line's first element. The stencil value key*2+i matches the mesh
			// made with the same index in _MakeTextMesh.
			for (int i = 0; i < _info.Length; i++)
			{
				Rect rect = _GetLineSize(_texts[0], _info, i);
				GameObject inst = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Motions/Hover/HoverMask"));
				inst.layer = gameObject.layer;
				inst.transform.SetParent(_con.transform);
				inst.transform.localEulerAngles = new Vector3(-90, 0, 0);
				inst.transform.localScale = new Vector3(rect.width * 0.1f, 1, rect.height * 0.1f + this._lineMargin * 1);

				string shader = "Custom/HoverMask1";
				if (i != 0)
				{
					shader = "Custom/HoverMask2";
				}
				inst.GetComponent<MeshRenderer>().material = new Material(Shader.Find(shader));

				LyricTextMeshElement target = this._texts[0][_info[i][0]];
				inst.transform.localPosition = new Vector3(target.transform.localPosition.x + rect.width * 0.5f, target.transform.localPosition.y - rect.height * 0.5f, target.transform.localPosition.z);
				inst.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_Stencil", this._key * 2 + i);

				inst.AddComponent<HoverAutoDispose>();
				this._masks.Add(inst);
			}

			this._SetWordLine(this._texts[0], this._info);
			this._Show(() =>
			{
				this._Hide(() =>
				{
					Destroy(this.gameObject);
				});
			});
		}

		/// <summary>
		/// Each target position is read into a tween before the object is moved away, so every
		/// tween returns the object to its laid-out place. Bars start two scaled screen widths to
		/// the left. Words start above or below their place, alternating by word index, offset by
		/// mesh height plus 60. The whole object grows from 35% scale, and its completion runs the
		/// callback.
		/// </summary>
		private void _Show(Action callback)
		{
			this._visibleText(false);
			_initScale = this.transform.localScale.x * 0.35f;
			float delay = 0;
			foreach (GameObject m in this._lines)
			{
				LeanTween.moveLocalX(m, m.transform.localPosition.x, this._objShowTime).setDelay(delay).setEase(this._ease);
				delay += 0.001f;
				m.transform.localPosition = new Vector3(m.transform.localPosition.x - HoverUtils.ScreenSize().width * 2 * (1 / this._initScale), m.transform.localPosition.y, m.transform.localPosition.z);
			}

			float t = this._objShowTime * 0.5f;
			for (int l = 0; l < _info.Length; l++)
			{
				for (int s = 0; s < _info[l].Length; s++)
				{
					foreach (LyricTextMesh lineText in this._texts)
					{
						LyricTextMeshElement target = lineText[_info[l][s]];
						LeanTween
							.moveLocalY(target.gameObject, target.transform.localPosition.y, this._objShowTime)
							.setDelay(t)
							.setOnStart(() =>
							{
								this._visibleText(true);
							})
							.setOnComplete(() =>
							{
								this._clearMask();
							})
							.setEase(this._ease);
						float offset = this._GetMeshHeight(target) + this._lineMargin * 2 * 10;
						target.transform.localPosition = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y + (s % 2 != 0 ? 1 : -1) * offset, target.transform.localPosition.z);
					}
				}
			}
            
			// The delay starts the growth half of _showTime before the sequencer offset elapses.
			LeanTween.scale(this.gameObject, this.transform.localScale, this._showTime).setDelay(this._parent.sequencer.Offset - this._startOffset).setEase(this._ease).setOnComplete(callback);
			this.transform.localScale = new Vector3(_initScale, _initScale, _initScale);
		}

		/// <summary>
		/// Waits for the gap to the next lyric minus _showTime, capped at 4 s while the parent is
		/// waiting. A shrink back to _initScale runs only when time is at least 1 and the parent is
		/// not waiting; otherwise time counts as zero. Bars then slide left and words slide right,
		/// and the last word of the last mesh carries the callback.
		/// </summary>
		private void _Hide(Action callback)
		{
			int rand = 0;

			float delay2 = Mathf.Max(0, this._nextInterval - this._showTime);
			float delay = delay2;

			float time = this._showTime;
			float offset = Mathf.Min(delay2, delay);
			if (_parent.isWait)
			{
				offset = Mathf.Min(offset, 4);
			}

			if (time >= 1 && !_parent.isWait)
			{
				LeanTween.scale(gameObject, new Vector3(_initScale, _initScale, _initScale), time).setDelay(offset).setEase(_ease);
			}
			else
			{
				time = 0;
			}

			offset += time;
			if (rand != 0)
			{
				offset = offset - time * 0.5f;
			}
			float scaleOffset = HoverUtils.ScreenSize().width * 2 * (1 / _initScale);
			foreach (GameObject m in this._lines)
			{
				LeanTween.moveLocalX(m, m.transform.localPosition.x - scaleOffset, this._objShowTime).setDelay(offset).setEase(this._ease);
			}
			for (int i = 0; i < this._texts.Count; i++)
			{
				LyricTextMesh lineText = this._texts[i];
				for (int l = 0; l < lineText.ChildCount; l++)
				{
					LyricTextMeshElement target = lineText[l];

					LTDescr desc = LeanTween
						.moveLocalX(target.gameObject, target.transform.localPosition.x + scaleOffset, this._objShowTime)
						.setDelay(offset)
						.setEase(this._ease);
					if (i == this._texts.Count - 1 && l == lineText.ChildCount - 1)
					{
						desc.setOnComplete(callback);
					}
				}
            }
		}

		/// <summary>
		/// Runs when each word's drop-in ends. It sets the meshes' stencil compare to 8 and hides
		/// the masks, so text shows without masking from then on.
		/// </summary>
		private void _clearMask()
		{
			foreach (LyricTextMesh lineText in this._texts)
			{
				lineText.SharedMaterial.SetFloat("_StencilComp", 8);
			}
			foreach (GameObject mask in this._masks)
			{
				mask.SetActive(false);
			}
		}

		private void _visibleText(bool isVisible)
		{
			foreach (LyricTextMesh lineText in this._texts)
			{
				lineText.gameObject.SetActive(isVisible);
			}
			foreach (GameObject mask in this._masks)
			{
				mask.SetActive(isVisible);
			}
		}

		/// <summary>
		/// For every word, adds a bar with random opacity: fully opaque about 20% of the time,
		/// otherwise 0.2 to 0.6. Bars sit half a step below or above the line's first element,
		/// alternating by word index.
		/// </summary>
		private void _SetWordLine(LyricTextMesh mesh, int[][] info)
		{
			for (int i = 0; i < info.Length; i++)
			{
				LyricTextMeshElement start = mesh[info[i][0]];
				for (int j = 0; j < info[i].Length; j++)
				{
					LyricTextMeshElement target = mesh[info[i][j]];
					GameObject inst = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Motions/Hover/HoverLine"));
					inst.layer = gameObject.layer;
					inst.transform.SetParent(_con.transform);
					inst.transform.localEulerAngles = new Vector3(-90, 0, 0);

					MeshRenderer mr = inst.GetComponent<MeshRenderer>();
					mr.material = new Material(Shader.Find("Lyric Speaker/Color"));
					Color color = new Color(1, 1, 1, 1);
					if (UnityEngine.Random.Range(0f, 1) <= 0.2f)
					{
						color.a = 1.0f;
					}
					else
					{
						color.a = UnityEngine.Random.Range(0.2f, 0.6f);
					}
					mr.sharedMaterial.SetColor("_Color", color);

					inst.AddComponent<HoverAutoDispose>();
					float scale = target.transform.localScale.x;
					float lineWidth = 1.25f;
					float h = this._GetMeshHeight(target);
					float offsetY = start.transform.localPosition.y - h * 0.5f;
					offsetY += (h + lineWidth * 5 + this._lineMargin * 10) * (j % 2 == 0 ? -0.5f : 0.5f);
					// The width term reduces to twice the bounds centre x times scale. The factor
					// 0.1 matches the scaling used for the masks.
					inst.transform.localScale = new Vector3((target.Width * scale - (target.Width * scale - target.MeshBounds.center.x * scale * 2)) * 0.1f, 1, lineWidth);
					inst.transform.localPosition = new Vector3(target.transform.localPosition.x + target.MeshBounds.center.x * scale, offsetY, target.transform.localPosition.z);
					this._lines.Add(inst);
				}
			}
		}

		/// <summary>
		/// Shifts every element of lines after the first right by _dx, which is half that line's
		/// width capped at 10% of screen width. _dx keeps the last computed value and is added to
		/// the block width.
		/// </summary>
		private void _SetLayout(LyricTextMesh mesh, int[][] info)
		{
			for (int i = 0; i < info.Length; i++)
			{
				Rect size = this._GetLineSize(mesh, info, i);

				for (int j = 0; j < info[i].Length; j++)
				{
					if (i > 0)
					{
						this._dx = Mathf.Min(size.width * 0.5f, HoverUtils.ScreenSize().width * 0.1f);
						int key = info[i][j];
						LyricTextMeshElement element = mesh[key];
						element.transform.localPosition = new Vector3(element.transform.localPosition.x + this._dx, element.transform.localPosition.y, element.transform.localPosition.z);
					}
				}
			}
		}

		/// <summary>
		/// Height is the tallest element in the line. Width is the absolute x of the last element
		/// plus its scaled width, so it depends on the top-left origin.
		/// </summary>
		private Rect _GetLineSize(LyricTextMesh mesh, int[][] info, int line)
		{
			Rect rect = new Rect();
			for (int i = 0; i < info[line].Length; i++)
			{
				int key = info[line][i];
				LyricTextMeshElement element = mesh[key];
				rect.height = Mathf.Max(rect.height, _GetMeshHeight(element));
			}

			int last = info[line][info[line].Length - 1];
			LyricTextMeshElement target = mesh[last];
			rect.width = Mathf.Abs(target.transform.localPosition.x) + target.Width * target.transform.localScale.x;
			return rect;
		}

		/// <summary>
		/// Only used for two meshes: mesh j keeps line j visible and hides every other line by
		/// setting alpha 0.
		/// </summary>
		private void _SetLayoutLine()
		{
			for (int j = 0; j < this._texts.Count; j++)
			{
				for (int i = 0; i < _info.Length; i++)
				{
					for (int k = 0; k < _info[i].Length; k++)
					{
						LyricTextMeshElement target = this._texts[j][_info[i][k]];
						if (j != i)
						{
							target.Alpha = 0;
						}
					}
				}
			}
		}

		private float _GetMeshHeight(LyricTextMeshElement m)
		{
			return m.VisibleHeight * m.transform.localScale.y;
		}

		private void _MakeTextMesh()
		{
			// The stencil reference is _key*2 plus the mesh's index, and it pairs with the mask of
			// the same line index.
			LyricTextMesh mesh = LyricTextMesh.Create(_el, this._parent.atlas, 100, LyricTextMeshOrigin.TopLeft, _parent.tracking);

			mesh.transform.SetParent(this._con.transform);
			mesh.gameObject.layer = gameObject.layer;
			mesh.SharedMaterial.SetFloat("_Stencil", _key * 2 + _texts.Count);
			mesh.SharedMaterial.SetFloat("_StencilComp", 3);
			mesh.SharedMaterial.SetFloat("_ZTest", 8);
			HoverUtils.SetColor(mesh, Color.white);

			int maxWidth = 220;

			// Wraps to two lines only when the element has more than two children and its data is
			// longer than 13.
			_info = Layout.BreakToLines(mesh, this._el.Children.Length > 2 && this._el.Data.Length > 13 ? 2 : 1, maxWidth);

			Vector3 rect = Layout.JustifyAndResize(mesh, _info, maxWidth);

			this._SetLayout(mesh, _info);

			this._size.width = rect.x + _dx;
			this._size.height = rect.y;
			_texts.Add(mesh);
		}
		/// <summary>
		/// The lists are nulled after cleanup so repeated destruction skips them.
		/// </summary>
		private void OnDestroy()
		{
			this._parent = null;
			this._el = null;
			if (this._lines != null)
			{
				foreach (GameObject line in this._lines)
				{
					LeanTween.cancel(line);
					UnityEngine.Object.Destroy(line);
				}
				this._lines = null;
			}
			if (this._masks != null)
			{
				foreach (GameObject mask in _masks)
				{
					LeanTween.cancel(mask);
					UnityEngine.Object.Destroy(mask);
				}
				this._masks = null;
			}
			if (this._texts != null)
			{
				foreach (LyricTextMesh lineText in this._texts)
				{
					LeanTween.cancel(lineText.gameObject);
					UnityEngine.Object.Destroy(lineText);
				}
				this._texts = null;
			}
			if (this._con != null)
			{
				UnityEngine.Object.Destroy(this._con);
				this._con = null;
			}
		}
	}
}
