/*
 * Animates one lyric line. The base class builds the text mesh. The mesh is wrapped in a container
 * that is centred in the camera view, scaled to fit the screen, swayed in, and faded out and
 * destroyed once the line's duration has passed. Every word or character starts transparent and
 * fades in from its own start callback. CharecterAnimation chooses which of the two levels
 * animates and which callback returns early. DrawEffect adds a black underline with two slanted
 * cursors that blink, sweep across the text width, retract and blink again.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Depressed{
	internal class Motion1C:SubMotion{
		GameObject _container;

		public override void OnLineStart(Core.LyricElement line,Text.SDFFontSubsetAtlas atlas){
			base.OnLineStart(line,atlas);

			var text = _mesh;
			AlighnXHeightMiddle(text);
			var size = text.VisibleGlyphBounds.size;

			/*******
			 * GENERATING STRUCTURE
			 *******/
			_container = new GameObject(text.name);
			_container.layer = _parent.ID;
			var containerTrans = _container.transform;
			// The container keeps its world placement here, and the text is then attached with its
			// local layout kept, so the glyph offsets stay relative to the new container.
			containerTrans.SetParent(_parent.transform,true);
			text.transform.SetParent(_container.transform,false);

			//scaling
			var scale = Mathf.Min(Depressed.SCREEN_WIDTH/size.x,Depressed.SCREEN_HEIGHT/size.y)*0.62f;

			//camera
			containerTrans.position = _parent.Camera.ViewportToWorldPoint(new Vector3(0.5f,0.5f,Depressed.CameraZ));
			containerTrans.rotation = _parent.CameraTransform.rotation;
			containerTrans.localScale *= scale;

			/*****
			 * ANIMATION 
			 ****/
			SwayIn(_container,line.Duration);
			// Starts only after the line's duration, fades over 0.25s, and destroys the whole
			// container together with its text and effect children.
			LeanTween.value(_container,1,0,0.25f).setDelay(line.Duration)
				.setEase(LeanTweenType.easeInCubic)
				.setOnUpdate(value=>text.Alpha = value)
				.setDestroyOnComplete(true);
			
			//ae effect
			if(_parent.CharecterAnimation){
				// The alpha is reset at the same level the matching start callback later fades in,
				// so each element stays hidden until its own callback fires.
				foreach(var word in text)
					foreach(var character in word)
						character.Alpha = 0;
			}else{
				//word alpha off
				foreach(var word in text) word.Alpha = 0;
			}

			DrawEffect(size,line.Duration);
		}

		public override void OnWordStart(Core.LyricElement word){
			base.OnWordStart(word);
			if(_parent.CharecterAnimation)return;
			var mesh =  WordMesh(word);
			var dur = word.Duration;
			LeanTween.value(mesh.gameObject,0,1,dur)
				.setEase(LeanTweenType.easeOutSine)
				.setOnUpdate(value=>mesh.Alpha = value);
		}
		public override void OnCharacterStart(Core.LyricElement character){
			base.OnCharacterStart(character);
			if(!_parent.CharecterAnimation)return;
			var mesh =  CharMesh(character);
			// The fade takes 90% of the character's duration.
			var dur = character.Duration*0.9f;
			LeanTween.value(mesh.gameObject,0,1,dur)
				.setEase(LeanTweenType.easeOutSine)
				.setOnUpdate(value=>mesh.Alpha = value);
		}

		void DrawEffect(Vector3 size,float duration){
			// Caps the effect at 1.5s and splits it 10% blink, 40% sweep, 40% retract and 10%
			// blink; at 1.5s this gives 0.15, 0.6, 0.6 and 0.15 seconds.
			duration = Mathf.Min(1.5f,duration);
			var line = new GameObject("line");
			var cursor1 = new GameObject("cursor1");
			var cursor2 = new GameObject("cursor2");
			line.transform.SetParent(_container.transform,false);
			cursor1.transform.SetParent(_container.transform,false);
			cursor2.transform.SetParent(_container.transform,false);

			var lineShape = MakeShape(line,Color.black,ShaderType.Color);
			var cursorShape1 = MakeShape(cursor1,Color.black,ShaderType.Color);
			var cursorShape2 = MakeShape(cursor2,Color.black,ShaderType.Color);
			lineShape.Filled = false;
			lineShape.LineWidth = 5;

			cursorShape1.Filled = true;
			cursorShape2.Filled = true;
			// Draws a parallelogram 20 units wide with 45° sides, because w equals h, spanning
			// half the text height above and below the centre line.
			System.Action<Graphics.ShapeMeshBuilder> cursorUpdate = shape=>{
				var w = size.y*0.5f;
				var h = size.y*0.5f;
				
				shape.Clear();
				shape.MoveTo(- w - 10,- h);
				shape.LineTo(w - 10,h);
				shape.LineTo(w + 10,h);
				shape.LineTo(- w + 10,- h);
				shape.Update();
			};
			cursorUpdate(cursorShape1);
			cursorUpdate(cursorShape2);

			cursor2.transform.localPosition = cursor1.transform.localPosition = new Vector3(- size.x*0.5f,0,0);



			var blinkDur = duration*0.1f;

			var attackDur = duration*0.4f;
			var decayDur = duration*0.4f;
			var idleDur = duration*0.1f;

			System.Action<float> blink = value=>{
				// A tween running from 0 to 4 shows the cursors on 0–1 and 2–3 and hides them on
				// 1–2 and 3–4, which gives two blinks.
				var active = Mathf.FloorToInt(value)%2 == 0;
				cursor1.SetActive(active);
				cursor2.SetActive(active);
			};

			System.Action<float> attackUpdate = value=>{
				var pos = size.x*(value - 0.5f);
				// Squaring the value makes cursor1 trail cursor2. At value 0.5, cursor2 sits at 0
				// while cursor1 sits at a quarter of the width left of centre.
				var polPos = size.x*(value*value - 0.5f);
				lineShape.Clear();
				lineShape.MoveTo(size.x*-0.5f,0);
				lineShape.LineTo(pos,0);
				lineShape.Update();

				cursor2.transform.localPosition = new Vector3(pos,0,0);
				cursor1.transform.localPosition = new Vector3(polPos - 10,0,0);
			};
			System.Action<float> disappearLine = value=>{
				// The value runs from 1 to 0, so the left end moves from -width/2 to +width/2 and
				// the line shrinks away from the left.
				var pos = -size.x*(value - 0.5f);
				lineShape.Clear();
				lineShape.MoveTo(pos,0);
				lineShape.LineTo(size.x*0.5f,0);
				lineShape.Update();
			};

			LeanTween.value(line,0,4,blinkDur)
				.setOnUpdate(blink);
			// The delay makes the sweep follow the first blink. The retract and the final blink
			// are chained through completion callbacks, so the four phases run one after another.
			LeanTween.value(line,0,1,attackDur)
				.setDelay(blinkDur)
				.setEase(LeanTweenType.easeOutCirc)
				.setOnUpdate(attackUpdate)
				.setOnComplete(()=>{
					//first animation done.
					LeanTween.value(line,1,0,decayDur)
						.setEase(LeanTweenType.easeOutCirc)
						.setOnUpdate(disappearLine)
						.setOnComplete(()=>{
							LeanTween.value(line,4,1,idleDur).setOnUpdate(blink);
						});
				});
		}
	}
}
