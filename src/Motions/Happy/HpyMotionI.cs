/*
 * Lays out a lyric phrase as centred lines stacked downward and scrolls the container up so that
 * each line is centred as it starts. StartAnimation breaks the words into lines at a fixed size of
 * 130 once the running width would reach 80% of screen width, joining each line's words into one
 * string. It records each line's start offset and duration for an HpyMotionILine. Each line calls
 * _eStart once when it begins, and Update adds a decaying upward drift every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionI : HpySubMotion {
		private List<HpyMotionILine> _lines;
		private Vector3 _conPos;
		private Vector3 _conOffserPos;

		public HpyMotionI(Happy parent) : base(parent){
			_typp = HpyMotionType.I;
			_CreateContainer(HpyOrigin.CENTER);
			_lines = new List<HpyMotionILine>();
		}

		public override void StartAnimation(LyricEventArgs ev){
			_parent.IsBgBlack = false;

			float width = HpyUtil.ScreenSize().x * 0.8f;
			int baseSize = 130;

			string buffer = "";
			List<string> list = new List<string>();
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
					list.Add(buffer);
					times.Add(ev.Element.Children[i].Start-prevStart);
					prevStart = ev.Element.Children[i].Start;
					lineWidth = 0f;
					buffer = "";
				}
				buffer += mesh.Text;
				lineWidth += mesh.MaxWidth;
				GameObject.Destroy(mesh.gameObject);
			}
			list.Add(buffer);
			// The last line's duration runs to the End of the final child.
			times.Add(ev.Element.Children[num-1].End-prevStart);

			Vector2 space = new Vector2(0f, HpyUtil.ScreenSize().y*0.1f);
			Rect sdfFontSixe = new Rect(0f, 0f, width, baseSize);
			int k = 0;
			foreach(string text in list){
				HpyMotionILine line = new HpyMotionILine(_lines.Count, text, starts[k], _container, _parent, sdfFontSixe, times[k]);
				line.Start(_eStart);
				if(_lines.Count > 0){
					HpyMotionILine prev = _lines[_lines.Count-1];
					// Each line is centred horizontally at half its width. Lines after the first
					// sit below the previous line by their own height plus 10% of screen height.
					line.transform.localPosition = new Vector3(-line.width*0.5f, prev.transform.localPosition.y-line.height-space.y, 0f);
				}else{
					line.transform.localPosition = new Vector3(-line.width*0.5f, 0f, 0f);
				}
				
				_lines.Add(line);
				k++;
				_num++;
			}
		}

		private void _eStart(int id){
			HpyMotionILine line = _lines[id];

			_conOffserPos.x = 0f;
			_conOffserPos.y = 0f;

			// Negating the line's y and subtracting half its height brings that line's middle to
			// the container origin.
			float y = line.transform.localPosition.y*-1f - line.height*0.5f;
			LeanTween.cancel(_container);
			LeanTween.value(_container, _container.transform.localPosition,  new Vector3(0f, y, 0f), line.time*0.5f)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate((Vector3 v)=>{_OnUpdate(v);});
			
			_conPos.x = _container.transform.localPosition.x;
			_conPos.y = _container.transform.localPosition.y;
			// If the container is already above the target, the new tween is cancelled, so the
			// container never scrolls back down.
			if(_container.transform.localPosition.y > y){
				LeanTween.cancel(_container);
			}
			this.Update();
		}

		private void _OnUpdate(Vector3 value){
			_conPos.x = value.x;
			_conPos.y = value.y;
		}

		public override void Update(){
			// The drift settles where y = (y + 0.75) × 0.995, which is about +149.25 units.
			_conOffserPos.y += 0.75f;
			_conOffserPos.y *= 0.995f;
			_container.transform.localPosition =  new Vector3(_conPos.x+_conOffserPos.x, _conPos.y+_conOffserPos.y, _conPos.z);
		}

		public override void Dispose(){
			if(_lines != null){
				foreach(HpyMotionILine line in _lines){
					line.Dispose();
				}
				_lines = null;
			}
			base.Dispose();
		}
	}
}
