/*
 * Draws a looping idle pattern of horizontal bars for a Hover parent. SetupMotion must run first
 * because it creates the container that StartMotion places bars under. StartMotion replaces any
 * old bars with 1 to 3 random rows of 2 to 4 bars, places the group at a random offset, slides
 * them in from the left, then slides them out to the right. When the hide finishes, it restarts
 * only while the parent's isWait is set. OnDestroy cancels and destroys the bars and the
 * container.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace LyricSpeaker.Motions.Hover
{
	public class HoverWait : MonoBehaviour
	{
		private Hover _parent;
		private List<GameObject> _lines = new List<GameObject>();
		private GameObject _con;
		private LeanTweenType _ease = LeanTweenType.easeInOutExpo;

		public virtual void SetupMotion(Hover parent)
		{
			this._parent = parent;

			_con = new GameObject();
			_con.transform.SetParent(transform);
			_con.gameObject.layer = gameObject.layer;
		}

		private void _Show(Action callback, float delay)
		{
			// Reversal makes the last-built bar enter first, each one 0.02 s after the previous.
			// The completion callback sits on the final tween, so it runs once the latest-starting
			// slide finishes.
			this._lines.Reverse();
			int count = 0;
			foreach (GameObject m in this._lines)
			{
				var desc = LeanTween.moveLocalX(m, m.transform.localPosition.x, 1f).setDelay(delay).setEase(this._ease);
				delay += 0.02f;
				m.transform.localPosition = new Vector3(m.transform.localPosition.x - HoverUtils.ScreenSize().width * 2, m.transform.localPosition.y, m.transform.localPosition.z);

				if (count == this._lines.Count - 1)
				{
					desc.setOnComplete(callback);
				}
				count++;
			}
		}

		private void _Hide(Action callback)
		{
			int count = 0;
			// Exits start after 0.5 s, staggered by 0.01 s, and the last bar's tween carries the
			// callback.
			float delay = 0.5f;
			foreach (GameObject m in this._lines)
			{
				var desc = LeanTween.moveLocalX(m, m.transform.localPosition.x + HoverUtils.ScreenSize().width * 2, 1f).setDelay(delay).setEase(this._ease);
				delay += 0.01f;

				if (count == this._lines.Count - 1)
				{
					desc.setOnComplete(callback);
				}
				count++;
			}
		}

		public void StartMotion(float delay = 0)
		{
			if (this._lines != null)
			{
				foreach (GameObject line in this._lines)
				{
					Destroy(line);
				}
				this._lines = null;
			}

			this._lines = new List<GameObject>();
			// Integer Range excludes the upper bound, so rows span 1 to 3 and columns span 2 to 4.
			var rows = UnityEngine.Random.Range(1, 4);

			for (int row = 0; row < rows; row++)
			{
				float x = UnityEngine.Random.Range(-50f, 20);

				int cols = UnityEngine.Random.Range(2, 5);
				float y = UnityEngine.Random.Range(100, 200f);
				for (int col = 0; col < cols; col++)
				{
					GameObject inst = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Motions/Hover/HoverLine"));
					inst.layer = gameObject.layer;
					inst.transform.SetParent(_con.transform);
					inst.transform.localEulerAngles = new Vector3(-90, 0, 0);
					MeshRenderer mr = inst.GetComponent<MeshRenderer>();
					mr.material = new Material(Shader.Find("Lyric Speaker/Color"));

					Color color = new Color(1, 1, 1, 1);
					// Alpha drawn from 0.3 to 2 is capped at 1, so about 59% of bars are fully
					// opaque.
					color.a = Mathf.Min(1, UnityEngine.Random.Range(0.3f, 2f));

					mr.sharedMaterial.SetColor("_Color", color);

					inst.AddComponent<HoverAutoDispose>();

					float width = UnityEngine.Random.Range(10f, 25f);
					inst.transform.localScale = new Vector3(width, 1, 0.85f);
					// Each bar is centred on its span, and x advances by width plus a 1 to 8 gap;
					// positions are multiplied by 10.
					inst.transform.localPosition = new Vector3((x + width * 0.5f) * 10, row * y, 0);

					x += width + UnityEngine.Random.Range(1f, 8f);

					this._lines.Add(inst);
				}
			}

			Rect rect = HoverUtils.ScreenSize();
			transform.localPosition = new Vector3(UnityEngine.Random.Range(-rect.width * 0.25f, rect.width * 0.1f), UnityEngine.Random.Range(-rect.height * 0.02f, rect.height * 0.02f), 0);

			this._Show(() =>
			{
				this._Hide(() =>
				{
					if (this._parent.isWait)
					{
						this.StartMotion();
					}
				});
			}, delay);
		}
		private void OnDestroy()
		{
			this._parent = null;
			if (this._lines != null)
			{
				foreach (GameObject line in _lines)
				{
					LeanTween.cancel(line);
					UnityEngine.Object.Destroy(line);
				}
				this._lines = null;
			}
			if (this._con != null)
			{
				UnityEngine.Object.Destroy(this._con);
				this._con = null;
			}
		}
	}
}
