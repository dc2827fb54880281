/*
 * Builds lyric bytes with TestLyrics, parses them into LyricData and checks the resulting tree of
 * lines, words and characters: start and end times, Index, Parent and Next/Previous links, beats,
 * segments, chorus marks and motion data. Type 3 is expected to parse as character-synced, type 2
 * as line-synced and type 1 as untimed plain text, while type 7 must throw. The last three tests
 * each call one editing method (CombineLines, RemoveEmptyLines or MaskChars) on freshly parsed
 * data and check the tree that results.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using Xunit;

namespace LyricSpeaker.Tests {
    public class LyricDataTests {

        /// <summary>
        /// Three character-synced lines starting at 1, 3 and 6 s, beats every half second from 1 to
        /// 2.5 s with 4 counts a bar, and two segments, the first of them a chorus.
        /// </summary>
        static LyricData CharacterSynced() {
            return TestLyrics.Parse(TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("Hello world", 1000),
                TestLyrics.Line3("so we sing", 3000),
                TestLyrics.Line3("Goodbye", 6000),
            }, TestLyrics.Structure(new[] { 1.0, 1.5, 2.0, 2.5 }, 4, (true, 250, 300), (false, 600, 100))));
        }

        [Fact]
        public void CharacterSyncedLyricHasTimedLinesWordsCharactersBeatsAndChorus() {
            var data = CharacterSynced();

            Assert.Equal(LyricType.CharacterSync, data.Type);
            // Artist, duration and motion values are not passed in here, so they come from what
            // TestLyrics.Pack writes on its own.
            Assert.Equal("Artist", data.Artist);
            Assert.Equal(60f, data.Duration);
            Assert.Equal(3, data.Lines.Length);
            var line = data.Lines[0];
            Assert.Equal("Hello world", line.Data);
            Assert.Equal(1.0f, line.Start, 3);
            Assert.Equal(2.2f, line.End, 3);
            Assert.Same(data.Lines[1], line.Next);
            Assert.Same(line, data.Lines[1].Previous);
            var word = line.Children[1];
            Assert.Equal(new[] { "Hello", "world" }, line.Children.Select(w => w.Data));
            Assert.Equal(LyricElementType.Word, word.Type);
            Assert.Same(line, word.Parent);
            // 'world' begins at character 6 of the line (1.0 + 0.6 = 1.6 s) and ends with its last
            // character at 2.1 s, one slot before the line does; its first character 'w' ends at
            // 1.7 s.
            Assert.Equal(1.6f, word.Start, 3);
            Assert.Equal(2.1f, word.End, 3);
            Assert.Equal("world", string.Concat(word.Children.Select(c => c.Data)));
            Assert.Equal(1.7f, word.Children[0].End, 3);
            // Character Index counts within the word, not the line: the fifth character of 'world'
            // has Index 4.
            Assert.Equal(4, word.Children[4].Index);

            Assert.Equal(4, data.Beats.Length);
            Assert.Equal(1.5f, data.Beats[1].Time, 3);
            // The second beat of a bar is expected to have Count 2, so beat counts start at 1.
            Assert.Equal(2, data.Beats[1].Count);
            Assert.Equal(4, data.Beats[1].CountsInBar);
            Assert.Equal(2, data.Segments.Length);
            Assert.True(data.Segments[0].IsChorus);
            Assert.Equal(2.5f, data.Segments[0].Start, 3);
            Assert.Equal(4.5f, data.Segments[0].End, 3);

            // the chorus segment marks the line whose middle it holds, down to its characters
            Assert.False(data.Lines[0].IsChorus);
            Assert.True(data.Lines[1].IsChorus);
            Assert.True(data.Lines[1].Children[2].Children[3].IsChorus);
            Assert.False(data.Lines[2].IsChorus);

            Assert.Equal("sad", data.Motion.TypeName);
            Assert.Equal("1", data.Motion.Version);
            Assert.Equal("https://example.invalid/sad.zip", data.Motion.Uri.ToString());
        }

        [Fact]
        public void LineSyncedLyricHasUntimedCharactersAndChorusMarks() {
            var data = TestLyrics.Parse(TestLyrics.Pack(2, new object[] {
                TestLyrics.Line2("One two", 1000, 2000),
                TestLyrics.Line2("three", 4000, 1000),
            }, TestLyrics.Structure(null, 4, (true, 0, 1000))));

            Assert.Equal(LyricType.LineSync, data.Type);
            // With no beat times passed to Structure, Beats is expected to be null rather than
            // empty.
            Assert.Null(data.Beats);
            var line = data.Lines[0];
            // Line2 takes a start and a duration in ms, so 1000 + 2000 gives an end of 3.0 s.
            Assert.Equal(3.0f, line.End, 3);
            Assert.Equal(new[] { "One", "two" }, line.Children.Select(w => w.Data));
            // A line-synced lyric has no word times, so each word carries its line's start and end
            // while its characters keep Start 0.
            Assert.Equal(1.0f, line.Children[1].Start, 3);
            Assert.Equal(3.0f, line.Children[1].End, 3);
            Assert.Equal(0f, line.Children[1].Children[2].Start);
            Assert.Equal("o", line.Children[1].Children[2].Data);
            Assert.True(line.IsChorus);

            // plain text has no times: a chorus from the start marks none of its lines
            var text = TestLyrics.Parse(TestLyrics.Pack(1, new object[] { "first", "last" }, TestLyrics.Structure(null, 4, (true, 0, 1000))));
            Assert.False(text.Lines[0].IsChorus);
        }

        [Fact]
        public void UnsupportedLyricTypeThrows() {
            var bytes = TestLyrics.Pack(7, new object[] { "text" });
            // Assert.Throws matches the exact type, so parsing has to throw Exception itself and
            // not a subclass of it.
            var e = Assert.Throws<Exception>(() => TestLyrics.Parse(bytes));
            Assert.Contains("not supported", e.Message);
        }

        [Fact]
        public void CombineLinesJoinsLowerCaseAndConjunctionLines() {
            var data = TestLyrics.Parse(TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("I walk and", 1000),
                TestLyrics.Line3("I run", 3000),
                TestLyrics.Line3("Stop here", 5000),
                TestLyrics.Line3("slowly", 7000),
            }));

            data.CombineLines();

            // 'I walk and' ends with a conjunction and 'slowly' starts lower case, so each pair
            // merges while 'Stop here' begins a new line: four lines become two.
            Assert.Equal(new[] { "I walk and I run", "Stop here slowly" }, data.Lines.Select(l => l.Data));
            var line = data.Lines[0];
            // Index, Next and the end time are rebuilt by the merge: the merged line ends where 'I
            // run' ended, 3.0 + 6 × 0.1 = 3.6 s.
            Assert.Equal(1, data.Lines[1].Index);
            Assert.Same(data.Lines[1], line.Next);
            Assert.Null(data.Lines[1].Next);
            Assert.Equal(3.6f, line.End, 3);
            // Words are renumbered 0 to 4 across the old line boundary and all get the merged line
            // as Parent.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, line.Children.Select(w => w.Index));
            Assert.All(line.Children, w => Assert.Same(line, w.Parent));
            // The joining space is added to the last word of the first line, giving 'and ', and
            // that word's Next now points to 'I', the first word of the old second line.
            Assert.Equal("and ", line.Children[2].Data);
            Assert.Same(line.Children[3], line.Children[2].Next);
        }

        [Fact]
        public void RemoveEmptyLinesRelinksTheRest() {
            var data = TestLyrics.Parse(TestLyrics.Pack(1, new object[] { "first", "", "   ", "last" }));

            data.RemoveEmptyLines();

            // A line holding only white space counts as empty, so both '' and '   ' are dropped.
            Assert.Equal(new[] { "first", "last" }, data.Lines.Select(l => l.Data));
            // The remaining lines are relinked in both directions and the last one has no Next.
            Assert.Same(data.Lines[1], data.Lines[0].Next);
            Assert.Same(data.Lines[0], data.Lines[1].Previous);
            Assert.Null(data.Lines[1].Next);
        }

        [Fact]
        public void MaskCharsHidesTextPastTheAllowedShare() {
            // 21 characters: 17.5 % allows 3
            var synced = TestLyrics.Parse(TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("Hello world", 1000),
                TestLyrics.Line3("so we sing", 3000),
            }));
            // 21 × 0.175 = 3.675 is expected to allow 3, so the share rounds down; 'Hel' stays and
            // every later character turns into the mask.
            synced.MaskChars("*");
            Assert.Equal("Hel**", synced.Lines[0].Children[0].Data);
            // Each character element is masked on its own, and the word's text follows its
            // characters.
            Assert.Equal("*", synced.Lines[0].Children[0].Children[3].Data);
            Assert.Equal("*****", synced.Lines[0].Children[1].Data);
            // Line text is expected to be its masked words joined with no space: 'Hel**' + '*****'
            // gives ten characters.
            Assert.Equal("Hel*******", synced.Lines[0].Data);
            // The second line lies wholly past the allowed share: 'so', 'we' and 'sing' give eight
            // masks.
            Assert.Equal("********", synced.Lines[1].Data);

            // plain text: 22 characters allow 3, white space stays
            var text = TestLyrics.Parse(TestLyrics.Pack(1, new object[] { "ab cd ef gh", "ij kl mn op" }));
            // 22 × 0.175 = 3.85 also gives 3, and here the space after 'ab' uses up the third, so
            // 'cd' is already masked.
            text.MaskChars("#");
            Assert.Equal("ab ## ## ##", text.Lines[0].Data);
            Assert.Equal("## ## ## ##", text.Lines[1].Data);
        }
    }
}
