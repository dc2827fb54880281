// Helpers the motions use on lyric elements: timing to the next element or line, splitting a line, elements made from plain text.
using System;
using System.Collections.Generic;
using System.Text;

namespace LyricSpeaker.Core {
    public static class LyricElementExtension {
        // Seconds from this element's start to the next sibling's start; for the last one, to its parent's end
        // (its own end when it has no parent).
        public static float DurationUntilNext(this LyricElement element) {
            float until;
            if (element.Next != null) {
                until = element.Next.Start;
            } else if (element.Parent != null) {
                until = element.Parent.End;
            } else {
                until = element.End;
            }
            return Math.Max(0f, until - element.Start);
        }

        // Seconds from this element's start to the start of the lyric line after the one it belongs to
        // (the end of its line when that is the last one). Pieces made by SplitElement belong to the line they came from.
        public static float DurationUntilNextLine(this LyricElement element) {
            var line = element;
            while (line.Parent != null) {
                line = line.Parent;
            }
            var until = line.Next != null ? line.Next.Start : line.End;
            return Math.Max(0f, until - element.Start);
        }

        // Splits a line into at most `count` shorter lines of whole words, in order (fewer when it has fewer words).
        // byLength: balance the number of visible characters of the pieces; otherwise balance the time each piece covers.
        // The pieces are new Line elements whose Parent is the original line, linked by Previous/Next and indexed
        // 0..n-1; their words and characters are copies, indexed within the piece.
        public static LyricElement[] SplitElement(this LyricElement line, int count, bool byLength = true) {
            var words = line.Children ?? new LyricElement[0];
            if (words.Length == 0) {
                var whole = Copy(line, line, 0);
                whole.Type = LyricElementType.Line;
                return new[] { whole };
            }

            var pieceCount = Math.Max(1, Math.Min(count, words.Length));
            var position = byLength ? null : TimePositions(words);
            if (position == null) {
                position = LengthPositions(words);
            }

            // cuts[i] is the index of the first word of piece i
            var cuts = new int[pieceCount + 1];
            cuts[pieceCount] = words.Length;
            var total = position[words.Length];
            for (var i = 1; i < pieceCount; i++) {
                var target = total * i / pieceCount;
                var best = cuts[i - 1] + 1;
                var last = words.Length - (pieceCount - i);
                for (var c = best + 1; c <= last; c++) {
                    if (Math.Abs(position[c] - target) < Math.Abs(position[best] - target)) {
                        best = c;
                    }
                }
                cuts[i] = best;
            }

            var pieces = new LyricElement[pieceCount];
            for (var i = 0; i < pieceCount; i++) {
                var piece = new LyricElement {
                    Type = LyricElementType.Line,
                    Index = i,
                    Parent = line,
                    IsChorus = line.IsChorus,
                    Children = new LyricElement[cuts[i + 1] - cuts[i]],
                };
                var data = new StringBuilder();
                for (var w = 0; w < piece.Children.Length; w++) {
                    var word = words[cuts[i] + w];
                    piece.Children[w] = Copy(word, piece, w);
                    data.Append(word.Data);
                }
                Link(piece.Children);
                piece.Data = data.ToString();
                piece.Start = piece.Children[0].Start;
                piece.End = piece.Children[piece.Children.Length - 1].End;
                pieces[i] = piece;
            }
            Link(pieces);
            return pieces;
        }

        // An element made from plain text, with every time at `start`: a line gets a word per run of
        // non-space characters (each keeping the spaces after it) and a character per char; a word gets
        // a character per char; a character gets no children.
        public static LyricElement CreateFromString(string text, LyricElementType type = LyricElementType.Line, float start = 0f) {
            text = text ?? "";
            var element = new LyricElement { Type = type, Start = start, End = start, Data = text };
            switch (type) {
                case LyricElementType.Line: {
                    var words = SplitWords(text);
                    element.Children = new LyricElement[words.Count];
                    for (var i = 0; i < words.Count; i++) {
                        var word = CreateFromString(words[i], LyricElementType.Word, start);
                        word.Index = i;
                        word.Parent = element;
                        element.Children[i] = word;
                    }
                    Link(element.Children);
                    break;
                }
                case LyricElementType.Word: {
                    element.Children = new LyricElement[text.Length];
                    for (var i = 0; i < text.Length; i++) {
                        element.Children[i] = new LyricElement {
                            Type = LyricElementType.Character,
                            Index = i,
                            Start = start,
                            End = start,
                            Data = text.Substring(i, 1),
                            Parent = element,
                        };
                    }
                    Link(element.Children);
                    break;
                }
            }
            return element;
        }

        private static List<string> SplitWords(string text) {
            var words = new List<string>();
            var begin = 0;
            var seenVisible = false;
            for (var i = 0; i < text.Length; i++) {
                var space = char.IsWhiteSpace(text[i]);
                if (!space && seenVisible && char.IsWhiteSpace(text[i - 1])) {
                    words.Add(text.Substring(begin, i - begin));
                    begin = i;
                }
                seenVisible |= !space;
            }
            if (text.Length > 0) {
                words.Add(text.Substring(begin));
            }
            return words;
        }

        // position[j]: visible characters before word j
        private static float[] LengthPositions(LyricElement[] words) {
            var position = new float[words.Length + 1];
            for (var j = 0; j < words.Length; j++) {
                var visible = 0;
                foreach (var c in words[j].Data ?? "") {
                    if (!char.IsWhiteSpace(c)) {
                        visible++;
                    }
                }
                position[j + 1] = position[j] + visible;
            }
            return position;
        }

        // position[j]: seconds from the first word's start to word j's start (the last word's end for j = length);
        // null when the words carry no usable timing (e.g. line-synced lyrics).
        private static float[] TimePositions(LyricElement[] words) {
            var origin = words[0].Start;
            var position = new float[words.Length + 1];
            for (var j = 1; j < words.Length; j++) {
                position[j] = Math.Max(position[j - 1], words[j].Start - origin);
            }
            position[words.Length] = Math.Max(position[words.Length - 1], words[words.Length - 1].End - origin);
            return position[words.Length] > 0f ? position : null;
        }

        private static LyricElement Copy(LyricElement source, LyricElement parent, int index) {
            var copy = new LyricElement {
                Type = source.Type,
                Index = index,
                Start = source.Start,
                End = source.End,
                Data = source.Data,
                IsChorus = source.IsChorus,
                Parent = parent,
            };
            if (source.Children != null) {
                copy.Children = new LyricElement[source.Children.Length];
                for (var i = 0; i < source.Children.Length; i++) {
                    copy.Children[i] = Copy(source.Children[i], copy, i);
                }
                Link(copy.Children);
            }
            return copy;
        }

        private static void Link(LyricElement[] siblings) {
            for (var i = 0; i < siblings.Length; i++) {
                siblings[i].Previous = i > 0 ? siblings[i - 1] : null;
                siblings[i].Next = i + 1 < siblings.Length ? siblings[i + 1] : null;
            }
        }
    }
}
