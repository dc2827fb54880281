/*
 * Builds and drives the app's overlay elements on the UI layer. Init creates the manager under the
 * camera's parent, and Build lays out the notification, status, credit and debug roots, the time
 * text, the two value displays and a full-screen black quad. Text meshes arrive through
 * SDFTextMesh.Build callbacks, so the setters keep their state in fields and the callbacks apply
 * whatever was set before they ran. The track time is held as a value plus the game time it was
 * taken at. Credit builds carry a serial, so only the latest request's mesh is kept.
 */
using System;
using LyricSpeaker.Connectors;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Net;
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace LyricSpeaker.UI
{
    /// <summary>
    /// The app's own screen elements, drawn by the status layer's camera over the motions:
    /// notifications (NotificationManager), the track time, the lyric credit, the volume and brightness displays,
    /// the sound only screen and the debug info.
    /// The camera sits where 1 unit = 1 px and (0, 0) is the centre of the 1920x1080 screen.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Unity layer of the UI elements.
        /// </summary>
        public const int UI_LAYER = 5;

        /// <summary>
        /// With the camera at 1 unit per pixel and the origin at the centre, the screen edges lie
        /// at x = ±960 and y = ±540, and Margin keeps corner elements 60 units in from them.
        /// </summary>
        private const float ScreenWidth = 1920f;
        private const float ScreenHeight = 1080f;
        private const float Margin = 60f;

        /// <summary>
        /// Width of the notification texts; a longer line scrolls.
        /// </summary>
        internal const float NotificationBoxWidth = 1200f;

        /// <summary>
        /// The time text is built from these characters and only then given its Text; FormatTime
        /// emits only digits, ':', '/' and spaces, all of which are here.
        /// </summary>
        private const string TimeChars = "0123456789:/- ";

        public static UIManager Instance { get; private set; }

        /// <summary>
        /// Builds the UI under the layer of the given camera and makes the camera see the UI layer.
        /// </summary>
        public static void Init(Camera camera)
        {
            // Adds bit 5 (value 32) to the mask and leaves the layers the camera already renders.
            camera.cullingMask |= 1 << UI_LAYER;

            var go = new GameObject("UI");
            go.layer = UI_LAYER;
            // Parented beside the camera, under its parent, with worldPositionStays false so the
            // local positions set in Build are used as given; Build runs at once, so the roots
            // exist when Init returns.
            go.transform.SetParent(camera.transform.parent, false);
            Instance = go.AddComponent<UIManager>();
            Instance._camera = camera;
            Instance.Build();
        }

        private Camera _camera;

        private GameObject _notificationRoot;
        private GameObject _statusRoot;

        /// <summary>
        /// Exists only once the Build callback has run; until then the time setters just store
        /// state in the fields below.
        /// </summary>
        private SDFTextMesh _timeText;
        private bool _timeShown;
        private bool _updateTime;
        /// <summary>
        /// _time is the track time at game time _timeSetAt; while _updateTime is on, the shown time
        /// is _time + (Time.time - _timeSetAt).
        /// </summary>
        private float _time;
        private float _duration;
        private float _timeSetAt;

        private GameObject _creditRoot;
        private SDFTextMesh _creditText;
        /// <summary>
        /// Raised by each SetCredit that starts a build and by HideCredit; a build callback whose
        /// serial no longer matches discards its mesh.
        /// </summary>
        private int _creditSerial;

        private VolumeDisplay _volumeDisplay;
        private VolumeDisplay _brightnessDisplay;

        private GameObject _soundOnly;
        private Mesh _soundOnlyMesh;
        private Material _soundOnlyMaterial;

        public DebugInfo DebugInfo { get; private set; }

        /// <summary>
        /// Parent of the notification (message) texts: the bottom left corner.
        /// </summary>
        internal GameObject NotificationRoot
        {
            get { return _notificationRoot; }
        }

        /// <summary>
        /// Parent of the status texts: centred below the waiting icosahedron.
        /// </summary>
        internal GameObject StatusRoot
        {
            get { return _statusRoot; }
        }

        /// <summary>
        /// Returns a new array on each read; Latin text uses one font, and kana and kanji share a
        /// second.
        /// </summary>
        internal static CompositeFontOption[] FontOptions
        {
            get
            {
                return new CompositeFontOption[] {
                    new CompositeFontOption { CharType = CharType.Default, FontName = FontNames.WHITNEY_SEMIBOLD },
                    new CompositeFontOption { CharType = CharType.Kana, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B },
                    new CompositeFontOption { CharType = CharType.Kanji, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B },
                };
            }
        }

        /// <summary>
        /// A new GameObject starts on the Default layer rather than its parent's, so the layer is
        /// set here for the camera's mask to include it; parent defaults to the manager's own
        /// GameObject.
        /// </summary>
        internal GameObject NewGameObject(string name, GameObject parent = null)
        {
            var go = new GameObject(name);
            go.layer = UI_LAYER;
            go.transform.SetParent((parent ?? gameObject).transform, false);
            return go;
        }

        private void Build()
        {
            // Worked: x = -960 + 2*60 + 1200 = 360 and y = -540 + 260 = -280, so a 1200-wide box
            // ending here starts at x = -840, two margins in from the left edge.
            _notificationRoot = NewGameObject("Notification");
            // At the right end of the texts' box (NotificationText.BuildWithBoxWidth).
            _notificationRoot.transform.localPosition = new Vector3(-ScreenWidth * 0.5f + Margin * 2f + NotificationBoxWidth, -ScreenHeight * 0.5f + 260f, 0f);

            _statusRoot = NewGameObject("Status");
            _statusRoot.transform.localPosition = new Vector3(0f, -260f, 0f);

            _creditRoot = NewGameObject("Credit");
            _creditRoot.transform.localPosition = new Vector3(-ScreenWidth * 0.5f + Margin, ScreenHeight * 0.5f - Margin, 0f);
            _creditRoot.SetActive(false);

            var debugInfo = NewGameObject("DebugInfo");
            debugInfo.transform.localPosition = new Vector3(-ScreenWidth * 0.5f + Margin, ScreenHeight * 0.5f - Margin, 0f);
            DebugInfo = debugInfo.AddComponent<DebugInfo>();
            debugInfo.SetActive(false);

            // Setting Text, active state and time inside the callback applies whatever SetTime,
            // ShowTime or HideTime stored before the mesh existed; the text sits at (900, -480),
            // anchored by its bottom right.
            SDFTextMesh.Build(FontOptions, TimeChars, (textMesh) =>
            {
                _timeText = textMesh;
                _timeText.gameObject.name = "Time";
                _timeText.gameObject.layer = UI_LAYER;
                _timeText.transform.SetParent(transform, false);
                _timeText.transform.localPosition = new Vector3(ScreenWidth * 0.5f - Margin, -ScreenHeight * 0.5f + Margin, 0f);
                _timeText.Size = 24f;
                _timeText.Color = new Color(0f, 0f, 0f, 0.6f);
                _timeText.HorizontalAlign = HorizontalAlign.Right;
                _timeText.VerticalAlign = VerticalAlign.Bottom;
                _timeText.Text = FormatTime(_time, _duration);
                _timeText.gameObject.SetActive(_timeShown);
            });

            _volumeDisplay = NewVolumeDisplay("VolumeDisplay", false);
            _brightnessDisplay = NewVolumeDisplay("BrightnessDisplay", true);

            BuildSoundOnly();
        }

        private VolumeDisplay NewVolumeDisplay(string name, bool brightness)
        {
            var go = NewGameObject(name);
            // x = 960 - 60 - 40 = 860 at the vertical centre; the volume and brightness displays
            // share this spot.
            go.transform.localPosition = new Vector3(ScreenWidth * 0.5f - Margin - 40f, 0f, 0f);
            // RawImage comes with it ([RequireComponent]); the display is hidden until a value changes.
            var display = go.AddComponent<VolumeDisplay>();
            display.GetComponent<UnityEngine.UI.RawImage>().material = new Material(Shader.Find("Lyric Speaker/UI/Volume"));
            display.BrightnessMode = brightness;
            return display;
        }

        private void BuildSoundOnly()
        {
            var builder = new ShapeMeshBuilder();
            builder.Filled = true;
            builder.Rectangle(-ScreenWidth * 0.5f, -ScreenHeight * 0.5f, ScreenWidth, ScreenHeight);
            builder.Update();
            _soundOnlyMesh = builder.Mesh;

            _soundOnly = NewGameObject("SoundOnly");
            _soundOnly.AddComponent<MeshFilter>().sharedMesh = _soundOnlyMesh;
            _soundOnlyMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
            _soundOnlyMaterial.SetColor("_Color", Color.black);
            var renderer = _soundOnly.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = _soundOnlyMaterial;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            _soundOnly.SetActive(false);
        }

        private void Update()
        {
            // Example: SetTime(30, 200) at game time 10 followed at once by EnableUpdateTime; at
            // game time 15 the text reads 0:35 / 3:20. Nothing is redrawn while the text is hidden
            // or not yet built.
            if (_updateTime && _timeText != null && _timeShown)
            {
                _timeText.Text = FormatTime(_time + Time.time - _timeSetAt, _duration);
            }
        }

        private void OnDestroy()
        {
            // Meshes and materials made in code are assets that destroying the GameObject does not
            // free, so they are destroyed explicitly.
            Destroy(_soundOnlyMesh);
            Destroy(_soundOnlyMaterial);
            if (Instance == this)
            {
                Instance = null;
            }
        }

        // Debug info

        public void ToggleDebugInfo()
        {
            DebugInfo.gameObject.SetActive(!DebugInfo.gameObject.activeSelf);
        }

        public void UpdateDebugInfo(LyricSearchQuery query)
        {
            DebugInfo.Query = query;
        }

        public void SetCastAppName(string appName)
        {
            DebugInfo.AppName = appName;
        }

        public void SetSourceType(SourceType sourceType)
        {
            DebugInfo.SourceType = sourceType;
        }

        public void SetRepeatShuffle(RepeatState repeat, ShuffleState shuffle)
        {
            DebugInfo.RepeatState = repeat;
            DebugInfo.ShuffleState = shuffle;
        }

        // Track time

        /// <summary>
        /// Sets the track time; while updating is enabled, it goes on with the game time from here.
        /// </summary>
        public void SetTime(float time, float duration)
        {
            _time = time;
            _duration = duration;
            // Re-anchors to now, so a running clock continues from the new time; the text is
            // updated at once even when updating is off.
            _timeSetAt = Time.time;
            if (_timeText != null)
            {
                _timeText.Text = FormatTime(_time, _duration);
            }
        }

        public void ShowTime()
        {
            _timeShown = true;
            if (_timeText != null)
            {
                _timeText.gameObject.SetActive(true);
            }
        }

        public void HideTime()
        {
            _timeShown = false;
            if (_timeText != null)
            {
                _timeText.gameObject.SetActive(false);
            }
        }

        public void EnableUpdateTime()
        {
            // Only on the off-to-on change; calling it while already on keeps the running anchor
            // rather than restarting from _time.
            if (!_updateTime)
            {
                // Go on from the time shown now.
                _timeSetAt = Time.time;
            }
            _updateTime = true;
        }

        public void DisableUpdateTime()
        {
            if (_updateTime)
            {
                // Folds the elapsed time into _time so the shown value freezes: with _time 30 set
                // at game time 10 and a disable at 14, _time becomes 34, anchored at 14.
                _time += Time.time - _timeSetAt;
                _timeSetAt = Time.time;
            }
            _updateTime = false;
        }

        private static string FormatTime(float time, float duration)
        {
            // A positive duration gives 1:05 / 3:20; zero or a negative duration gives the elapsed
            // part alone, 1:05.
            return duration > 0f ? string.Format("{0} / {1}", FormatMinutes(time), FormatMinutes(duration)) : FormatMinutes(time);
        }

        private static string FormatMinutes(float seconds)
        {
            // Floors, and clamps negatives to 0; minutes are not wrapped into hours, so 125.7 s
            // gives 2:05 and 3725 s gives 62:05.
            var total = Mathf.Max(0, Mathf.FloorToInt(seconds));
            return string.Format("{0}:{1:00}", total / 60, total % 60);
        }

        // Lyric credit

        /// <summary>
        /// Shows the writer, the publisher and the license of the lyrics; null (or none of them) hides the credit.
        /// </summary>
        public void SetCredit(LyricData data)
        {
            var text = CreditText(data);
            if (string.IsNullOrEmpty(text))
            {
                HideCredit();
                return;
            }
            if (_creditText != null && _creditText.Text == text)
            {
                _creditRoot.SetActive(true);
                return;
            }

            // Example: two calls give serials 1 and 2; if the first callback arrives after the
            // second call, 1 != 2 and its mesh is destroyed. The this == null test uses Unity's
            // check for a destroyed manager.
            var serial = ++_creditSerial;
            SDFTextMesh.Build(FontOptions, text, (textMesh) =>
            {
                if (serial != _creditSerial || this == null)
                {
                    Destroy(textMesh.gameObject);
                    return;
                }
                if (_creditText != null)
                {
                    Destroy(_creditText.gameObject);
                }
                _creditText = textMesh;
                _creditText.gameObject.name = "CreditText";
                _creditText.gameObject.layer = UI_LAYER;
                _creditText.transform.SetParent(_creditRoot.transform, false);
                _creditText.Size = 20f;
                _creditText.LineHeight = 1.3f;
                _creditText.Color = new Color(0f, 0f, 0f, 0.6f);
                _creditText.VerticalAlign = VerticalAlign.Top;
                _creditText.Text = text;
                _creditRoot.SetActive(true);
            });
        }

        public void HideCredit()
        {
            // Bumping the serial makes any build still pending discard its mesh, so a late
            // callback cannot show the credit again.
            _creditSerial++;
            _creditRoot.SetActive(false);
        }

        private static string CreditText(LyricData data)
        {
            if (data == null)
            {
                return null;
            }
            var lines = new System.Collections.Generic.List<string>();
            // Example: writer A and license B give "Lyrics by A", a line break, then "B"; the
            // publisher line is skipped when empty, and no fields at all give an empty string.
            if (!string.IsNullOrEmpty(data.Writer)) { lines.Add("Lyrics by " + data.Writer); }
            if (!string.IsNullOrEmpty(data.Publisher)) { lines.Add(data.Publisher); }
            if (!string.IsNullOrEmpty(data.License)) { lines.Add(data.License); }
            return string.Join("\n", lines.ToArray());
        }

        // Volume and brightness

        public float Volume
        {
            set { _volumeDisplay.Value = value; }
        }

        public float Brightness
        {
            set { _brightnessDisplay.Value = value; }
        }

        public void HideBrightnessDisplay()
        {
            if (_brightnessDisplay.gameObject.activeSelf)
            {
                _brightnessDisplay.Hide();
            }
        }

        // Sound only: the screen is turned dark while the brightness is at its lowest.

        public void StartSoundOnlyLayer()
        {
            _soundOnly.SetActive(true);
        }

        public void RemoveSoundOnlyLayer()
        {
            _soundOnly.SetActive(false);
        }
    }
}
