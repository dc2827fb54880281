/*
 * Drives Sequencer directly on the stepped engine clock and records each event as a tagged string
 * ("L"/"l" for line start and end, "W"/"w" for words, "C"/"c" for characters, "B" with the beat
 * count, "S"/"s" for segments). The recorded list then checks the exact order.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class SequencerTests {

        [Fact]
        public void FiresLineWordCharacterAndBeatEventsInOrderAndAgainAfterASeekBack() {
            EngineLoop.Reset();
            var data = TestLyrics.Parse(TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("Hi you", 1000),
                TestLyrics.Line3("Bye", 3000),
            }, TestLyrics.Structure(new[] { 0.5, 1.25, 2.0 }, 4, (true, 290, 200))));
            var seq = new Sequencer(data);
            var fired = new List<string>();
            seq.LineStart += (s, e) => fired.Add("L:" + e.Element.Data);
            seq.LineEnd += (s, e) => fired.Add("l:" + e.Element.Data);
            seq.WordStart += (s, e) => fired.Add("W:" + e.Element.Data);
            seq.WordEnd += (s, e) => fired.Add("w:" + e.Element.Data);
            seq.CharacterStart += (s, e) => fired.Add("C:" + e.Element.Data);
            seq.CharacterEnd += (s, e) => fired.Add("c:" + e.Element.Data);
            seq.Beat += (s, e) => fired.Add("B:" + e.Beat.Count);
            seq.SegmentStart += (s, e) => fired.Add("S");
            seq.SegmentEnd += (s, e) => fired.Add("s");

            // Each pass steps the clock by 20 ms and then calls Update, until the sequencer's time
            // reaches t.
            void RunUntil(float t) {
                while (seq.CurrentTime < t) {
                    EngineLoop.Step(0.02f);
                    seq.Update();
                }
            }

            RunUntil(1.15f);
            // At 1.15 s only beat 1 (0.5 s) has fired. "Hi" has started at 1.0 s, its "H" has
            // ended and its "i" is open.
            Assert.Equal(new[] { "B:1", "L:Hi you", "W:Hi", "C:H", "c:H", "C:i" }, fired);

            RunUntil(3.15f);
            // The chorus segment starts (S) after beat 3 at 2.0 s and before "Bye" at 3.0 s.
            Assert.Equal(new[] {
                "B:1", "L:Hi you", "W:Hi", "C:H", "c:H", "C:i", "c:i", "w:Hi", "B:2",
                "W:you", "C:y", "c:y", "C:o", "c:o", "C:u", "c:u", "w:you", "l:Hi you", "B:3",
                "S", "L:Bye", "W:Bye", "C:B", "c:B", "C:y",
            }, fired);

            // seek back before the first line: the current line is closed, then the first line comes again
            fired.Clear();
            seq.CurrentTime = 0.9f;
            RunUntil(1.15f);
            // Bye's remaining characters are closed innermost first, then the word, then the line.
            // Beat 1 does not fire again, and the still-open chorus gets no end event.
            Assert.Equal(new[] { "c:y", "C:e", "c:e", "w:Bye", "l:Bye", "L:Hi you", "W:Hi", "C:H", "c:H", "C:i" }, fired);
        }

        [Fact]
        public void BeatsWithoutSegmentsStillFire() {
            EngineLoop.Reset();
            var data = TestLyrics.Parse(TestLyrics.Pack(3, new object[] { TestLyrics.Line3("Hi", 500) },
                TestLyrics.Structure(new[] { 0.25, 0.75 }, 4)));
            // A structure given beats but no segments parses to null segments. The beats at 0.25 s
            // and 0.75 s must still fire, so there are two by 1 s.
            Assert.Null(data.Segments);
            var seq = new Sequencer(data);
            var beats = 0;
            seq.Beat += (s, e) => beats++;
            while (seq.CurrentTime < 1f) {
                EngineLoop.Step(0.02f);
                seq.Update();
            }
            Assert.Equal(2, beats);
        }
    }
}
