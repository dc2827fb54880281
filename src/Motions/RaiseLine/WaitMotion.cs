/*
 * Builds one idle wait animation. StartMotion hides the object, places it below the virtual screen
 * and tweens it upward over Offset × waitMotionSpeed seconds after the given delay. The object is
 * activated when the tween starts, and stage-out is reported when it ends. Its Y rotation steps by
 * -90° for each unshown wait motion. One of three random shape layouts is then built, each
 * finishing with extra shapes from SetShapesD. Each shape starts below its target and rises to the
 * target Y.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
	public class WaitMotion : BaseMotion
	{
		float _delay;
		float _stageInTime;
		int _blankFreq = 5;

		public void StartMotion(RaiseLine parent, float offset = 0f, bool isFrist = false)
		{
			_isFirst = isFrist;
			_isWait = true;
			_parent = parent;
			_SetRotMotionTime();
			var time = _parent.sequencer.Offset;
			var stageInTime = _parent.sequencer.Offset * _parent.waitMotionSpeed;
			// The start callback is scheduled Offset seconds after this motion's own delay.
			_SetStartCallBack(offset + time);

			gameObject.SetActive(false);
			// Starts at -1188 units and rises to +1080, so it crosses the whole view.
			transform.localPosition = new Vector3(0, -Utils.ScreenSize().height * 1.1f, 0f);
			LeanTween.moveLocalY(gameObject, Utils.ScreenSize().height * 1f, stageInTime).
				setEase(LeanTweenType.linear).
				setDelay(offset).setOnStart(
				() =>
				{
					// _isStart is set even when hidden, which lets Hide decide later whether to
					// deactivate.
					_isStart = true;
					if (!_isHide)
					{
						gameObject.SetActive(true);
					}
				}).setOnComplete(
				() =>
				{
					_eStageOut();
				});

			// A count of 1 gives -90°, and a count of 2 gives -180°.
			var num = _parent.NoShowedWaitNum() - 1;
			_rot = -90f + num * -90f;
			transform.rotation = Quaternion.Euler(new Vector3(0, _rot, 0f));

			// The shapes wait Offset seconds, then rise over 0.9 of offset plus Offset.
			_delay = time;
			_stageInTime = offset + time;

			_shapes = new List<Shape>();

			// The integer range gives 0, 1 or 2 with equal chance, and 2 falls to layout C.
			var pat = Random.Range(0, 3);
			switch (pat)
			{
				case 0:
					{
						SetShapesA();
						break;
					}
				case 1:
					{
						SetShapesB();
						break;
					}
				default:
					{
						SetShapesC();
						break;
					}
			}

		}

		/// <summary>
		/// A grid of 3–5 by 3–5 points spaced 5–20% of the width apart around a random centre. Only
		/// points that pass _ContainPoint become shapes, each dropped 1–50% of the height below its
		/// target.
		/// </summary>
		public void SetShapesA()
		{
			var sc = Utils.ScreenSize();
			var center = new Vector2(Random.Range(-sc.width * 0.25f, sc.width * 0.25f), Random.Range(-sc.height * 0.15f, sc.height * 0.15f));
			var size = Random.Range(3f, 5f);

			var gridX = Random.Range(3, 6);
			var gridY = Random.Range(3, 6);
			var margin = sc.width * Random.Range(0.05f, 0.2f);
			for (int gX = 0; gX < gridX; ++gX)
			{
				for (int gY = 0; gY < gridY; ++gY)
				{
					// The 0.65 factor shifts the grid left and down. For example, 4 columns with a
					// margin of 100 give x from -260 to 40 around the centre.
					var pos = new Vector3(gX * margin - margin * gridX * 0.65f + center.x,
										  gY * margin - margin * gridY * 0.65f + center.y,
										  Random.Range(-sc.height * 2, sc.height * 2));
					if (_ContainPoint(sc, pos))
					{
						var f = MakeShape(size, Utils.Hit(_blankFreq));
						LeanTween.moveLocalY(f, pos.y, _stageInTime * 0.9f).setDelay(_delay);
						pos.y -= Random.Range(sc.height * 0.01f, sc.height * 0.5f);
						f.transform.localPosition = pos;
						var shape = new Shape(f);
						_shapes.Add(shape);
					}
				}
			}
			SetShapesD();
		}

		/// <summary>
		/// One horizontal row of 15–24 shapes at a random height within ±10% of the screen height,
		/// centred by subtracting half the row length. Points outside the horizontal half-width are
		/// skipped.
		/// </summary>
		public void SetShapesB()
		{
			var sc = Utils.ScreenSize();
			var size = Random.Range(3f, 7f);

			var num = Random.Range(15, 25);
			var gX = Random.Range(-sc.height * 0.1f, sc.height * 0.1f);
			var margin = sc.width * Random.Range(0.075f, 0.1f);
			for (int gY = 0; gY < num; ++gY)
			{
				var pos = new Vector3(gY * margin - num * margin * 0.5f,
									  gX,
									  Random.Range(-sc.height * 2, sc.height * 2));
				if (pos.x > -sc.width * 0.5f && pos.x < sc.width * 0.5f)
				{
					var f = MakeShape(size, Utils.Hit(_blankFreq));
					LeanTween.moveLocalY(f, pos.y, _stageInTime * 0.9f).setDelay(_delay);
					pos.y -= Random.Range(sc.height * 0.01f, sc.height * 0.75f);
					f.transform.localPosition = pos;
					var shape = new Shape(f);
					_shapes.Add(shape);
				}
			}
			SetShapesD();
		}

		/// <summary>
		/// Points walk quarter turns around a random centre, and the radius grows by margin every
		/// fourth point, so each ring puts four shapes on the up, right, down and left axes. The
		/// final point, at i = 30, sits at the centre with radius 0.
		/// </summary>
		public void SetShapesC()
		{
			var sc = Utils.ScreenSize();
			var center = new Vector2(Random.Range(-sc.width * 0.25f, sc.width * 0.25f), Random.Range(-sc.height * 0.4f, sc.height * 0.1f));
			var size = Random.Range(3f, 7f);

			var radius = 0f;
			var margin = sc.width * Random.Range(0.075f, 0.1f);
			var cntMax = 30;
			for (int i = 0; i <= cntMax; ++i)
			{
				if (i % 4 == 0)
				{
					radius += margin;
				}

				if (i == cntMax)
				{
					radius = 0;
				}

				var angle = Mathf.PI * 0.5f * i;
				var pos = new Vector3(center.x + Mathf.Sin(angle) * radius,
									  center.y + Mathf.Cos(angle) * radius,
									  Random.Range(-sc.height * 2, sc.height * 2));
				if (_ContainPoint(sc, pos))
				{
					var f = MakeShape(size, Utils.Hit(_blankFreq));
					LeanTween.moveLocalY(f, pos.y, _stageInTime * 0.9f).setDelay(_delay);
					// Points on the vertical axis drop a fixed 20% of the height; the others drop
					// a random 5–75%.
					if (pos.x >= center.x - 1 && pos.x <= center.x + 1)
					{
						pos.y -= sc.height * 0.2f;
					}
					else
					{
						pos.y -= Random.Range(sc.height * 0.05f, sc.height * 0.75f);
					}
					f.transform.localPosition = pos;
					var shape = new Shape(f);
					_shapes.Add(shape);
				}
			}
			SetShapesD();
		}

		/// <summary>
		/// Adds 3–6 scattered shapes. One in three is six times larger and raised by a quarter of
		/// the height. No drop is applied, so their Y tween ends where they start.
		/// </summary>
		public void SetShapesD()
		{
			var sc = Utils.ScreenSize();
			var num = Random.Range(3, 7);
			for (int i = 0; i < num; ++i)
			{
				var pos = _GetBlackPos();

				if (_ContainPoint(sc, pos))
				{
					var size = Random.Range(3f, 5f);
					if (Utils.Hit(3))
					{
						size *= 6;
						pos.y += sc.height * 0.25f;
					}
					var f = MakeShape(size, Utils.Hit(_blankFreq));
					LeanTween.moveLocalY(f, pos.y, _stageInTime * 0.9f).setDelay(_delay);
					f.transform.localPosition = pos;
					var shape = new Shape(f);
					_shapes.Add(shape);
				}
			}
		}

		/// <summary>
		/// _isHide stops the start callback from activating it. A started motion stays visible only
		/// when _rot is zero or positive.
		/// </summary>
		public void Hide()
		{
			_isHide = true;
			if (!_isStart || _rot < 0)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
