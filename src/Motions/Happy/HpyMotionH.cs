/*
 * Lays out a lyric phrase as horizontal lines placed screen widths apart, and scrolls the
 * container to each line as it begins, over a black background. StartAnimation measures every
 * child word at one random base size and starts a new line whenever the running width would reach
 * 80% of screen width. It records each line's start offset and duration, then creates an
 * HpyMotionHLine for each line. Each line calls _eStart once when its first word tween starts, and
 * Update adds a decaying leftward drift on top of the tweened position every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionH : HpySubMotion {
		private GameObject _backContainer;
		private HpyShapeBox _bg;
		private List<HpyMotionHLine> _lines;
		private Vector3 _conPos;
		private Vector3 _conOffserPos;

		public HpyMotionH(Happy parent) : base(parent){
			_typp = HpyMotionType.H;
			_CreateContainer(HpyOrigin.TOP_LEFT);
			_lines = new List<HpyMotionHLine>();
		}

		public override void StartAnimation(LyricEventArgs ev){
			_parent.IsBgBlack = true;

			float width = HpyUtil.ScreenSize().x * 0.8f;
			float baseSize = Random.Range(80f, 200f);

			List<string> list = new List<string>();
			List<List<string>> lines = new List<List<string>>();
			List<float> starts = new List<float>();
			starts.Add(0f);
			List<float> times = new List<float>();
			float prevStart = ev.Element.Start;
			float lineWidth = 0f;
			int num = ev.Element.Children.Length;
			for(var i = 0; i < num; i++){
				SDFTextMesh mesh = HpyUtil.SDFText(ev.Element.Children[i].Data, _parent.atlas, baseSize, null, _parent.tracking);
				if(lineWidth + mesh.MaxWidth >= width){
					starts.Add(ev.Element.Children[i].Start-ev.Element.Start);
					lines.Add(new List<string>(list));
					times.Add(ev.Element.Children[i].Start-prevStart);
					prevStart = ev.Element.Children[i].Start;
					lineWidth = 0f;
					list = new List<string>();
				}
				list.Add(mesh.Text);
				lineWidth += mesh.MaxWidth;
				GameObject.Destroy(mesh.gameObject);
			}
			lines.Add(new List<string>(list));
			// The final line's duration runs to the End of the last child, not to another word's
			// Start.
			times.Add(ev.Element.Children[num-1].End-prevStart);

			Rect rect = new Rect(0f, 0f, width, baseSize);
			int k = 0;
			foreach(List<string> _line in lines){
				// The id is _lines.Count, so it matches the index _eStart uses to find the line.
				HpyMotionHLine line = new HpyMotionHLine(_lines.Count, rect, _line, times[k], starts[k], _container, _parent);
				line.Start(_eStart);
				_lines.Add(line);
				k++;
				_num++;
			}

			_BgBlack();
		}

		private void _eStart(int id){
			HpyMotionHLine line = _lines[id];

			_conOffserPos.x = 0f;
			_conOffserPos.y = 0f;
			Vector2 off = new Vector2(0f, Random.Range(-line.height*0.75f, line.height*0.75f));

			// Targets the opposite of the line's placement offset, moved half a screen further
			// left, with a random vertical shift of up to ±0.75 line height.
			LeanTween.value(_container, _container.transform.localPosition,  new Vector3(-(id+1)*HpyUtil.ScreenSize().x - HpyUtil.ScreenSize().x * 0.5f + off.x, HpyUtil.ScreenSize().y * 0.5f + off.y, 0f), line.time*0.5f)
				.setDelay(line.time*0.1f)
				.setEase(LeanTweenType.easeOutExpo)
				.setOnUpdate((Vector3 v)=>{_OnUpdate(v);});

			// _conPos is reset to the current position and the drift offset is cleared, so
			// applying Update at once leaves the container where it is.
			_conPos.x = _container.transform.localPosition.x;
			_conPos.y = _container.transform.localPosition.y;
			this.Update();
		}

		private void _BgBlack(){
			if(_backContainer != null)return;
			_backContainer = _CreateGameObject(_parent.backObjID);
			_bg = new HpyShapeBox(new Rect(0f, 0f, HpyUtil.ScreenSize().x, HpyUtil.ScreenSize().y), _backContainer, HpyShapeColorType.BLACK, HpyOrigin.CENTER, 1f, 0.5f);
		}

		private void _OnUpdate(Vector3 value){
			_conPos.x = value.x;
			_conPos.y = value.y;
		}

		public override void Update(){
			// The drift steps 0.75 left each frame and then decays by 0.995, settling where x = (x
			// − 0.75) × 0.995, which gives about −149.25 units.
			_conOffserPos.x -= 0.75f;
			_conOffserPos.y -= 0f;
			_conOffserPos.x *= 0.995f;
			_container.transform.localPosition =  new Vector3(_conPos.x+_conOffserPos.x, _conPos.y+_conOffserPos.y, _conPos.z);
		}

		public override void Dispose(){
			if(_bg != null){
				_bg.Dispose();
				_bg = null;
			}
			if(_backContainer != null){
				GameObject.Destroy(_backContainer);
				_backContainer = null;
			}
			if(_lines != null){
				foreach(HpyMotionHLine line in _lines){
					line.Dispose();
				}
				_lines = null;
			}
			base.Dispose();
		}
	}
}
