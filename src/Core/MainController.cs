/*
 * Boots the lyric display: loads a YAML config, sets up log4net and the BestHTTP client, then
 * wires a RekordboxConnector's events into a StateMachine and into UI and notification calls.
 * Connector events drive state-machine transitions. Their handlers swap the single active motion
 * layer (lyric, visualizer or factory test) inside a Compositor, whose render texture is published
 * through Syphon. Lyric data comes from one of two places: an encrypted MessagePack file named by
 * the connector's start event, or a LyricLoader search started by the state machine. Playback
 * timestamps from the connector are smoothed and offset per source app before being pushed to the
 * active layer, and StartLayer reuses the same timing state to seed each new layer.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.Caching;
using BestHTTP.Logger;
using LyricSpeaker.Connectors;
using LyricSpeaker.Dev;
using LyricSpeaker.Motions.FactoryTest;
using LyricSpeaker.Motions.Inst1;
using LyricSpeaker.Motions.Waiting;
using LyricSpeaker.MotionScript;
using LyricSpeaker.Net;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using LyricSpeaker.Util;
using Klak.Syphon;
using UnityEngine;
using YamlDotNet.Serialization;
using MsgPack;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Layout;
using log4net.Appender;

namespace LyricSpeaker.Core
{
    /// <summary>
    /// Unity adds a MicrophoneInput and an AudioListener when this component is added, so both are
    /// present on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(Audio.MicrophoneInput))]
    [RequireComponent(typeof(AudioListener))]
    public class MainController : MonoBehaviour
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainController));

        private StateMachine _stateMachine;
        /// <summary>
        /// Typed as BaseConnector, but InitLayers casts it back to RekordboxConnector, so
        /// InitConnector must run first and install that type.
        /// </summary>
        private BaseConnector _connector;
        /// <summary>
        /// Non-null only while a search is in flight; both loader callbacks and CancelLyricLoading
        /// set it back to null.
        /// </summary>
        private LyricLoader _lyricLoader;
        /// <summary>
        /// Time.time when SearchLyric began; the elapsed time from here is reported when lyric or
        /// motion-script loading finishes.
        /// </summary>
        private float _loadingStartTime;
        /// <summary>
        /// Id of the 20 s Wi-Fi failure timeout set in OnNetworkConfigStatus; -1 until one is set.
        /// Connection events, upgrade events and a new setup clear it.
        /// </summary>
        private int _wacFailureDetectTimer = -1;
        /// <summary>
        /// Unadjusted value from the previous OnTimeUpdate call; used to spot repeated timestamps
        /// and as a start candidate for iTunes.
        /// </summary>
        private float _lastRawTimestamp;
        /// <summary>
        /// Previous adjusted (offset-included) playback time; the base for extrapolating the next
        /// expected time.
        /// </summary>
        private float _lastTimestamp;
        /// <summary>
        /// Time.time at which the previous timestamp arrived.
        /// </summary>
        private float _lastTimestampReceived;
        /// <summary>
        /// Correction added to raw timestamps. It is chosen per source app on the first timestamp
        /// and on detected seeks, and SearchLyric resets it to 0.
        /// </summary>
        private float _timestampOffset;
        /// <summary>
        /// True until the first timestamp after a search is handled; while it is true, StartLayer
        /// starts layers at time 0.
        /// </summary>
        private bool _firstTimestamp = true;
        /// <summary>
        /// Time.time of the last SearchLyric call; only a first timestamp within 1 s of it gets the
        /// app-specific start offset.
        /// </summary>
        private float _lastMetadataReceived;

        private Camera _clearCamera;
        private Compositor _compositor;
        private Rendering.Layer _currentLayer;
        /// <summary>
        /// Priority given to script and visualizer layers, incremented on each use so a newer layer
        /// ranks above the one still fading out.
        /// </summary>
        private int _nextLayerPriority;
        /// <summary>
        /// Path from the last connector start event; compared with the previous path to decide
        /// whether track info is shown again.
        /// </summary>
        private string _currentDataPath;
        /// <summary>
        /// Data of the track started from a file; its Duration feeds the time display in
        /// OnTimeUpdate, with 0 used while it is null.
        /// </summary>
        private LyricData _currentTrackData;

        /// <summary>
        /// Startup order matters. Config must load before InitLog4Net and InitHTTPManager read it,
        /// and the connector must exist before the state machine is built around it. The connector
        /// is told it is ready only after the layers and UIManager exist, because its event
        /// handlers use them.
        /// </summary>
        void Awake()
        {
            Application.targetFrameRate = 60;
            NativeWindowUtil.Visible(false);
            NativeWindowUtil.SetWindowPosition(0, 0, 1920, 1080);

            // The config name is fixed, so the path is always <StreamingAssets>/config/mac.yaml.
            var configFile = string.Format("{0}/config/{1}.yaml", Application.streamingAssetsPath, "mac");
            // log4net is not configured yet, so the config path goes through Unity's Debug log
            // first.
            Debug.LogFormat("Load config from {0}", configFile);
            Config.Load(configFile);

            InitLog4Net();
            log.InfoFormat("Application started with config: {0}", configFile);
            log.InfoFormat("User agent: {0}", Config.General.UserAgent);
            log.InfoFormat("Launch arguments: {0}", string.Join(" ", Environment.GetCommandLineArgs()));

            InitConnector();
            InitStateMachine();
            InitHTTPManager();

            SDFFontCache.Init();
            ScriptingBridge.Init();
            InitLayers();

            // Sizes LeanTween's pool for up to 1000 simultaneous tweens.
            LeanTween.init(1000);
            // Requests firmware info, which comes back through the OnFirmwareInfo handler
            // registered in InitConnector.
            _connector.Ready();
            _connector.GetFirmwareInfo();

            NotificationManager.ShowStatus("Starting Lyric speaker...", "", false, 0f, 1f, false);
            WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke);
        }

        void Update()
        {
            // Escape quits, Space toggles the debug overlay, and D logs a dump of the scene's
            // GameObjects.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                UIManager.Instance.ToggleDebugInfo();
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                log.Debug("\n" + DebugUtil.DumpGameObjects());
            }

            CheckMotionOverride();
        }

        /// <summary>
        /// Each key in OverrideInfo sets the static LyricLoader.MotionScriptOverride; nothing here
        /// restarts the layer that is running. Alpha0 is checked after the loop, so clearing wins
        /// if Alpha0 is also mapped to an override.
        /// </summary>
        void CheckMotionOverride()
        {
            foreach (var kv in MotionScriptManager.OverrideInfo)
            {
                if (Input.GetKeyDown(kv.Key))
                {
                    LyricLoader.MotionScriptOverride = kv.Value;
                    log.DebugFormat("Override motion type to {0}", LyricLoader.MotionScriptOverride);
                }
            }

            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                LyricLoader.MotionScriptOverride = null;
                log.Debug("Disable overriding motion type");
            }
        }

        void OnApplicationQuit()
        {
            log.Info("Quitting unity...");
        }

        void InitLog4Net()
        {
            // Configures log4net in code: one rolling file appender on the root logger, with its
            // level taken from config.
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            var layout = new PatternLayout();
            layout.ConversionPattern = "[%date{yyyy-MM-dd HH:mm:ss.fff}] %-5level %logger - %message%newline";
            layout.ActivateOptions();

            var appender = new RollingFileAppender();
            appender.AppendToFile = false;
            // The log goes into a Logs folder beside the parent of the first configured font
            // directory, one file per screen name. For example, fonts in /x/app/fonts give
            // /x/app/Logs/LS-Unity-<ScreenName>.log.
            appender.File = Path.Combine(Directory.GetParent(Config.General.FontDirectoryPaths[0]).FullName, String.Format("Logs/LS-Unity-{0}.log", Config.General.ScreenName));
            appender.Encoding = System.Text.Encoding.UTF8;
            appender.Layout = layout;
            appender.MaxSizeRollBackups = 5;
            appender.MaximumFileSize = "10MB";
            // With RollingMode.Once and AppendToFile false, each start rolls the previous log into
            // a numbered backup, keeping at most five.
            appender.RollingStyle = RollingFileAppender.RollingMode.Once;
            appender.StaticLogFileName = true;
            appender.ActivateOptions();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Config.General.LogLevel;
            hierarchy.Configured = true;
        }

        void InitStateMachine()
        {
            _stateMachine = new StateMachine(_connector);
            // Setup mode drops any motion layer, shows the network setup prompt and stops the
            // on-screen clock.
            _stateMachine.OnSetup += () =>
            {
                RemoveMotionLayer();
                NotificationManager.ShowStatus("Please setup the speaker network\nwith Lyric speaker's app.", "", false, 0f, 0f);
                UIManager.Instance.DisableUpdateTime();
            };

            _stateMachine.OnUpgrade += (info) =>
            {
                // Any upgrade event cancels a pending Wi-Fi failure message.
                Timer.ClearTimeout(_wacFailureDetectTimer);

                switch (info.state)
                {
                    case UpgradeState.StartDownloading:
                        RemoveMotionLayer();
                        WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.5f);
                        NotificationManager.ShowStatus("Downloading updates...\nDo not power off.", "", false, 0f, 0f);
                        break;
                    case UpgradeState.DownloadProgress:
                        // A progress of 0 is skipped, so the plain "Downloading updates..." status
                        // stays up until real progress arrives.
                        if (info.progress > 0)
                        {
                            NotificationManager.Replace(string.Format("Downloading updates...({0}%)\nDo not power off.", info.progress));
                        }
                        break;
                    case UpgradeState.StartUpdating:
                        RemoveMotionLayer();
                        WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.5f);
                        NotificationManager.ShowStatus("Now updating...\nDo not power off.", "", false, 0f, 0f);
                        break;
                    case UpgradeState.UpdateProgress:
                        NotificationManager.Replace(string.Format("Now updating...({0}%)\nDo not power off.", info.progress));
                        break;
                    case UpgradeState.Complete:
                        // Complete leaves upgrade mode in the state machine and returns the
                        // waiting screen to its filled style.
                        _stateMachine.CancelUpgrading();
                        WaitingLayer.Instance.SetStyle(DrawingStyle.Fill);
                        NotificationManager.Hide(0f);
                        break;
                    case UpgradeState.RebootRequired:
                        _stateMachine.Reboot();
                        break;
                    case UpgradeState.Error:
                        NotificationManager.ShowStatus("Update failed.", "Please restart the speaker and try again.", true, 0f, 0f, false);
                        break;
                }

                // Progress events are not reported; only state changes reach ActionReporter.
                if (info.state != UpgradeState.DownloadProgress && info.state != UpgradeState.UpdateProgress)
                {
                    ActionReporter.LogLS9UpgradeState(info);
                }
            };

            _stateMachine.OnConnected += (SSID, firstConnect) =>
            {
                // A successful connection cancels the pending 20 s failure message from
                // OnNetworkConfigStatus.
                Timer.ClearTimeout(_wacFailureDetectTimer);

                firstConnect = false; // For demo
                if (firstConnect)
                {
                    _stateMachine.StartUpgrading();
                    CheckUpdate();
                }
                else
                {
                    WaitingLayer.Instance.SetStyle(DrawingStyle.Fill);
                    NotificationManager.ShowMessage(String.Format("Connected to “{0}”.", SSID), "", false, 0f, 1.7f);
                }
            };
            _stateMachine.OnDisconnected += (SSID) =>
            {
                RemoveMotionLayer();
                WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.5f);
                NotificationManager.ShowStatus(String.Format("Cannot connect to “{0}”.", SSID), "Push Wi-Fi button on the back of the speaker\nto set up the Wi-Fi.", true, 0f, 1f, false);
            };

            // Load and cancel events map straight to SearchLyric and CancelLyricLoading.
            _stateMachine.OnStartLoading += SearchLyric;
            _stateMachine.OnCancelLoading += CancelLyricLoading;

            _stateMachine.OnPause += () =>
            {
                // Only a LyricLayer is paused here; for other layers just the notification and the
                // time display change.
                LyricLayer layer = _currentLayer as LyricLayer;
                if (layer != null)
                {
                    layer.Pause();
                }
                NotificationManager.ShowMessage("Pausing.", "", false, 0f, 0.5f, false);
                UIManager.Instance.DisableUpdateTime();
                ActionReporter.LogPlayControl(ActionReporter.Action.Pause, _stateMachine.CurrentTrack);
            };
            _stateMachine.OnUnpause += () =>
            {
                LyricLayer layer = _currentLayer as LyricLayer;
                if (layer != null)
                {
                    layer.Unpause();
                }
                NotificationManager.Hide(0f);
                UIManager.Instance.EnableUpdateTime();
                ActionReporter.LogPlayControl(ActionReporter.Action.Unpause, _stateMachine.CurrentTrack);
            };
            _stateMachine.OnStop += () =>
            {
                RemoveMotionLayer();
                WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.5f);
                NotificationManager.Hide(0f);
                UIManager.Instance.DisableUpdateTime();
                UIManager.Instance.HideTime();
            };

            _stateMachine.OnReboot += () =>
            {

                // If a status screen is already up, the text replaces it as a status; otherwise it
                // appears as a message. The Shutdown coroutine then runs before the connector
                // call.
                if (NotificationManager.IsStatusShown)
                {
                    NotificationManager.ShowStatus("Rebooting...", "", false, 0f, 0f, false);
                }
                else
                {
                    NotificationManager.ShowMessage("Rebooting...", "", true, 0f, 0f, false);
                }
                StartCoroutine(Shutdown(_connector.Reboot));
            };
            _stateMachine.OnShutdown += () =>
            {
                if (NotificationManager.IsStatusShown)
                {
                    NotificationManager.ShowStatus("Shutting down...", "", false, 0f, 0f, false);
                }
                else
                {
                    NotificationManager.ShowMessage("Shutting down...", "", true, 0f, 0f, false);
                }
                StartCoroutine(Shutdown(_connector.Shutdown));
            };

            // Mirrors each state change into the debug overlay.
            _stateMachine.OnStateChanged += state => UIManager.Instance.DebugInfo.State = state;
        }

        void InitHTTPManager()
        {
            // One non-keep-alive connection per server, with a 5 s connect timeout.
            HTTPManager.MaxConnectionPerServer = 1;
            HTTPManager.KeepAliveDefaultValue = false;
            HTTPManager.ConnectTimeout = TimeSpan.FromSeconds(5);
            // The request timeout is the config value in milliseconds with a 3000 ms floor: 1000
            // gives 3 s and 8000 gives 8 s.
            HTTPManager.RequestTimeout = TimeSpan.FromMilliseconds(Math.Max(Config.Proxy.RequestTimeout, 3000));
            log.InfoFormat("HTTPManager: ConnectTimeout={0}, RequestTimetout={1}, IsCacheDisabled={2}", HTTPManager.ConnectTimeout, HTTPManager.RequestTimeout, HTTPManager.IsCachingDisabled);
            HTTPManager.IsCachingDisabled = !Config.Proxy.UseCache;

            log.InfoFormat("HTTPCacheService: CacheSize={0} bytes, CacheEntityCount={1}, MaxDays={2} days, MaxSize={3} MB", HTTPCacheService.GetCacheSize(), HTTPCacheService.GetCacheEntityCount(), Config.Proxy.CacheDays, Config.Proxy.CacheSize);
            // Maintenance drops cache entries older than CacheDays and trims the cache to
            // CacheSize megabytes converted to bytes; for example, 50 becomes 52428800.
            HTTPCacheService.BeginMaintainence(new HTTPCacheMaintananceParams(TimeSpan.FromDays(Config.Proxy.CacheDays), (ulong)(Config.Proxy.CacheSize * 1024 * 1024)));
            if (!String.IsNullOrEmpty(Config.Proxy.HTTP))
            {
                log.InfoFormat("Using HTTP Proxy: {0}", Config.Proxy.HTTP);
                // The configured URL is used as a transparent proxy for all BestHTTP requests.
                HTTPManager.Proxy = new HTTPProxy(new Uri(Config.Proxy.HTTP)) { IsTransparent = true };
            }

            HTTPLogger logger = new HTTPLogger();
            // Maps the log4net level onto BestHTTP's scale. Only exact matches are mapped, so a
            // level such as Debug keeps the default Information.
            logger.Level = Loglevels.Information;
            if (Level.Compare(Config.General.LogLevel, Level.All) == 0)
            {
                logger.Level = Loglevels.All;
            }
            else if (Level.Compare(Config.General.LogLevel, Level.Info) == 0)
            {
                logger.Level = Loglevels.Information;
            }
            else if (Level.Compare(Config.General.LogLevel, Level.Warn) == 0)
            {
                logger.Level = Loglevels.Warning;
            }
            else if (Level.Compare(Config.General.LogLevel, Level.Error) == 0)
            {
                logger.Level = Loglevels.Error;
            }
            else if (Level.Compare(Config.General.LogLevel, Level.Fatal) == 0)
            {
                logger.Level = Loglevels.Exception;
            }
            else if (Level.Compare(Config.General.LogLevel, Level.Off) == 0)
            {
                logger.Level = Loglevels.None;
            }

            HTTPManager.Logger = logger;
        }

        void InitConnector()
        {
            RekordboxConnector con = InitRekordboxConnector();
            con.OnNetworkConfigStatus += OnNetworkConfigStatus;
            // Firmware info fills the proxy and speaker versions in Config and refreshes the
            // version text in the debug overlay.
            con.OnFirmwareInfo += (info) =>
            {
                Config.General.ProxyVersion = info.proxy_ver;
                Config.General.LibreVersion = info.ls_ver;
                LyricSpeaker.UI.UIManager.Instance.DebugInfo.UpdateVersion();
            };
            con.OnDeviceID += (deviceId) =>
            {
                if (Config.General.DeviceID == "000000000000")
                {
                    Config.General.DeviceID = deviceId;
                }
                InitAnalytics();
                LyricSpeaker.UI.UIManager.Instance.DebugInfo.UpdateVersion();
            };
            // Client and app names go to the state machine; OnTimeUpdate later searches AppName
            // for "AirPlay" and "iTunes" to pick timestamp offsets.
            con.OnClientInfo += (clientId, appName) =>
            {
                _stateMachine.ClientID = clientId;
                _stateMachine.AppName = appName;
                UIManager.Instance.SetCastAppName(appName);
            };
            con.OnCountryCode += (country) =>
            {
                Config.General.Country = country;
                LyricSpeaker.UI.UIManager.Instance.DebugInfo.UpdateVersion();
            };
            // A source change resets client and app to "(Unknown)" until the next client-info
            // event, so the AppName checks in OnTimeUpdate stop matching the previous app.
            con.OnSourceChange += (sourceType) =>
            {
                _stateMachine.ClientID = "(Unknown)";
                _stateMachine.AppName = "(Unknown)";
                _stateMachine.SourceType = sourceType;
                UIManager.Instance.SetSourceType(sourceType);
            };
            con.OnRepeatShuffleState += (repeat, shuffle) => UIManager.Instance.SetRepeatShuffle(repeat, shuffle);
            // Volume is scaled by 1/100, so 45 becomes 0.45.
            con.OnVolumeChange += (volume) => UIManager.Instance.Volume = (float)volume / 100;
            con.OnBrightnessChange += OnBrightnessChange;
            con.OnTimeUpdate += OnTimeUpdate;
            con.OnError += OnError;

            _connector = con;
        }

        RekordboxConnector InitRekordboxConnector()
        {
            RekordboxConnector component = gameObject.AddComponent<RekordboxConnector>();

            int receivePort = Config.Proxy.OSCReceivePort;
            var args = Environment.GetCommandLineArgs();
            // The first command-line argument after the executable path can override the receive
            // port, and a non-numeric value falls back to the config port. For example, "app 9001"
            // listens on 9001.
            if (args.Length > 1)
            {
                if (!int.TryParse(args[1], out receivePort)) { receivePort = Config.Proxy.OSCReceivePort; }
            }
            component.Init(receivePort, Config.Proxy.OSCSendPort, Config.Proxy.OSCSendHost);
            // Start event from the connector, carrying a path to lyric data. The state machine is
            // stopped before anything is read.
            component.OnStart += (motionType, dataPath, duration, limited) =>
            {
                string prevDataPath = _currentDataPath;
                _currentDataPath = dataPath;
                _stateMachine.Stop();

                // A missing path or file goes to StartLyricMotion without data, which starts the
                // visualizer or the factory test.
                if (string.IsNullOrEmpty(dataPath) || !File.Exists(dataPath))
                {
                    StartLyricMotion();
                    return;
                }

                // The file is Blowfish-encrypted MessagePack, and its root map holds the lyric map
                // under a "result" key.
                var encrypted = File.ReadAllBytes(dataPath);
                var blowfish = new Blowfish("BLOWFISH_KEY_PLACEHOLDER");

                var unpacker = Unpacking.UnpackObject(blowfish.Decrypt(encrypted));
                var response = unpacker.Value;
                response = response.AsDictionary()[MessagePackObject.FromObject("result")];

                LyricData data = LyricData.FromMessagePackObject(response.AsDictionary());
                // Duration and motion type come from the event and overwrite what the file
                // carried; the "shout" type uses its bundled directory under StreamingAssets.
                data.Duration = duration;
                data.Motion.TypeName = motionType;

                if (motionType == "shout")
                {
                    data.Motion.Directory = Path.Combine(Application.streamingAssetsPath, "shout");
                }

                _currentTrackData = data;
                // Track info and credit are shown only when the path differs from the previous
                // start, so restarting the same file does not show them again.
                if (prevDataPath != _currentDataPath)
                {
                    NotificationManager.ShowTrackInfo(data.Title, data.Artist, data.Album);
                    UIManager.Instance.SetCredit(data);
                }

                // Masking happens after the track-info and credit calls above; StartLyricMotion
                // then sets the credit again from the masked data.
                if (limited)
                {
                    data.MaskChars("*");
                }
                StartLyricMotion(data);
            };

            component.OnTimeScaleChange += scale => Time.timeScale = scale;
            component.OnScreenSizeChange += (width, height) => { };
            return component;
        }

        void InitLayers()
        {
            // With a culling mask of 0 this camera draws no objects and only clears the
            // compositor's texture to white; minimum depth makes it render before the other
            // cameras.
            var go = new GameObject("ClearCamera");
            _clearCamera = go.AddComponent<Camera>();
            _clearCamera.clearFlags = CameraClearFlags.SolidColor;
            _clearCamera.backgroundColor = Color.white;
            _clearCamera.cullingMask = 0;
            _clearCamera.fieldOfView = 30;
            _clearCamera.nearClipPlane = 100;
            _clearCamera.farClipPlane = 1000;
            _clearCamera.depth = float.MinValue;
            _clearCamera.useOcclusionCulling = false;

            _compositor = gameObject.AddComponent<Compositor>();
            _clearCamera.targetTexture = _compositor.RenderTexture;

            // The status layer is an overlay at the highest priority, and its camera, with a
            // transparent background, hosts the UI.
            Rendering.Layer statusLayer = _compositor.Add<Rendering.Layer>("StatusLayer", CompositeMethod.Overlay, priority: float.MaxValue);
            statusLayer.Init();
            statusLayer.Camera.backgroundColor = Color.clear;
            UIManager.Init(statusLayer.Camera);

            WaitingLayer waitingLayer = _compositor.Add<WaitingLayer>("WaytingLayer", CompositeMethod.Blend, priority: float.MinValue);// WaitingLayer は Composite したくないから mask で control してる
            waitingLayer.Init();


            // A GameObject named after the screen publishes the composited texture through Syphon,
            // and the connector is given the same name.
            go = new GameObject(Config.General.ScreenName);
            var syphonServer = go.AddComponent<SyphonServer>();
            syphonServer.sourceTexture = _compositor.RenderTexture;

            ((RekordboxConnector)_connector).ScreenName = Config.General.ScreenName;
        }

        void InitAnalytics()
        {
        }

        void OnNetworkConfigStatus(NetworkConfigStatus status)
        {
            log.InfoFormat("NetworkConfigStatus: {0}", status);
            switch (status)
            {
                case NetworkConfigStatus.Initializing:
                    Timer.ClearTimeout(_wacFailureDetectTimer);
                    NotificationManager.ShowStatus("Please setup the speaker network\nwith Lyric speaker's app.", "", false, 0f, 0f, true);
                    break;
                case NetworkConfigStatus.ConfigurationReceived:
                    NotificationManager.ShowStatus("Setting up the Wi-Fi network...", "", false, 0f, 0f);
                    break;
                case NetworkConfigStatus.Stop:
                    // Stop shows no error at once. A 20 s timer shows it unless a connection, an
                    // upgrade event or a new setup clears the timer first.
                    _wacFailureDetectTimer = Timer.SetTimeout(20f, () =>
                    {
                        NotificationManager.ShowStatus("Failed to connect to Wi-Fi network.", "Push Wi-Fi button on the back of the speaker\nto set up the Wi-Fi.", true, 0f, 0f, false);
                    });
                    break;
                // These failure statuses show the Wi-Fi error immediately.
                case NetworkConfigStatus.Error:
                case NetworkConfigStatus.WACTimeoutMessageTimeout:
                case NetworkConfigStatus.WACMessageConfigFailed:
                case NetworkConfigStatus.SACFailed:
                    NotificationManager.ShowStatus("Failed to connect to Wi-Fi network.", "Push Wi-Fi button on the back of the speaker\nto set up the Wi-Fi.", true, 0f, 0f, false);
                    break;
            }
        }

        void OnBrightnessChange(int brightness)
        {
            // -1 hides the brightness display and, being below 0, reaches neither branch below.
            if (brightness == -1)
            {
                UIManager.Instance.HideBrightnessDisplay();
            }
            else
            {
                UIManager.Instance.Brightness = (float)brightness / 100;
            }

            // 0 to 10 starts the sound-only layer and anything above 10 removes it. For example, 8
            // sets Brightness to 0.08 and starts it, while 60 sets 0.6 and removes it.
            if (10 < brightness)
            {
                UIManager.Instance.RemoveSoundOnlyLayer();
            }
            else if (0 <= brightness && brightness <= 10)
            {
                UIManager.Instance.StartSoundOnlyLayer();
            }
        }

        /// <summary>
        /// Turns connector timestamps into a steady playback time; values are compared with
        /// Time.time differences, so they are handled in seconds here. The first timestamp after a
        /// search may get a start offset. Later ones are compared with the time extrapolated from
        /// the previous call: within 0.5 s they are replaced by it, and beyond that they count as a
        /// seek. A raw value equal to the previous one skips both checks and only gets the current
        /// offset.
        /// </summary>
        void OnTimeUpdate(float timeMsecs)
        {
            float received = Time.time;
            float raw = timeMsecs;

            if (_firstTimestamp)
            {
                // Only a timestamp arriving within 1 s of SearchLyric gets a start offset; a later
                // one keeps the 0 set there.
                if (received - _lastMetadataReceived < 1f)
                {
                    if (_stateMachine.AppName.IndexOf("AirPlay") >= 0)
                    {
                        // AirPlay: a first time strictly between 2 and 5 s is moved back 2 s, so
                        // 3.4 becomes 1.4; any other value keeps offset 0.
                        _timestampOffset = (2f < timeMsecs && timeMsecs < 5f) ? -2f : 0f;
                    }
                    else if (_stateMachine.AppName.IndexOf("iTunes") >= 0)
                    {
                        // iTunes: the smaller of this value and the previous raw value counts as
                        // the start. Below 1 s it is subtracted, so 0.6 gives offset -0.6 and
                        // playback starts at 0.
                        float rawStart = Mathf.Min(timeMsecs, _lastRawTimestamp);
                        _timestampOffset = (rawStart < 1f) ? -rawStart : 0f;
                    }
                }

                _firstTimestamp = false;
                log.InfoFormat("First timestamp: time={0}, offset={1}, adjusted={2}", timeMsecs, _timestampOffset, timeMsecs + _timestampOffset);
            }
            else if (!timeMsecs.Equals(_lastRawTimestamp))
            {
                // Expected time is the previous adjusted time plus wall time since it arrived:
                // 10.0 received at Time.time 100.0, with now at 100.25, gives 10.25.
                float expected = _lastTimestamp + received - _lastTimestampReceived;
                float diff = timeMsecs + _timestampOffset - expected;

                // Beyond 0.5 s the jump is accepted and the offset chosen again; within it the raw
                // value is dropped in favour of the extrapolation, which hides jitter.
                if (Mathf.Abs(diff) > .5f)
                {
                    // seek された模様
                    if (_stateMachine.AppName.IndexOf("AirPlay") >= 0)
                    {
                        // AirPlay: a backward jump larger than the track length (milliseconds,
                        // hence /1000) minus 5 s counts as a restart and gets the start rule
                        // again; for a 240000 ms track a diff of -236 qualifies. Any other seek
                        // clears the offset.
                        if (-diff > _stateMachine.CurrentTrack.duration / 1000f - 5)
                        {
                            _timestampOffset = (2f < timeMsecs && timeMsecs < 5f) ? -2f : 0f;
                        }
                        else
                        {
                            _timestampOffset = 0f;
                        }
                    }
                    else if (_stateMachine.AppName.IndexOf("iTunes") >= 0)
                    {
                        // iTunes seeks always use a fixed -0.345 s offset.
                        _timestampOffset = -0.345f;
                    }
                    log.InfoFormat("Seek detected: expected={0}, actual={1}, diff={2}, offset={3}", expected, timeMsecs + _timestampOffset, diff, _timestampOffset);
                }
                else
                {
                    // Stored without the offset because the offset is added back below.
                    timeMsecs = expected - _timestampOffset;
                }
            }

            // The UI shows the time before the offset is applied; the lyric layer gets it after.
            UIManager.Instance.SetTime(timeMsecs, _currentTrackData?.Duration ?? 0f);

            timeMsecs += _timestampOffset;
            LyricLayer lyricLayer = _currentLayer as LyricLayer;
            if (lyricLayer != null)
            {
                lyricLayer.CurrentTime = timeMsecs;
            }

            // Raw, adjusted and arrival values are kept for the next call's comparison.
            _lastRawTimestamp = raw;
            _lastTimestamp = timeMsecs;
            _lastTimestampReceived = received;
        }

        void OnError(int code)
        {
            // Network errors are suppressed while upgrading, so they do not replace the upgrade
            // status.
            if (!_stateMachine.IsUpgrading)
            {
                NotificationManager.ShowMessage("Network error.", String.Format("Please check your network and try to connect again. (code:{0})", code), false, 0f, 3f, true);
            }
        }

        /// <summary>
        /// Runs the app updater and shows its progress. Completion and error both report the
        /// elapsed time; unless a reboot is needed, both leave upgrade mode and show the
        /// "Connected" message. The updater is cleaned up in every case.
        /// </summary>
        void CheckUpdate()
        {
            float start = Time.time;
            int prev = -1;
            AppUpdater updater = AppUpdater.Init();
            updater.OnStart += () =>
            {
                NotificationManager.ShowStatus("Now updating...\nDo not power off.", "", false, 0f, 0f);
            };
            updater.OnProgress += (current, total) =>
            {
                // The percentage is rounded, and the text is replaced only when it changes; for
                // example, 512 of 1024 gives 50.
                int percent = Mathf.RoundToInt(current * 100 / total);
                if (prev != percent)
                {
                    NotificationManager.Replace(String.Format("Now updating...({0}%)\nDo not power off.", percent));
                    prev = percent;
                }
            };
            updater.OnComplete += (needsReboot) =>
            {
                log.InfoFormat("Updater completed. Needs reboot? {0}", needsReboot);
                if (needsReboot)
                {
                    ActionReporter.LogLIVAUpgradeState(true, Time.time - start);
                    _stateMachine.Reboot();
                }
                else
                {
                    ActionReporter.LogLIVAUpgradeState(false, Time.time - start);
                    _stateMachine.CancelUpgrading();
                    WaitingLayer.Instance.SetStyle(DrawingStyle.Fill);
                    NotificationManager.ShowMessage(String.Format("Connected to “{0}”.", _stateMachine.ConnectedSSID), "", false, 0f, 1.7f);
                }
                updater.Cleanup();
            };
            updater.OnError += (message) =>
            {
                log.ErrorFormat("Something went wrong during update. {0}", message);
                ActionReporter.LogLIVAUpgradeState(false, Time.time - start);
                _stateMachine.CancelUpgrading();
                WaitingLayer.Instance.SetStyle(DrawingStyle.Fill);
                NotificationManager.ShowMessage(String.Format("Connected to “{0}”.", _stateMachine.ConnectedSSID), "", false, 0f, 1.7f);
                updater.Cleanup();
            };
            updater.CheckUpdate(Config.General.DeviceID);
        }

        void SearchLyric(LyricSearchQuery query)
        {
            RemoveMotionLayer();
            // Resetting the timing state sends the next OnTimeUpdate down the first-timestamp path
            // and stamps the 1 s window it checks.
            _firstTimestamp = true;
            _timestampOffset = 0f;
            _lastMetadataReceived = Time.time;

            _loadingStartTime = Time.time;
            // string.Normalize applies Unicode form C to each query field.
            query.artist = query.artist.Normalize();
            query.album = query.album.Normalize();
            query.title = query.title.Normalize();
            query.sourceType = _stateMachine.SourceType;
            query.clientId = _stateMachine.ClientID;

            NotificationManager.ShowTrackInfo(query.title, query.artist, query.album);
            UIManager.Instance.UpdateDebugInfo(query);

            // Without an artist or a title, no search runs and the motion starts without data.
            if (string.IsNullOrEmpty(query.artist) || string.IsNullOrEmpty(query.title))
            {
                StartLyricMotion();
                return;
            }

            // Any earlier search is cancelled before the new loader replaces the field.
            CancelLyricLoading();
            _lyricLoader = new LyricLoader();
            _lyricLoader.OnComplete += (data) =>
            {
                _lyricLoader = null;
                log.Info("Search lyric success. " + data);
                StartLyricMotion(data);
                ActionReporter.LogPlayControl(ActionReporter.Action.Start, query);
                ActionReporter.LogLoadingTime("Setup", "Lyrics load succeeded", Time.time - _loadingStartTime);
                ActionReporter.LogSearchResult(true, 0);
            };
            _lyricLoader.OnError += (e) =>
            {
                _lyricLoader = null;
                log.Error("LyricLoader error", e);

                // LyricLoaderException codes choose the message: 403, 404 and 591 to 593 have
                // their own text, and other codes show the number. Other exceptions show their
                // message and report code 0.
                LyricLoaderException lle = e as LyricLoaderException;
                int errorCode = 0;
                if (lle != null)
                {
                    errorCode = lle.Code;
                    switch (errorCode)
                    {
                        case 403:
                            NotificationManager.ShowMessage("Lyrics are not available due to\ncopyright restrictions.", "", false, 0f, 7f);
                            break;
                        case 404:
                            NotificationManager.ShowMessage("No lyrics found.", "Request lyrics from Lyric speaker's app.", false, 7f, 7f);
                            break;
                        case 591:
                            NotificationManager.ShowMessage("Request aborted.", "Please try to play after some minutes.", false, 7f, 7f);
                            break;
                        case 592:
                            NotificationManager.ShowMessage("Failed to connect to lyric server. (592)", "Please check your internet connection.", false, 0f, 7f);
                            break;
                        case 593:
                            NotificationManager.ShowMessage("Failed to get to lyrics. (593)", "Please check your internet connection.", false, 0f, 7f);
                            break;
                        default:
                            NotificationManager.ShowMessage("We're sorry, but something went wrong...", String.Format("Error code: {0}", lle.Code), false, 0f, 7f);
                            break;
                    }
                }
                else
                {
                    NotificationManager.ShowMessage("We're sorry, but something went wrong...", e.Message, false, 0f, 7f);
                }
                // A failed search still starts a motion, which falls back to the visualizer
                // because no data is passed.
                StartLyricMotion();
                ActionReporter.LogPlayControl(ActionReporter.Action.Start, query);
                ActionReporter.LogLoadingTime("Setup", "Lyrics load failed", Time.time - _loadingStartTime);
                ActionReporter.LogSearchResult(false, errorCode);
            };
            _lyricLoader.Search(query);
        }

        void CancelLyricLoading()
        {
            if (_lyricLoader != null)
            {
                _lyricLoader.Cancel();
                _lyricLoader = null;
            }
        }

        /// <summary>
        /// Chooses what plays, in this order. The factory test runs when the current track's artist
        /// equals FactoryTest.ARTIST, even with data. The visualizer runs when there is no motion
        /// data. A built-in layer runs when the motion name is registered. Otherwise a script layer
        /// runs from the motion directory, falling back to the visualizer when that directory is
        /// empty.
        /// </summary>
        void StartLyricMotion(LyricData data = null)
        {
            WaitingLayer.Instance.SetStyle(DrawingStyle.Hidden);
            UIManager.Instance.SetCredit(data);
            UIManager.Instance.ShowTime();

            if (_stateMachine.CurrentTrack.artist == FactoryTest.ARTIST)
            {
                StartFactoryTest();
            }
            else if (data == null || data.Motion == null)
            {
                StartVisualizer();
            }
            else
            {
                Type type;
                if (MotionScriptManager.BuiltInMotions.TryGetValue(data.Motion.TypeName, out type))
                {
                    StartMotionLayer(data, type);
                }
                else if (string.IsNullOrEmpty(data.Motion.Directory))
                {
                    StartVisualizer();
                    ActionReporter.LogLoadingTime("Setup", "MotionScript load failed", Time.time - _loadingStartTime);
                }
                else
                {
                    StartMotionScriptLayer(data, data.Motion.Directory);
                    ActionReporter.LogLoadingTime("Setup", "MotionScript load succeeded", Time.time - _loadingStartTime);
                }
            }
        }

        /// <summary>
        /// Starts a layer at the extrapolated playback time: with last time 10 received at
        /// Time.time 100, now at 102 and offset 0, t is 12; before any timestamp t is 0. The layer
        /// becomes _currentLayer, which RemoveMotionLayer, the pause handlers and OnTimeUpdate act
        /// on.
        /// </summary>
        void StartLayer(Rendering.Layer layer)
        {
            float t = _firstTimestamp ? 0 : _lastTimestamp + Time.time - _lastTimestampReceived + _timestampOffset;
            log.DebugFormat("StartLayer: _lastTimestampReceived={0}, _lastTimestamp={1}, _timestampOffset={2}, t={3}", _lastTimestampReceived, _lastTimestamp, _timestampOffset, t);
            if (layer is LyricLayer)
            {
                ((LyricLayer)layer).CurrentTime = t;
            }

            // The UI duration comes from the state machine's current track, in milliseconds
            // divided by 1000.
            UIManager.Instance.SetTime(t, _stateMachine.CurrentTrack.duration / 1000f);
            UIManager.Instance.EnableUpdateTime();

            _currentLayer = layer;
            _stateMachine.MotionStarted();
        }

        /// <summary>
        /// Same as the Type overload below, but with the layer type fixed at compile time; no
        /// priority is passed to the compositor.
        /// </summary>
        void StartMotionLayer<T>(LyricData data) where T : Rendering.LyricLayer
        {
            log.InfoFormat("Start built-in motion {0}", typeof(T).Name);
            T layer = _compositor.Add<T>(String.Format("Lyric ({0})", data.Title));
            layer.Init(data);
            StartLayer(layer);
        }

        /// <summary>
        /// Creates the layer from the Type registered in BuiltInMotions; the cast requires that
        /// type to derive from LyricLayer.
        /// </summary>
        void StartMotionLayer(LyricData data, Type t)
        {
            log.InfoFormat("Start built-in motion {0}", t.Name);
            var layer = (Rendering.LyricLayer)_compositor.Add(t, String.Format("Lyric ({0})", data.Title));
            layer.Init(data);
            StartLayer(layer);
        }

        void StartMotionScriptLayer(LyricData data, string scriptPath)
        {
            // Script layers take the next priority, so each new one ranks above the previous layer
            // while that one fades out.
            ScriptingLyricLayer layer = _compositor.Add<ScriptingLyricLayer>(String.Format("Lyric ({0})", data.Title), priority: _nextLayerPriority++);
            layer.Init(data, scriptPath);
            StartLayer(layer);
        }

        void StartVisualizer()
        {
            // The visualizer is instantiated from a Resources prefab and added with the next
            // priority, like script layers.
            var prefab = Resources.Load<GameObject>("Motions/Inst1/Inst1");
            var layer = Instantiate(prefab).GetComponent<Motions.Inst1.Inst1>();
            _compositor.Add(layer, priority: _nextLayerPriority++);
            layer.Init();
            StartLayer(layer);
        }

        void StartFactoryTest()
        {
            // The factory test gets the current track and the connector.
            var layer = _compositor.Add<FactoryTest>("FactoryTest");
            layer.Init(_stateMachine.CurrentTrack, _connector);
            StartLayer(layer);
        }

        void RemoveMotionLayer()
        {
            // The field is cleared at once, so time updates and pause handlers stop targeting the
            // old layer. Removal, destruction and asset unloading wait until its fade-out
            // finishes. Credits are hidden even when no layer is active.
            if (_currentLayer != null)
            {
                var prevLayer = _currentLayer;
                _currentLayer = null;
                prevLayer.FadeOut(0f).Done(() =>
                {
                    _compositor.Remove(prevLayer);
                    Destroy(prevLayer.gameObject);
                    Resources.UnloadUnusedAssets();
                });
            }
            UIManager.Instance.HideCredit();
        }

        /// <summary>
        /// Takes about five seconds before the callback. It clears the layer, shows the filled
        /// waiting screen unless a status is up, waits 3 s, turns the LEDs off, fades the waiting
        /// screen out, then hides notifications, with a 1 s pause after each of the last two steps.
        /// </summary>
        IEnumerator Shutdown(Action callback)
        {
            log.Info("Start shutting down");

            RemoveMotionLayer();
            if (!NotificationManager.IsStatusShown)
            {
                WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.5f);
            }
            yield return new WaitForSeconds(3f);

            _connector.LEDOff();

            WaitingLayer.Instance.SetStyle(DrawingStyle.Hidden, 0f, 2f);
            yield return new WaitForSeconds(1f);

            NotificationManager.Hide(0f);
            yield return new WaitForSeconds(1f);

            // The callback is the connector's Reboot or Shutdown, passed in by the state-machine
            // handlers.
            callback();
        }
    }
}
