/*
 * Supplies four sub-motions that the Depressed motion drives through line, word, character and
 * beat callbacks. MotionChorus splits each lyric line into chunks scattered in 3D space; as each
 * chunk becomes due, it pulls its glyphs in and turns the parent's camera toward it.
 * MotionInterlude shows the parent's interlude object and passes beats on to it. Motion1A and
 * Motion1B pin each line in front of the camera and fade it out when the line ends. Between lines,
 * 1A draws rotating square outlines around words or characters, while 1B slides them vertically
 * with a circle. The parent's CharecterAnimation flag picks which of the two levels is animated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Depressed
{
    internal class MotionChorus : SubMotion
    {
        public override void Init(Depressed parent, Vector2 prevDirection)
        {
            base.Init(parent, prevDirection);
            // Particles are shown only while the chorus is active; Dispose hides them again.
            _parent.Particles.gameObject.SetActive(true);
        }

        public override void Dispose()
        {
            // The fade-out completion sets _parent to null, so Dispose can run after that point
            // and must check it before use.
            if (_parent != null)
            {
                _parent.Particles.gameObject.SetActive(false);
            }
            base.Dispose();
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var trimed = line.Data.Trim();
            // Blank lines create no meshes and no tweens.
            if (trimed == "")
            {
                return;
            }

            // The split criterion is half the line's duration, rounded up, with a minimum of 1.
            // For example, a 5 s line gives 2.5, which becomes 3, and a 1.2 s line gives the floor
            // value of 1.
            var criteria = Mathf.CeilToInt(Mathf.Max(line.Duration / 2, 1));
            var chunks = line.SplitElement(criteria, false);
            var meshes = new List<LyricTextMeshElement>();

            foreach (var chunk in chunks)
            {
                var mesh = CreateMesh(chunk, atlas);
                // Each chunk's delay is measured from the line start, so chunks appear in the
                // order and at the timing of their own elements.
                AnimateLine(mesh, mesh.Element.Start - line.Start);
                meshes.Add(mesh);
            }

            // When the fade finishes, every chunk object is destroyed and _parent is cleared,
            // which makes the pending first-stage callbacks in AnimateLine do nothing.
            FadeOutAll(meshes, 0.5f, line.DurationUntilNextLine(), LeanTweenType.easeInSine).setOnComplete(() =>
            {
                for (var i = 0; i < meshes.Count; i++)
                {
                    UnityEngine.Object.Destroy(meshes[i].gameObject);
                }

                _parent = null;
            });
        }

        private void AnimateLine(LyricTextMesh mesh, float delay)
        {
            // Chunks appear 0.2 s ahead of their timing, clamped at 0. A chunk 1.5 s into the line
            // shows at 1.3 s, and one at 0.1 s shows at once.
            delay = Mathf.Max(0f, delay - 0.2f); //早く出る
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            var transform = mesh.transform;
            // Each chunk gets a random spot within 1000 units and a tilt of up to ±130°, and it
            // stays hidden until its timer fires.
            transform.localPosition = Random.insideUnitSphere * 1000f;
            transform.localEulerAngles = new Vector3(0f, 0f, Random.Range(-130f, 130f));
            transform.localScale *= GetAspect(mesh)*0.6f;
            mesh.Alpha = 0f;
            
            if (_parent == null)
            {
                return;
            }
            // The tween's value is ignored; it only serves as a timer tied to the mesh object.
            LeanTween.value(mesh.gameObject, 0f, 1f, delay).setOnComplete(() =>
            {
                if (_parent == null)
                {
                    return;
                }

                mesh.Alpha = 1f;
                // lookAt is the point in front of the text along its own rotated z axis, at the
                // camera distance used for line layouts. The camera is moved there, so it faces
                // this chunk the way Motion1A faces its line.
                var lookAt = transform.position + transform.rotation * new Vector3(0f, 0f, -Depressed.CameraZ);
                // Each glyph is pushed 40 to 100 units along this rotated camera-to-chunk
                // direction, then eased back to its stored position.
                var vec = (transform.rotation * (lookAt - _parent.CameraTransform.position).normalized);
                // The glyph fly-in takes 40% of the chunk duration, with a minimum of 0.4 s. A 2 s
                // chunk gives 0.8 s, and a 0.5 s chunk gives 0.4 s.
                var duration = Mathf.Max(mesh.Element.Duration * 0.4f, 0.4f);

                _parent.TweenLookAt(lookAt, transform.rotation, mesh.Element.DurationUntilNext(), GetCameraEase());
                
                foreach (LyricTextMeshElement line in mesh)
                {
                    foreach (LyricTextMeshElement meshElement in line)
                    {
                        var pos = meshElement.transform.localPosition;
                        meshElement.transform.localPosition += vec * Random.Range(40f, 100f);
                        LeanTween.moveLocal(meshElement.gameObject, pos, duration).setEase(LeanTweenType.easeOutQuad);
                        FadeIn(meshElement, duration, 0f, LeanTweenType.easeInQuad);
                    }
                }
            });
            
            // This second timer fires when the next element starts. Each glyph then drifts up to
            // 50 units, turns by a fraction of a random rotation and fades out over 1 s. This
            // stage does not touch _parent.
            LeanTween.value(mesh.gameObject, 0f, 1f, delay + mesh.Element.DurationUntilNext()).setOnComplete(() =>
            {

                foreach (LyricTextMeshElement line in mesh)
                {
                    foreach (LyricTextMeshElement meshElement in line)
                    {
                        var pos = meshElement.transform.localPosition + Random.insideUnitSphere * 50f;
                        LeanTween.moveLocal(meshElement.gameObject, pos, 0.4f).setEase(LeanTweenType.easeInSine);
                        LeanTween.rotateLocal(meshElement.gameObject, Random.rotation.eulerAngles*0.2f, 0.4f)
                            .setEase(LeanTweenType.easeInSine);
                        FadeOut(meshElement, 1f, 0f, LeanTweenType.easeInOutSine);
                    }
                }
            });
        }

        /// <summary>
        /// The keys make the camera cover almost all of its move in the first 17.6% of the tween,
        /// with a steep initial tangent of 12.3. It then holds near 1 for the rest of the time.
        /// </summary>
        private static AnimationCurve GetCameraEase()
        {
            var curve = new AnimationCurve();
            curve.AddKey(new Keyframe(0f, 0f, 12.3f, 12.3f));
            curve.AddKey(new Keyframe(0.176f, 1.001f,  0.04f, 0.04f));
            curve.AddKey(new Keyframe(1f, 1f,  -0.0203f, -0.0203f));
            return curve;
        }
    }

    internal class MotionInterlude : SubMotion
    {
        public const float SPHERE_Z = -350f;
        
        public override void Init(Depressed parent, Vector2 prevDirection)
        {
            base.Init(parent, prevDirection);
            
            var gameobj = _parent.Interlude.gameObject;
            gameobj.SetActive(true);
            _parent.Interlude.UpdateShapes();
            // The interlude object starts up to ±120 units off in x and ±100 units off in y, then
            // eases to the centre at SPHERE_Z over 1 s.
            gameobj.transform.localPosition = new Vector3(Random.Range(-120f, 120f), Random.Range(-100f, 100f), SPHERE_Z);
            LeanTween.moveLocal(gameobj, Vector3.forward * SPHERE_Z, 1f).setEase(LeanTweenType.easeOutCirc);
        }

        public override void Dispose()
        {
            // Unlike the chorus, this Dispose does not check _parent for null.
            _parent.Interlude.gameObject.SetActive(false);
            base.Dispose();
        }

        public override void OnBeat(BeatInfo beat)
        {
            base.OnBeat(beat);
            _parent.Interlude.Beat(beat);
        }
    }

    internal class Motion1A : SubMotion
    {
        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            base.OnLineStart(line, atlas);
            var text = _mesh;
            AlighnXHeightMiddle(text);
            var transform = text.transform;
            // Parenting to the camera keeps the line fixed in view whatever the camera is doing.
            transform.SetParent(_parent.CameraTransform, false);
            transform.localPosition = new Vector3(0f, 0f, Depressed.CameraZ);
            transform.localScale *= GetAspect(text) * 0.62f;
            SwayIn(transform.gameObject, line.Duration);

            // The whole line fades out over 0.25 s, starting once the line's duration has passed.
            LeanTween.value(text.gameObject, 1f, 0f, 0.25f).setDelay(line.Duration).setEase(LeanTweenType.easeInCubic)
                .setOnUpdate((value) =>
                {
                    text.Alpha = value;
                }).setDestroyOnComplete(true);

            // Glyphs start hidden so that OnCharacterStart can reveal them. Each glyph's exit is
            // timed with the line fade and spreads it sideways by 20% of its x offset in line
            // space. For example, a glyph 100 units right of centre moves about 20 further out.
            foreach (LyricTextMeshElement line2 in text)
            {
                foreach (LyricTextMeshElement mesh in line2)
                {
                    mesh.Alpha = 0f;
                    var pos = mesh.transform.localPosition;
                    pos.x += transform.InverseTransformPoint(mesh.transform.position).x*0.2f;
                    
                    LeanTween.moveLocalX(mesh.gameObject, pos.x, 0.2375f)
                        .setDelay(line.Duration).setEase(LeanTweenType.easeInCubic);
                }
            }
        }

        public override void OnWordStart(LyricElement word)
        {
            base.OnWordStart(word);
            // In character mode the outline effect is drawn per character in OnCharacterStart
            // instead.
            if (_parent.CharecterAnimation)
            {
                return;
            }
            var mesh = WordMesh(word);
            // With a minimum of 0.3 s, a 1 s word gets a 0.8-scale square over 0.9 s. It also gets
            // a 1.2-scale square over 0.7 s, starting at 0.28 s.
            var duration = Mathf.Max(0.3f, word.Duration);
            DrawRectEffect(mesh, 0.8f, duration*0.9f, 0f);
            DrawRectEffect(mesh, 1.2f, duration*0.7f, duration*0.28f);
        }

        public override void OnCharacterStart(LyricElement character)
        {
            base.OnCharacterStart(character);
            var charMesh = CharMesh(character);
            // Characters always fade in, over at most 1 s. The outline effect follows only in
            // character mode and only for non-blank characters.
            var duration = Mathf.Min(1f, character.Duration);
            LeanTween.value(charMesh.gameObject, 0f, 1f, duration)
                .setEase(LeanTweenType.easeOutCubic).setOnUpdate((value) => { charMesh.Alpha = value; });

            if (!_parent.CharecterAnimation || string.IsNullOrEmpty(character.Data.Trim()))
            {
                return;
            }
            duration = Mathf.Max(0.3f, character.Duration);
            DrawRectEffect(charMesh, 0.8f, duration*0.9f, 0f);
            DrawRectEffect(charMesh, 1.2f, duration*0.7f, duration*0.28f);
        }

        private void DrawRectEffect(LyricTextMeshElement mesh, float scale, float duration, float delay)
        {
            var rect = mesh.GlyphBounds;
            var gameobj = new GameObject();
            var trans = gameobj.transform;

            var shape = MakeShape(gameobj, Color.black, ShaderType.Color);
            shape.Filled = false;
            shape.LineWidth = 4f;
            shape.LineJoin = ShapeMeshBuilder.LineJoins.Miter;
            
            trans.SetParent(_parent.CameraTransform, false);
            // The outline sits under the camera but is placed by world position, at the glyph's
            // local point (extents.x, -extents.y).
            trans.position = mesh.transform.TransformPoint(new Vector3(rect.extents.x, -rect.extents.y));

            // The square's side is the larger glyph bound dimension times scale; the dash length
            // is measured against its full perimeter.
            var length = Mathf.Max(rect.size.x, rect.size.y) * scale;
            var totalLength = length * 4;
            Action<float> Update = (value) =>
            {
                shape.Clear();
                // The dash pattern draws `value` of the perimeter. At 0.5, for example, half the
                // outline is drawn and half is gap.
                shape.LineDash = new float[] {totalLength * value, totalLength * (1 - value)};
                shape.Rectangle(-length*0.5f, -length*0.5f, length, length);
                // While the outline is drawn, it also turns from 270° to 360°.
                trans.localEulerAngles = new Vector3(0f, 0f, (Mathf.Lerp(270f, 360f, value)));
                shape.Update();
            };

            // The tween stops at 0.95, so the square never quite closes; the object is destroyed
            // on completion.
            LeanTween.value(gameobj, 0f, 0.95f, duration).setDelay(delay).setEase(LeanTweenType.easeOutCirc)
                .setOnUpdate(Update).setDestroyOnComplete(true);
        }
    }

    internal class Motion1B : SubMotion
    {
        /// <summary>
        /// The count is never reset between lines, so the alternation runs through the whole
        /// sub-motion across lines.
        /// </summary>
        private int animCount = 0;

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            base.OnLineStart(line, atlas);
            var text = _mesh;
            AlighnXHeightMiddle(text);
            var transform = text.transform;
            transform.SetParent(_parent.CameraTransform, false);
            transform.localPosition = new Vector3(0f, 0f, Depressed.CameraZ);
            transform.localScale *= GetAspect(text) * 0.62f;

            // Whichever level gets animated, words or characters, is hidden here so that its start
            // callback can reveal it.
            if (_parent.CharecterAnimation)
            {
                foreach (LyricTextMeshElement line2 in text)
                {
                    foreach (LyricTextMeshElement mesh in line2)
                    {
                        mesh.Alpha = 0f;
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement mesh in text)
                {
                    mesh.Alpha = 0f;
                }
            }
            
            SwayIn(transform.gameObject, line.Duration);

            LeanTween.value(text.gameObject, 1f, 0f, 0.25f).setDelay(line.Duration).setEase(LeanTweenType.easeInCubic)
                .setOnUpdate((value) => text.Alpha = value).setDestroyOnComplete(true);
        }

        public override void OnWordStart(LyricElement word)
        {
            base.OnWordStart(word);
            
            if (_parent.CharecterAnimation)
            {
                return;
            }
            // Even counts drop in from 30 units above with the circle above; odd counts rise from
            // below with the circle below.
            var up = animCount % 2 == 0;
            var mesh = WordMesh(word);
            var trans = mesh.transform;
            var endPos = trans.localPosition;
            var startPos = endPos + new Vector3(0f, 30 * (up ? 1 : -1), 0f);
            var duration = Mathf.Max(0.15f, word.Duration);

            // The tween is owned by the circle, so the circle is destroyed when the slide-in
            // completes.
            LeanTween.value(AddCircle(mesh, up), 0f, 1f, duration).setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((value) =>
                {
                    mesh.Alpha = value;
                    trans.localPosition = Vector3.Lerp(startPos, endPos, value);
                }).setDestroyOnComplete(true);
            animCount++;
        }

        public override void OnCharacterStart(LyricElement character)
        {
            base.OnCharacterStart(character);

            if (!_parent.CharecterAnimation)
            {
                return;
            }
            var up = animCount % 2 == 0;
            var mesh = CharMesh(character);
            var trans = mesh.transform;
            var endPos = trans.localPosition;
            var startPos = endPos + new Vector3(0f, 30*(up ? 1 : -1), 0f);
            var duration = Mathf.Max(0.15f, character.Duration);
            
            LeanTween.value(AddCircle(mesh, up), 0f, 1f, duration).setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((value) =>
                {
                    mesh.Alpha = value;
                    trans.localPosition = Vector3.Lerp(startPos, endPos, value);
                }).setDestroyOnComplete(true);
            animCount++;
        }

        private GameObject AddCircle(LyricTextMeshElement mesh, bool up)
        {

            var gameobj = new GameObject("Circle");
            var trans = gameobj.transform;

            if (mesh.ChildCount > 0)
            {
                // When the mesh has children, such as a word's first character, the circle
                // attaches to the first child; otherwise it attaches to the mesh itself.
                trans.SetParent(mesh[0].transform, false);
            }
            else
            {
                trans.SetParent(mesh.transform, false);
            }

            if (up)
            {
                // The circle is centred horizontally over the mesh, 50 units above its top or 50
                // units below its bottom (-Height).
                trans.localPosition = new Vector3(mesh.Width * 0.5f, 50f, 0f);
            }
            else
            {
                trans.localPosition = new Vector3(mesh.Width * 0.5f, -mesh.Height-50f , 0f);
            }
            

            var shape = MakeShape(gameobj, Color.black, ShaderType.Color);
            shape.Filled = true;
            shape.Circle(0f, 0f, 50f);
            shape.Update();

            return gameobj;
        }
    }
}
