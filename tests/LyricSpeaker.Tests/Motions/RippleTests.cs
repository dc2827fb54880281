/*
 * Plays a test song through the ripple motion with several random seeds and checks that every
 * intro animation and every listed sub-motion appears and animates. Song builds the lyric data.
 * The test steps each run in 0.1 s slices up to 63 s, sends a heartbeat each whole second and
 * samples the live scene after each step. Intros are detected by the objects they leave, and
 * sub-motions by the sum of their visible text positions and alphas changing between samples. Each
 * run must log no error, show the expected words and characters, and stop cleanly.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Motions.Ripple;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class RippleTests {
        // A 20 s prelude (the intro animations run until the first word), then lines that each allow every sub-motion
        // (2 or 3 word groups at 0.8 s, 2 at 1.5 s: MotionA1 and MotionC too), one-word lines and a Japanese line.
        static byte[] Song(string lang) {
            var lines = new List<object>();
            for (int i = 0; i < 13; i++) {
                // Lines start at 20 s, 3.2 s apart, so the 13th starts at 58.4 s, before the 63 s
                // the test plays to.
                int start = 20000 + i * 3200;
                lines.Add(i % 6 == 2 ? TestLyrics.Line3("Tonight", start, 200)
                    : i == 5 ? TestLyrics.Line3("夜空に 響く 遠い 歌声", start, 250)
                    : TestLyrics.Line3(i % 2 == 0 ? "lonely nights under city lights" : "we dance along the river side", start));
            }
            return TestLyrics.Pack(3, lines, lang: lang);
        }

        // The random choice picks an intro per prelude step and a sub-motion per line; the runs go on until each was seen.
        [Fact]
        public void Ripple() {
            var intros = new HashSet<string>();
            var animated = new HashSet<string>();
            bool oneWordD = false;
            var all = new[] { "MotionA1", "MotionA2", "MotionB", "MotionC", "MotionD", "MotionE1", "MotionE2" };
            // No further run starts once all four intros, all seven sub-motions and the one-word
            // MotionD case have been seen; eight seeds is the limit. Even seeds pack the song as
            // Japanese and odd seeds as English.
            for (int seed = 1; seed <= 8 && !(intros.Count == 4 && animated.Count == all.Length && oneWordD); seed++) {
                using (var run = new MotionRun("ripple", seed, Song(seed % 2 == 0 ? "ja" : "en"))) {
                    var intervals = run.Layer.GetComponentInChildren<IntervalAnimationManager>();
                    Vector4 before = Vector4.zero;
                    BaseMotion last = null;
                    while (run.SongTime < 63f) {
                        run.PlayUntil(run.SongTime + 0.1f);
                        if ((int)(run.SongTime * 10) % 10 == 0) { // rekordbox's heartbeat, each second
                            run.Program.Send("/rb/heartbeat");
                        }
                        if (intervals.SpreadCircleses.Count > 0) intros.Add("IntroA1");
                        foreach (var circle in intervals.SpreadCircleses) { // each starts in the quarter of the screen that its area names
                            var p = circle.transform.localPosition;
                            // The area's name says right or left and top or bottom; a coordinate
                            // of exactly zero passes for either side.
                            bool right = circle.Area == RandomStartPosArea.RightTop || circle.Area == RandomStartPosArea.RightBottom;
                            bool top = circle.Area == RandomStartPosArea.RightTop || circle.Area == RandomStartPosArea.LeftTop;
                            Assert.True((right ? p.x >= 0 : p.x <= 0) && (top ? p.y >= 0 : p.y <= 0), circle.Area + " at " + p);
                        }
                        if (intervals.VibrationCircles.Count > 0) intros.Add("IntroC");
                        if (RunningProgram.Live<SinWave>().Any()) intros.Add("IntroB");
                        if (run.Layer.GetComponentInChildren<IntroA2>() != null) intros.Add("IntroA2");

                        // Only the last listed sub-motion that GetComponentsInChildren returns
                        // under the layer is sampled.
                        var motion = run.Layer.GetComponentsInChildren<BaseMotion>().LastOrDefault(m => all.Contains(m.GetType().Name));
                        // the line's text meshes, under its sub-motion
                        var visible = motion == null ? new List<LyricTextMeshElement>()
                            : motion.GetComponentsInChildren<LyricTextMeshElement>().Where(e => e.Alpha > 0.05f && e.gameObject.activeInHierarchy).ToList();
                        // Positions summed into xyz and alphas into w give one value that changes
                        // when any visible element moves or fades.
                        var now = visible.Aggregate(Vector4.zero, (v, e) => v + (Vector4)e.transform.position + new Vector4(0, 0, 0, e.Alpha));
                        if (visible.Count > 0) {
                            var type = motion.GetType().Name;
                            // A change counts only when the same motion was sampled twice, so a
                            // switch between lines does not pass for animation.
                            if (motion == last && now != before) animated.Add(type);
                            // MotionD must at some point show the one-word line Tonight.
                            oneWordD |= type == "MotionD" && visible.Any(e => e.name == "Tonight");
                        }
                        before = now;
                        last = motion;
                    }
                    Assert.Empty(run.Errors);
                    // Shown must hold both whole words and single characters, in both scripts.
                    Assert.Superset(new HashSet<string> { "lonely", "nights", "l", "river", "Tonight", "T", "夜空に", "夜" }, run.Shown);
                    Assert.True(run.Stop());
                }
            }
            // Across all runs, every intro and every sub-motion must have been seen.
            Assert.Equal(new[] { "IntroA1", "IntroA2", "IntroB", "IntroC" }, intros.OrderBy(x => x));
            Assert.Equal(all, animated.OrderBy(x => x));
            Assert.True(oneWordD);
        }
    }
}
