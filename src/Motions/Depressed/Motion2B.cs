/*
 * Lays out one lyric line, splitting it into two rows when the line breaker returns groups, fits
 * it in front of the camera and fades each character in as it starts. OnLineStart builds the
 * layout and stores the row groups in _groupInfo and the text width in lineWidth. OnWordStart
 * watches for the first word of the second row and then runs Animate1stLine, which drops the top
 * row into place and sweeps two underlines built by MakeUnderLine. The whole text fades out 0.2 s
 * after the line's duration.
 */
using UnityEngine;
using LyricSpeaker.Text;
using System.Linq;
using System;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Depressed{
	internal class Motion2B:SubMotion{
		/// <summary>
		/// Word indices for each row, from the line breaker; null when no break is made, and then
		/// OnWordStart does nothing.
		/// </summary>
		int[][] _groupInfo;
		/// <summary>
		/// Width of the laid-out text in its local units; both underlines are drawn between 0 and
		/// this value.
		/// </summary>
		float lineWidth;
		public override void OnLineStart(Core.LyricElement line,SDFFontSubsetAtlas atlas){
			base.OnLineStart(line,atlas);
			var text = _mesh;
			
			//line breaker
			var lines = _groupInfo = Text.Layout.BreakToLines(text,2,float.NaN);
			
			Vector3 size;
			// Without row groups, the line is centred on its x-height and measured by its visible
			// glyphs.
			if(lines == null){
				//vertical align
				AlighnXHeightMiddle(text);
				size = text.VisibleGlyphBounds.size;
			}else{
				// Rows are justified at 1.3 times the text size, and the returned size is used for
				// the centring and scaling below.
				size = Text.Layout.JustifyAndResize(text,lines,text.Size*1.3f); //resize
				//translate all to up align
				var moveX = -size.x*0.5f;
				var moveY = size.y*0.5f;
				foreach(var word in text){
					var wordTrans = word.transform;
					var pos = wordTrans.localPosition;
					pos.x += moveX;
					pos.y += moveY;
					wordTrans.localPosition = pos;
				}

				//up line to align top 
				var topLines = lines[0];
				foreach(var word in topLines){
					var element = text[word];
					var localPos = element.transform.localPosition;
					var height = element.VisibleHeight*element.transform.localScale.y;
					// The top row's characters are offset by minus their word's y plus half its
					// scaled visible height, so they start off their row; Animate1stLine later
					// lerps their local y back to 0.
					var moveVec = new Vector3(0,-localPos.y + height*0.5f,0);
					foreach(var character in element){
						character.transform.localPosition += moveVec;
					}
				}
			}

			size.z = 1;//for shape

			lineWidth = size.x;

			//transform
			var trans = text.transform;
			// As a child of the camera with the camera's rotation, the text follows the view.
			trans.SetParent(_parent.CameraTransform,false);
			//rotation
			trans.rotation = _parent.CameraTransform.rotation;
			// The text is centred in the viewport at CameraZ depth and scaled to 62% of the
			// tighter screen fit; for a 4 x 2 size on a 16 x 9 screen, min(4, 4.5) * 0.62 = 2.48.
			trans.position = _parent.Camera.ViewportToWorldPoint(new Vector3(0.5f,0.5f,Depressed.CameraZ));
			//scaling
			trans.localScale *= Mathf.Min(Depressed.SCREEN_WIDTH/size.x,Depressed.SCREEN_HEIGHT/size.y)*0.62f;
			
			// Characters start hidden and are revealed one by one by OnCharacterStart; after
			// line.Duration the text fades out over 0.2 s, and the tween destroys its object.
			SwayIn(trans.gameObject,line.Duration);

			//align alpha
			foreach(var word in _mesh)
				foreach(var character in word)
					character.Alpha = 0;

			//2nd effect;
			LeanTween.value(text.gameObject,1,0,0.2f).setDelay(line.Duration)
				.setOnUpdate(value=>text.Alpha = value)
				.setDestroyOnComplete(true);
		}

		public override void OnWordStart(Core.LyricElement word){
			base.OnWordStart(word);
			// Nothing happens without row groups or with only one row.
			if(_mesh==null || _groupInfo == null || _groupInfo.Length == 1)return;
			// Reaching the first word of the second row starts the top row's drop and the
			// underlines.
			if( word.Index == _groupInfo[1][0]){
				//2line 1line animation
				Animate1stLine();
			}
		}

		public override void OnCharacterStart(Core.LyricElement character){
			base.OnCharacterStart(character);
			if(_mesh == null)return;
			var mesh = CharMesh(character);
			// The fade-in lasts half the character's duration but at least 0.1 s: 0.6 s gives 0.3
			// s, and 0.12 s gives 0.1 s.
			var dur = Mathf.Max(character.Duration*0.5f,0.1f);
			LeanTween.value(mesh.gameObject,0,1,dur).setEase(LeanTweenType.easeInOutCirc)
				.setOnUpdate(value=>mesh.Alpha = value);
		}

		void Animate1stLine(){
			var delay = 0f;
			// Each top-row character moves to y 0 while turning from 360 to 0 degrees over 0.2 s,
			// each starting 0.03 s after the one before; for 10 characters delay ends at 0.3 s.
			foreach(var w in _groupInfo[0]){
				foreach(var ch in _mesh[w]){
					Transform trans = ch.transform;
					var startPos = trans.localPosition;
					var goalPos = new Vector3(startPos.x,0,startPos.z);

					var startRot = new Vector3(0,0,360f);
					LeanTween.value(ch.gameObject,0,1,0.2f)
						.setDelay(delay)
						.setEase(LeanTweenType.easeInOutCubic)
						.setOnUpdate(value=>{
							trans.localPosition = Vector3.Lerp(startPos,goalPos,value);
							trans.localEulerAngles = Vector3.Lerp(startRot,Vector3.zero,value);					
						});
					delay += 0.03f;
				}
			}

			// Underline A sits under the first word of the top row and B under the first word of
			// the second row.
			GameObject underLinesA = new GameObject("UnderLine");
			var shapeA = MakeUnderLine(underLinesA,_mesh[_groupInfo[0][0]]);
			GameObject underLinesB = new GameObject("UnderLine");
			var shapeB = MakeUnderLine(underLinesB,_mesh[_groupInfo[1][0]]);

			// Each underline phase takes 70% of the row animation's total time; with delay 0.3 s
			// that is (0.3 + 0.2) * 0.7 = 0.35 s.
			var speedA = (delay + 0.2f)*0.7f;
			// In the first phase A grows leftward from the right end while B grows rightward from
			// 0. Each frame clears and redraws one segment, so each mesh keeps the same vertex
			// count.
			Action <float> underLineUpdateA = value=>{
				shapeA.Clear();
				shapeA.MoveTo(lineWidth*(1-value),0);
				shapeA.LineTo(lineWidth,0);
				shapeA.Update();


				shapeB.Clear();
				shapeB.MoveTo(0,0);
				shapeB.LineTo(lineWidth*value,0);
				shapeB.Update();
			};
			// In the second phase A shrinks from the left and B from the right until both are
			// empty.
			Action <float> underLineUpdateB = value=>{
				shapeA.Clear();
				shapeA.MoveTo(lineWidth*value,0);
				shapeA.LineTo(lineWidth,0);
				shapeA.Update();


				shapeB.Clear();
				shapeB.MoveTo(0,0);
				shapeB.LineTo(lineWidth*(1-value),0);
				shapeB.Update();
			};
			// The second phase starts when the first completes, and both underline objects are
			// destroyed after it.
			LeanTween.value(underLinesA,0,1,speedA)
				.setEase(LeanTweenType.easeInOutCubic)
				.setOnUpdate(underLineUpdateA)
				.setOnComplete(()=>{
					LeanTween.value(underLinesA,0,1,speedA)
						.setEase(LeanTweenType.easeInOutCubic)
						.setOnUpdate(underLineUpdateB)
						.setOnComplete(()=>{
							UnityEngine.Object.Destroy(underLinesA);
							UnityEngine.Object.Destroy(underLinesB);
						});
				});
		}

		/// <summary>
		/// Builds an unfilled black line shape on go, placed under word in camera space and scaled
		/// like the whole text.
		/// </summary>
		ShapeMeshBuilder MakeUnderLine(GameObject go,LyricTextMeshElement word){
			var trans = go.transform;
			trans.SetParent(_parent.CameraTransform,false);
			

			//copy component
			trans.rotation = word.transform.rotation;
			trans.localScale = _mesh.transform.localScale;

			// The offset puts the line one scaled visible height below the word, turned by the
			// copied rotation.
			var word_pos = new Vector3(0,-word.VisibleHeight*word.transform.localScale.y*trans.localScale.y,0);
			trans.position = word.transform.position + trans.rotation* word_pos;;
			
			var shape = MakeShape(go,Color.black,ShaderType.Color);
			shape.Filled = false;
			// Dividing by the world x scale keeps the stroke width the same whatever scale the
			// text was given.
			shape.LineWidth = 4/go.transform.lossyScale.x;
			return shape;
		}
	}
}
