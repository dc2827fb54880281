using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    // The relax, relax-line, raise-line and tilt motions, each started by /rb/start through the program's start.
    public class RelaxRaiseLineTiltTests {
        static readonly string[] Words = { "Hello", "Tonight", "We", "lights", "dance", "夜空に", "歌声", "Never", "Goodbye" };

        // MotionRun.Song() with other lines: several lines, a chorus (7.5-14.5 s), beats, a long gap.
        static byte[] Song(params object[] lines) {
            // The 76 beats fall every 0.5 s, from 0.5 s to 38 s. The chorus 750/700 is the
            // 7.5-14.5 s chorus named above.
            return TestLyrics.Pack(3, lines, TestLyrics.Structure(Enumerable.Range(1, 76).Select(i => i * 0.5).ToArray(), 4, (true, 750, 700)));
        }

        static LyricTextMeshElement Element(MotionRun run, string name) {
            // Null when no element by that name exists yet.
            return run.Elements().FirstOrDefault(e => e.gameObject.name == name);
        }

        // Plays the song up to the time, noting what every element under the layer did: lowest and highest alpha,
        // largest move.
        static Dictionary<LyricTextMeshElement, (float min, float max, Vector3 from, float moved)> Play(MotionRun run, float until = 40f,
                Dictionary<LyricTextMeshElement, (float min, float max, Vector3 from, float moved)> seen = null) {
            seen = seen ?? new Dictionary<LyricTextMeshElement, (float min, float max, Vector3 from, float moved)>();
            // This starts a quarter second after the current song time, so a second call goes on
            // from where an earlier one stopped.
            for (float t = run.SongTime + 0.25f; t <= until; t += 0.25f) {
                run.PlayUntil(t);
                foreach (var e in run.Elements()) {
                    var p = e.transform.position;
                    if (!seen.TryGetValue(e, out var s)) {
                        // An element is first recorded where it was first seen. "moved" is then
                        // its largest distance from that spot, not the length of its path.
                        s = (e.Alpha, e.Alpha, p, 0f);
                    }
                    // Passing the same dictionary to a later call keeps each element's first
                    // position and its extremes.
                    seen[e] = (Mathf.Min(s.min, e.Alpha), Mathf.Max(s.max, e.Alpha), s.from, Mathf.Max(s.moved, (p - s.from).magnitude));
                }
            }
            return seen;
        }

        static void AssertRan(MotionRun run, Dictionary<LyricTextMeshElement, (float min, float max, Vector3 from, float moved)> seen, params string[] words) {
            Assert.Empty(run.Errors);
            // The single characters "T" and "夜" must be shown as well as the words.
            foreach (var word in words.Concat(new[] { "T", "夜" })) {
                Assert.Contains(word, run.Shown);
            }
            // More than 40 elements must have gone from below 0.1 alpha to above 0.9.
            Assert.True(seen.Values.Count(s => s.min < 0.1f && s.max > 0.9f) > 40, "elements fade in");
            Assert.True(seen.Values.Count(s => s.moved > 1f) > 40, "elements move");
            Assert.True(run.Stop());
        }

        // Relax: a line's words fade in as they are sung; the random sub-motions (MotionUp, Motion2D, Motion3D)
        // take turns over the few seeds.
        [Fact]
        public void Relax() {
            for (int seed = 1; seed <= 3; seed++) {
                using (var run = new MotionRun("relax", seed)) {
                    run.PlayUntil(8f);
                    // At 8 s the line's first word is already in while its later word "lights" is
                    // still at zero.
                    Assert.True(Element(run, "We").Alpha > 0.9f);
                    Assert.Equal(0f, Element(run, "lights").Alpha);
                    AssertRan(run, Play(run), Words);
                }
            }
        }

        // RelaxLine: every word of a line fades in at the line's start.
        [Fact]
        public void RelaxLine() {
            for (int seed = 1; seed <= 3; seed++) {
                using (var run = new MotionRun("relax-line", seed)) {
                    run.PlayUntil(8f);
                    // Both words are past half alpha at 8 s, since the whole line comes in
                    // together.
                    Assert.True(Element(run, "We").Alpha > 0.5f);
                    Assert.True(Element(run, "lights").Alpha > 0.5f);
                    AssertRan(run, Play(run), Words);
                }
            }
        }

        // RaiseLine: each line rises in capitals, 5 s ahead of the song (the first one too, once the font is in),
        // every second one with planes; wait motions (planes) rise in the long gap.
        [Fact]
        public void RaiseLine() {
            var song = Song(
                TestLyrics.Line3("Hello hello can you hear me", 4000, 60),
                TestLyrics.Line3("Tonight", 6000, 200),
                TestLyrics.Line3("We sing along under the city lights", 8000),
                TestLyrics.Line3("and we dance", 12000),
                TestLyrics.Line3("夜空に 響く 歌声", 15000, 250),
                TestLyrics.Line3("Never let me go", 28000),
                TestLyrics.Line3("Goodbye", 33000, 200));
            using (var run = new MotionRun("raise-line", 1, song)) {
                // The first 20 s end inside the gap between the 15 s and 28 s lines, where the
                // wait motion and its planes must be live.
                var seen = Play(run, 20f);
                Assert.True(RunningProgram.Shows("wait motion"));
                Assert.Contains(RunningProgram.Live<MeshFilter>(), f => f.gameObject.name == "Plane" && f.gameObject.activeInHierarchy);
                // The same dictionary goes on to 40 s. Raise-line shows capitals, so the expected
                // words are uppercased.
                AssertRan(run, Play(run, 40f, seen), Words.Select(w => w.ToUpperInvariant()).ToArray());
            }
        }

        // Tilt: a tilted line per lyric line (TiltTextLine), in the chorus TiltTextLineChorus, also for a one-word
        // chorus line ("Shine"); characters fly in along z with their line shapes.
        [Fact]
        public void Tilt() {
            var song = Song(
                TestLyrics.Line3("Hello hello can you hear me", 2000),
                TestLyrics.Line3("Tonight", 6000, 200),
                TestLyrics.Line3("Shine", 8000, 200),
                TestLyrics.Line3("We sing along under the city lights", 10000),
                TestLyrics.Line3("and we dance", 13500),
                TestLyrics.Line3("夜空に 響く 歌声", 15000, 250),
                TestLyrics.Line3("Never let me go", 28000),
                TestLyrics.Line3("Goodbye", 33000, 200));
            using (var run = new MotionRun("tilt", 1, song)) {
                run.PlayUntil(10f);
                // At 10 s the one-word "Shine" line (8 s) is inside the 7.5-14.5 s chorus.
                Assert.True(RunningProgram.Shows("Shine_line"));
                Assert.Contains(RunningProgram.Live<MeshFilter>(), f => f.gameObject.name == "S_line");
                // "Shine" is not in Words, so it is added for this song.
                AssertRan(run, Play(run), Words.Append("Shine").ToArray());
            }
        }
    }
}
