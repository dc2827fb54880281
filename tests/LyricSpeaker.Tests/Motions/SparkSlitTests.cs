/*
 * Runs the spark motion on a song of many short, close lines until every name in SPARK_MOTIONS has
 * appeared as a child of the layer, and checks that each of them except Interlude holds text and
 * moves it. A second test uses lines too short for BlackBlockCircleMask and checks that this
 * sub-motion is removed anyway. RunSlit plays slit and slit-mincho on MotionRun's song in both
 * languages and requires each line and each of its characters to be shown, characters to travel
 * over 1000 units, and exactly two slit lines and two mirror cameras, with the cameras gone after
 * the stop.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Motions.Slit;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class SparkSlitTests {

        // Spark's sub-motions: GameObjects under the layer named after their class.
        static readonly string[] SPARK_MOTIONS = {
            "Interlude", "BlackBlockCircleMask", "BlackWhiteThreeLines", "DiagonalMaskOpenClose", "DiagonalMaskRTL",
            "LargeTextFill", "OneLastBigWord", "OpeningInvertedDia", "PerspectiveSideBySide", "PerspectiveTwoLines",
            "RotateSpotlight", "StripeMaskWithTriangles", "ThreeAreaSplit", "ThreeLinesWithRipples", "TwoLinesCeilAndFloor",
            "TwoLinesMaskOutFromCenter", "TwoLinesZoomUp",
        };

        static readonly string[] MANY_LINES = {
            "here we go again now", "so close together", "and the night is young", "shine on me tonight", "we are the ones",
            "three little words", "run to the light", "hold me close tonight", "Stay", "two words",
        };

        // 36 lines of one to five words, mostly close together (the two-line sub-motions), one 6 s gap, beats.
        static byte[] ManyLines(string lang) {
            var gaps = new[] { 400, 800, 300, 1000, 450, 150, 600, 350 };
            var lines = new List<object>();
            int t = 1000;
            for (int i = 0; i < 36; i++) {
                var text = MANY_LINES[i % MANY_LINES.Length];
                lines.Add(TestLyrics.Line3(text, t, 80));
                // The next line starts after (letters + words) × 80 ms plus a gap from the cycle,
                // or 6 s after the eighteenth line (i == 17). For example, "here we go again now"
                // has 16 letters and 5 words: 21 × 80 + 400 = 2080 ms.
                t += (text.Replace(" ", "").Length + text.Split(' ').Length) * 80 + (i == 17 ? 6000 : gaps[i % gaps.Length]);
            }
            // Beats every 0.5 s up to 80 s cover the 77 s the test plays.
            return TestLyrics.Pack(3, lines, TestLyrics.Structure(Enumerable.Range(1, 160).Select(i => i * 0.5).ToArray(), 4, (true, 750, 700)), lang: lang);
        }

        [Fact]
        public void SparkRunsEverySubMotionOnItsLinesAndStops() {
            var withText = new HashSet<string>();
            var ran = new HashSet<string>();
            var moved = new HashSet<string>();
            // The sub-motion of each line is picked at random: a few songs (English, then Japanese) reach all of them.
            for (int seed = 1; seed <= 8 && !ran.IsSupersetOf(SPARK_MOTIONS); seed++) {
                using (var run = new MotionRun("spark", seed, ManyLines(seed % 2 == 0 ? "ja" : "en"))) {
                    var last = new Dictionary<LyricTextMeshElement, Vector3>();
                    while (run.SongTime < 77f) {
                        run.PlayUntil(run.SongTime + 0.2f);
                        // Every direct child of the layer is recorded, so ran can hold names
                        // outside SPARK_MOTIONS, which is why the checks below use Subset and
                        // Intersect.
                        foreach (Transform motion in run.Layer.transform) {
                            ran.Add(motion.name);
                            var texts = motion.GetComponentsInChildren<LyricTextMeshElement>();
                            if (texts.Length > 0) {
                                withText.Add(motion.name);
                            }
                            // A child counts as moved when one of its text elements that was
                            // active at the previous sample now has a different position.
                            if (texts.Any(e => last.TryGetValue(e, out var p) && p != e.transform.position)) {
                                moved.Add(motion.name);
                            }
                        }
                        last = run.Elements().ToDictionary(e => e, e => e.transform.position);
                    }
                    Assert.Empty(run.Errors);
                    // Every word of MANY_LINES, capitalised, must be among the shown names,
                    // whichever lang the song was packed with.
                    Assert.Subset(run.Shown, MANY_LINES.SelectMany(l => l.ToUpper().Split(' ')).ToHashSet());
                    Assert.True(run.Stop());
                }
            }
            Assert.Subset(ran, SPARK_MOTIONS.ToHashSet());
            // every sub-motion but the interlude shows its line and moves it
            Assert.Equal(SPARK_MOTIONS.Skip(1).OrderBy(n => n), withText.Intersect(SPARK_MOTIONS).OrderBy(n => n));
            Assert.Equal(SPARK_MOTIONS.Skip(1).OrderBy(n => n), moved.Intersect(SPARK_MOTIONS).OrderBy(n => n));
        }

        // Lines shorter than BlackBlockCircleMask's setup delay, each followed by a gap: the cleanup at the line's end
        // comes before the setup, and the sub-motion still goes away.
        [Fact]
        public void SparkRemovesASubMotionCleanedUpBeforeItsSetup() {
            var lines = Enumerable.Range(0, 12).Select(i => (object)TestLyrics.Line3(MANY_LINES[i % MANY_LINES.Length], 1000 + i * 3000, 10));
            bool seen = false;
            for (int seed = 1; seed <= 8 && !seen; seed++) {
                using (var run = new MotionRun("spark", seed, TestLyrics.Pack(3, lines))) {
                    while (run.SongTime < 38f) {
                        run.PlayUntil(run.SongTime + 0.1f);
                        seen |= run.Layer.transform.Find("BlackBlockCircleMask") != null;
                    }
                    // One more second is stepped after the last sample before checking that no
                    // BlackBlockCircleMask child is left.
                    run.Program.Step(1f);
                    Assert.Empty(run.Errors);
                    Assert.Null(run.Layer.transform.Find("BlackBlockCircleMask"));
                }
            }
            Assert.True(seen);
        }

        // Each line's characters fly in from far behind, then out; two slit lines fly across the mirror planes.
        static void RunSlit(string motion) {
            foreach (var lang in new[] { "en", "ja" }) {
                using (var run = new MotionRun(motion, 1, MotionRun.Song(lang))) {
                    var first = new Dictionary<LyricTextMeshElement, Vector3>();
                    float flown = 0f;
                    var slitLines = new HashSet<GameObject>();
                    while (run.SongTime < 40f) {
                        run.PlayUntil(run.SongTime + 0.1f);
                        foreach (var e in run.Elements()) {
                            if (!first.TryGetValue(e, out var p)) {
                                first[e] = e.transform.position;
                            } else {
                                // Tracks the largest distance any element gets from where it was
                                // first seen.
                                flown = Mathf.Max(flown, Vector3.Distance(p, e.transform.position));
                            }
                        }
                        // The set keeps distinct GameObjects, so two slit lines over the whole
                        // song are required, not two at a time.
                        slitLines.UnionWith(run.Layer.GetComponentsInChildren<Transform>().Where(t => t.name == "SlitLine(Clone)").Select(t => t.gameObject));
                    }
                    Assert.Empty(run.Errors);
                    foreach (var line in new[] { "HELLO HELLO CAN YOU HEAR ME", "TONIGHT", "WE SING ALONG UNDER THE CITY LIGHTS",
                                                 "AND WE DANCE", "夜空に 響く 歌声", "NEVER LET ME GO", "GOODBYE" }) {
                        Assert.Contains(line, run.Shown);
                        // Each non-space character of the line, as its own string, must also have
                        // been shown.
                        Assert.Subset(run.Shown, line.Replace(" ", "").Select(c => c.ToString()).ToHashSet());
                    }
                    Assert.True(flown > 1000f, "characters flew " + flown);
                    Assert.Equal(2, slitLines.Count);
                    Assert.Equal(2, run.Layer.GetComponentsInChildren<SlitMirrorCamera>().Length);
                    Assert.True(run.Stop());
                    Assert.Empty(RunningProgram.Live<SlitMirrorCamera>());
                }
            }
        }

        [Fact]
        public void SlitFliesEachLineInAndStops() {
            RunSlit("slit");
        }

        [Fact]
        public void SlitMinchoFliesEachLineInAndStops() {
            RunSlit("slit-mincho");
        }
    }
}
