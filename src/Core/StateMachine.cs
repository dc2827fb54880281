/*
 * Tracks the speaker's connection and playback lifecycle with a Stateless state machine fed by
 * connector callbacks. Firmware, device ID, upgrade and network reports clear flags in an
 * InitState gate, and only when all flags are clear does the machine move into the connected
 * family of states. Play status and track metadata then move it between waiting, loading, playing
 * and pausing, while upgrade, reboot and shutdown reports pull it out of that family. State
 * entries raise the public events, and every transition reports the new state's name through
 * OnStateChanged.
 */
using System;
using log4net;
using Stateless;
using LyricSpeaker.Net;
using LyricSpeaker.Connectors;

namespace LyricSpeaker.Core
{
    public class StateMachine
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(StateMachine));

        /// <summary>
        /// The startup gate: InitCheck fires the Connected trigger only when this reports
        /// Completed.
        /// </summary>
        private class InitState {
            [Flags]
            public enum Requinement {
                None            = 0,
                FirmwareVersion = 1,
                DeviceID        = 2,
                LS9Upgrade      = 4,
                Connected       = 8,
            }

            /// <summary>
            /// Bit set of the requirements still outstanding; a requirement is satisfied once its
            /// bit is cleared.
            /// </summary>
            private Requinement _state;

            public Requinement Current => _state;
            public bool Completed => _state == Requinement.None;

            public InitState() {
                _state = Requinement.FirmwareVersion | Requinement.DeviceID | Requinement.LS9Upgrade | Requinement.Connected;
            }

            /// <summary>
            /// Clears the reported bit, so repeated reports are harmless. A firmware report also
            /// waives LS9Upgrade when Config.General.LibreVersion parses to a number from 9001 to
            /// 9034 inclusive: "9020" waives it, while "9035" or a non-numeric value does not.
            /// </summary>
            public void Ready(Requinement item) {
                _state &= ~item;
                if (item == Requinement.FirmwareVersion) {
                    int ver;
                    if (int.TryParse(Config.General.LibreVersion, out ver) && 9000 < ver && ver < 9035) {
                        _state &= ~Requinement.LS9Upgrade;
                    }
                }
            }

            /// <summary>
            /// Used after a completed startup loses the network. Firmware and device ID are not
            /// awaited again, only the network and, unless waived by the same version rule, the
            /// upgrade check.
            /// </summary>
            public void Reset() {
                _state = Requinement.LS9Upgrade | Requinement.Connected;

                int ver;
                if (int.TryParse(Config.General.LibreVersion, out ver) && 9000 < ver && ver < 9035) {
                    _state &= ~Requinement.LS9Upgrade;
                }
            }
        }

        /// <summary>
        /// The indentation mirrors the SubstateOf hierarchy below: Connected contains
        /// WaitingForStream and Streaming, and Streaming contains Playing, Loading and Pausing.
        /// </summary>
        private enum State {
            Inited,
            Setup,
            Connected,      // Super 
                WaitingForStream,
                Streaming,  // Super
                    Playing,
                    Loading,
                    Pausing,
            Disconnected,
            Upgrading,
            Rebooting,
            ShuttingDown,
        }

        private enum Trigger {
            StartSetup,
            Disconnected,
            Connected,
            LoadNextTrack,
            MotionStarted,
            Pause,
            Unpause,
            Stop,
            StartUpgrading,
            CancelUpgrading,
            Reboot,
            Shutdown,
            Error,
        }
        
        private readonly StateMachine<State, Trigger> _stateMachine;
        /// <summary>
        /// Parameterised form of LoadNextTrack that carries the track query to Loading's entry
        /// action.
        /// </summary>
        private readonly StateMachine<State, Trigger>.TriggerWithParameters<LyricSearchQuery> _loadNextTrigger;

        private InitState   _initState;
        /// <summary>
        /// Set when new metadata arrives while paused, so the next resume loads that track instead
        /// of unpausing.
        /// </summary>
        private bool        _needsLoadNext;

        private NetworkStatus _networkStatus;
        private LyricSearchQuery _currentTrack;

        public event Action OnSetup;
        public event Action<UpgradeInfo> OnUpgrade;
        public event Action<string> OnDisconnected;
        public event Action<string, bool> OnConnected;
        public event Action<LyricSearchQuery> OnStartLoading;
        public event Action OnCancelLoading;
        public event Action OnPause;
        public event Action OnUnpause;
        public event Action OnStop;
        public event Action OnReboot;
        public event Action OnShutdown;
        public event Action<string> OnStateChanged;

        public string ConnectedSSID => _networkStatus == null? "": _networkStatus.SSID;
        public LyricSearchQuery CurrentTrack => _currentTrack;
        public SourceType SourceType { get; set; } = SourceType.None;
        public string ClientID { get; set; } = "(Unknown)";
        public string AppName { get; set; } = "(Unknown)";

        public bool IsConnected => _stateMachine.IsInState(State.Connected);
        public bool IsStreaming => _stateMachine.IsInState(State.Streaming);
        public bool IsPlaying => _stateMachine.IsInState(State.Playing);
        public bool IsUpgrading => _stateMachine.IsInState(State.Upgrading);


        public StateMachine(BaseConnector connector)
        {
            _initState = new InitState();

            _stateMachine = new StateMachine<State, Trigger>(State.Inited);
            
            // A trigger that a state neither permits nor ignores makes Stateless throw on Fire, so
            // each Configure block lists the triggers that may arrive in that state.
            _loadNextTrigger = _stateMachine.SetTriggerParameters<LyricSearchQuery>(Trigger.LoadNextTrack);

            // The starting state; the Connected trigger from a completed InitCheck moves straight
            // to WaitingForStream.
            _stateMachine.Configure(State.Inited)
                .Permit(Trigger.StartSetup, State.Setup)
                .Permit(Trigger.Connected, State.WaitingForStream)
                .Permit(Trigger.StartUpgrading, State.Upgrading)
                .Permit(Trigger.Reboot, State.Rebooting)
                .Permit(Trigger.Shutdown, State.ShuttingDown)

                .Ignore(Trigger.Disconnected)

                .Ignore(Trigger.LoadNextTrack)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Unpause)
                .Ignore(Trigger.Stop)
                ;

            _stateMachine.Configure(State.Setup)
                .OnEntry(() => { 
                    // The empty query clears the title, so a later Playing report loads nothing
                    // until new metadata arrives.
                    _currentTrack = new LyricSearchQuery {};
                    OnSetup();
                })
                .Permit(Trigger.Connected, State.WaitingForStream)
                .Permit(Trigger.StartUpgrading, State.Upgrading)
                .Permit(Trigger.Reboot, State.Rebooting)
                .Permit(Trigger.Shutdown, State.ShuttingDown)

                .Ignore(Trigger.StartSetup)
                .Ignore(Trigger.Disconnected)

                .Ignore(Trigger.LoadNextTrack)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Stop)
                ;

            _stateMachine.Configure(State.Upgrading)
                .Permit(Trigger.CancelUpgrading, State.WaitingForStream)
                .Permit(Trigger.Reboot, State.Rebooting)
                .Permit(Trigger.Shutdown, State.ShuttingDown)

                .Ignore(Trigger.StartUpgrading)
                .Ignore(Trigger.Connected)
                .Ignore(Trigger.Disconnected)
                .Ignore(Trigger.StartSetup)

                .Ignore(Trigger.LoadNextTrack)
                .Ignore(Trigger.MotionStarted)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Unpause)
                .Ignore(Trigger.Stop)
                ;

            // The entry action reports the SSID from the most recent network status, or an empty
            // string if none has arrived.
            _stateMachine.Configure(State.Disconnected)
                .OnEntry(() => OnDisconnected(ConnectedSSID))
                .Permit(Trigger.StartSetup, State.Setup)
                .Permit(Trigger.StartUpgrading, State.Upgrading)
                .Permit(Trigger.Connected, State.WaitingForStream)                
                .Permit(Trigger.Reboot, State.Rebooting)
                .Permit(Trigger.Shutdown, State.ShuttingDown)
                .Ignore(Trigger.Disconnected)
                .Ignore(Trigger.LoadNextTrack)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Stop)
                ;
                

            // Super state of connected

            _stateMachine.Configure(State.Connected)
                .Permit(Trigger.StartSetup, State.Setup)
                .Permit(Trigger.Disconnected, State.Disconnected)
                .Permit(Trigger.StartUpgrading, State.Upgrading)
                .Permit(Trigger.Reboot, State.Rebooting)
                .Permit(Trigger.Shutdown, State.ShuttingDown)
                .Ignore(Trigger.Connected)
                ;

            // Sub state of connected

            _stateMachine.Configure(State.WaitingForStream)
                .SubstateOf(State.Connected)
                .OnEntryFrom(Trigger.Connected, () => {
                    // _firstConnect is true only on the first entry via Connected, which lets
                    // handlers tell a first connection from a reconnection. Entry via
                    // CancelUpgrading runs neither of these actions.
                    OnConnected(ConnectedSSID, _firstConnect);
                    _firstConnect = false;
                })
                .OnEntryFrom(Trigger.Stop, () => {
                    // Stopping clears the current track, so the next Playing status waits for
                    // fresh metadata.
                    _currentTrack = new LyricSearchQuery { };
                    OnStop();
                })
                .Permit(Trigger.LoadNextTrack, State.Loading)
                .Permit(Trigger.MotionStarted, State.Playing)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Unpause)
                .Ignore(Trigger.Stop);

            // Super state of streaming

            _stateMachine.Configure(State.Streaming)
                .SubstateOf(State.Connected)
                .Permit(Trigger.Stop, State.WaitingForStream)
                ;

            _stateMachine.Configure(State.Loading)
                .SubstateOf(State.Streaming)
                .OnEntryFrom(_loadNextTrigger, (query) => OnStartLoading(query))
                .OnExit((transition) => {
                    // Leaving Loading for anything but Playing counts as a cancel. With
                    // PermitReentry, a second LoadNextTrack exits and re-enters, so handlers get
                    // OnCancelLoading followed by OnStartLoading with the new query.
                    if (transition.Destination != State.Playing) {
                        OnCancelLoading();
                    }
                })
                .PermitReentry(Trigger.LoadNextTrack)
                .Permit(Trigger.MotionStarted, State.Playing)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Unpause)
                ;
             
            // Only entry via Unpause raises OnUnpause; entering through MotionStarted raises
            // nothing here.
            _stateMachine.Configure(State.Playing)
                .SubstateOf(State.Streaming)
                .OnEntryFrom(Trigger.Unpause, () => OnUnpause())
                .Permit(Trigger.Pause, State.Pausing)
                .Permit(Trigger.LoadNextTrack, State.Loading)
                .Ignore(Trigger.Unpause)
                ;

            _stateMachine.Configure(State.Pausing)
                .SubstateOf(State.Streaming)
                .OnEntry(() => OnPause())
                .Permit(Trigger.LoadNextTrack, State.Loading)
                .Permit(Trigger.Unpause, State.Playing)
                .Ignore(Trigger.Pause)
                ;

            // Terminal: no transition leaves Rebooting, and the listed triggers are ignored.
            _stateMachine.Configure(State.Rebooting)
                .OnEntry(() => { OnReboot(); })
                .Ignore(Trigger.Connected)
                .Ignore(Trigger.Disconnected)
                .Ignore(Trigger.LoadNextTrack)
                .Ignore(Trigger.MotionStarted)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Unpause)
                .Ignore(Trigger.Stop)
                .Ignore(Trigger.CancelUpgrading)
                .Ignore(Trigger.Reboot)
                .Ignore(Trigger.Shutdown)
                ;

            // Terminal like Rebooting: no transition leaves ShuttingDown.
            _stateMachine.Configure(State.ShuttingDown)
                .OnEntry(() => { OnShutdown(); })
                .Ignore(Trigger.Connected)
                .Ignore(Trigger.Disconnected)
                .Ignore(Trigger.LoadNextTrack)
                .Ignore(Trigger.MotionStarted)
                .Ignore(Trigger.Pause)
                .Ignore(Trigger.Unpause)
                .Ignore(Trigger.Stop)
                .Ignore(Trigger.CancelUpgrading)
                .Ignore(Trigger.Reboot)
                .Ignore(Trigger.Shutdown)
                ;

            // Runs after every transition, including the re-entry of Loading.
            _stateMachine.OnTransitioned((t) => {
                log.Debug(_stateMachine);
                OnStateChanged(_stateMachine.State.ToString());
            });

            // Connect handlers

            connector.OnFirmwareInfo += (info) => { 
                // The payload is not used; only the arrival of the report counts toward startup.
                InitCheck(InitState.Requinement.FirmwareVersion);
            };

            connector.OnDeviceID += (deviceID) => {
                InitCheck(InitState.Requinement.DeviceID);
            };

            // WLAN enabled counts toward startup, WAC enabled means setup, and neither means
            // disconnected. WLAN is checked first, so it wins when both are enabled.
            connector.OnNetworkStatus += (status) => {
                _networkStatus = status;
                if (status.IsWLANEnabled) {
                    InitCheck(InitState.Requinement.Connected);
                } else if (status.IsWACEnabled) {
                    _stateMachine.Fire(Trigger.StartSetup);
                } else {
                    // Only a completed gate is reset, so a disconnect during the first startup
                    // keeps the flags already cleared.
                    if (_initState.Completed) {
                        _initState.Reset();
                    }
                    _stateMachine.Fire(Trigger.Disconnected);
                }
            };

            connector.OnUpgradeInfo += (info) => { 
                // NoUpdate satisfies the upgrade requirement, and a download or update start moves
                // into Upgrading. The info is forwarded to OnUpgrade in every case.
                switch (info.state) {
                    case UpgradeState.NoUpdate:
                        InitCheck(InitState.Requinement.LS9Upgrade);
                        break;

                    case UpgradeState.StartDownloading:
                    case UpgradeState.StartUpdating:
                        StartUpgrading();
                        break;
                }
                OnUpgrade(info);
            };

            connector.OnPlayStatus += (status) => {
                // The previous status decides below between resuming and loading.
                var oldStatus = _playStatus;
                _playStatus = status;

                switch (status) {
                    case PlayStatus.Playing:
                    case PlayStatus.Receiving:
                        // Not yet streaming: load the known track if metadata has already supplied
                        // a title; otherwise nothing happens until metadata arrives.
                        if (!IsStreaming) {
                            if (!string.IsNullOrEmpty(_currentTrack.title)) {
                                _stateMachine.Fire(_loadNextTrigger, _currentTrack);
                            }
                        }
                        else {
                            // Already streaming: only a resume from Paused acts here; other
                            // repeats of Playing or Receiving change nothing.
                            if (oldStatus == PlayStatus.Paused) {
                                if (_needsLoadNext) {
                                    _stateMachine.Fire(_loadNextTrigger, _currentTrack);
                                    _needsLoadNext = false;
                                } else {
                                    _stateMachine.Fire(Trigger.Unpause);
                                }
                            }
                        }
                        break;

                    case PlayStatus.Paused:
                        _stateMachine.Fire(Trigger.Pause);
                        break;

                    case PlayStatus.Stopped:
                        _stateMachine.Fire(Trigger.Stop);
                        break;
                    
                    case PlayStatus.Connecting:
                    default:
                        break;
                }
            };

            connector.OnMetadata += (artist, album, title, duration) => {
                // Durations above 0x40000000 are stored as 0.
                var track = new LyricSearchQuery {
                    artist = artist,
                    album = album,
                    title = title,
                    duration = (duration > 0x40000000)? 0: duration
                };

                log.DebugFormat("current={0}, next={1}, equals={2}", _currentTrack, track, track.Equals(_currentTrack));

                // Invalid or repeated metadata is ignored. A new track loads at once while Playing
                // or Buffering, is deferred to the resume while Paused, and in any other status is
                // only stored for the next Playing or Receiving report.
                if (track.IsValid() && !track.Equals(_currentTrack)) {
                    _currentTrack = track;
                
                    switch (_playStatus) {
                        case PlayStatus.Playing:
                        case PlayStatus.Buffering:
                            _stateMachine.Fire(_loadNextTrigger, track);
                            break;

                        case PlayStatus.Paused:
                            _needsLoadNext = true;
                            break;
                    }
                }
            };

            connector.OnReboot += () => _stateMachine.Fire(Trigger.Reboot);
            connector.OnShutdown += () => _stateMachine.Fire(Trigger.Shutdown);
        }

        /// <summary>
        /// Cleared after the first entry into WaitingForStream via Connected.
        /// </summary>
        private bool _firstConnect = true;

        /// <summary>
        /// Every startup report passes through here. Once the gate is complete, each further report
        /// fires Connected again; the Connected family, Upgrading, Rebooting and ShuttingDown
        /// ignore it, while Inited, Setup and Disconnected move to WaitingForStream.
        /// </summary>
        private void InitCheck(InitState.Requinement item) {
            _initState.Ready(item);
            log.DebugFormat("InitCheck: done={0}, current={1}", item, _initState.Current);
            if (_initState.Completed)  {
                _stateMachine.Fire(Trigger.Connected);
            }
        }

        /// <summary>
        /// Starts as Stopped, so metadata received before any play status is only stored.
        /// </summary>
        private PlayStatus _playStatus = PlayStatus.Stopped;
        
        /// <summary>
        /// Public entry points that fire triggers directly; the upgrade handler also calls
        /// StartUpgrading.
        /// </summary>
        public void Stop() => _stateMachine.Fire(Trigger.Stop);
        public void MotionStarted() => _stateMachine.Fire(Trigger.MotionStarted);
        public void StartUpgrading() => _stateMachine.Fire(Trigger.StartUpgrading);
        public void CancelUpgrading() => _stateMachine.Fire(Trigger.CancelUpgrading);
        public void Reboot() => _stateMachine.Fire(Trigger.Reboot);
    }
}
