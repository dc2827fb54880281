using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LyricSpeaker.Motions.Cycle;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class CycleTests {
        static readonly string[] SubMotions = { "MotionA", "MotionB", "MotionC", "MotionE", "MotionF", "MotionG" };

        // The intro before the first line (4 s) and in the gap after "Tonight" (17 s to the next line); lines that
        // MotionG (a word over 1 s, then 3 words), MotionA (4 short words first), MotionC (few characters) and MotionE
        // (3 words, the last over 1 s) accept besides B and F; a Japanese line; one-word lines.
        static byte[] Song(string lang) {
            return TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("Sunshine in my eyes", 4000, 150),
                TestLyrics.Line3("Hello hello can you hear me", 8000),
                TestLyrics.Line3("and we dance", 12000),
                TestLyrics.Line3("Extraordinary love tonight", 15000, 200),
                TestLyrics.Line3("夜空に 響く 歌声", 21000, 250),
                TestLyrics.Line3("Tonight", 24000, 200),
                TestLyrics.Line3("Goodbye", 41000, 200),
            }, TestLyrics.Structure(Enumerable.Range(1, 86).Select(i => i * 0.5).ToArray(), 4, (true, 1200, 600)), lang: lang);
        }

        /// <summary>
        /// The intro counts as showing while one of its dash lines or rectangles is visible.
        /// </summary>
        static bool IntroShows(MotionRun run) {
            var intro = run.Layer.transform.Find("Intro Manager");
            return intro.GetComponentsInChildren<DashLine>().Any(d => d.Alpha > 0 && d.Start.x > -900 && d.Start != d.End)
                || intro.GetComponentsInChildren<RectPrimitive>().Any(r => r.transform.localPosition.x > -9000
                    && r.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetColor("_Color").a > 0.01f);
        }

        // Plays the song; the sub-motions whose text was seen moving or fading go into `animated`. The frames before the
        // song (waiting for /rb/start, the fonts) vary in number while the intro draws random numbers, so a seed set once
        // does not fix the choice per line: Random is seeded again each song frame.
        static void Play(int seed, string lang, HashSet<string> animated) {
            // Frames without time are stepped until every font loader is gone, 20000 at most, each
            // after 1 ms of sleep.
            using (var run = new MotionRun("cycle", seed, Song(lang))) {
                for (int i = 0; i < 20000 && RunningProgram.Live<SDFFontLoader>().Any(); i++) {
                    Thread.Sleep(1);
                    EngineLoop.Step(0);
                }
                var intro = new List<float>();
                BaseMotion last = null;
                Vector4 before = Vector4.zero;
                // The beats reach 43 s (86 beats half a second apart), past the start of "Goodbye"
                // at 41 s.
                while (run.SongTime < 43f) {
                    // The seed depends only on the song frame: at seed 1 and 2.0 s it is 10000 +
                    // 60, however many frames went before.
                    UnityEngine.Random.InitState(seed * 10000 + Mathf.RoundToInt(run.SongTime * 30));
                    run.PlayUntil(run.SongTime + RunningProgram.FRAME / 2);
                    if (IntroShows(run)) {
                        intro.Add(run.SongTime);
                    }
                    // The last matching sub-motion under the layer is taken as the one now
                    // showing.
                    var motion = run.Layer.GetComponentsInChildren<BaseMotion>().LastOrDefault(m => SubMotions.Contains(m.GetType().Name));
                    var visible = motion == null ? new List<LyricTextMeshElement>()
                        : motion.GetComponentsInChildren<LyricTextMeshElement>().Where(e => e.gameObject.activeInHierarchy && e.Alpha > 0.05f).ToList();
                    // Positions and alphas of the visible texts are summed, so any move or fade
                    // changes the sum.
                    var now = visible.Aggregate(Vector4.zero, (v, e) => v + (Vector4)e.transform.position + new Vector4(0, 0, 0, e.Alpha));
                    // Only a change within one sub-motion counts, so switching from one sub-motion
                    // to the next is not taken for animation.
                    if (motion != null && motion == last && visible.Count > 0 && now != before) {
                        animated.Add(motion.GetType().Name);
                    }
                    last = motion;
                    before = now;
                }
                Assert.Empty(run.Errors);
                Assert.Superset(new HashSet<string> { "Sunshine", "eyes", "Hello", "dance", "Extraordinary", "tonight", "Tonight", "Goodbye", "S", "G", "夜空に", "夜" }, run.Shown);
                // The first line starts at 4 s, so the intro must show before it.
                Assert.Contains(intro, t => t < 3.8f);
                Assert.DoesNotContain(intro, t => t > 6f && t < 24f);
                // "Tonight" ends early in the gap before "Goodbye" at 41 s, so the intro must come
                // back in the gap and stop before that line.
                Assert.Contains(intro, t => t > 35f && t < 40.8f);
                Assert.True(run.Stop());
            }
        }

        // The intro runs before the first line and in a long gap, and stops while lines show; each line shows one of
        // the sub-motions that accept it. The first two runs (English, Japanese) show each sub-motion; the others are
        // there in case a busy machine delays the clock's messages enough to move a line's start by a frame.
        [Fact]
        public void Cycle() {
            var animated = new HashSet<string>();
            // Runs stop once all six sub-motions have been seen, so later seeds run only when an
            // earlier run missed one.
            foreach (var (seed, lang) in new[] { (1, "en"), (14, "ja"), (11, "ja"), (5, "en"), (2, "ja") }) {
                if (animated.Count < SubMotions.Length) {
                    Play(seed, lang, animated);
                }
            }
            // SubMotions is listed in name order, so it matches the sorted set.
            Assert.Equal(SubMotions, animated.OrderBy(m => m));
        }
    }
}
