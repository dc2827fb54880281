/*
 * FactoryTest is a lyric layer whose Init reads the track title and builds one diagnostic screen
 * from it. The options are a solid background, a border frame, a grid, a microphone level meter,
 * firmware info, a log upload result, a running time counter or a cache clear. Each screen is a
 * MonoBehaviour on a new GameObject. It builds its mesh with ShapeMeshBuilder, or its text through
 * an SDFTextMesh.Build callback, and destroys any material it creates in OnDestroy. The camera is
 * placed so the coordinates match the ±840 by ±525 extents used by the shapes. Playback time
 * reaches the counter screen through CurrentTime.
 */
using System.Linq;
using UnityEngine;
using BestHTTP.Caching;
using LyricSpeaker.Net;
using LyricSpeaker.Connectors;
using LyricSpeaker.MotionScript;
using static LyricSpeaker.Core.Config;
using LyricSpeaker.Text;
using LyricSpeaker.Audio;
using LyricSpeaker.Graphics;
using LyricSpeaker.SkeletalAnimation;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.FactoryTest
{
    internal class Frame : MonoBehaviour
    {
        private Material _material;

        private void Start()
        {
            var builder = new ShapeMeshBuilder();
            builder.Filled = true;

            // The outer rectangle sits 2 units inside the ±840 by ±525 screen extent.
            float xFar = 840f - 2f;
            float yFar = 525 - 2f;

            builder.MoveTo(xFar, yFar);
            builder.LineTo(xFar, -yFar);
            builder.LineTo(-xFar, -yFar);
            builder.LineTo(-xFar, yFar);
            builder.LineTo(xFar, yFar);

            // The second path runs around a rectangle inset by 1 unit, in the opposite direction
            // from the first, to form a 1-unit-wide band.
            xFar--;
            yFar--;
            
            builder.LineTo(xFar, yFar);
            builder.LineTo(-xFar, yFar);
            builder.LineTo(-xFar, -yFar);
            builder.LineTo(xFar, -yFar);
            builder.LineTo(xFar, yFar);

            builder.Update();

            gameObject.AddComponent<MeshFilter>().sharedMesh = builder.Mesh;
            var renderer = gameObject.AddComponent<MeshRenderer>();
            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);
            renderer.sharedMaterial = _material;
        }

        private void OnDestroy()
        {
            Destroy(_material);
            _material = null;
        }
    }

    internal class Grid : MonoBehaviour
    {
        private Material _material;

        private void Start()
        {
            var builder = new ShapeMeshBuilder();
            builder.Filled = false;
            builder.LineWidth = 1f;
            builder.LineCap = ShapeMeshBuilder.LineCaps.Butt;

            // Places vertical lines every 36 units from −828 to 828, 47 lines in all. The 0.5
            // offset centres each 1-unit line between whole coordinates.
            for(int x = -828; x < 840; x += 36) {
                builder.MoveTo(x + 0.5f, 505f);
                builder.LineTo(x + 0.5f, -504f);
            }

            // Places horizontal lines from −504 to 504, 29 lines in all.
            for(int y = -504; y < 525; y += 36) {
                builder.MoveTo(-828, y + 0.5f);
                builder.LineTo(828, y + 0.5f);
            }

            builder.Update();

            gameObject.AddComponent<MeshFilter>().sharedMesh = builder.Mesh;
            var renderer = gameObject.AddComponent<MeshRenderer>();
            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);
            renderer.sharedMaterial = _material;
        }

        private void OnDestroy()
        {
            Destroy(_material);
            _material = null;
        }
    }


    internal class RectMesh : MonoBehaviour
    {
        private Material _material;

        /// <summary>
        /// Reads and writes the material created in Awake. Setting it right after AddComponent
        /// works because Unity runs Awake during AddComponent.
        /// </summary>
        public Color Color
        {
            get => _material.GetColor("_Color");
            set => _material.SetColor("_Color", value);
        }

        private void Awake()
        {
            var builder = new ShapeMeshBuilder();
            builder.Filled = true;
            // The meter scales this mesh on y from the object's origin, so its height maps
            // directly to the level.
            builder.Rectangle(-200f, 0f, 400f, 800f);
            builder.Update();

            gameObject.AddComponent<MeshFilter>().sharedMesh = builder.Mesh;
            var renderer = gameObject.AddComponent<MeshRenderer>();
            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);
            renderer.sharedMaterial = _material;
        }

        private void OnDestroy()
        {
            Destroy(_material);
            _material = null;
        }
    }

    internal class LevelMeter : MonoBehaviour
    {
        private GameObject _meter;
        private SDFTextMesh _dbText;
        private float _db;

        private void Start()
        {
            var backMesh = new GameObject() {
                layer = gameObject.layer
            };
            backMesh.transform.SetParent(transform, false);
            backMesh.AddComponent<RectMesh>().Color = new Color(0f, 0f, 0f, 0.2f);
            backMesh.transform.localPosition = new Vector3(0f, -400f);

            var meter = new GameObject();
            meter.layer = gameObject.layer;
            meter.transform.SetParent(transform, false);
            meter.AddComponent<RectMesh>().Color = Color.black;
            meter.transform.localPosition = new Vector3(0f, -400f);
            _meter = meter;

            // The character set covers every string Update can show: digits, '.', '-', "db" and
            // "Mute".
            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD, "0123456789.-dbMute", (textmesh) => {
                _dbText = textmesh;
                _dbText.gameObject.layer = gameObject.layer;
                _dbText.Size = 100f;
                _dbText.Color = Color.black;
                _dbText.transform.SetParent(transform, false);
                _dbText.transform.SetParent(transform, false);
                _dbText.transform.localPosition = new Vector3(230f, 0f);
            });
        }

        private void Update()
        {
            // Build delivers the text mesh through a callback, so nothing updates until it has
            // arrived.
            if(_dbText == null) return;

            // Converts loudness to decibels, so loudness 0.5 gives 0 dB. Silence gives log10(0),
            // which is negative infinity.
            var db = 20f * Mathf.Log10(MicrophoneInput.Loudness * 2f);

            // On silence, the smoothed value resets to the −96 dB floor and the bar collapses to
            // zero height.
            if(float.IsNegativeInfinity(db)) {
                _db = -96f;
                _dbText.Text = "Mute";
                _meter.transform.localScale = new Vector3(1f, 0f);
                return;
            }

            // Moves halfway toward the new reading each frame; from −96 with a reading of −20, the
            // next value is −58.
            _db += (db - _db) * 0.5f;
            _dbText.Text = string.Format("{0:f1}db", _db);
            // Maps −96..0 dB onto bar height 0..1, so −48 dB draws half the full height.
            _meter.transform.localScale = new Vector3(1f, MathUtils.Map(_db, -96f, 0f, 0f, 1f, true));
        }
    }

    internal class FirmwareInfoDisplay : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before Start runs; FactoryTest sets it right after AddComponent.
        /// </summary>
        public BaseConnector Connector;
        private SDFFont _font;
        private SDFTextMesh _text;

        private void Start()
        {
            // Subscribes before sending the request, so the reply handler is already in place when
            // it arrives.
            Connector.OnFirmwareInfo += OnFirmwareInfo;
            Connector.GetFirmwareInfo();
        }

        private void OnFirmwareInfo(FirmwareInfo info)
        {
            string infoText = string.Format("LS9 Version: {0}\nLS-Proxy Version: {1}\nLS-Unity Version: {2}\n\nRSSI: {3} dbm",
                info.ls_ver, info.proxy_ver, General.Manifest.buildNumber, info.rssi);

            // Each reply builds a new text mesh.
            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD, infoText, (textmesh) => {
                _text = textmesh;
                _text.gameObject.layer = gameObject.layer;
                _text.Size = 100f;
                _text.LineHeight = 1.2f;
                _text.Color = Color.black;
                _text.HorizontalAlign = HorizontalAlign.Center;
                _text.VerticalAlign = VerticalAlign.Middle;
                _text.transform.SetParent(transform, false);
                _text.Text = infoText;

                _text.BuildMesh();

                var bounds = _text.Bounds;
                // Scales the text so its larger side becomes 650 units; bounds 1300 wide give a
                // scale of 0.5.
                var scalerate = 650f / Mathf.Max(bounds.size.x, bounds.size.y);
                _text.transform.localScale = Vector3.one * scalerate;
            });
        }

        private void OnDestroy()
        {
            Connector.OnFirmwareInfo -= OnFirmwareInfo;

            if(_font != null) {
                _font.Destroy();
                _font = null;
            }
        }
    }

    internal class SendLogFiles : MonoBehaviour
    {
        private SDFFont _font;
        private SDFTextMesh _text;

        private void Start()
        {
            // The upload result arrives later, possibly after this screen is gone.
            LogSender.Send().Catch(e => {
                ShowResult("Sending failed.");
            }).Done(id => {
                ShowResult(string.Format("Success!\nLog ID is {0}", id));
            });
        }

        private void ShowResult(string text)
        {
            // Unity's == returns true for destroyed objects, so a result that comes after teardown
            // is ignored.
            if(gameObject == null) return;

            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD, text, (textmesh) => {
                _text = textmesh;
                _text.gameObject.layer = gameObject.layer;
                _text.Size = 100f;
                _text.LineHeight = 1.2f;
                _text.Color = Color.black;
                _text.HorizontalAlign = HorizontalAlign.Center;
                _text.VerticalAlign = VerticalAlign.Middle;
                _text.transform.SetParent(transform, false);
                _text.Text = text;

                _text.BuildMesh();

                var bounds = _text.Bounds;
                // Only shrinks text whose larger side passes 1300 units; smaller text stays at
                // scale 1.
                var scalerate = Mathf.Min(1f, 1300f / Mathf.Max(bounds.size.x, bounds.size.y));
                _text.transform.localScale = Vector3.one * scalerate;
            });
        }

        private void OnDestroy()
        {
            if(_font != null) {
                _font.Destroy();
                _font = null;
            }
        }
    }

    internal class Never10 : MonoBehaviour
    {
        private SDFTextMesh _text;
        private float _lastTimestamp;
        private float _lastReceived;

        private void Start()
        {
            // The tabular-number font keeps digit widths fixed so the counter does not jitter as
            // it changes.
            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD_TABULAR_NUMBER, "0123456789.- Received:Current:", (textmesh) => {
                _text = textmesh;
                _text.gameObject.layer = this.gameObject.layer;
                _text.transform.SetParent(this.transform, false);
                _text.Size = 200f;
                _text.Color = Color.black;
                _text.transform.localPosition = new Vector3(-180f, -50f, 0f);
            });
        }

        /// <summary>
        /// Records the reported playback time together with the local clock when it arrived.
        /// </summary>
        public void SetCurrent(float time)
        {
            _lastTimestamp = time;
            _lastReceived = Time.time;
        }

        private void Update()
        {
            if(_text != null) {
                float elapsed = Time.time - _lastReceived;
                // Extrapolates between reports: if 12.000 arrived at Time.time 5.0, the display
                // shows 12.250 at 5.25.
                var currentTime = _lastTimestamp + elapsed;
                _text.Text = currentTime.ToString("F3");
            }
        }
    }

    public class FactoryTest : Rendering.LyricLayer
    {
        public static readonly string ARTIST = "Lyric Speaker Testing Team";

        private SDFFont _font;
        private Never10 _counter;

        public void Init(LyricSearchQuery trackInfo, BaseConnector connector)
        {
            this.Init();

            // fieldOfView*PI/360 is half the vertical angle in radians. At this distance, the view
            // is 1050 units high at z = 0.
            float cameraDist = (1050f / Mathf.Tan(_camera.fieldOfView * Mathf.PI / 360f)) / 2;
            _camera.transform.position = new Vector3(0f, 0f, -cameraDist);

            // Track titles select the screen. Titles not listed here are shown as centred text.
            switch(trackInfo.title) {
                case "全黒":
                    _camera.clearFlags = CameraClearFlags.SolidColor;
                    _camera.backgroundColor = Color.black;
                    break;

                case "全グレー":
                    _camera.clearFlags = CameraClearFlags.SolidColor;
                    _camera.backgroundColor = Color.gray;
                    break;

                case "枠":
                    NewGameObject("Frame").AddComponent<Frame>();
                    break;

                case "格子":
                    NewGameObject("Grid").AddComponent<Grid>();
                    break;

                case "1 KHz Mic check":
                    NewGameObject("LevelMeter").AddComponent<LevelMeter>();
                    break;

                case "Firmware & Network info":
                    // The connector is assigned before Start runs on the next frame, as
                    // FirmwareInfoDisplay requires.
                    NewGameObject("FirmwareInfo").AddComponent<FirmwareInfoDisplay>().Connector = connector;
                    break;

                case "Send Log Files":
                    NewGameObject("SendLogFiles").AddComponent<SendLogFiles>();
                    break;

                case "Never Reach to The 10":
                    var counter = NewGameObject("Never10");
                    // Kept so CurrentTime can forward playback time to it; the other screens leave
                    // it null.
                    _counter = counter.AddComponent<Never10>();
                    break;

                case "Clear All Cache":
                    // Clears both the HTTP cache and the motion script cache, then confirms with a
                    // title.
                    HTTPCacheService.BeginClear();
                    MotionScriptManager.ClearCache();
                    SetTitle("Cache Cleared!");
                    break;

                // Adds nothing, leaving the layer's default background.
                case "全白（透明）":
                    break;

                default:
                    SetTitle(trackInfo.title);
                    break;
            }
        }

        private void SetTitle(string text)
        {
            SDFTextMesh.Build(FontNames.A_OTF_GOTHIC_MB101_PRO_B, text, (SDFTextMesh title) => {
                // The title goes on this layer's _id layer.
                title.gameObject.layer = _id;
                title.transform.SetParent(this.transform, false);
                title.Size = 100f;
                title.Color = Color.black;
                title.Text = text;
                title.HorizontalAlign = HorizontalAlign.Center;
                title.VerticalAlign = VerticalAlign.Middle;
                title.BuildMesh();
            });
        }

        public override void OnDestroy()
        {
            if(_font != null) {
                _font.Destroy();
                _font = null;
            }

            base.OnDestroy();
        }

        public override float CurrentTime
        {
            // Playback time is forwarded only when the counter screen is active.
            set {
                if(_counter != null) {
                    _counter.SetCurrent(value);
                }
            }
        }
    }
}
