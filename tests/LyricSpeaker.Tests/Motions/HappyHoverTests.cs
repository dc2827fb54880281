/*
 * Plays the happy, hover and hover-line motions through MotionRun, sampling the scene every 0.1 s
 * up to 40 s. For happy, each sample files the names of the shown texts under the sub-motion type
 * Happy reports as current and notes which types moved text; afterwards every HpyMotionType must
 * have appeared, each one but WAIT must have moved text, and given lines, words or letters must be
 * among what the matching type showed. For hover and hover-line, the samples track masks, line
 * renderers, rows, wait bars and movement. Each run must end with no errors and with Stop
 * returning true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Motions.Happy;
using LyricSpeaker.Motions.Hover;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class HappyHoverTests {

        // Lines shaped for Happy's choice: A (two long words), E (a line then one half as long), C (short, long
        // lasting), three F/G lines, a chorus long enough for H and I to take turns, a gap (WAIT), then B and D.
        static readonly string[] HAPPY_LINES = {
            "Hello world", "Hello hello can you hear me", "Tonight", "Beautiful", "Dancing in the moonlight",
            "Walking down the avenue", "Singing in the summer rain", "We sing along under the city lights",
            "and we dance", "all night long", "under the stars", "shining so bright", "Never let me go", "Goodbye",
        };

        /// <summary>
        /// Type 3 gives character-synced lines with each line's own ms per character; type 2 gives
        /// line-synced lines lasting (length + 1) × ms, so 'Hello world' at 200 ms lasts 12 × 200 =
        /// 2400 ms.
        /// </summary>
        static byte[] HappySong(int type = 3) {
            // starts and charMs are parallel to HAPPY_LINES, in ms, one entry per line; all three
            // have to keep the same length, or the index i runs past an array.
            int[] starts = { 1500, 4200, 7200, 9000, 11700, 14400, 17000, 20000, 22300, 23800, 25500, 27300, 35200, 37000 };
            int[] charMs = { 200, 100, 200, 250, 100, 100, 100, 60, 100, 100, 100, 100, 100, 200 };
            return TestLyrics.Pack(type, HAPPY_LINES.Select((text, i) => type == 3
                    ? (object)TestLyrics.Line3(text, starts[i], charMs[i])
                    : TestLyrics.Line2(text, starts[i], (text.Length + 1) * charMs[i])),
                TestLyrics.Structure(Enumerable.Range(1, 80).Select(i => i * 0.5).ToArray(), 4, (true, 1990, 1000)));
        }

        // Names of the texts under the layer: LyricTextMesh lines/words/characters and SDFTextMesh words or characters.
        static IEnumerable<Component> Texts(MotionRun run) {
            // The texts from Elements() are taken as they come, while an SDFTextMesh counts only
            // when it is active in the hierarchy.
            return run.Elements().Cast<Component>().Concat(
                run.Layer.GetComponentsInChildren<SDFTextMesh>().Where(t => t.gameObject.activeInHierarchy));
        }

        [Fact]
        public void HappyRunsEachSubMotionOnItsLinesAndStops() {
            // For each HpyMotionType, the names of all texts seen while Happy reported that type;
            // names from different seeds build up in the same set.
            var texts = new Dictionary<HpyMotionType, HashSet<string>>();
            // Types during which some text seen in two consecutive samples changed its world
            // position.
            var moved = new HashSet<HpyMotionType>();
            bool waitShapes = false;
            // The choice of F is random (one in two, three times a song): a few seeds reach it.
            for (int seed = 1; seed <= 5 && texts.Count < 10; seed++) {
                using (var run = new MotionRun("happy", seed, HappySong())) {
                    var happy = (Happy)run.Layer;
                    // Positions from the previous sample; the dictionary is new for each run, so
                    // no text is compared across runs.
                    var last = new Dictionary<Component, Vector3>();
                    for (float t = 0.1f; t <= 40f; t += 0.1f) {
                        run.PlayUntil(t);
                        // The type is read after PlayUntil, so the texts of this sample are filed
                        // under the type current at that moment.
                        var type = happy.nowMotionType;
                        if (!texts.ContainsKey(type)) {
                            texts[type] = new HashSet<string>();
                        }
                        var now = Texts(run).ToDictionary(c => c, c => c.transform.position);
                        foreach (var text in now) {
                            texts[type].Add(text.Key.name);
                            // A text showing for the first time has no earlier position, so
                            // appearing alone never counts as moving.
                            if (last.TryGetValue(text.Key, out var p) && p != text.Value) {
                                moved.Add(type);
                            }
                        }
                        last = now;
                        // With |= the flag stays set once any sample of any seed had WAIT current
                        // while WAIT_frontContainer showed.
                        waitShapes |= type == HpyMotionType.WAIT && RunningProgram.Shows("WAIT_frontContainer");
                    }
                    Assert.Empty(run.Errors);
                    foreach (var line in HAPPY_LINES.Skip(1).Take(6).Concat(HAPPY_LINES.Skip(12))) {
                        Assert.Contains(line, run.Shown);
                    }
                    Assert.True(run.Stop());
                }
            }
            // Every HpyMotionType value must have been current in at least one sample of some
            // seed.
            Assert.Equal(Enum.GetValues(typeof(HpyMotionType)).Length, texts.Count);
            Assert.True(waitShapes);
            // Every type except WAIT must have moved text and WAIT must not have, since the two
            // ordered sequences have to match exactly.
            Assert.Equal(texts.Keys.Where(k => k != HpyMotionType.WAIT).OrderBy(k => k), moved.OrderBy(k => k));
            // Assert.Subset checks that its second set lies within its first, so every letter of
            // 'Hello world' has to be among A's texts.
            Assert.Subset(texts[HpyMotionType.A], "Helloworld".Select(c => c.ToString()).ToHashSet());
            Assert.Contains("Hello hello can you hear me", texts[HpyMotionType.E]);
            Assert.Contains("Beautiful", texts[HpyMotionType.C]);
            // the chorus as H's words or I's characters
            var chorus = new HashSet<string>(texts[HpyMotionType.H].Concat(texts[HpyMotionType.I]));
            foreach (var word in HAPPY_LINES.Skip(7).Take(5).SelectMany(l => l.Split(' '))) {
                Assert.True(chorus.Contains(word) || word.All(c => chorus.Contains(c.ToString())), word);
            }

            // Line-synced lyrics have no word events: the two-word line goes to a sub-motion that shows it.
            using (var run = new MotionRun("happy", 1, HappySong(2))) {
                // Within 10 s the song reaches 'Hello world' at 1.5 s and 'Tonight' at 7.2 s.
                run.PlayUntil(10f);
                Assert.Empty(run.Errors);
                Assert.Contains("Hello world", run.Shown);
                Assert.Contains("Tonight", run.Shown);
                Assert.True(run.Stop());
            }
        }

        [Fact]
        public void HoverAndHoverLineShowEachLineBetweenMasksAndBarsAndStop() {
            // No song bytes are passed here; both motions run with seed 1 and face the same
            // checks.
            foreach (var motion in new[] { "hover", "hover-line" }) {
                using (var run = new MotionRun(motion, 1)) {
                    var motions = new HashSet<string>();
                    // Every counter keeps the largest value seen in any one sample, except
                    // waitBarsInGap, which adds up over samples.
                    int masks = 0, lines = 0, waitBarsInGap = 0, twoRows = 0;
                    bool moved = false;
                    var last = new Dictionary<Component, Vector3>();
                    for (float t = 0.1f; t <= 40f; t += 0.1f) {
                        run.PlayUntil(t);
                        foreach (var m in run.Layer.GetComponentsInChildren<HoverMotion>()) {
                            motions.Add(m.name);
                            // The most LyricTextMesh objects under a single HoverMotion; exactly
                            // two are expected.
                            twoRows = Math.Max(twoRows, m.GetComponentsInChildren<LyricTextMesh>().Length);
                        }
                        var shown = run.Layer.GetComponentsInChildren<MeshRenderer>().Where(r => r.gameObject.activeInHierarchy).ToList();
                        masks = Math.Max(masks, shown.Count(r => r.name.StartsWith("HoverMask")));
                        lines = Math.Max(lines, shown.Count(r => r.name.StartsWith("HoverLine")));
                        // Wait bars are counted only in samples between 22 and 25 s, and at least
                        // one renderer under a HoverWait must show there.
                        if (t > 22f && t < 25f) {
                            waitBarsInGap += run.Layer.GetComponentsInChildren<HoverWait>().Sum(w => w.GetComponentsInChildren<MeshRenderer>().Length);
                        }
                        var now = run.Elements().ToDictionary(e => (Component)e, e => e.transform.position);
                        // moved needs just one element whose position differs between two
                        // consecutive samples, and then stays true.
                        moved |= now.Any(e => last.TryGetValue(e.Key, out var p) && p != e.Value);
                        last = now;
                    }
                    Assert.Empty(run.Errors);
                    // The lines after the first (it starts within the 3 s lead, before the font is in), upper-cased,
                    // each with its words and characters.
                    foreach (var line in new[] { "TONIGHT", "WE SING ALONG UNDER THE CITY LIGHTS", "AND WE DANCE", "夜空に 響く 歌声", "NEVER LET ME GO", "GOODBYE" }) {
                        // Each line gets a HoverMotion named 'motion' plus its upper-cased text;
                        // upper-casing leaves the Japanese line as it is.
                        Assert.Contains("motion" + line, motions);
                        Assert.Contains(line, run.Shown);
                        // Assert.Subset again: every word and every single character of the line
                        // must be among the shown texts.
                        Assert.Subset(run.Shown, line.Split(' ').Concat(line.Replace(" ", "").Select(c => c.ToString())).ToHashSet());
                    }
                    Assert.Equal(2, twoRows);
                    Assert.Equal(2, masks);
                    // More than ten HoverLine renderers must have been active together in some
                    // sample.
                    Assert.True(lines > 10);
                    Assert.True(waitBarsInGap > 0);
                    Assert.True(moved);
                    Assert.True(run.Stop());
                    // After Stop, RunningProgram.Live must find no HoverMotion left.
                    Assert.Empty(RunningProgram.Live<HoverMotion>());
                }
            }
        }
    }
}
