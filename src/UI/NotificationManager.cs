using System;
using LyricSpeaker.UI.Element;
using UnityEngine;
using log4net;

namespace LyricSpeaker.UI
{
    /// <summary>
    /// Shows one notification at a time on the UI (UIManager must be inited):
    /// a status (StatusText: black lines centred below the waiting icosahedron, kept until replaced or hidden),
    /// or a message (NotificationText: lines at the bottom left beside a corner cut mark, hidden after a time).
    /// A new notification hides the one shown; the texts appear once their font is loaded.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NotificationManager));

        /// <summary>
        /// Slide-in seconds of a message and its mark. HideTime is the hide duration used when a
        /// new notification replaces the one shown.
        /// </summary>
        private const float ShowTime = 0.5f;
        private const float HideTime = 0.3f;
        private const float TrackInfoTime = 7f;
        private const float ScrollSpeed = 80f;  // px/s of an overflowing message line

        private const float StatusSize = 40f;
        private const float StatusSubSize = 26f;
        private const float StatusMargin = 16f;
        private const float MessageSize = 40f;
        private const float MessageSubSize = 26f;
        private const float MessageMargin = 10f;
        private const float MarkSize = 24f;

        // Characters loaded besides the texts, for Replace (progress).
        private const string ReplaceChars = "0123456789%().";

        /// <summary>
        /// Bumped by every Clear and scene reset. A callback that finds a different serial belongs
        /// to a notification already replaced.
        /// </summary>
        private static int _serial;
        private static bool _isStatusShown;
        private static string _replacedText;
        /// <summary>
        /// -1 means no timer. Only one delayed show, one auto-hide and one blink interval exist at
        /// a time.
        /// </summary>
        private static int _showTimer = -1;
        private static int _hideTimer = -1;
        private static int _alertTimer = -1;

        private static StatusText[] _statusLines;
        private static NotificationText[] _messageLines;
        private static CornerCutRect _mark;
        private static Underline _underline;
        private static int _underlineFrame;

        static NotificationManager()
        {
            // A new scene (the engine's reset) starts with nothing shown.
            EngineLoop.Resetting += () =>
            {
                // Scene objects are gone, so only references are dropped; the bump makes pending
                // font callbacks discard their lines.
                _serial++;
                _isStatusShown = false;
                _replacedText = null;
                _showTimer = _hideTimer = _alertTimer = -1;
                _statusLines = null;
                _messageLines = null;
                _mark = null;
                _underline = null;
            };
        }

        /// <summary>
        /// A status is shown (or about to be).
        /// </summary>
        public static bool IsStatusShown
        {
            get { return _isStatusShown; }
        }

        /// <summary>
        /// Shows a status, kept until replaced or hidden.
        /// </summary>
        /// <param name="text">Status, may have several lines.</param>
        /// <param name="sub">Smaller line below it; "" for none.</param>
        /// <param name="alert">The status blinks.</param>
        /// <param name="delay">Seconds before it shows.</param>
        /// <param name="duration">Seconds it takes to slide in.</param>
        /// <param name="underline">An underline sweeps below it.</param>
        public static void ShowStatus(string text, string sub, bool alert, float delay, float duration, bool underline = false)
        {
            log.InfoFormat("ShowStatus: {0} {1}", text, sub);
            // The serial is taken now, before the delay, so a later Show or Hide during the delay
            // or font load cancels this status.
            var serial = Clear(HideTime);
            _isStatusShown = true;
            // A progress text left from the previous status must not be applied to this one.
            _replacedText = null;

            After(delay, () =>
            {
                var options = new NotificationTextCreateOption[] { Option(text), Option(sub) };
                StatusText.CreateMulti(options, (lines) =>
                {
                    var root = UIManager.Instance.StatusRoot;
                    float offsetY = 0f;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (lines[i] == null) { continue; }
                        // A null line takes no space; each built line pushes the next one down by
                        // its height plus the margin.
                        lines[i].Build(i == 0 ? StatusSize : StatusSubSize, StatusMargin, 20f, root, offsetY);
                        offsetY += lines[i].Height + StatusMargin;
                    }

                    if (serial != _serial)
                    {
                        // Replaced or hidden while the font was loading.
                        foreach (var line in lines) { if (line != null) { line.Hide(0f); } }
                        return;
                    }

                    _statusLines = lines;
                    // Applies a Replace made while the font was loading.
                    if (_replacedText != null && lines[0] != null)
                    {
                        lines[0].Replace(_replacedText);
                    }
                    foreach (var line in lines) { if (line != null) { line.Show(duration, alert); } }
                    if (underline)
                    {
                        var width = lines[0] != null ? lines[0].Width : 0f;
                        // Centred under the first line, one margin below the last line's trailing
                        // margin: heights 50 and 30 give offsetY 112 and y -128.
                        ShowUnderline(root, -width * 0.5f, -(offsetY + StatusMargin), width);
                    }
                });
            });
        }

        /// <summary>
        /// Shows a message.
        /// </summary>
        /// <param name="text">Message, may have several lines.</param>
        /// <param name="sub">Smaller line below it; "" for none.</param>
        /// <param name="alert">The mark beside it blinks.</param>
        /// <param name="delay">Seconds before it shows.</param>
        /// <param name="duration">Seconds it is shown; 0 keeps it until replaced or hidden.</param>
        /// <param name="underline">An underline sweeps below it.</param>
        public static void ShowMessage(string text, string sub, bool alert, float delay, float duration, bool underline = false)
        {
            log.InfoFormat("ShowMessage: {0} {1}", text, sub);
            var serial = Clear(HideTime);
            // The third text is empty so that a message has the same three line slots as track
            // info.
            After(delay, () => CreateMessage(serial, new string[] { text, sub, "" }, alert, duration, underline));
        }

        /// <summary>
        /// Shows the track's title, artist and album as a message for some seconds.
        /// </summary>
        public static void ShowTrackInfo(string title, string artist, string album)
        {
            log.InfoFormat("ShowTrackInfo: {0} / {1} / {2}", title, artist, album);
            var serial = Clear(HideTime);
            // No delay: shown as soon as its font loads, and hidden after TrackInfoTime seconds.
            CreateMessage(serial, new string[] { title ?? "", artist ?? "", album ?? "" }, false, TrackInfoTime, false);
        }

        /// <summary>
        /// Replaces the first line of the status shown (progress).
        /// </summary>
        public static void Replace(string text)
        {
            // Ignored without a status, so progress cannot appear on a message or after Hide.
            if (!_isStatusShown)
            {
                return;
            }
            // Kept so that lines still loading take it when they arrive.
            _replacedText = text;
            if (_statusLines != null && _statusLines[0] != null)
            {
                _statusLines[0].Replace(text);
            }
        }

        /// <summary>
        /// Hides the notification shown, in the given seconds.
        /// </summary>
        public static void Hide(float duration)
        {
            log.Debug("Hide notification");
            Clear(duration);
        }

        // Hides what is shown and drops what is about to be shown; returns the serial of the next notification.
        private static int Clear(float duration)
        {
            // Bumped first so that any callback pending from the previous notification sees it is
            // stale.
            _serial++;
            _isStatusShown = false;

            Timer.ClearTimeout(_showTimer);
            _showTimer = -1;
            Timer.ClearTimeout(_hideTimer);
            _hideTimer = -1;
            Timer.ClearInterval(_alertTimer);
            _alertTimer = -1;

            if (_statusLines != null)
            {
                foreach (var line in _statusLines) { if (line != null) { line.Hide(duration); } }
                _statusLines = null;
            }
            if (_messageLines != null)
            {
                foreach (var line in _messageLines) { if (line != null) { line.Hide(duration); } }
                _messageLines = null;
            }
            if (_mark != null)
            {
                // The mark is destroyed at once instead of fading with the lines.
                UnityEngine.Object.Destroy(_mark.gameObject);
                _mark = null;
            }
            if (_underline != null)
            {
                // It can stop once it has started (a frame after it was made).
                if (_underlineFrame < Time.frameCount)
                {
                    _underline.Stop();
                }
                else
                {
                    UnityEngine.Object.Destroy(_underline.gameObject);
                }
                _underline = null;
            }
            // Callers capture this value and compare it when their delayed work runs.
            return _serial;
        }

        private static void After(float delay, Action action)
        {
            // A zero or negative delay runs at once and leaves _showTimer at -1.
            if (delay > 0f)
            {
                _showTimer = Timer.SetTimeout(delay, () =>
                {
                    _showTimer = -1;
                    action();
                });
            }
            else
            {
                action();
            }
        }

        private static void CreateMessage(int serial, string[] texts, bool alert, float duration, bool underline)
        {
            var options = new NotificationTextCreateOption[] {
                Option(texts[0]), Option(texts[1]), Option(texts[2])
            };
            NotificationText.CreateMulti(options, (lines) =>
            {
                var root = UIManager.Instance.NotificationRoot;
                float offsetY = 0f;
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i] == null) { continue; }
                    // Unlike status lines, message lines stack with no margin between them.
                    lines[i].Build(i == 0 ? MessageSize : MessageSubSize, i == 0 ? 1f : 0.7f, MessageMargin, root, offsetY);
                    // The root is at the box's right end: the text starts at its left end and scrolls if longer.
                    lines[i].BuildWithBoxWidth(UIManager.NotificationBoxWidth, 0f);
                    offsetY += lines[i].Height;
                }

                if (serial != _serial)
                {
                    // Replaced or hidden while the font was loading.
                    foreach (var line in lines) { if (line != null) { line.Hide(0f); } }
                    return;
                }

                _messageLines = lines;
                foreach (var line in lines)
                {
                    if (line == null) { continue; }
                    var overflow = line.OverflowWidth;
                    // Scroll time is the overflow over ScrollSpeed, so 400 px takes 5 s. A line
                    // that fits has a negative overflow, which is clamped to no scroll.
                    line.Show(ShowTime, Mathf.Max(overflow, 0f) / ScrollSpeed, Mathf.Max(overflow, 0f));
                }

                _mark = CornerCutRect.Create("NotificationMark", MarkSize, true);
                _mark.transform.SetParent(root.transform, false);
                // Left of the box by its own size and two margins: -1200 - 24 - 20 = -1244 from
                // the root.
                _mark.transform.localPosition = new Vector3(-UIManager.NotificationBoxWidth - MarkSize - MessageMargin * 2f, 0f, 0f);
                _mark.End = 0f;
                // A local copy so the tween and the blink keep their own mark after Clear nulls
                // _mark; a destroyed mark compares null.
                var mark = _mark;
                LeanTween.value(mark.gameObject, 0f, 1f, ShowTime)
                    .setEase(LeanTweenType.easeOutCubic)
                    .setOnUpdate((float value) => { mark.End = value; });
                if (alert)
                {
                    _alertTimer = Timer.SetInterval(0.5f, () =>
                    {
                        if (mark != null) { mark.gameObject.SetActive(!mark.gameObject.activeSelf); }
                    });
                }

                if (underline)
                {
                    // Starts at the box's left end, as wide as the first line but no wider than
                    // the box.
                    ShowUnderline(root, -UIManager.NotificationBoxWidth, -(offsetY + MessageMargin), lines[0] != null ? Mathf.Min(lines[0].Width, UIManager.NotificationBoxWidth) : 0f);
                }

                if (duration > 0f)
                {
                    _hideTimer = Timer.SetTimeout(duration, () =>
                    {
                        _hideTimer = -1;
                        // Clear also cancels this timer; the serial check keeps it from hiding a
                        // later notification.
                        if (serial == _serial)
                        {
                            Hide(HideTime);
                        }
                    });
                }
            });
        }

        private static void ShowUnderline(GameObject root, float x, float y, float width)
        {
            var go = new GameObject("Underline");
            go.layer = UIManager.UI_LAYER;
            go.transform.SetParent(root.transform, false);
            _underline = go.AddComponent<Underline>();
            _underline.Width = width;
            _underline.Y = y;
            go.transform.localPosition = new Vector3(x, y, 0f);
            // Clear compares this frame to decide whether the underline can be stopped yet.
            _underlineFrame = Time.frameCount;
        }

        private static NotificationTextCreateOption Option(string text)
        {
            // A null text becomes an empty line.
            text = text ?? "";
            return new NotificationTextCreateOption {
                FontOption = UIManager.FontOptions,
                Text = text,
                LoadText = text + ReplaceChars,
            };
        }
    }
}
