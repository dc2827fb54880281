/*
 * Plays the sad motion with seeds 1 to 3, two of them to 40 s and one stopped at 13 s, sampling
 * every 0.25 s. It collects the Motion-prefixed types of the Sad namespace under the layer, and
 * the elements that moved or faded since they were first seen. Each run must log no errors, show a
 * word from each line begun before the stop, animate more than 20 elements, and leave no Sad
 * behaviour alive after a further 0.5 s step. A fourth run stops at once, and the collected types
 * must include MotionInterlude and number at least six.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class SadTests {
        /// <summary>
        /// The namespace of the Sad class, which both the type search and the teardown checks match
        /// against.
        /// </summary>
        static readonly string SAD = typeof(Motions.Sad.Sad).Namespace;

        // A word of each line of MotionRun.Song(), by the line's start.
        static readonly (float start, string word)[] WORDS = {
            (2, "hear"), (6, "Tonight"), (8, "lights"), (12, "dance"), (15, "響く"), (28, "Never"), (33, "Goodbye"),
        };

        [Fact]
        public void SadPlaysItsSubMotionsOverEveryLineAndStops() {
            var motions = new HashSet<string>();
            // two whole songs (they end in the interlude), one stopped in the middle of a line's sub-motion
            foreach (var (seed, stopAt) in new[] { (1, 40f), (2, 40f), (3, 13f) }) {
                using (var run = new MotionRun("sad", seed)) {
                    var first = new Dictionary<LyricTextMeshElement, (Vector3 position, float alpha)>();
                    var animated = new HashSet<LyricTextMeshElement>();
                    while (run.SongTime < stopAt) {
                        run.PlayUntil(run.SongTime + 0.25f);
                        motions.UnionWith(run.Layer.GetComponentsInChildren<MonoBehaviour>()
                            .Where(m => m.GetType().Namespace == SAD && m.GetType().Name.StartsWith("Motion"))
                            .Select(m => m.GetType().Name));
                        foreach (var e in run.Elements()) {
                            if (!first.TryGetValue(e, out var was)) {
                                first[e] = (e.transform.position, e.Alpha);
                            } else if ((e.transform.position - was.position).magnitude > 1f || Mathf.Abs(e.Alpha - was.alpha) > 0.1f) {
                                animated.Add(e);
                            }
                        }
                    }

                    Assert.Empty(run.Errors);
                    // With the 13 s stop, only hear, Tonight, lights and dance are required.
                    foreach (var (start, word) in WORDS.Where(w => w.start < stopAt)) {
                        Assert.Contains(word, run.Shown);
                    }
                    Assert.Contains("T", run.Shown);
                    Assert.True(animated.Count > 20, "animated elements: " + animated.Count);
                    Assert.True(run.Stop());
                    run.Program.Step(0.5f);
                    Assert.DoesNotContain(RunningProgram.Live<MonoBehaviour>(), m => m.GetType().Namespace == SAD);
                }
            }
            // stopped while its fonts load
            using (var run = new MotionRun("sad", 4)) {
                Assert.True(run.Stop());
                run.Program.Step(0.5f);
                Assert.Empty(run.Errors);
                Assert.DoesNotContain(RunningProgram.Live<MonoBehaviour>(), m => m.GetType().Namespace == SAD);
            }
            Assert.Contains("MotionInterlude", motions);
            Assert.True(motions.Count >= 6, string.Join(" ", motions));
        }
    }
}
