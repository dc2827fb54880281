/*
 * Scrolls every lyric line upward in step with playback time while a camera drifts toward
 * whichever line is nearest the middle. Build, called by a subclass, sets the timing and creates
 * one box collider per line for TextNoiseMesh, a mirror camera rendering the text layer into a
 * render texture, and the camera rig. Line meshes appear only after the font atlas loads and
 * LineStart runs. Each frame, Update calls UpdateText to place lines and colliders, blends the
 * camera between two reference poses, may fire a streak, and ends playback after _tEnd. Playback
 * time comes from CurrentTime plus elapsed Time.time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;

namespace LyricSpeaker.Motions.TextSprint
{
    public class TextSprint : LyricLayer
    {
        const float MAX_WIDTH = 1500f;
        public static readonly float LINE_HEIGHT = 0.5f;
        public static readonly Bounds WORLD_BOUNDS = new Bounds(Vector3.zero, Vector3.one * 9);

        /// <summary>
        /// Layer that holds the text and the streaks; it is the only layer the mirror camera draws.
        /// </summary>
        static readonly int MIRROR_LAYER = 25;

        delegate bool Checker(Vector3 size, float marginY, ref Bounds position);

        LyricData _data;
        SDFFontSubsetAtlas _atlas;

        /// <summary>
        /// Line the camera is currently framing. It stays null until LineStart runs, which keeps
        /// UpdateText from sorting and steering before any text exists.
        /// </summary>
        SDFTextMesh _currentLine;
        List<SDFTextMesh> _lines;
        /// <summary>
        /// Holds the same meshes as _lines, reordered every frame by how far their local y is from
        /// zero, so index 0 is the line closest to the middle.
        /// </summary>
        List<SDFTextMesh> _centerLines;

        /// <summary>
        /// World bounds of the framed line; MoveCameraPosition keeps the old value to get the
        /// direction of travel.
        /// </summary>
        Bounds _currentBounds;

        /// <summary>
        /// Pivot at the origin that carries the main camera; its rotation is the blended camera
        /// rotation.
        /// </summary>
        GameObject _focus;

        // Blending value that blends _nextCameraReference and _previousCameraReference.
        float _motionBlendValue;

        /// <summary>
        /// The two poses being blended: the camera sits at _previousCameraReference when the blend
        /// is 0 and at _nextCameraReference when it is 1. The two swap after each camera move.
        /// </summary>
        GameObject _nextCameraReference;
        GameObject _previousCameraReference;

        AnimationCurve _cameraMotionCurve;

        TextNoiseMesh _mesh;
        Rigidbody _rootModifier;
        List<BoxCollider> _modifier;

        RenderTexture _mirrorTexture;
        Camera _mirrorCamera;

		/// <summary>
		/// Playback seconds during which the lines scroll, from 8 s after the start to 11 s before
		/// the end.
		/// </summary>
		float _tStart;
		float _tEnd;

        /// <summary>
        /// Scroll offsets that correspond to _tStart and _tEnd; _yEnd lies one LINE_HEIGHT per line
        /// below zero.
        /// </summary>
        float _yStart;
        float _yEnd;

        /// <summary>
        /// Seconds of scrolling per line; it is public and static, so it can be read without an
        /// instance.
        /// </summary>
        public static float _lineDuration;

        bool _playing;
        bool _inverted;

        /// <summary>
        /// Playback time last pushed through CurrentTime, and the Time.time at which it arrived;
        /// adding the time elapsed since then gives the current position.
        /// </summary>
        float _lastTimestamp;
        float _originTime;

        /// <summary>
        /// Id of the running camera blend tween; while it runs, new camera moves are ignored.
        /// </summary>
        int _camTweenId;

        /// <summary>
        /// Number of streaks in flight. FireMeteor refuses once this exceeds 3, so at most four run
        /// at once.
        /// </summary>
        int _meteorCount;

        /// <summary>
        /// Always throws; subclasses call Build instead.
        /// </summary>
        public override void Init(LyricData data)
        {
            throw new UnityException("Do not use Sprint class directly. Use SprintDarkside or SprintLightside class instead.");
        }

        protected void Build(LyricData data, bool inverted)
        {
            _data = data;

			_tStart = 8f;
			_tEnd = _data.Duration - 11f;

			_yStart = 0f;
			_yEnd = _data.Lines.Length * -LINE_HEIGHT;

            // Example: a 120 s song with 10 lines scrolls from 8 s to 109 s, giving 10.1 s per
            // line and _yEnd = -5.
            _lineDuration = (_tEnd - _tStart) / _data.Lines.Length;

            _inverted = inverted;

            _meteorCount = 0;

            var fontOptions = new CompositeFontOption[] {
				new CompositeFontOption {CharType = CharType.Alphabet, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B},
				new CompositeFontOption {CharType = CharType.Number, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B},
				new CompositeFontOption {CharType = CharType.Default, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB},
			};
            // Font loading completes later, and OnFontLoaded then builds the text, so everything
            // below runs before any line mesh exists.
            SDFFontLoader.Load(fontOptions, _data.AllText).Then(OnFontLoaded);

            _lines = new List<SDFTextMesh>();
            _centerLines = new List<SDFTextMesh>();

            // One kinematic, gravity-free rigidbody parents a box collider per lyric line, in line
            // order, so _modifier[i] pairs with _lines[i] in UpdateText.
            _modifier = new List<BoxCollider>();
            {
                var modifierObject = NewGameObject("Modifier");
                _rootModifier = modifierObject.AddComponent<Rigidbody>();
                _rootModifier.useGravity = false;
                _rootModifier.isKinematic = true;

                foreach (var line in _data.Lines)
                {
                    var go = NewGameObject("Modifier-" + line.Data);
                    go.transform.SetParent(modifierObject.transform);

                    var boxModifier = go.AddComponent<BoxCollider>();
                    boxModifier.center = Vector3.zero;
                    boxModifier.size = Vector3.one;
                    boxModifier.transform.localScale = new Vector3(8, 3, 10);

                    _modifier.Add(boxModifier);
                }
            }

            // Target of the mirror camera, which draws only MIRROR_LAYER from z = 13 looking back
            // toward -z, one depth step before the main camera.
            _mirrorTexture = new RenderTexture(1650, 1080, 24, RenderTextureFormat.ARGB32);
            _mirrorTexture.wrapMode = TextureWrapMode.Clamp;
            _mirrorTexture.filterMode = FilterMode.Bilinear;

            {
                var mirroCameraObject = NewGameObject("MirrorCamera");
                _mirrorCamera = mirroCameraObject.AddComponent<Camera>();
                _mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
                _mirrorCamera.backgroundColor = Color.black;
                _mirrorCamera.cullingMask = 1 << MIRROR_LAYER;
                _mirrorCamera.fieldOfView = 25;
                _mirrorCamera.nearClipPlane = .1f;
                _mirrorCamera.farClipPlane = 50;
                _mirrorCamera.depth = _camera.depth - 1;
                _mirrorCamera.targetTexture = _mirrorTexture;
                _mirrorCamera.transform.localPosition = new Vector3(0, 0, 13);
                _mirrorCamera.transform.localEulerAngles = new Vector3(0, 180, 0);
            }

            {
                var meshObject = NewGameObject("Mesh");
                _mesh = meshObject.AddComponent<TextNoiseMesh>();

                _mesh.RootModifier = _rootModifier;
                _mesh.Modifier = _modifier;
                _mesh.MirrorCamera = _mirrorCamera;
                _mesh.MirrorTexture = _mirrorTexture;

                _mesh.Inverted = _inverted;
                // Estimates the beat interval from the gaps between the first 50 beats, doubling
                // it until it is at least 1.5 s. Beats every 0.5 s give 0.5, then 1.0, then 2.0.
                if (_data.Beats != null)
                {
                    int elementCount = 0;
                    float lastTime = 0f;

                    var totalDistance = 0.0f;
                    for (int i = 0, endIndex = Mathf.Min(50, _data.Beats.Length); i < endIndex; i++)
                    {
                        var current = _data.Beats[i];
                        if (i > 0)
                        {
                            totalDistance += (current.Time - lastTime);
                            ++elementCount;
                        }

                        lastTime = current.Time;
                    }

                    var averageDistance = totalDistance / elementCount;
                    while (averageDistance < 1.5f)
                    {
                        averageDistance *= 2.0f;
                    }

                    _mesh._waveIntervalSecs = averageDistance;
                }
            }
			{
				_focus = NewGameObject("Focus");
                _focus.transform.localEulerAngles = new Vector3(-20, 30, -20);

                _camera.transform.SetParent(_focus.transform, false);
                _camera.fieldOfView = 25;
                _camera.nearClipPlane = 1;
                _camera.farClipPlane = 30;
                // Distance at which a 25° vertical view spans 4 units: 4 / (2 tan 12.5°) ≈ 9.02.
                var z = 4f / (Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2);
				_camera.transform.localPosition = new Vector3(0, 0, -z);

				_motionBlendValue = 0f;
				_nextCameraReference = NewGameObject("CameraRefA");
				_previousCameraReference = NewGameObject("CameraRefB");

				// Both references start at the same pose, so the blend value has no visible effect
				// until the first move.
				_nextCameraReference.transform.position = _previousCameraReference.transform.position = _camera.transform.localPosition;
				_nextCameraReference.transform.rotation = _previousCameraReference.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f));

				// Ease for the blend tween: it rises steeply, reaching about 84% by just past half
				// the duration, then settles gently toward 1.
				_cameraMotionCurve = new AnimationCurve();
				_cameraMotionCurve.AddKey(new Keyframe(0.0000f, 0.0000f));
				_cameraMotionCurve.AddKey(new Keyframe(0.2746f, 0.3459f, 3.8392f, 3.8392f));
				_cameraMotionCurve.AddKey(new Keyframe(0.5151f, 0.8376f, 0.9566f, 0.9566f));
				_cameraMotionCurve.AddKey(new Keyframe(1.0000f, 1.0000f));
			}

            {
                // The starting bounds sit at y = 10 with no size; the first MoveCameraPosition
                // measures its direction of travel from this center.
                _currentBounds.size = Vector3.zero;
                _currentBounds.center = new Vector3(0, 10, 0);
            }
        }

        void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            _atlas = atlas;
            LineStart();
        }

        void LineStart()
        {
            _playing = true;

            foreach (var l in _data.Lines)
            {
                var mesh = SDFTextMesh.Build(_atlas);
                mesh.name = l.Data;
                mesh.gameObject.layer = MIRROR_LAYER;
                mesh.transform.SetParent(transform, false);

                mesh.Size = 26;
                mesh.Text = l.Data;
                mesh.Color = Color.white;
                mesh.Shearing = 5 * Mathf.Deg2Rad;
                mesh.BuildMesh();

                // ZTest Always draws the text regardless of what is already in the depth buffer.
                mesh.SharedMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

                var width = mesh.Bounds.size.x;
                // A 3000-unit-wide line gets 0.5 × 0.01 = 0.005; any line up to 1500 wide stays at
                // 0.01.
                var scale = Mathf.Min(1, (MAX_WIDTH / width)) * 0.01f;
                mesh.transform.localScale = Vector3.one * scale;

                _lines.Add(mesh);
                _centerLines.Add(mesh);
                // After the loop this holds the last line; UpdateText then replaces it with the
                // centered line.
                _currentLine = mesh;
            }

            UpdateText();
            MoveCameraPosition(_lines[0], 1.5f);
        }

        /// <summary>
        /// Runs once, when playback passes _tEnd. The blend tween's completion checks _playing, so
        /// the modifier is not switched back on afterwards.
        /// </summary>
        void LineEnd()
        {
            _mesh.DisableModifier();
        }

        /// <summary>
        /// Starts a camera move toward a line unless one is already running. A tween drives
        /// _motionBlendValue from 0 to 1 along the curve. Meanwhile the incoming reference is
        /// placed 0.5 units before the line's center along the direction of travel at z = -17, and
        /// drifts 0.5 units past it over 10 s while its rotation swings 10 degrees. On completion
        /// the references swap and the blend returns to 0, so the still-drifting reference keeps
        /// moving the camera.
        /// </summary>
        void MoveCameraPosition(SDFTextMesh line, float duration = 1.5f)
        {
            if (LeanTween.isTweening(_camTweenId))
            {
                return;
            }

            var cache = _currentBounds;

            var lerpTween = LeanTween.value(gameObject, 0.0f, 1.0f, duration).setEase(_cameraMotionCurve).setOnUpdate(value =>
            {
                _motionBlendValue = value;
            }).setOnComplete(() =>
            {
                var nomore = _nextCameraReference;
                _nextCameraReference = _previousCameraReference;
                _previousCameraReference = nomore;
                _motionBlendValue = 0;

                // Re-enables the modifier only while playing, since LineEnd disables it for good.
                if (_playing && !_mesh.MeshEnabled)
                {
                    _mesh.EnableModifier();
                }
            });

            _camTweenId = lerpTween.id;

            _currentBounds.SetMinMax(
                line.transform.TransformPoint(line.Bounds.min),
                line.transform.TransformPoint(line.Bounds.max));

			// Stops any drift left on this object from when it was the previous reference.
			LeanTween.cancel(_nextCameraReference);

			var direction = (_currentBounds.center - cache.center).normalized;
			var z = -17f;

			var before = _currentBounds.center - direction * 0.5f;
			before.z = z;

			var after = _currentBounds.center + direction * 0.5f;
			after.z = z;

			_nextCameraReference.transform.position = before;
			LeanTween.move(_nextCameraReference, after, 10f).setEase(LeanTweenType.easeInOutSine);

			// Integer Range gives pitch and yaw from -20 to -16 and roll from -5 to 4 degrees.
			var eulerAngles = new Vector3(UnityEngine.Random.Range(-20, -15), UnityEngine.Random.Range(-20, -15), UnityEngine.Random.Range(-5, 5));
			var rotDirection = (eulerAngles - _nextCameraReference.transform.eulerAngles).normalized;
			_nextCameraReference.transform.eulerAngles = eulerAngles - rotDirection * 5;
			LeanTween.rotate(_nextCameraReference, eulerAngles + rotDirection * 5, 10f).setEase(LeanTweenType.easeInOutSine);
        }

        /// <summary>
        /// Draws a short slanted streak near one of the five lines nearest the middle. The head
        /// sweeps from start to end, and from 80% of the duration the tail follows. The object is
        /// destroyed when the tail arrives.
        /// </summary>
        void FireMeteor()
        {
            if (_meteorCount > 3) return;
            _meteorCount++;

            var line = _centerLines[UnityEngine.Random.Range(0, Mathf.Min(5, _centerLines.Count))];

            var lineRelatedPosition = line.transform.TransformPoint(line.Bounds.size);
            var meteorOffset = new Vector3(UnityEngine.Random.Range(0f, lineRelatedPosition.x * 2), 0, 0);

            // Length is 3 to 6 units in either direction, and duration is 0.2 s per unit, so 0.6
            // to 1.2 s.
            var meteorLength = (UnityEngine.Random.value * 3 + 3) * (UnityEngine.Random.value > 0.5 ? -1 : 1);

            var go = new GameObject("LineText");
            go.layer = MIRROR_LAYER;
            go.transform.SetParent(transform, false);

            var line2 = go.AddComponent<LineRenderer>();
            line2.material = new Material(Shader.Find("Particles/Additive"));
            line2.startColor = Color.white;
            line2.endColor = Color.white;
            line2.startWidth = 0.015f;
            line2.endWidth = 0.015f;

            var duration = Mathf.Abs(meteorLength) * 0.2f;
            var ratio = 0.8f;

            LeanTween.value(this.gameObject, 0, 1, duration).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) =>
            {
                // The endpoints are recomputed from the line's current position on every update,
                // so the streak scrolls with its line along a -30° tilt about z.
                var trs = Matrix4x4.TRS(line.transform.localPosition + meteorOffset, Quaternion.Euler(0, 0, -30), Vector3.one);
                var p1 = trs.MultiplyPoint(new Vector3(0, 0, 0));
                var p2 = trs.MultiplyPoint(new Vector3(meteorLength, 0, 0));

                line2.SetPosition(0, (1 - v) * p1 + p2 * v);
                line2.SetPosition(1, p1);
            });

            LeanTween.value(this.gameObject, 0, 1, duration).setDelay(duration * ratio).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) =>
            {
                var trs = Matrix4x4.TRS(line.transform.localPosition + meteorOffset, Quaternion.Euler(0, 0, -30), Vector3.one);
                var p1 = trs.MultiplyPoint(new Vector3(0, 0, 0));
                var p2 = trs.MultiplyPoint(new Vector3(meteorLength, 0, 0));

                line2.SetPosition(0, p2);
                line2.SetPosition(1, (1 - v) * p1 + p2 * v);
            }).setOnComplete(() =>
            {
                _meteorCount--;
                UnityEngine.Object.Destroy(go);
            });
        }

        void UpdateText()
        {
            var lineHeight = LINE_HEIGHT;
            var baseScaleXRatio = 0.9f;

            var lineYPosition = MathUtils.Map(_lastTimestamp + (Time.time - _originTime), _tStart, _tEnd, _yStart, _yEnd, false);

            var offsetPosition = _mesh.Bounds.center - new Vector3(0, lineYPosition, 0);

            for (int i = 0; i < _lines.Count; i++)
            {
                var modifier = _modifier[i];

                var line = _lines[i];
                var lineScale = line.transform.localScale.x;
                line.transform.localPosition = offsetPosition - line.Bounds.center * lineScale + new Vector3(0, -i * lineHeight);

                var rawMinMaxPosition = line.transform.TransformPoint(line.Bounds.min);
                var rawMaxMaxPosition = line.transform.TransformPoint(line.Bounds.max);

                // Stretches the box 1.5 times along x about the world origin.
                rawMinMaxPosition.x *= 1.5f;
                rawMaxMaxPosition.x *= 1.5f;

                var bounds = new Bounds();

                bounds.SetMinMax(rawMinMaxPosition, rawMaxMaxPosition);

                modifier.gameObject.transform.position = bounds.center;

                // The box keeps 90% of that stretched width, gains one LINE_HEIGHT of extra
                // height, and has a fixed depth of 10.
                var scale = new Vector3(bounds.size.x * baseScaleXRatio, bounds.size.y + lineHeight, 10);
                modifier.gameObject.transform.localScale = scale;
            }

            if (_currentLine)
            {
                // Lines are compared in whole thousandths, so lines whose |y| differs by less than
                // 0.001 count as tied.
                _centerLines.Sort((SDFTextMesh a, SDFTextMesh b) =>
                {
                    return (int)((Mathf.Abs(a.transform.localPosition.y) * 1000) - (Mathf.Abs(b.transform.localPosition.y) * 1000));
                });

                var centerLine = _centerLines[0];
                // A new center line moves the camera only while the modifier mesh is enabled; that
                // move takes 10 s.
                if (_currentLine != centerLine)
                {
                    if (_mesh.MeshEnabled)
                    {
                        _currentLine = centerLine;
                        MoveCameraPosition(_currentLine, 10f);
                    }
                }
            }
        }

        /// <summary>
        /// Runs even before fonts load. In that case UpdateText has no lines, and _playing stays
        /// false, so no streaks fire and the end check is skipped.
        /// </summary>
        void Update()
        {
            UpdateText();

            var myPos = _previousCameraReference.transform.position;
            var toPos = _nextCameraReference.transform.position;
            var frameUpdate = Vector3.Lerp(myPos, toPos, _motionBlendValue);

            var cameraLerpedPosition = frameUpdate;
            cameraLerpedPosition.z = 0;

            _focus.transform.position = Vector3.zero;
            // The mirror camera sits at the blended x and y on the far side, at -1.5 times the
            // blended z; a reference at z = -17 puts it at 25.5.
            cameraLerpedPosition.z = -frameUpdate.z * 1.5f;
            _mirrorCamera.transform.position = cameraLerpedPosition;

            // The main camera keeps its local x and y under the rotating focus and takes only the
            // blended z.
            cameraLerpedPosition = _camera.transform.localPosition;
            cameraLerpedPosition.z = frameUpdate.z;
            _camera.transform.localPosition = cameraLerpedPosition;

            var myRotation = _previousCameraReference.transform.rotation;
            var toRotation = _nextCameraReference.transform.rotation;

            _focus.transform.rotation = Quaternion.Slerp(myRotation, toRotation, _motionBlendValue);

            if (_playing)
            {
                // A 1% chance per frame, so how often streaks appear depends on the frame rate.
                if (UnityEngine.Random.value > 0.99)
                {
                    FireMeteor();
                }

                if (_lastTimestamp + (Time.time - _originTime) > _tEnd)
                {
                    _playing = false;
                    LineEnd();
                }
            }
        }

        /// <summary>
        /// Cancels tweens on this object and every child before releasing the atlas, the render
        /// texture and the line objects, so tween callbacks stop running first.
        /// </summary>
        public override void OnDestroy()
        {
            LeanTween.cancel(this.gameObject);
            var trs = GetComponentsInChildren<Transform>();
            foreach(var t in trs)
            {
                LeanTween.cancel(t.gameObject);
            }

            _data = null;

            _atlas?.Destroy();
            _atlas = null;

            _mirrorTexture.DiscardContents();
            _mirrorTexture.Release();
            GameObject.Destroy(_mirrorTexture);
            _mirrorTexture = null;

            foreach (var l in _lines)
            {
                UnityEngine.Object.Destroy(l.gameObject);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Setting the time records the position and the moment it was set; readers add the
        /// Time.time elapsed since then.
        /// </summary>
        public override float CurrentTime { set {
                _lastTimestamp = value;
                _originTime = Time.time;
            } }
    }
}
