/*
 * Shows a lyric line parented to the camera at a fixed depth, split into rows by
 * Layout.BreakToLines when that returns a grouping, with every character hidden at first. As each
 * word or character starts, it appears at once with a circle that expands while its stroke thins.
 * When the last word or character of the line starts, MoveToSingleLine slides all words into one
 * row, draws a slash beside each word and tweens the line scale to lineScale. Dispose flies the
 * mesh off screen toward the given direction while rotating it, then destroys it.
 */
using UnityEngine;
using LyricSpeaker.Text;
using System.Linq;
using System;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Depressed{
	internal class Motion2A:SubMotion{
		int[][] _groupInfo;
		float lineScale = 0;
		public override void Dispose(Vector2 direction){
			OnHide(_mesh,0,direction);
			base.Dispose(direction);
		}
		public override void OnLineStart(Core.LyricElement line,SDFFontSubsetAtlas atlas){
			base.OnLineStart(line,atlas);
			var text = _mesh;

			var trans = text.transform;
			trans.SetParent(_parent.CameraTransform,false);
			trans.localPosition = new Vector3(0,0,Depressed.CameraZ);
			// Stored before Align runs. MoveToSingleLine uses it as the final scale when the rows
			// are merged.
			lineScale = GetAspect(text)*0.6f;

			_groupInfo = Text.Layout.BreakToLines(text,2,float.NaN);
			
			// When BreakToLines returns null, the words keep the layout the base class gave them.
			if(_groupInfo != null)
				Align(text,_groupInfo);

			trans.localScale *= GetAspect(text)*0.6f;

			//align alpha 0
			foreach(var word in text)
				foreach(var character in word)
					character.Alpha = 0;

			SwayIn(text.gameObject,line.Duration);
		}

		void Align(LyricTextMesh mesh,int[][] groupInfo){
			//alignment
			var linesX = groupInfo.Select(group=>{
				//combine all bounds
				var bounds = mesh[group[0]].VisibleGlyphBounds;
				for(var i=1;i<group.Length;++i){
					var bound = mesh[group[i]].VisibleGlyphBounds;
					bound.center += mesh[group[i]].transform.localPosition;
					bounds.Encapsulate(bound);
				}
				return bounds.size.x;
			}).ToList();
			//long line is center
			//short lines are left align with long line
			var standardPos = linesX.Min();
			for(var i=0;i<groupInfo.Length;++i){
				var halfdiff = (mesh.VisibleWidth - linesX[i])/2;
				// Centres each row, then shifts the first row left and the other rows right by a
				// quarter of the shortest row. With a visible width of 400 and rows of 400 and
				// 200, the shifts are -50 and +150.
				halfdiff += i == 0 ? -standardPos*0.25f : standardPos*0.25f;
				foreach(var word in groupInfo[i]){
					mesh[word].transform.localPosition += new Vector3(halfdiff,0,0);
				}
			}

			//recenter all words
			mesh.UpdateBounds();
			var center = new Vector3(-mesh.VisibleGlyphBounds.center.x,-mesh.VisibleGlyphBounds.center.y,0);
			foreach(var element in mesh){
				element.transform.localPosition += center;
			}
		}

		void OnHide(Text.LyricTextMesh mesh,float delay,Vector2 direction){
			var disappearing = LeanTweenType.easeInSine;
			var trans = mesh.gameObject.transform;
			//position
			Vector3 pos,rot;
			// Moves the mesh 1000 units sideways and 1000 units deeper while turning it 90°. Down
			// and any other vector fall through to the downward case.
			if(direction == Vector2.right){
				pos = trans.localPosition + new Vector3(1000,0,1000);
				rot = trans.localEulerAngles + new Vector3(0,-90,0);
			}else if(direction == Vector2.left){
				pos = trans.localPosition + new Vector3(-1000,0,1000);
				rot = trans.localEulerAngles + new Vector3(0,90,0);
			}else if(direction == Vector2.up){
				pos = trans.localPosition + new Vector3(0,1000,1000);
				rot = trans.localEulerAngles + new Vector3(90,0,0);
			}else{
				pos = trans.localPosition + new Vector3(0,-1000,1000);
				rot = trans.localEulerAngles + new Vector3(-90,0,0);
			}
			// Only the move tween destroys the mesh; the rotation runs alongside it for the same
			// 0.2s.
			LeanTween.moveLocal(mesh.gameObject,pos,.2f)
				.setDelay(delay)
				.setEase(disappearing)
				.setDestroyOnComplete(true);
			LeanTween.rotateLocal(mesh.gameObject,rot,.2f)
				.setDelay(delay)
				.setEase(disappearing);
		}

		public override void OnWordStart(Core.LyricElement word){
			base.OnWordStart(word);
			if(CharacterAnimation)return;
			var mesh = WordMesh(word);
			foreach(var ch in mesh)
				ch.Alpha = 1;

			DrawCircleEffect(mesh,mesh.GlyphBounds);

			// When a word has no next word it is the last word of the line, which triggers the
			// merge into one row.
			if(word.Next == null)MoveToSingleLine();
		}
		public override void OnCharacterStart(Core.LyricElement character){
			base.OnCharacterStart(character);
			if(!CharacterAnimation)return;
			var mesh = CharMesh(character);
			mesh.Alpha = 1;

			// Characters that are only whitespace get no circle.
			if(!string.IsNullOrEmpty(character.Data.Trim()))
				DrawCircleEffect(mesh,mesh.GlyphBounds);

			

			// Only the last character of the last word triggers the merge.
			if(character.Next == null && character.Parent.Next == null)MoveToSingleLine();
		}

		void MoveToSingleLine(){
			Vector3 cursor = Vector3.zero;
			// Each word's offset is the sum of the widths of the words before it. Widths of 100,
			// 60 and 80 give offsets of 0, 100 and 160 and a targetWidth of 240.
			var pos = _mesh.Select(word=>{
				var offset = cursor;
				cursor.x += word.GlyphBounds.size.x;
				return offset;
			}).ToList();
			var last = _mesh.Last().GlyphBounds;
			var targetWidth = (pos.Last().x + last.size.x);
			var lastHeight = last.size.y;
			float targetY;
			if(_parent.CharecterAnimation){
				targetY = lastHeight*0.5f;
			}else{
				targetY = (_mesh.FontAtlas.Ascender+_mesh.FontAtlas.Descender)*_mesh.Size;
			}
			
			var words = _mesh.Select(e=>e).ToArray();
			for(var i=0;i<words.Length;++i){
				var element = words[i];
				// Subtracting half of targetWidth centres the row, so the example spans -120 to
				// 120. The z position of each word is kept.
				var offset = new Vector3(-targetWidth*0.5f,targetY,element.transform.localPosition.z);
				var movePos = pos[i] + offset;
				// The slash points upward when the word has to move up to reach its new row.
				DrawSlashEffect(element,movePos,movePos.y - element.transform.localPosition.y>0);
				LeanTween.moveLocal(element.gameObject,movePos,0.16f)
					.setEase(LeanTweenType.easeInOutCubic);
			}
			LeanTween.scale(_mesh.gameObject,Vector3.one * lineScale,0.16f)
				.setEase(LeanTweenType.easeInOutCubic);
		}

		void DrawCircleEffect(LyricTextMeshElement element,Bounds bounds){
			// The radius grows from 0 to 1.2 half-widths while the stroke thins from that value to
			// 0 over 0.35s, and the object is destroyed afterwards.
			var lineWidth = bounds.extents.x*1.2f;
			var go = new GameObject("Circle");
			// A word element is attached through its first child, so the circle follows that
			// child's transform.
			if(element.ChildCount>0)
				go.transform.SetParent(element[0].transform,false);
			else
				go.transform.SetParent(element.transform,false);
			go.transform.localPosition = new Vector3(bounds.extents.x,-bounds.extents.y,0);
			var shape = MakeShape(go,Color.black,ShaderType.Color);
			LeanTween.value(go,0,1,0.35f)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate(value=>{
					shape.Clear();
					shape.Filled = false;
					var width = (1 - value) * lineWidth;
					shape.LineWidth = width;
					shape.Circle(0,0,value*lineWidth);
					shape.Update();
				})
				.setOnComplete(()=>{
					UnityEngine.Object.Destroy(go);
				});
		}

		void DrawSlashEffect(LyricTextMeshElement element,Vector3 position,bool isUp){
			var lineLength = 80f;
			var bounds = element.GlyphBounds;
			var go = new GameObject("Slash");
			go.transform.SetParent(_parent.CameraTransform,false);
			// The slash is attached to the camera rather than to the word, so it stays where the
			// word is heading while the word moves.
			go.transform.localPosition = _mesh.transform.localPosition + position + new Vector3(bounds.size.x,lineLength*0.5f - bounds.extents.y,0);
			var shape = MakeShape(go,Color.black,ShaderType.Color);
			shape.Filled = false;
			shape.LineWidth = 4;
			shape.LineCap = ShapeMeshBuilder.LineCaps.Butt;

			// Upward slashes grow from (-80,-80) toward the origin, and downward slashes grow from
			// the origin to (-80,-80).
			Action<float> firstStep = value=>{
				shape.Clear();
				var v = value*lineLength;
				if(isUp){
					shape.MoveTo(v - lineLength,v - lineLength);
					shape.LineTo(-lineLength,-lineLength);
				}else{
					shape.MoveTo(0,0);
					shape.LineTo(-v,-v);
				}
				shape.Update();
			};
			// Retracts the 80-unit diagonal: upward slashes shrink toward the origin and downward
			// slashes toward (-80,-80). The two phases take 0.15s each.
			Action<float> secondStep = value=>{
				shape.Clear();
				var v = value*lineLength;
				if(isUp){
					shape.MoveTo(0f,0);
					shape.LineTo(v - lineLength,v - lineLength);
				}else{
					shape.MoveTo(-v,-v);
					shape.LineTo(-lineLength,-lineLength);
				}
				shape.Update();
			};
			LeanTween.value(go,0,1,0.15f)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate(firstStep)
				.setOnComplete(()=>{
					LeanTween.value(go,0,1,0.15f)
						.setEase(LeanTweenType.easeOutCubic)
						.setOnUpdate(secondStep)
						.setOnComplete(()=>{
							UnityEngine.Object.Destroy(go);
						});
				});
		}
	}
}
