/*
 * Plays lyric lines as rows of words receding along y and z, while a tilted camera glides down
 * them in step with playback. TextTriangle loads the fonts asynchronously, then creates one
 * LineAnimator per line, each placed 120 lower and 250 further back than the one before. Each
 * frame it maps playback time to a camera target and moves the current line index by at most one,
 * calling Show or Hide on the line it crosses. Show attaches a WordAnimator to each word after a
 * random delay; the word drifts on Perlin noise, settles onto its slot while darkening from white
 * to black, then removes itself. The static _lineDuration and BASE_SCALE carry timing and scale
 * from TextTriangle to the words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.TextTriangle
{
    internal class WordAnimator : MonoBehaviour
    {
        /// <summary>
        /// Transparent white, so fading in from it changes only alpha.
        /// </summary>
        public static readonly Color Clear = new Color(1f, 1f, 1f, 0f);
        public static readonly Color Black = new Color(0f, 0f, 0f, 1f);

        private SDFTextMesh _word;

        /// <summary>
        /// Four random Perlin sample coordinates, so each word drifts differently.
        /// </summary>
        private float[] _offset;

        /// <summary>
        /// Settle progress: 0 while the word drifts, 1 once it rests exactly on TargetPosition.
        /// </summary>
        private float _alpha;

        public Vector3 TargetPosition { get; set; }
        public bool StartImmediate { get; set; }

        void Awake()
        {
            _word = GetComponent<SDFTextMesh>();
            _word.Color = Clear;
            _offset = new float[] {
                UnityEngine.Random.value * 1000f, UnityEngine.Random.value * 1000f,
                UnityEngine.Random.value * 1000f, UnityEngine.Random.value * 1000f};
        }

        void Start()
        {
            var targetPosition = TargetPosition;
            // Starts the word 300–1000 units to the right, 120 up and up to 30 nearer, at 3 /
            // BASE_SCALE times its final size.
            targetPosition.x += UnityEngine.Random.Range(300f, 1000f);
            targetPosition.y += 120f;
            targetPosition.z -= UnityEngine.Random.Range(0f, 30f);

            transform.localPosition = targetPosition;
            transform.localScale = Vector3.one * 3f / TextTriangle.BASE_SCALE;
            var brightness = UnityEngine.Random.Range(0.85f, 0.99f);
            var white = new Color(brightness, brightness, brightness, 1f);

            LeanTween.value(gameObject, Clear, white, 1f)
                .setEase(LeanTweenType.easeInSine)
                .setOnUpdate((Color color) => _word.Color = color);

            // Words shown while the camera catches up wait under a second; otherwise they hold for
            // two line durations before settling.
            LeanTween.delayedCall(gameObject,
                StartImmediate ? UnityEngine.Random.value : TextTriangle._lineDuration * 2f, () =>
                {
                    LeanTween.value(gameObject, 0f, 1f, TextTriangle._lineDuration)
                        .setEase(LeanTweenType.easeInOutSine)
                        .setOnUpdate((float v) => _alpha = v);
                        
                    LeanTween.scale(gameObject, Vector3.one, TextTriangle._lineDuration)
                        .setEase(LeanTweenType.easeInOutSine);

                    // The darkening lasts five line durations. When it ends, only this component
                    // is destroyed, and OnDestroy leaves the word at its slot in black.
                    LeanTween.value(gameObject, white, Black, TextTriangle._lineDuration * 5f)
                        .setEase(LeanTweenType.easeInOutSine)
                        .setOnUpdate((Color color) => _word.Color = color)
                        .setOnComplete(() => Destroy(this));
                });
        }

        void Update()
        {
            // Drift is scaled by 1 - _alpha: x wanders by about ±500, and y sits 100 to 250 below
            // the target. Both fade to zero as the word settles.
            var alpha = 1f - _alpha;
            var p = TargetPosition;
            p.x += (Mathf.PerlinNoise(_offset[0], _offset[1]) - 0.5f) * 1000f * alpha;
            p.y += (-100f - Mathf.PerlinNoise(_offset[2], _offset[3] - 0.3f) * 150f) * alpha;
            transform.localPosition = p;

            // Advancing the sample points each frame turns the drift into a smooth walk whose
            // speed depends on the frame rate.
            _offset[0] += 0.0015f;
            _offset[2] += 0.001f;
        }

        void OnDestroy()
        {
            // Snaps the word to its final slot and size, so removing the animator mid-flight from
            // Show or Hide leaves no offset behind.
            transform.localScale = Vector3.one;
            transform.localPosition = TargetPosition;
            LeanTween.cancel(gameObject);

            _word = null;
        }
    }

    internal class LineAnimator : MonoBehaviour
    {
        private List<SDFTextMesh> _meshes;

        private List<Vector3> _initialPositions;

        private float _width;

        public float Width { get { return _width; } }

        /// <summary>
        /// Splits on single spaces, so repeated spaces yield empty words that still get their own
        /// mesh. Each word is placed at a running offset, advanced by the word's right edge plus
        /// one space width at Size 100. Width therefore includes the trailing space, and the line
        /// stays inactive until Show.
        /// </summary>
        public void Init(string text, SDFFontSubsetAtlas atlas)
        {
            name = text;
            _meshes = new List<SDFTextMesh>();
            _initialPositions = new List<Vector3>();
            float spWidth = atlas.Fonts[0].GetWhitespaceWidth();
            float offsetX = 0f;
            foreach (var word in text.Split(' '))
            {
                var mesh = SDFTextMesh.Build(atlas);
                mesh.name = word;
                mesh.gameObject.layer = gameObject.layer;
                mesh.transform.SetParent(transform, false);
                mesh.Size = 100f;
                mesh.HorizontalAlign = HorizontalAlign.Left;
                mesh.VerticalAlign = VerticalAlign.Baseline;
                mesh.Tracking = -10f;
                mesh.Text = word;
                mesh.Color = new Color(1f, 1f, 1f, 0f);
                mesh.BuildMesh();
                _meshes.Add(mesh);
                _initialPositions.Add(new Vector3(offsetX, 0f, 0f));
                offsetX += mesh.Bounds.max.x + spWidth * 100f;
            }
            _width = offsetX;
            gameObject.SetActive(false);
        }

        public void Show(float lineDuration, bool startImmediate, bool withoutTween = false)
        {
            // Passing false cancels pending delayed calls without running them, so a pending
            // deactivation from Hide cannot switch the line off after this Show.
            LeanTween.cancel(gameObject, false);
            gameObject.SetActive(true);

            for (int i = 0; i < _meshes.Count; i++)
            {
                var word = _meshes[i];
                var p = _initialPositions[i];
                // Used for large jumps: the word appears at once, in place and already black.
                if (withoutTween)
                {
                    word.transform.localPosition = p;
                    word.Color = WordAnimator.Black;
                }
                else
                {
                    // Removing an existing animator runs its OnDestroy, which snaps the word back
                    // before a fresh animation starts.
                    Destroy(word.GetComponent<WordAnimator>());
                    // Each word starts after its own random delay: up to 0.5 s when catching up,
                    // otherwise up to lineDuration.
                    float delay = UnityEngine.Random.Range(0f, startImmediate ? 0.5f : lineDuration);
                    LeanTween.delayedCall(gameObject, delay, () =>
                    {
                        // word and p are declared inside the loop, so each callback captures its
                        // own word and slot.
                        var animator = word.gameObject.AddComponent<WordAnimator>();
                        animator.TargetPosition = p;
                        animator.StartImmediate = startImmediate;
                    });
                }
            }
        }

        public void Hide(bool withoutTween = false)
        {
            LeanTween.cancel(gameObject, false);

            for (int i = 0; i < _meshes.Count; i++)
            {
                var word = _meshes[i];
                LeanTween.cancel(word.gameObject);
                Destroy(word.gameObject.GetComponent<WordAnimator>());
                if (withoutTween)
                {
                    word.Color = Color.clear;
                }
                else
                {
                    // Fades the word from black to transparent over half a second.
                    LeanTween.value(word.gameObject, Color.black, Color.clear, 0.5f)
                        .setEase(LeanTweenType.easeInOutSine)
                        .setOnUpdate((Color color) => word.Color = color);
                }
            }

            // Deactivation follows after 0.5 s even when withoutTween is true; a later Show
            // cancels this call if it comes first.
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                gameObject.SetActive(false);
            });
        }

        void OnDestroy()
        {
            for (int i = 0; i < _meshes.Count; i++)
            {
                Destroy(_meshes[i].gameObject);
            }
            _meshes.Clear();
            _meshes = null;
            _initialPositions.Clear();
            _initialPositions = null;
        }
    }

    public class TextTriangle : LyricLayer
    {
        /// <summary>
        /// Vertical spacing between lines; both the camera's y path and the current line index use
        /// it.
        /// </summary>
        public static readonly float LINE_HEIGHT = 120f;

        /// <summary>
        /// Static so that WordAnimator can read it. Once the fonts load it becomes min(1, 1950 /
        /// widest line): a 3000-wide line gives 0.65, and with no lines the division yields
        /// infinity, so it stays 1.
        /// </summary>
        public static float BASE_SCALE = 1f;

        private LyricData _data;

        private GameObject _lyrics;

        private SDFFontSubsetAtlas _atlas;

        private float _yStart;

        private float _yEnd;

        private float _zStart;

        private float _zEnd;

        private float _tStart;

        private float _tEnd;

        /// <summary>
        /// Seconds of the timed window per line, shared statically with WordAnimator. For example,
        /// 20 lines in a 200 s song give (189 - 8) / 20 = 9.05 s.
        /// </summary>
        public static float _lineDuration;

        private float _lastTimestamp;

        private float _originTime;

        /// <summary>
        /// -1 means no line has been shown yet; Update moves it by at most one per frame.
        /// </summary>
        private int _currentLineIndex = -1;

        private List<LineAnimator> _lines;

        private Vector3 _initialCamera;
        
        private Vector3 _cameraTarget;

        public override void Init(LyricData data)
        {
            base.Init();
            _data = data;

            BuildLyrics();

            _camera.fieldOfView = 30f;
            _camera.transparencySortMode = TransparencySortMode.Orthographic;
            _camera.transform.localEulerAngles = new Vector3(0f, -30f, 0f);
            _cameraTarget.Set(2200f, 0f, 0f);
            _camera.transform.localPosition = _cameraTarget;

            _yStart = 0f;
            // The y and z ranges end one row past the last line, matching the 120-down, 250-back
            // placement in BuildLyrics.
            _yEnd = _data.Lines.Length * -LINE_HEIGHT;

            _zStart = 0f;
            _zEnd = _data.Lines.Length * -250f;

            // Camera travel is spread over the song from 8 s after the start to 11 s before the
            // end.
            _tStart = 8f;
            _tEnd = _data.Duration - 11f;

            _lineDuration = (_tEnd - _tStart) / _data.Lines.Length;
            _originTime = Time.time;
        }

        private void BuildLyrics()
        {
            _lyrics = NewGameObject("Lines");
            // Japanese text uses a mincho face, with Pietro Text for Latin letters and digits at
            // 1.15 scale and a baseline shifted by -0.02. The "*" entry uses Pietro Text alone.
            var fontOptions = new Dictionary<string, CompositeFontOption[]>
            {
                {
                    "ja", new []
                    {
                        new CompositeFontOption
                        {
                            CharType = CharType.Default,
                            FontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD
                        },
                        new CompositeFontOption
                        {
                            CharType = CharType.Alphabet,
                            FontName = FontNames.PIETRO_TEXT_REGULAR,
                            BaseScale = 1.15f,
                            BaseLine = -0.02f
                        },
                        new CompositeFontOption
                        {
                            CharType = CharType.Number,
                            FontName = FontNames.PIETRO_TEXT_REGULAR,
                            BaseScale = 1.15f,
                            BaseLine = -0.02f
                        },
                    }
                },
                {
                    "*", new []
                    {
                        new CompositeFontOption
                        {
                            FontName = FontNames.PIETRO_TEXT_REGULAR,
                        }
                    }
                }
            };
            // Lines exist only after this callback runs. _atlas is assigned in the same callback,
            // which is why Update waits on it.
            SDFFontLoader.Load(fontOptions, _data.AllText).Then((SDFFontSubsetAtlas atlas) =>
            {
                _atlas = atlas;
                _atlas.SharedMaterial.SetColor("_Color", Color.black);
                _lines = new List<LineAnimator>();
                float maxWidth = 0f;
                for (int i = 0; i < _data.Lines.Length; i++)
                {
                    var line = NewGameObject("GameObject").AddComponent<LineAnimator>();
                    line.Init(_data.Lines[i].Data, _atlas);
                    line.transform.localPosition = new Vector3(0f, i * -LINE_HEIGHT, i * -250f);
                    _lines.Add(line);
                    if (line.Width > maxWidth)
                    {
                        maxWidth = line.Width;
                    }
                }
                BASE_SCALE = Mathf.Min(1f, 1950f / maxWidth);
                if (BASE_SCALE < 1f)
                {
                    for (int i = 0; i < _lines.Count; i++)
                    {
                        _lines[i].transform.localScale = Vector3.one * 0.85f;
                    }
                }
            });
        }

        void Update()
        {
            if (_atlas == null)
            {
                return;
            }
            Vector3 currentPosition;
            if (!_pausing)
            {
                // Playback time runs 5 s ahead of the resumed timestamp, so the camera leads the
                // audio.
                float time = _lastTimestamp + (Time.time - _originTime) + 5f;
                _cameraTarget.y = MathUtils.Map(time, _tStart, _tEnd, _yStart, _yEnd) + 130f;
                _cameraTarget.z = MathUtils.Map(time, _tStart, _tEnd, _zStart, _zEnd) - 2200f;
                // Index of the line at the camera's position; for example, a target y of 130 gives
                // floor(470 / 120) = 3.
                int currentIndex = Mathf.FloorToInt((600f - _cameraTarget.y) / LINE_HEIGHT);
                if (currentIndex > _currentLineIndex)
                {
                    _currentLineIndex++;
                    if ((0 <= _currentLineIndex) && (_currentLineIndex < _lines.Count))
                    {
                        _lines[_currentLineIndex].Show(
                            _lineDuration * 0.7f,
                            _currentLineIndex != currentIndex,
                            Mathf.Abs(_currentLineIndex - currentIndex) > 5);
                    }
                }
                else if (currentIndex < _currentLineIndex)
                {
                    if ((0 <= _currentLineIndex) && (_currentLineIndex < _lines.Count))
                    {
                        _lines[_currentLineIndex].Hide(Mathf.Abs(_currentLineIndex - currentIndex) > 5);
                    }
                    _currentLineIndex--;
                }
            }
            // The camera moves 3% of the remaining distance to its target each frame, even while
            // paused, so it settles gradually instead of jumping.
            currentPosition = Vector3.Lerp(_camera.transform.position, _cameraTarget, 0.03f);
            _camera.transform.position = currentPosition;

            for (int i = 0; i < _lines.Count; i++)
            {
                var line = _lines[i];
                // dist is how far a line sits above a point 200 below the camera. Lines above that
                // point are scaled via MathUtils.Map from 1 at 0 to 0.1 at 4000 times BASE_SCALE;
                // the others stay at BASE_SCALE.
                float dist = i * -LINE_HEIGHT - (currentPosition.y - 200f);
                float scale = BASE_SCALE;
                if (dist > 0f)
                {
                    scale *= MathUtils.Map(dist, 0f, 4000f, 1f, 0.1f);
                }
                line.transform.localScale = Vector3.one * scale;
            }
        }

        public override void OnDestroy()
        {
            _data = null;
            // The atlas is still null if the fonts never finished loading.
            if (_atlas != null)
            {
                _atlas.Destroy();
            }
            _atlas = null;
            if (_lines != null)
            {
                for (int i = 0; i < _lines.Count; i++)
                {
                    Destroy(_lines[i].gameObject);
                }
                _lines.Clear();
                _lines = null;
            }

            Destroy(_lyrics);
            _lyrics = null;
            base.OnDestroy();
        }

        public override float CurrentTime
        {
            // Seeking restarts the clock from the given timestamp; Update adds the time elapsed
            // since this call.
            set
            {
                _lastTimestamp = value;
                _originTime = Time.time;
            }
        }
    }
}
