using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class ToughPointerExciteTests {
        static readonly string[] Texts = {
            "Hello hello can you hear me", "Tonight", "We sing along under the city lights", "and we dance", "夜空に 響く 歌声",
            "Never let me go", "Shine on me", "We are young and free tonight", "Hold me now", "Goodbye",
        };

        static IEnumerable<string> Words(bool upper = false) {
            return Texts.SelectMany(t => t.Split(' ')).Select(w => upper ? w.ToUpper() : w).Distinct();
        }

        // Character-synced; two chorus segments (5.5-10.5 s, 20.5-27.5 s) or none; gaps of more than 3 s after 11 s and 26 s.
        static byte[] CharacterSynced(string lang, bool structure = true) {
            var starts = new[] { 1000, 4000, 6000, 9000, 11000, 18000, 21000, 23000, 26000, 33000 };
            // The Japanese line (i = 4) gets 150 instead of 100.
            return TestLyrics.Pack(3, Texts.Select((text, i) => (object)TestLyrics.Line3(text, starts[i], i == 4 ? 150 : 100)),
                structure ? TestLyrics.Structure(Enumerable.Range(1, 76).Select(i => i * 0.5).ToArray(), 4, (true, 550, 600), (false, 1150, 900), (true, 2050, 800)) : null,
                lang: lang);
        }

        // Line-synced (no word or character times), no song structure; gaps of more than 3 s after 10.8 s, 19 s and 27 s.
        static byte[] LineSynced(string lang) {
            // These are (start, duration) in ms. For example, 9000 + 1800 ends at 10.8 s and the
            // next line starts at 14 s, a 3.2 s gap.
            var times = new[] { (1000, 2500), (4000, 1500), (6000, 2800), (9000, 1800), (14000, 2500), (17000, 2000), (22500, 1800), (24500, 2500), (30500, 1500), (32500, 1500) };
            // Line2 takes only a start and a duration per line.
            return TestLyrics.Pack(2, Texts.Select((text, i) => (object)TestLyrics.Line2(text, times[i].Item1, times[i].Item2)), lang: lang);
        }

        sealed class Seen {
            public readonly HashSet<string> Types = new HashSet<string>();
            public readonly Dictionary<string, float> Alpha = new Dictionary<string, float>();
            public bool Moved, Faded, EffectsWithoutText;
        }

        // Plays the song a quarter second at a time, noting the motion's components, the highest alpha of each text
        // element, whether elements moved or faded, and whether Pointer's effects showed with no text (its interlude).
        static Seen Play(MotionRun run, float until, System.Action each = null) {
            var seen = new Seen();
            var first = new Dictionary<LyricTextMeshElement, (Vector3 position, float alpha)>();
            // This always starts from 0.25 s, so it is meant for one call per run.
            for (float t = 0.25f; t <= until; t += 0.25f) {
                run.PlayUntil(t);
                seen.Types.UnionWith(run.Layer.GetComponentsInChildren<MonoBehaviour>().Select(m => m.GetType().Name));
                foreach (var e in run.Elements()) {
                    // This is keyed by name, so repeated words such as "me" or "We" share one
                    // highest alpha.
                    seen.Alpha[e.name] = Mathf.Max(e.Alpha, seen.Alpha.TryGetValue(e.name, out var a) ? a : 0f);
                    if (first.TryGetValue(e, out var was)) {
                        // Moved and Faded need only one element at one step, compared with where
                        // and how bright it was first seen.
                        seen.Moved |= (e.transform.position - was.position).magnitude > 1f;
                        seen.Faded |= Mathf.Abs(e.Alpha - was.alpha) > 0.1f;
                    } else {
                        first[e] = (e.transform.position, e.Alpha);
                    }
                }
                // This is true when no text element exists but an "Effect - Circle…" object does.
                seen.EffectsWithoutText |= !run.Elements().Any() && run.Layer.GetComponentsInChildren<Transform>().Any(x => x.name.StartsWith("Effect - Circle"));
                each?.Invoke();
            }
            return seen;
        }

        // No error, and after /rb/stop nothing of the motion is left, not even what its delayed calls would make.
        static void AssertStops(MotionRun run, System.Type motion) {
            Assert.Empty(run.Errors);
            Assert.True(run.Stop());
            // 1.5 s after the stop gives delayed calls time to fire before nothing of the motion
            // may remain.
            run.Program.Step(1.5f);
            Assert.DoesNotContain(RunningProgram.Live<MonoBehaviour>(), m => m.GetType().Namespace == motion.Namespace);
            // Errors are checked again because the delayed calls ran after the first check.
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void ToughTilesTheLinesAndPlaysEachOverlay() {
            var types = new HashSet<string>();
            // whole songs in English and Japanese; one stopped while SlantedTextBack waits to draw its diamond
            foreach (var (seed, lang, stopAt) in new[] { (1, "en", 40f), (2, "ja", 40f), (3, "en", 20.75f) }) {
                using (var run = new MotionRun("tough", seed, CharacterSynced(lang))) {
                    var seen = Play(run, stopAt);
                    types.UnionWith(seen.Types);
                    // The alpha and movement checks apply only to the whole songs.
                    if (stopAt == 40f) {
                        // Tough names its elements by the words as written, not in capitals.
                        Assert.All(Words(), w => Assert.True(seen.Alpha.TryGetValue(w, out var a) && a > 0.9f, w));
                        Assert.True(seen.Moved && seen.Faded);
                    }
                    AssertStops(run, typeof(Motions.Tough.Tough));
                }
            }
            Assert.Subset(types, new HashSet<string> { "TilingMotion", "WobbleCam", "FlyDownMotion", "SlantedTextBack", "Diamond", "FlyBackMotion", "MaskFrame" });
        }

        [Fact]
        public void ToughLineBringsInTheWordsOfLineSyncedLines() {
            foreach (var (seed, lang) in new[] { (1, "en"), (2, "ja") }) {
                using (var run = new MotionRun("tough-line", seed, LineSynced(lang))) {
                    var seen = Play(run, 40f);

                    // no word times: each word is brought in by ToughLine, in tiles and in every overlay
                    Assert.All(Words(), w => Assert.True(seen.Alpha.TryGetValue(w, out var a) && a > 0.9f, w));
                    Assert.Subset(seen.Types, new HashSet<string> { "TilingMotion", "FlyDownMotion", "SlantedTextBack", "FlyBackMotion" });
                    Assert.True(seen.Moved && seen.Faded);
                    AssertStops(run, typeof(Motions.Tough.Tough));
                }
            }
        }

        [Fact]
        public void PointerRevealsTheLinesInChunksAndPlaysItsInterlude() {
            foreach (var (motion, seed, lyric) in new[] { ("pointer", 1, MotionRun.Song()), ("pointer-line", 2, LineSynced("ja")) }) {
                using (var run = new MotionRun(motion, seed, lyric)) {
                    var seen = Play(run, 40f);

                    // Pointer with the default song is checked on one capitalised word per line;
                    // pointer-line is checked on every word.
                    var words = motion == "pointer" ? new[] { "HELLO", "TONIGHT", "LIGHTS", "DANCE", "響く", "NEVER", "GOODBYE" } : Words(true).ToArray();
                    Assert.All(words, w => Assert.Contains(w, run.Shown));
                    Assert.Subset(seen.Types, new HashSet<string> { "ShapeRectPointer", "ShapeCircleGrid", "ShapeReactiveCircle", "LyricTextMesh" });
                    Assert.True(seen.Moved);
                    Assert.True(seen.EffectsWithoutText, "interlude");
                    AssertStops(run, typeof(Motions.Pointer.Pointer));
                }
            }
        }

        [Fact]
        public void ExciteFollowsEachLineWithTheCamera() {
            // chorus segments zoom in on the chorus; without them the zoom changes every 10 s
            foreach (var (seed, structure) in new[] { (1, true), (2, false) }) {
                using (var run = new MotionRun("excite", seed, CharacterSynced("en", structure))) {
                    var camera = run.Layer.GetComponentInChildren<Camera>().transform;
                    var cameraAt = new List<Vector3> { camera.position };
                    // The camera position is sampled after every quarter-second step.
                    var seen = Play(run, 40f, () => cameraAt.Add(camera.position));

                    // combined lines keep the space after a line's last word
                    Assert.Subset(new HashSet<string>(run.Shown.Select(n => n.Trim())), new HashSet<string>(Words(true)));
                    Assert.Subset(seen.Types, new HashSet<string> { "LineGroup", "WordMotion" });
                    Assert.True(seen.Moved && seen.Faded);
                    // This counts the steps where the camera moved more than 1 unit. Over 40 s
                    // there are 160 steps, and more than 100 are required.
                    var moves = cameraAt.Zip(cameraAt.Skip(1), (a, b) => (b - a).magnitude > 1f).Count(m => m);
                    Assert.True(moves > 100, "camera moves: " + moves);
                    AssertStops(run, typeof(Motions.Excite.Excite));
                }
            }
        }
    }
}
