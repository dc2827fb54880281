/*
 * Keeps the shown values in fields whose setters only mark the text dirty. Update rebuilds the
 * whole string at most once a frame, and only once the text mesh exists. Awake asks for that mesh,
 * which arrives later through a callback. Values set before then are kept and appear with the
 * first build.
 */
using System.Text;
using LyricSpeaker.Connectors;
using LyricSpeaker.Core;
using LyricSpeaker.Net;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.UI
{
    /// <summary>
    /// Text at the top left with the app's state, versions and the current track (Space key in MainController).
    /// Only ASCII is loaded: other characters are drawn as the font's last resort character.
    /// </summary>
    public class DebugInfo : MonoBehaviour
    {
        /// <summary>
        /// Only these characters are passed to SDFTextMesh.Build when it creates the mesh.
        /// </summary>
        private const string Chars = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

        private SDFTextMesh _text;
        /// <summary>
        /// Starts true so the first text is built as soon as the mesh arrives.
        /// </summary>
        private bool _needsUpdate = true;

        private string _state = "";
        private string _appName = "";
        private SourceType _sourceType = SourceType.None;
        private RepeatState _repeatState;
        private ShuffleState _shuffleState;
        /// <summary>
        /// A default struct with null strings, which BuildText formats as empty until Query is set.
        /// </summary>
        private LyricSearchQuery _query;

        public string State
        {
            get { return _state; }
            set { _state = value; _needsUpdate = true; }
        }

        internal string AppName
        {
            set { _appName = value; _needsUpdate = true; }
        }

        internal SourceType SourceType
        {
            set { _sourceType = value; _needsUpdate = true; }
        }

        internal RepeatState RepeatState
        {
            set { _repeatState = value; _needsUpdate = true; }
        }

        internal ShuffleState ShuffleState
        {
            set { _shuffleState = value; _needsUpdate = true; }
        }

        internal LyricSearchQuery Query
        {
            set { _query = value; _needsUpdate = true; }
        }

        /// <summary>
        /// Reads the versions, the device ID and the country again from Config.
        /// </summary>
        public void UpdateVersion()
        {
            // BuildText reads Config directly each time, so marking the text dirty is enough.
            _needsUpdate = true;
        }

        private void Awake()
        {
            SDFTextMesh.Build(UIManager.FontOptions, Chars, (textMesh) =>
            {
                // Unity's == treats a destroyed component as null. If this object went away while
                // the font loaded, the new mesh is destroyed so it is not left orphaned.
                if (this == null)
                {
                    Destroy(textMesh.gameObject);
                    return;
                }
                _text = textMesh;
                _text.gameObject.name = "DebugInfoText";
                // Gives the text this object's layer, so it is drawn on the same layer.
                _text.gameObject.layer = gameObject.layer;
                _text.transform.SetParent(transform, false);
                _text.Size = 20f;
                _text.LineHeight = 1.3f;
                _text.Color = Color.black;
                _text.VerticalAlign = VerticalAlign.Top;
                // Set again in case Update ran while the mesh was loading.
                _needsUpdate = true;
            });
        }

        private void Update()
        {
            // While _text is null the flag stays set, so no change made before the mesh is ready
            // is lost.
            if (_needsUpdate && _text != null)
            {
                _needsUpdate = false;
                _text.Text = BuildText();
            }
        }

        private string BuildText()
        {
            // The manifest may be null, and the build number then shows as empty.
            var manifest = Config.General.Manifest;
            var sb = new StringBuilder();
            sb.AppendFormat("State: {0}\n", _state);
            sb.AppendFormat("LS-Unity: {0}  LS9: {1}  LS-Proxy: {2}\n",
                manifest == null ? "" : manifest.buildNumber, Config.General.LibreVersion, Config.General.ProxyVersion);
            sb.AppendFormat("Device ID: {0}  Country: {1}\n", Config.General.DeviceID, Config.General.Country);
            sb.AppendFormat("Source: {0}  App: {1}  Repeat: {2}  Shuffle: {3}\n", _sourceType, _appName, _repeatState, _shuffleState);
            sb.AppendFormat("Track: {0} / {1} / {2} ({3} ms)", _query.title, _query.artist, _query.album, _query.duration);
            return sb.ToString();
        }
    }
}
