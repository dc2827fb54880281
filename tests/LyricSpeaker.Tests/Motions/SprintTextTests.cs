/*
 * Four tests of text motions on MotionRun's song. The sprint pair (darkside to 24 s, lightside to
 * 8 s) must move the "HEAR" word and the noise mesh's vertices between 1.2 s and 3 s and set the
 * mesh's _Inverted to 0 or 1, and darkside must also show the combined and Japanese lines and
 * clear every element by 24 s. text-sprint stacks all seven lines and scrolls them up, text-ribbon
 * raises every line's _Alpha from 0 to 1 while its camera moves, and text-triangle, run on two
 * songs, must move and recolour the "hear" word by 12 s.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class SprintTextTests {

        static readonly string[] LINES = {
            "Hello hello can you hear me", "Tonight", "We sing along under the city lights", "and we dance",
            "夜空に 響く 歌声", "Never let me go", "Goodbye",
        };

        /// <summary>
        /// Only active SDFTextMesh components, in hierarchy order, which the tests compare with
        /// LINES in sequence.
        /// </summary>
        static List<SDFTextMesh> Texts(MotionRun run) {
            return run.Layer.GetComponentsInChildren<SDFTextMesh>().Where(t => t.gameObject.activeInHierarchy).ToList();
        }

        static Vector3[] Vertices(MotionRun run, string name) {
            return run.Layer.transform.Find(name).GetComponent<MeshFilter>().sharedMesh.vertices;
        }

        [Fact]
        public void SprintLaysOutEachLineAsWordsThatFlyInOverTheNoiseMeshAndClearsInTheGap() {
            foreach (var (motion, inverted, until) in new[] { ("sprint-darkside", 0f, 24f), ("sprint-lightside", 1f, 8f) }) {
                using (var run = new MotionRun(motion, seed: 1)) {
                    run.PlayUntil(1.2f);    // the first line starts at 2 s, the sequencer runs 1 s ahead
                    // The word already exists at 1.2 s, before its line starts.
                    var word = run.Elements().First(e => e.name == "HEAR");
                    var start = word.transform.position;
                    var noise = Vertices(run, "Mesh");
                    run.PlayUntil(3f);
                    Assert.NotEqual(start, word.transform.position);
                    // NotEqual compares the vertex arrays element by element, so at least one
                    // vertex must have changed.
                    Assert.NotEqual(noise, Vertices(run, "Mesh"));
                    Assert.Equal(inverted, run.Layer.transform.Find("Mesh").GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Inverted"));

                    run.PlayUntil(until);
                    Assert.Empty(run.Errors);
                    Assert.Subset(run.Shown, new HashSet<string> { "HELLO HELLO CAN YOU HEAR ME", "HELLO", "Y", "TONIGHT" });
                    if (motion == "sprint-darkside") {
                        // close lines are combined; the Japanese line as words and characters; the long gap clears it
                        Assert.Subset(run.Shown, new HashSet<string> { "WE SING ALONG UNDER THE CITY LIGHTS AND WE DANCE", "CITY", "DANCE", "夜空に 響く 歌声", "響く", "夜" });
                        // 24 s lies in the gap between the 15 s and 28 s lines, where no active
                        // element may remain.
                        Assert.Empty(run.Elements());
                    }
                    Assert.True(run.Stop());
                }
            }
        }

        [Fact]
        public void TextSprintStacksTheLinesAndScrollsThemWithTheSong() {
            using (var run = new MotionRun("text-sprint", seed: 1)) {
                run.PlayUntil(2f);
                var lines = Texts(run);
                // All seven lines exist from 2 s on, in song order, named by their text as
                // written.
                Assert.Equal(LINES, lines.Select(t => t.name));
                var y = lines.Select(t => t.transform.position.y).ToList();
                // Each line's y is above the next one's, so the first line sits at the top.
                Assert.True(y.Zip(y.Skip(1), (a, b) => a > b).All(below => below));
                var noise = Vertices(run, "Mesh");

                run.PlayUntil(12f);
                Assert.Empty(run.Errors);
                Assert.True(lines[0].transform.position.y > y[0] + 1f);
                Assert.NotEqual(noise, Vertices(run, "Mesh"));
                Assert.True(run.Stop());
            }
        }

        [Fact]
        public void TextRibbonFadesInEachLineAlongTheRibbonsAndTheCameraFollows() {
            using (var run = new MotionRun("text-ribbon", seed: 1)) {
                run.PlayUntil(0.5f);
                var lines = Texts(run);
                Assert.Equal(LINES, lines.Select(t => t.name));
                // At 0.5 s each line's material reads _Alpha 0; at 12 s every one, including the
                // lines at 28 and 33 s, must read 1.
                Assert.All(lines, t => Assert.Equal(0f, t.SharedMaterial.GetFloat("_Alpha")));
                Assert.All(run.Layer.transform.Find("Ribbons").GetComponentsInChildren<MeshFilter>(), f => Assert.NotEmpty(f.sharedMesh.vertices));
                var camera = run.Layer.GetComponentInChildren<Camera>().transform.position;

                run.PlayUntil(12f);
                Assert.Empty(run.Errors);
                Assert.All(lines, t => Assert.Equal(1f, t.SharedMaterial.GetFloat("_Alpha")));
                Assert.NotEqual(camera, run.Layer.GetComponentInChildren<Camera>().transform.position);
                Assert.True(run.Stop());
            }
        }

        [Fact]
        public void TextTriangleFliesInTheWordsOfEachLineInTheFontOfItsScript() {
            // the font by the script of the lyric's text: Mincho with a Japanese line, Pietro for Latin only
            var latin = LINES.Where(l => l[0] < 128).ToArray();
            var songs = new[] {
                (MotionRun.Song(), LINES, FontNames.A_OTF_A1_MINCHO_STD_BOLD),
                (TestLyrics.Pack(3, latin.Select((l, i) => (object)TestLyrics.Line3(l, 2000 + i * 4000))), latin, FontNames.PIETRO_TEXT_REGULAR),
            };
            foreach (var (song, lines, font) in songs) {
                using (var run = new MotionRun("text-triangle", seed: 1, song)) {
                    run.PlayUntil(1f);
                    var word = Texts(run).First(t => t.name == "hear");
                    var start = word.transform.localPosition;
                    var color = word.Color;
                    Assert.Equal(font, word.Atlas.FontOptions[0].FontName);

                    run.PlayUntil(12f);
                    Assert.Empty(run.Errors);
                    // At 12 s every word of every line, later lines included, is among the active
                    // texts.
                    Assert.Subset(Texts(run).Select(t => t.name).ToHashSet(), lines.SelectMany(l => l.Split(' ')).ToHashSet());
                    Assert.NotEqual(start, word.transform.localPosition);
                    Assert.NotEqual(color, word.Color);
                    Assert.True(run.Stop());
                }
            }
        }
    }
}
