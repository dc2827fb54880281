/*
 * Plays a 20-line test song through the depressed and wind motions with several seeds and checks
 * that every sub-motion each can pick gets to run. PlayUntilAllRan steps each run in 0.25 s slices
 * to the song's end, asks the caller's delegate which motions are running, and checks that the
 * text is shown, moves and fades. The depressed test reads the private _motion field and checks
 * that underline meshes keep their vertex count. The wind test collects sub-motion components by
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LyricSpeaker.Motions.Wind;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class WindDepressedTests {
        static readonly string[] OneWord = { "Hello", "Shine", "Home", "Stay", "Night", "Away", "Fire" };
        static readonly string[] ManyWords = { "we are young", "hold me now", "say it loud", "夜空に 響く 歌声", "one more time", "let it go",
            "fly so high", "all the way", "dance with me", "call my name", "feel the beat", "run to you", "sing it out" };

        // Both motions pick a sub-motion per line at random. Many lines (one-word and many-word, each a second or more)
        // give each pick many tries; a chorus (8.5-10.5 s), beats, a Japanese line and a long gap (23-30 s) too.
        static string[] Lines() {
            // Every third line from 0 is one-word: i = 0, 3, ..., 18 take OneWord[0..6]. The rest
            // take ManyWords in order, e.g. i = 1 gives 0, i = 4 gives 2 and i = 19 gives 12.
            return Enumerable.Range(0, 20).Select(i => i % 3 == 0 ? OneWord[i / 3] : ManyWords[i - i / 3 - 1]).ToArray();
        }

        static byte[] Song(string lang) {
            var lines = Lines().Select((text, i) => (object)TestLyrics.Line3(text, i < 15 ? 1000 + i * 1500 : 30000 + (i - 15) * 1500, text.Contains(' ') ? 100 : 200));
            // Beats fall every 0.5 s from 0.5 to 38 s; the first section, flagged true, is the
            // chorus placed at 8.5-10.5 s.
            return TestLyrics.Pack(3, lines, TestLyrics.Structure(Enumerable.Range(1, 76).Select(i => i * 0.5).ToArray(), 4,
                (true, 850, 200), (false, 1050, 1900), (false, 2950, 1050)), lang: lang);
        }

        // Plays the song in English and in Japanese, then with more seeds until every sub-motion has run; each run shows
        // every line's words or characters, moves and fades them, logs no error and is gone after /rb/stop.
        static HashSet<string> PlayUntilAllRan(string motion, int motions, System.Func<MotionRun, IEnumerable<string>> running) {
            var ran = new HashSet<string>();
            // At least two runs, one English and one Japanese, always play; more follow until the
            // delegate has named as many distinct motions as motions, up to seed 8.
            for (int seed = 1; seed <= 8 && (seed <= 2 || ran.Count < motions); seed++) {
                using (var run = new MotionRun(motion, seed, Song(seed % 2 == 0 ? "ja" : "en"))) {
                    var chars = new HashSet<string>();
                    // Holds each element's first sampled position and alpha; any later difference
                    // sets moved or faded.
                    var first = new Dictionary<LyricTextMeshElement, (Vector3 position, float alpha)>();
                    bool moved = false, faded = false;
                    for (float t = 0.25f; t <= MotionRun.SONG_MS / 1000f; t += 0.25f) {
                        run.PlayUntil(t);
                        ran.UnionWith(running(run));
                        foreach (var sub in run.Layer.GetComponentsInChildren<WindSubMotion>()) {
                            // Collects the text of active character meshes under wind sub-motions,
                            // for lines shown as characters rather than words.
                            chars.UnionWith(sub.GetComponentsInChildren<SDFTextMesh>().Where(m => m.gameObject.activeInHierarchy).Select(m => m.Text));
                        }
                        foreach (var e in run.Elements()) {
                            if (first.TryGetValue(e, out var was)) {
                                moved |= e.transform.position != was.position;
                                faded |= e.Alpha != was.alpha;
                            } else {
                                first[e] = (e.transform.position, e.Alpha);
                            }
                        }
                    }

                    Assert.Empty(run.Errors);
                    foreach (var line in Lines()) {
                        // A line passes if all its words were shown or all its characters
                        // appeared, with spaces ignored.
                        Assert.True(line.Split(' ').All(run.Shown.Contains) || line.Replace(" ", "").All(c => chars.Contains(c.ToString())), line);
                    }
                    Assert.True(moved);
                    Assert.True(faded);
                    Assert.True(run.Stop());
                }
            }
            return ran;
        }

        [Fact]
        public void DepressedRunsEverySubMotionOverTheSong() {
            // Depressed keeps its current sub-motion in a private field, which is read by
            // reflection at each sample.
            var field = typeof(Motions.Depressed.Depressed).GetField("_motion", BindingFlags.NonPublic | BindingFlags.Instance);
            // Motion2B's underlines grow and shrink as one segment each: their meshes keep their size.
            var underLines = new Dictionary<MeshFilter, int>();
            bool resampled = false;
            var ran = PlayUntilAllRan("depressed", 10, run => {
                // An underline seen again must have the same vertex count as at its last sample;
                // resampled records that at least one was seen twice.
                foreach (var underLine in RunningProgram.Live<MeshFilter>().Where(f => f.name == "UnderLine")) {
                    if (underLines.TryGetValue(underLine, out var vertices)) {
                        Assert.Equal(vertices, underLine.sharedMesh.vertexCount);
                        resampled = true;
                    }
                    underLines[underLine] = underLine.sharedMesh.vertexCount;
                }
                // Nothing is added while no sub-motion is set.
                return new[] { field.GetValue(run.Layer) }.Where(m => m != null).Select(m => m.GetType().Name);
            });

            Assert.Equal(new[] { "Motion1A", "Motion1B", "Motion1C", "Motion2A", "Motion2B", "Motion2C", "Motion3A", "Motion3B", "MotionChorus", "MotionInterlude" },
                ran.OrderBy(n => n));
            Assert.True(resampled);
        }

        [Fact]
        public void WindRunsEveryMotionTypeOverTheSong() {
            // The running set is whichever wind sub-motion or WindMotionA components sit under the
            // layer at each sample.
            var ran = PlayUntilAllRan("wind", 5, run => run.Layer.GetComponentsInChildren<MonoBehaviour>()
                .Where(c => c is WindSubMotion || c is WindMotionA).Select(c => c.GetType().Name));

            Assert.Equal(new[] { "WindMotionA", "WindMotionB", "WindMotionC", "WindMotionD", "WindMotionE" }, ran.OrderBy(n => n));
        }
    }
}
