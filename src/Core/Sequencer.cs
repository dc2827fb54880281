/*
 * Turns timed lyric data into one time-ordered list of events and replays it against Unity's
 * clock. The constructor builds the list once. Each Update call computes the playback time,
 * dispatches the events that have come due through the matching C# event, and tracks which line is
 * open. Backward jumps of more than a second close the open line and reposition with a binary
 * search, and whole lines that fall inside a single update are skipped without being dispatched.
 * Beat and chorus segment events are merged into the same list as line, word and character events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using log4net;

namespace LyricSpeaker.Core {
    public class Sequencer {

        public delegate void LyricEventHandler(object sender, LyricEventArgs e);
        
        public event LyricEventHandler SegmentStart;
        public event LyricEventHandler SegmentEnd;
        public event LyricEventHandler LineStart;
        public event LyricEventHandler LineEnd;
        public event LyricEventHandler WordStart;
        public event LyricEventHandler WordEnd;
        public event LyricEventHandler CharacterStart;
        public event LyricEventHandler CharacterEnd;
        public event LyricEventHandler Beat;

        /// <summary>
        /// Added to the clock-based time in Update only; CurrentTime does not include it, and Reset
        /// sets it back to zero.
        /// </summary>
        public float Offset { get; set; }

        /// <summary>
        /// Elapsed seconds since _startTime. The setter rebases _startTime only when the requested
        /// time differs by more than 0.1 s: with a current time of 10.05, a value of 10.12 leaves
        /// the clock alone, while a value of 30 rebases it so CurrentTime reads 30.
        /// </summary>
        public float CurrentTime { 
            get { return Time.time - _startTime; }
            set {
                if (Mathf.Abs(CurrentTime - value) > 0.1) {
                    _startTime = Time.time - value;
                }
            }
        }

        
        private static readonly ILog log = LogManager.GetLogger(typeof(Sequencer));
        /// <summary>
        /// All events in time order, built once in the constructor; _nextEventIndex points at the
        /// first event not yet dispatched or skipped.
        /// </summary>
        private readonly List<LyricEventArgs> _events;

        private int     _nextEventIndex;
        private float   _startTime;
        private float   _previousUpdateTime;
        /// <summary>
        /// Element.Index of the line whose LineStart has been dispatched and whose LineEnd has not,
        /// or -1 between lines.
        /// </summary>
        private int     _currentLineIndex;
        /// <summary>
        /// Cleared at the start of each Update so that at most one Beat handler call happens per
        /// update; further beats due in the same update are consumed silently.
        /// </summary>
        private bool    _beatDispatched;

        public Sequencer(LyricData data) {
            _events = BuildEvents(data);
            // Reset takes Time.time as the start, so playback begins at zero when the sequencer is
            // constructed.
            Reset();
        }
        
        

        public void Reset() {
            _nextEventIndex = 0;
            _startTime = Time.time;
            _previousUpdateTime = 0.0f;
            _currentLineIndex = -1;
            Offset = 0.0f;
        }
        
        
        /// <summary>
        /// Each call handles the events that came due between the previous call and now, so it has
        /// to be called repeatedly.
        /// </summary>
        public void Update() {
            float time = Time.time - _startTime + Offset;
            _beatDispatched = false;

            // A drop of more than one second from the previous update is treated as a backward
            // seek. Smaller decreases are not, and forward jumps are handled by the skip logic
            // below.
            if (time - _previousUpdateTime < -1f) {
                // The open line's remaining events are dispatched up to its LineEnd, regardless of
                // their times, so listeners see that line closed before the reposition.
                if (_currentLineIndex != -1) {
                    while (_nextEventIndex < _events.Count) {
                        LyricEventArgs ev = _events[_nextEventIndex++];
                        CallEventHandler(ev);
                        if (ev.Type == LyricEventType.LineEnd) {
                            break;
                        }
                    }
                }
                _nextEventIndex = FindNextEventIndexAtTime(time);
                _currentLineIndex = FindLineIndexAtTime(time);
                // If the new time falls inside a line, that line's events are stepped over without
                // dispatch up to its LineEnd, so it is never shown from the middle.
                // _currentLineIndex still holds its index until a later LineStart or LineEnd is
                // dispatched.
                if (_currentLineIndex != -1) {
                    while (_nextEventIndex < _events.Count) {
                        var ev = _events[_nextEventIndex++];
                        if (ev.Type == LyricEventType.LineEnd) {
                            break;
                        }
                    }
                }
            }

            // Inside an open line, due events are dispatched, but the loop stops right after the
            // LineEnd, which resets _currentLineIndex to -1 and hands the following lines to the
            // block below.
            if (_currentLineIndex != -1) {
                while (_nextEventIndex < _events.Count && _events[_nextEventIndex].Time <= time) {
                    LyricEventArgs ev = _events[_nextEventIndex++];
                    CallEventHandler(ev);
                    if (ev.Type == LyricEventType.LineEnd) {
                        break;
                    }
                }
            }
            if (_currentLineIndex == -1) {
                var lineIndex = -1;
                for (int i = _nextEventIndex; i < _events.Count && _events[i].Time <= time; i++) {
                    LyricEventArgs ev = _events[i];
                    switch (ev.Type) {
                    case LyricEventType.LineStart:
                        lineIndex = ev.Element.Index;
                        break;
                    case LyricEventType.LineEnd:
                        if (ev.Element.Index == lineIndex) {
                            _nextEventIndex = i + 1;
                        }
                        break;
                    }
                }

            }
            // Dispatches whatever is still due, which can open a new line part-way through.
            while (_nextEventIndex < _events.Count && _events[_nextEventIndex].Time <= time) {
                CallEventHandler(_events[_nextEventIndex++]);
            }

            // Kept for the backward-jump test on the next call; this value already includes
            // Offset.
            _previousUpdateTime = time;
        }

        /// <summary>
        /// LineStart and LineEnd update _currentLineIndex before the handlers run, so handlers
        /// already see the new value.
        /// </summary>
        private void CallEventHandler(LyricEventArgs ev) {
            switch (ev.Type) {
                case LyricEventType.SegmentStart:
                    DispatchEvent(SegmentStart, ev);
                    break;
                    
                case LyricEventType.SegmentEnd:
                    DispatchEvent(SegmentEnd, ev);
                    break;

                case LyricEventType.LineStart:
                    _currentLineIndex = ev.Element.Index;
                    DispatchEvent(LineStart, ev);
                    break;
                    
                case LyricEventType.WordStart:
                    DispatchEvent(WordStart, ev);
                    break;
                    
                case LyricEventType.CharacterStart:
                    DispatchEvent(CharacterStart, ev);
                    break;
                    
                case LyricEventType.CharacterEnd:
                    DispatchEvent(CharacterEnd, ev);
                    break;
                    
                case LyricEventType.WordEnd:
                    DispatchEvent(WordEnd, ev);
                    break;
                    
                case LyricEventType.LineEnd:
                    _currentLineIndex = -1;
                    DispatchEvent(LineEnd, ev);
                    break;
                    
                case LyricEventType.Beat:
                    if (!_beatDispatched) {
                        DispatchEvent(Beat, ev);
                        _beatDispatched = true;
                    }
                    break;
            }
        }

        private void DispatchEvent(LyricEventHandler eventHandler, LyricEventArgs ev) {
            // The null-conditional call skips events that have no subscribers.
            eventHandler?.Invoke(this, ev);
        }

        /// <summary>
        /// Builds the lyric and beat sequences separately, then merges them. CharacterSync nests
        /// line, word and character start/end pairs in data order, LineSync yields only line
        /// start/end pairs, and any other type yields no lyric events. The merge relies on the
        /// lyric list already being in time order.
        /// </summary>
        private List<LyricEventArgs> BuildEvents(LyricData data)
        {
            var lyricEvents = new List<LyricEventArgs>();

            if (data.Type == LyricType.CharacterSync) {
                for (int i = 0; i != data.Lines.Length; i++) {
                    LyricElement line = data.Lines[i];
                    lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.LineStart, Time = line.Start, Element = line });
                    for (int j = 0; j != line.Children.Length; j++) {
                        LyricElement word = line.Children[j];
                        lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.WordStart, Time = word.Start, Element = word });
                        for (int k = 0; k != word.Children.Length; k++) {
                            LyricElement character = word.Children[k];
                            lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.CharacterStart, Time = character.Start, Element = character });
                            lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.CharacterEnd, Time = character.End, Element = character });
                        }
                        lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.WordEnd, Time = word.End, Element = word });
                    }
                    lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.LineEnd, Time = line.End, Element = line });
                }
            }
            else if (data.Type == LyricType.LineSync) {
                for (int i = 0; i != data.Lines.Length; i++) {
                    LyricElement line = data.Lines[i];
                    lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.LineStart, Time = line.Start, Element = line });
                    lyricEvents.Add(new LyricEventArgs{ Type = LyricEventType.LineEnd, Time = line.End, Element = line });
                }
            }

            var beatEvents = new List<LyricEventArgs>();
            // Beats and chorus segments are added only when Beats is present; segments without
            // IsChorus are dropped.
            if (data.Beats != null) {
                for (int i = 0; i != data.Beats.Length; i++) {
                    var beat = data.Beats[i];
                    beatEvents.Add(new LyricEventArgs{ Type = LyricEventType.Beat, Time = beat.Time, Beat = beat });
                }

                for (int i = 0; data.Segments != null && i != data.Segments.Length; i++) {
                    var segment = data.Segments[i];
                    if (segment.IsChorus) {
                        beatEvents.Add(new LyricEventArgs{ Type = LyricEventType.SegmentStart, Time = segment.Start, Segment = segment });
                        beatEvents.Add(new LyricEventArgs{ Type = LyricEventType.SegmentEnd, Time = segment.End, Segment = segment });
                    }
                }

                // sort beats by timestamp
                beatEvents.Sort((a, b) => { 
                    // Time differences are scaled to milliseconds and cast to int, so 2.5 against
                    // 1.0 gives 1500. Exactly equal times fall back to the enum order of Type.
                    if (!a.Time.Equals(b.Time)) {
                        return (int)((a.Time - b.Time) * 1000);
                    }
                    return a.Type - b.Type;
                });

            }

            var events = new List<LyricEventArgs>();
            int ie = 0, ib = 0;
            
            // A two-way merge; because the test is strictly less-than, a beat or segment event
            // with the same time as a lyric event goes first.
            while (ie < lyricEvents.Count || ib < beatEvents.Count) {
                if (ie == lyricEvents.Count) {
                    events.Add(beatEvents[ib++]);
                } else if (ib == beatEvents.Count) {
                    events.Add(lyricEvents[ie++]);
                } else if (lyricEvents[ie].Time < beatEvents[ib].Time) {
                    events.Add(lyricEvents[ie++]);
                } else {
                    events.Add(beatEvents[ib++]);
                }
            }
            
            return events;
        }
        
        
        /// <summary>
        /// Binary search for the index of the first event whose Time is greater than time; events
        /// at exactly time count as past. It reads _events[0], so the list must not be empty.
        /// Example with times [0,1,2,3] and time 1.5: bot/top go 0/3, then 1/3, then 1/2, and key
        /// ends at 1, so the result is 2. A time before the first event returns 0, and one after
        /// the last returns Count.
        /// </summary>
        private int FindNextEventIndexAtTime(float time)
        {
            if (time < _events[0].Time) {
                return 0;
            } else if (time > _events.Last().Time) {
                return _events.Count;
            }
            
            int bot = 0, top = _events.Count - 1;
            var key = (top + bot) / 2;
            
            while (top - bot > 1) {
                if (_events[key].Time > time)
                    top = key;
                else
                    bot = key;
    
                key = (top + bot) / 2;
            }
            
            return key + 1;
        }
        
        /// <summary>
        /// Walks back from the first future event. A LineStart reached before any LineEnd means
        /// that line is open at time; reaching a LineEnd first, or the start of the list, gives -1.
        /// </summary>
        private int FindLineIndexAtTime(float time) {
            var start = FindNextEventIndexAtTime(time);
            for (int i = start - 1; i >= 0; i--) {
                LyricEventArgs ev = _events[i];
                if (ev.Type == LyricEventType.LineStart) {
                    return ev.Element.Index;
                } else if (ev.Type == LyricEventType.LineEnd) {
                    break;
                }
            }
            
            return -1;
        }

        /// <summary>
        /// Calls compile away unless UNITY_EDITOR is defined; logs at most the first 100 events.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void Dump() {
            for (int i = 0; i < 100 && i < _events.Count; i++) {
                log.Debug(_events[i]);
            }
        }
    }
    
    
}
